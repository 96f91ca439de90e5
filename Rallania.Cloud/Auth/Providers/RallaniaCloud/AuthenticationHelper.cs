using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Amazon.CognitoIdentityProvider.Model;

using Rallania.Cloud.Cryptography;

namespace Rallania.Cloud.Auth.Providers.RallaniaCloud
{
    /// <summary>
    /// The client side of the user pool's SRP-6a sign-in: 3072-bit group, g = 2, SHA-256,
    /// k = H(N | g), u = H(A | B), x = H(salt | H(poolName | userId | ":" | password)) and a
    /// 16-byte HKDF key with info "Caldera Derived Key". Values are hashed as big-endian bytes
    /// with a leading zero byte when the top bit is set.
    /// </summary>
    internal class AuthenticationHelper
    {
        private static readonly System.Numerics.BigInteger n = System.Numerics.BigInteger.Parse(
            "0ffffffffffffffffc90fdaa22168c234c4c6628b80dc1cd129024e088a67cc74020bbea63b139b22514a08798e3404dd" +
            "ef9519b3cd3a431b302b0a6df25f14374fe1356d6d51c245e485b576625e7ec6f44c42e9a637ed6b0bff5cb6f406b7ed" +
            "ee386bfb5a899fa5ae9f24117c4b1fe649286651ece45b3dc2007cb8a163bf0598da48361c55d39a69163fa8fd24cf5f" +
            "83655d23dca3ad961c62f356208552bb9ed529077096966d670c354e4abc9804f1746c08ca18217c32905e462e36ce3b" +
            "e39e772c180e86039b2783a2ec07a28fb5c55df06f4c52c9de2bcbf6955817183995497cea956ae515d2261898fa0510" +
            "15728e5a8aaac42dad33170d04507a33a85521abdf1cba64ecfb850458dbef0a8aea71575d060c7db3970f85a6e1e4c7" +
            "abf5ae8cdb0933d71e8c94e04a25619dcee3d2261ad2ee6bf12ffa06d98a0864d87602733ec86a64521f2b18177b200c" +
            "bbe117577a615d6c770988c0bad946e208e24fa074e5ab3143db5bfce0fd108e4b82d120a93ad2caffffffffffffffff",
            NumberStyles.AllowHexSpecifier);

        private static readonly System.Numerics.BigInteger g = 2;

        private static readonly System.Numerics.BigInteger k = hash(padded(n), padded(g));

        private readonly string _poolName;
        private readonly System.Numerics.BigInteger _a;
        private readonly System.Numerics.BigInteger _publicA;

        public AuthenticationHelper(string userPoolId)
        {
            // The pool name is the part of the pool id after the first underscore.
            _poolName = userPoolId.Split('_')[1];

            var random = new byte[128];
            using (var generator = RandomNumberGenerator.Create())
            {
                do {
                    generator.GetBytes(random);
                    _a = new System.Numerics.BigInteger(random.Concat(new byte[] { 0 }).ToArray()) % n;
                    _publicA = System.Numerics.BigInteger.ModPow(g, _a, n);
                } while (_publicA.IsZero);
            }
        }

        public BigInteger N { get { return new BigInteger(n); } }

        public BigInteger PublicA { get { return new BigInteger(_publicA); } }

        /// <summary>
        /// The key the password claim is signed with: S = (B - k * g^x)^(a + u * x) mod N, then
        /// HKDF over S salted with u.
        /// </summary>
        public byte[] calculatePasswordAuthenticationKey(string userId, string password, BigInteger srpB, BigInteger salt)
        {
            var publicB = srpB.Value;
            var u = hash(padded(_publicA), padded(publicB));
            if (u.IsZero) {
                throw new InternalErrorException("SRP error, u cannot be zero.");
            }

            byte[] identity;
            using (var sha = SHA256.Create())
            {
                identity = sha.ComputeHash(Encoding.UTF8.GetBytes(_poolName + userId + ":" + password));
            }
            var x = hash(padded(salt.Value), identity);

            var difference = (publicB - k * System.Numerics.BigInteger.ModPow(g, x, n)) % n;
            if (difference.Sign < 0) {
                difference += n;
            }
            var s = System.Numerics.BigInteger.ModPow(difference, _a + u * x, n);

            byte[] prk;
            using (var hmac = new HMACSHA256(padded(u)))
            {
                prk = hmac.ComputeHash(padded(s));
            }
            using (var hmac = new HMACSHA256(prk))
            {
                var info = Encoding.UTF8.GetBytes("Caldera Derived Key").Concat(new byte[] { 1 }).ToArray();
                return hmac.ComputeHash(info).Take(16).ToArray();
            }
        }

        private static byte[] padded(System.Numerics.BigInteger value)
        {
            return value.ToByteArray().Reverse().ToArray();
        }

        private static System.Numerics.BigInteger hash(params byte[][] parts)
        {
            using (var sha = SHA256.Create())
            {
                var digest = sha.ComputeHash(parts.SelectMany(part => part).ToArray());
                return new System.Numerics.BigInteger(digest.Reverse().Concat(new byte[] { 0 }).ToArray());
            }
        }
    }
}
