/*
 * Exception for a failed key creation. It records the key ID in KeyId and in the message, and
 * keeps the ID across serialization.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.Remediation.DBKeyManagement.DataModels.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class KeyCreationException : Exception
    {
        public string KeyId { get; private set; }

        /// <summary>
        /// Leaves KeyId null and uses the default base message.
        /// </summary>
        public KeyCreationException() { }

        public KeyCreationException(string keyId) : base("Failed to create a new key for key Id: " + keyId)
        {
            KeyId = keyId;
        }

        /// <summary>
        /// Same message as the single-argument form, with the underlying failure kept as the inner
        /// exception.
        /// </summary>
        public KeyCreationException(string keyId, Exception innerException) : base("Failed to create a new key for key Id: " + keyId, innerException)
        {
            KeyId = keyId;
        }

        // This constructor is needed for serialization.
        private KeyCreationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // Written and read under the same "KeyId" name, so a round trip restores the ID,
            // including a null one.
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
