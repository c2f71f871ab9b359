// Stand-in for the platform's web API, a sign-in server that is not rebuilt here: it answers tokenCreate.nx
// and tokenRefresh.nx on a loopback prefix that its caller gives, for the accounts of accounts.json beside it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace PlatformServer
{
    public class PlatformWebApi : IDisposable
    {
        // The key with which MPForTK.mplogin hashes the password of an email account.
        private const string HmacKey = "HMAC_KEY_PLACEHOLDER";

        private readonly HttpListener http = new HttpListener();
        private readonly JsonObject data = (JsonObject)JsonNode.Parse(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")));
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>(); // login ID → access token

        public string ConsumerKey
        {
            get { return (string)data["ConsumerKey"]; }
        }

        // prefix: such as http://127.0.0.1:8090/
        public PlatformWebApi(string prefix)
        {
            http.Prefixes.Add(prefix);
            http.Start();
            Task.Run(Serve);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = http.GetContext();
                }
                catch (Exception) // stopped
                {
                    return;
                }
                byte[] body = Encoding.UTF8.GetBytes(Answer(context.Request.Url.AbsolutePath, context.Request.QueryString).ToJsonString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private JsonObject Answer(string path, NameValueCollection query)
        {
            if (path == "/tokenCreate.nx")
            {
                if (query["consumerkey"] != ConsumerKey)
                    return Error(1001, "unknown consumer key");
                return new JsonObject { ["ErrorCode"] = 0, ["ErrorMessage"] = "", ["result"] = Login(query) };
            }
            if (path == "/tokenRefresh.nx")
            {
                string loginID = tokens.FirstOrDefault(pair => pair.Value == query["access_token"]).Key;
                if (loginID == null)
                    return Error(1002, "unknown access token");
                JsonObject result = new JsonObject();
                IssueToken(loginID, result, "Token", "TokenSecret");
                return new JsonObject { ["ErrorCode"] = 0, ["ErrorMessage"] = "", ["result"] = result };
            }
            return Error(1000, "unknown API");
        }

        private JsonObject Login(NameValueCollection query)
        {
            JsonNode account = data["Accounts"].AsArray().FirstOrDefault(a => (string)a["LoginID"] == query["loginID"]);
            if (account == null)
                return Error(2001, "unknown login ID");
            string password = (string)account["Password"];
            bool valid = query["pwdHash"] != null
                ? query["pwdHash"].Equals(Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(HmacKey), Encoding.UTF8.GetBytes(password))), StringComparison.OrdinalIgnoreCase)
                : query["password"] == password;
            if (!valid)
                return Error(2002, "wrong password");

            JsonObject result = Error(0, "");
            result["IsSuccess"] = true;
            foreach (KeyValuePair<string, JsonNode> field in account["User"].AsObject())
                result[field.Key] = field.Value.DeepClone();
            IssueToken((string)account["LoginID"], result, "AccessToken", "AccessTokenSecret");
            return result;
        }

        // A new token pair, which replaces the account's old one.
        private void IssueToken(string loginID, JsonObject into, string tokenName, string secretName)
        {
            tokens[loginID] = Guid.NewGuid().ToString("N");
            into[tokenName] = tokens[loginID];
            into[secretName] = Guid.NewGuid().ToString("N");
        }

        private static JsonObject Error(int code, string message)
        {
            return new JsonObject { ["ErrorCode"] = code, ["ErrorMessage"] = message };
        }

        public void Dispose()
        {
            http.Close();
        }
    }
}
