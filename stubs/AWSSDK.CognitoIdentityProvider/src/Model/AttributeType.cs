// Stands in for Amazon.CognitoIdentityProvider.Model.AttributeType: one user attribute, name and value.
namespace Amazon.CognitoIdentityProvider.Model
{
	public class AttributeType
	{
		public string Name { get; set; }

		public string Value { get; set; }
	}
}
