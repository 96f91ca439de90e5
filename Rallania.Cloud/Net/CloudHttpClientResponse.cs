using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Rallania.Cloud.Net
{
	/// <summary>
	/// A successful backend answer, with the links of its Link header
	/// (<c>Link: &lt;url&gt;; rel="next", ...</c>).
	/// </summary>
	public abstract class CloudHttpClientResponse
	{
		static readonly Regex LinkPattern = new Regex("<(?<url>[^>]*)>(?<params>[^,<]*)");
		static readonly Regex RelPattern = new Regex("(^|;)\\s*rel\\s*=\\s*\"?(?<rel>[^\";]*)\"?", RegexOptions.IgnoreCase);

		readonly List<KeyValuePair<string, Uri>> _links = new List<KeyValuePair<string, Uri>>();

		protected internal virtual Task ConsumeResponseAsync(HttpResponseMessage response)
		{
			IEnumerable<string> values;
			if (response.Headers.TryGetValues("Link", out values))
			{
				foreach (Match link in values.SelectMany(value => LinkPattern.Matches(value).Cast<Match>()))
				{
					var rel = RelPattern.Match(link.Groups["params"].Value);
					if (!rel.Success)
					{
						continue;
					}
					// A relative link is taken relative to the request it answers.
					var uri = new Uri(response.RequestMessage.RequestUri, link.Groups["url"].Value);
					foreach (var type in rel.Groups["rel"].Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						_links.Add(new KeyValuePair<string, Uri>(type, uri));
					}
				}
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// The first link with this relation, or null when the answer has none.
		/// </summary>
		public Uri GetLinkWithType(LinkRelationType type)
		{
			return _links.FirstOrDefault(link => string.Equals(link.Key, type.ToString(), StringComparison.OrdinalIgnoreCase)).Value;
		}
	}
}
