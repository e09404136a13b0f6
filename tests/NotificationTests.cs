/*
 * Tests the two notification checks, AuthHashUtil.CheckAuthHash over a posted form and
 * MerchantUtility.CheckMessage over a body and its signature header, and GetSecret's parsing of
 * that header.
 */
using System.Collections.Generic;
using jp.norvazo.tercerog.mdk;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Primitives;
using Xunit;

namespace tgMdk.Tests
{
    public class NotificationTests
    {
        // sha256sum of "CCID" + "O1" + "100" + "PW"
        private const string AuthInfo = "3fec4532a1a372a944e46b362fa5bfeb6f97f83b25b1da123451488510b5b368";
        // openssl dgst -sha256 -mac HMAC -macopt hexkey:00112233 of "abc"
        private const string Hmac = "584f274bd29479efe3ff16d28427c42d12831c90d49e5232bc6b7f89eb5847a0";

        /// <summary>
        /// memo sits outside authParams and the hashed text, so a form may carry unsigned fields.
        /// </summary>
        private static Dictionary<string, StringValues> Form()
        {
            return new Dictionary<string, StringValues>
            {
                { "orderId", "O1" },
                { "amount", "100" },
                { "memo", "not signed" },
                { "authParams", Util.ToBase64("orderId,amount") },
                { "vAuthInfo", AuthInfo },
            };
        }

        [Fact]
        public void CheckAuthHash_AcceptsOnlyAnIntactSignedForm()
        {
            // A changed signed value or a missing authParams or vAuthInfo gives false, not an
            // exception.
            Assert.True(AuthHashUtil.CheckAuthHash(Form(), "CCID", "PW"));

            var changed = Form();
            changed["amount"] = "101";
            Assert.False(AuthHashUtil.CheckAuthHash(changed, "CCID", "PW"));

            var noParams = Form();
            noParams.Remove("authParams");
            Assert.False(AuthHashUtil.CheckAuthHash(noParams, "CCID", "PW"));

            var noInfo = Form();
            noInfo.Remove("vAuthInfo");
            Assert.False(AuthHashUtil.CheckAuthHash(noInfo, "CCID", "PW"));
        }

        [Fact]
        public void CheckMessage_VerifiesTheBodyHmacWithEitherKeySource()
        {
            var config = new MerchantConfig(NullLogger.Instance, "HOST_URL=https://127.0.0.1:443\nMERCHANT_SECRET_KEY=00112233");
            // The digest follows 'v='; the last two cases drop that prefix and fail even with the
            // right key and body.
            var header = "sha256;s=key1;v=" + Hmac;

            // The raw hex key and a config holding it as MERCHANT_SECRET_KEY verify alike.
            Assert.True(MerchantUtility.CheckMessage("00112233", "abc", header));
            Assert.True(MerchantUtility.CheckMessage(config, "abc", header));
            Assert.False(MerchantUtility.CheckMessage("00112234", "abc", header));
            Assert.False(MerchantUtility.CheckMessage(config, "abd", header));
            Assert.False(MerchantUtility.CheckMessage("00112233", "abc", "sha256;s=key1;" + Hmac));
            Assert.False(MerchantUtility.CheckMessage(config, "abc", "sha256;s=key1;" + Hmac));
        }

        [Fact]
        public void GetSecret_ReturnsTheTextBetweenSAndV()
        {
            // Needs both 's=' and a later ';v='; without either the result is empty, not null.
            Assert.Equal("key1", MerchantUtility.GetSecret("sha256;s=key1;v=" + Hmac));
            Assert.Equal("", MerchantUtility.GetSecret("sha256;v=" + Hmac));
            Assert.Equal("", MerchantUtility.GetSecret("sha256;s=key1"));
        }
    }
}
