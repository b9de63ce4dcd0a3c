/*
 * Tests the updater, the internet probe, the global settings and the currency list. Serve starts a
 * local HttpListener that answers exactly one request and returns a URL on it. After the listener
 * is disposed, the second call to the same URL exercises the failure path, which must return null
 * or false rather than throw. The settings test writes to the persisted user settings and restores
 * the earlier value in finally.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using VallaNo.Infrastructure.Helpers;
using VallaNo.Services;
using Xunit;

namespace VallaNo.Tests.Infrastructure
{
    public class ServicesTests
    {
        /// <summary>Serves one answer on 127.0.0.1 and returns its address.</summary>
        private static string Serve(string body, out HttpListener listener)
        {
            // Starting from the process id spreads parallel test runs over different ports. A port
            // that cannot be started throws HttpListenerException, and the loop moves on to the
            // next port.
            for (int port = 18000 + Environment.ProcessId % 1000; ; port++)
            {
                listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                try { listener.Start(); }
                catch (HttpListenerException) { continue; }
                // C# lambdas cannot capture an out parameter, so the listener is copied to a local
                // first.
                var server = listener;
                Task.Run(async () =>
                {
                    // Only one request is answered. The listener keeps running until the caller
                    // disposes it.
                    var context = await server.GetContextAsync();
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
                return $"http://127.0.0.1:{port}/update.json";
            }
        }

        [Fact]
        public async Task UpdaterReadsTheServerVersion()
        {
            var url = Serve("{\"version\":\"2.10.0\",\"Mandatory\":true,\"UpdateFiles\":[\"a.zip\"]}", out var listener);
            using (listener)
            {
                var info = await Updater.GetUpdateInfo(url);
                // "2.10.0" parsed as a Version is greater than 2.9.5, which a string comparison
                // would get wrong.
                Assert.True(info.ServerVersion > new Version(2, 9, 5));
                Assert.Equal(new[] { "a.zip" }, info.UpdateFiles);
            }
            // With the listener disposed, the request fails and GetUpdateInfo returns null.
            Assert.Null(await Updater.GetUpdateInfo(url));
        }

        [Fact]
        public async Task InternetProbeAnswersFromTheGivenAddress()
        {
            var url = Serve("ok", out var listener);
            using (listener)
            {
                Assert.True(await Networking.CheckForInternetConnectionAsync(url));
            }
            // The listener is gone, so the probe reports no connection.
            Assert.False(await Networking.CheckForInternetConnectionAsync(url));
        }

        [Fact]
        public void GlobalSettingsAreSavedAndReloaded()
        {
            var service = new GlobalSettingService();
            var before = service.GetString("UserId");
            try
            {
                service.Update("UserId", "tester");
                // Reaches the generated Settings.Default through reflection. Reload drops the
                // in-memory change and reads back the saved value, which shows that Update saved
                // "tester".
                var settings = (ApplicationSettingsBase)typeof(GlobalSettingService).Assembly
                    .GetType("VallaNo.Services.Properties.Settings").GetProperty("Default").GetValue(null);
                settings["UserId"] = "changed in memory";
                settings.Reload();
                Assert.Equal("tester", new GlobalSettingService().GetString("UserId"));
                // A value of the wrong type throws InvalidCastException, and an unknown setting
                // name throws ArgumentException.
                Assert.Throws<InvalidCastException>(() => service.Update("UserId", 5));
                Assert.Throws<ArgumentException>(() => service.Update("NoSuchSetting", "x"));
            }
            finally
            {
                // Restores the user's earlier value even when an assertion fails.
                service.Update("UserId", before);
            }
        }

        [Fact]
        public void LocalizerListsEachCurrencyOnce()
        {
            var currencies = new LocalizerService("en-US").GetCurrencies().ToList();
            // Many cultures use the euro, and it still appears once.
            Assert.Single(currencies, c => c.IsoSymbol == "EUR");
            Assert.Contains(currencies, c => c.IsoSymbol == "USD" && c.Symbol == "$");
        }
    }
}
