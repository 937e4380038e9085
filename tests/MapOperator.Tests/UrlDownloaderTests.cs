using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Providers.Downloaders;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MapOperator.Tests
{
    public class UrlDownloaderTests
    {
        [Fact]
        public void DownloadsBytesInThePlayerLoopAndReportsAFailingAddress()
        {
            var port = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var found = context.Request.Url.AbsolutePath == "/tile";
                    context.Response.StatusCode = found ? 200 : 404;
                    var body = Encoding.UTF8.GetBytes(found ? "tile bytes" : "");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });

            PlayerLoop.Install();
            var downloader = UrlDownloader.Instance;
            var ok = downloader.GetData(new Uri($"http://127.0.0.1:{port}/tile"), CancellationToken.None);
            var missing = downloader.GetData(new Uri($"http://127.0.0.1:{port}/none"), CancellationToken.None);
            Assert.True(PlayerLoop.RunUntil(() => ok.IsCompleted && missing.IsCompleted, 100_000));

            Assert.Equal(200, ok.Result.Code);
            Assert.Equal("tile bytes", Encoding.UTF8.GetString(ok.Result.Data));
            Assert.Equal(404, missing.Result.Code);
            Assert.Null(missing.Result.Data);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
