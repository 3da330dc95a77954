/*
 * Exception for a key that could not be saved. The ID appears in both the message and KeyId, and
 * KeyId is preserved through serialization.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.Remediation.DBKeyManagement.DataModels.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class KeySaveException : Exception
    {
        public string KeyId { get; private set; }

        public KeySaveException(string keyId) : base($"Failed to save key id \"{keyId}\"")
        {
            KeyId = keyId;
        }

        /// <summary>
        /// Formats the same message as the single-argument overload and also wraps the underlying
        /// failure.
        /// </summary>
        public KeySaveException(string keyId, Exception innerException) : base($"Failed to save key id \"{keyId}\"", innerException)
        {
            KeyId = keyId;
        }

        /// <summary>
        /// Leaves KeyId null; GetObjectData then stores a null entry, which deserializes back to
        /// null.
        /// </summary>
        public KeySaveException() { }

        // This constructor is needed for serialization.
        private KeySaveException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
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
