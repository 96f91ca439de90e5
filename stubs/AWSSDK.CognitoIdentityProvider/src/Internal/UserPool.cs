// Part of the Cognito user pool stand-in: the service itself (sign-up with e-mail alias, codes "sent" to standard error, SRP sign-in, tokens, password and e-mail changes).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Amazon.CognitoIdentityProvider.Model;
using Newtonsoft.Json.Linq;

namespace Amazon.CognitoIdentityProvider.Internal
{
	internal class UserPool
	{
		const int TokenLifetime = 3600;

		// Open SRP challenges by session, between InitiateAuth and RespondToAuthChallenge.
		static readonly ConcurrentDictionary<string, SrpChallenge> Challenges = new ConcurrentDictionary<string, SrpChallenge>();

		readonly JsonFile<UserDirectory> _directory;

		public UserPool()
		{
			Settings = PoolSettings.Load();
			_directory = new JsonFile<UserDirectory>(Settings.DataFolder, "users.json");
		}

		public PoolSettings Settings { get; private set; }

		string PoolName
		{
			get { return Settings.UserPoolId.Split('_')[1]; }
		}

		public SignUpResponse SignUp(SignUpRequest request)
		{
			CheckClient(request.ClientId, request.Username, request.SecretHash);
			var email = request.UserAttributes.Where(a => a.Name == "email").Select(a => a.Value).FirstOrDefault();
			CheckEmail(email);
			CheckPassword(request.Password);
			return Change(directory =>
			{
				if (directory.Users.ContainsKey(request.Username) || FindByEmail(directory, email, null) != null)
				{
					throw new UsernameExistsException("An account with the given email already exists.");
				}
				var user = new UserRecord { Username = request.Username, Sub = Guid.NewGuid().ToString(), Email = email };
				foreach (var attribute in request.UserAttributes.Where(a => a.Name != "email"))
				{
					user.Attributes[attribute.Name] = attribute.Value;
				}
				SetPassword(user, request.Password);
				SendCode(user, "signup", email, TimeSpan.FromHours(24));
				directory.Users[user.Username] = user;
				return new SignUpResponse { UserConfirmed = false, UserSub = user.Sub };
			});
		}

		public ConfirmSignUpResponse ConfirmSignUp(ConfirmSignUpRequest request)
		{
			CheckClient(request.ClientId, request.Username, request.SecretHash);
			return Change(directory =>
			{
				var user = Find(directory, request.Username);
				if (user.Confirmed)
				{
					throw new NotAuthorizedException("User cannot be confirmed. Current status is CONFIRMED");
				}
				CheckCode(user, "signup", request.ConfirmationCode);
				var holder = FindByEmail(directory, user.Email, user);
				if (holder != null)
				{
					if (!request.ForceAliasCreation)
					{
						throw new AliasExistsException("An account with the email already exists.");
					}
					holder.EmailVerified = false;
				}
				user.Codes.Remove("signup");
				user.Confirmed = true;
				user.EmailVerified = true;
				return new ConfirmSignUpResponse();
			});
		}

		public ResendConfirmationCodeResponse ResendConfirmationCode(ResendConfirmationCodeRequest request)
		{
			CheckClient(request.ClientId, request.Username, request.SecretHash);
			return Change(directory =>
			{
				var user = Find(directory, request.Username);
				if (user.Confirmed)
				{
					throw new InvalidParameterException("User is already confirmed.");
				}
				SendCode(user, "signup", user.Email, TimeSpan.FromHours(24));
				return new ResendConfirmationCodeResponse();
			});
		}

		public ForgotPasswordResponse ForgotPassword(ForgotPasswordRequest request)
		{
			CheckClient(request.ClientId, request.Username, request.SecretHash);
			return Change(directory =>
			{
				var user = Find(directory, request.Username);
				if (!user.Confirmed)
				{
					throw new InvalidParameterException("Cannot reset password for the user as there is no registered/verified email or phone_number");
				}
				SendCode(user, "reset", user.Email, TimeSpan.FromHours(1));
				return new ForgotPasswordResponse();
			});
		}

		public ConfirmForgotPasswordResponse ConfirmForgotPassword(ConfirmForgotPasswordRequest request)
		{
			CheckClient(request.ClientId, request.Username, request.SecretHash);
			return Change(directory =>
			{
				var user = Find(directory, request.Username);
				CheckCode(user, "reset", request.ConfirmationCode);
				CheckPassword(request.Password);
				user.Codes.Remove("reset");
				SetPassword(user, request.Password);
				return new ConfirmForgotPasswordResponse();
			});
		}

		public InitiateAuthResponse InitiateAuth(InitiateAuthRequest request)
		{
			if (request.AuthFlow == AuthFlowType.USER_SRP_AUTH)
			{
				return StartSrp(request);
			}
			if (request.AuthFlow == AuthFlowType.REFRESH_TOKEN_AUTH)
			{
				var hash = Convert.ToBase64String(Crypto.Sha256(Encoding.UTF8.GetBytes(Parameter(request.AuthParameters, "REFRESH_TOKEN"))));
				return Change(directory =>
				{
					var user = directory.Users.Values.FirstOrDefault(u => u.RefreshTokens.ContainsKey(hash) && u.RefreshTokens[hash] > DateTime.UtcNow);
					if (user == null)
					{
						throw new NotAuthorizedException("Invalid Refresh Token");
					}
					CheckClient(request.ClientId, user.Username, Parameter(request.AuthParameters, "SECRET_HASH"));
					return new InitiateAuthResponse { AuthenticationResult = Issue(directory, user, false) };
				});
			}
			throw new InvalidParameterException("Unsupported auth flow: " + request.AuthFlow);
		}

		InitiateAuthResponse StartSrp(InitiateAuthRequest request)
		{
			var name = Parameter(request.AuthParameters, "USERNAME");
			CheckClient(request.ClientId, name, Parameter(request.AuthParameters, "SECRET_HASH"));
			var publicA = Srp.Parse(Parameter(request.AuthParameters, "SRP_A"));
			if ((publicA % Srp.N).IsZero)
			{
				throw new InvalidParameterException("SRP_A cannot be zero modulo N.");
			}
			var user = Change(directory => Find(directory, name));
			var serverKey = Srp.Challenge(Srp.Parse(user.Verifier));
			var challenge = new SrpChallenge
			{
				Username = user.Username,
				PublicA = publicA,
				SecretB = serverKey.Item1,
				PublicB = serverKey.Item2,
				SecretBlock = Convert.ToBase64String(Crypto.RandomBytes(64)),
				ExpiresAt = DateTime.UtcNow.AddMinutes(3),
			};
			var session = Crypto.Base64Url(Crypto.RandomBytes(32));
			Challenges[session] = challenge;
			var response = new InitiateAuthResponse { ChallengeName = "PASSWORD_VERIFIER", Session = session };
			response.ChallengeParameters["SALT"] = user.Salt;
			response.ChallengeParameters["SECRET_BLOCK"] = challenge.SecretBlock;
			response.ChallengeParameters["SRP_B"] = Srp.Hex(challenge.PublicB);
			response.ChallengeParameters["USERNAME"] = user.Username;
			response.ChallengeParameters["USER_ID_FOR_SRP"] = user.Username;
			return response;
		}

		public RespondToAuthChallengeResponse RespondToAuthChallenge(RespondToAuthChallengeRequest request)
		{
			SrpChallenge challenge;
			if (request.ChallengeName != "PASSWORD_VERIFIER" || request.Session == null ||
				!Challenges.TryRemove(request.Session, out challenge) || challenge.ExpiresAt < DateTime.UtcNow)
			{
				throw new NotAuthorizedException("Invalid session for the user.");
			}
			var answers = request.ChallengeResponses;
			var name = Parameter(answers, "USERNAME");
			CheckClient(request.ClientId, name, Parameter(answers, "SECRET_HASH"));
			if (name != challenge.Username || Parameter(answers, "PASSWORD_CLAIM_SECRET_BLOCK") != challenge.SecretBlock)
			{
				throw new NotAuthorizedException("Incorrect username or password.");
			}
			return Change(directory =>
			{
				var user = Find(directory, name);
				var key = Srp.Key(challenge.PublicA, challenge.PublicB, challenge.SecretB, Srp.Parse(user.Verifier));
				var message = Encoding.UTF8.GetBytes(PoolName + user.Username)
					.Concat(Convert.FromBase64String(challenge.SecretBlock))
					.Concat(Encoding.UTF8.GetBytes(Parameter(answers, "TIMESTAMP")))
					.ToArray();
				byte[] signature;
				try
				{
					signature = Convert.FromBase64String(Parameter(answers, "PASSWORD_CLAIM_SIGNATURE"));
				}
				catch (FormatException)
				{
					signature = null;
				}
				if (!Crypto.SameBytes(Crypto.Hmac(key, message), signature))
				{
					throw new NotAuthorizedException("Incorrect username or password.");
				}
				if (!user.Confirmed)
				{
					throw new UserNotConfirmedException("User is not confirmed.");
				}
				return new RespondToAuthChallengeResponse { AuthenticationResult = Issue(directory, user, true) };
			});
		}

		public ChangePasswordResponse ChangePassword(ChangePasswordRequest request)
		{
			return Change(directory =>
			{
				var user = FromAccessToken(directory, request.AccessToken);
				var salt = Srp.Parse(user.Salt);
				if (Srp.Verifier(PoolName, user.Username, request.PreviousPassword ?? string.Empty, salt) != Srp.Parse(user.Verifier))
				{
					throw new NotAuthorizedException("Incorrect username or password.");
				}
				CheckPassword(request.ProposedPassword);
				SetPassword(user, request.ProposedPassword);
				return new ChangePasswordResponse();
			});
		}

		public UpdateUserAttributesResponse UpdateUserAttributes(UpdateUserAttributesRequest request)
		{
			return Change(directory =>
			{
				var user = FromAccessToken(directory, request.AccessToken);
				foreach (var attribute in request.UserAttributes)
				{
					if (attribute.Name != "email")
					{
						user.Attributes[attribute.Name] = attribute.Value;
						continue;
					}
					CheckEmail(attribute.Value);
					if (FindByEmail(directory, attribute.Value, user) != null)
					{
						throw new AliasExistsException("An account with the given email already exists.");
					}
					// The verified address stays in use until the new one is verified.
					user.PendingEmail = attribute.Value;
					SendCode(user, "email", attribute.Value, TimeSpan.FromHours(24));
				}
				return new UpdateUserAttributesResponse();
			});
		}

		public VerifyUserAttributeResponse VerifyUserAttribute(VerifyUserAttributeRequest request)
		{
			return Change(directory =>
			{
				var user = FromAccessToken(directory, request.AccessToken);
				if (request.AttributeName != "email")
				{
					throw new InvalidParameterException("Only email can be verified.");
				}
				CheckCode(user, "email", request.Code);
				var email = user.PendingEmail ?? user.Email;
				if (FindByEmail(directory, email, user) != null)
				{
					throw new AliasExistsException("An account with the given email already exists.");
				}
				user.Codes.Remove("email");
				user.Email = email;
				user.PendingEmail = null;
				user.EmailVerified = true;
				return new VerifyUserAttributeResponse();
			});
		}

		// The claims of a valid, unexpired id token of this pool's client, or null.
		public JObject ReadIdToken(string token)
		{
			var claims = Jwt.Read(token, Change(directory => SigningKey(directory)));
			if (claims == null || (string)claims["token_use"] != "id" || (string)claims["aud"] != Settings.UserPoolClientId ||
				(long)claims["exp"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
			{
				return null;
			}
			return claims;
		}

		T Change<T>(Func<UserDirectory, T> change)
		{
			return _directory.Change(change);
		}

		static byte[] SigningKey(UserDirectory directory)
		{
			if (directory.SigningKey == null)
			{
				directory.SigningKey = Convert.ToBase64String(Crypto.RandomBytes(32));
			}
			return Convert.FromBase64String(directory.SigningKey);
		}

		AuthenticationResultType Issue(UserDirectory directory, UserRecord user, bool withRefreshToken)
		{
			var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			var key = SigningKey(directory);
			var idClaims = new JObject
			{
				["sub"] = user.Sub,
				["aud"] = Settings.UserPoolClientId,
				["iss"] = "https://" + Settings.ProviderName,
				["token_use"] = "id",
				["cognito:username"] = user.Username,
				["email"] = user.Email,
				["email_verified"] = user.EmailVerified,
				["iat"] = now,
				["exp"] = now + TokenLifetime,
				["jti"] = Guid.NewGuid().ToString(),
			};
			foreach (var attribute in user.Attributes)
			{
				idClaims[attribute.Key] = attribute.Value;
			}
			var accessClaims = new JObject
			{
				["sub"] = user.Sub,
				["client_id"] = Settings.UserPoolClientId,
				["iss"] = "https://" + Settings.ProviderName,
				["token_use"] = "access",
				["username"] = user.Username,
				["iat"] = now,
				["exp"] = now + TokenLifetime,
				["jti"] = Guid.NewGuid().ToString(),
			};
			var result = new AuthenticationResultType
			{
				IdToken = Jwt.Write(idClaims, key),
				AccessToken = Jwt.Write(accessClaims, key),
				ExpiresIn = TokenLifetime,
				TokenType = "Bearer",
			};
			if (withRefreshToken)
			{
				result.RefreshToken = Crypto.Base64Url(Crypto.RandomBytes(48));
				foreach (var expired in user.RefreshTokens.Where(t => t.Value < DateTime.UtcNow).Select(t => t.Key).ToList())
				{
					user.RefreshTokens.Remove(expired);
				}
				user.RefreshTokens[Convert.ToBase64String(Crypto.Sha256(Encoding.UTF8.GetBytes(result.RefreshToken)))] = DateTime.UtcNow.AddDays(30);
			}
			return result;
		}

		UserRecord FromAccessToken(UserDirectory directory, string token)
		{
			var claims = Jwt.Read(token, SigningKey(directory));
			if (claims == null || (string)claims["token_use"] != "access" || (string)claims["client_id"] != Settings.UserPoolClientId)
			{
				throw new NotAuthorizedException("Invalid Access Token");
			}
			if ((long)claims["exp"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
			{
				throw new NotAuthorizedException("Access Token has expired");
			}
			return Find(directory, (string)claims["username"]);
		}

		// A user by username, or by e-mail (any case) once that e-mail is a confirmed, verified alias.
		static UserRecord Find(UserDirectory directory, string name)
		{
			UserRecord user;
			if (name != null && (directory.Users.TryGetValue(name, out user) || (user = FindByEmail(directory, name, null)) != null))
			{
				return user;
			}
			throw new UserNotFoundException("User does not exist.");
		}

		static UserRecord FindByEmail(UserDirectory directory, string email, UserRecord except)
		{
			return directory.Users.Values.FirstOrDefault(u => u != except && u.Confirmed && u.EmailVerified &&
				string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
		}

		void CheckClient(string clientId, string username, string secretHash)
		{
			if (clientId != Settings.UserPoolClientId)
			{
				throw new ResourceNotFoundException("User pool client " + clientId + " does not exist.");
			}
			if (username == null || secretHash != Crypto.Hmac(Settings.UserPoolClientSecret, username + clientId))
			{
				throw new NotAuthorizedException("Unable to verify secret hash for client " + clientId);
			}
		}

		static void CheckEmail(string email)
		{
			if (email == null || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
			{
				throw new InvalidParameterException("Invalid email address format.");
			}
		}

		// The pool's policy: at least 8 characters with a lower-case letter, an upper-case letter and a digit.
		static void CheckPassword(string password)
		{
			if (password == null || password.Length < 8 || !password.Any(char.IsLower) || !password.Any(char.IsUpper) || !password.Any(char.IsDigit))
			{
				throw new InvalidPasswordException("Password did not conform with policy: Password must have at least 8 characters, with upper case, lower case and numeric characters");
			}
		}

		static void CheckCode(UserRecord user, string purpose, string code)
		{
			IssuedCode issued;
			if (!user.Codes.TryGetValue(purpose, out issued) || issued.Code != code)
			{
				throw new CodeMismatchException("Invalid verification code provided, please try again.");
			}
			if (issued.ExpiresAt < DateTime.UtcNow)
			{
				throw new ExpiredCodeException("Invalid code provided, please request a code again.");
			}
		}

		// "Sends" the code by printing it to standard error.
		static void SendCode(UserRecord user, string purpose, string destination, TimeSpan lifetime)
		{
			var code = new IssuedCode { Code = Crypto.RandomCode(), ExpiresAt = DateTime.UtcNow.Add(lifetime) };
			user.Codes[purpose] = code;
			Console.Error.WriteLine("[cognito] " + purpose + " code for " + destination + ": " + code.Code);
		}

		void SetPassword(UserRecord user, string password)
		{
			var salt = Srp.NewSalt();
			user.Salt = Srp.Hex(salt);
			user.Verifier = Srp.Hex(Srp.Verifier(PoolName, user.Username, password, salt));
		}

		static string Parameter(Dictionary<string, string> parameters, string name)
		{
			string value;
			if (parameters == null || !parameters.TryGetValue(name, out value))
			{
				throw new InvalidParameterException("Missing required parameter " + name);
			}
			return value;
		}

		class SrpChallenge
		{
			public string Username;
			public BigInteger PublicA;
			public BigInteger SecretB;
			public BigInteger PublicB;
			public string SecretBlock;
			public DateTime ExpiresAt;
		}
	}
}
