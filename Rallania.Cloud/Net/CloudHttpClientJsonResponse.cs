using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Rallania.Cloud.Net
{
	/// <summary>
	/// An answer whose JSON body is read into Data (null for an empty body).
	/// </summary>
	public class CloudHttpClientJsonResponse<T> : CloudHttpClientResponse
	{
		public T Data { get; private set; }

		protected internal override async Task ConsumeResponseAsync(HttpResponseMessage response)
		{
			await base.ConsumeResponseAsync(response);
			Data = JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
		}
	}
}
