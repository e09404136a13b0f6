/*
 * Runs Transaction.Execute end to end against a LocalServer playing the gateway and reads each
 * sent request back from its queue. Transaction() builds the config from MerchantConfigTests.Ini
 * aimed at that server, with {port} and {closed} in overrides replaced by real ports. The tests
 * cover the signed body, the synchronous, HttpClient and untyped overloads, path routing, CONNECT
 * tunnelling, and failures that come back as failure responses instead of exceptions. xUnit makes
 * a new instance, and so a new server, for each test.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using jp.norvazo.tercerog.mdk;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Xunit;

namespace tgMdk.Tests
{
    /// <summary>
    /// Routing fields are settable here so one class drives every routing case, and the search
    /// interfaces return the DTO itself with no status filters.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CardAuthorizeRequestDto : IRequestDto, ISearchRequestDto, ISearchParameters, ICommonSearchParameter
    {
        [JsonIgnore] public string ServiceType { get; set; } = "card";
        [JsonIgnore] public string ServiceCommand { get; set; } = "Authorize";
        [JsonIgnore] public string MaskedLog { get; set; }
        public string OrderId { get; set; } = "O1";
        public string Amount { get; set; } = "100";
        public string CardNumber { get; set; } = "4111111111111111";
        /// <summary>
        /// Together with OrderId, RequestId picks between the search-by-id and plain search paths.
        /// </summary>
        public string RequestId { get; set; }
        [JsonIgnore] public ISearchParameters SearchParameters => this;
        [JsonIgnore] public ICommonSearchParameter Common => this;
        [JsonIgnore] public string[] OrderStatus => null;
        [JsonIgnore] public string[] Command => null;
        [JsonIgnore] public string[] Mstatus => null;
    }

    public class CardAuthorizeResponseDto : IResponseDto
    {
        public string ServiceType { get; set; }
        public string Mstatus { get; set; }
        public string VResultCode { get; set; }
        public string MerrMsg { get; set; }
        public string OrderId { get; set; }
        public string ResultXml { get; set; }
    }

    /// <summary>
    /// Its name has no response class to match, so the untyped Execute returns null and sends
    /// nothing.
    /// </summary>
    public class UnansweredRequestDto : IRequestDto
    {
        public string ServiceType => "card";
        public string ServiceCommand => "Authorize";
        public string MaskedLog { private get; set; }
    }

    public class TransactionTests : IDisposable
    {
        /// <summary>
        /// The reply echoes the full card number, so tests can see the library mask it in
        /// ResultXml.
        /// </summary>
        private const string Reply = "{\"result\":{\"mstatus\":\"success\",\"vResultCode\":\"A001000000000000\",\"orderId\":\"O1\",\"cardNumber\":\"4111111111111111\"}}";
        private readonly LocalServer _gateway = new LocalServer { Reply = Reply };

        private Transaction Transaction(params string[] settings)
        {
            // A port just freed from listening is expected to refuse connections, for the MF02
            // case.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port.ToString();
            closed.Stop();
            var ini = MerchantConfigTests.Ini(_gateway.Port, settings.Select(s => s.Replace("{port}", _gateway.Port.ToString()).Replace("{closed}", closedPort)).ToArray());
            return new Transaction(NullLogger.Instance, new MerchantConfig(NullLogger.Instance, ini));
        }

        /// <summary>
        /// Second token of the request line.
        /// </summary>
        private static string Path(string request) => request.Split(' ')[1];

        private static void AssertSuccess(CardAuthorizeResponseDto response)
        {
            Assert.Equal("success", response.Mstatus);
            Assert.Equal("A001000000000000", response.VResultCode);
            Assert.Equal("O1", response.OrderId);
        }

        [Fact]
        public void Execute_SendsSignedParamsAndFillsTheResponse()
        {
            var request = new CardAuthorizeRequestDto();
            var response = Transaction().Execute<CardAuthorizeResponseDto>(request);

            AssertSuccess(response);
            // Only ResultXml is masked; the params sent keep the full number, as checked below.
            Assert.Contains("411111********11", response.ResultXml);
            Assert.DoesNotContain("4111111111111111", response.ResultXml);
            Assert.Contains("\"cardNumber\":\"411111********11\"", request.MaskedLog);

            Assert.True(_gateway.Received.TryDequeue(out var sent));
            // The synchronous overload sends HTTP/1.0; the HttpClient one sends HTTP/1.1.
            Assert.StartsWith("POST /payment/v1/Authorize/card HTTP/1.0\r\n", sent);
            var body = WebUtility.UrlDecode(sent.Substring(sent.IndexOf("\r\n\r\n") + 4));
            var json = JObject.Parse(body);
            // The raw params text is cut from the body, not reserialized, so the hash is checked
            // over the exact text signed: lowercase SHA-256 hex of merchant id, params JSON and
            // secret key joined.
            var paramsJson = body.Substring("{\"params\":".Length, body.IndexOf(",\"authHash\":") - "{\"params\":".Length);
            using (var sha = SHA256.Create())
            {
                var expected = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes("CCID" + paramsJson + "00112233")).Select(b => b.ToString("x2")));
                Assert.Equal(expected, (string)json["authHash"]);
            }
            var sentParams = (JObject)json["params"];
            Assert.Equal("O1", (string)sentParams["orderId"]);
            Assert.Equal("4111111111111111", (string)sentParams["cardNumber"]);
            // txnVersion, dummyRequest and merchantCcid come from the library and config, not from
            // the DTO.
            Assert.Equal("1.0.0", (string)sentParams["txnVersion"]);
            Assert.Equal("0", (string)sentParams["dummyRequest"]);
            Assert.Equal("CCID", (string)sentParams["merchantCcid"]);
        }

        [Fact]
        public async Task Execute_ThroughTheCallersHttpClient()
        {
            using (var httpClient = new HttpClient())
            {
                var response = await Transaction().Execute<CardAuthorizeResponseDto>(new CardAuthorizeRequestDto(), httpClient);

                AssertSuccess(response);
                Assert.Contains("411111********11", response.ResultXml);
                Assert.True(_gateway.Received.TryDequeue(out var sent));
                Assert.StartsWith("POST /payment/v1/Authorize/card HTTP/1.1\r\n", sent);
            }
        }

        [Fact]
        public async Task UntypedExecute_FindsTheResponseClassByName()
        {
            var transaction = Transaction();
            using (var httpClient = new HttpClient())
            {
                AssertSuccess(Assert.IsType<CardAuthorizeResponseDto>(transaction.Execute(new CardAuthorizeRequestDto())));
                AssertSuccess(Assert.IsType<CardAuthorizeResponseDto>(await transaction.Execute(new CardAuthorizeRequestDto(), httpClient)));
                Assert.Equal(2, _gateway.Received.Count);

                Assert.Null(transaction.Execute(new UnansweredRequestDto()));
                Assert.Null(await transaction.Execute(new UnansweredRequestDto(), httpClient));
                // Still 2 received afterwards: no request goes out when no response class is
                // found.
                Assert.Equal(2, _gateway.Received.Count);
            }
        }

        /// <summary>
        /// paynowid routes to /vtid; Search uses searchbyid for an OrderId without '*' or for any
        /// RequestId, and the plain search path for a '*' OrderId alone; DUMMY_REQUEST=1 prefixes
        /// 'test-' and SPECIAL_CONTEXT adds a leading segment.
        /// </summary>
        [Theory]
        [InlineData("paynowid", "Authorize", null, null, "DUMMY_REQUEST=0", "/vtid/v1/Authorize/paynowid")]
        [InlineData("card", "Search", "O1", null, "DUMMY_REQUEST=0", "/payment-searchbyid/v1/Search/card")]
        [InlineData("card", "Search", "A*", null, "DUMMY_REQUEST=0", "/payment-search/v1/Search/card")]
        [InlineData("card", "Search", "A*", "R1", "DUMMY_REQUEST=0", "/payment-searchbyid/v1/Search/card")]
        [InlineData("card", "Search", "O1", null, "DUMMY_REQUEST=1", "/test-payment-searchbyid/v1/Search/card")]
        [InlineData("card", "Authorize", null, null, "SPECIAL_CONTEXT=ctx", "/ctx/payment/v1/Authorize/card")]
        public void Execute_RoutesByServiceTypeCommandAndSettings(string serviceType, string command, string orderId, string requestId, string setting, string path)
        {
            var request = new CardAuthorizeRequestDto { ServiceType = serviceType, ServiceCommand = command, OrderId = orderId, RequestId = requestId };
            AssertSuccess(Transaction(setting).Execute<CardAuthorizeResponseDto>(request));

            Assert.True(_gateway.Received.TryDequeue(out var sent));
            Assert.Equal(path, Path(sent));
        }

        [Fact]
        public void Execute_TunnelsThroughTheProxy()
        {
            using (var proxy = new LocalServer { TunnelPort = _gateway.Port })
            {
                // The credentials travel in a Proxy-Authorization header on the CONNECT request to
                // the proxy.
                var settings = new[] { "PROXY_SERVER_URL=http://127.0.0.1:" + proxy.Port, "PROXY_USERNAME=user", "PROXY_PASSWORD=pass" };
                AssertSuccess(Transaction(settings).Execute<CardAuthorizeResponseDto>(new CardAuthorizeRequestDto()));

                Assert.True(proxy.Received.TryDequeue(out var connect));
                Assert.StartsWith("CONNECT 127.0.0.1:" + _gateway.Port + " HTTP/1.0\r\n", connect);
                Assert.Contains("\r\nProxy-Authorization: basic dXNlcjpwYXNz\r\n", connect);
                Assert.True(_gateway.Received.TryDequeue(out var sent));
                Assert.Equal("/payment/v1/Authorize/card", Path(sent));

                // A 407 from the proxy becomes a failure response with MF01 and the status in its
                // message, and nothing reaches the gateway.
                proxy.Status = 407;
                var refused = Transaction(settings).Execute<CardAuthorizeResponseDto>(new CardAuthorizeRequestDto());
                Assert.Equal("failure", refused.Mstatus);
                Assert.Equal("MF01000000000000", refused.VResultCode);
                Assert.Contains("407", refused.MerrMsg);
                Assert.Empty(_gateway.Received);
            }
        }

        /// <summary>
        /// 500, 502 and 503 map to MF05, MF06 and MF07, and 404 or a refused connection to MF02;
        /// https to this plain server gives MB03, an http URL without ALLOW_HTTP MA02,
        /// MDK_ERROR_MODE=1 MA99 and a missing merchant id MA01.
        /// </summary>
        [Theory]
        [InlineData(500, "DUMMY_REQUEST=0", "MF05")]
        [InlineData(502, "DUMMY_REQUEST=0", "MF06")]
        [InlineData(503, "DUMMY_REQUEST=0", "MF07")]
        [InlineData(404, "DUMMY_REQUEST=0", "MF02")]
        [InlineData(200, "HOST_URL=http://127.0.0.1:{closed}", "MF02")]
        [InlineData(200, "HOST_URL=https://127.0.0.1:{port}", "MB03")]
        [InlineData(200, "ALLOW_HTTP=", "MA02")]
        [InlineData(200, "MDK_ERROR_MODE=1", "MA99")]
        [InlineData(200, "MERCHANT_CC_ID=", "MA01")]
        public void Execute_ReturnsFailuresAsResponses(int status, string setting, string code)
        {
            _gateway.Status = status;
            var response = Transaction(setting).Execute<CardAuthorizeResponseDto>(new CardAuthorizeRequestDto());

            Assert.Equal("failure", response.Mstatus);
            // Each code is padded with twelve zeros into the 16-character vResultCode.
            Assert.Equal(code + "000000000000", response.VResultCode);
            Assert.NotNull(MdkErrorMessages.GetValue(code, null));
            // Only text before the first placeholder is compared, since the rest holds the
            // filled-in values.
            Assert.StartsWith(MdkErrorMessages.GetValue(code, null).Split('{')[0], response.MerrMsg);
            // Only non-200 cases reach the gateway; the 200 cases fail before anything is
            // recorded, the https one because its TLS hello is dropped.
            Assert.Equal(status == 200 ? 0 : 1, _gateway.Received.Count);
        }

        public void Dispose()
        {
            _gateway.Dispose();
        }
    }
}
