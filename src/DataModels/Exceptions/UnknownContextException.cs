/*
 * Exception for a security context whose type and encryption type have no match. Both values are
 * held as strings and carried through serialization.
 */
using Torritix.Remediation.DBKeyManagement.Interfaces;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.Remediation.DBKeyManagement.DataModels.Exceptions
{
    [KnownType(typeof(EncryptionType))]
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class UnknownContextException : Exception
    {
        public string ContextType { get; private set; }

        public string EncryptionType { get; private set; }

        public UnknownContextException() { }

        /// <summary>
        /// ContextType and EncryptionType stay null here, as with the other message constructors.
        /// </summary>
        public UnknownContextException(string message, Exception inner) : base(message, inner) { }

        public UnknownContextException(string message) : base(message) { }

        /// <summary>
        /// Takes two strings, unlike the two-argument overload above, which takes a message and an
        /// inner exception. For example, ("Device", "Aes256") fills both properties and names both
        /// values in the message.
        /// </summary>
        public UnknownContextException(string contextType, string encryptionType) : base($"Context of type \"{contextType}\" for encryption type \"{encryptionType}\"is unknown!")
        {
            ContextType = contextType;
            EncryptionType = encryptionType;
        }

        // This constructor is needed for serialization.
        private UnknownContextException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // GetString reads the entries under the same names GetObjectData writes; if either
            // property is null, null is written and read back.
            ContextType = info.GetString("ContextType");
            EncryptionType = info.GetString("EncryptionType");
        }

        [System.Security.SecurityCritical()]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ContextType", ContextType);
            info.AddValue("EncryptionType", EncryptionType);
        }
    }
}
