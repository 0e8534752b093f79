/*
 * Wraps CspParameters, RNGCryptoServiceProvider, RSACryptoServiceProvider and RSAParameters in
 * plain classes that forward each call to the instance they hold and convert flag enums by cast.
 * CspParametersWrapped exposes its CspParameters through an internal field, which the second RSA
 * wrapper constructor reads so that the key container name and flags reach the provider.
 * ExportParameters returns an RSAParametersWrapped that gives read-only access to the exported key
 * fields.
 */
using System.Security.Cryptography;

namespace Torronix.ApciPlus.Target.Cryptography
{

    public class CspParametersWrapped
    {
        internal CspParameters parameters;

        public CspParametersWrapped()
        {
            parameters = new CspParameters();
        }

        public CspParametersWrapped(string keyContainerName, CspProviderFlagsMirror flags)
        {
            parameters = new CspParameters();
            parameters.KeyContainerName = keyContainerName;
            // The cast keeps the numeric value, so each CspProviderFlagsMirror member must have
            // the same value as its matching CspProviderFlags member.
            parameters.Flags = (CspProviderFlags) flags;
        }

        public string KeyContainerName
        {
            get
            {
                return parameters.KeyContainerName;
            }
            set
            {
                parameters.KeyContainerName = value;
            }
        }
        public CspProviderFlagsMirror Flags
        {
            get
            {
                return (CspProviderFlagsMirror) parameters.Flags;
            }
            set
            {
                parameters.Flags = (CspProviderFlags) value;
            }
        }
    }
    public class RNGCryptoServiceProviderWrapped
    {
        private RNGCryptoServiceProvider provider;
        public RNGCryptoServiceProviderWrapped()
        {
            provider = new RNGCryptoServiceProvider();
        }
        /// <summary>
        /// Fills the whole array in place with random bytes, none of them zero; an empty array
        /// receives nothing.
        /// </summary>
        public void GetNonZeroBytes(byte[] bytesToFill)
        {
            provider.GetNonZeroBytes(bytesToFill);
        }
    }
    public class RSACryptoServiceProviderWrapped
    {
        internal RSACryptoServiceProvider provider;

        public RSACryptoServiceProviderWrapped(int keyLength)
        {
            provider = new RSACryptoServiceProvider(keyLength);
        }

        public RSACryptoServiceProviderWrapped(int keylength, CspParametersWrapped param)
        {
            // Hands the wrapped CspParameters to the provider, so the key container name and flags
            // apply to this key.
            provider = new RSACryptoServiceProvider(keylength, param.parameters);
        }

        /// <summary>
        /// Passing false exports only the public parts; D, DP, DQ, InverseQ, P and Q are then null
        /// in the result.
        /// </summary>
        public RSAParametersWrapped ExportParameters(bool includePrivateParameters)
        {
            return new RSAParametersWrapped(provider.ExportParameters(includePrivateParameters));
        }

        /// <summary>
        /// The bool selects OAEP padding when true and PKCS#1 v1.5 padding when false, and Decrypt
        /// must be given the same choice for the same data.
        /// </summary>
        public byte[] Encrypt(byte[] data, bool b)
        {
            return provider.Encrypt(data, b);
        }

        public byte[] Decrypt(byte[] data, bool b)
        {
            return provider.Decrypt(data, b);
        }

        /// <summary>
        /// Setter only, and it sets a static property of RSACryptoServiceProvider, so it changes
        /// process-wide state rather than this instance.
        /// </summary>
        public bool UseMachineKeyStore
        {
            set { RSACryptoServiceProvider.UseMachineKeyStore = value; }
        }

        public void Clear()
        {
            provider.Clear();
        }

        /// <summary>
        /// The bool decides whether private key material goes into the blob; ImportCspBlob reads
        /// such a blob back into this provider.
        /// </summary>
        public byte[] ExportCspBlob(bool b)
        {
            return provider.ExportCspBlob(b);
        }

        public void ImportCspBlob(byte[] blob)
        {
            provider.ImportCspBlob(blob);
        }

        /// <summary>
        /// When this is false, the key is removed from its key container when the provider is
        /// cleared or disposed.
        /// </summary>
        public bool PersistKeyInCsp
        {
            get
            {
                return provider.PersistKeyInCsp;
            }
            set
            {
                provider.PersistKeyInCsp = value;
            }
        }
    }

    public class RSAParametersWrapped
    {
        /// <summary>
        /// RSAParameters is a struct, so this field is a copy, but the byte arrays inside it are
        /// shared references that callers receive directly.
        /// </summary>
        private RSAParameters param;

        internal RSAParametersWrapped(RSAParameters param)
        {
            this.param = param;
        }

        public byte[] D
        {
            get
            {
                return param.D;
            }
        }

        public byte[] DP
        {
            get
            {
                return param.DP;
            }
        }

        public byte[] DQ
        {
            get
            {
                return param.DQ;
            }
        }

        public byte[] Exponent
        {
            get
            {
                return param.Exponent;
            }
        }

        public byte[] InverseQ
        {
            get
            {
                return param.InverseQ;
            }
        }

        public byte[] Modulus
        {
            get
            {
                return param.Modulus;
            }
        }

        public byte[] P
        {
            get
            {
                return param.P;
            }
        }

        public byte[] Q
        {
            get
            {
                return param.Q;
            }
        }
    }
}
