/*
 * Opens a TCP connection to a gateway host and port within a timeout given in seconds. It returns
 * the connected client, or disposes it and throws an MF03 MdkLocalException.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace jp.norvazo.tercerog.mdk
{
    public class MdkTcpClient
    {
        /// <summary>
        /// logger
        /// </summary>
        private readonly ILogger _logger;
        public MdkTcpClient(ILogger logger)
        {
            _logger = logger;
        }

        public TcpClient Create(String gwHost, Int32 gwPort, string timeoutSec)
        {
            // "30" becomes 30000 ms; a non-numeric value makes int.Parse throw.
            int timeoutMillisec = int.Parse(timeoutSec) * 1000;

            TcpClient client = new TcpClient();
            Task t = client.ConnectAsync(gwHost, gwPort);
            // Wait returns false when the timeout elapses first, which drops through to the final
            // MF03 throw.
            if (t.Wait(timeoutMillisec))
            {
                if (t.IsCompleted)
                {
                    if (client.Client != null)
                    {
                        return client;
                    }

                    throw TaskTimeoutOrCanceled(client);
                }

                if (t.IsCanceled)
                {
                    throw TaskTimeoutOrCanceled(client);
                }

                client.Dispose();
                if (t.Exception != null)
                {
                    throw t.Exception;
                }

            }

            throw TaskTimeoutOrCanceled(client);
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so each caller writes throw with the
        /// result.
        /// </summary>
        private MdkLocalException TaskTimeoutOrCanceled(TcpClient client)
        {
            client.Dispose();
            return new MdkLocalException(_logger, "MF03", null);
        }
    }
}
