using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Network.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Util
{
	/// <summary>
	/// Fluent builder of one backend call. The URL is
	/// <c>&lt;Config.BackendBaseUrl&gt;/&lt;host prefix&gt;/&lt;path&gt;[?query]</c>, or the path alone for
	/// HostType.None. An error set before Send makes Send return that error as the response,
	/// without any network traffic.
	/// </summary>
	internal class RequestBuilder
	{
		internal Context _context;

		private readonly FlowData _flowData;
		private HostTypes.HostType _hostType = HostTypes.HostType.None;
		private string _path = "";
		private RESTMethod _method = RESTMethod.GET;
		private ContentType _contentType = ContentType.JSON;
		private readonly List<Header> _headers = new List<Header>();
		private readonly List<KeyValuePair<string, string>> _query = new List<KeyValuePair<string, string>>();
		private byte[] _body;
		private string _error;
		private IChunkHandler _chunkHandler;
		private CancellationToken _cancellationToken = CancellationToken.None;

		internal RequestBuilder(Context context, FlowData flowData = null)
		{
			_context = context;
			_flowData = flowData;
		}

		internal RequestBuilder SetHostType(HostTypes.HostType hostType)
		{
			_hostType = hostType;
			return this;
		}

		/// <summary>
		/// The path under the host's prefix, e.g. "sessions"; an absolute URL when the host type is
		/// None.
		/// </summary>
		internal RequestBuilder SetPath(string path)
		{
			_path = path ?? "";
			return this;
		}

		internal RequestBuilder SetMethod(RESTMethod method)
		{
			_method = method;
			return this;
		}

		/// <summary>
		/// Adds a query parameter; a null value leaves the parameter out.
		/// </summary>
		internal RequestBuilder AddQuery(string key, string value)
		{
			if (value != null)
			{
				_query.Add(new KeyValuePair<string, string>(key, value));
			}

			return this;
		}

		internal RequestBuilder SetContentType(ContentType contentType)
		{
			_contentType = contentType;
			return this;
		}

		/// <summary>
		/// Sets the Authorization header; the value is a JSON document such as
		/// {"session":{"token":"..."}}, or a raw third-party token.
		/// </summary>
		internal RequestBuilder SetAuthHeader(string value)
		{
			_headers.RemoveAll(h => h.Key == "Authorization");
			_headers.Add(new Header { Key = "Authorization", Value = value });
			return this;
		}

		internal RequestBuilder AddHeader(string key, string value)
		{
			_headers.Add(new Header { Key = key, Value = value });
			return this;
		}

		/// <summary>
		/// Serialises the body as JSON; a string or byte array is sent as is.
		/// </summary>
		internal RequestBuilder SetBody(object body)
		{
			if (body == null)
			{
				_body = null;
			}
			else if (body is byte[] bytes)
			{
				_body = bytes;
			}
			else if (body is string text)
			{
				_body = Encoding.UTF8.GetBytes(text);
			}
			else
			{
				_body = Encoding.UTF8.GetBytes(body.ToJson());
			}

			return this;
		}

		/// <summary>
		/// The error body (v2 JSON) that Send returns instead of sending; the first error set wins.
		/// </summary>
		internal RequestBuilder SetError(string error)
		{
			if (_error == null)
			{
				_error = error ?? "";
			}

			return this;
		}

		internal RequestBuilder SetChunkHandler(IChunkHandler chunkHandler)
		{
			_chunkHandler = chunkHandler;
			return this;
		}

		internal RequestBuilder SetCancellationToken(CancellationToken cancellationToken)
		{
			_cancellationToken = cancellationToken;
			return this;
		}

		/// <summary>
		/// The full URL the request goes to, or null when no backend address is configured.
		/// </summary>
		internal string BuildUrl()
		{
			string url;
			if (_hostType == HostTypes.HostType.None)
			{
				url = _path;
			}
			else
			{
				string baseUrl = _context?.Config?.BackendBaseUrl;
				if (string.IsNullOrEmpty(baseUrl))
				{
					return null;
				}

				url = baseUrl.TrimEnd('/') + "/" + HostTypes.GetPrefix(_hostType);
				string path = _path.TrimStart('/');
				if (path.Length > 0)
				{
					url += "/" + path;
				}
			}

			if (_query.Count > 0)
			{
				url += (url.Contains("?") ? "&" : "?") + string.Join("&",
					_query.Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value)));
			}

			return url;
		}

		internal async Task<Response> Send()
		{
			if (_error != null)
			{
				return Response.CreateErrorResponse(_error);
			}

			string url = BuildUrl();
			if (string.IsNullOrEmpty(url))
			{
				return Response.CreateErrorResponse(InvalidNetworkResponse.NetworkError.GenerateErrorBody(
					"No backend address is configured (Config.BackendBaseUrl)"));
			}

			var request = new Request
			{
				FlowData = _flowData
			};
			request.Headers.AddRange(_headers);

			string contentType = _contentType.ToContentTypeString();
			if (!string.IsNullOrEmpty(contentType))
			{
				request.Headers.Add(new Header { Key = "Content-Type", Value = contentType });
			}

			if (_body != null)
			{
				request.SetBody(_body);
			}

			_context.Log($"{_method} {url}", LogLevel.L0_Info, _flowData);

			if (_chunkHandler != null)
			{
				// A chunk handler streams: PUT uploads from its stream, anything else downloads
				// into it.
				if (_method == RESTMethod.PUT)
				{
					return await _context.HTTP.Upload(url, request, _chunkHandler, _cancellationToken).ConfigureAwait(false);
				}

				return await _context.HTTP.Download(url, request, _chunkHandler, _cancellationToken).ConfigureAwait(false);
			}

			return await _context.HTTP.REST(url, _method, request, _cancellationToken).ConfigureAwait(false);
		}
	}
}
