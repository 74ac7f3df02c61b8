// Stand-in for the Facebook SDK's FB class (sign-in and Graph calls, answered from a configured identity).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public static class FB
    {
        /// <summary>The identity as JSON; when null the env var FB_IDENTITY is used.</summary>
        public static string Identity;

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            // The hide-Unity callback is never called.
            Engine.Post(() => onInitComplete());
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // The requested permissions are ignored and no login dialog is shown. Granted
            // permissions come from the identity's "permissions" list, and with no identity set
            // the result comes back cancelled.
            Engine.Post(() =>
            {
                var me = Me();
                if (me == null)
                {
                    callback(new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" });
                    return;
                }
                var granted = me.TryGetValue("permissions", out object list) && list is List<object> names ? names.Select(p => p.ToString()).ToList() : new List<string>();
                var id = Value(me, "id");
                AccessToken.CurrentAccessToken = new AccessToken("fb:" + id + ":" + Value(me, "name") + ":" + Value(me, "email"), granted);
                callback(Answer(new Dictionary<string, object> { { "user_id", id }, { "access_token", AccessToken.CurrentAccessToken.TokenString }, { "granted_permissions", granted } }));
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// The method and form data are ignored. Each query is answered locally from the identity
        /// instead of by a Graph request.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            Engine.Post(() => callback(Graph(query)));
        }

        static Result Graph(string query)
        {
            var me = IsLoggedIn ? Me() : null;
            var parts = query.TrimStart('/').Split('?');
            string path = parts[0];
            if (me != null && path == "me")
            {
                var fields = parts.Length > 1 ? parts[1].Split('&').Where(p => p.StartsWith("fields=")).SelectMany(p => p.Substring(7).Split(',')) : new[] { "name" };
                var answer = new Dictionary<string, object> { { "id", Value(me, "id") } };
                foreach (var field in fields)
                    if (me.ContainsKey(field))
                        answer[field] = me[field];
                return Answer(answer);
            }
            if (me != null && path == "me/friends")
                return Answer(new Dictionary<string, object> { { "data", me.ContainsKey("friends") ? me["friends"] : new List<object>() } });
            if (path.EndsWith("/picture"))
                return new Result { Texture = new Texture2D(Size(query, "width"), Size(query, "height")) };
            string error = me == null ? "An active access token must be used to query information about the current user." : "Unsupported get request: " + query;
            return new Result { Error = error, RawResult = JsonSerializer.Serialize(new { error = new { message = error } }) };
        }

        static Result Answer(Dictionary<string, object> answer)
        {
            string raw = JsonSerializer.Serialize(answer);
            return new Result { RawResult = raw, ResultDictionary = Json.Deserialize(raw) as Dictionary<string, object> };
        }

        // A picture's side as the query asks it; 50, the Graph default, when it doesn't.
        static int Size(string query, string key)
        {
            var m = Regex.Match(query, "[?&]" + key + "=(\\d+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : 50;
        }

        static Dictionary<string, object> Me()
        {
            return Json.Deserialize(Identity ?? Environment.GetEnvironmentVariable("FB_IDENTITY")) as Dictionary<string, object>;
        }

        static string Value(Dictionary<string, object> me, string key)
        {
            return me.ContainsKey(key) ? Convert.ToString(me[key]) : "";
        }
    }
}
