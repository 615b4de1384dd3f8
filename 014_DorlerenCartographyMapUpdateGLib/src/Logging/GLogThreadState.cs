using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.GLib.Logging
{
    /// <summary>
    /// The open scopes of one thread: their levels, and the indent of the lines inside them.
    /// </summary>
    public class GLogThreadState
    {
        private const string IndentUnit = "  ";

        /// <summary>
        /// Level-less log calls on a thread with no open scope are written at this level.
        /// </summary>
        private const GLogLevel OutermostLevel = GLogLevel.Info;

        private readonly Stack<GLogLevel> m_scopes = new Stack<GLogLevel>();

        public GLogThreadState()
        {
            IndentString = string.Empty;
        }

        /// <summary>
        /// Level of the innermost open scope.
        /// </summary>
        public GLogLevel CurrentScopeLevel
        {
            get { return m_scopes.Count > 0 ? m_scopes.Peek() : OutermostLevel; }
        }

        public string IndentString { get; private set; }

        public void PushScope(GLogLevel level)
        {
            m_scopes.Push(level);
            IndentString += IndentUnit;
        }

        public void PopScope()
        {
            if (m_scopes.Count == 0)
            {
                return;
            }

            m_scopes.Pop();
            IndentString = IndentString.Substring(IndentUnit.Length);
        }
    }
}
