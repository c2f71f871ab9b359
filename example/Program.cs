// The host's part, as Unity and a game do it: starts the stand-in of the platform's web API, puts MPGameObject
// on a GameObject, logs in, refreshes the token, prints the stored user info, then relays to the GameObject
// what the platform's native side sends, read from standard input as "<message name> <JSON text>" a line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MobilePlatform;
using PlatformServer;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- <loginID> <password> [consumerKey]");
                return 1;
            }
            string baseUrl = Environment.GetEnvironmentVariable("WWW_BASE_URL") ?? "http://127.0.0.1:8090";
            Environment.SetEnvironmentVariable("WWW_BASE_URL", baseUrl);
            using (PlatformWebApi server = new PlatformWebApi(baseUrl.TrimEnd('/') + "/"))
            {
                GameObject mpGameObject = new GameObject("MPGameObject");
                // SendMessage calls methods only on components added to this GameObject, so
                // without MPGameObject every relayed line below would reach nothing.
                mpGameObject.AddComponent<MPGameObject>();
                IMPListener listener = new PrintingListener();
                MPForTK mp = new MPForTK();

                // With two arguments the key is the server's own; a third argument is sent as
                // given, and the server answers error 1001 unless it matches. Run drives the
                // coroutine to its end, so the login has finished before GetUserInfo is read on
                // the next line.
                Run(mp.mplogin(mpGameObject, args.Length > 2 ? args[2] : server.ConsumerKey, args[0], args[1], listener));
                string accessToken = mp.GetUserInfo().accessToken;
                // An empty access token is taken to mean there was no login, and the refresh is
                // skipped.
                if (accessToken != "")
                    Run(mp.mpIsLogin(mpGameObject, accessToken, listener));
                PrintingListener.Print("GetUserInfo", mp.GetUserInfo());

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // Splits at the first space only, so the JSON text may hold spaces: OnError
                    // {"code": 5} gives the name OnError and the text {"code": 5}. A line with no
                    // space gives one part, and an empty string is sent as the value.
                    string[] message = line.Split(' ', 2);
                    try
                    {
                        mpGameObject.SendMessage(message[0], message.Length > 1 ? message[1] : "");
                    }
                    catch (Exception e) // Unity logs what a message's receiver throws, and goes on
                    {
                        // The stub invokes receivers with DoNotWrapExceptions, so e is the
                        // receiver's own exception and not a TargetInvocationException.
                        Debug.Log(e);
                    }
                }
            }
            return 0;
        }

        // Steps through a coroutine as Unity does; the WWW that it yields holds its answer already.
        private static void Run(IEnumerator coroutine)
        {
            // Values the coroutine yields are dropped. The loop ends when the coroutine returns,
            // so everything it does has run before Run returns.
            while (coroutine.MoveNext())
            {
            }
        }
    }

    // The game's listener: prints each callback with its data.
    public class PrintingListener : IMPListener
    {
        /// <summary>
        /// Public because Main also prints the stored user info with it.
        /// </summary>
        public static void Print(string callback, MPUserInfo user)
        {
            Console.WriteLine(callback + ": cyletixSN=" + user.cyletixSN + " cyletixId=" + user.cyletixId
                + " cyletixNickname=" + user.cyletixNickname + " sex=" + user.sex + " legalAge=" + user.legalAge
                + " memberShip=" + user.memberShip + " authLevel=" + user.authLevel + " subAuthLevel=" + user.subAuthLevel
                + " writeStatusCode=" + user.writeStatusCode + " accessToken=" + user.accessToken
                + " accessTokenSecret=" + user.accessTokenSecret);
        }

        /// <summary>
        /// Shared by the five listener methods that get a page of MPFriendInfo. It prints one
        /// header line with the page numbers, then one indented line per friend, and no friend
        /// lines when the list is empty.
        /// </summary>
        private static void Print(string callback, List<MPFriendInfo> arrList, int pageIndex, int totalCount)
        {
            Console.WriteLine(callback + ": pageIndex=" + pageIndex + " totalCount=" + totalCount);
            foreach (MPFriendInfo friend in arrList)
                Console.WriteLine("  characterID=" + friend.characterID + " characterName=" + friend.characterName
                    + " message=" + friend.message + " date=" + friend.date + " isTwoWay=" + friend.isTwoWay);
        }

        public void OnLoginSuccess(MPUserInfo userinfo) { Print("OnLoginSuccess", userinfo); }
        public void OnValidateSuccess(MPUserInfo userinfo) { Print("OnValidateSuccess", userinfo); }
        public void OnError(MPError error) { Console.WriteLine("OnError: code=" + error.code + " message=" + error.message); }
        public void OnRegistSuccess() { Console.WriteLine("OnRegistSuccess"); }

        /// <summary>
        /// Prints the richer recommended entries in the same shape; togetherPlayService is printed
        /// as key:value pairs joined by commas.
        /// </summary>
        public void OnFriendListRecommendedSuccess(List<MPRecommendedFriendInfo> arrList, int pageIndex, int totalCount)
        {
            Console.WriteLine("OnFriendListRecommendedSuccess: pageIndex=" + pageIndex + " totalCount=" + totalCount);
            foreach (MPRecommendedFriendInfo friend in arrList)
                Console.WriteLine("  characterID=" + friend.characterID + " characterName=" + friend.characterName
                    + " characterLevel=" + friend.characterLevel + " characterSN=" + friend.characterSN
                    + " extraData=" + friend.extraData + " isUse=" + friend.isUse + " cyletixSN=" + friend.cyletixSN
                    + " p2Ping=" + friend.p2Ping + " recommendString=" + friend.recommendString
                    + " registrationDate=" + friend.registrationDate + " score=" + friend.score
                    + " serviceID=" + friend.serviceID + " serviceServerSN=" + friend.serviceServerSN + " userSN=" + friend.userSN
                    + " togetherPlayService=" + string.Join(",", friend.togetherPlayService.Select(pair => pair.Key + ":" + pair.Value)));
        }

        public void OnRemoveFriendRecommendedSuccess() { Console.WriteLine("OnRemoveFriendRecommendedSuccess"); }
        public void OnAddFriendSuccess() { Console.WriteLine("OnAddFriendSuccess"); }
        public void OnFriendListPendedSuccess(List<MPFriendInfo> arrList, int pageIndex, int totalCount) { Print("OnFriendListPendedSuccess", arrList, pageIndex, totalCount); }
        public void OnRemoveFriendRequestSuccess() { Console.WriteLine("OnRemoveFriendRequestSuccess"); }
        public void OnFriendListRequestedSuccess(List<MPFriendInfo> arrList, int pageIndex, int totalCount) { Print("OnFriendListRequestedSuccess", arrList, pageIndex, totalCount); }
        public void OnApproveFriendSuccess() { Console.WriteLine("OnApproveFriendSuccess"); }
        public void OnIgnoreFriendRequestSuccess() { Console.WriteLine("OnIgnoreFriendRequestSuccess"); }
        public void OnBlockFriendSuccess() { Console.WriteLine("OnBlockFriendSuccess"); }
        public void OnFriendListSuccess(List<MPFriendInfo> arrList, int pageIndex, int totalCount) { Print("OnFriendListSuccess", arrList, pageIndex, totalCount); }
        public void OnRemoveFriendSuccess() { Console.WriteLine("OnRemoveFriendSuccess"); }
        public void OnFriendListBlockedSuccess(List<MPFriendInfo> arrList, int pageIndex, int totalCount) { Print("OnFriendListBlockedSuccess", arrList, pageIndex, totalCount); }
        public void OnUnblockFriendSuccess() { Console.WriteLine("OnUnblockFriendSuccess"); }
        public void OnOneWayFriendListSuccess(List<MPFriendInfo> arrList, int pageIndex, int totalCount) { Print("OnOneWayFriendListSuccess", arrList, pageIndex, totalCount); }
        public void OnRemoveOneWayFriendSuccess() { Console.WriteLine("OnRemoveOneWayFriendSuccess"); }
    }
}
