namespace Rallania.Cloud.Auth.Signing
{
	public enum RequestSigningType
	{
		/// <summary>Only the device header.</summary>
		None,
		/// <summary>Signature Version 4 with the federated AWS credentials, plus the user's token when logged in.</summary>
		Federated,
		/// <summary>The user pool's id token as the Authorization header.</summary>
		RallaniaCloudProvider,
	}
}
