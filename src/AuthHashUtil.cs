/*
 * Verifies a posted signature by rebuilding it. The authParams field lists, in order, which posted
 * fields are signed. CheckAuthHash finds that field and vAuthInfo, has CreateAuthHashInfo build a
 * SHA-256 digest over the merchant id, those field values and the merchant password, then compares
 * the digest with vAuthInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace jp.norvazo.tercerog.mdk
{
    public class AuthHashUtil
    {
        public static bool CheckAuthHash(IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> 
            requestParams, string merchantCcId, string merchantPw)
        {
            // Materialises the input once so the several lookups below don't re-enumerate a lazy
            // sequence.
            var postData = requestParams as KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>[] ?? requestParams.ToArray();
            var authParamsItem = postData.FirstOrDefault(c => c.Key == "authParams");
            
            // An absent key yields the default pair, so a missing authParams or vAuthInfo field
            // fails verification instead of throwing.
            if (authParamsItem.Equals(default(KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>)))
            {
                return false;
            }
            var authHash = CreateAuthHashInfo(postData, authParamsItem.Value, merchantCcId, merchantPw);

            var postedToken = postData.FirstOrDefault(c => c.Key == "vAuthInfo");
            if (postedToken.Equals(default(KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>)))
            {
                return false;
            }

            // The comparison is case-sensitive, so the posted token must be lowercase hex to
            // match, and takes the same time wherever the two differ.
            return Util.FixedTimeEquals(authHash, postedToken.Value);
            
        }
        private static string CreateAuthHashInfo(KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>[] requestParams,
            string authParams, string merchantCcId, string merchantPw)
        {
            var buf = Util.FromBase64(authParams);

            // The decoded bytes are read as UTF-8 and split on commas into field names. For
            // example, merchant id A, names "x,y", x=1, y not posted and password P give "A1P".
            var paramOrder = Encoding.UTF8.GetString(buf).Split(',');

            var dataBuilder = new StringBuilder();
            dataBuilder.Append(merchantCcId);

            for (var i = 0; i < paramOrder.Length; i++)
            {
                // Takes the first posted pair with that name. A name that was not posted adds
                // nothing, and a name listed twice is appended twice.
                var reqItem = requestParams.FirstOrDefault(c => c.Key == paramOrder[i]);
                if (!reqItem.Equals(default(KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>)))
                {
                     dataBuilder.Append(reqItem.Value);
                }
            }
            dataBuilder.Append(merchantPw);

            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(dataBuilder.ToString()));

                var sb = new StringBuilder();
                foreach (var d in hash)
                {
                    // Each byte becomes two lowercase hex digits, giving a 64-character string.
                    sb.Append(String.Format("{0:x2}", d));
                }
                return sb.ToString();
            }
        }
    }
}
