/*
 * Tests how MerchantConfig loads settings from ini text, an ini file or named arguments, how
 * CheckMerchantConfig validates them, and how failures surface as MdkLocalException codes with
 * catalogue messages. Ini builds the valid baseline text that TransactionTests also uses, aimed at
 * a loopback HOST_URL with ALLOW_HTTP on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using jp.norvazo.tercerog.mdk;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace tgMdk.Tests
{
    public class MerchantConfigTests
    {
        /// <summary>
        /// A merchant's ini text: the settings of Ini(), then each "KEY=value" override; "KEY=" drops the key.
        /// </summary>
        internal static string Ini(int port, params string[] overrides)
        {
            var settings = new Dictionary<string, string>
            {
                { "HOST_URL", "http://127.0.0.1:" + port },
                { "ALLOW_HTTP", "true" },
                { "MERCHANT_CC_ID", "CCID" },
                { "MERCHANT_SECRET_KEY", "00112233" },
                { "CONNECTION_TIMEOUT", "5" },
                { "READ_TIMEOUT", "5" },
                { "DUMMY_REQUEST", "0" },
                { "MDK_ERROR_MODE", "0" },
            };
            foreach (var line in overrides)
            {
                // Split at the first '=' only, so values may contain '='; a line without '=' has
                // no value and throws.
                var kv = line.Split(new[] { '=' }, 2);
                settings.Remove(kv[0]);
                // An empty value leaves the key removed rather than set to empty, which the
                // missing-key cases rely on.
                if (kv[1].Length > 0) settings[kv[0]] = kv[1];
            }
            return string.Join("\n", settings.Select(s => s.Key + "=" + s.Value));
        }

        [Fact]
        public void EveryConstructor_HoldsMerchantValuesAndInternalDefaults()
        {
            var file = Path.GetTempFileName();
            // The section header and the '; comment' line show the file reader tolerates both.
            File.WriteAllText(file, "[merchant]\n; comment\n" + Ini(443, "HOST_URL=https://127.0.0.1:443"));
            // All three constructors must yield the same values, including internal defaults no
            // ini supplies, such as PAYNOWID_SERVICE_TYPE and the masked items.
            var configs = new[]
            {
                new MerchantConfig(NullLogger.Instance, Ini(443, "HOST_URL=https://127.0.0.1:443")),
                new MerchantConfig(NullLogger.Instance, new FileInfo(file)),
                new MerchantConfig(NullLogger.Instance, "CCID", "00112233", hostUrl: "https://127.0.0.1:443", connectionTimeout: 5, readTimeout: 5),
            };
            // Deleting the file before use shows it is read during construction.
            File.Delete(file);

            foreach (var config in configs)
            {
                config.CheckMerchantConfig();
                Assert.Equal("CCID", config.GetValue("MERCHANT_CC_ID"));
                // HOST_URL is read back under SERVER_URL.
                Assert.Equal("https://127.0.0.1:443", config.GetValue("SERVER_URL"));
                Assert.Equal(5, config.GetIntValue("READ_TIMEOUT"));
                Assert.Equal("paynowid", config.GetValue("PAYNOWID_SERVICE_TYPE"));
                Assert.Contains("CARDNUMBER", config.MaskedItems);
                Assert.False(config.ThroughProxy());
                Assert.False(config.IsMdkErrorReturn());
                Assert.StartsWith("NorvaZoMDK/1.0.0 (DotNet ", config.GetUserAgent());
            }
        }

        [Fact]
        public void MerchantValues_KeepEqualsSignsAndReplaceOnlyTheirOwnDefaults()
        {
            var config = new MerchantConfig(NullLogger.Instance, Ini(443, "MERCHANT_SECRET_KEY=ab/c+d==", "ADD_URL_PAYMENT=pay2"));

            // The secret keeps its '=', '/' and '+', and an added key like ADD_URL_PAYMENT leaves
            // MDK_VERSION and the masked items at their defaults.
            Assert.Equal("ab/c+d==", config.GetValue("MERCHANT_SECRET_KEY"));
            Assert.Equal("pay2", config.GetValue("ADD_URL_PAYMENT"));
            Assert.Equal("1.0.0", config.GetValue("MDK_VERSION"));
            Assert.Contains("CARDNUMBER", config.MaskedItems);
        }

        [Fact]
        public void MissingIniFile_GivesMB01()
        {
            // A missing file fails in the constructor itself, and the message names the ini file
            // constant.
            var ex = Assert.Throws<MdkLocalException>(() => new MerchantConfig(NullLogger.Instance, new FileInfo("/nonexistent/mdk.ini")));
            Assert.Equal("MB01", ex.GetErrCode());
            Assert.Contains(MerchantConfig.Ini3GpsMdk, ex.GetErrMsg());
        }

        /// <summary>
        /// MA01 means a required key is absent, MA02 a value that does not parse or is not allowed,
        /// such as DUMMY_REQUEST=true, MDK_ERROR_MODE=2 or a proxy URL with no scheme; the message
        /// names the key, or for CONNECTION_TIMEOUT=ten the bad value. A proxy password without
        /// PROXY_USERNAME fails as a missing username.
        /// </summary>
        [Theory]
        [InlineData("MERCHANT_CC_ID=", "MA01", "MERCHANT_CC_ID")]
        [InlineData("MERCHANT_SECRET_KEY=", "MA01", "MERCHANT_SECRET_KEY")]
        [InlineData("CONNECTION_TIMEOUT=", "MA01", "CONNECTION_TIMEOUT")]
        [InlineData("DUMMY_REQUEST=", "MA01", "DUMMY_REQUEST")]
        [InlineData("MDK_ERROR_MODE=", "MA01", "MDK_ERROR_MODE")]
        [InlineData("CONNECTION_TIMEOUT=ten", "MA02", "ten")]
        [InlineData("READ_TIMEOUT=x", "MA02", "READ_TIMEOUT")]
        [InlineData("DUMMY_REQUEST=true", "MA02", "DUMMY_REQUEST")]
        [InlineData("MDK_ERROR_MODE=2", "MA02", "MDK_ERROR_MODE")]
        [InlineData("PROXY_SERVER_URL=proxy.example:8080", "MA02", "PROXY_SERVER_URL")]
        [InlineData("PROXY_SERVER_URL=http://proxy.example:8080\nPROXY_PASSWORD=pw", "MA01", "PROXY_USERNAME")]
        public void CheckMerchantConfig_RejectsMissingAndInvalidValues(string setting, string code, string named)
        {
            // Splitting on a newline lets one case set two keys.
            var config = new MerchantConfig(NullLogger.Instance, Ini(443, setting.Split('\n')));
            var ex = Assert.Throws<MdkLocalException>(() => config.CheckMerchantConfig());
            Assert.Equal(code, ex.GetErrCode());
            Assert.Contains(named, ex.GetErrMsg());
        }

        [Fact]
        public void Settings_ProxyUrlReadTimeoutAndCommonItems()
        {
            var config = new MerchantConfig(NullLogger.Instance,
                Ini(443, "READ_TIMEOUT=", "CONNECTION_TIMEOUT=7", "COMMON_ITEM=orderId,amount", "PROXY_SERVER_URL=http://proxy.example:8080"));
            config.CheckMerchantConfig();

            // The proxy URL comes back with a trailing slash.
            Assert.Equal("http://proxy.example:8080/", config.GetValue("PROXY_SERVER_URL"));
            Assert.True(config.ThroughProxy());
            // With READ_TIMEOUT removed, it reads as CONNECTION_TIMEOUT's 7.
            Assert.Equal("7", config.GetValue("READ_TIMEOUT"));
            // COMMON_ITEM names fields that are not extra parameters: amount is listed, memo is
            // not.
            Assert.False(config.IsExparam("amount"));
            Assert.True(config.IsExparam("memo"));

            // SetValue takes effect after construction and validation.
            config.SetValue("MDK_ERROR_MODE", "1");
            Assert.True(config.IsMdkErrorReturn());
        }

        [Fact]
        public void ErrorMessages_ComeFromTheCatalogue()
        {
            var ex = new MdkLocalException(NullLogger.Instance, "MA02", "SOME_KEY", "bad");
            Assert.Equal("MA02", ex.GetErrCode());
            Assert.Contains("SOME_KEY", ex.GetErrMsg());
            Assert.Contains("bad", ex.GetErrMsg());
            // Catalogue placeholders start with '{', and none is left unfilled in this message.
            Assert.DoesNotContain("{", ex.GetErrMsg());
            Assert.NotEqual("想定外のエラーが発生しました。", new MdkLocalException(NullLogger.Instance, "MF05").GetErrMsg());

            // An unknown code like ZZ99 falls back to a generic message that a known code such as
            // MF05 does not get.
            Assert.Equal("想定外のエラーが発生しました。", new MdkLocalException(NullLogger.Instance, "ZZ99").GetErrMsg());
        }
    }
}
