/*
 * Extension methods that let any UnityEngine.Object log through the static Log class, passing
 * itself as the context. Each method forwards its message or its template and arguments unchanged.
 * The two verbose variants carry Conditional attributes, so the compiler removes calls to them,
 * including the evaluation of their arguments, in any build where neither DEBUG nor UNITY_EDITOR
 * is defined.
 */
namespace CyreNor.Diagnostics
{
    using System.Diagnostics;

    using UnityEngine;

    /// <summary>
    /// Provides Log functions to all UnityEngine.Object's
    /// </summary>
    public static class LogExtensions
    {
		public static void LogException(this Object context, System.Exception exception)
        {
            CyreNor.Diagnostics.Log.Exception(context, exception);
        }

        /// <summary>
        /// The params array is passed on as one array, so Log.ErrorFormat receives the same
        /// arguments the caller gave.
        /// </summary>
        public static void LogErrorFormat(this Object context, string template, params object[] args)
        {
            CyreNor.Diagnostics.Log.ErrorFormat(context, template, args);
        }

        public static void LogError(this Object context, object message)
        {
            CyreNor.Diagnostics.Log.Error(context, message);
        }

        public static void LogWarningFormat(this Object context, string template, params object[] args)
        {
            CyreNor.Diagnostics.Log.WarningFormat(context, template, args);
        }

        public static void LogWarning(this Object context, object message)
        {
            CyreNor.Diagnostics.Log.Warning(context, message);
        }

        public static void LogFormat(this Object context, string template, params object[] args)
        {
            CyreNor.Diagnostics.Log.MessageFormat(context, template, args);
        }

        /// <summary>
        /// Inside this class the name Log also means this method, so calls use the full
        /// CyreNor.Diagnostics.Log path to reach the class.
        /// </summary>
        public static void Log(this Object context, object message)
        {
            CyreNor.Diagnostics.Log.Message(context, message);
        }

        /// <summary>
        /// Because the two Conditional attributes combine, the call compiles in if either symbol is
        /// defined. It is removed only when both are absent.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("UNITY_EDITOR")]
        public static void LogVerboseFormat(this Object context, string template, params object[] args)
        {
        }

        [Conditional("DEBUG")]
        [Conditional("UNITY_EDITOR")]
        public static void LogVerbose(this Object context, object message)
        {
        }
    }
}
