/*
 * Sends an object as a UTF-8 JSON body, either to a Path below the endpoint or to an absolute
 * address.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Rallania.Cloud.Net
{
	public class CloudHttpClientJsonRequest : CloudHttpClientRequest
	{
		public CloudHttpClientJsonRequest()
		{
		}

		public CloudHttpClientJsonRequest(Uri requestUri) : base(requestUri)
		{
		}

		/// <summary>
		/// Makes data, serialized as JSON, the request body.
		/// </summary>
		public Task ConsumeDataAsync(object data)
		{
			Content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
			// Headers ignore the case of keys, so this replaces any Content-Type set earlier.
			Headers["Content-Type"] = "application/json; charset=utf-8";
			return Task.CompletedTask;
		}
	}
}
