/*
 * Turns a JSON API response into a response object. A top-level "result" object is flattened into
 * its parent, and the JSON is deserialized into the type of the object passed in. When that type
 * has a ResultXml property, it receives a copy of the flattened JSON masked with the merchant's
 * masked item list. Both methods follow the same steps, one untyped and one generic.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    /// Response contents handling
    /// </summary>
    public class ContentHandler
    {
        /// <summary>
        /// merchant configuration
        /// </summary>
        private readonly MerchantConfig _merchantConfig;

        /// <summary>
        /// ContentHandler constructor
        /// </summary>
        /// <param name="merchantConfig">merchant configuration</param>
        public ContentHandler(MerchantConfig merchantConfig)
        {
            _merchantConfig = merchantConfig;
        }

        /// <summary>
        /// Response contents handling
        /// </summary>
        /// <param name="resultJson">API response result</param>
        /// <returns>object instance</returns>
        public Object SetResponseProperties(string resultJson, Object response)
        {
            // Only the runtime type of response is used: the argument must be non-null, and its
            // contents are discarded in favour of a newly deserialized object.
            var responseType = response.GetType();
            var responseJson = JsonConvert.DeserializeObject(resultJson);
            if (responseJson.GetType() == typeof (JObject))
            {
                JObject obj = (JObject)responseJson;
                JToken rst;
                // "result" matches in any letter case, and its fields are lifted to the top level.
                // A field whose exact name already exists there keeps the top-level value, e.g.
                // {"result":{"status":"ok","id":1},"id":2} becomes {"id":2,"status":"ok"}.
                if (obj.TryGetValue("result", StringComparison.CurrentCultureIgnoreCase, out rst))
                {
                    rst.Parent.Remove();
                    // keys is a lazy query, so each check also sees properties added by earlier
                    // iterations of the loop.
                    var keys = obj.Properties().Select(p => p.Name);
                    foreach (var t in rst.Children())
                    {
                        if (!keys.Contains(((JProperty)t).Name))
                        {
                            obj.Add(t);
                        }
                    }
                    
                    resultJson = JsonConvert.SerializeObject(obj);
                }
            }

            response = JsonConvert.DeserializeObject(resultJson, responseType);

            var xmlProperty = responseType.GetProperty("ResultXml");
            if (xmlProperty != null)
            {
                // Masks the flattened JSON, so ResultXml holds the lifted layout rather than the
                // raw response text.
                var maskedContent = MdkUtil.MaskJson(resultJson, _merchantConfig.MaskedItems);
                xmlProperty.SetValue(response, maskedContent, null);
            }
            return response;
        }

        /// <summary>
        /// Response contents handling
        /// </summary>
        /// <param name="resultJson">API response result</param>
        /// <returns>object instance</returns>
        public T SetResponseProperties<T>(string resultJson, T response) where T : IResponseDto
        {
            // Deserializes into the declared type T, while ResultXml is looked up on the runtime
            // type of the argument.
            var responseType = response.GetType();
            var responseJson = JsonConvert.DeserializeObject(resultJson);
            if (responseJson.GetType() == typeof (JObject))
            {
                JObject obj = (JObject)responseJson;
                JToken rst;
                if (obj.TryGetValue("result", StringComparison.CurrentCultureIgnoreCase, out rst))
                {
                    rst.Parent.Remove();
                    var keys = obj.Properties().Select(p => p.Name);
                    foreach (var t in rst.Children())
                    {
                        if (!keys.Contains(((JProperty)t).Name))
                        {
                            obj.Add(t);
                        }
                    }

                    resultJson = JsonConvert.SerializeObject(obj);
                }
            }

            response = JsonConvert.DeserializeObject<T>(resultJson);

            var xmlProperty = responseType.GetProperty("ResultXml");
            if (xmlProperty != null)
            {
                var maskedContent = MdkUtil.MaskJson(resultJson, _merchantConfig.MaskedItems);
                xmlProperty.SetValue(response, maskedContent, null);
            }
            return response;
        }
    }
}
