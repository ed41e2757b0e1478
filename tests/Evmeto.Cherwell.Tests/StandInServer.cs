/*
 * Lazily starts one shared server on first read of Url, then builds connection settings that point
 * tests at it.
 */
using System;
using System.Linq;
using Evmeto.Cherwell.Library.Domain;

namespace Evmeto.Cherwell.Tests
{
    /// <summary>
    /// One Cherwell stand-in for the whole test run, on 127.0.0.1 with a free port.
    /// </summary>
    public static class StandInServer
    {
        public const string ClientKey = "7d1c2e55-3b1f-4c8e-9a0d-6f5b2c1e8a34";

        /// <summary>
        /// The default Lazy mode runs this factory once even under parallel tests, so every caller
        /// shares one running server.
        /// </summary>
        private static readonly Lazy<string> Started = new Lazy<string>(() =>
        {
            // Port 0 makes the OS pick a free port, so the bound address is read from app.Urls
            // afterward.
            var app = CherwellServer.StandIn.Build(new[] { "--urls", "http://127.0.0.1:0" });
            // Blocking until startup finishes means Url is reachable once returned.
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First();
        });

        public static string Url => Started.Value;

        public static ConnectionProperties Connection(string username = "CSDAdmin", string password = "CSDAdmin1!")
        {
            return new ConnectionProperties { WebServiceUrl = Url, ClientKey = ClientKey, Username = username, Password = password, TargetVersion = "10" };
        }
    }
}
