/*
 * Turns JSON string payloads into user-info, friend-list and error objects and hands each result
 * to one listener object. Each handler takes one string. Login and validate payloads are parsed,
 * written to PlayerPrefs in encrypted form, and then passed to the listener. Error payloads first
 * clear the stored values and then report a code and message. The stored values are encrypted with
 * a 128-bit key taken from a per-device ID, which is generated once and kept in PlayerPrefs, so
 * the cipher and the handlers share that one stored ID.
 */
using System;
using System.Text;

using System.Collections.Generic;

using UnityEngine;

using NetServ.Net.Json;

namespace MobilePlatform
{

	/// <summary>
	/// Carries an error code and text to the listener. The two-argument form is used with 99998
	/// when a ThreadAbortException is caught and with 99999 for any other caught exception. The
	/// empty constructor is filled field by field from a parsed error payload.
	/// </summary>
	public class MPError
	{
		public int code { get; set; }
		public string message { get; set; }

		public MPError()
		{
		}


		public MPError(int code, string message)
		{
			this.code = code;
			this.message = message;

		}
	}

	public class NXUUID
	{
		/// <summary>
		/// Returns the ID stored under the key if one exists, or else builds one and saves it, so
		/// later calls on the same device return the same string. Deleting that pref yields a new
		/// ID, and therefore a new cipher key.
		/// </summary>
		public static string GetUUID() {
			String key = "NXUNITYUUID";
			String playerUuid;

			if (PlayerPrefs.HasKey (key)) {
				playerUuid = PlayerPrefs.GetString (key);
			} else {
				System.Random r = new System.Random();
				DateTime originTime = new DateTime(1970,1,1,8,0,0,DateTimeKind.Utc);
				// The result is the number of seconds elapsed since the fixed origin instant.
				// Convert.ToInt32 rounds it to a whole number.
				double uuid_time = (DateTime.UtcNow - originTime).TotalSeconds;
	            // Three uppercase hex pieces are joined with no separator. For example, 1000
	            // seconds gives "3E8", a Time.time of 0.5 gives 500000, which is "7A120", and a
	            // random value of 255 gives "FF", so the result is "3E87A120FF". The length varies
	            // with these values.
	            playerUuid = String.Format("{0:X}", Convert.ToInt32(uuid_time)) +
	            	String.Format("{0:X}", Convert.ToInt64(UnityEngine.Time.time * 1000000)) +
	                String.Format("{0:X}", r.Next(100000000));

	            // Saving immediately means that a later cryptor on this device derives the same
	            // key, even if the app stops before Unity's own save.
	            PlayerPrefs.SetString(key, playerUuid);
	            PlayerPrefs.Save();	
			}
			return playerUuid;
		}
	}
	

	public class MPGameObject : MonoBehaviour
	{


		/// <summary>
		/// Every handler calls this without a null check, so it must be assigned before any payload
		/// arrives.
		/// </summary>
		public IMPListener listener = null;

	
		/// <summary>
		/// Without an access modifier this method is private, so outside code sets the public field
		/// directly.
		/// </summary>
		void setListener(IMPListener listener){

			this.listener =  listener;

		}

		/// <summary>
		/// Overwrites each key instead of deleting it. Numeric fields get the encrypted text "0"
		/// and text fields get the encrypted empty string, so the keys stay present but hold reset
		/// values.
		/// </summary>
		private void RemoveUserInfo(){
			NXUserInfoCryptor cryptor = new NXUserInfoCryptor ();

			// 없애고
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_SN, cryptor.encrypt("0"));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_TOKEN, cryptor.encrypt(""));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_TOKENSECRET, cryptor.encrypt(""));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_AGE, cryptor.encrypt("0"));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_NICK, cryptor.encrypt(""));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_ID, cryptor.encrypt(""));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_ATL, cryptor.encrypt("0"));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_SUBATL, cryptor.encrypt ("0"));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_MEMBERSHIP, cryptor.encrypt ("0"));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_WRTSTATCODE, cryptor.encrypt ("0"));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_SEX, cryptor.encrypt ("0"));

			PlayerPrefs.Save();
		
		}

		/// <summary>
		/// Numbers become text through "" + value, so a serial number of 12345 is stored as the
		/// encrypted "12345". A null text field makes Encoding.UTF8.GetBytes throw
		/// ArgumentNullException. In that case the keys written before it are already set, but Save
		/// is not reached.
		/// </summary>
		private void SavePrefs(MPUserInfo info){
			NXUserInfoCryptor cryptor = new NXUserInfoCryptor ();

			// 저장하고	
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_SN, cryptor.encrypt ("" + info.cyletixSN));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_TOKEN, cryptor.encrypt(info.accessToken));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_TOKENSECRET, cryptor.encrypt(info.accessTokenSecret));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_AGE, cryptor.encrypt(""+info.legalAge));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_NICK, cryptor.encrypt(info.cyletixNickname));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_ID, cryptor.encrypt(info.cyletixId));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_ATL, cryptor.encrypt ("" + info.authLevel));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_SUBATL, cryptor.encrypt ("" + info.subAuthLevel));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_MEMBERSHIP, cryptor.encrypt ("" + info.memberShip));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_WRTSTATCODE, cryptor.encrypt ("" + info.writeStatusCode));
			PlayerPrefs.SetString (NXPrefKeys.PREFS_KEY_SEX, cryptor.encrypt ("" + info.sex));

			PlayerPrefs.Save();
		
		}

		/// <summary>
		/// Each field is cast to its expected JSON type. A value of another type makes the cast
		/// throw InvalidCastException, which the calling handlers turn into a 99999 error.
		/// </summary>
		private MPUserInfo ParseJsonUserInfo(string str){
			

			JsonObject jsonObject = new JsonParser (
				new System.IO.StringReader (str),
				true).ParseObject ();


			MPUserInfo userInfo = new MPUserInfo ();

			userInfo.accessToken = ((JsonString)jsonObject ["AccessToken"]).Value;
			userInfo.accessTokenSecret = ((JsonString)jsonObject ["AccessTokenSecret"]).Value;
			userInfo.legalAge = (int)(((JsonNumber)jsonObject ["LegalAge"]).Value);
			userInfo.cyletixId = ((JsonString)jsonObject ["CyletixID"]).Value;
			userInfo.cyletixNickname = ((JsonString)jsonObject ["CyletixNickName"]).Value;
			userInfo.cyletixSN = (long)((JsonNumber)jsonObject ["CyletixSN"]).Value;
			userInfo.authLevel = (int)((JsonNumber) jsonObject ["MainAuthLevel"]).Value;
			userInfo.subAuthLevel = (int)((JsonNumber) jsonObject ["SubAuthLevel"]).Value;
			// IsMembership may arrive as a number or as a boolean. If the number cast fails, it is
			// read as a boolean, with true giving 1 and false giving 0.
			try{
				userInfo.memberShip = (int)((JsonNumber) jsonObject ["IsMembership"]).Value;
			}catch(Exception){
				userInfo.memberShip = ((JsonBoolean) jsonObject ["IsMembership"]).Value ? 1 : 0;
			}
			userInfo.writeStatusCode = (int)((JsonNumber) jsonObject ["WriteStatusCode"]).Value;
			userInfo.sex = (int)((JsonNumber) jsonObject ["Sex"]).Value;
			

			return userInfo;
		}

		/// <summary>
		/// Parse, save, then notify, in that order. If parsing or saving throws,
		/// listener.OnLoginSuccess is not called and only OnError is reached. An exception thrown
		/// by the listener itself is also reported as 99999.
		/// </summary>
		private void OnLoginSuccess(string str){
			try{

				MPUserInfo userInfo = ParseJsonUserInfo (str);

				SavePrefs (userInfo);

				listener.OnLoginSuccess (userInfo);

			} catch (System.Threading.ThreadAbortException threadAbort){
				listener.OnError (new MPError (99998, threadAbort.ToString ()));
			} catch (Exception e) {
				listener.OnError (new MPError (99999, e.ToString()));
			}
		}


		private void OnError(string str){

			// Runs before parsing, so the stored values are reset even when the error payload
			// itself cannot be parsed.
			RemoveUserInfo ();

			try{
					
				JsonObject jsonObject = new JsonParser (
					new System.IO.StringReader (str),
					true).ParseObject ();

				MPError error = new MPError ();

				error.code = (int)((JsonNumber)jsonObject ["ErrorCode"]).Value;
				error.message = ((JsonString)jsonObject ["ErrorMessage"]).Value;

				listener.OnError (error);

			} catch (Exception e) {
				listener.OnError (new MPError (99999, e.ToString()));
			}
		}
		

		/// <summary>
		/// Follows the same parse, save and notify sequence as login, but finishes with the
		/// validate callback.
		/// </summary>
		private void OnValidateSuccess(string str){

			try{
					
				MPUserInfo userInfo = ParseJsonUserInfo (str);
				SavePrefs (userInfo);
				listener.OnValidateSuccess (userInfo);

			} catch (System.Threading.ThreadAbortException threadAbort){
				listener.OnError (new MPError (99998, threadAbort.ToString ()));
			} catch (Exception e) {
				listener.OnError (new MPError (99999, e.ToString()));
			}

		}
	

		private void OnRegistSuccess(string str){

			// The payload is not read. The try block only turns a listener exception into a 99999
			// error.
			try{

				listener.OnRegistSuccess ();

			} catch (Exception e) {
				listener.OnError (new MPError (99999, e.ToString()));
			}
		}

		/// <summary>
		/// Reads the paging numbers into the out parameters, then builds one entry per element of
		/// the "entry" array. An empty array yields an empty list, and the paging values are still
		/// set.
		/// </summary>
		private List<MPRecommendedFriendInfo> ParseJsonRecommendedFriendInfoArray(string str, out int pageIndex, out int totalCount){
				

			JsonObject jsonObject = new JsonParser (
				new System.IO.StringReader (str),
				true).ParseObject ();

			pageIndex = (int)((JsonNumber) jsonObject ["pageIndex"]).Value;
			totalCount = (int)((JsonNumber) jsonObject ["totalCount"]).Value;
		

			JsonArray jarray = (JsonArray)jsonObject ["entry"];
			
			List<MPRecommendedFriendInfo> recommendedInfos = new List<MPRecommendedFriendInfo>();

			
			for (int i = 0; i < jarray.Count; i++) {
				
				JsonObject obj = (JsonObject)jarray [i];

				MPRecommendedFriendInfo recommendedInfo = new MPRecommendedFriendInfo ();
				recommendedInfo.characterID = ((JsonString)obj ["characterID"]).Value;
				recommendedInfo.characterName = ((JsonString)obj ["characterName"]).Value;
				recommendedInfo.characterLevel = (int)((JsonNumber) obj ["characterLevel"]).Value;
				recommendedInfo.characterSN = (long)((JsonNumber) obj ["characterSN"]).Value;
				recommendedInfo.extraData = ((JsonString)obj ["extraData"]).Value;

				// Like isUse, p2Ping below accepts either a number or a boolean. A boolean maps
				// true to 1 and false to 0.
				try{
					recommendedInfo.isUse = (int)((JsonNumber) obj ["isUse"]).Value;
				}catch(Exception){
					recommendedInfo.isUse = ((JsonBoolean) obj ["isUse"]).Value ? 1 : 0;
				}
			

				recommendedInfo.cyletixSN = (long)((JsonNumber) obj ["cyletixSN"]).Value;


				try{
					recommendedInfo.p2Ping = (int)((JsonNumber) obj ["p2Ping"]).Value;
				}catch(Exception){
					recommendedInfo.p2Ping = ((JsonBoolean) obj ["p2Ping"]).Value ? 1 : 0;
				}
			

				recommendedInfo.recommendString = ((JsonString)obj ["recommendString"]).Value;
				recommendedInfo.registrationDate = ((JsonString)obj ["registrationDate"]).Value;
				recommendedInfo.score = (int)((JsonNumber) obj ["score"]).Value;
				recommendedInfo.serviceID = ((JsonString)obj ["serviceID"]).Value;
				recommendedInfo.serviceServerSN = (int)((JsonNumber) obj ["serviceServerSN"]).Value;
				recommendedInfo.togetherPlayService = new Dictionary<string, string>();

				// Each property of this nested object is copied as a string pair. A value that is
				// not a JsonString makes the cast throw, which aborts the whole list.
				JsonObject tpObject = (JsonObject)obj ["togetherPlayService"];
				foreach (KeyValuePair<string, IJsonType> d in tpObject){
					recommendedInfo.togetherPlayService.Add(d.Key, ((JsonString)d.Value).Value);
				}

				recommendedInfo.userSN = (long)((JsonNumber) obj ["userSN"]).Value;


				recommendedInfos.Add (recommendedInfo);
			}


			return recommendedInfos;

		}



		/// <summary>
		/// Has the same paging and entry layout as the recommended-friend parser, but reads fewer
		/// fields per entry and tolerates more of them being absent or of another type.
		/// </summary>
		private List<MPFriendInfo> ParseJsonFriendInfoArray(string str, out int pageIndex, out int totalCount){

			JsonObject jsonObject = new JsonParser (
				new System.IO.StringReader (str),
				true).ParseObject ();

			pageIndex = (int)((JsonNumber) jsonObject ["pageIndex"]).Value;
			totalCount = (int)((JsonNumber) jsonObject ["totalCount"]).Value;


			JsonArray jarray = (JsonArray)jsonObject ["entry"];

			List<MPFriendInfo> friendInfos = new List<MPFriendInfo>();


			for (int i = 0; i < jarray.Count; i++) {

				JsonObject obj = (JsonObject)jarray [i];

				MPFriendInfo friendInfo = new MPFriendInfo ();
				friendInfo.characterName = ((JsonString)obj ["characterName"]).Value;
				friendInfo.characterID = ((JsonString)obj ["characterID"]).Value;

		
				// If reading "message" throws, the field is set to null instead of failing the
				// whole list.
				try{
					friendInfo.message = ((JsonString)obj ["message"]).Value;
				}catch(Exception){
					friendInfo.message = null;
				}

				friendInfo.date = ((JsonString)obj ["date"]).Value;
				// Tries a number first, then a boolean, and falls back to 0 if both casts fail, so
				// this field never aborts the parse.
				try{
					friendInfo.isTwoWay = (int)((JsonNumber) obj ["isTwoWay"]).Value;
				}catch(Exception){
					try{
						friendInfo.isTwoWay = ((JsonBoolean) obj ["isTwoWay"]).Value ? 1 : 0;
					}catch(Exception){
						friendInfo.isTwoWay = 0;
					}
				}
				friendInfos.Add (friendInfo);
			}


			return friendInfos;

		}

		/// <summary>
		/// None of the list handlers catch exceptions. A parse failure leaves this method without
		/// calling the listener's OnError.
		/// </summary>
		private void OnFriendListRecommendedSuccess(string str){
			Debug.Log ("OnFriendListRecommendedSuccess");

			int pageIndex = 0;
			int totalCount = 0;

			List<MPRecommendedFriendInfo> recommendedInfos = ParseJsonRecommendedFriendInfoArray (str, out pageIndex, out totalCount);

			listener.OnFriendListRecommendedSuccess (recommendedInfos, pageIndex, totalCount);

		}

		/// <summary>
		/// The success handlers without a list ignore their payload and only log and notify.
		/// </summary>
		private void OnRemoveFriendRecommendedSuccess(string str){
			Debug.Log ("OnRemoveFriendRecommendedSuccess");
			listener.OnRemoveFriendRecommendedSuccess ();
		}

		private void OnAddFriendSuccess(string str){
			Debug.Log ("OnAddFriendSuccess");
			listener.OnAddFriendSuccess ();
		}

		private void OnFriendListPendedSuccess(string str){

			Debug.Log ("OnFriendListPendedSuccess");

			int pageIndex = 0;
			int totalCount = 0;

			List<MPFriendInfo> friendInfos = ParseJsonFriendInfoArray (str, out pageIndex, out totalCount);

			listener.OnFriendListPendedSuccess (friendInfos, pageIndex, totalCount);

		}

		private void OnRemoveFriendRequestSuccess(string str){
			Debug.Log ("OnRemoveFriendRequestSuccess");
			listener.OnRemoveFriendRequestSuccess ();
		}

		private void OnFriendListRequestedSuccess(string str){

			Debug.Log ("OnFriendListRequestedSuccess");

			int pageIndex = 0;
			int totalCount = 0;

			List<MPFriendInfo> friendInfos = ParseJsonFriendInfoArray (str, out pageIndex, out totalCount);

			listener.OnFriendListRequestedSuccess (friendInfos, pageIndex, totalCount);

		}

		private void OnApproveFriendSuccess(string str){
			Debug.Log ("OnApproveFriendSuccess");
			listener.OnApproveFriendSuccess ();
		}

		private void OnIgnoreFriendRequestSuccess(string str){
			Debug.Log ("OnIgnoreFriendRequestSuccess");
			listener.OnIgnoreFriendRequestSuccess ();
		}

		private void OnBlockFriendSuccess(string str){
			Debug.Log ("OnBlockFriendSuccess");
			listener.OnBlockFriendSuccess ();
		}

		private void OnFriendListSuccess(string str){

			Debug.Log ("OnFriendListSuccess");

			int pageIndex = 0;
			int totalCount = 0;

			List<MPFriendInfo> friendInfos = ParseJsonFriendInfoArray (str, out pageIndex, out totalCount);

			listener.OnFriendListSuccess (friendInfos, pageIndex, totalCount);

		}


		private void OnRemoveFriendSuccess(string str){
			Debug.Log ("OnRemoveFriendSuccess");
			listener.OnRemoveFriendSuccess ();
		}

		private void OnFriendListBlockedSuccess(string str){

			Debug.Log ("OnFriendListBlockedSuccess");

			int pageIndex = 0;
			int totalCount = 0;

			List<MPFriendInfo> friendInfos = ParseJsonFriendInfoArray (str, out pageIndex, out totalCount);

			listener.OnFriendListBlockedSuccess (friendInfos, pageIndex, totalCount);

		}



		private void OnUnblockFriendSuccess(string str){
			Debug.Log ("OnUnblockFriendSuccess");
			listener.OnUnblockFriendSuccess ();
		}

		private void OnOneWayFriendListSuccess(string str){

			Debug.Log ("OnOneWayFriendListSuccess");

			int pageIndex = 0;
			int totalCount = 0;

			List<MPFriendInfo> friendInfos = ParseJsonFriendInfoArray (str, out pageIndex, out totalCount);

			listener.OnOneWayFriendListSuccess (friendInfos, pageIndex, totalCount);

		}
		
		private void OnRemoveOneWayFriendSuccess(string str){
			Debug.Log ("OnRemoveOneWayFriendSuccess");
			listener.OnRemoveOneWayFriendSuccess ();
		}
		
		
	}





	/// <summary>
	/// Holds the values read from login and validate payloads. SavePrefs persists each of these
	/// properties.
	/// </summary>
	public class MPUserInfo
	{
		public string accessToken { get; set; }
		public string accessTokenSecret { get; set; }
		public int legalAge { get; set; }
		public string cyletixId { get; set; }
		public string cyletixNickname { get; set; }
		public long cyletixSN { get; set; }
		public int authLevel { get; set; }
		public int subAuthLevel { get; set; }
		public int memberShip { get; set; }
		public int writeStatusCode { get; set; }
		public int sex { get; set;}

		public MPUserInfo()
		{
		}
	}


	/// <summary>
	/// Both SavePrefs and RemoveUserInfo use these names, so changing one name affects both writing
	/// and resetting that value.
	/// </summary>
	public class NXPrefKeys{

		public static string PREFS_KEY_SN = "UNXSN";
		public static string PREFS_KEY_TOKEN = "UNXTOKEN";
		public static string PREFS_KEY_TOKENSECRET = "UNXTOKENSECRET";
		public static string PREFS_KEY_AGE = "UNXAGE";
		public static string PREFS_KEY_NICK = "UNXNICK";
		public static string PREFS_KEY_ID = "UNXID";
		public static string PREFS_KEY_ATL = "UNXATL";
		public static string PREFS_KEY_SUBATL = "UNXSUBATL";
		public static string PREFS_KEY_MEMBERSHIP = "UNXMS";
		public static string PREFS_KEY_WRTSTATCODE = "UNXWSC";
		public static string PREFS_KEY_SEX = "UNXSEX";
	}

	/// <summary>
	/// Wraps AES in ECB mode with PKCS7 padding. The key comes from the device ID, so stored values
	/// can be read back only while that ID stays the same.
	/// </summary>
	public class NXUserInfoCryptor {

		public NXUserInfoCryptor(){
			// PlayerPrefs 암호화를 위한 세팅
			rijndael = new System.Security.Cryptography.RijndaelManaged();
			rijndael.Mode = System.Security.Cryptography.CipherMode.ECB;
			rijndael.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
			rijndael.KeySize = 128;
			rijndael.BlockSize = 128;
			String uuidStr = NXUUID.GetUUID ();
			// Makes the key exactly 16 characters. Longer IDs keep their last 16 characters, and
			// shorter ones are prefixed with "P". For example, "3E87A120FF" (10 characters)
			// becomes "PPPPPP3E87A120FF".
			if (uuidStr.Length > 16) {
				uuidStr = uuidStr.Substring (uuidStr.Length - 16);
			} else if (uuidStr.Length < 16) {
				int padCount = 16 - uuidStr.Length;
				for (int i = 0; i < padCount; i++) {
					uuidStr = "P" + uuidStr;
				}
			}
			// Hex digits and "P" are single-byte in UTF-8, so 16 characters give the 16 bytes that
			// a 128-bit key needs.
			rijndael.Key = System.Text.Encoding.UTF8.GetBytes(uuidStr);
		}

		private System.Security.Cryptography.RijndaelManaged rijndael;

		/// <summary>
		/// Returns the ciphertext as Base64. Padding always adds at least one byte, so the empty
		/// string encrypts to one 16-byte block, which is 24 Base64 characters.
		/// </summary>
		public string encrypt(string text){
			

			System.Security.Cryptography.ICryptoTransform encryptor = rijndael.CreateEncryptor();

			byte[] src = System.Text.Encoding.UTF8.GetBytes(text);
			byte[] destination = encryptor.TransformFinalBlock(src, 0, src.Length);
			string base64text = System.Convert.ToBase64String(destination);
			return base64text;

		}

		public string decrypt(string base64text){
			
			// The literal values "" and "0" are returned unchanged without decrypting. Any other
			// input must be valid Base64 ciphertext made with the current key.
			if( "".CompareTo(base64text) == 0 || "0".CompareTo(base64text) == 0 )
				return base64text;
			
			System.Security.Cryptography.ICryptoTransform decryptor = rijndael.CreateDecryptor();

			byte[] src = System.Convert.FromBase64String(base64text);
			byte[] destination = decryptor.TransformFinalBlock(src, 0, src.Length);
			return System.Text.Encoding.UTF8.GetString(destination);
		}
	}
}
