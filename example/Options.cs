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
        readonly List<string> _set = new List<string>();

        static readonly Dictionary<string, Action<string>> Setters = new Dictionary<string, Action<string>>
        {
            ["metric"] = v => OptionsModel.UseMetric = bool.Parse(v),
            ["zero-controls"] = v => OptionsModel.ZeroControlsOnturnStart = bool.Parse(v),
            ["vsync"] = v => OptionsModel.SetVSyncEnabled(bool.Parse(v)),
            ["invert-camera-y"] = v => OptionsModel.InvertCameraY = bool.Parse(v),
            ["invert-camera-x"] = v => OptionsModel.InvertCameraX = bool.Parse(v),
            ["invert-control-y"] = v => OptionsModel.InvertControlY = bool.Parse(v),
            ["invert-control-x"] = v => OptionsModel.InvertControlX = bool.Parse(v),
            ["sensitivity"] = v => OptionsModel.JoystickSensitivity = float.Parse(v, CultureInfo.InvariantCulture),
            ["volume"] = v => OptionsModel.SetOverallAudioVolume(float.Parse(v, CultureInfo.InvariantCulture)),
            ["resolution"] = v => OptionsModel.SetResolution(new Resolution { width = int.Parse(v.Split('x')[0]), height = int.Parse(v.Split('x')[1]) }),
            ["fullscreen"] = v => OptionsModel.SetFullScreenMode(Enum.Parse<FullScreenMode>(v, true)),
            ["bot-matches"] = v => new OptionsMenuManager().HandleRunAsMatchesAsBotMatches(bool.Parse(v)),
        };

        public static bool Option(string[] args, ref int i)
        {
            if (args[i] == "--app-version" && i + 1 < args.Length)
            {
                Application.version = args[++i];
                return true;
            }
            if (args[i] != "--options" && (args[i] != "--option" || i + 1 >= args.Length || !Setters.ContainsKey(args[i + 1].Split('=')[0])))
            {
                return false;
            }
            s_Player ??= new GameObject("OptionsPlayer").AddComponent<Options>();
            if (args[i] == "--option")
            {
                s_Player._set.Add(args[++i]);
            }
            return true;
        }

        void Update()
        {
            enabled = false;
            foreach (string nameValue in _set)
            {
                Setters[nameValue.Split('=')[0]](nameValue.Substring(nameValue.IndexOf('=') + 1));
            }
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
