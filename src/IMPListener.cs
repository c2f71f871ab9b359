/*
 * Declares the callbacks for login, token validation, registration, errors and friend management.
 * List callbacks receive one page of entries with its page index and total count, while action
 * callbacks take no arguments.
 */
using System.Collections.Generic;

namespace MobilePlatform {
    public interface IMPListener
    {
        void OnLoginSuccess(MPUserInfo userinfo);
		void OnValidateSuccess(MPUserInfo userinfo);
		/// <summary>
		/// This is the only failure callback here, so every declared operation shares it.
		/// </summary>
		void OnError(MPError error);
		void OnRegistSuccess();
		void OnFriendListRecommendedSuccess(List<MPRecommendedFriendInfo> arrList, int pageIndex, int totalCount);
		void OnRemoveFriendRecommendedSuccess();
		void OnAddFriendSuccess();
		void OnFriendListPendedSuccess(List<MPFriendInfo> arrList, int pageIndex, int totalCount);
		void OnRemoveFriendRequestSuccess();
		void OnFriendListRequestedSuccess(List<MPFriendInfo> arrList, int pageIndex, int totalCount);
		void OnApproveFriendSuccess();
		void OnIgnoreFriendRequestSuccess();
		void OnBlockFriendSuccess();
		void OnFriendListSuccess(List<MPFriendInfo> arrList, int pageIndex, int totalCount);
		void OnRemoveFriendSuccess();
		void OnFriendListBlockedSuccess(List<MPFriendInfo> arrList, int pageIndex, int totalCount);
		void OnUnblockFriendSuccess();
		void OnOneWayFriendListSuccess(List<MPFriendInfo> arrList, int pageIndex, int totalCount);
		void OnRemoveOneWayFriendSuccess();
    }
}
