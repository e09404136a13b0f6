using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    /// Contains the merchant parameters and configurations.
    /// 
    /// This includes all mdk.ini properties key-value
    /// </summary>
    public class MerchantConfig
    {
        /// <summary>
        /// File name used in the MB01 error when a merchant-supplied ini file is missing.
        /// </summary>
        public const string Ini3GpsMdk = "3GPSMDK.ini";
        /// <summary>
        /// Embedded resource name; it is looked up as "&lt;namespace&gt;.mdkinternal.ini" in this
        /// assembly.
        /// </summary>
        public const string IniMdkinternal = "mdkinternal.ini";
        public const string ServerUrl = "SERVER_URL";
        public const string HostUrl = "HOST_URL";
        public const string AddUrlPayment = "ADD_URL_PAYMENT";
        public const string AddUrlVtid = "ADD_URL_VTID";
        public const string PaynowidServiceType = "PAYNOWID_SERVICE_TYPE";
        public const string AllowHttp = "ALLOW_HTTP";
        public const string AddUrlPaymentVersion = "ADD_URL_PAYMENT_VERSION";
        public const string AddUrlVtidVersion = "ADD_URL_VTID_VERSION";
        public const string ProxyServerUrl = "PROXY_SERVER_URL";
        public const string ProxyUsername = "PROXY_USERNAME";
        public const string ProxyPassword = "PROXY_PASSWORD";
        public const string MerchantCcId = "MERCHANT_CC_ID";
        public const string MerchantSecretKey = "MERCHANT_SECRET_KEY";
        public const string ConnectionTimeout = "CONNECTION_TIMEOUT";
        public const string ReadTimeout = "READ_TIMEOUT";
        public const string DummyRequest = "DUMMY_REQUEST";
        public const string MdkErrorMode = "MDK_ERROR_MODE";
        public const string Soap = "SOAP";
        public const string SpecialContext = "SPECIAL_CONTEXT";
        public const string MdkVersion = "MDK_VERSION";
        public const string CommonItem = "COMMON_ITEM";
        public const string MaskItem = "MASK_ITEM";
        public const string MdkDtoVersion = "MDK_DTO_VERSION";
        /// <summary>
        /// Compared as a string; MDK_ERROR_MODE and DUMMY_REQUEST hold "0" or "1", never a boolean
        /// word.
        /// </summary>
        public const string MdkErrorReturn = "1";
        public const string DummyMode = "1";
        /// <summary>
        /// All settings live here as strings. Ini parsing skips a key that is already present,
        /// so the first value set for a key is kept.
        /// </summary>
        private readonly Dictionary<string, string> _data = new Dictionary<string, string>();
        private string[] _commonItems = new string[0];
        /// <summary>
        /// Filled from the comma-separated MASK_ITEM value. It stays an empty array when that key
        /// is absent or empty.
        /// </summary>
        public string[] MaskedItems = new string[0];
        private readonly ILogger _logger;

        public MerchantConfig(ILogger logger, string iniFileContent)
        {
            _logger = logger;

            // Merchant values go in before the internal ini. Any key present in both is therefore
            // decided by the merchant side.
            ReadMdkIni(iniFileContent);

            CommonInitializer();
        }

        /// <summary>
        /// Constructor using the content of mdk.ini file.
        /// 
        /// Merchant can create his own parametters instead of using the mdk.ini file.
        /// </summary>
        /// <param name="file">Represents physical mdk.ini file.</param>
        public MerchantConfig(ILogger logger, FileInfo file)
        {
            _logger = logger;
            if (!file.Exists)
            {
                // Checked up front so a missing file fails with MB01 rather than an IO exception
                // from the FileStream.
                throw new MdkLocalException(_logger, "MB01", new[] {MerchantConfig.Ini3GpsMdk});
            }
            ReadMdkIni(file);

            CommonInitializer();
        }

        // For no-proxy-through-environment
        /// <summary>
        /// Constructor that doesn't require mdk.ini file.
        /// 
        /// Use this constructor if the need to use proxy-through-environment is not needed
        /// </summary>
        /// <param name="merchantCcId">Merchant number</param>
        /// <param name="merchantSecret">Merchant hash key</param>
        /// <param name="dummyRequest">Set dummy mode</param>
        /// <param name="specialContext">Special Context</param>
        /// <param name="hostUrl">MDK's connection Host URL</param>
        /// <param name="connectionTimeout">Timeout to be use when connecting to mdk's host</param>
        /// <param name="readTimeout">Timeout to be use when reading response to MDK</param>
        /// <param name="mdkErrorMode">Error mode</param>
        public MerchantConfig(ILogger logger, string merchantCcId, string merchantSecret, bool dummyRequest = false,
            string specialContext = "",
            string hostUrl = "https://api3.payment-gateway.example:443", uint connectionTimeout = 30, uint readTimeout = 120,
            bool mdkErrorMode = false)
        {
            _logger = logger;
            SetValue(MerchantCcId, merchantCcId);
            SetValue(MerchantSecretKey, merchantSecret);
            SetValue(HostUrl, hostUrl);
            SetValue(ConnectionTimeout, connectionTimeout.ToString());
            SetValue(ReadTimeout, readTimeout.ToString());
            // Stored as "1"/"0" because CheckMerchantConfig accepts only those two strings.
            SetValue(DummyRequest, dummyRequest ? "1" : "0");
            SetValue(MdkErrorMode, mdkErrorMode ? "1" : "0");
            SetValue(SpecialContext, specialContext);

            CommonInitializer();
        }

        // For with-proxy-through-environment
        /// <summary>
        /// Constructor that doesn't require mdk.ini file.
        /// 
        /// Constructor that allows the use of proxy-through-environment
        /// </summary>
        /// <param name="merchantCcId">Merchant number</param>
        /// <param name="merchantSecret">Merchant hash key</param>
        /// <param name="proxyServerUrl">URL of the proxy server that is used for connecting to MDK</param>
        /// <param name="proxyUserName">Username of the proxy.</param>
        /// <param name="proxyPassword">Password of the proxy.</param>
        /// <param name="dummyRequest">Set dummy mode </param>
        /// <param name="specialContext">Special Context</param>
        /// <param name="hostUrl">MDK's connection Host URL</param>
        /// <param name="connectionTimeout">Timeout to be use when connecting to mdk's host</param>
        /// <param name="readTimeout">Timeout to be use when reading response to MDK</param>
        /// <param name="mdkErrorMode">Error mode</param>
        public MerchantConfig(ILogger logger, string merchantCcId, string merchantSecret, string proxyServerUrl,
            string proxyUserName,
            string proxyPassword, bool dummyRequest = false, string specialContext = "",
            string hostUrl = "https://api3.payment-gateway.example:443", uint connectionTimeout = 30, uint readTimeout = 120,
            bool mdkErrorMode = false)
        {
            _logger = logger;
            SetValue(MerchantCcId, merchantCcId);
            SetValue(MerchantSecretKey, merchantSecret);
            SetValue(HostUrl, hostUrl);
            SetValue(ConnectionTimeout, connectionTimeout.ToString());
            SetValue(ReadTimeout, readTimeout.ToString());
            SetValue(DummyRequest, dummyRequest ? "1" : "0");
            SetValue(MdkErrorMode, mdkErrorMode ? "1" : "0");
            // Null proxy arguments are not stored, so GetValue returns null for them and
            // ThroughProxy stays false.
            if (proxyServerUrl != null)
            {
                SetValue(ProxyServerUrl, proxyServerUrl);
            }
            if (proxyUserName != null)
            {
                SetValue(ProxyUsername, proxyUserName);
            }
            if (proxyPassword != null)
            {
                SetValue(ProxyPassword, proxyPassword);
            }
            SetValue(SpecialContext, specialContext);

            CommonInitializer();
        }

        /// <summary>
        /// Shared by every constructor. It must run after the merchant values are set, because it
        /// reads HOST_URL and the item lists from them.
        /// </summary>
        private void CommonInitializer()
        {
            // Loads built-in defaults. A key already set by the merchant keeps the merchant's
            // value, and the other defaults are still read.
            MdkInternalIni();

            var hostUrl = GetValue(HostUrl);
            // Without a host there is no request target, so construction fails with MA01.
            if (Util.IsNull(hostUrl))
            {
                throw new MdkLocalException(_logger, "MA01", new[] {MerchantConfig.HostUrl});
            }

            // SERVER_URL always mirrors HOST_URL. Add throws if SERVER_URL was already loaded from
            // an ini.
            _data.Add(ServerUrl, hostUrl);

            // COMMON_ITEM
            var commonItem = GetValue(CommonItem);
            if (!Util.IsNull(commonItem))
            {
                // Split on ',' without trimming. "a, b" yields "a" and " b", and " b" never
                // matches "b" in IsExparam.
                _commonItems = commonItem.Split(',');
            }

            // MASK_ITEM
            var maskitem = GetValue(MaskItem);
            if (!Util.IsNull(maskitem))
            {
                MaskedItems = maskitem.Split(',');
            }
        }

        /// <summary>
        /// Mostly for internal MDK use.
        /// 
        /// Checks if the values set by the user from mdk.ini file or as param-passed is correct or not.
        /// </summary>
        public void CheckMerchantConfig()
        {
            // PROXY_SERVER_URL
            var proxyUrl = GetValue(MerchantConfig.ProxyServerUrl);
            // IsUrl accepts null or empty, so having no proxy passes this check.
            if (!IsUrl(proxyUrl, UrlRegex))
            {
                throw new MdkLocalException(_logger, "MA02", new[] {MerchantConfig.ProxyServerUrl, proxyUrl});
            }

            if (!Util.IsNull(proxyUrl))
            {
                if (!proxyUrl.EndsWith("/"))
                {
                    _data.Remove(MerchantConfig.ProxyServerUrl);
                    _data.Add(MerchantConfig.ProxyServerUrl, proxyUrl + "/");
                }

                var proxyUsername = GetValue(ProxyUsername);
                var proxyPass = GetValue(ProxyPassword);
                // A password without a username is rejected. A username without a password is
                // allowed, and Execute then sends no Proxy-Authorization header.
                if (Util.IsNull(proxyUsername) && !Util.IsNull(proxyPass))
                {
                    throw new MdkLocalException(_logger, "MA01", new[] {ProxyUsername});
                }
            }

            // MERCHANT_CC_ID
            if (Util.IsNull(GetValue(MerchantCcId)))
            {
                throw new MdkLocalException(_logger, "MA01", new[] {MerchantCcId});
            }

            //MERCHANT_SECRET_KEY
            if (Util.IsNull(GetValue(MerchantSecretKey)))
            {
                throw new MdkLocalException(_logger, "MA01", new[] {MerchantSecretKey});
            }

            // CONNECTION_TIMEOUT
            var connectionTimeout = GetValue(ConnectionTimeout);
            if (Util.IsNull(connectionTimeout))
            {
                throw new MdkLocalException(_logger, "MA01", new[] {ConnectionTimeout});
            }
            // Must be numeric because Execute and MdkTcpClient parse these strings as integers.
            if (!Util.IsNumeric(connectionTimeout))
            {
                throw new MdkLocalException(_logger, "MA02", new[] {ConnectionTimeout, connectionTimeout});
            }

            // READ_TIMEOUT
            var readTimeout = GetValue(ReadTimeout);
            if (Util.IsNull(readTimeout))
            {
                throw new MdkLocalException(_logger, "MA01", new[] {ReadTimeout});
            }
            if (!Util.IsNumeric(readTimeout))
            {
                throw new MdkLocalException(_logger, "MA02", new[] {ReadTimeout, readTimeout});
            }

            // DUMMY_REQUEST
            var dummyRequest = GetValue(DummyRequest);
            if (Util.IsNull(dummyRequest))
            {
                throw new MdkLocalException(_logger, "MA01", new[] {DummyRequest});
            }
            // Exact match only. "true", " 1" or "01" are rejected with MA02.
            if (!"0".Equals(dummyRequest) && !"1".Equals(dummyRequest))
            {
                throw new MdkLocalException(_logger, "MA02", new[] {DummyRequest, dummyRequest});
            }

            // MDK_ERROR_MODE
            var mdkErrorMode = GetValue(MdkErrorMode);
            if (Util.IsNull(mdkErrorMode))
            {
                throw new MdkLocalException(_logger, "MA01", new[] {MdkErrorMode});
            }
            if (!"0".Equals(mdkErrorMode) && !"1".Equals(mdkErrorMode))
            {
                throw new MdkLocalException(_logger, "MA02", new[] {MdkErrorMode, mdkErrorMode});
            }
        }

        /// <summary>
        /// Checks if the url specified is in the MDKs ssl regex pattern.
        /// </summary>
        /// <param name="url">Full url to check</param>
        /// <exception cref="MdkLocalException">Thrown when url does not conform to MDKs regex pattern</exception>
        internal void CheckServerUrl(string url)
        {
            var pattern = UrlPatternSsl;

            // Only ALLOW_HTTP equal to "true" in any letter case relaxes the scheme to http. A
            // missing key keeps the https-only pattern.
            if (string.Compare(GetValue(AllowHttp), "true", StringComparison.OrdinalIgnoreCase) == 0)
            {
                pattern = UrlPatternHttp;
            }

            if (!Util.checkHostFormat(url, pattern))
            {
                throw new MdkLocalException(_logger, "MA02", new[] {MerchantConfig.HostUrl, url});
            }
        }

        /// <summary>
        /// Null or empty counts as valid so that optional URLs pass. Otherwise the regex may match
        /// anywhere in the string, because UrlRegex is not anchored.
        /// </summary>
        private bool IsUrl(string url, Regex regex)
        {
            if (Util.IsNull(url))
            {
                return true;
            }

            return regex.IsMatch(url);
        }


        /// <summary>
        /// Return the value of the specific key
        /// </summary>
        /// <remarks>
        /// List of keys are from mdk.ini properties
        /// </remarks>
        public string GetValue(string key)
        {
            // READ_TIMEOUT falls back to CONNECTION_TIMEOUT when it is unset. Example:
            // CONNECTION_TIMEOUT=30 with no READ_TIMEOUT returns "30". Only this key is matched
            // ignoring case; every other lookup is case-sensitive.
            if (string.Compare(key, ReadTimeout, StringComparison.CurrentCultureIgnoreCase) == 0 &&
                !_data.ContainsKey(ReadTimeout) && _data.ContainsKey(ConnectionTimeout))
            {
                return _data[ConnectionTimeout];
            }

            if (_data.ContainsKey(key))
            {
                return _data[key];
            }
            return null;
        }

        /// <summary>
        /// Convert and returns the value of the specific key as Integer
        /// 
        /// null will be returned if the value cannot be converted into Integer
        /// </summary>
        public int? GetIntValue(string key)
        {
            int intValue;
            if (_data.ContainsKey(key) && int.TryParse(_data[key], out intValue))
            {
                return intValue;
            }

            return null;
        }

        /// <summary>
        /// Set proper values to the specific key
        /// </summary>
        /// <remarks>
        /// List of keys are from mdk.ini properties
        /// </remarks>
        public void SetValue(string key, string value)
        {
            // Remove then Add gives replace-or-insert without the duplicate-key exception that Add
            // alone throws.
            _data.Remove(key);
            _data.Add(key, value);
        }

        /// <summary>
        /// Checks whether the fieldName is Exparam
        /// </summary>
        /// <param name="fieldName">The field name to check.</param>
        /// <returns>Returns true if the fieldName specified is an exparam</returns>
        public bool IsExparam(string fieldName)
        {
            if (Util.IsNull(fieldName) || _commonItems.Length == 0)
            {
                return false;
            }

            return Array.IndexOf(_commonItems, fieldName) == -1;
        }

        /// <summary>
        /// Checks if the connection to MDK will go through proxy or not.
        /// </summary>
        /// <returns>Returns false if it will not go through proxy.</returns>
        public bool ThroughProxy()
        {
            // Any non-empty PROXY_SERVER_URL means proxying; its format is not checked here.
            return (GetValue(MerchantConfig.ProxyServerUrl) ?? "").Length != 0;
        }

        public bool IsMdkErrorReturn()
        {
            return MdkErrorReturn.Equals(GetValue(MerchantConfig.MdkErrorMode));
        }

        /// <summary>
        /// Example: MDK_VERSION "1.0.0" gives "NorvaZoMDK/1.0.0 (DotNet &lt;framework
        /// description&gt;)". A missing version leaves "NorvaZoMDK/ (DotNet ...)".
        /// </summary>
        public string GetUserAgent()
        {
            var mdkVersion = GetValue(MdkVersion);
            var frameworkDescription = RuntimeInformation.FrameworkDescription;
            return "NorvaZoMDK/" + mdkVersion + " (DotNet " + frameworkDescription + ")";
        }

        private readonly static Regex UrlPatternSsl = new Regex(@"^https://[^/:]+:\d{2,5}/*.*$");
        /// <summary>
        /// "http[s]*" accepts both http and https, still with a mandatory port.
        /// </summary>
        private readonly static Regex UrlPatternHttp = new Regex(@"^http[s]*://[^/:]+:\d{2,5}/*.*$");
        private readonly static Regex UrlRegex = new Regex(@"http(s)?://([\w-]+)+[\w-]+(/[\w- ./?%&=]*)?");

        /// <summary>
        /// Read errors are swallowed, and the keys read before them are kept. A repeated key
        /// keeps its first value.
        /// </summary>
        private void ReadMdkIni(FileInfo file)
        {
            using (var fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var resourceReader = new StreamReader(fileStream))
                {
                    if (Util.IsNull(resourceReader))
                    {
                        throw new MdkLocalException(_logger, "MB02", new[] {Ini3GpsMdk});
                    }
                    try
                    {
                        SetMerchantConfig(resourceReader);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the file overload, exceptions here propagate. A repeated key keeps its first
        /// value.
        /// </summary>
        private void ReadMdkIni(string fileContents)
        {
            using (var resourceReader = new StringReader(fileContents))
            {
                SetMerchantConfig(resourceReader);
            }
        }

        private void MdkInternalIni()
        {
            var assembly = typeof(MerchantConfig).GetTypeInfo().Assembly;

            var internalIniFile =
                new StringBuilder(typeof(MerchantConfig).Namespace)
                    .Append(".")
                    .Append(MerchantConfig.IniMdkinternal);

            using (var resourceStream = assembly.GetManifestResourceStream(internalIniFile.ToString()))
            {
                if (Util.IsNull(resourceStream))
                {
                    throw new MdkLocalException(_logger, "MB01", new[] {MerchantConfig.IniMdkinternal});
                }
                using (var resourceReader = new StreamReader(resourceStream))
                {
                    try
                    {
                        SetMerchantConfig(resourceReader);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Blank lines and lines starting with ';', '[' or '#' are skipped; sections are ignored,
        /// so all keys share one namespace. A line is split on its first '=', and a line without
        /// one is dropped. "K=a=b" stores "a=b", and "K=" stores an empty string. A key that is
        /// already present is skipped.
        /// </summary>
        private void SetMerchantConfig(TextReader resourceReader)
        {
            while (true)
            {
                var line = resourceReader.ReadLine();
                if (line == null)
                {
                    break;
                }
                line = line.Trim();
                if (
                    !line.StartsWith(";") && !line.StartsWith("[") && !line.StartsWith("#") &&
                    line.Length >= 1)
                {
                    var st = line.Split(new[] {'='}, 2);
                    if (st.Length == 2 && !_data.ContainsKey(st[0].Trim()))
                    {
                        _data.Add(st[0].Trim(), st[1].Trim());
                    }
                }
            }
        }
    }
}
