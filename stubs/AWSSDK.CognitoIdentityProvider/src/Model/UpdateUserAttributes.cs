// Stands in for Amazon.CognitoIdentityProvider.Model.UpdateUserAttributesRequest and its response.
using System.Collections.Generic;

namespace Amazon.CognitoIdentityProvider.Model
{
	public class UpdateUserAttributesRequest
	{
		public string AccessToken { get; set; }

		public List<AttributeType> UserAttributes { get; set; } = new List<AttributeType>();
	}

	/// <summary>
	/// This is empty here, while the SDK's response has CodeDeliveryDetailsList.
	/// </summary>
	public class UpdateUserAttributesResponse
	{
	}
}
