namespace Rallania.Cloud.Net
{
	/// <summary>
	/// A request without a body.
	/// </summary>
	public class CloudHttpClientEmptyRequest : CloudHttpClientRequest
	{
	}
}
