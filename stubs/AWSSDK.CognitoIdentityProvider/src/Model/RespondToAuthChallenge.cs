// Stands in for Amazon.CognitoIdentityProvider.Model.RespondToAuthChallengeRequest and its response.
using System.Collections.Generic;

namespace Amazon.CognitoIdentityProvider.Model
{
	public class RespondToAuthChallengeRequest
	{
		public string ChallengeName { get; set; }

		public Dictionary<string, string> ChallengeResponses { get; set; } = new Dictionary<string, string>();

		public string ClientId { get; set; }

		public string Session { get; set; }
	}

	/// <summary>
	/// Unlike the SDK's response, this one has no Session or ChallengeParameters for a further
	/// challenge.
	/// </summary>
	public class RespondToAuthChallengeResponse
	{
		public AuthenticationResultType AuthenticationResult { get; set; }

		public string ChallengeName { get; set; }
	}
}
