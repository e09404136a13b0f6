/*
 * Verifies that a message body matches an HMAC-SHA256 signature header, and pulls out the segment
 * between ";s=" and ";v=" of such a header. Both CheckMessage overloads take the expected hex
 * digest from after ";v=". They key the HMAC with the hex-decoded secret, hash the UTF-8 body, and
 * compare lowercase hex digests with Util.FixedTimeEquals. They differ only in where the secret
 * comes from.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace jp.norvazo.tercerog.mdk
{
    public class MerchantUtility
    {
        /// <summary>
        /// The key is read from the config's MERCHANT_SECRET_KEY entry. A null or empty body or
        /// header gives false before any hash is computed.
        /// </summary>
        public static bool CheckMessage(MerchantConfig merchantConfig, string msgBody, string sContentHmac)
        {
            if (Util.IsNull(msgBody) || Util.IsNull(sContentHmac))
            {
                return false;
            }

            var sourceHmac = ";v=";
            // The marker is matched case-insensitively, so ";V=" also counts, and a header without
            // it is rejected.
            var sourceIndex = sContentHmac.IndexOf(sourceHmac, StringComparison.CurrentCultureIgnoreCase);
            if (sourceIndex < 0)
            {
                return false;
            }

            // Everything after the first ";v=" is taken as the digest, so for "s=ab;v=9f0e" the
            // compared value is "9f0e".
            var sVerify = sContentHmac.Substring(sourceIndex + sourceHmac.Length);

            var sContent = Encoding.UTF8.GetBytes(msgBody);
            var hmac = new HMACSHA256(HexStringToBytes(merchantConfig.GetValue("MERCHANT_SECRET_KEY")));
            // BytesToHexString yields uppercase digits, so the computed digest is lowered, while
            // the received digest is passed on as given.
            var other = BytesToHexString(hmac.ComputeHash(sContent)).ToLower();

            if (Util.IsNull(other) || !Util.FixedTimeEquals(other, sVerify))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same check with the secret passed in directly, and an empty secret also yields false
        /// here.
        /// </summary>
        public static bool CheckMessage(string secretKey, string msgBody, string sContentHmac)
        {
            if (Util.IsNull(secretKey) || Util.IsNull(msgBody) || Util.IsNull(sContentHmac))
            {
                return false;
            }

            var sourceHmac = ";v=";
            var sourceIndex = sContentHmac.IndexOf(sourceHmac, StringComparison.CurrentCultureIgnoreCase);
            if (sourceIndex < 0)
            {
                return false;
            }

            var sVerify = sContentHmac.Substring(sourceIndex + sourceHmac.Length);

            var sContent = Encoding.UTF8.GetBytes(msgBody);
            var hmac = new HMACSHA256(HexStringToBytes(secretKey));
            var other = BytesToHexString(hmac.ComputeHash(sContent)).ToLower();

            if (Util.IsNull(other) || !Util.FixedTimeEquals(other, sVerify))
            {
                return false;
            }
            return true;
        }

        public static string GetSecret(string sContentHmac)
        {
            if (Util.IsNull(sContentHmac))
            {
                return "";
            }

            var startHmac = ";s=";
            var endHmac = ";v=";
            var startIndexHmac = sContentHmac.IndexOf(startHmac, StringComparison.CurrentCultureIgnoreCase);
            var endIndexHmac = sContentHmac.IndexOf(endHmac, StringComparison.CurrentCultureIgnoreCase);
            if (startIndexHmac == -1 || endIndexHmac == -1)
            {
                return "";
            }

            // Takes the text between the first ";s=" and the first ";v=". For "a;s=xy;v=zz" the
            // indices are 1 and 6, giving Substring(4, 2) = "xy".
            return sContentHmac.Substring(startIndexHmac + startHmac.Length, endIndexHmac-startIndexHmac-startHmac.Length);
        }

        private static string BytesToHexString(byte[] bytes)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < bytes.Length; i++)
            {
                sb.Append(bytes[i].ToString("X2"));
            }
            return sb.ToString();
        }

        private static byte[] HexStringToBytes(string byteString)
        {
            var hexlength = byteString.Length;
            // An odd-length key gets a leading zero, so "abc" is read as "0abc" and gives the
            // bytes 0x0A and 0xBC.
            if (hexlength % 2 == 1)
            {
                byteString = "0" + byteString;
                hexlength++;
            }

            var bytearray = new List<byte>();
            for (var i = 0; i < (hexlength - 1); i += 2)
            {
                var s = byteString.Substring(i, 2);
                // A pair that is not two hex digits becomes a zero byte instead of failing, so
                // "zz11" gives 0x00 and 0x11.
                if (Regex.IsMatch(s, "^[0-9a-fA-F]{2}$"))
                {
                    bytearray.Add(Convert.ToByte(s, 16));
                }
                else
                {
                    bytearray.Add(Convert.ToByte("00", 16));
                }
            }
            return bytearray.ToArray();
        }
    }
}
