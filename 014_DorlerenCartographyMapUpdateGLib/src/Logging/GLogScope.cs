using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dorleren.Cartography.MapUpdate.GLib.Logging
{
    /// <summary>
    /// Opens a scope in GLog.Writer ("Text {" ... "}") for the life of the object; lines logged
    /// inside are indented. A scope with a level writes at that level. A scope without one takes
    /// the level of the enclosing scope on the same thread. Without a text, the scope is named
    /// after the calling method (or after the owner's type and the calling method).
    /// </summary>
    public sealed class GLogScope : IDisposable
    {
        private readonly GLogWriter m_writer;
        private readonly GLogLevel? m_level;
        private bool m_disposed;

        public GLogScope() : this(null, null, null) { }
        public GLogScope(GLogLevel level) : this(level, null, null) { }
        public GLogScope(string scopeText) : this(null, scopeText, null) { }
        public GLogScope(GLogLevel level, string scopeText) : this((GLogLevel?)level, scopeText, null) { }
        public GLogScope(object owner) : this(null, null, owner) { }

        private GLogScope(GLogLevel? level, string scopeText, object owner)
        {
            m_writer = GLog.Writer;
            m_level = level;

            var text = scopeText ?? GetCallerName(owner);
            if (m_level.HasValue)
            {
                m_writer.BeginScope(m_level.Value, text);
            }
            else
            {
                m_writer.BeginScope(text);
            }
        }

        /// <summary>
        /// "Type.Method()" of the first frame outside this class; the type is the owner's, if any.
        /// </summary>
        private static string GetCallerName(object owner)
        {
            var frames = new StackTrace(1, false).GetFrames() ?? new StackFrame[0];
            foreach (var frame in frames)
            {
                var method = frame.GetMethod();
                if (method == null || method.DeclaringType == typeof(GLogScope))
                {
                    continue;
                }

                var type = owner != null ? owner.GetType() : method.DeclaringType;
                return string.Format("{0}.{1}()", type == null ? string.Empty : type.Name, method.Name);
            }

            return owner != null ? owner.GetType().Name : "Scope";
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }

            m_disposed = true;
            if (m_level.HasValue)
            {
                m_writer.EndScope(m_level.Value);
            }
            else
            {
                m_writer.EndScope();
            }
        }

        public void Log(string message)
        {
            if (m_level.HasValue) m_writer.Log(m_level.Value, message); else m_writer.Log(message);
        }
        public void Log(string[] messages)
        {
            if (m_level.HasValue) m_writer.Log(m_level.Value, messages); else m_writer.Log(messages);
        }
        public void Log<T>(List<T> list, string objectName)
        {
            if (m_level.HasValue) m_writer.Log(m_level.Value, list, objectName); else m_writer.Log(list, objectName);
        }
        public void Log<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            if (m_level.HasValue) m_writer.Log(m_level.Value, dict, objectName, entryTag, keyTag, valueTag);
            else m_writer.Log(dict, objectName, entryTag, keyTag, valueTag);
        }
        public void Log(object obj, string objectName)
        {
            if (m_level.HasValue) m_writer.Log(m_level.Value, obj, objectName); else m_writer.Log(obj, objectName);
        }
        public void Log(string str, string objectName)
        {
            if (m_level.HasValue) m_writer.Log(m_level.Value, str, objectName); else m_writer.Log(str, objectName);
        }
        public void Log(Exception ex)
        {
            if (m_level.HasValue) m_writer.Log(m_level.Value, ex); else m_writer.Log(ex);
        }
        public void Log(string format, params object[] args)
        {
            if (m_level.HasValue) m_writer.Log(m_level.Value, format, args); else m_writer.Log(format, args);
        }
    }
}
