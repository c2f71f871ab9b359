/*
 * Runs the platform's token refresh and login as Unity coroutines that must be driven by
 * StartCoroutine, and reports each outcome by SendMessage on a supplied GameObject with a JSON or
 * raw response string. Each coroutine first hands the listener to that object through setListener,
 * then waits on a WWW request, parses the reply and picks OnError, OnValidateSuccess or
 * OnLoginSuccess. GetUserInfo rebuilds the stored profile from encrypted PlayerPrefs, and the
 * refresh path merges that profile with the new token pair.
 */
using System; 
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NetServ.Net.Json;
using System.Text;
using System.Security.Cryptography;

namespace MobilePlatform {

    public class MPForTK
    {
        public MPForTK()
        {
        }

        /// <summary>
        /// Each value is read by key and passed through the cryptor. Numeric fields are then parsed
        /// with int.Parse or long.Parse, which throw if the decrypted text is not a number. Missing
        /// keys fall back to the defaults shown before decryption.
        /// </summary>
        public MPUserInfo GetUserInfo()
        {

            NXUserInfoCryptor cryptor = new NXUserInfoCryptor();

            return new MPUserInfo()
            {
            	accessToken = cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_TOKEN, "")),
                accessTokenSecret = cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_TOKENSECRET, "")),
                legalAge = int.Parse(cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_AGE, "0"))),
                cyletixId = cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_ID, "")),
                cyletixNickname = cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_NICK, "")),
                cyletixSN = long.Parse(cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_SN, "0"))),
                authLevel = int.Parse(cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_ATL, "0"))),
                subAuthLevel = int.Parse(cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_SUBATL, "0"))),
                memberShip = int.Parse(cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_MEMBERSHIP, "0"))),
                writeStatusCode = int.Parse(cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_WRTSTATCODE, "0"))),
                sex = int.Parse(cryptor.decrypt(PlayerPrefs.GetString(NXPrefKeys.PREFS_KEY_SEX, "0")))
            };

        }
        
        //MPClient::AuthenticateValidate를 사용하여 accessToken을 갱신하는 함수
        public IEnumerator mpIsLogin(GameObject mpGameObject, string accessToken, IMPListener listener)
        {

            // The listener is registered before any request, so each later SendMessage in this
            // coroutine reaches an object that already holds it.
            mpGameObject.SendMessage("setListener", listener);

            //웹 요청
            WWW req = new WWW("https://mobileapi.platform.example/tokenRefresh.nx?access_token=" + accessToken);
            yield return req;

            JsonObject allObject;

            try
            {
                allObject = new JsonParser(new System.IO.StringReader(req.text), true).ParseObject();
            }
            catch (Exception)
            {
                //웹 요청 실패 또는 JSON이 아닌 응답
                mpGameObject.SendMessage("OnError", req.text);
                yield break;
            }

            // Only zero counts as success; otherwise the whole response text, not just the code,
            // goes to OnError.
            int errorCode = (int)((JsonNumber)allObject["ErrorCode"]).Value;

            //MPClient::AuthenticateValidate 실패
            if (errorCode != 0)
            {
                mpGameObject.SendMessage("OnError", req.text);
                yield break;
            }

            JsonObject resultObject = (JsonObject)allObject["result"];

            // Identity fields come from the locally stored profile, not from the response; only
            // Token and TokenSecret are taken from result.
            MPUserInfo userinfo = GetUserInfo();

            //MPClient::AuthenticateValidate 성공시 JSON 문자열을 갱신된 값으로 새로 만듦
            //MPClient::AuthenticateValidate에 반환값이 아예 없거나 반환값에 수정한 항목이 하나라도 있다면 아래 JSON 문자열을 수정해야 함
            string jsonstr = "{\"ErrorCode\":0,\"ErrorMessage\":\"\",\"IsSuccess\":true,\"CyletixSN\":" +
                userinfo.cyletixSN + ",\"CyletixID\":\"" + userinfo.cyletixId.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",\"CyletixNickName\":\"" + userinfo.cyletixNickname.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",\"Sex\":" + userinfo.sex + ",\"LegalAge\":" + userinfo.legalAge
                    + ",\"IsMembership\":" + userinfo.memberShip + ",\"MainAuthLevel\":" + userinfo.authLevel + ",\"SubAuthLevel\":" + userinfo.subAuthLevel
                    + ",\"WriteStatusCode\":" + userinfo.writeStatusCode + ",\"AccessToken\":\"" + ((JsonString)resultObject["Token"]).Value + "\",\"AccessTokenSecret\":\"" + ((JsonString)resultObject["TokenSecret"]).Value + "\"}";

            // The string above escapes backslashes before quotes in the ID and nickname: a"b
            // becomes a\"b, while escaping quotes first would give a\\"b and close the JSON string
            // early.
            mpGameObject.SendMessage("OnValidateSuccess", jsonstr);

        }

        //MPClient::Login을 사용하여 서비스 계정, 이메일 계정으로 로그인
        public IEnumerator mplogin(GameObject mpGameObject, string consumerKey, string id, string pw, IMPListener listener)
        {

            // pwKey names the query parameter that carries the password and switches to pwdHash
            // for IDs containing @; it also decides below whether the value is URL-escaped.
            string pwKey = "password";

            mpGameObject.SendMessage("setListener", listener);

            //웹 요청 직전에 이전 로그인 정보 제거
            mpGameObject.SendMessage("RemoveUserInfo", null);

            // A null ID or password ends the coroutine without any callback, after the stored user
            // info has already been removed.
            if (id == null || pw == null)
                yield break;

            //서비스 계정 로그인은 해시, 플랫폼 계정 로그인은 일반 비밀번호를 써야함
            if (id.Contains("@"))
            {
                // Use input string to calculate HMAC-SHA256 hash
                using HMACSHA256 hmac = new HMACSHA256();
                UTF8Encoding utf8 = new UTF8Encoding();
                // The key is fixed, so the same password always yields the same hash.
                hmac.Key = utf8.GetBytes("HMAC_KEY_PLACEHOLDER");
                byte[] pwdHash = hmac.ComputeHash(utf8.GetBytes(pw));

                // Convert byte array to hex string
                StringBuilder sb = new StringBuilder(pwdHash.Length * 2);
                // Each of the 32 hash bytes becomes two uppercase hex digits, giving a
                // 64-character string that needs no URL escaping.
                for (int i = 0; i < pwdHash.Length; i++)
                    sb.Append(pwdHash[i].ToString("X2"));

                pw = sb.ToString();
                pwKey = "pwdHash";

            }

            //비밀번호의 특수 문자 처리
            if (pwKey.Equals("password"))
                pw = Uri.EscapeDataString(pw);
            
            //웹 요청
            WWW req = new WWW("https://mobileapi.platform.example/tokenCreate.nx?consumerkey=" + consumerKey + "&clientip=127.0.0.1&isrequireaccesstoken=1&loginID=" + Uri.EscapeDataString(id) + "&" + pwKey + "=" + pw);
            yield return req;

            JsonObject allObject;

            try
            {
                allObject = new JsonParser(new System.IO.StringReader(req.text), true).ParseObject();
            }
            catch (Exception)
            {
                //웹 요청 실패 또는 JSON이 아닌 응답
                mpGameObject.SendMessage("OnError", req.text);
                yield break;
            }

            int errorCode = (int)((JsonNumber)allObject["ErrorCode"]).Value;

            //MPClient::Login 실패
            if (errorCode != 0)
            {
                mpGameObject.SendMessage("OnError", req.text);
                yield break;
            }

            JsonObject resultObject = (JsonObject)allObject["result"];

            // The outer ErrorCode covers the request itself, while result carries its own
            // ErrorCode for the login outcome; both must be zero to succeed.
            errorCode = (int)((JsonNumber)resultObject["ErrorCode"]).Value;

            //MPClient::Login 실패
            if (errorCode != 0)
            {
                using (JsonWriter writer = new JsonWriter())
                {
                    // A failed login is re-serialized from the result object, logged and sent to
                    // OnError, so the handler receives only result rather than the whole response.
                    resultObject.Write(writer);
                    Debug.Log(writer.ToString());
                    mpGameObject.SendMessage("OnError", writer.ToString());
                }
                yield break;
            }

            //MPClient::Login 성공
            using (JsonWriter writer = new JsonWriter())
            {
                resultObject.Write(writer);
                mpGameObject.SendMessage("OnLoginSuccess", writer.ToString());
            }
        }

    }
}
