/*
 * Exception for storage used before setup succeeded. The default and single-message constructors
 * prefix a fixed sentence, but the inner-exception overload does not.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.Remediation.DBKeyManagement.DataModels.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class SecureStorageNotInitializedException : Exception
    {
        public SecureStorageNotInitializedException() : base("Secure Storage has not been initialized yet") { }

        /// <summary>
        /// The given message follows the fixed text, so "db locked" becomes "Secure Storage has not
        /// been initialized yet. db locked".
        /// </summary>
        public SecureStorageNotInitializedException(string message) : base($"Secure Storage has not been initialized yet. {message}") { }

        // This constructor is needed for serialization.
        private SecureStorageNotInitializedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public SecureStorageNotInitializedException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
