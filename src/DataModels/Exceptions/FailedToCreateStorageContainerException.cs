/*
 * Exception for a storage container that could not be created. The path overload builds the
 * message from the path and keeps the cause as the inner exception.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.Remediation.DBKeyManagement.DataModels.Exceptions
{
    /// <summary>
    /// Adds no fields, so base serialization is enough and no GetObjectData override is needed.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class FailedToCreateStorageContainerException : Exception
    {
        public FailedToCreateStorageContainerException() { }
        public FailedToCreateStorageContainerException(string message) : base(message) { }

        public FailedToCreateStorageContainerException(string keyStorePath, Exception innerException) : base($"Failed to create storage container at \"{keyStorePath}\"", innerException) { }

        // This constructor is needed for serialization.
        private FailedToCreateStorageContainerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
