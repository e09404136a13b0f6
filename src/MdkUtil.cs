/*
 * Masks sensitive values inside a JSON string. MaskJson parses the text and walks objects and
 * arrays recursively. Every string value whose field name is in the masked item list is replaced
 * with a form chosen by GetMaskedValue. Only strings held directly under an object field are
 * masked; numbers, booleans and plain values inside arrays have no field name to match and pass
 * through unchanged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jp.norvazo.tercerog.mdk
{
    class MdkUtil
    {
        /// <summary>
        /// check masked item
        /// </summary>
        /// <param name="fieldName">filed name</param>
        /// <param name="maskedItems">masked filed list</param>
        /// <returns>need to mask:true, no need mask:false</returns>
        public static bool IsNeedMask(String fieldName, string[] maskedItems)
        {
            // maskedItems must be non-null. Names must match whole, ignoring case; a name
            // containing a listed item does not match.
            if (Util.IsNull(fieldName)
                || maskedItems.Length == 0)
            {
                return false;
            }

            foreach (var item in maskedItems)
            {
                if (string.Compare(fieldName, item, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// get masked value
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="propertyValue">before masked value</param>
        /// <param name="maskedItems">masked filed list</param>
        /// <returns>after masked value</returns>
        private static string GetMaskedValue(string propertyName, string propertyValue, string[] maskedItems)
        {
            if (propertyName == null || propertyValue == null)
            {
                return null;
            }
            if (IsNeedMask(propertyName, maskedItems))
            {
                if (propertyName.ToUpper().Contains("MAILADDR") || propertyName.ToUpper().Contains("MAILADDRESS"))
                {
                    var index = propertyValue.IndexOf('@');
                    if (index >= 1)
                    {
                        return new string('*', index) + propertyValue.Substring(index);
                    }

                    return propertyValue;

                }

                if (propertyName.ToUpper().Contains("CARDNUMBER") || propertyName.ToUpper().Equals("JCNTOKEN") || propertyName.ToUpper().Equals("JCNTOKENMEMBERNUM"))
                {
                    // Hyphens are removed first, so "4111-1111-1111-1111" becomes 16 digits and
                    // masks to "411111", eight stars and "11". Below 9 digits, the whole stripped
                    // value is starred.
                    var cardnum = propertyValue.Replace("-", "");

                    if (cardnum.Length >= 9)
                    {
                        return cardnum.Substring(0, 6) + new string('*', cardnum.Length - 8) + cardnum.Substring(cardnum.Length - 2, 2);
                    }
                    return new string('*', cardnum.Length);
                }

                // Any other listed field is fully starred, keeping its length.
                return new string('*', propertyValue.Length);
            }

            return propertyValue;
        }

        /// <summary>
        /// mask json string
        /// </summary>
        /// <param name="json">json string</param>
        /// <param name="maskedItems">masked filed list</param>
        /// <returns>json string with the masked items masked</returns>
        public static string MaskJson(string json, string[] maskedItems)
        {
            // DateParseHandling.None keeps date-like text as string values, so it is masked or
            // written back as the original text rather than as reformatted dates.
            var token = JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            if (token is JObject)
            {
                ParseJavaScriptObject((JObject)token, maskedItems);
            }
            else if (token is JArray)
            {
                ParseJavaScriptArray(token, maskedItems);
            }
            // Writes compact JSON without indentation.
            return token.ToString(Formatting.None);
        }

        /// <summary>
        /// parse json string
        /// </summary>
        /// <param name="obj">need to operator json string</param>
        private static void ParseJavaScriptObject(IDictionary<string, JToken> obj, string[] maskedItems)
        {
            // Replacements are collected and applied after the loop, because assigning to the
            // object while enumerating it would break the enumeration.
            var maskeds = new List<KeyValuePair<string, string>>();

            foreach (var node in obj)
            {
                var child = node.Value;
                if (child != null)
                {
                    // JSON Value
                    if (child.GetType() == typeof(JValue))
                    {
                        if (child.Type == JTokenType.String)
                        {
                            var masked = new KeyValuePair<string, string>(node.Key, child.Value<string>());
                            maskeds.Add(masked);
                        }
                    }

                    // JSON Array
                    else if (child.GetType() == typeof(JArray))
                    {
                        ParseJavaScriptArray(child, maskedItems);
                    }

                    // JSON Obj
                    else if (child.GetType() == typeof(JObject))
                    {
                        // The same masked item list is passed down every level, so a listed name
                        // is masked at any depth of nesting.
                        ParseJavaScriptObject((JObject)child, maskedItems);
                    }
                }
            }

            foreach (var kv in maskeds)
            {
                // GetMaskedValue returns unlisted values unchanged, so every collected string is
                // written back, masked or not.
                obj[kv.Key] = GetMaskedValue(kv.Key, kv.Value, maskedItems);
            }
        }

        /// <summary>
        /// parse array
        /// </summary>
        /// <param name="obj">need to operator json Array</param>
        private static void ParseJavaScriptArray(IEnumerable<JToken> obj, string[] maskedItems)
        {
            foreach(JToken node in obj)
            {
                if (node.GetType() == typeof(JArray))
                {
                    // JSON Array
                    ParseJavaScriptArray(node, maskedItems);
                }
                else if (node.GetType() == typeof(JValue))
                {
                    // JSON Value
                }
                else if (node.GetType() == typeof(JObject))
                {
                    // JSON Obj
                    ParseJavaScriptObject((JObject)node, maskedItems);
                }
            }
        }
    }
}
