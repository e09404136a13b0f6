using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    /// connection controller
    /// </summary>
    internal class Connection
    {
        /// <summary>
        /// logger
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// merchant configuration
        /// </summary>
        private readonly MerchantConfig _merchantConfig;
        /// <summary>
        /// Connection constructure
        /// </summary>
        /// <param name="logger">logger</param>
        /// <param name="merchantConfig">merchant configuration</param>
        public Connection(ILogger logger, MerchantConfig merchantConfig)
        {
            _logger = logger;
            _merchantConfig = merchantConfig;
        }

        /// <summary>
        /// Excecute API
        /// </summary>
        /// <param name="url">API url</param>
        /// <param name="requestBody">request body(<code>null</code> available)</param>
        /// <returns>API response result</returns>
        /// <exception cref="MdkLocalException">
        ///    MF01  proxy connection error<br/>
        ///    MF02  message catalog acquisition failure, gw connect error<br/>
        ///    MF03  soket timeout<br/>
        ///    MF04  soket I/O error<br/>
        ///    MF05  internal server error<br/>
        ///    MF06  gw error<br/>
        ///    MF07  service unavailable<br/>
        ///    MF99  unexpected error<br/>
        /// </exception>
        public string Execute(String url, String requestBody)
        {
            // Every failure leaves this method as MdkLocalException, so callers need to handle
            // only one exception type.
            try
            {
                var posthttp = new SettlementDemandServlet(_logger, _merchantConfig);

                posthttp.Execute(new Uri(url), requestBody);

                // Status is checked before the body is read, so only a 200 reply returns a body.
                HttpResultChecker(posthttp.GetResultCode());

                return posthttp.GetResultBody();
            }
            catch (MdkLocalException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new MdkLocalException(_logger, e, "MF02", null);
            }
        }

        /// <summary>
        /// Excecute API
        /// </summary>
        /// <param name="url">API url</param>
        /// <param name="requestBody">request body(<code>null</code> available)</param>
        /// <param name="httpClient">http client</param>
        /// <returns>API response result</returns>
        /// <exception cref="MdkLocalException">
        ///    MF01  proxy connection error<br/>
        ///    MF02  message catalog acquisition failure, gw connect error<br/>
        ///    MF03  soket timeout<br/>
        ///    MF04  soket I/O error<br/>
        ///    MF05  internal server error<br/>
        ///    MF06  gw error<br/>
        ///    MF07  service unavailable<br/>
        ///    MF99  unexpected error<br/>
        /// </exception>
        public async Task<String> Execute(String url, String requestBody, HttpClient httpClient)
        {
            // Same flow as the synchronous overload, using the caller's HttpClient.
            try
            {
                var posthttp = new SettlementDemandServlet(_logger, _merchantConfig);

                await posthttp.Execute(new Uri(url), requestBody, httpClient);

                HttpResultChecker(posthttp.GetResultCode());

                return posthttp.GetResultBody();
            }
            catch (MdkLocalException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new MdkLocalException(_logger, e, "MF02", null);
            }
        }

        /// <summary>
        /// http result check
        /// </summary>
        /// <param name="resultCode">result code</param>
        /// <exception cref="MdkLocalException">
        ///    MF02  message catalog acquisition failure, gw connect error<br/>
        ///    MF05  internal server error<br/>
        ///    MF06  gw error<br/>
        ///    MF07  service unavailable<br/>
        /// </exception>
        private void HttpResultChecker(string resultCode)
        {
            // No status at all counts as a gateway connection failure.
            if (Util.IsNull(resultCode))
            {
                throw new MdkLocalException(_logger, "MF02", null);
            }
            switch (resultCode)
            {
                case "500":
                    throw new MdkLocalException(_logger, "MF05", null);
                case "502":
                    throw new MdkLocalException(_logger, "MF06", null);
                case "503":
                    throw new MdkLocalException(_logger, "MF07", null);
                case "200":
                    return;
                // Any status other than 200, 500, 502 or 503, including other 2xx codes, is
                // treated as MF02.
                default:
                    throw new MdkLocalException(_logger, "MF02", null);
            }
        }
    }
}
