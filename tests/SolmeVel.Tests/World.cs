// A fresh web API stand-in on a free loopback port and a fresh phone storage for one test.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SolmeVelServer;
using SolmeVelWebApiSharedModel.UserAccounts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolmeVel.Tests
{
    public sealed class World : IDisposable
    {
        readonly WebApplication server;
        readonly string data = Path.Combine(Path.GetTempPath(), "solmevel-" + Guid.NewGuid().ToString("N"));
        PhoneHandle phone;

        public string Api { get; }

        public World()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Api = $"http://127.0.0.1:{port}/";
            server = StubServer.Build(new[] { "--urls", Api });
            server.StartAsync().GetAwaiter().GetResult();
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("SOLMEVEL_API", Api);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            // A new chat service too: the SendBird stand-in keeps one per process, in this data.
            AppDomain.CurrentDomain.SetData("SendBird.ChatService", null);
        }

        // The phones started next are the one named: another phone, with a storage of its own
        // (null: the first one). The web API and the chat service are the same for all.
        public void UsePhone(string name)
        {
            var folder = name == null ? data : Path.Combine(data, name);
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        // A new account; its first name is the email's name ("ana@example.com" is Ana).
        public void Register(string email, string password, int last4 = 0, string gender = null, string provider = null)
        {
            var firstname = char.ToUpper(email[0]) + email.Substring(1, email.IndexOf('@') - 1);
            using (var client = new HttpClient())
                client.PostAsJsonAsync(Api + "api/UserAccounts/Register", new RegisterModel { EmailAddress = email, Password = password, Firstname = firstname, Last4 = last4, Gender = gender, EmailProvider = provider }).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }

        // Starts the app on the phone, as after switching the phone on; a running one is shut first.
        public PhoneHandle StartPhone()
        {
            StopPhone();
            phone = new PhoneHandle();
            return phone;
        }

        // The account pays for a subscription: only a test's own call does this.
        public void MakeV1(string email) => server.Services.GetRequiredService<Store>().GrantPaidSubscription(email);

        // What the web API stand-in keeps for the account: what the app sent it.
        public UserData ServerUser(string email)
        {
            var store = server.Services.GetRequiredService<Store>();
            return store.UserFor(store.Accounts.Find(email));
        }

        // A new account, signed in on the phone through the login page.
        public PhoneHandle StartSignedIn(string email = "ana@example.com", string password = "secret1")
        {
            Register(email, password);
            return SignIn(StartPhone(), email, password);
        }

        // Signs in on the phone's login page.
        public static PhoneHandle SignIn(PhoneHandle phone, string email = "ana@example.com", string password = "secret1")
        {
            phone.Type("Tap to enter your email", email);
            phone.Type("Tap to enter your password", password);
            Assert.Contains("tabs: ", phone.Tap("Log in"));
            return phone;
        }

        // Switches the phone off; the app must not have crashed.
        void StopPhone()
        {
            if (phone == null)
                return;
            var crashes = phone.Crashes;
            phone.Dispose();
            phone = null;
            Assert.True(crashes.Length == 0, string.Join("\n", crashes));
        }

        public void Dispose()
        {
            try
            {
                StopPhone();
            }
            finally
            {
                server.DisposeAsync().AsTask().GetAwaiter().GetResult();
                Directory.Delete(data, true);
            }
        }
    }
}
