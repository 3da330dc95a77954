/*
 * Exception for a key ID that already exists. It keeps the ID in KeyId and carries it through
 * serialization under the name "KeyId".
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.Remediation.DBKeyManagement.DataModels.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class KeyAlreadyExistsException : Exception
    {
        public string KeyId { get; private set; }
        
        public KeyAlreadyExistsException(string keyId) : base("Key Id \"" + keyId + "\" already exists!")
        {
            KeyId = keyId;
        }

        public KeyAlreadyExistsException() { }

        /// <summary>
        /// Here the first argument is the message, not an ID, so KeyId stays null.
        /// </summary>
        public KeyAlreadyExistsException(string message, Exception inner) : base(message, inner) { }

        // This constructor is needed for serialization.
        private KeyAlreadyExistsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // Reads the entry GetObjectData writes; the two "KeyId" names must match or GetValue
            // throws on deserialization.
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
