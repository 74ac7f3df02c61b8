// Stand-in for GameSparks' GS client entry point.
using System;
using System.Collections.Generic;
using System.IO;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Platforms;
using UnityEngine;

namespace GameSparks.Core
{
    public static class GS
    {
        // The one switch for "the server can't be reached"; GS_OFFLINE=1 starts with it off.
        public static bool Reachable = Environment.GetEnvironmentVariable("GS_OFFLINE") != "1";
        public static readonly PlatformBase GSPlatform = new PlatformBase();
        static Action<bool> availableHandlers;
        static GSPump pump;
        static readonly Dictionary<string, Action<GSData>> listeners = new Dictionary<string, Action<GSData>>
        {
            { "ScriptMessage", ScriptMessage.Raise },
            { "TeamChatMessage", TeamChatMessage.Raise },
            { "ChallengeStartedMessage", ChallengeStartedMessage.Raise },
            { "ChallengeWonMessage", ChallengeWonMessage.Raise },
            { "ChallengeLostMessage", ChallengeLostMessage.Raise },
            { "ChallengeDrawnMessage", ChallengeDrawnMessage.Raise },
            { "ChallengeDeclinedMessage", ChallengeDeclinedMessage.Raise },
        };

        // A file named "offline" in the server folder cuts the connection while it is there.
        public static bool Available { get { return Reachable && !File.Exists(Path.Combine(GameSparksServer.Folder, "offline")); } }

        public static bool Authenticated { get { return Available && GSPlatform.UserId != null; } }

        /// <summary>
        /// Subscribing also starts the pump. Because wasAvailable starts null, the pump raises the
        /// current availability on its first frame.
        /// </summary>
        public static event Action<bool> GameSparksAvailable
        {
            add
            {
                availableHandlers += value;
                StartPump();
            }
            remove
            {
                availableHandlers -= value;
            }
        }

        static void StartPump()
        {
            if (pump == null)
            {
                GameObject go = new GameObject("GSPump");
                go.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(go);
                pump = go.AddComponent<GSPump>();
            }
        }

        // The server answers at once (match-making in the background); the game gets the answer on a later frame.
        internal static void Send(GSRequest request, Action<GSData> callback)
        {
            StartPump();
            string player = GSPlatform.UserId;
            GSData response = null;
            // Requests are answered from the local state file rather than the GameSparks service.
            // When the server is unavailable, the reply carries a connection error of UNAVAILABLE.
            Action work = () => response = Available ? GameSparksServer.Handle(player, request) : new GSData(new Dictionary<string, object> { { "error", new Dictionary<string, string> { { "connection", "UNAVAILABLE" } } } });
            Action deliver = () =>
            {
                // This server's authToken is the player id itself, so it becomes GSPlatform.UserId
                // as it stands.
                if (response.GetString("authToken") != null)
                {
                    GSPlatform.UserId = response.GetString("authToken");
                }
                callback(response);
            };
            if (request is FindMatchRequest)
            {
                Engine.Background(work, deliver);
            }
            else
            {
                work();
                Engine.Post(deliver);
            }
        }

        public class GSPump : MonoBehaviour
        {
            bool? wasAvailable;
            string stamp;
            DateTime lastPoll;

            void OnApplicationQuit()
            {
                if (Authenticated)
                {
                    GameSparksServer.Disconnect(GSPlatform.UserId);
                }
            }

            // Raises availability changes and this player's messages on the listeners.
            void Update()
            {
                if (wasAvailable != Available)
                {
                    wasAvailable = Available;
                    if (availableHandlers != null)
                    {
                        availableHandlers(Available);
                    }
                }
                if (!Authenticated)
                {
                    return;
                }
                // The state file or the folder (a "maintenance" file appearing) changed, or a while went by.
                string now = File.GetLastWriteTimeUtc(GameSparksServer.FilePath).Ticks + "/" + Directory.GetLastWriteTimeUtc(GameSparksServer.Folder).Ticks;
                if (now == stamp && (DateTime.UtcNow - lastPoll).TotalSeconds < 5)
                {
                    return;
                }
                stamp = now;
                lastPoll = DateTime.UtcNow;
                // Messages are polled from the file rather than pushed over a socket. The pump
                // reads them when the file or folder changed, and otherwise at most once every
                // five seconds.
                foreach (GSData message in GameSparksServer.TakeMessages(GSPlatform.UserId))
                {
                    Action<GSData> raise;
                    if (listeners.TryGetValue(message.GetString("type"), out raise))
                    {
                        raise(message);
                    }
                }
            }
        }
    }
}
