/*
 * Holds one recommended-friend entry as public settable properties, the element type of the list
 * passed to OnFriendListRecommendedSuccess. The using directive supplies Dictionary for
 * togetherPlayService, which is a string-to-string map.
 */
using System.Collections.Generic; 
 
namespace MobilePlatform { 
	public class MPRecommendedFriendInfo
	{
		public MPRecommendedFriendInfo()
		{
		}

		public string characterID { get; set; }
		public int characterLevel { get; set; }
		public string characterName { get; set; }
		public long characterSN { get; set; }
		public string extraData { get; set; }
		public int isUse { get; set; }
		public long cyletixSN { get; set; }
		public int p2Ping { get; set; }
		public string recommendString { get; set; }
		public string registrationDate { get; set; }
		public int score { get; set; }
		public string serviceID { get; set; }
		public int serviceServerSN { get; set; }
		public Dictionary<string, string> togetherPlayService { get; set; }
		public long userSN { get; set; }
	}
}
