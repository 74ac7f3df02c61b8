// Stand-in for GameSparks' message classes.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public class GSMessage<T> : GSData where T : GSMessage<T>, new()
    {
        public static Action<T> Listener;

        internal static void Raise(GSData data)
        {
            if (Listener != null)
            {
                Listener(new T { node = data.node });
            }
        }
    }

    public class GSChallengeMessage<T> : GSMessage<T> where T : GSChallengeMessage<T>, new()
    {
        public class _Challenge : GSChallenge<_Challenge._PlayerDetail>
        {
            public class _PlayerDetail : GSPlayerDetail { }
        }

        public _Challenge Challenge { get { return Wrap<_Challenge>(node["challenge"]); } }
    }

    public class ScriptMessage : GSMessage<ScriptMessage>
    {
        public string ExtCode { get { return GetString("extCode"); } }
        public GSData Data { get { return GetGSData("data"); } }
    }

    public class TeamChatMessage : GSMessage<TeamChatMessage>
    {
        public string TeamId { get { return GetString("teamId"); } }
        public string OwnerId { get { return GetString("ownerId"); } }
        public string Who { get { return GetString("who"); } }
        public string Message { get { return GetString("message"); } }
    }

    public class ChallengeStartedMessage : GSChallengeMessage<ChallengeStartedMessage> { }
    public class ChallengeWonMessage : GSChallengeMessage<ChallengeWonMessage> { }
    public class ChallengeLostMessage : GSChallengeMessage<ChallengeLostMessage> { }
    public class ChallengeDrawnMessage : GSChallengeMessage<ChallengeDrawnMessage> { }
    public class ChallengeDeclinedMessage : GSChallengeMessage<ChallengeDeclinedMessage> { }
}
