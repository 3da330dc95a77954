/*
 * Exception for a key ID that is not in storage. It shares its simple name with the
 * System.Collections.Generic type, so the namespace in scope decides which one a catch clause
 * matches.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.Remediation.DBKeyManagement.DataModels.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class KeyNotFoundException : Exception
    {
        public string KeyId { get; private set; }

        public KeyNotFoundException() { }

        /// <summary>
        /// The first argument is a message here; only the single-string overload fills KeyId.
        /// </summary>
        public KeyNotFoundException(string message, Exception inner) : base(message, inner) { }

        public KeyNotFoundException(string keyId) : base("Key Id \"" + keyId + "\" not found!")
        {
            KeyId = keyId;
        }

        // This constructor is needed for serialization.
        private KeyNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            KeyId = (string)info.GetValue("KeyId", typeof(string));
        }

        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored under "KeyId" for the private constructor to read back.
            info.AddValue("KeyId", KeyId);
        }
    }
}
