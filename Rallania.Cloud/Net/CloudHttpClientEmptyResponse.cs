namespace Rallania.Cloud.Net
{
	/// <summary>
	/// An answer whose body is not read.
	/// </summary>
	public class CloudHttpClientEmptyResponse : CloudHttpClientResponse
	{
	}
}
