using System;

namespace Rallania.Cloud.Cryptography
{
	/// <summary>
	/// An arbitrary-precision integer read from and written to digits in any radix from 2 to 36,
	/// over <see cref="System.Numerics.BigInteger"/>.
	/// </summary>
	public struct BigInteger : IEquatable<BigInteger>
	{
		const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

		internal BigInteger(System.Numerics.BigInteger value)
		{
			Value = value;
		}

		/// <summary>
		/// Reads <paramref name="value"/> as digits in <paramref name="radix"/>, with an optional
		/// leading minus sign; "ff" in radix 16 is 255.
		/// </summary>
		public BigInteger(string value, int radix)
		{
			if (radix < 2 || radix > Digits.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(radix));
			}

			var negative = value.StartsWith("-", StringComparison.Ordinal);
			var start = negative ? 1 : 0;
			if (value.Length == start)
			{
				throw new FormatException("No digits in \"" + value + "\".");
			}

			var result = System.Numerics.BigInteger.Zero;
			for (var i = start; i < value.Length; i++)
			{
				var digit = Digits.IndexOf(char.ToLowerInvariant(value[i]));
				if (digit < 0 || digit >= radix)
				{
					throw new FormatException("\"" + value + "\" is not a number in radix " + radix + ".");
				}
				result = result * radix + digit;
			}
			Value = negative ? -result : result;
		}

		internal System.Numerics.BigInteger Value { get; }

		public static implicit operator BigInteger(long value)
		{
			return new BigInteger(value);
		}

		/// <summary>
		/// The remainder, with the sign of the dividend.
		/// </summary>
		public static BigInteger operator %(BigInteger dividend, BigInteger divisor)
		{
			return new BigInteger(System.Numerics.BigInteger.Remainder(dividend.Value, divisor.Value));
		}

		public static bool operator ==(BigInteger left, BigInteger right)
		{
			return left.Value == right.Value;
		}

		public static bool operator !=(BigInteger left, BigInteger right)
		{
			return left.Value != right.Value;
		}

		public bool Equals(BigInteger other)
		{
			return Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			return obj is BigInteger && Equals((BigInteger)obj);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		/// <summary>
		/// The digits in <paramref name="radix"/>, lower case, without leading zeros; 255 in
		/// radix 16 is "ff".
		/// </summary>
		public string ToString(int radix)
		{
			if (radix < 2 || radix > Digits.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(radix));
			}
			if (Value.IsZero)
			{
				return "0";
			}

			var digits = new System.Text.StringBuilder();
			var rest = System.Numerics.BigInteger.Abs(Value);
			while (!rest.IsZero)
			{
				System.Numerics.BigInteger remainder;
				rest = System.Numerics.BigInteger.DivRem(rest, radix, out remainder);
				digits.Insert(0, Digits[(int)remainder]);
			}
			if (Value.Sign < 0)
			{
				digits.Insert(0, '-');
			}
			return digits.ToString();
		}

		public override string ToString()
		{
			return ToString(10);
		}
	}
}
