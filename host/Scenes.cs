using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Torlara.Engine.AdRenderers;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Builds the game's two scenes in code, as Unity would load them: scene 0 holds ComsManager, scene 1 one object
    /// per game script, with every scene reference filled by a blank object named after its field.
    /// </summary>
    public static class Scenes
    {
        static readonly Assembly game = typeof(ComsManager).Assembly;

        // Scripts that only live on prefabs or are not scene scripts.
        static readonly HashSet<string> notInScene = new HashSet<string> { "ComsManager", "Test", "PlayerPrefsX", "ChatScript", "ChatMessage",
            "PartnershipGame", "CompletedPartnershipGame", "PvpChallenge_Recieved", "PvpSentPrefab", "PvpSummary", "PvpBoardEntry",
            "PartnershipBoardEntry", "PartnershipSetPrefab", "SearchEntry", "AlphabetElement", "RateUsScript", "ScreenshotScript", "FriendEntryPvP", "PopupScript" };

        // The script each prefab or scene object carries, where the code takes it from the object.
        static readonly Dictionary<string, string> carries = new Dictionary<string, string> {
            { "partnershipPrefab_YourTurn", "PartnershipGame" }, { "partnershipPrefab_TheirTurn", "PartnershipGame" },
            { "partnershipPrefab_Completed", "CompletedPartnershipGame" }, { "pvpPrefab_Challenge", "PvpChallenge_Recieved" },
            { "pvpPrefab_Sent", "PvpSentPrefab" }, { "pvpPrefab_Completed", "PvpSummary" }, { "recievedMessagePrefab", "ChatMessage" },
            { "sentMessagePrefab", "ChatMessage" }, { "chatInstancePrefab", "ChatScript" }, { "pvpBoardPrefab", "PvpBoardEntry" },
            { "partnershipBoardPrefab", "PartnershipBoardEntry" }, { "setPrefab", "PartnershipSetPrefab" }, { "entryPrefab", "SearchEntry" },
            { "Letter", "AlphabetElement" }, { "rateUsPopup", "RateUsScript" }, { "FriendManager.entryPrefab", "FriendEntryPvP" } };

        // Array lengths the code indexes.
        static readonly Dictionary<string, int> lengths = new Dictionary<string, int> {
            { "HomeAdsButton1", 4 }, { "HomeAdsButton2", 4 }, { "playerMarkers", 4 }, { "opponentMarkers", 4 }, { "buttonImages", 4 },
            { "optionTexts", 4 }, { "scoreCards", 6 }, { "screenshots", 6 }, { "dots", 5 } };

        // Scene objects that sit inside a panel (by field name, array elements by the array's name), so they show only while
        // it does; "" is the scene root, for a panel that must not hide with the script's own object.
        static readonly Dictionary<string, string> parents = new Dictionary<string, string> {
            { "questionText", "questionPanel" }, { "optionTexts", "answers" }, { "gameOverPanel_SP", "" }, { "scoreText_GameOver", "gameOverPanel_SP" },
            { "bailsText", "bailsHolder" }, { "checkInMessage", "checkInPopup" }, { "checkInMultiplier", "checkInPopup" },
            { "timerText1", "videoAdBlocker1" }, { "timerText2", "videoAdBlocker2" }, { "timerText3", "videoAdBlocker3" } };

        // The creative tag of the Torlara image ad inside each ad slot.
        static readonly Dictionary<string, string> adTags = new Dictionary<string, string> { { "TorlaraAds", "R_6x1_N" }, { "TorlaraAds3", "R_3x1_N" } };

        // Fields the code fills at run time, left empty in the scene.
        static readonly HashSet<string> empty = new HashSet<string> { "ChatsManager.currentChat" };

        // Fields naming objects of their script's own panel, not shared with same-named fields of other scripts.
        static readonly string[] own = { "ProfileView.", "LeaderboardScript.partnershipPreloader" };

        // Panels and popups shown from the start; `screen` names every panel, popup or ad slot that shows.
        static readonly HashSet<string> startsShown = new HashSet<string> { "loginPanel", "loadingPreloader" };
        public static readonly HashSet<GameObject> Panels = new HashSet<GameObject>();
        static Dictionary<string, Object> shared;
        static Dictionary<Type, Component> scripts;

        public static void Load(int level)
        {
            shared = new Dictionary<string, Object>();
            scripts = new Dictionary<Type, Component>();
            var root = new GameObject(level == 0 ? "Loading" : "Main");
            root.SetActive(false);
            var types = level == 0 ? new[] { game.GetType("ComsManager") } : game.GetTypes().Where(t => t.Namespace == null
                && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !notInScene.Contains(t.Name)).ToArray();
            foreach (var t in types)
            {
                var go = Child(t.Name, root.transform);
                scripts[t] = go.AddComponent(t);
                go.AddComponent<Animator>();
                if (t == typeof(ClipScript) || t == typeof(OpponentClipPlayer) || t == typeof(PartnershipSummary) || t == typeof(PvPManager)) go.AddComponent<ClipEvents>();
            }
            if (level == 1) Child("OneAudience", root.transform).AddComponent<OneAudienceUnity>();
            foreach (var script in scripts.Values.ToArray()) Fill(script, true);
            foreach (var made in shared)
            {
                string name = made.Key.Substring(made.Key.LastIndexOf('.') + 1).Split(':')[0];
                if (parents.TryGetValue(name, out var panel) || parents.TryGetValue(name.TrimEnd("0123456789".ToCharArray()), out panel))
                    (made.Value is GameObject go ? go.transform : ((Component)made.Value).transform)
                        .SetParent(panel == "" ? root.transform : ((GameObject)shared[panel + ":GameObject"]).transform, false);
            }
            foreach (var slot in adTags.Where(a => shared.ContainsKey(a.Key + ":GameObject")))
            {
                var ad = Child("ad", ((GameObject)shared[slot.Key + ":GameObject"]).transform).AddComponent<UIImageAdRenderer>();
                typeof(UIImageAdRenderer).GetField("creativeTag", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ad, slot.Value);
            }
            SetValues();
            root.SetActive(true);
            Console.WriteLine("Scene " + level + " loaded: " + root.name);
        }

        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Fills every public or [SerializeField] engine-object field of a script.</summary>
        static void Fill(Component script, bool inScene)
        {
            for (Type t = script.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || empty.Contains(t.Name + "." + f.Name)) continue;
                    // Unity's scene loading gives serialized strings "" rather than null.
                    if (f.FieldType == typeof(string) && f.GetValue(script) == null) f.SetValue(script, "");
                    object value = Make(t.Name + "." + f.Name, f.Name, f.FieldType, script.transform, inScene);
                    if (value != null) f.SetValue(script, value);
                }
        }

        static object Make(string qualified, string name, Type type, Transform parent, bool inScene)
        {
            if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
            {
                var array = Array.CreateInstance(type.GetElementType(), lengths.TryGetValue(name, out int n) ? n : 6);
                for (int i = 0; i < array.Length; i++) array.SetValue(Make(qualified + i, name + i, type.GetElementType(), parent, inScene), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0])
                && type.GetGenericArguments()[0].Assembly != game)
            {
                var list = (IList)Activator.CreateInstance(type);
                for (int i = 0; i < (lengths.TryGetValue(name, out int n) ? n : 6); i++) list.Add(Make(qualified + i, name + i, type.GetGenericArguments()[0], parent, inScene));
                return list;
            }
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return null;
            if (scripts.TryGetValue(type, out var existing)) return existing;
            // The result clips are played on PvPManager's own Animator, so their event reaches it.
            if (qualified == "PvPManager.pvpAnimator") return parent.GetComponent<Animator>();
            string key = (carries.ContainsKey(qualified) || own.Any(qualified.StartsWith) ? qualified : name) + ":" + type.Name;
            if (inScene && shared.TryGetValue(key, out var made)) return made;
            var go = Child(name, parent);
            go.AddComponent<Animator>();
            bool prefab = name.Contains("Prefab") || name == "Letter";
            if (name == "Letter") go.AddComponent<ClipEvents>();
            if (carries.TryGetValue(qualified, out var scriptName) || carries.TryGetValue(name, out scriptName))
                Fill(go.AddComponent(game.GetType(scriptName)), inScene && !prefab);
            else if (type.Assembly == game) Fill(go.AddComponent(type), false);
            if (prefab) Engine.MakeAsset(go);
            else if (type == typeof(GameObject)) go.SetActive(!StartsHidden(name) || startsShown.Contains(name));
            if (!prefab && type == typeof(GameObject) && (StartsHidden(name) || name.StartsWith("TorlaraAds"))) Panels.Add(go);
            if (type == typeof(GameObject) && name.EndsWith("Button")) go.AddComponent<Button>();
            Object result = type == typeof(GameObject) ? go : go.GetComponent(type) ?? go.AddComponent(type);
            if (inScene) shared[key] = result;
            return result;
        }

        static bool StartsHidden(string name)
        {
            string n = name.ToLowerInvariant();
            return new[] { "panel", "popup", "indicator", "view", "blocker", "preloader", "confirm", "invite", "screen", "summary", "failed", "interface", "display" }.Any(n.Contains);
        }

        /// <summary>The few plain values the scripts take from the scene.</summary>
        static void SetValues()
        {
            foreach (var s in scripts.Values)
            {
                if (s is QuestionManager q)
                {
                    q.maxTime = 10; q.sixTime = 8; q.fourTime = 6; q.threeTime = 4; q.twoTime = 2;
                    q.green = new Color(0, 1, 0, 1); q.red = new Color(1, 0, 0, 1);
                }
                if (s is MainMenuScript m) m.images = new[] { "Backgrounds/1", "Backgrounds/2", "Backgrounds/3", "Backgrounds/4", "Backgrounds/5" };
            }
        }
    }
}
