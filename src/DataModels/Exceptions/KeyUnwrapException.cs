/*
 * Exception for a stored key that could not be decrypted with a given security context. KeyId
 * names that key and is kept when the exception is serialized.
 */
namespace Torritix.Remediation.DBKeyManagement.DataModels.Exceptions
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class KeyUnwrapException : Exception
    {
        public string KeyId { get; private set; }
        
        public KeyUnwrapException(string keyId) : base($"Failed to decrypt a key id \"{keyId}\" with the provided context.")
        {
            KeyId = keyId;
        }

        /// <summary>
        /// Same message text as the single-argument form, built by concatenation, plus the inner
        /// exception.
        /// </summary>
        public KeyUnwrapException(string keyId, Exception innerException) : base("Failed to decrypt a key id \"" + keyId + "\" with the provided context.", innerException)
        {
            KeyId = keyId;
        }

        /// <summary>
        /// Leaves KeyId null and uses the base default message.
        /// </summary>
        public KeyUnwrapException() { }

        // This constructor is needed for serialization.
        private KeyUnwrapException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            KeyId = (string)info.GetValue("KeyId", typeof(string));
        }

        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The "KeyId" name must match the private constructor's GetValue call.
            info.AddValue("KeyId", KeyId);
        }
    }
}
