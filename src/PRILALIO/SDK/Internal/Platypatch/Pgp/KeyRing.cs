/*
 * Stores key messages by key ID and checks each non-root key through an injected validator before
 * storing it. A certified key can therefore be added only after the key that signed it is already
 * in the ring.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp {
    public class KeyRing {
        private Dictionary<string, PgpKeyMessage> _keys = new Dictionary<string, PgpKeyMessage>();
        private readonly IMessageValidator _messageValidator;

        public KeyRing(IMessageValidator messageValidator) {
            _messageValidator = messageValidator;
        }

        public PgpKeyMessage this[string key] {
            // Returns null rather than throwing for an unknown ID; FindInKeyring turns that null
            // into its missing-signer error.
            get { return _keys.ContainsKey(key) ? _keys[key] : null; }
        }

        public void Add(PgpKeyMessage message, bool isRootKey) {
            if (!isRootKey) {
                ValidateKey(message);
            }
            if (message != null) {
                // A repeated key ID replaces the earlier entry, and a null root message is skipped
                // without storing anything.
                _keys[message.KeyId] = message;
            }
        }

        private void ValidateKey(PgpKeyMessage message) {
            if (!_messageValidator.IsValid(message, this)) {
                throw new Exception(string.Format("Key {0} is not valid! Not added to keyring", message.KeyId));
            }
        }
    }
}
