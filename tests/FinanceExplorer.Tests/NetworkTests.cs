/*
 * Tests the update check and the stock quote download against LoopbackServer. LoopbackServer is a
 * TCP listener on a free loopback port that answers one HTTP request on a background task and
 * keeps the request line, so a test can check the URL the client built. The quote test reaches the
 * server by replacing WebRequest.DefaultWebProxy, so the request line carries the full URL, and it
 * restores the original proxy in finally.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Nortetro.FinanceExplorer;
using Xunit;

namespace FinanceExplorer.Tests
{
    // One class, so the tests that reach the network never run at once.
    public class NetworkTests
    {
        // Answers one HTTP request on 127.0.0.1 with the body given, and keeps its request line.
        private sealed class LoopbackServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick any free port, and Address reads the one actually bound
            /// from LocalEndpoint.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Task<string> requestLine;

            public LoopbackServer(string body)
            {
                listener.Start();
                // The listener is started first, so a client connecting right after construction
                // waits in the backlog until Serve accepts it.
                requestLine = Task.Run(() => Serve(body));
            }

            public string Address => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";

            /// <summary>
            /// Waits for Serve to finish, and an exception from Serve surfaces here wrapped in an
            /// AggregateException.
            /// </summary>
            public string RequestLine => requestLine.Result;

            private string Serve(string body)
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var first = reader.ReadLine();
                    // Skips the remaining header lines up to the blank line, so the reply is
                    // written only after the whole request head.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }

                    var content = Encoding.UTF8.GetBytes(body);
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(content, 0, content.Length);
                    return first;
                }
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }

        [Fact]
        public void UpdateCheckComparesServedVersionWithOwn()
        {
            using (var server = new LoopbackServer("999.0.0"))
            {
                // 999.0.0 and 0.0.1 are served as versions above and below the program's own,
                // giving one result each.
                Assert.Equal(CAutoUpdater.ErrorType.Success, new CAutoUpdater().CheckForUpdate(server.Address));
                Assert.StartsWith("GET /update.txt ", server.RequestLine);
            }

            using (var server = new LoopbackServer("0.0.1"))
            {
                Assert.Equal(CAutoUpdater.ErrorType.UpdateNotRequired, new CAutoUpdater().CheckForUpdate(server.Address));
            }
        }

        [Fact]
        public void QuoteLineGivesQuoteAndShortLineOrUnreadablePriceResets()
        {
            var proxy = WebRequest.DefaultWebProxy;
            try
            {
                using (var server = new LoopbackServer("\"ACME\",12.34,\"1/2/2010\",\"4:00pm\",+0.56,\"+4.75%\",11.9,12.5,11.8,12.3,12.4,1000\r\n"))
                {
                    WebRequest.DefaultWebProxy = new WebProxy(server.Address);
                    var quote = new clsStockQuote();
                    quote.SetSymbol("ACME");

                    Assert.Contains("s=ACME&", server.RequestLine);
                    Assert.Equal(12.34m, quote.GetQuote());
                    Assert.Equal("+0.56", quote.GetChange());
                }

                // A short reply and a line whose price is N/A must both leave GetChange as N/A and
                // GetQuote as zero.
                foreach (var reply in new[] { "Missing Symbols List.", "\"ACME\",N/A,\"N/A\",\"N/A\",+0.56,\"N/A\",N/A,N/A,N/A,N/A,N/A,N/A\r\n" })
                {
                    using (var server = new LoopbackServer(reply))
                    {
                        WebRequest.DefaultWebProxy = new WebProxy(server.Address);
                        var quote = new clsStockQuote();
                        quote.SetSymbol("ACME");

                        Assert.Equal("N/A", quote.GetChange());
                        Assert.Equal(0m, quote.GetQuote());
                    }
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }
    }
}
