/*
 * Checks how MPGameObject turns the text sent by the native side into calls on the game's
 * listener. Each test builds a GameObject with MPGameObject, hands it a recording listener through
 * the setListener message, sends one message and then requires exactly one recorded call.
 * Friend-list messages must reach the listener method of the same name with the parsed list, page
 * index and total count. Messages without data must reach their method, and text that is not JSON
 * must end in OnError with code 99999.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MobilePlatform;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The platform's native side sends its results to MPGameObject as JSON text.
    public class FriendResultsTests
    {
        private readonly GameObject mpGameObject = new GameObject("MPGameObject");
        /// <summary>
        /// DispatchProxy.Create yields an IMPListener whose every method goes to
        /// RecordingListener.Invoke, so each call is recorded without a class that writes out the
        /// methods. xUnit makes a new instance per test, so each test starts with no calls.
        /// </summary>
        private readonly IMPListener listener = DispatchProxy.Create<IMPListener, RecordingListener>();

        public FriendResultsTests()
        {
            mpGameObject.AddComponent<MPGameObject>();
            // SendMessage hands the listener over as the single argument of setListener, in the
            // same way the native results arrive.
            mpGameObject.SendMessage("setListener", listener);
        }

        private (string Name, object[] Args) TheCall()
        {
            // Fails unless exactly one call was recorded, so a message that reaches no method, or
            // several, fails the test.
            return Assert.Single(((RecordingListener)listener).Calls);
        }

        [Theory]
        [InlineData("OnFriendListSuccess")]
        [InlineData("OnFriendListPendedSuccess")]
        [InlineData("OnFriendListRequestedSuccess")]
        [InlineData("OnFriendListBlockedSuccess")]
        [InlineData("OnOneWayFriendListSuccess")]
        public void FriendListReachesItsListenerMethod(string message)
        {
            // isTwoWay comes as the number 1, as true and not at all, and Ann has no message, to
            // check how each case is read.
            mpGameObject.SendMessage(message, "{\"pageIndex\":2,\"totalCount\":13,\"entry\":["
                + "{\"characterName\":\"Ann\",\"characterID\":\"c1\",\"date\":\"2026-01-02\",\"isTwoWay\":1},"
                + "{\"characterName\":\"Bob\",\"characterID\":\"c2\",\"message\":\"hi\",\"date\":\"2026-01-03\",\"isTwoWay\":true},"
                + "{\"characterName\":\"Cid\",\"characterID\":\"c3\",\"message\":\"yo\",\"date\":\"2026-01-04\"}]}");

            var call = TheCall();
            Assert.Equal(message, call.Name);
            var friends = (List<MPFriendInfo>)call.Args[0];
            // Both 1 and true give isTwoWay 1, and the missing one gives 0.
            Assert.Equal(new[] { "Ann c1 2026-01-02 1", "Bob c2 2026-01-03 1", "Cid c3 2026-01-04 0" },
                friends.Select(f => $"{f.characterName} {f.characterID} {f.date} {f.isTwoWay}"));
            Assert.Equal(new[] { null, "hi", "yo" }, friends.Select(f => f.message));
            // The page numbers arrive boxed, so they must be int: a boxed long 2 would not equal 2
            // here.
            Assert.Equal(2, call.Args[1]);
            Assert.Equal(13, call.Args[2]);
        }

        [Fact]
        public void RecommendedFriendListReachesTheListener()
        {
            // characterSN, cyletixSN and userSN exceed the int range, and togetherPlayService is a
            // nested object.
            mpGameObject.SendMessage("OnFriendListRecommendedSuccess", "{\"pageIndex\":1,\"totalCount\":1,\"entry\":[{"
                + "\"characterID\":\"c9\",\"characterName\":\"Dee\",\"characterLevel\":42,\"characterSN\":9000000001,"
                + "\"extraData\":\"x\",\"isUse\":true,\"cyletixSN\":7000000002,\"p2Ping\":35,\"recommendString\":\"near\","
                + "\"registrationDate\":\"2026-02-03\",\"score\":88,\"serviceID\":\"svc\",\"serviceServerSN\":3,"
                + "\"togetherPlayService\":{\"gameA\":\"2026-03-01\",\"gameB\":\"2026-03-02\"},\"userSN\":5000000003}]}");

            var call = TheCall();
            Assert.Equal("OnFriendListRecommendedSuccess", call.Name);
            var friend = Assert.Single((List<MPRecommendedFriendInfo>)call.Args[0]);
            // The large SNs must come out as long values, and isUse true must come out as 1.
            Assert.Equal(("c9", "Dee", 42, 9000000001L, "x", 1), (friend.characterID, friend.characterName, friend.characterLevel, friend.characterSN, friend.extraData, friend.isUse));
            Assert.Equal((7000000002L, 35, "near", "2026-02-03", 88), (friend.cyletixSN, friend.p2Ping, friend.recommendString, friend.registrationDate, friend.score));
            Assert.Equal(("svc", 3, 5000000003L), (friend.serviceID, friend.serviceServerSN, friend.userSN));
            Assert.Equal(new Dictionary<string, string> { { "gameA", "2026-03-01" }, { "gameB", "2026-03-02" } }, friend.togetherPlayService);
            Assert.Equal(1, call.Args[1]);
            Assert.Equal(1, call.Args[2]);
        }

        [Theory]
        [InlineData("OnRegistSuccess")]
        [InlineData("OnRemoveFriendRecommendedSuccess")]
        [InlineData("OnAddFriendSuccess")]
        [InlineData("OnRemoveFriendRequestSuccess")]
        [InlineData("OnApproveFriendSuccess")]
        [InlineData("OnIgnoreFriendRequestSuccess")]
        [InlineData("OnBlockFriendSuccess")]
        [InlineData("OnRemoveFriendSuccess")]
        [InlineData("OnUnblockFriendSuccess")]
        [InlineData("OnRemoveOneWayFriendSuccess")]
        public void ResultWithoutDataCallsItsListenerMethod(string message)
        {
            mpGameObject.SendMessage(message, "");

            Assert.Equal(message, TheCall().Name);
        }

        [Theory]
        [InlineData("OnLoginSuccess")]
        [InlineData("OnError")]
        public void TextThatIsNotJsonGivesError99999(string message)
        {
            mpGameObject.SendMessage(message, "not json");

            var call = TheCall();
            // Whether the text that is not JSON arrives as a login result or as an error, it must
            // end in OnError.
            Assert.Equal("OnError", call.Name);
            Assert.Equal(99999, ((MPError)call.Args[0]).code);
        }
    }
}
