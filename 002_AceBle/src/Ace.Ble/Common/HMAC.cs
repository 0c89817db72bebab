/*
 * Computes HMAC tags with BouncyCastle and uses SHA-256 when no digest is given. The key is set
 * once in the constructor. Each ComputeHash call feeds the whole input, and DoFinal writes the tag
 * and resets the MAC for the next call.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;

namespace Ace.Ble.Common
{
    public class Hmac
    {
        private readonly HMac _hmac;

        public Hmac(byte[] key) : this(key, new Sha256Digest())
        {
        }

        public Hmac(byte[] key, IDigest digest)
        {
            _hmac = new HMac(digest);

            // Initialize the HMAC with the supplied key.
            // RFC 2104
            _hmac.Init(new KeyParameter(key));
        }

        public byte[] ComputeHash(byte[] value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // The output length follows the digest, for example 32 bytes for SHA-256.
            var hashBytes = new byte[_hmac.GetMacSize()];
            _hmac.BlockUpdate(value, 0, value.Length);
            _hmac.DoFinal(hashBytes, 0);

            return hashBytes;

        }
    }
}
