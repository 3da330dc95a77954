/*
 * Exception for a key that failed to load. The ID form quotes the key ID in the message and keeps
 * the cause, and KeyId survives serialization.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.Remediation.DBKeyManagement.DataModels.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class KeyLoadException : Exception
    {
        public string KeyId { get; private set; }
        
        public KeyLoadException(string keyId, Exception innerException) : base($"Failed to load key id \"{keyId}\"", innerException)
        {
            KeyId = keyId;
        }

        public KeyLoadException() { }

        /// <summary>
        /// Takes a free-form message, so KeyId stays null, as with the parameterless constructor.
        /// </summary>
        public KeyLoadException(string message) : base(message) { }

        // This constructor is needed for serialization.
        private KeyLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // Matches the "KeyId" entry added in GetObjectData; GetValue throws if that entry is
            // absent.
            KeyId = (string)info.GetValue("KeyId", typeof(string));
        }

        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("KeyId", KeyId);
        }
    }
}
