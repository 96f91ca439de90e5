// Stands in for Amazon.CognitoIdentityProvider.Model.InitiateAuthRequest and InitiateAuthResponse.
using System.Collections.Generic;

namespace Amazon.CognitoIdentityProvider.Model
{
	public class InitiateAuthRequest
	{
		public AuthFlowType AuthFlow { get; set; }

		public Dictionary<string, string> AuthParameters { get; set; } = new Dictionary<string, string>();

		public string ClientId { get; set; }

		public Dictionary<string, string> ClientMetadata { get; set; } = new Dictionary<string, string>();
	}

	public class InitiateAuthResponse
	{
		public AuthenticationResultType AuthenticationResult { get; set; }

		/// <summary>
		/// This is a plain string here, while the SDK types ChallengeName as ChallengeNameType.
		/// </summary>
		public string ChallengeName { get; set; }

		public Dictionary<string, string> ChallengeParameters { get; set; } = new Dictionary<string, string>();

		public string Session { get; set; }
	}
}
