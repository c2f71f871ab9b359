 
/*
 * Holds one friend entry as settable properties; isTwoWay is an int and date a string.
 */
namespace MobilePlatform { 
    public class MPFriendInfo
    { 
        public MPFriendInfo()
        {
		}

        public string message { get; set; }
        public string date { get; set; }
        public string characterName { get; set; }
        public string characterID { get; set; }
        public int isTwoWay { get; set; }
    }

}
