// Stand-in for PCLCrypto (not served here): the RSA PKCS#1 v1.5 SHA-256 signature check SydeLio makes,
// with an X.509 SubjectPublicKeyInfo key, handed on to .NET's System.Security.Cryptography.RSA.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum AsymmetricAlgorithm { RsaSignPkcs1Sha256 }

    public enum CryptographicPublicKeyBlobType { X509SubjectPublicKeyInfo }

    public interface ICryptographicKey { }

    public interface IAsymmetricKeyAlgorithmProvider
    {
        ICryptographicKey ImportPublicKey(byte[] keyBlob, CryptographicPublicKeyBlobType blobType = CryptographicPublicKeyBlobType.X509SubjectPublicKeyInfo);
    }

    public interface IAsymmetricKeyAlgorithmProviderFactory
    {
        IAsymmetricKeyAlgorithmProvider OpenAlgorithm(AsymmetricAlgorithm algorithm);
    }

    public interface ICryptographicEngine
    {
        bool VerifySignature(ICryptographicKey key, byte[] data, byte[] signature);
    }

    public static class WinRTCrypto
    {
        public static IAsymmetricKeyAlgorithmProviderFactory AsymmetricKeyAlgorithmProvider { get; } = new RsaProviderFactory();
        public static ICryptographicEngine CryptographicEngine { get; } = new RsaEngine();
    }

    class RsaKey : ICryptographicKey
    {
        public RSA Rsa;
        public AsymmetricAlgorithm Algorithm;
    }

    class RsaProviderFactory : IAsymmetricKeyAlgorithmProviderFactory
    {
        public IAsymmetricKeyAlgorithmProvider OpenAlgorithm(AsymmetricAlgorithm algorithm) => new RsaProvider { Algorithm = algorithm };
    }

    class RsaProvider : IAsymmetricKeyAlgorithmProvider
    {
        public AsymmetricAlgorithm Algorithm;

        public ICryptographicKey ImportPublicKey(byte[] keyBlob, CryptographicPublicKeyBlobType blobType = CryptographicPublicKeyBlobType.X509SubjectPublicKeyInfo)
        {
            var rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(keyBlob, out _);
            return new RsaKey { Rsa = rsa, Algorithm = Algorithm };
        }
    }

    class RsaEngine : ICryptographicEngine
    {
        public bool VerifySignature(ICryptographicKey key, byte[] data, byte[] signature)
        {
            var rsaKey = (RsaKey)key;
            return rsaKey.Rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }
}
