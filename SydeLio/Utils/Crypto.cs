/*
 * Checks that signedMessage is a valid RSA PKCS#1 v1.5 SHA-256 signature over the UTF-8 bytes of
 * message, using the build's public key, and reports OK or WrongCode.
 */
using System;
using Xamarin.Essentials;
using PCLCrypto;
using SydeLio.Utils.Definitions;

namespace SydeLio.Utils
{
    class Crypto
    {
        public static Enums.Authentication AuthenticateDevice(string message, string signedMessage)
        {
            IAsymmetricKeyAlgorithmProvider provider = WinRTCrypto.AsymmetricKeyAlgorithmProvider.OpenAlgorithm(AsymmetricAlgorithm.RsaSignPkcs1Sha256);
            // The key comes from the build flags as Base64 of an X.509 SubjectPublicKeyInfo blob,
            // the format the import on the next line expects.
            byte[] publicKeyBytes = Convert.FromBase64String(BuildConfig.Flags.PublicKey);

            ICryptographicKey publicKey = provider.ImportPublicKey(publicKeyBytes, CryptographicPublicKeyBlobType.X509SubjectPublicKeyInfo);
            // signedMessage must be Base64; malformed text throws FormatException here instead of
            // returning WrongCode.
            byte[] messageBytes = Convert.FromBase64String(signedMessage);
            byte[] content = System.Text.Encoding.UTF8.GetBytes(message);

            bool signature_ok = WinRTCrypto.CryptographicEngine.VerifySignature(publicKey, content, messageBytes);
            Util.sendInfoLogMessage($"signature verification: {signature_ok}");

            if (!signature_ok)
                return Enums.Authentication.WrongCode;
            
            return Enums.Authentication.OK;
        }
    }
}
