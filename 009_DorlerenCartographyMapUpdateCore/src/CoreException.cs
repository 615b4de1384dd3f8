using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Serializable record of a failure, sent to clients as a WCF fault detail and written into
    /// event reports. Type names the kind of failure: the short type name of a wrapped exception
    /// (e.g. "SocketException") or one of the CoreExceptionTypes names. Message, StackTrace and
    /// InnerException are carried as data, so a copy reads the same on the other side. A
    /// CoreWebException may stand wherever a CoreException is declared; the inner exception is
    /// written as an object, so CoreException itself is listed as a known type too.
    /// </summary>
    [Serializable]
    [KnownType(typeof(CoreException))]
    [KnownType(typeof(CoreWebException))]
    public class CoreException : Exception, ISerializable, IGSerializable, IGLoggable
    {
        private string m_type;
        private string m_message;
        private string m_stackTrace;
        private CoreException m_innerException;

        /// <summary>
        /// Kind of failure, e.g. "WebException" or CoreExceptionTypes.DownloadFailed.
        /// </summary>
        public string Type
        {
            get { return m_type; }
        }

        public override string Message
        {
            get { return m_message; }
        }

        public override string StackTrace
        {
            get { return m_stackTrace ?? base.StackTrace; }
        }

        /// <summary>
        /// The cause of this failure, itself a CoreException, or null.
        /// </summary>
        public new CoreException InnerException
        {
            get { return m_innerException; }
        }

        #region Constructors

        public CoreException()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Copies the exception's short type name, message and stack trace; its inner exceptions
        /// are copied the same way. A CoreException is copied as it is.
        /// </summary>
        public CoreException(Exception exception)
        {
            if (exception == null)
            {
                m_type = string.Empty;
                m_message = string.Empty;
                return;
            }

            var coreException = exception as CoreException;
            if (coreException != null)
            {
                CopyFrom(coreException);
                return;
            }

            m_type = exception.GetType().Name;
            m_message = exception.Message;
            m_stackTrace = exception.StackTrace;
            m_innerException = exception.InnerException == null ? null : new CoreException(exception.InnerException);
        }

        public CoreException(CoreException other)
        {
            if (other == null)
            {
                m_type = string.Empty;
                m_message = string.Empty;
                return;
            }

            CopyFrom(other);
        }

        /// <summary>
        /// The text serves as both type and message, e.g. "HostFailedException".
        /// </summary>
        public CoreException(string type)
            : this(type, type)
        {
        }

        public CoreException(string type, string message)
            : this(type, message, null)
        {
        }

        public CoreException(string type, string message, string stackTrace)
            : this(type, message, stackTrace, null)
        {
        }

        public CoreException(string type, string message, string stackTrace, Exception innerException)
        {
            m_type = type ?? string.Empty;
            m_message = message ?? string.Empty;
            m_stackTrace = stackTrace;
            m_innerException = innerException == null ? null : new CoreException(innerException);
        }

        /// <summary>
        /// Reads the members written by GetObjectData (binary and WCF serialization).
        /// </summary>
        protected CoreException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            m_type = info.GetString("CoreType");
            m_message = info.GetString("CoreMessage");
            m_stackTrace = info.GetString("CoreStackTrace");
            m_innerException = (CoreException)info.GetValue("CoreInnerException", typeof(CoreException));
        }

        private void CopyFrom(CoreException other)
        {
            m_type = other.Type;
            m_message = other.Message;
            m_stackTrace = other.m_stackTrace;
            m_innerException = other.InnerException == null ? null : new CoreException(other.InnerException);
        }

        #endregion

        #region ISerializable

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("CoreType", m_type, typeof(string));
            info.AddValue("CoreMessage", m_message, typeof(string));
            info.AddValue("CoreStackTrace", m_stackTrace, typeof(string));
            info.AddValue("CoreInnerException", m_innerException, typeof(CoreException));
        }

        #endregion

        #region IGSerializable

        public virtual XElement Serialize(string elementName)
        {
            return new XElement(elementName)
                .AddElement("Type", m_type)
                .AddElement("Message", m_message)
                .AddElement("StackTrace", m_stackTrace)
                .AddElement("InnerException", m_innerException);
        }

        public virtual void Deserialize(XElement xml)
        {
            m_type = xml.ParseElementAnyNS<string>("Type") ?? string.Empty;
            m_message = xml.ParseElementAnyNS<string>("Message") ?? string.Empty;
            m_stackTrace = xml.ParseElementAnyNS<string>("StackTrace");
            m_innerException = xml.ParseElementAnyNS<CoreException>("InnerException");
        }

        #endregion

        #region IGLoggable

        public virtual void Log(GLogWriter writer)
        {
            writer.Log(m_type, "Type");
            writer.Log(m_message, "Message");
            writer.Log(m_stackTrace, "StackTrace");
            writer.Log(m_innerException, "InnerException");
        }

        #endregion

        public override string ToString()
        {
            var text = string.IsNullOrEmpty(m_message) ? m_type : string.Format("{0}: {1}", m_type, m_message);
            if (m_innerException != null)
            {
                text += " ---> " + m_innerException;
            }

            return string.IsNullOrEmpty(m_stackTrace) ? text : text + Environment.NewLine + m_stackTrace;
        }
    }
}
