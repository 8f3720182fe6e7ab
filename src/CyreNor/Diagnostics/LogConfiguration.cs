namespace CyreNor.Diagnostics
{
    using Debug = UnityEngine.Debug;
    using UnityEngine;
    using System.Linq;
    using Object = UnityEngine.Object;
    using System;

    public class LogConfiguration : MonoBehaviour
    {
        /// <summary>
        /// -logstack is an application-side command line setting to turn this tool-side feature off.
        /// </summary>
        const string CommandLineMessageFlag = "-logstack";

        public StackTraceLogType CallStackLogging;
        public bool IgnoreMessageLoggingInIde = true;

        /// <summary>
        /// The command line is split on single spaces and matched case-insensitively, so the flag
        /// must be its own token: "-LOGSTACK" counts, but "-logstack=1" does not.
        /// </summary>
        void Awake()
        {
            // if -logstack was not passed on the command line AND this is not the editor (we always want the callstack in editor)
            if(Environment.CommandLine.Split(" ".ToCharArray()).Contains(CommandLineMessageFlag, StringComparer.OrdinalIgnoreCase) == false &&
               Application.isEditor == false)
            {
                // Stack traces are stripped only in players started without the flag. The editor
                // always keeps them.
                Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.None);
                Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
                Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
            }
        }
    }
}
