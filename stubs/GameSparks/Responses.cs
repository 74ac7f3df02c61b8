// Stand-in for GameSparks' response classes.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class RegistrationResponse : GSTypedResponse { }
    public class AuthenticationResponse : GSTypedResponse { }
    public class FacebookConnectResponse : GSTypedResponse { }
    public class ChangeUserDetailsResponse : GSTypedResponse { }
    public class PushRegistrationResponse : GSTypedResponse { }
    public class JoinChallengeResponse : GSTypedResponse { }
    public class AcceptChallengeResponse : GSTypedResponse { }
    public class DeclineChallengeResponse : GSTypedResponse { }
    public class LogChallengeEventResponse : GSTypedResponse { }
    public class ListTeamChatResponse : GSTypedResponse { }
    public class SendTeamChatMessageResponse : GSTypedResponse { }

    public class AccountDetailsResponse : GSTypedResponse
    {
        public string UserId { get { return BaseData.GetString("userId"); } }
        public string DisplayName { get { return BaseData.GetString("displayName"); } }
        public long? Currency1 { get { return BaseData.GetLong("currency1"); } }
        public GSData ExternalIds { get { return BaseData.GetGSData("externalIds"); } }
    }

    public class LogEventResponse : GSTypedResponse
    {
        public GSData ScriptData { get { return BaseData.GetGSData("scriptData"); } }
    }

    public class CreateChallengeResponse : GSTypedResponse
    {
        public string ChallengeInstanceId { get { return BaseData.GetString("challengeInstanceId"); } }
    }

    public class FindChallengeResponse : GSTypedResponse
    {
        public class _Challenge : GSChallenge<_Challenge._PlayerDetail>
        {
            public class _PlayerDetail : GSPlayerDetail { }
        }

        public IEnumerable<_Challenge> ChallengeInstances { get { return Items<_Challenge>("challengeInstances"); } }
    }

    public class GetChallengeResponse : GSTypedResponse
    {
        public class _Challenge : GSChallenge<_Challenge._PlayerDetail>
        {
            public class _PlayerDetail : GSPlayerDetail { }
        }

        public _Challenge Challenge { get { return GSData.Wrap<_Challenge>(BaseData.node["challenge"]); } }
    }

    public class ListChallengeResponse : GSTypedResponse
    {
        public class _Challenge : GSChallenge<_Challenge._PlayerDetail>
        {
            public class _PlayerDetail : GSPlayerDetail { }
        }

        public IEnumerable<_Challenge> ChallengeInstances { get { return Items<_Challenge>("challengeInstances"); } }
    }

    public class FindMatchResponse : GSTypedResponse
    {
        public class _Player : GSData
        {
            public string Id { get { return GetString("id"); } }
        }

        public IEnumerable<_Player> Opponents { get { return Items<_Player>("opponents"); } }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public class _LeaderboardData : GSData
        {
            public string UserId { get { return GetString("userId"); } }
            public string UserName { get { return GetString("userName"); } }
            public long? Rank { get { return GetLong("rank"); } }
            public GSData ExternalIds { get { return GetGSData("externalIds"); } }
            public long? GetNumberValue(string key) { return GetLong(key); }
        }

        public IEnumerable<_LeaderboardData> Data { get { return Items<_LeaderboardData>("data"); } }
    }

    public class GetMyTeamsResponse : GSTypedResponse
    {
        public class _Team : GSData
        {
            public class _Player : GSData
            {
                public string Id { get { return GetString("id"); } }
                public string DisplayName { get { return GetString("displayName"); } }
                public GSData ExternalIds { get { return GetGSData("externalIds"); } }
            }

            public string TeamId { get { return GetString("teamId"); } }
            public IEnumerable<_Player> Members { get { return GetList<_Player>("members") ?? new List<_Player>(); } }
        }

        public IEnumerable<_Team> Teams { get { return Items<_Team>("teams"); } }
    }
}
