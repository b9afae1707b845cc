/*
 * Routes module log calls at four levels (debug, error, info, warning) to a shared ILogger,
 * tagging each message with the media module held in Module. The host must set both static
 * properties before anything is written; while Log is null every call returns at once and the
 * message is dropped. Overloads that take only a message append the calling method and line, found
 * by walking the stack. The params overloads pass the text through string.Format and add no caller
 * suffix.
 */
using System;
using System.Diagnostics;
using Lorvalor.Client.Configuration.Types.Log;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;
using Lorvalor.Client.Modules.Interfaces.Media.Interfaces;

namespace Lorvalor.Client.Module
{
    internal class LogHelper
    {
        /// <summary>
        /// Shared by every caller in the process; a null value turns all logging off without
        /// raising an error.
        /// </summary>
        internal static ILogger Log { get; set; }
        /// <summary>
        /// Passed unchanged as the source module on each LogModuleMsg call.
        /// </summary>
        internal static IClientMediaModule Module { get; set; }

        #region Logger delegation

        /// <summary>
        /// Error, Info and Warn repeat this four-overload pattern and differ only in the
        /// LogCriteria level. A call with only a message binds here, not to the params overload.
        /// Braces in mess stay literal because mess goes in as a format argument, not as the format
        /// string.
        /// </summary>
        internal static void Debug(string mess)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.DEBUG, string.Format("{0} ## {1}", mess, GetCallingMethod()));
        }

        internal static void Debug(Exception ex, string mess)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.DEBUG, ex, string.Format("{0} ## {1}", mess, GetCallingMethod()));
        }

        /// <summary>
        /// Here mess is the format string itself, so its placeholders must match args or
        /// string.Format throws a FormatException. For example, Debug("Loaded {0} items", 3) logs
        /// "Loaded 3 items" with no caller suffix.
        /// </summary>
        internal static void Debug(string mess, params object[] args)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.DEBUG, string.Format(mess, args));
        }

        internal static void Debug(Exception ex, string mess, params object[] args)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.DEBUG, ex, string.Format(mess, args));
        }

        internal static void Error(string mess)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.ERROR, string.Format("{0} ## {1}", mess, GetCallingMethod()));
        }

        internal static void Error(Exception ex, string mess)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.ERROR, ex, string.Format("{0} ## {1}", mess, GetCallingMethod()));
        }

        internal static void Error(string mess, params object[] args)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.ERROR, string.Format(mess, args));
        }

        internal static void Error(Exception ex, string mess, params object[] args)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.ERROR, ex, string.Format(mess, args));
        }

        internal static void Info(string mess)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.INFO, string.Format("{0} ## {1}", mess, GetCallingMethod()));
        }

        internal static void Info(Exception ex, string mess)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.INFO, ex, string.Format("{0} ## {1}", mess, GetCallingMethod()));
        }

        internal static void Info(string mess, params object[] args)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.INFO, string.Format(mess, args));
        }

        internal static void Info(Exception ex, string mess, params object[] args)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.INFO, ex, string.Format(mess, args));
        }

        internal static void Warn(string mess)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.WARNING, string.Format("{0} ## {1}", mess, GetCallingMethod()));
        }

        internal static void Warn(Exception ex, string mess)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.WARNING, ex, string.Format("{0} ## {1}", mess, GetCallingMethod()));
        }

        internal static void Warn(string mess, params object[] args)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.WARNING, string.Format(mess, args));
        }

        internal static void Warn(Exception ex, string mess, params object[] args)
        {
            if (Log == null) return;
            Log.LogModuleMsg(Module, LogCriteria.Type.WARNING, ex, string.Format(mess, args));
        }

        
        #endregion

        /// <summary>
        /// Returns the name of the method and the line that is calling within the Browser
        /// </summary>
        /// <returns>Method name and line as a string value</returns>
        private static string GetCallingMethod()
        {
            int n = 1;
            StackFrame frame;
            do
            {
                frame = new StackFrame(n++, true);
            }
            while (frame != null && frame.GetMethod().ReflectedType.FullName == typeof(LogHelper).FullName);

            if (frame != null)
                return frame.GetMethod().ReflectedType.FullName + "." + frame.GetMethod().Name + " (line " + frame.GetFileLineNumber().ToString() + ")"; else
                return "Unknown method";
        }
    }
}
