/*
 * Wraps a per-instance HttpClient for calling other HTTP APIs with JSON bodies and responses. Each
 * Operate overload serializes its request object with camelCase names and funnels into one of two
 * core overloads. Those set headers and start the request under a lock, then hand the pending
 * response to GetResponse for deserialization. Without an explicit HttpMethod the verb follows the
 * body: empty means GET, otherwise POST. With one, only GET, POST, PUT and DELETE are accepted.
 * Authorization and App-Package are written to the client's shared default headers before each
 * call.
 */
using Microsoft.Extensions.Configuration;
using Melrinix.X.Common.UserResponse.Models;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Melrinix.X.Common.RESTAPI.Services
{
	public abstract class BaseWebService
	{
		protected string AppPackage;
		protected readonly HttpClient Client;
		/// <summary>
		/// Guards the shared default headers, which every call rewrites.
		/// </summary>
		private readonly object HeaderLock = new object();

		protected BaseWebService(IConfiguration config)
		{
			// A missing AppPackage setting becomes an empty string, which SetHeaders treats as no
			// header; the parameterless constructor leaves it null with the same effect.
			AppPackage = config.GetValue<string>("AppPackage") ?? "";

			Client = new HttpClient();
		}

		protected BaseWebService()
		{
			Client = new HttpClient();
		}

		protected virtual Task<bool> WasGetCallSuccessful(string token, string url)
		{
			var request = StartRequest(token, () => GetRequest(url));
			return WasRepsonseSuccessful(token, request);
		}

		protected virtual Task<bool> WasPostCallSuccessful(string token, string url, string json)
		{
			var request = StartRequest(token, () => PostRequest(url, json));
			return WasRepsonseSuccessful(token, request);
		}

		protected virtual async Task<bool> WasRepsonseSuccessful(string token, Task<HttpResponseMessage> request)
		{
			var (success, _) = await GetResponseContent(request)
				.ConfigureAwait(false);

			return success;
		}

		protected virtual Task<TResponse> Operate<TResponse>(string url)
		{
			// Overloads without a token pass an empty one, which makes SetHeaders clear any
			// Authorization left by an earlier call.
			return Operate<TResponse>("", url, "");
		}

		protected virtual Task<TResponse> Operate<TResponse>(string url, HttpMethod method)
		{
			return Operate<TResponse>("", url, method, "");
		}

		protected virtual Task<TResponse> Operate<TResponse, TRequest>(string url, TRequest dto)
			where TRequest : class
		{
			var json = JsonSerializer.Serialize(dto, new JsonSerializerOptions
			{
				PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			});

			return Operate<TResponse>("", url, json);
		}

		protected virtual Task<TResponse> Operate<TResponse, TRequest>(string url, TRequest dto, HttpMethod method)
			where TRequest : class
		{
			var json = JsonSerializer.Serialize(dto, new JsonSerializerOptions
			{
				PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			});

			return Operate<TResponse>("", url, method, json);
		}

		protected virtual Task<TResponse> Operate<TResponse, TRequest>(string token, string url, TRequest dto)
			where TRequest : class
		{
			// Only this overload maps a null dto to an empty body, which RequestToUse then sends
			// as a GET.
			var json = (dto == null) ? "" : JsonSerializer.Serialize(dto, new JsonSerializerOptions
			{
				PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			});

			return Operate<TResponse>(token, url, json);
		}

		protected virtual Task<TResponse> Operate<TResponse, TRequest>(string token, string url, TRequest dto, HttpMethod method)
			where TRequest : class
		{
			var json = JsonSerializer.Serialize(dto, new JsonSerializerOptions
			{
				PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			});

			return Operate<TResponse>(token, url, method, json);
		}

		protected virtual async Task<TResponse> Operate<TResponse>(string token, string url, string json = "")
		{
			var request = StartRequest(token, () => RequestToUse(url, json));
			return await GetResponse<TResponse>(request)
				.ConfigureAwait(false);
		}

		protected virtual async Task<TResponse> Operate<TResponse>(string token, string url, HttpMethod method, string json = "")
		{
			var request = StartRequest(token, () => RequestToUse(url, json, method));
			return await GetResponse<TResponse>(request)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Setting headers and starting the send happen under one lock, so another caller cannot
		/// change the shared headers between the two steps; the lock is released once the request
		/// task is returned, not when it completes.
		/// </summary>
		private Task<HttpResponseMessage> StartRequest(string token, Func<Task<HttpResponseMessage>> start)
		{
			lock (HeaderLock)
			{
				SetHeaders(token);
				return start();
			}
		}

		protected virtual async Task<TResponse> GetResponse<TResponse>(Task<HttpResponseMessage> request)
		{
			var (success, responseObject) = await GetResponseContent(request)
				.ConfigureAwait(false);

			if (success)
			{
				// A successful response with an empty body yields default(TResponse), e.g. null
				// for a class or 0 for int.
				if (string.IsNullOrEmpty(responseObject))
				{
					return default;
				}

				return JsonSerializer.Deserialize<TResponse>(responseObject, new JsonSerializerOptions
				{
					PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
				});
			}

			// A failure throws a plain Exception whose message is the response body; in the
			// controller or handler bases it falls to the generic branch of GetExceptionResponse.
			throw new Exception(responseObject);
		}

		protected virtual async Task<(bool Success, string Content)> GetResponseContent(Task<HttpResponseMessage> request)
		{
			var response = await request
				.ConfigureAwait(false);

			var responseContent = await response.Content.ReadAsStringAsync()
				.ConfigureAwait(false);

			// The body is read even on failure so its error text can reach the caller.
			return (response.IsSuccessStatusCode, responseContent);
		}

		protected virtual Task<HttpResponseMessage> RequestToUse(string url, string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return GetRequest(url);
			}

			return PostRequest(url, json);
		}

		protected virtual Task<HttpResponseMessage> RequestToUse(string url, string json, HttpMethod method)
		{
			// Only these four methods are matched, so e.g. PATCH or HEAD reach the throw below.
			if (method == HttpMethod.Get)
			{
				return GetRequest(url);
			}

			if (method == HttpMethod.Post)
			{
				return PostRequest(url, json);
			}

			if (method == HttpMethod.Put)
			{
				return PutRequest(url, json);
			}

			if (method == HttpMethod.Delete)
			{
				// DELETE sends no body, so any json passed with it is ignored.
				return DeleteRequest(url);
			}

			throw new Exception("Method not supported");
		}

		protected virtual Task<HttpResponseMessage> GetRequest(string url)
		{
			return Client.GetAsync(url);
		}

		protected virtual Task<HttpResponseMessage> PostRequest(string url, string json)
		{
			return Client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
		}

		protected virtual Task<HttpResponseMessage> PutRequest(string url, string json)
		{
			return Client.PutAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
		}

		protected virtual Task<HttpResponseMessage> DeleteRequest(string url)
		{
			return Client.DeleteAsync(url);
		}

		protected virtual void SetHeaders(string token)
		{
			if (!string.IsNullOrEmpty(token))
			{
				SetAuthHeader(token);
			}
			else
			{
				// Clearing the header keeps a previous caller's bearer token from being sent on a
				// request without a token.
				Client.DefaultRequestHeaders.Authorization = null;
			}

			if (!string.IsNullOrEmpty(AppPackage))
			{
				SetAppPackageHeader();
			}
		}

		protected virtual void SetAuthHeader(string token)
		{
			SetAuthHeader("Bearer", token);
		}

		protected virtual void SetAuthHeader(string scheme, string token)
		{
			Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(scheme, token);
		}

		protected virtual void SetAppPackageHeader()
		{
			RefreshHeader("App-Package", AppPackage);
		}

		protected virtual void RefreshHeader(string header, string value)
		{
			// Removing first keeps repeated calls from piling extra values onto the same header.
			Client.DefaultRequestHeaders.Remove(header);
			Client.DefaultRequestHeaders.Add(header, value);
		}
	}
}
