// Stand-in for the loyalty program's REST service and its OAuth/OpenID sign-in provider, neither of
// which can be had here. It serves, on the prefixes in App.config, the paths that src/App.config
// names, working on its own members (members.json) and keeping what changes in memory.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalvaLorService
{
    internal static class Program
    {
        private static readonly System.Collections.Specialized.NameValueCollection Settings = ConfigurationManager.AppSettings;
        private static readonly HashSet<string> accessTokens = new HashSet<string>();
        private static readonly Dictionary<string, string> authorizationCodes = new Dictionary<string, string>();
        // Points not yet given back, by member and referenceId
        private static readonly Dictionary<string, long> redemptions = new Dictionary<string, long>();
        private static readonly RsaSecurityKey signingKey = new RsaSecurityKey(new RSACryptoServiceProvider(2048)) { KeyId = NewId() };
        private static JArray members;

        private class Failure : Exception
        {
            public readonly int Status;
            public readonly JObject Body;

            public Failure(int status, JObject body) { Status = status; Body = body; }
        }

        private static void Main()
        {
            members = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "members.json")));
            var listener = new HttpListener();
            listener.Prefixes.Add(Settings["HttpPrefix"]);
            listener.Prefixes.Add(Settings["HttpsPrefix"]);
            listener.Start();
            Console.WriteLine("Listening on " + Settings["HttpPrefix"] + " and " + Settings["HttpsPrefix"]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status = 200;
                string body, contentType = "application/json";
                try
                {
                    JToken answer = Answer(context.Request);
                    bool text = answer.Type == JTokenType.String;
                    body = text ? (string)answer : answer.ToString(Formatting.None);
                    if (text) contentType = "text/plain";
                }
                catch (Exception exception)
                {
                    Failure failure = exception as Failure ?? Error(400, "BAD_REQUEST", "", exception.Message);
                    status = failure.Status;
                    body = failure.Body.ToString(Formatting.None);
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + status);
                try
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = contentType;
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Not answered: " + exception.Message);
                }
            }
        }

        private static JToken Answer(HttpListenerRequest request)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string route = request.HttpMethod + " " + string.Join("/", path.Select((part, i) => path[0] == "members" && i == 1 ? "*" : part));

            switch (route)
            {
                case "POST oauth2/token": return Token(request);
                case "GET members/*": return GetMember(request, path[1]);
                case "POST members/*/redemptions": return Redeem(request, path[1]);
                case "POST members/*/transactions/cancel": return Cancel(request, path[1]);
                case "GET signin/authorize": return Authorize(request);
                case "POST signin/token": return SignInToken(request);
                case "GET .well-known/openid-configuration":
                    // Only issuer and jwks_uri are served, though OpenID Connect Discovery also
                    // requires fields such as authorization_endpoint and response_types_supported.
                    return new JObject { ["issuer"] = Issuer(), ["jwks_uri"] = Settings["HttpsPrefix"] + "jwks" };
                case "GET jwks": return Jwks();
                default: throw Error(404, "NOT_FOUND", "path", "No resource at " + request.Url.AbsolutePath);
            }
        }

        private static JObject Token(HttpListenerRequest request)
        {
            string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(Settings["ClientUser"] + ":" + Settings["ClientPassword"]));
            if (request.Headers["Authorization"] != "Basic " + credentials) throw OAuthError(401, "invalid_client");
            // grant_type and scope are read from the query string only. OAuth 2.0 sends them in
            // the form-encoded body, which this stub never reads.
            if (request.QueryString["grant_type"] != "client_credentials") throw OAuthError(400, "unsupported_grant_type");
            if (request.QueryString["scope"] != Settings["Scope"]) throw OAuthError(400, "invalid_scope");

            string token = NewId();
            accessTokens.Add(token);
            // Issued tokens stay valid until the process stops, though expires_in gives 3600
            // seconds.
            return new JObject { ["token_type"] = "Bearer", ["expires_in"] = 3600, ["access_token"] = token, ["scope"] = Settings["Scope"] };
        }

        private static JObject GetMember(HttpListenerRequest request, string number)
        {
            RequireBearer(request);
            var member = (JObject)FindMember(number).DeepClone();
            foreach (string part in new[] { "Currencies", "Addresses", "Emails", "Phones" })
            {
                if (request.QueryString["include" + part] != "true") member.Remove(part.ToLower());
            }
            return member;
        }

        private static JObject Redeem(HttpListenerRequest request, string number)
        {
            RequireBearer(request);
            JObject member = FindMember(number);
            JObject redemption = JObject.Parse(ReadBody(request));
            string referenceId = (string)redemption["referenceId"];
            long amount = (long?)redemption["providedAmount"] ?? 0;
            JObject points = Points(member);
            string key = member["memberIdentifier"] + "/" + referenceId;

            if (redemptions.ContainsKey(key)) throw Error(409, "DUPLICATE_REFERENCE", "referenceId", "Reference " + referenceId + " is already redeemed");
            if (amount <= 0 || amount > (long)points["available"])
                throw Error(422, "INSUFFICIENT_BALANCE", "providedAmount", "Amount " + amount + " is not within the available balance " + points["available"]);

            AddPoints(points, -amount);
            redemptions[key] = amount;
            return new JObject
            {
                ["memberRedemptionId"] = NewId(),
                ["redemptionItemCode"] = redemption["redemptionItemCode"],
                ["referenceId"] = referenceId,
                ["quantity"] = redemption["quantity"],
                ["currencyValue"] = amount
            };
        }

        private static JObject Cancel(HttpListenerRequest request, string number)
        {
            RequireBearer(request);
            JObject member = FindMember(number);
            JObject cancel = JObject.Parse(ReadBody(request));
            string referenceId = (string)cancel["referenceId"];
            string key = member["memberIdentifier"] + "/" + referenceId;

            if (!redemptions.TryGetValue(key, out long remaining)) throw Error(404, "REDEMPTION_NOT_FOUND", "referenceId", "No redemption " + referenceId);
            long.TryParse((string)cancel["transactionPartner"]?["amount"], out long amount);
            amount = amount > 0 ? Math.Min(amount, remaining) : remaining;

            AddPoints(Points(member), amount);
            redemptions[key] = remaining - amount;
            return new JObject
            {
                ["transactionId"] = NewId(),
                ["referenceId"] = referenceId,
                ["memberIdentifier"] = member["memberIdentifier"],
                ["accountNumber"] = member["accountNumber"],
                ["transactionDateTime"] = DateTime.UtcNow.ToString("o"),
                ["description"] = amount + " points returned",
                ["typeCode"] = "CANCEL"
            };
        }

        // The sign-in step without a login page: the member named gets a one-time code.
        private static JToken Authorize(HttpListenerRequest request)
        {
            // The code comes back as the plain-text body, whereas an OAuth 2.0 authorization
            // endpoint redirects to the client's redirect_uri with it.
            string code = NewId();
            authorizationCodes[code] = (string)FindMember(request.QueryString["member"] ?? "")["accountNumber"];
            return code;
        }

        private static JObject SignInToken(HttpListenerRequest request)
        {
            var form = HttpUtility.ParseQueryString(ReadBody(request));
            string code = form["code"] ?? "";
            if (form["grant_type"] != "authorization_code") throw OAuthError(400, "unsupported_grant_type");
            if (!Settings["OAuthClientIds"].Split(' ').Contains(form["client_id"])) throw OAuthError(401, "invalid_client");
            if (form["redirect_uri"] != Settings["OAuthRedirectUri"] || !authorizationCodes.TryGetValue(code, out string accountNumber))
                throw OAuthError(400, "invalid_grant");
            authorizationCodes.Remove(code);

            var idToken = new JwtSecurityToken(Issuer(), form["client_id"],
                new[] { new Claim("sub", accountNumber), new Claim(Settings["AccountClaim"], accountNumber) },
                DateTime.UtcNow, DateTime.UtcNow.AddHours(1), new SigningCredentials(signingKey, SecurityAlgorithms.RsaSha256));
            return new JObject
            {
                ["accessToken"] = NewId(),
                ["id_token"] = new JwtSecurityTokenHandler().WriteToken(idToken),
                ["scope"] = "openid",
                ["expires_in"] = 3600,
                ["token_type"] = "Bearer"
            };
        }

        private static JObject Jwks()
        {
            RSAParameters key = signingKey.Rsa.ExportParameters(false);
            return new JObject
            {
                ["keys"] = new JArray(new JObject
                {
                    ["kty"] = "RSA", ["use"] = "sig", ["alg"] = "RS256", ["kid"] = signingKey.KeyId,
                    ["n"] = Base64UrlEncoder.Encode(key.Modulus), ["e"] = Base64UrlEncoder.Encode(key.Exponent)
                })
            };
        }

        private static void RequireBearer(HttpListenerRequest request)
        {
            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !accessTokens.Contains(authorization.Substring(7)))
                throw Error(401, "UNAUTHORIZED", "Authorization", "A bearer token issued by this service is required");
        }

        private static JObject FindMember(string number)
        {
            return members.OfType<JObject>().FirstOrDefault(m => (string)m["memberIdentifier"] == number || (string)m["accountNumber"] == number)
                ?? throw Error(404, "MEMBER_NOT_FOUND", "memberIdentifier", "Member " + number + " was not found");
        }

        private static JObject Points(JObject member)
        {
            return member["currencies"]?.OfType<JObject>().FirstOrDefault(c => (string)c["typeCode"] == "POINTS")
                ?? throw Error(422, "NO_POINTS", "currencies", "Member has no POINTS currency");
        }

        private static void AddPoints(JObject points, long amount)
        {
            points["available"] = (long)points["available"] + amount;
            points["redeemed"] = (long)points["redeemed"] - amount;
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static string Issuer() => Settings["HttpsPrefix"].TrimEnd('/');

        private static string NewId() => Guid.NewGuid().ToString("N");

        private static Failure OAuthError(int status, string error) => new Failure(status, new JObject { ["error"] = error });

        private static Failure Error(int status, string code, string fieldName, string message)
        {
            return new Failure(status, new JObject
            {
                ["errors"] = new JArray(new JObject { ["code"] = code, ["fieldName"] = fieldName, ["message"] = message })
            });
        }
    }
}
