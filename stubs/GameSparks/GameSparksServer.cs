// Stand-in for GameSparks' server: players, challenges, match-making, leaderboards, teams and outboxes in one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using GameSparks.Api;
using GameSparks.Core;
using UnityEngine;

namespace GameSparks
{
    public static class GameSparksServer
    {
        public const string Bot = "56dfab0ab545f904b803de20";
        public const int QuestionVersion = 1, EasyCount = 8;
        // Seconds until a bot joins a public partnership nobody joined; below 0 it never does.
        public static double BotJoinSeconds = 30;
        static readonly object gate = new object();
        static readonly System.Random random = new System.Random();
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        static readonly string[] statKeys = { "innings_pvp", "wins", "draws", "losses", "runs_pvp", "sixes_pvp", "fours_pvp", "perfect_matches", "innings_partnership", "high_score_partnership", "high_score_individual", "runs_partnership", "not_out", "sixes", "fours" };

        public static string Folder { get { return Environment.GetEnvironmentVariable("GS_SERVER_DIR") ?? Application.persistentDataPath; } }

        public static string FilePath { get { return Path.Combine(Folder, "gamesparks.json"); } }

        static double Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

        // Runs one request as the given player (null before authentication), the way a client session would.
        public static GSData Handle(string playerId, GSRequest request)
        {
            if (request.Type == "FindMatch")
            {
                return new GSData { node = FindMatch(playerId, request.Data) };
            }
            return new GSData { node = Run(s => new Call(s, playerId, request.Data).Answer(request.Type)) };
        }

        // Hands over and clears the player's outbox; also marks the player as online.
        public static List<GSData> TakeMessages(string playerId)
        {
            string flag = Path.Combine(Folder, "maintenance");
            if (File.Exists(flag))
            {
                File.Delete(flag);
                StartMaintenance();
            }
            return Run(s =>
            {
                Player p;
                if (s.Players.TryGetValue(playerId, out p) && Now - p.Seen > 5000)
                {
                    p.Seen = Now;
                }
                List<JsonObject> box;
                if (!s.Outbox.TryGetValue(playerId, out box))
                {
                    return new List<GSData>();
                }
                s.Outbox.Remove(playerId);
                return box.Select(m => new GSData { node = m }).ToList();
            });
        }

        // The player's session ends (the app quits): remembered as the last disconnect; a running live over goes to the player who stayed.
        public static void Disconnect(string playerId)
        {
            Run(s =>
            {
                Player p = s.Find(playerId);
                if (p != null)
                {
                    p.LastDisconnect = Now;
                }
                foreach (Challenge c in s.LiveOvers(playerId))
                {
                    c.Put("DCWinner", c.Other(playerId));
                    s.Result(c, c.Other(playerId));
                }
                return 0;
            });
        }

        public static void StartMaintenance()
        {
            Run(s =>
            {
                foreach (string id in s.Players.Keys)
                {
                    s.Script(id, "maintenanceStart", Obj("StartTime", Now));
                }
                return 0;
            });
        }

        /// <summary>
        /// All server state lives in one local JSON file. Each call reads and rewrites it under an
        /// exclusive file lock, so game processes sharing the folder see each other's changes.
        /// </summary>
        static T Run<T>(Func<State, T> apply)
        {
            lock (gate)
            {
                Directory.CreateDirectory(Folder);
                FileStream fs = null;
                while (fs == null)
                {
                    try
                    {
                        fs = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(5);
                    }
                }
                using (fs)
                {
                    byte[] old = new byte[fs.Length];
                    fs.ReadExactly(old);
                    State s = old.Length > 0 ? JsonSerializer.Deserialize<State>(old, options) : new State();
                    s.JoinBots();
                    T result = apply(s);
                    byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(s, options);
                    if (!bytes.AsSpan().SequenceEqual(old))
                    {
                        fs.SetLength(0);
                        fs.Write(bytes);
                    }
                    return result;
                }
            }
        }

        static JsonObject FindMatch(string me, GSData a)
        {
            string code = a.GetString("matchShortCode") + "/" + a.GetString("matchGroup");
            double until = Now + (a.GetLong("maxResponseTimeInSeconds") ?? 6) * 1000;
            string opponent = Run(s =>
            {
                s.Matches.RemoveAll(m => m.Player == me || (m.Opponent == null && m.Until < Now));
                Match other = s.Matches.FirstOrDefault(m => m.Code == code && m.Opponent == null);
                if (other != null)
                {
                    other.Opponent = me;
                    return other.Player;
                }
                s.Matches.Add(new Match { Player = me, Code = code, Until = until });
                return null;
            });
            bool waiting = opponent == null;
            while (waiting)
            {
                Thread.Sleep(100);
                Run(s =>
                {
                    Match m = s.Matches.FirstOrDefault(x => x.Player == me);
                    waiting = m != null && m.Opponent == null && Now < m.Until;
                    if (!waiting)
                    {
                        opponent = m == null ? null : m.Opponent;
                        s.Matches.Remove(m);
                    }
                    return 0;
                });
            }
            return opponent == null ? Err("match", "NOT_FOUND") : Obj("opponents", new JsonArray(Obj("id", opponent)));
        }

        static JsonObject Obj(params object[] pairs)
        {
            JsonObject o = new JsonObject();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                o[(string)pairs[i]] = pairs[i + 1] is JsonNode ? ((JsonNode)pairs[i + 1]).DeepClone() : GSData.ToNode(pairs[i + 1]);
            }
            return o;
        }

        static JsonObject Err(string key, string value)
        {
            return Obj("error", Obj(key, value));
        }

        static string QuestionUrl()
        {
            return new Uri(Path.Combine(Path.GetDirectoryName(typeof(GameSparksServer).Assembly.Location), "GameSparks", "Questions.xml")).AbsoluteUri;
        }

        internal class Player
        {
            public string Id, UserName, Password, DisplayName, FbId, PushId;
            public long Currency1, Level = 1, Exp, Multiplier = 10, Available = 1, TimeOffset;
            public double LastDisconnect, Seen;
            public Dictionary<string, long> Stats = new Dictionary<string, long>(), Partners = new Dictionary<string, long>();

            public long Stat(string key)
            {
                long v;
                return Stats.TryGetValue(key, out v) ? v : 0;
            }
        }

        internal class Challenge
        {
            public string Id, ShortCode, AccessType, Challenger, NextPlayer, State = "ISSUED";
            public long MaxPlayers, Seq;
            public List<string> Challenged = new List<string>(), Accepted = new List<string>();
            public JsonObject ScriptData = new JsonObject(), BotJoin;

            [JsonIgnore]
            public GSData Data { get { return new GSData { node = ScriptData }; } }

            [JsonIgnore]
            public IEnumerable<string> Members { get { return Accepted.Union(Challenged).Union(new[] { Challenger }); } }

            public string Other(string me)
            {
                return Members.FirstOrDefault(x => x != me);
            }

            public long Get(string key)
            {
                return Data.GetLong(key) ?? 0;
            }

            public void Put(params object[] pairs)
            {
                foreach (KeyValuePair<string, JsonNode> kv in Obj(pairs).ToList())
                {
                    ScriptData[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
                }
            }

            public void Copy(GSData from, string prefix, params string[] keys)
            {
                foreach (string k in keys.Where(x => from != null && from.ContainsKey(x)))
                {
                    ScriptData[prefix + k] = from.node[k] == null ? null : from.node[k].DeepClone();
                }
            }
        }

        internal class Team
        {
            public string TeamId, TeamType, Owner;
            public List<string> Members = new List<string>();
            public List<JsonObject> Messages = new List<JsonObject>();
        }

        internal class Match
        {
            public string Player, Code, Opponent;
            public double Until;
        }

        internal class Board
        {
            public string Field;
            public Dictionary<string, long> Scores = new Dictionary<string, long>();
        }

        internal class Pair
        {
            public string Player1, Player2;
            public long Score;
        }

        internal class State
        {
            public long NextSeq;
            public Dictionary<string, Player> Players = new Dictionary<string, Player>();
            public Dictionary<string, Challenge> Challenges = new Dictionary<string, Challenge>();
            public Dictionary<string, Board> Boards = new Dictionary<string, Board>();
            public Dictionary<string, Pair> PartnershipBoard = new Dictionary<string, Pair>();
            public Dictionary<string, Team> Teams = new Dictionary<string, Team>();
            public List<Match> Matches = new List<Match>();
            public Dictionary<string, List<JsonObject>> Outbox = new Dictionary<string, List<JsonObject>>();

            public Player Find(string id)
            {
                Player p;
                return id != null && Players.TryGetValue(id, out p) ? p : null;
            }

            // The running live (not offline) head-to-head challenges the player is in.
            public IEnumerable<Challenge> LiveOvers(string player)
            {
                return Challenges.Values.Where(x => x.ShortCode == "pvp" && x.State == "RUNNING" && !x.ScriptData.ContainsKey("offline") && x.Members.Contains(player));
            }

            public void Send(string to, string type, JsonObject message)
            {
                if (Find(to) == null)
                {
                    return;
                }
                if (!Outbox.ContainsKey(to))
                {
                    Outbox[to] = new List<JsonObject>();
                }
                message["type"] = type;
                Outbox[to].Add(message);
            }

            public void Script(string to, string extCode, JsonObject data)
            {
                Send(to, "ScriptMessage", Obj("extCode", extCode, "data", data));
            }

            public void Notify(Challenge c, string type, string only = null)
            {
                foreach (string id in c.Members.Where(x => only == null || x == only))
                {
                    Send(id, type, Obj("challenge", View(c)));
                }
            }

            // Won to the winner and Lost to the other, or Drawn to both when there is no winner.
            public void Result(Challenge c, string winner)
            {
                c.State = "COMPLETE";
                c.Put("endTime", Now);
                foreach (string id in c.Members)
                {
                    Send(id, winner == null ? "ChallengeDrawnMessage" : id == winner ? "ChallengeWonMessage" : "ChallengeLostMessage", Obj("challenge", View(c)));
                }
            }

            public JsonObject Detail(string id, Challenge c)
            {
                Player p = Find(id);
                if (p == null)
                {
                    return Obj("id", id, "name", c == null ? null : c.Data.GetString("bot"), "externalIds", new JsonObject());
                }
                return Obj("id", id, "name", p.DisplayName, "externalIds", p.FbId == null ? new JsonObject() : Obj("FB", p.FbId));
            }

            public JsonObject View(Challenge c)
            {
                JsonObject v = Obj("challengeId", c.Id, "shortCode", c.ShortCode, "state", c.State, "nextPlayer", c.NextPlayer, "challenger", Detail(c.Challenger, c), "scriptData", c.ScriptData);
                if (c.Accepted.Count > 0)
                {
                    v["accepted"] = new JsonArray(c.Accepted.Select(x => (JsonNode)Detail(x, c)).ToArray());
                }
                if (c.Challenged.Count > 0)
                {
                    v["challenged"] = new JsonArray(c.Challenged.Select(x => (JsonNode)Detail(x, c)).ToArray());
                }
                return v;
            }

            public void Chat(Team t, Player from, string text)
            {
                t.Messages.Add(Obj("when", Now, "who", from.DisplayName, "whoId", from.Id, "message", text));
                foreach (string id in t.Members)
                {
                    Send(id, "TeamChatMessage", Obj("teamId", t.TeamId, "ownerId", from.Id, "who", from.DisplayName, "message", text));
                }
            }

            // A bot asked for by botPartnershipJoin takes the empty seat once its time has come.
            public void JoinBots()
            {
                foreach (Challenge c in Challenges.Values.Where(x => x.BotJoin != null))
                {
                    GSData b = new GSData { node = c.BotJoin };
                    if (c.State != "ISSUED" || c.Accepted.Count > 1)
                    {
                        c.BotJoin = null;
                    }
                    else if (Now >= b.GetDouble("at"))
                    {
                        long runs = b.GetLong("runs") ?? 0;
                        c.Put("bot", b.GetString("bot"), Bot + "runs", runs, Bot + "turns", 3, Bot + "runsSet", new List<long> { runs }, "totalRuns", c.Get("totalRuns") + runs, "lastTurnTime", Now);
                        c.Accepted.Add(Bot);
                        c.State = "RUNNING";
                        c.NextPlayer = c.Challenger;
                        c.BotJoin = null;
                    }
                }
            }
        }

        // One request by one player against the loaded state.
        class Call
        {
            readonly State s;
            readonly string me;
            readonly GSData a;

            public Call(State s, string me, GSData a)
            {
                this.s = s;
                this.me = me;
                this.a = a;
            }

            string S(string key)
            {
                return a.GetString(key);
            }

            long N(string key)
            {
                return a.GetLong(key) ?? 0;
            }

            Challenge Ch(string id)
            {
                Challenge c;
                return id != null && s.Challenges.TryGetValue(id, out c) ? c : null;
            }

            JsonObject Auth(Player p)
            {
                p.Seen = Now;
                // The authToken is the player id itself, unlike GameSparks, whose token is a
                // separate session credential.
                return Obj("authToken", p.Id, "userId", p.Id, "displayName", p.DisplayName);
            }

            JsonObject Accept(Challenge c)
            {
                c.Accepted.Add(me);
                if (c.Accepted.Count >= c.MaxPlayers)
                {
                    c.State = "RUNNING";
                    c.NextPlayer = me;
                    c.Put(me + "sixes", 0, me + "fours", 0);
                    s.Notify(c, "ChallengeStartedMessage");
                }
                return Obj("challengeInstanceId", c.Id);
            }

            bool InState(Challenge c, string state)
            {
                switch (state)
                {
                    case "RECEIVED":
                        return c.State == "ISSUED" && c.Challenged.Contains(me) && !c.Accepted.Contains(me);
                    case "ISSUED":
                        return c.State == "ISSUED" && c.Challenger == me;
                }
                return c.State == state && c.Members.Contains(me);
            }

            public JsonObject Answer(string type)
            {
                Player p = s.Find(me);
                switch (type)
                {
                    case "Registration":
                        if (s.Players.Values.Any(x => x.UserName == S("userName")))
                        {
                            return Err("USERNAME", "TAKEN");
                        }
                        p = new Player { Id = Guid.NewGuid().ToString("N").Substring(0, 24), UserName = S("userName"), Password = S("password"), DisplayName = S("displayName") };
                        s.Players[p.Id] = p;
                        return Auth(p);
                    case "Authentication":
                        p = s.Players.Values.FirstOrDefault(x => x.UserName == S("userName") && x.Password == S("password"));
                        return p == null ? Err("DETAILS", "UNRECOGNISED") : Auth(p);
                    case "FacebookConnect":
                        // The sign-in stand-in's token reads "fb:<id>:<name>:<email>".
                        string[] token = (S("accessToken") ?? "").Split(':');
                        if (token.Length < 4 || token[0] != "fb")
                        {
                            return Err("accessToken", "NOT_VALID");
                        }
                        p = s.Players.Values.FirstOrDefault(x => x.FbId == token[1]) ?? p;
                        if (p == null)
                        {
                            return Err("authentication", "NOT_AUTHORISED");
                        }
                        p.FbId = token[1];
                        return Auth(p);
                }
                if (p == null)
                {
                    return Err("authentication", "NOT_AUTHORISED");
                }
                Challenge c = Ch(S("challengeInstanceId"));
                switch (type)
                {
                    case "ChangeUserDetails":
                        p.DisplayName = S("displayName") ?? p.DisplayName;
                        p.Password = S("newPassword") ?? p.Password;
                        return new JsonObject();
                    case "AccountDetails":
                        return Obj("userId", p.Id, "displayName", p.DisplayName, "currency1", p.Currency1, "externalIds", p.FbId == null ? null : Obj("FB", p.FbId));
                    case "PushRegistration":
                        p.PushId = S("pushId");
                        return new JsonObject();
                    case "CreateChallenge":
                        c = new Challenge { Id = Guid.NewGuid().ToString("N").Substring(0, 24), Seq = ++s.NextSeq, ShortCode = S("challengeShortCode"), AccessType = S("accessType"), MaxPlayers = N("maxPlayers"), Challenger = me, Challenged = a.GetStringList("usersToChallenge") ?? new List<string>(), Accepted = new List<string> { me } };
                        s.Challenges[c.Id] = c;
                        return Obj("challengeInstanceId", c.Id);
                    case "FindChallenge":
                        List<string> codes = a.GetStringList("shortCode") ?? new List<string>();
                        return Obj("challengeInstances", new JsonArray(s.Challenges.Values.Where(x => x.AccessType == "PUBLIC" && x.State == "ISSUED" && codes.Contains(x.ShortCode) && x.Challenger != me && x.Accepted.Count < x.MaxPlayers && !x.ScriptData.ContainsKey("bot") && x.ScriptData.ContainsKey("totalRuns")).OrderBy(x => x.Seq).Select(x => (JsonNode)s.View(x)).ToArray()));
                    case "JoinChallenge":
                        if (c == null || c.AccessType != "PUBLIC" || c.State != "ISSUED" || c.Accepted.Contains(me) || c.Accepted.Count >= c.MaxPlayers)
                        {
                            return Err("challengeInstanceId", "NOT_JOINABLE");
                        }
                        return Accept(c);
                    case "AcceptChallenge":
                        if (c == null || c.State != "ISSUED" || !c.Challenged.Contains(me) || c.Accepted.Contains(me))
                        {
                            return Err("challengeInstanceId", "INVALID");
                        }
                        return Accept(c);
                    case "DeclineChallenge":
                        if (c == null || !c.Challenged.Contains(me))
                        {
                            return Err("challengeInstanceId", "INVALID");
                        }
                        c.State = "DECLINED";
                        c.Put("endTime", Now);
                        s.Notify(c, "ChallengeDeclinedMessage", c.Challenger);
                        return Obj("challengeInstanceId", c.Id);
                    case "GetChallenge":
                        return c == null ? Err("challengeInstanceId", "INVALID") : Obj("challenge", s.View(c));
                    case "ListChallenge":
                        List<string> states = a.GetStringList("states") ?? new List<string>();
                        return Obj("challengeInstances", new JsonArray(s.Challenges.Values.Where(x => x.ShortCode == S("shortCode") && states.Any(st => InState(x, st))).OrderByDescending(x => x.Seq).Take((int)(a.GetLong("entryCount") ?? 50)).Select(x => (JsonNode)s.View(x)).ToArray()));
                    case "LeaderboardData":
                        Board board;
                        if (!s.Boards.TryGetValue(S("leaderboardShortCode") ?? "", out board))
                        {
                            board = new Board();
                        }
                        long offset = N("offset");
                        return Obj("data", new JsonArray(board.Scores.OrderByDescending(x => x.Value).Skip((int)offset).Take((int)(a.GetLong("entryCount") ?? 16)).Select((x, i) => (JsonNode)Obj("userId", x.Key, "userName", s.Find(x.Key) == null ? null : s.Find(x.Key).DisplayName, "externalIds", s.Detail(x.Key, null)["externalIds"], "rank", offset + i + 1, board.Field, x.Value)).ToArray()));
                    case "GetMyTeams":
                        List<string> teamTypes = a.GetStringList("teamTypes");
                        return Obj("teams", new JsonArray(s.Teams.Values.Where(t => t.Members.Contains(me) && (teamTypes == null || teamTypes.Contains(t.TeamType))).Select(t => (JsonNode)Obj("teamId", t.TeamId, "teamType", t.TeamType, "owner", t.Owner, "members", new JsonArray(t.Members.Select(m => (JsonNode)Obj("id", m, "displayName", s.Detail(m, null)["name"], "externalIds", s.Detail(m, null)["externalIds"])).ToArray()))).ToArray()));
                    case "ListTeamChat":
                    case "SendTeamChatMessage":
                        Team team;
                        if (!s.Teams.TryGetValue(S("teamId") ?? "", out team) || !team.Members.Contains(me))
                        {
                            return Err("teamId", "INVALID");
                        }
                        if (type == "ListTeamChat")
                        {
                            return Obj("messages", new JsonArray(Enumerable.Reverse(team.Messages).Select(m => m.DeepClone()).ToArray()));
                        }
                        s.Chat(team, p, S("message"));
                        return new JsonObject();
                    case "LogEvent":
                    case "LogChallengeEvent":
                        c = c ?? Ch(S("ID") ?? S("ChallengeID") ?? S("challengeID"));
                        JsonObject scriptData = Event(S("eventKey"), p, c);
                        return scriptData == null ? new JsonObject() : scriptData.ContainsKey("error") ? scriptData : Obj("scriptData", scriptData);
                }
                return Err("request", "UNKNOWN");
            }

            // The event keys the game's scripts handle: store what is sent, answer what is read, relay what the other player is meant to get.
            JsonObject Event(string key, Player p, Challenge c)
            {
                GSData d = a.GetGSData("pvpdata") ?? a.GetGSData("Data");
                string other = c == null ? null : c.Other(me);
                if (c == null && (key.StartsWith("takeTurn") || key.StartsWith("pvp") || key.StartsWith("bot") || key == "challengeInit" || key == "setPvpData"))
                {
                    return Err("challengeInstanceId", "INVALID");
                }
                switch (key)
                {
                    case "checkQuestionData":
                        return Obj("new", N("currentVersion") != QuestionVersion, "url", QuestionUrl(), "version", QuestionVersion, "easyCount", EasyCount);
                    case "getData":
                        Player o = s.Find(S("playerid"));
                        if (o == null)
                        {
                            return new JsonObject();
                        }
                        JsonObject data = Obj("level", o.Level, "exp", o.Exp, "multiplier", o.Multiplier, "name", o.DisplayName, "fbId", o.FbId, "online", Now - o.Seen < 15000, "available", o.Available);
                        if (o.LastDisconnect > 0)
                        {
                            data["lastDisconnect"] = o.LastDisconnect;
                        }
                        return data;
                    case "viewProfile":
                        o = s.Find(S("Id")) ?? new Player();
                        JsonObject stats = Obj("level", o.Level, "exp", o.Exp);
                        foreach (string k in statKeys)
                        {
                            stats[k] = o.Stat(k);
                        }
                        if (o.Partners.Count > 0)
                        {
                            stats["favoured_partner"] = o.Partners.OrderByDescending(x => x.Value).First().Key;
                        }
                        return Obj("Data", stats);
                    case "searchPlayers":
                        string name = S("playerName") ?? "";
                        return Obj("Players", new JsonArray(s.Players.Values.Where(x => x.FbId != null && x.DisplayName != null && x.DisplayName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).Skip((int)N("skipLimit")).Take(10).Select(x => (JsonNode)Obj("playerName", x.DisplayName, "pid", x.Id, "fbId", x.FbId)).ToArray()));
                    case "partnershipLeaderboardData":
                        return Obj("Data", new JsonArray(s.PartnershipBoard.Values.OrderByDescending(x => x.Score).Skip((int)N("skipLimit")).Take((int)N("EntryCount")).Select(x => (JsonNode)Obj("player1", x.Player1, "player2", x.Player2, "p1name", s.Detail(x.Player1, null)["name"], "p2name", s.Detail(x.Player2, null)["name"], "p1fbId", s.Find(x.Player1) == null ? null : s.Find(x.Player1).FbId, "p2fbId", s.Find(x.Player2) == null ? null : s.Find(x.Player2).FbId, "score", x.Score)).ToArray()));
                    case "getFbId":
                        o = s.Find(S("Id"));
                        return Obj("facebookId", o == null ? null : o.FbId);
                    case "resetData":
                        p.Stats.Clear();
                        return null;
                    case "updateStats_pvp":
                        foreach (KeyValuePair<string, long> kv in new Dictionary<string, long> { { "innings_pvp", 1 }, { S("result") ?? "", 1 }, { "runs_pvp", N("runs") }, { "fours_pvp", N("fours") }, { "sixes_pvp", N("sixes") } })
                        {
                            p.Stats[kv.Key] = p.Stat(kv.Key) + kv.Value;
                        }
                        return null;
                    case "updateStats_Partnership":
                        foreach (KeyValuePair<string, long> kv in new Dictionary<string, long> { { "innings_partnership", 1 }, { "runs_partnership", N("score_individual") }, { "not_out", N("not_out") }, { "sixes", N("sixes") }, { "fours", N("fours") } })
                        {
                            p.Stats[kv.Key] = p.Stat(kv.Key) + kv.Value;
                        }
                        p.Stats["high_score_partnership"] = Math.Max(p.Stat("high_score_partnership"), N("score_partnership"));
                        p.Stats["high_score_individual"] = Math.Max(p.Stat("high_score_individual"), N("score_individual"));
                        if (S("partner") != null)
                        {
                            p.Partners[S("partner")] = (p.Partners.ContainsKey(S("partner")) ? p.Partners[S("partner")] : 0) + 1;
                            s.Script(S("partner"), "updateYourData", new JsonObject());
                        }
                        if (c != null)
                        {
                            c.Put(me + "level", N("level"), me + "exp", N("exp"), me + "multiplier", N("multiplier"));
                        }
                        return null;
                    case "addRuns":
                    case "addWin":
                    case "addPerfectOver":
                        string code = key == "addRuns" ? "runsBoard" : key == "addWin" ? "winBoard" : "perfectBoard";
                        string field = key == "addRuns" ? "runs" : "count";
                        if (!s.Boards.ContainsKey(code))
                        {
                            s.Boards[code] = new Board { Field = field };
                        }
                        Board board = s.Boards[code];
                        board.Scores[me] = (board.Scores.ContainsKey(me) ? board.Scores[me] : 0) + N(field);
                        if (key == "addPerfectOver")
                        {
                            p.Stats["perfect_matches"] = p.Stat("perfect_matches") + N("count");
                        }
                        return null;
                    case "postPartnershipScore":
                        s.PartnershipBoard[S("ID") ?? ""] = new Pair { Player1 = me, Player2 = S("partner"), Score = N("score") };
                        return null;
                    case "updatePlayerData":
                        p.Exp = N("exp");
                        p.Level = N("level");
                        return null;
                    case "checkIn":
                        p.Multiplier = N("multiplier");
                        p.LastDisconnect = Now;
                        return null;
                    case "updateStatus":
                        p.Available = N("available");
                        return null;
                    case "setTimeOffset":
                        p.TimeOffset = N("offsetTime");
                        return null;
                    case "challengeInit":
                        c.Copy(d, me, "runs", "runsSet", "turns", "sixes", "fours");
                        c.Copy(d, "", "totalRuns", "lastPlayer");
                        c.Put(me + "level", p.Level, "lastTurnTime", Now);
                        c.NextPlayer = c.Challenged.FirstOrDefault();
                        return null;
                    case "takeTurn_Partnership":
                        c.Put(me + "runs", N("myTotalRuns"), me + "turns", N("myTotalTurns"), me + "runsSet", a.node["runsSet"], me + "sixes", c.Get(me + "sixes") + N("sixes"), me + "fours", c.Get(me + "fours") + N("fours"), "totalRuns", N("totalRuns"), "lastPlayer", S("lastPlayer"), "lastTurnTime", Now, me + "level", p.Level);
                        c.NextPlayer = other;
                        if (N("runs") == 0)
                        {
                            c.Put(me + "out", 1);
                            s.Result(c, null);
                        }
                        return null;
                    case "botPartnershipJoin":
                        c.BotJoin = BotJoinSeconds < 0 ? null : Obj("at", Now + BotJoinSeconds * 1000, "bot", S("bot"), "runs", N("runs"));
                        s.JoinBots();
                        return null;
                    case "botPartnershipTakeTurn":
                        List<int> set = c.Data.GetIntList(Bot + "runsSet") ?? new List<int>();
                        set.Add((int)N("runs"));
                        c.Put(Bot + "runs", c.Get(Bot + "runs") + N("runs"), Bot + "turns", c.Get(Bot + "turns") + 3, Bot + "runsSet", set, "totalRuns", c.Get("totalRuns") + N("runs"), "lastTurnTime", Now);
                        c.NextPlayer = c.Challenger;
                        return null;
                    case "pvpInit":
                    case "pvpInitFriend":
                        string player2 = S("Player2");
                        c.Challenged = c.Challenged.Union(new[] { player2 }).ToList();
                        c.Accepted = c.Accepted.Union(new[] { player2 }).ToList();
                        // Six distinct questions for the over, the first three easy, as the game's bot over takes them.
                        List<int> easy = Enumerable.Range(0, EasyCount).OrderBy(x => random.Next()).Take(3).ToList();
                        List<int> over = easy.Concat(Enumerable.Range(0, (int)N("MaxQuestionCount")).Except(easy).OrderBy(x => random.Next()).Take(3)).ToList();
                        c.Put("targetQuestion", over[0], "overQuestions", over, "MaxQuestionCount", N("MaxQuestionCount"), "easyCount", EasyCount);
                        foreach (string id in c.Accepted)
                        {
                            c.Put(id + "level", s.Find(id) == null ? 1 : s.Find(id).Level, id + "BallCount", 0, id + "runs", 0);
                        }
                        c.State = "RUNNING";
                        s.Notify(c, "ChallengeStartedMessage");
                        return null;
                    case "takeTurn_pvp":
                        long ball = N("ballCount");
                        c.Put(me + "BallCount", ball, me + "runs", N("runs"), me + "answer", S("answer"), me + "fours", N("four"), me + "sixes", N("six"));
                        if (ball > c.Get(other + "BallCount"))
                        {
                            c.Put("targetQuestion", c.Data.GetIntList("overQuestions").ElementAtOrDefault((int)ball));
                        }
                        s.Script(other, "pvpturntaken", new JsonObject());
                        if (ball >= 6 && c.Get(other + "BallCount") >= 6)
                        {
                            long mine = c.Get(me + "runs"), theirs = c.Get(other + "runs");
                            s.Result(c, mine > theirs ? me : theirs > mine ? other : null);
                        }
                        return null;
                    case "setPvpData":
                        c.Copy(d, "", "questions");
                        c.Copy(d, me, "answers", "scorePerBall", "level", "multiplier");
                        return null;
                    case "botPvp":
                        c.Copy(d, "", d == null ? new string[0] : d.node.Select(x => x.Key).ToArray());
                        c.Put("bot", S("botname"), "easyCount", EasyCount, "endTime", Now);
                        c.State = "COMPLETE";
                        return null;
                    case "pvpOfflineInit":
                        c.Copy(d, me, "scorePerBall", "answers", "fours", "sixes", "level", "multiplier");
                        c.Copy(d, "", "questions");
                        c.Put(me + "easyCount", EasyCount, "IssuedDate", Now, "offline", true);
                        return null;
                    case "pvpOfflineComplete":
                        c.Copy(d, me, "answers", "level", "multiplier", "scorePerBall");
                        string winner = d == null ? null : d.GetString("winner");
                        s.Result(c, winner == "None" ? null : winner);
                        return null;
                    case "sendPvpRequest":
                        s.Script(S("ID"), "friendPvpRequest", Obj("Opponent", me, "Name", p.DisplayName, "FbId", p.FbId, "RequestTime", N("RequestTime")));
                        if (s.Find(S("ID")) == null || Now - s.Find(S("ID")).Seen >= 15000)
                        {
                            s.Script(me, "busyMessage", new JsonObject());
                        }
                        return null;
                    case "rejectFriendPvp":
                        s.Script(S("ID"), "friendPvpReject", Obj("Opponent", me));
                        return null;
                    case "sendStartOffline":
                        s.Script(S("ID"), "startOffline", Obj("Opponent", me));
                        return null;
                    case "noRematch":
                        foreach (Challenge turnedDown in s.LiveOvers(me).Where(x => x.Members.Contains(S("opponent"))))
                        {
                            turnedDown.State = "WITHDRAWN";
                        }
                        s.Script(S("opponent"), "norematch", Obj("Opponent", me));
                        return null;
                    case "stoptimer":
                        s.Script(S("opponent"), "stopTimer", new JsonObject());
                        return null;
                    case "rematchRequest":
                        s.Script(S("opponent"), "rematch", new JsonObject());
                        return null;
                    case "setupChat":
                        string friend = S("friend") ?? "";
                        string teamId = friend.CompareTo(me) > 0 ? friend + me : me + friend;
                        if (!s.Teams.ContainsKey(teamId))
                        {
                            s.Teams[teamId] = new Team { TeamId = teamId, TeamType = "chatTeam", Owner = me, Members = new List<string> { me, friend } };
                        }
                        s.Chat(s.Teams[teamId], p, S("Message"));
                        return null;
                    case "schedulePvpCheck":
                        return null;
                    case "endPartnership":
                        if (c != null)
                        {
                            c.State = S("isAccepted") == "accepted" ? "COMPLETE" : "WITHDRAWN";
                        }
                        return null;
                    case "destroyChallenge":
                        s.Challenges.Remove(S("ID") ?? "");
                        return null;
                }
                return Err("eventKey", "UNKNOWN");
            }
        }
    }
}
