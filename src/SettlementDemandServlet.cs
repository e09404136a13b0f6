/*
 * Sends a URL-encoded JSON payload by HTTP POST and keeps the response header, body and status
 * code for the getters. The synchronous Execute opens a raw TCP connection, either directly or
 * through a tunnel made with an HTTP CONNECT request to the proxy. It wraps that connection in TLS
 * when the scheme is https, writes an HTTP/1.0 request by hand and reads until the server closes.
 * The asynchronous overload posts through a supplied HttpClient and sets only the code and body.
 * Each call overwrites the fields the getters return.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace jp.norvazo.tercerog.mdk
{
    public class SettlementDemandServlet
    {
        /// <summary>
        /// Matches the first run of three digits anywhere in the text, not only in the status line.
        /// </summary>
        private static readonly Regex ResultCodeRegex = new Regex("[0-9]{3}");

        private readonly ILogger _logger;
        private readonly MerchantConfig _merchantConfig;

        /// <summary>
        /// These stay null until an Execute call finishes, and the HttpClient overload never sets
        /// _resultHeader.
        /// </summary>
        private string _resultHeader;
        private string _resultBody;
        private string _resultCode;

        public SettlementDemandServlet(ILogger logger, MerchantConfig merchantConfig)
        {
            _logger = logger;
            _merchantConfig = merchantConfig;
        }

        /// <summary>
        /// マーチャントのホストに接続し、結果を返す。
        /// プロキシを使用する場合は、プロキシサーバへ接続を行い、プロキシサーバからマーチャントのホストへ接続する。
        /// </summary>
        /// <param name="uri">接続先URI</param>
        /// <param name="jsonValues">送信データ</param>
        public void Execute(Uri uri, string jsonValues)
        {
            var host = uri.Host;
            var port = uri.Port;
            // UrlEncode output is ASCII, so its character count equals its UTF-8 byte count when
            // it is used as Content-length below.
            var postData =  WebUtility.UrlEncode(jsonValues) ?? "";
            var path = uri.LocalPath;
            var userAgent = _merchantConfig.GetUserAgent();

            var proxyServerUrl = _merchantConfig.GetValue(MerchantConfig.ProxyServerUrl);
            var proxyUsername = _merchantConfig.GetValue(MerchantConfig.ProxyUsername);
            var proxyPassword = _merchantConfig.GetValue(MerchantConfig.ProxyPassword);
            // When READ_TIMEOUT is unset, GetValue falls back to CONNECTION_TIMEOUT. A missing or
            // non-numeric value makes int.Parse throw.
            var readTimeout = int.Parse(_merchantConfig.GetValue(MerchantConfig.ReadTimeout)) * 1000; // 指定した時間以上データ内容が無い場合は終了する。 (秒→ミリ秒に変換) 

            TcpClient client;
            NetworkStream networkStream;
            if (!Util.IsNull(proxyServerUrl))
            {
                var proxyUri = new Uri(proxyServerUrl);
                var proxyHost = proxyUri.Host;
                var proxyPort = proxyUri.Port;

                try
                {
                    // プロキシサーバへ接続を行います。
                    client = new MdkTcpClient(_logger).Create(proxyHost, proxyPort,
                        _merchantConfig.GetValue(MerchantConfig.ConnectionTimeout));
                }
                catch (Exception ex)
                {
                    throw new MdkLocalException(_logger, ex, "MF01", new[] { ex.Message });
                }

                // The CONNECT request asks the proxy for a tunnel to host:port, and the bare CRLF
                // appended after the headers ends the request.
                var proxyAuthorizationRequest = new StringBuilder();

                // プロキシサーバへの接続要求を送信します。
                proxyAuthorizationRequest
                    .Append("CONNECT ").Append(host).Append(":").Append(port).Append(" HTTP/1.0\r\n")
                    .Append("Host: ").Append(host).Append(":").Append(port).Append("\r\n")
                    .Append("User-Agent: ").Append(userAgent).Append("\r\n");

                if (!Util.IsNull(proxyUsername) && !Util.IsNull(proxyPassword))
                {
                    // Basic credentials are the Base64 of "user:password" in ASCII, sent only when
                    // both values are non-empty.
                    proxyAuthorizationRequest.Append("Proxy-Authorization: basic ")
                        .Append(Convert.ToBase64String(Encoding.ASCII.GetBytes(proxyUsername + ":" + proxyPassword)))
                        .Append("\r\n");
                }
                proxyAuthorizationRequest.Append("\r\n");

                var sendBytes = Encoding.ASCII.GetBytes(proxyAuthorizationRequest.ToString());

                networkStream = client.GetStream();
                networkStream.WriteTimeout = readTimeout;
                networkStream.ReadTimeout = readTimeout;
                networkStream.Write(sendBytes, 0, sendBytes.Length);
                networkStream.Flush();

                // Reads at least once, then keeps reading only while bytes are already buffered,
                // so the proxy reply is taken without waiting for the connection to close.
                var recvBytes = new byte[client.ReceiveBufferSize];
                var proxyResponse = new StringBuilder();
                do
                {
                    var receive = networkStream.Read(recvBytes, 0, client.ReceiveBufferSize);
                    var strReceive = Encoding.UTF8.GetString(recvBytes, 0, receive);
                    proxyResponse.Append(strReceive);
                } while (networkStream.DataAvailable);

                // For "HTTP/1.0 200 Connection established" the first three-digit run is "200".
                // Any other code, or none, closes the sockets and throws MF01.
                var httpResultStatus = ChoiceResultCode(proxyResponse.ToString());

                if (!"200".Equals(httpResultStatus))
                {
                    networkStream?.Dispose();
                    client?.Dispose();

                    throw new MdkLocalException(_logger, "MF01", new[] { httpResultStatus });
                }
            }
            else
            {
                client = new MdkTcpClient(_logger).Create(host, port,
                    _merchantConfig.GetValue(MerchantConfig.ConnectionTimeout));
                networkStream = client.GetStream();
            }

            Stream stream = null;
            if (uri.Scheme == "https")
            {
                try
                {
                    var authenticatedStream = new SslStream(networkStream, false)
                    {
                        ReadTimeout = readTimeout,
                        WriteTimeout = readTimeout,
                    };

                    // TLS runs over the direct or tunnelled stream and checks the target host
                    // name. It allows TLS 1.2 or 1.1, with no client certificates and no
                    // revocation check. Wait blocks, and handshake errors are rethrown as MB03.
                    authenticatedStream.AuthenticateAsClientAsync(host, null, SslProtocols.Tls12 | SslProtocols.Tls11, false).Wait();
                    stream = authenticatedStream;
                }
                catch (Exception ex)
                {
                    networkStream?.Dispose();
                    stream?.Dispose();
                    client?.Dispose();
                    throw new MdkLocalException(_logger, ex, "MB03");
                }
            }
            else
            {
                // http通信
                stream = networkStream;
            }
            // Set here so that plain http, which uses networkStream directly, also gets the
            // timeouts, since a direct connection had none set before.
            stream.ReadTimeout = readTimeout;
            stream.WriteTimeout = readTimeout;

            // リクエスト
            var sendHeader = new StringBuilder();
            // HTTP/1.0 makes the server close the connection after its response, and the read loop
            // below relies on that to end.
            sendHeader
                .Append("POST ").Append(path).Append(" HTTP/1.0\r\n")
                .Append("User-Agent: ").Append(userAgent).Append("\r\n")
                .Append("Content-type: application/x-www-form-urlencoded\r\n")
                .Append("Content-length: ").Append(postData.Length).Append("\r\n")
                .Append("Host: ").Append(host).Append("\r\n\r\n");

            var sendByte = Encoding.UTF8.GetBytes(sendHeader.ToString());
            var sendData = Encoding.UTF8.GetBytes(postData);

            stream.Write(sendByte, 0, sendByte.Length);
            stream.Write(sendData, 0, sendData.Length);
            stream.Flush();

            // レスポンス 
            var result = new StringBuilder();
            using (var responseBuffer = new MemoryStream())
            {
                var readBytes = new byte[1500];
                while (stream.CanRead)
                {
                    // Reads 1500-byte chunks until Read returns 0. A server that keeps the
                    // connection open ends the loop only through a read timeout exception.
                    var readCount = stream.Read(readBytes, 0, readBytes.Length);
                    if (readCount == 0)
                    {
                        break;
                    }
                    responseBuffer.Write(readBytes, 0, readCount);
                }
                // The bytes are decoded only after the loop, so a multi-byte UTF-8 character split
                // across two chunks still decodes correctly.
                result.Append(Encoding.UTF8.GetChars(responseBuffer.ToArray()));
            }
            stream.Dispose();
            client.Dispose();
            networkStream.Dispose();

            // response
            var content = result.ToString();
            var doubleCrLf = "\r\n\r\n";
            // A response without a blank line gives index -1, and the Substring calls below then
            // throw.
            var divCrLfIndex = content.IndexOf(doubleCrLf, StringComparison.Ordinal);

            _resultHeader = content.Substring(0, divCrLfIndex);
            _resultCode = ChoiceResultCode(_resultHeader);
            _resultBody = content.Substring(divCrLfIndex + doubleCrLf.Length);  // httpの本体
        }

        /// <summary>
        /// マーチャントのホストに接続し、結果を返す。
        /// プロキシを使用する場合は、プロキシサーバへ接続を行い、プロキシサーバからマーチャントのホストへ接続する。
        /// </summary>
        /// <param name="uri">接続先URI</param>
        /// <param name="jsonValues">送信データ</param>
        public async Task Execute(Uri uri, string jsonValues, HttpClient httpClient)
        {
          
            var response = await httpClient.PostAsync(uri,
                new StringContent(WebUtility.UrlEncode(jsonValues), Encoding.UTF8,
                    "application/x-www-form-urlencoded"));

            // PostAsync does not throw on error statuses, so a 404 is stored as "404" like any
            // other code.
            _resultCode = ((int) response.StatusCode).ToString();
            _resultBody = await response.Content.ReadAsStringAsync();
        }

        private string ChoiceResultCode(string headerStr)
        {
            var result = ResultCodeRegex.Match(headerStr);
            string resultCode = null;
            if (result.Success)
            {
                resultCode = result.Value;
            }
            return resultCode;
        }

        /// <summary>
        /// Returns null until the synchronous Execute has run.
        /// </summary>
        public string GetResultHeader()
        {
            return _resultHeader;
        }

        public string GetResultBody()
        {
            return _resultBody;
        }

        public string GetResultCode()
        {
            return _resultCode;
        }
    }
}
