// Part of the Cognito user pool stand-in: the user directory kept in users.json in the data folder (salt and verifier, never a password).
using System;
using System.Collections.Generic;

namespace Amazon.CognitoIdentityProvider.Internal
{
	internal class UserDirectory
	{
		public string SigningKey { get; set; }

		public Dictionary<string, UserRecord> Users { get; set; } = new Dictionary<string, UserRecord>();
	}

	internal class UserRecord
	{
		public string Username { get; set; }

		public string Sub { get; set; }

		public bool Confirmed { get; set; }

		public string Email { get; set; }

		public bool EmailVerified { get; set; }

		public string PendingEmail { get; set; }

		public string Salt { get; set; }

		public string Verifier { get; set; }

		public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

		// Open codes by purpose: "signup", "reset", "email".
		public Dictionary<string, IssuedCode> Codes { get; set; } = new Dictionary<string, IssuedCode>();

		// SHA-256 of each refresh token handed out, with its expiry.
		public Dictionary<string, DateTime> RefreshTokens { get; set; } = new Dictionary<string, DateTime>();
	}

	internal class IssuedCode
	{
		public string Code { get; set; }

		public DateTime ExpiresAt { get; set; }
	}
}
