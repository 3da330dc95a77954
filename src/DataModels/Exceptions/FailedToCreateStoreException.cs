/*
 * Exception for a store that failed to be created. The two-argument overload puts the store name
 * in the message and wraps the cause.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.Remediation.DBKeyManagement.DataModels.Exceptions
{
    /// <summary>
    /// Holds no extra state, so the inherited serialization covers it.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class FailedToCreateStoreException : Exception
    {
        public FailedToCreateStoreException() { }

        public FailedToCreateStoreException(string message) : base(message) { }

        public FailedToCreateStoreException(string storeName, Exception innerException) : base($"Failed to create store {storeName}", innerException) { }

        // This constructor is needed for serialization.
        private FailedToCreateStoreException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
