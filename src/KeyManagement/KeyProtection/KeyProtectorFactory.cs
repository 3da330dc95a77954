using Torritix.Remediation.DBKeyManagement.DataModels.Exceptions;
using Torritix.Remediation.DBKeyManagement.Interfaces;
using System.Collections.Generic;
using Helper = Torritix.Client.Framework.Helper;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection
{
    /// <summary>
    /// This is a factory class for Key Protectors.
    /// </summary>
    public class KeyProtectorFactory : IKeyProtectorFactory
    {
        #region Constructors

        public KeyProtectorFactory()
        {
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Gets a list of all the Key Protectors according to the given input of security context
        /// </summary>
        /// <param name="context">Security Context</param>
        /// <returns>List of Key Protectors</returns>
        public List<IKeyProtector> GetAllKeyProtectors(ISecurityContext context)
        {
            // Only Device contexts are supported, and each yields exactly one LocalMachine
            // protector.
            if (context == null) throw new System.ArgumentNullException(nameof(context));
            List<IKeyProtector> keyProtectorList = new List<IKeyProtector>();

            switch (context.ContextType)
            {
                case SecurityContextType.Device:
                    // Only need one protector for the context.
                    keyProtectorList.Add(GetKeyProtector(KeyProtectionType.LocalMachine, context));
                    break;
                default:
                    throw new UnknownContextException(context.ContextType.ToString(), context.EncryptionType.ToString());
            }

            return keyProtectorList;
        }

        /// <summary>
        /// This method will return a key protector as instructed by the security context.
        /// </summary>
        /// <param name="keyProtection">protection</param>
        /// <param name="context">security context</param>
        /// <returns>returns a key protector interface</returns>
        public IKeyProtector GetKeyProtector(KeyProtectionType keyProtection, ISecurityContext context)
        {
            if (context == null) throw new System.ArgumentNullException(nameof(context));
            IKeyProtector keyProtector = null;

            // The context's entropy is disposed when this block ends; the protector keeps its own
            // DPAPI-protected copy made in its constructor.
            using (Helper.PinnedArray<byte> entropy = context.KeyEntropy)
            {
                switch (keyProtection)
                {
                    case KeyProtectionType.LocalMachine:
                        keyProtector = new KeyProtectorLocalMachine(entropy?.Data);
                        break;
                    default:
                        break;
                }
            }

            // Any protection type other than LocalMachine ends here with UnknownContextException.
            if (keyProtector == null)
            {
                throw new UnknownContextException(context.ContextType.ToString(), context.EncryptionType.ToString());
            }

            return keyProtector;
        }

        #endregion Public Methods
    }
}
