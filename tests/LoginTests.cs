using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using MobilePlatform;
using PlatformServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Login and token refresh, joined as the example joins them, against the web API's stand-in on a free loopback port.
    public class LoginTests : IDisposable
    {
        /// <summary>
        /// The service password holds &amp;, + and a space, which a query string must escape, so
        /// this login passes only when the password reaches the server intact.
        /// </summary>
        private const string ServiceID = "player_one", ServicePassword = "p&ss+w rd";
        private const string EmailID = "player.two@mail.example", EmailPassword = "secret 2";

        private readonly PlatformWebApi server;
        private readonly GameObject mpGameObject = new GameObject("MPGameObject");
        private readonly IMPListener listener = DispatchProxy.Create<IMPListener, RecordingListener>();
        private readonly MPForTK mp = new MPForTK();

        public LoginTests()
        {
            // Port 0 makes the system pick a free port, which is read and then released so that
            // PlatformWebApi can listen on it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string baseUrl = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = new PlatformWebApi(baseUrl + "/");
            Environment.SetEnvironmentVariable("WWW_BASE_URL", baseUrl);
            mpGameObject.AddComponent<MPGameObject>();
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private List<(string Name, object[] Args)> Calls
        {
            get { return ((RecordingListener)listener).Calls; }
        }

        /// <summary>
        /// Clears earlier calls first, so a login made to set up the test is not counted. It then
        /// requires exactly one call and returns that call's name and first argument.
        /// </summary>
        private (string Name, object Arg) Run(IEnumerator coroutine)
        {
            Calls.Clear();
            while (coroutine.MoveNext())
            {
            }
            var call = Assert.Single(Calls);
            return (call.Name, call.Args[0]);
        }

        private (string Name, object Arg) Login(string id, string pw, string consumerKey = null)
        {
            return Run(mp.mplogin(mpGameObject, consumerKey ?? server.ConsumerKey, id, pw, listener));
        }

        private static object Fields(MPUserInfo user)
        {
            // Leaves the tokens out, so two user infos compare equal across a refresh, which
            // changes the tokens.
            return (user.cyletixSN, user.cyletixId, user.cyletixNickname, user.sex, user.legalAge, user.memberShip,
                user.authLevel, user.subAuthLevel, user.writeStatusCode);
        }

        [Fact]
        public void ServiceAccountLoginStoresTheUserInfoEncrypted()
        {
            var call = Login(ServiceID, ServicePassword);

            Assert.Equal("OnLoginSuccess", call.Name);
            MPUserInfo user = (MPUserInfo)call.Arg;
            Assert.Equal((100001L, ServiceID, "Player One", 1, 1, 1, 2, 0, 0), Fields(user));
            MPUserInfo stored = mp.GetUserInfo();
            Assert.Equal(Fields(user), Fields(stored));
            Assert.Equal((user.accessToken, user.accessTokenSecret), (stored.accessToken, stored.accessTokenSecret));
            Assert.NotEqual("", stored.accessToken);
            // The value stored under PREFS_KEY_TOKEN must differ from the token itself.
            Assert.NotEqual(user.accessToken, PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_TOKEN));
        }

        [Fact]
        public void EmailAccountLogsInWithThePasswordHash()
        {
            var call = Login(EmailID, EmailPassword);

            Assert.Equal("OnLoginSuccess", call.Name);
            Assert.Equal((100002L, EmailID, "Player Two", 2, 0, 1, 1, 1, 3), Fields((MPUserInfo)call.Arg));
        }

        [Theory]
        [InlineData(EmailID, "secret 3", null, 2002, "wrong password")]
        [InlineData(EmailID, EmailPassword, "other-key", 1001, "unknown consumer key")]
        public void FailedLoginGivesTheErrorAndClearsTheUserInfo(string id, string pw, string consumerKey, int code, string message)
        {
            // A successful login comes first, so the final check shows that the failed login
            // clears the stored user info.
            Login(ServiceID, ServicePassword);

            var call = Login(id, pw, consumerKey);

            Assert.Equal("OnError", call.Name);
            Assert.Equal((code, message), (((MPError)call.Arg).code, ((MPError)call.Arg).message));
            Assert.Equal((0L, ""), (mp.GetUserInfo().cyletixSN, mp.GetUserInfo().accessToken));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FailedRequestGivesAnError(bool refresh)
        {
            Login(ServiceID, ServicePassword);
            string accessToken = mp.GetUserInfo().accessToken;
            server.Dispose();

            var call = Run(refresh ? mp.mpIsLogin(mpGameObject, accessToken, listener)
                : mp.mplogin(mpGameObject, server.ConsumerKey, ServiceID, ServicePassword, listener));

            Assert.Equal(("OnError", 99999), (call.Name, ((MPError)call.Arg).code));
        }

        [Fact]
        public void RefreshGivesANewTokenAndTheOldOneFails()
        {
            Login(ServiceID, ServicePassword);
            MPUserInfo loggedIn = mp.GetUserInfo();

            var call = Run(mp.mpIsLogin(mpGameObject, loggedIn.accessToken, listener));

            Assert.Equal("OnValidateSuccess", call.Name);
            MPUserInfo refreshed = (MPUserInfo)call.Arg;
            Assert.NotEqual(loggedIn.accessToken, refreshed.accessToken);
            Assert.Equal(Fields(loggedIn), Fields(refreshed));
            Assert.Equal(refreshed.accessToken, mp.GetUserInfo().accessToken);
            // The refresh replaced the token in the server's table, so the old token matches no
            // login and the server answers error 1002.
            Assert.Equal("OnError", Run(mp.mpIsLogin(mpGameObject, loggedIn.accessToken, listener)).Name);
        }
    }
}
