// Stand-in for the Facebook SDK's AccessToken (token string "fb:<id>:<name>:<email>").
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>
    /// Unlike the SDK's AccessToken, this one has no UserId or expiry members.
    /// </summary>
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }

        internal AccessToken(string tokenString, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            Permissions = permissions;
        }
    }
}
