/*
 * Runs the game in real time from the console: Main builds scene 0 and drives frames on the main
 * thread until quit is requested, while a background thread reads commands. Each command is posted
 * to the frame thread and the reader waits for it, so commands run one at a time, in order,
 * between frames. Commands finds a live script by type name and calls a public method chosen by
 * argument count, converting the text arguments to its parameter types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The start: plays Unity's part. Loads scene 0, runs the frames in real time and takes typed commands.
    /// Settings: GAME_DATA (data folder), FB_IDENTITY (the Facebook sign-in), ADNETWORK_URL (the ad network stand-in).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string adNetwork = Environment.GetEnvironmentVariable("ADNETWORK_URL");
            if (!string.IsNullOrEmpty(adNetwork))
            {
                // A failed start is only reported, and the game still runs.
                try { AdNetwork.AdNetworkServer.Start(adNetwork); }
                catch (Exception e) { Console.WriteLine("Ad network stand-in not started here: " + e.Message); }
            }
            Engine.Fast = false;
            Engine.LevelLoader = Scenes.Load;
            Scenes.Load(0);
            Console.WriteLine("Loading scene. Commands: click Script.Method [args], pointer x,y, back, pause, resume, wait N, screen, quit");
            // Background, so the reader never keeps the process alive once the frame loop ends.
            new Thread(ReadCommands) { IsBackground = true }.Start();
            while (!Engine.QuitRequested) Engine.Frame();
        }

        static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.StartsWith("wait "))
                {
                    // Only the reader sleeps, so frames keep running while the next command waits.
                    // This check comes before the empty-line test.
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(line.Substring(5))));
                    continue;
                }
                if (line.Length == 0) continue;
                using (var done = new ManualResetEventSlim())
                {
                    Engine.Post(() =>
                    {
                        try { Commands.Run(line); }
                        catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); }
                        done.Set();
                    });
                    // Blocks until the frame thread has run the command. done is set even when the
                    // command throws, so a failing command never stalls the reader.
                    done.Wait();
                }
                if (line == "quit") return;
            }
            // End of input also quits, so a closed or piped console ends the program.
            Engine.Post(() => Commands.Run("quit"));
        }
    }

    /// <summary>The typed commands; the tests send the same ones.</summary>
    public static class Commands
    {
        public static void Run(string line)
        {
            // At most three parts, so the third keeps the rest of the line with its spaces: "click
            // A.B x y" gives "click", "A.B" and "x y".
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "click": Click(words[1], words.Skip(2).FirstOrDefault()); break;
                case "pointer": Vector2 at = Point(words[1]); Input.mousePosition = new Vector3(at.x, at.y, 0); break;
                case "back": Input.PressKey(KeyCode.Escape); break;
                case "pause": Engine.Broadcast("OnApplicationFocus", false); Engine.Broadcast("OnApplicationPause", true); break;
                case "resume": Engine.Broadcast("OnApplicationPause", false); Engine.Broadcast("OnApplicationFocus", true); break;
                case "screen": Console.WriteLine(Screen()); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("? " + line); break;
            }
        }

        /// <summary>The live script named like "PvPManager" or "SearchEntry[2]" (the third live one).</summary>
        public static MonoBehaviour Find(string name)
        {
            int index = 0;
            int open = name.IndexOf('[');
            if (open > 0)
            {
                // For "SearchEntry[2]", open is 11 and the length is 14, so the one character
                // between the brackets, "2", is read.
                index = int.Parse(name.Substring(open + 1, name.Length - open - 2));
                name = name.Substring(0, open);
            }
            // Matches exact type names only, in Engine.Behaviours() order. Inactive objects are
            // skipped, so the index counts live scripts only.
            var live = Engine.Behaviours().Where(mb => mb.gameObject.activeInHierarchy && mb.GetType().Name == name).ToList();
            if (index >= live.Count) throw new ArgumentException("no live " + name + (index > 0 ? "[" + index + "]" : ""));
            return live[index];
        }

        static void Click(string target, string args)
        {
            int dot = target.LastIndexOf('.');
            var script = Find(target.Substring(0, dot));
            string[] given = string.IsNullOrEmpty(args) ? new string[0] : args.Split(' ');
            var methods = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == target.Substring(dot + 1)).ToList();
            // Prefers the overload whose parameters, not counting event data, match the number of
            // given words. Otherwise it takes the first single-string overload, and First throws
            // when there is none.
            var method = methods.FirstOrDefault(m => Typed(m).Length == given.Length) ?? methods.First(TakesText);
            // A method with one string parameter takes the rest of the line; an event-data parameter gets null.
            if (TakesText(method)) given = new[] { args ?? "" };
            int next = 0;
            // next advances only for parameters that take a word, so event-data parameters use
            // none. Other types go through Convert.ChangeType, for example "3" to an int.
            var values = method.GetParameters().Select(p => typeof(BaseEventData).IsAssignableFrom(p.ParameterType) ? null
                : p.ParameterType == typeof(Vector2) ? (object)Point(given[next++])
                : Convert.ChangeType(given[next++], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            method.Invoke(script, values);
        }

        static ParameterInfo[] Typed(MethodInfo method)
        {
            return method.GetParameters().Where(p => !typeof(BaseEventData).IsAssignableFrom(p.ParameterType)).ToArray();
        }

        static bool TakesText(MethodInfo method)
        {
            return Typed(method).Length == 1 && Typed(method)[0].ParameterType == typeof(string);
        }

        /// <summary>A position written "x,y".</summary>
        static Vector2 Point(string text)
        {
            string[] xy = text.Split(',');
            // Invariant culture, so "1.5,2" gives x 1.5 and y 2. The comma separates the two
            // coordinates and can't be a decimal mark.
            return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
        }

        /// <summary>Every active object that shows text, with its text.</summary>
        public static string Screen()
        {
            var lines = new List<string>();
            foreach (var go in Engine.Objects)
            {
                if (!go.activeInHierarchy) continue;
                string text = go.GetComponent<Text>()?.text ?? go.GetComponent<InputField>()?.text;
                // Non-empty text wins. Otherwise a listed panel, which is active here, is named as
                // shown; otherwise a Button that is not interactable. Objects without a Button
                // compare as null, not false, and are left out.
                if (!string.IsNullOrEmpty(text)) lines.Add(go.name + ": " + text);
                else if (Scenes.Panels.Contains(go)) lines.Add(go.name + " (shown)");
                else if (go.GetComponent<Button>()?.interactable == false) lines.Add(go.name + " (disabled)");
            }
            return string.Join(Environment.NewLine, lines);
        }
    }
}
