// Stand-in for GameSparks' request and response bases.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using GameSparks.Core;

namespace GameSparks.Api
{
    public abstract class GSRequest
    {
        internal readonly JsonObject data = new JsonObject();

        public string Type { get { return GetType().Name.Replace("Request", ""); } }

        public GSData Data { get { return new GSData { node = data }; } }
    }

    public abstract class GSTypedRequest<TReq, TResp> : GSRequest where TReq : GSTypedRequest<TReq, TResp> where TResp : GSTypedResponse, new()
    {
        protected TReq Set(string key, object value)
        {
            data[key] = GSData.ToNode(value);
            return (TReq)this;
        }

        public TReq SetDurable(bool durable)
        {
            // Durability is ignored here, while the SDK would queue a durable request and resend
            // it after a reconnect.
            return (TReq)this;
        }

        public void Send(Action<TResp> callback)
        {
            GS.Send(this, response => callback(new TResp { BaseData = response }));
        }
    }

    public class GSTypedResponse
    {
        public GSData BaseData { get; internal set; }

        public GSData Errors { get { return BaseData.GetGSData("error"); } }

        public bool HasErrors { get { return Errors != null; } }

        protected List<T> Items<T>(string key) where T : GSData, new()
        {
            return BaseData.GetList<T>(key) ?? new List<T>();
        }
    }

    public class GSPlayerDetail : GSData
    {
        public string Id { get { return GetString("id"); } }

        public string Name { get { return GetString("name"); } }

        public GSData ExternalIds { get { return GetGSData("externalIds"); } }
    }

    public class GSChallenge<TPlayer> : GSData where TPlayer : GSPlayerDetail, new()
    {
        public string ChallengeId { get { return GetString("challengeId"); } }

        public string ShortCode { get { return GetString("shortCode"); } }

        public string State { get { return GetString("state"); } }

        public string NextPlayer { get { return GetString("nextPlayer"); } }

        public GSData ScriptData { get { return GetGSData("scriptData"); } }

        public TPlayer Challenger { get { return Wrap<TPlayer>(node["challenger"]); } }

        public IEnumerable<TPlayer> Accepted { get { return GetList<TPlayer>("accepted"); } }

        public IEnumerable<TPlayer> Challenged { get { return GetList<TPlayer>("challenged"); } }
    }
}
