using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// DTO for communication between services on the status of updates being retrieved.
    /// For comments about this data type, see ICoreService.cs
    /// </summary>
    [DataContract]
    public class CoreUpdateRetrievalStatus : IExtensibleDataObject
    {

        /// <summary>
        ///   Gets a value indicating whether the retrieval operation is ongoing.
        /// </summary>
        [DataMember]
        public bool IsRetrieving { get; private set; }
        
        /// <summary>
        ///   Gets a reference to a list of exceptions that caused the retrieval operation to fail.
        /// </summary>
        /// <value> The get failure exceptions. </value>
        [DataMember]
        private List<CoreException> m_errors;

        /// <summary>
        /// Returns the backing list itself, typed as IEnumerable, so callers cannot add entries
        /// without a cast.
        /// </summary>
        public IEnumerable<CoreException> Errors
        {
            get { return m_errors; }
        }


        /// <summary>
        /// Holds members from a newer contract version so they survive a round trip through this
        /// older type.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        #region IExtensibleDataObject Interface Support

        /// <summary>
        /// Support for extensible data contracts
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }
        #endregion IExtensibleDataObject

        /// <summary>
        /// Construct an instance with the given progress using defaults for the rest.
        /// </summary>
        /// <param name="isRetrieving">Indicates whether the retrieval operation is still ongoing.</param>
        public CoreUpdateRetrievalStatus(bool isRetrieving)
        {
            IsRetrieving = isRetrieving;
            // Always starts with an empty list, never null, so Errors can be enumerated straight
            // away.
            m_errors = new List<CoreException>();
        }

        /// <summary>
        /// Construct an instance with the given progress and error.
        /// </summary>
        /// <param name="isRetrieving">Indicates whether the retrieval operation is still ongoing.</param>
        /// <param name="error">Reason why the retrieval operation failed.</param>
        public CoreUpdateRetrievalStatus(bool isRetrieving, CoreException error)
        {
            IsRetrieving = isRetrieving;

            m_errors = new List<CoreException>();
            // A null error is ignored, which leaves the list empty instead of holding a null
            // entry.
            if (error != null)
            {
                m_errors.Add(error);
            }
        }

        /// <summary>
        /// Construct an instance with the given progress and error.
        /// </summary>
        /// <param name="isRetrieving">Indicates whether the retrieval operation is still ongoing.</param>
        /// <param name="error">Reason why the retrieval operation failed.</param>
        public CoreUpdateRetrievalStatus(bool isRetrieving, IEnumerable<CoreException> errors)
        {
            IsRetrieving = isRetrieving;
            // Null entries are dropped. A null sequence throws ArgumentNullException from Where.
            m_errors = errors.Where(x=>x!=null).ToList();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">The instance to copy</param>
        public CoreUpdateRetrievalStatus(CoreUpdateRetrievalStatus other)
        {
            IsRetrieving = other.IsRetrieving;
            // Makes a new list, but it holds the same exception objects as the source.
            m_errors = new List<CoreException>(other.Errors);
        }
    }
}
