/*
 * A test logger that stores the text of each logged message in a list so tests can assert on what
 * was logged. Every overload, whatever its level or source, forwards to one private helper and
 * ignores the source, module and log type.
 */
using System;
using System.Collections.Generic;
using Lorvalor.Client.Configuration.Types.Log;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;
using Lorvalor.Client.Modules.Interfaces.Media.Interfaces;

namespace DraraVex.Tests
{
    /// <summary>Keeps every message that the module logs.</summary>
    internal class RecordingLogger : ILogger
    {
        /// <summary>
        /// Entries stay in call order, and nothing in this class clears them, so each test needs a
        /// new instance to start empty.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// Stores the message, or the exception's Message when the message is null; if both are
        /// null, a null entry is still added.
        /// </summary>
        private void Add(string message, Exception exception = null) => Messages.Add(message ?? exception?.Message);

        public void LogClientMsg(object source, LogCriteria.Type type, string message) => Add(message);
        public void LogClientMsg(object source, LogCriteria.Type type, Exception exception) => Add(null, exception);
        /// <summary>
        /// Overloads that get both an exception and a message pass only the message, so a null
        /// message here records null rather than the exception's text.
        /// </summary>
        public void LogClientMsg(object source, LogCriteria.Type type, Exception exception, string message) => Add(message);
        public void LogModuleMsg(IClientMediaModule module, LogCriteria.Type type, string message) => Add(message);
        public void LogModuleMsg(IClientMediaModule module, LogCriteria.Type type, Exception exception, string message) => Add(message);
        /// <summary>
        /// Overloads with only an exception record the exception's Message.
        /// </summary>
        public void Error(object source, Exception exception) => Add(null, exception);
        public void Error(object source, Exception exception, string message) => Add(message);
        public void Error(object source, string message) => Add(message);
        public void Warning(object source, Exception exception) => Add(null, exception);
        public void Warning(object source, Exception exception, string message) => Add(message);
        public void Warning(object source, string message) => Add(message);
        public void Info(object source, Exception exception) => Add(null, exception);
        public void Info(object source, Exception exception, string message) => Add(message);
        public void Info(object source, string message) => Add(message);
        public void Debug(object source, Exception exception) => Add(null, exception);
        public void Debug(object source, Exception exception, string message) => Add(message);
        public void Debug(object source, string message) => Add(message);
    }
}
