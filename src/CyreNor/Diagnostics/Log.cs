/*
 * Wraps Unity's Debug logging so that each call can pass its context object. Only Message and
 * MessageFormat consult the scene's LogConfiguration, which is looked up and then cached.
 * Warnings, errors and exceptions are always passed through.
 */
namespace CyreNor.Diagnostics
{
    using UnityEngine;
    using Object = UnityEngine.Object;

    /// <summary>
    /// Logs through UnityEngine.Debug with the given object as context. Plain messages are dropped
    /// in the editor when the scene's LogConfiguration sets IgnoreMessageLoggingInIde; stack traces
    /// follow the types LogConfiguration sets.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Cached after the first successful lookup; it stays null while no LogConfiguration
        /// exists, so the search repeats on each message.
        /// </summary>
        private static LogConfiguration _configuration;

        private static bool IgnoreMessages
        {
            get
            {
                // Outside the editor messages are always kept, and no lookup happens.
                if (!Application.isEditor)
                {
                    return false;
                }
                if (_configuration == null)
                {
                    _configuration = Object.FindObjectOfType<LogConfiguration>();
                }
                return _configuration != null && _configuration.IgnoreMessageLoggingInIde;
            }
        }

        public static void Message(Object context, object message)
        {
            if (!IgnoreMessages)
            {
                Debug.Log(message, context);
            }
        }

        public static void MessageFormat(Object context, string template, params object[] args)
        {
            // Formats first, so the formatting work is done even when the message is then dropped.
            Message(context, string.Format(template, args));
        }

        public static void Warning(Object context, object message)
        {
            Debug.LogWarning(message, context);
        }

        public static void WarningFormat(Object context, string template, params object[] args)
        {
            Debug.LogWarning(string.Format(template, args), context);
        }

        /// <summary>
        /// Overload without a context object.
        /// </summary>
        public static void WarningFormat(string template, params object[] args)
        {
            Debug.LogWarning(string.Format(template, args));
        }

        public static void Error(Object context, object message)
        {
            Debug.LogError(message, context);
        }

        public static void ErrorFormat(Object context, string template, params object[] args)
        {
            Debug.LogError(string.Format(template, args), context);
        }

        public static void Exception(Object context, System.Exception exception)
        {
            Debug.LogException(exception, context);
        }
    }
}
