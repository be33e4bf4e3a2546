extern alias api;

#region using

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using api::GaltaDor.Api;
using GaltaDor.Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

#endregion

// Xamarin.Forms keeps one application and one platform per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaltaDor.Tests
{
    /// <summary>
    /// The servers stand-in on a free loopback port and the phone stand-in with a fresh data folder,
    /// started as the README's start command starts them.
    /// </summary>
    public sealed class PhoneFixture : IAsyncDisposable
    {
        public WebApplication Api { get; private set; }
        public Store Store => Api.Services.GetRequiredService<Store>();
        public string ApiUrl { get; private set; }
        public string DataDirectory { get; } = Path.Combine(Path.GetTempPath(), "galtador-test-" + Guid.NewGuid().ToString("N"));
        public PhoneHost Phone { get; private set; }

        public static async Task<PhoneFixture> StartAsync(bool loyalty = false)
        {
            var fixture = new PhoneFixture();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            fixture.ApiUrl = $"http://127.0.0.1:{port}/";
            fixture.Api = ApiServer.Build(new[] { "--urls", fixture.ApiUrl, "--Outbox", Path.Combine(fixture.DataDirectory, "outbox.txt") });
            await fixture.Api.StartAsync();
            fixture.StartPhone(loyalty);
            return fixture;
        }

        /// <summary>Turns the phone on (again): same data folder, so what the app stored survives.</summary>
        public void StartPhone(bool loyalty = false)
        {
            Phone?.Stop();
            Phone = new PhoneHost { Output = _ => { } };
            var args = new[] { "--api", ApiUrl, "--data", DataDirectory };
            Phone.Start(loyalty ? args.Append("--loyalty").ToArray() : args);
        }

        public string Screen() => Phone.Screen();

        /// <summary>Runs the first action of the screen whose line contains the text, e.g. "tap", "Sign In".</summary>
        public Task Act(string verb, string text, string argument = null)
        {
            var line = Screen().Split('\n').FirstOrDefault(l => l.Contains(text) && l.TrimStart().StartsWith("["));
            Assert.True(line != null, $"'{text}' is not on the screen:\n{Screen()}");
            var number = line.TrimStart().Substring(1, line.TrimStart().IndexOf(']') - 1);
            return Phone.Run($"{verb} {number}" + (argument == null ? "" : " " + argument));
        }

        /// <summary>On the login page: types the e-mail or mobile and the PIN, then taps "Sig In".</summary>
        public async Task SignIn(string identifier, string pin)
        {
            await Act("type", "Email or Mobile", identifier);
            await Phone.Run("type 2 " + pin);
            await Act("tap", "Sig In");
        }

        /// <summary>Taps a tab of the shell on the screen as it is now.</summary>
        public Task Tab(string name)
        {
            Screen();
            return Phone.Run("tab " + name);
        }

        public async ValueTask DisposeAsync()
        {
            Phone?.Stop();
            // The tests that follow without a phone get Xamarin.Forms' platform back, not the stopped phone's.
            Device.PlatformServices = DispatchProxy.Create<IPlatformServices, CoreTests.TestPlatformServices>();
            await Api.StopAsync();
            await Api.DisposeAsync();
            try { Directory.Delete(DataDirectory, true); } catch (IOException) { }
        }
    }
}
