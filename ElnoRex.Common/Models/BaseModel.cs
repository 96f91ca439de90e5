/*
 * Builds and runs cloud HTTP requests for a model, with the paths and path parameters supplied by
 * subclasses. A save is a POST to the collection path while CreatedAt is null, and a PUT to the
 * resource path once the cloud has set it. Fetch and delete always target the resource path, whose
 * parameters are the collection parameters plus ResourceId. Every request runs through the Service
 * of the current Application, cast to App. Subclasses must override ResourceId,
 * CollectionRequestPath and ResourceRequestPath, because the base getters throw
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rallania.Forms;
using Xamarin.Forms;
using Rallania.Cloud.Net;
using System.Net.Http;

namespace ElnoRex.Common.Models
{
	public class BaseModel
	{
		public BaseModel ()
		{
		}

		/// <summary>
		/// Fetch and delete send no request when this returns null.
		/// </summary>
		[JsonIgnore]
		public virtual string ResourceId { get { throw new NotImplementedException (); } }

		/// <summary>
		/// UTC date that was created, will be set by cloud
		/// </summary>
		[JsonProperty ("createdAt")]
		public DateTime? CreatedAt { get; set; }

		/// <summary>
		/// UTC date that was updated, will be set by cloud
		/// </summary>
		[JsonProperty ("updatedAt")]
		public DateTime? UpdatedAt { get; set; }

		/// <summary>
		/// Stays true until the cloud fills in CreatedAt, and it picks POST or PUT for a save.
		/// </summary>
		[JsonIgnore]
		public bool IsNew { get { return CreatedAt == null; } }

		[JsonIgnore]
		public DateTime? LocalCreatedAt { get { return CreatedAt?.ToLocalTime (); } }

		[JsonIgnore]
		public DateTime? LocalUpdatedAt { get { return UpdatedAt?.ToLocalTime (); } }

		[JsonIgnore]
		public bool IsDirty { get { return false; } }

		[JsonIgnore]
		public virtual bool IsOutdated { get { return false; } }

		[JsonIgnore]
		public virtual string CollectionRequestPath { get { throw new NotImplementedException (); } }

		[JsonIgnore]
		public virtual string ResourceRequestPath { get { throw new NotImplementedException (); } }

		/// <summary>
		/// Gets the CollectionRequestPath parameters.
		/// </summary>
		/// <returns>The collection request path parameter list.</returns>
		public virtual IList<string> GetCollectionRequestPathParameters ()
		{
			// Null means there are no parent segments, so the resource builder starts a fresh list
			// that holds only ResourceId.
			return null;
		}

		/// <summary>
		/// Gets the ResourceRequestPath parameters.
		/// </summary>
		/// <returns>The resource request path parameter list.</returns>
		public virtual IList<string> GetResourceRequestPathParameters ()
		{
			// The list returned by the collection method is changed in place, so an override that
			// returns a stored list gains one more entry on each call.
			var pathParameters = GetCollectionRequestPathParameters ();
			// For example, null becomes [id], while ["p1"] becomes ["p1", id].
			if (pathParameters == null) {
				pathParameters = new List<string> { ResourceId };
			} else {
				pathParameters.Add (ResourceId);
			}
			return pathParameters;
		}

		[JsonIgnore]
		public virtual HttpMethod SaveRequestHttpMethod { get { return IsNew ? HttpMethod.Post : HttpMethod.Put; } }

		[JsonIgnore]
		public virtual string SaveRequestPath { get { return IsNew ? CollectionRequestPath : ResourceRequestPath; } }

		public virtual IList<string> GetSaveRequestPathParameters ()
		{
			// A new model gets only the collection parameters, because the cloud assigns its id.
			return IsNew ? GetCollectionRequestPathParameters () : GetResourceRequestPathParameters ();
		}

		public virtual async Task<CloudHttpClientJsonRequest> GetSaveRequestAsync ()
		{
			var request = new CloudHttpClientJsonRequest { HttpMethod = SaveRequestHttpMethod, Path = SaveRequestPath, PathParameters = GetSaveRequestPathParameters () };
			// The model itself is handed to the request as its JSON data before the request is
			// sent.
			await request.ConsumeDataAsync (this);
			return request;
		}

		public virtual async Task<T> SaveAsync<T> () where T : class
		{
			// The current Application must be App; otherwise the `as` cast yields null and the
			// Service access fails.
			var service = (Xamarin.Forms.Application.Current as App).Service;
			var request = await GetSaveRequestAsync ();
			var response = await service.CloudHttpClient.ExecuteRequestAsync<CloudHttpClientJsonResponse<T>> (request);
			return response.Data;
		}

		[JsonIgnore]
		public virtual HttpMethod FetchRequestHttpMethod { get { return HttpMethod.Get; } }

		[JsonIgnore]
		public virtual string FetchRequestPath { get { return ResourceRequestPath; } }

		public virtual IList<string> GetFetchRequestPathParameters ()
		{
			return GetResourceRequestPathParameters ();
		}

		public virtual CloudHttpClientJsonRequest GetFetchRequest ()
		{
			return new CloudHttpClientJsonRequest { HttpMethod = FetchRequestHttpMethod, Path = FetchRequestPath, PathParameters = GetFetchRequestPathParameters () };
		}

		public virtual async Task<T> FetchAsync<T> () where T : class
		{
			var model = this as T;
			// Returns null without a request when there is no id or this instance is not a T.
			if (ResourceId != null && model != null) {
				var service = (Xamarin.Forms.Application.Current as App).Service;
				var request = GetFetchRequest ();
				var response = await service.CloudHttpClient.ExecuteRequestAsync<CloudHttpClientJsonResponse<T>> (request);
				// Subscribers receive the "Fetched" message with this model as the sender and the
				// fresh copy as the argument; the current instance itself is not updated.
				MessagingCenter.Send (model, "Fetched", response.Data);
				return response.Data;
			} else {
				return null;
			}
		}

		[JsonIgnore]
		public virtual HttpMethod DeleteRequestHttpMethod { get { return HttpMethod.Delete; } }

		[JsonIgnore]
		public virtual string DeleteRequestPath { get { return ResourceRequestPath; } }

		public virtual IList<string> GetDeleteRequestPathParameters ()
		{
			return GetResourceRequestPathParameters ();
		}

		public virtual CloudHttpClientEmptyRequest GetDeleteRequest ()
		{
			return new CloudHttpClientEmptyRequest { HttpMethod = DeleteRequestHttpMethod, Path = DeleteRequestPath, PathParameters = GetDeleteRequestPathParameters () };
		}

		public virtual async Task DeleteAsync ()
		{
			// Without an id, nothing is sent and the task simply completes.
			if (ResourceId != null) {
				var service = (Xamarin.Forms.Application.Current as App).Service;
				var request = GetDeleteRequest ();
				await service.CloudHttpClient.ExecuteRequestAsync<CloudHttpClientEmptyResponse> (request);
			}
		}
	}
}
