/*
 * Turns "--option NAME=VALUE" arguments into deferred setters held by a single component, then
 * runs them on that component's first frame and prints every option's current value in one OPTIONS
 * line. The value is converted while arguments are read, so a malformed value makes Option return
 * false before the game runs; only the setter call waits for the scene. "--options" alone creates
 * the component, so the line is printed even with nothing changed. "--app-version" is applied at
 * once and creates no component.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyreNor;
using CyreNor.Options;
using UnityEngine;

namespace Example
{
    // Options of the start. The options screens live in scenes that are not written, so this does what a player
    // does on them, through the setters their toggles, sliders and menus call, once the scene has started; then it
    // prints the options as the screen shows them. "--app-version V" starts the game as build V.
    public sealed class Options : MonoBehaviour
    {
        public const string Usage = " [--option NAME=VALUE]... [--options] [--app-version V]";
        static Options s_Player;
        /// <summary>
        /// Run in command-line order, so a later setting of the same option wins.
        /// </summary>
        readonly List<Action> _set = new List<Action>();

        // Each option's value is read when the options are read (a bad value answers as an unknown name does); the
        // setter it returns runs on the first frame.
        static readonly Dictionary<string, Func<string, Action>> Setters = new Dictionary<string, Func<string, Action>>
        {
            ["metric"] = v => Bool(v, b => OptionsModel.UseMetric = b),
            ["zero-controls"] = v => Bool(v, b => OptionsModel.ZeroControlsOnturnStart = b),
            ["vsync"] = v => Bool(v, OptionsModel.SetVSyncEnabled),
            ["invert-camera-y"] = v => Bool(v, b => OptionsModel.InvertCameraY = b),
            ["invert-camera-x"] = v => Bool(v, b => OptionsModel.InvertCameraX = b),
            ["invert-control-y"] = v => Bool(v, b => OptionsModel.InvertControlY = b),
            ["invert-control-x"] = v => Bool(v, b => OptionsModel.InvertControlX = b),
            ["sensitivity"] = v => Float(v, f => OptionsModel.JoystickSensitivity = f),
            ["volume"] = v => Float(v, OptionsModel.SetOverallAudioVolume),
            ["resolution"] = v =>
            {
                // "1920x1080" gives 1920 by 1080; without an 'x' the [1] index throws
                // IndexOutOfRangeException, which Option catches; parts after a second 'x' are
                // ignored.
                var r = new Resolution { width = int.Parse(v.Split('x')[0]), height = int.Parse(v.Split('x')[1]) };
                return () => OptionsModel.SetResolution(r);
            },
            ["fullscreen"] = v =>
            {
                // Matches the enum name ignoring case; an unknown name throws ArgumentException.
                FullScreenMode mode = Enum.Parse<FullScreenMode>(v, true);
                return () => OptionsModel.SetFullScreenMode(mode);
            },
            ["bot-matches"] = v => Bool(v, b => new OptionsMenuManager().HandleRunAsMatchesAsBotMatches(b)),
        };

        static Action Bool(string v, Action<bool> set)
        {
            // Accepts only "true" or "false" in any case; anything else throws FormatException.
            bool b = bool.Parse(v);
            return () => set(b);
        }

        static Action Float(string v, Action<float> set)
        {
            // Invariant culture, so "0.5" parses the same whatever the machine's locale.
            float f = float.Parse(v, CultureInfo.InvariantCulture);
            return () => set(f);
        }

        public static bool Option(string[] args, ref int i)
        {
            // Without a following value this falls through and ends up returning false, which
            // Program reports as a usage error.
            if (args[i] == "--app-version" && i + 1 < args.Length)
            {
                Application.version = args[++i];
                return true;
            }
            Action set = null;
            // The name is the text before the first '=' and the value the text after it:
            // "volume=0.5" gives "volume" and "0.5". With no '=', the whole argument serves as
            // both, so "metric" fails bool parsing.
            if (args[i] == "--option" && i + 1 < args.Length && Setters.TryGetValue(args[i + 1].Split('=')[0], out Func<string, Action> read))
            {
                try
                {
                    set = read(args[i + 1].Substring(args[i + 1].IndexOf('=') + 1));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is IndexOutOfRangeException)
                {
                    // A bad value rejects the whole argument as an unknown name would, so Program
                    // prints usage and exits with 2.
                    return false;
                }
            }
            if (args[i] != "--options" && set == null)
            {
                return false;
            }
            s_Player ??= new GameObject("OptionsPlayer").AddComponent<Options>();
            if (set != null)
            {
                s_Player._set.Add(set);
                // Skips the NAME=VALUE argument; "--options" takes no value, so i stays put.
                i++;
            }
            return true;
        }

        void Update()
        {
            // Disabled before the setters run, so this body runs on one frame only.
            enabled = false;
            foreach (Action set in _set)
            {
                set();
            }
            // Values are read back after setting; resolution and fullscreen come from Screen, and
            // invariant formatting keeps floats printed with '.'.
            Console.WriteLine("OPTIONS " + string.Join(", ", new (string, object)[]
            {
                ("metric", OptionsModel.UseMetric), ("zero-controls", OptionsModel.ZeroControlsOnturnStart), ("vsync", OptionsModel.VSyncEnabled),
                ("invert-camera-y", OptionsModel.InvertCameraY), ("invert-camera-x", OptionsModel.InvertCameraX),
                ("invert-control-y", OptionsModel.InvertControlY), ("invert-control-x", OptionsModel.InvertControlX),
                ("sensitivity", OptionsModel.JoystickSensitivity), ("volume", OptionsModel.OverallVolume),
                ("resolution", Screen.width + "x" + Screen.height), ("fullscreen", Screen.fullScreenMode),
                ("bot-matches", ScrambleEngineManager.RunMatchesAsBotMatches)
            }.Select(p => FormattableString.Invariant($"{p.Item1}={p.Item2}"))));
        }
    }
}
