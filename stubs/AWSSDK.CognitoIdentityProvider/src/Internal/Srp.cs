// Part of the Cognito user pool stand-in: the server side of Cognito's SRP-6a (3072-bit group, g = 2, SHA-256, HKDF "Caldera Derived Key").
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;

namespace Amazon.CognitoIdentityProvider.Internal
{
	internal static class Srp
	{
		public static readonly BigInteger N = Parse(
			"ffffffffffffffffc90fdaa22168c234c4c6628b80dc1cd129024e088a67cc74020bbea63b139b22514a08798e3404dd" +
			"ef9519b3cd3a431b302b0a6df25f14374fe1356d6d51c245e485b576625e7ec6f44c42e9a637ed6b0bff5cb6f406b7ed" +
			"ee386bfb5a899fa5ae9f24117c4b1fe649286651ece45b3dc2007cb8a163bf0598da48361c55d39a69163fa8fd24cf5f" +
			"83655d23dca3ad961c62f356208552bb9ed529077096966d670c354e4abc9804f1746c08ca18217c32905e462e36ce3b" +
			"e39e772c180e86039b2783a2ec07a28fb5c55df06f4c52c9de2bcbf6955817183995497cea956ae515d2261898fa0510" +
			"15728e5a8aaac42dad33170d04507a33a85521abdf1cba64ecfb850458dbef0a8aea71575d060c7db3970f85a6e1e4c7" +
			"abf5ae8cdb0933d71e8c94e04a25619dcee3d2261ad2ee6bf12ffa06d98a0864d87602733ec86a64521f2b18177b200c" +
			"bbe117577a615d6c770988c0bad946e208e24fa074e5ab3143db5bfce0fd108e4b82d120a93ad2caffffffffffffffff");

		static readonly BigInteger G = 2;

		static readonly BigInteger K = Hash(Bytes(N), Bytes(G));

		public static BigInteger Parse(string hex)
		{
			return BigInteger.Parse("0" + hex, NumberStyles.AllowHexSpecifier);
		}

		public static string Hex(BigInteger value)
		{
			var hex = value.ToString("x").TrimStart('0');
			return hex.Length == 0 ? "0" : hex;
		}

		// Big-endian with a leading zero byte when the top bit is set: the padded hex of the protocol.
		static byte[] Bytes(BigInteger value)
		{
			return value.ToByteArray().Reverse().ToArray();
		}

		static BigInteger Hash(params byte[][] parts)
		{
			var digest = Crypto.Sha256(parts.SelectMany(part => part).ToArray());
			return new BigInteger(digest.Reverse().Concat(new byte[] { 0 }).ToArray());
		}

		static BigInteger Random()
		{
			return new BigInteger(Crypto.RandomBytes(128).Concat(new byte[] { 0 }).ToArray()) % N;
		}

		public static BigInteger Verifier(string poolName, string userId, string password, BigInteger salt)
		{
			var identity = Crypto.Sha256(Encoding.UTF8.GetBytes(poolName + userId + ":" + password));
			return BigInteger.ModPow(G, Hash(Bytes(salt), identity), N);
		}

		public static BigInteger NewSalt()
		{
			return new BigInteger(Crypto.RandomBytes(16).Concat(new byte[] { 0 }).ToArray());
		}

		// The server's secret b and public B = k*v + g^b for a stored verifier.
		public static Tuple<BigInteger, BigInteger> Challenge(BigInteger verifier)
		{
			BigInteger b, publicB;
			do
			{
				b = Random();
				publicB = (K * verifier + BigInteger.ModPow(G, b, N)) % N;
			}
			while (publicB.IsZero);
			return Tuple.Create(b, publicB);
		}

		// The 16-byte key both sides derive: S = (A * v^u)^b, HKDF over S salted with u = H(A | B).
		public static byte[] Key(BigInteger publicA, BigInteger publicB, BigInteger b, BigInteger verifier)
		{
			var u = Hash(Bytes(publicA), Bytes(publicB));
			var s = BigInteger.ModPow(publicA * BigInteger.ModPow(verifier, u, N) % N, b, N);
			var prk = Crypto.Hmac(Bytes(u), Bytes(s));
			var info = Encoding.UTF8.GetBytes("Caldera Derived Key").Concat(new byte[] { 1 }).ToArray();
			return Crypto.Hmac(prk, info).Take(16).ToArray();
		}
	}
}
