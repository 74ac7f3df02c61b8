// Stand-in for GameSparks' request classes.
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
    {
        public RegistrationRequest SetUserName(string v) { return Set("userName", v); }
        public RegistrationRequest SetPassword(string v) { return Set("password", v); }
        public RegistrationRequest SetDisplayName(string v) { return Set("displayName", v); }
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest SetUserName(string v) { return Set("userName", v); }
        public AuthenticationRequest SetPassword(string v) { return Set("password", v); }
    }

    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, FacebookConnectResponse>
    {
        public FacebookConnectRequest SetAccessToken(string v) { return Set("accessToken", v); }
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest SetNewPassword(string v) { return Set("newPassword", v); }
        public ChangeUserDetailsRequest SetOldPassword(string v) { return Set("oldPassword", v); }
        public ChangeUserDetailsRequest SetDisplayName(string v) { return Set("displayName", v); }
    }

    public class PushRegistrationRequest : GSTypedRequest<PushRegistrationRequest, PushRegistrationResponse>
    {
        public PushRegistrationRequest SetPushId(string v) { return Set("pushId", v); }
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
    {
    }

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest SetEventKey(string v) { return Set("eventKey", v); }
        public LogEventRequest SetEventAttribute(string k, string v) { return Set(k, v); }
        public LogEventRequest SetEventAttribute(string k, long v) { return Set(k, v); }
        public LogEventRequest SetEventAttribute(string k, GSData v) { return Set(k, v); }
        public LogEventRequest SetEventAttribute(string k, List<int> v) { return Set(k, v); }
    }

    public class LogChallengeEventRequest : GSTypedRequest<LogChallengeEventRequest, LogChallengeEventResponse>
    {
        public LogChallengeEventRequest SetChallengeInstanceId(string v) { return Set("challengeInstanceId", v); }
        public LogChallengeEventRequest SetEventKey(string v) { return Set("eventKey", v); }
        public LogChallengeEventRequest SetEventAttribute(string k, string v) { return Set(k, v); }
        public LogChallengeEventRequest SetEventAttribute(string k, long v) { return Set(k, v); }
        public LogChallengeEventRequest SetEventAttribute(string k, GSData v) { return Set(k, v); }
        public LogChallengeEventRequest SetEventAttribute(string k, List<int> v) { return Set(k, v); }
    }

    public class CreateChallengeRequest : GSTypedRequest<CreateChallengeRequest, CreateChallengeResponse>
    {
        public CreateChallengeRequest SetChallengeShortCode(string v) { return Set("challengeShortCode", v); }
        public CreateChallengeRequest SetMaxPlayers(long v) { return Set("maxPlayers", v); }
        public CreateChallengeRequest SetAccessType(string v) { return Set("accessType", v); }
        public CreateChallengeRequest SetAutoStartJoinedChallengeOnMaxPlayers(bool v) { return Set("autoStartJoinedChallengeOnMaxPlayers", v); }
        public CreateChallengeRequest SetEndTime(DateTime v) { return Set("endTime", new DateTimeOffset(v.ToUniversalTime()).ToUnixTimeMilliseconds()); }
        public CreateChallengeRequest SetUsersToChallenge(List<string> v) { return Set("usersToChallenge", v); }
    }

    public class FindChallengeRequest : GSTypedRequest<FindChallengeRequest, FindChallengeResponse>
    {
        public FindChallengeRequest SetShortCode(List<string> v) { return Set("shortCode", v); }
        public FindChallengeRequest SetAccessType(string v) { return Set("accessType", v); }
    }

    public class JoinChallengeRequest : GSTypedRequest<JoinChallengeRequest, JoinChallengeResponse>
    {
        public JoinChallengeRequest SetChallengeInstanceId(string v) { return Set("challengeInstanceId", v); }
    }

    public class GetChallengeRequest : GSTypedRequest<GetChallengeRequest, GetChallengeResponse>
    {
        public GetChallengeRequest SetChallengeInstanceId(string v) { return Set("challengeInstanceId", v); }
    }

    public class ListChallengeRequest : GSTypedRequest<ListChallengeRequest, ListChallengeResponse>
    {
        public ListChallengeRequest SetShortCode(string v) { return Set("shortCode", v); }
        public ListChallengeRequest SetState(string v) { return Set("states", new List<string> { v }); }
        public ListChallengeRequest SetStates(List<string> v) { return Set("states", v); }
        public ListChallengeRequest SetEntryCount(long v) { return Set("entryCount", v); }
    }

    public class AcceptChallengeRequest : GSTypedRequest<AcceptChallengeRequest, AcceptChallengeResponse>
    {
        public AcceptChallengeRequest SetChallengeInstanceId(string v) { return Set("challengeInstanceId", v); }
    }

    public class DeclineChallengeRequest : GSTypedRequest<DeclineChallengeRequest, DeclineChallengeResponse>
    {
        public DeclineChallengeRequest SetChallengeInstanceId(string v) { return Set("challengeInstanceId", v); }
    }

    public class FindMatchRequest : GSTypedRequest<FindMatchRequest, FindMatchResponse>
    {
        public FindMatchRequest SetMatchShortCode(string v) { return Set("matchShortCode", v); }
        public FindMatchRequest SetMatchGroup(string v) { return Set("matchGroup", v); }
        public FindMatchRequest SetSkill(long v) { return Set("skill", v); }
        public FindMatchRequest SetMaxResponseTimeInSeconds(long v) { return Set("maxResponseTimeInSeconds", v); }
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest SetLeaderboardShortCode(string v) { return Set("leaderboardShortCode", v); }
        public LeaderboardDataRequest SetEntryCount(long v) { return Set("entryCount", v); }
        public LeaderboardDataRequest SetOffset(long v) { return Set("offset", v); }
    }

    public class GetMyTeamsRequest : GSTypedRequest<GetMyTeamsRequest, GetMyTeamsResponse>
    {
        public GetMyTeamsRequest SetTeamTypes(List<string> v) { return Set("teamTypes", v); }
    }

    public class ListTeamChatRequest : GSTypedRequest<ListTeamChatRequest, ListTeamChatResponse>
    {
        public ListTeamChatRequest SetTeamId(string v) { return Set("teamId", v); }
    }

    public class SendTeamChatMessageRequest : GSTypedRequest<SendTeamChatMessageRequest, SendTeamChatMessageResponse>
    {
        public SendTeamChatMessageRequest SetTeamId(string v) { return Set("teamId", v); }
        public SendTeamChatMessageRequest SetMessage(string v) { return Set("message", v); }
    }
}
