using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine and data folder for each test, and the game started as the host starts it.</summary>
public abstract class World : IDisposable
{
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected World()
    {
        Engine.Reset();
        Engine.Fast = true;
        Application.persistentDataPath = dataFolder;
        ResetStatics();
        Facebook.Unity.FB.Identity = "";
        Console.SetOut(TextWriter.Synchronized(log));
    }

    static System.Collections.Generic.Dictionary<FieldInfo, object> fresh;

    /// <summary>What a new process starts with: no message listeners, no session.</summary>
    static void ResetStatics()
    {
        // The game's own statics as a new process has them, taken before any game code ran.
        if (fresh == null)
            fresh = typeof(LoginManager).Assembly.GetTypes().Where(t => t.Namespace == null && !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
        foreach (var kv in fresh) kv.Key.SetValue(null, kv.Value);
        foreach (var t in typeof(GS).Assembly.GetTypes().Where(t => t.Namespace != null && t.Namespace.StartsWith("GameSparks") && !t.ContainsGenericParameters))
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                f.SetValue(null, null);
        GS.GSPlatform.UserId = null;
        GS.Reachable = true;
    }

    /// <summary>Starts the loading scene and runs until the main scene has started.</summary>
    protected void StartGame()
    {
        Engine.LevelLoader = Scenes.Load;
        Scenes.Load(0);
        Assert.True(Engine.RunUntil(() => Script<LoginManager>() != null && LoginManager.Instance != null, 30f));
    }

    /// <summary>Quits and starts again on the same data folder, as a second launch of the app.</summary>
    protected void Restart(Action whileClosed = null)
    {
        Do("quit");
        Engine.Reset();
        whileClosed?.Invoke();
        ResetStatics();
        StartGame();
    }

    /// <summary>Ann's Facebook identity, every permission granted, with Bob (1002) among her friends.</summary>
    protected static string Identity(string name = "Ann Lee")
    {
        return "{\"id\":\"1001\",\"name\":\"" + name + "\",\"email\":\"ann@example.com\",\"permissions\":[\"public_profile\",\"email\",\"user_friends\"],\"friends\":[{\"id\":\"1002\",\"name\":\"Bob\"}]}";
    }

    /// <summary>Another player, registered through the server; with an fbId also connected to Facebook.</summary>
    protected static string Player(string name, string fbId = null)
    {
        string id = GameSparksServer.Handle(null, new RegistrationRequest().SetUserName(name).SetPassword("password").SetDisplayName(name)).GetString("userId");
        if (fbId != null) GameSparksServer.Handle(id, new FacebookConnectRequest().SetAccessToken("fb:" + fbId + ":" + name + ":" + name + "@example.com"));
        return id;
    }

    /// <summary>The question set is loaded and its download popup (which blocks the back key) is gone.</summary>
    protected static bool QuestionsIn()
    {
        var q = QuestionManager.Instance;
        return typeof(QuestionManager).GetField("questionData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(q) != null && !q.downloadPopup.activeSelf;
    }

    protected void Do(string command) { Commands.Run(command); }

    protected string Screen() { return Commands.Screen(); }

    /// <summary>The animated letters that show, run together, as a scorecard reads.</summary>
    protected string Letters()
    {
        return string.Concat(Engine.Behaviours().OfType<AlphabetElement>().Where(a => a.gameObject.activeInHierarchy).Select(a => a.text.text));
    }

    protected T Script<T>() where T : MonoBehaviour
    {
        return Engine.Behaviours().OfType<T>().FirstOrDefault(s => s.gameObject.activeInHierarchy);
    }

    protected bool RunUntil(Func<bool> done, float seconds = 60f) { return Engine.RunUntil(done, seconds); }

    public void Dispose()
    {
        Console.SetOut(console);
        Engine.Reset();
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }
}
