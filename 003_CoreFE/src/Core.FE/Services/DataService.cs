using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Enums;
using Core.FE.Enums;
using Core.FE.Exceptions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Services.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using EnumsNET;

namespace Core.FE.Services;

/// <summary>
/// A class used for communication with server and cache the responses and therefore reduce the traffic and espacially the potential price (Mobile data). 
/// </summary>
public sealed class DataService : IDataService
{
    #region Attributes

    [NotNull]
    private readonly IApplicationManager _applicationManager;

    [NotNull]
    private readonly ISerializer _serializer;

    [NotNull]
    private readonly IQueryStringSerializer _queryStringSerializer;

    [NotNull]
    private readonly IKeyManager _keyManager;

    [NotNull]
    private readonly IStorageManager _storageManager;

    [NotNull]
    private readonly INetworkManager _networkManager;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor to instantiate <see cref="DataService"/>
    /// </summary>
    /// <param name="applicationManager"></param>
    /// <param name="serializer"></param>
    /// <param name="queryStringSerializer"></param>
    /// <param name="keyManager"></param>
    /// <param name="storageManager"></param>
    /// <param name="networkManager"></param>
    public DataService([DisallowNull] IApplicationManager applicationManager,
        [DisallowNull] ISerializer serializer,
        [DisallowNull] IQueryStringSerializer queryStringSerializer,
        [DisallowNull] IKeyManager keyManager,
        [DisallowNull] IStorageManager storageManager, [DisallowNull] INetworkManager networkManager)
    {
        _applicationManager = applicationManager;
        _serializer = serializer;
        _queryStringSerializer = queryStringSerializer;
        _keyManager = keyManager;
        _storageManager = storageManager;
        _networkManager = networkManager;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Method to create the request URL, by using parameters above.
    /// </summary>
    /// <param name="apiController">name of the api controller.</param>
    /// <param name="actionMethod">name of the action method to be called.</param>
    /// <param name="queryParams">query params to be send as part of the url.</param>
    /// <returns></returns>
    [return: NotNull]
    private static Uri CreateRequestUrl([DisallowNull] string apiController, [DisallowNull] string actionMethod, [AllowNull] string queryParams = null)
    {
        // For example, "Users" and "Get" give "Users/Get". With the query "id=5" the result is
        // "Users/Get?id=5".
        var direction = $"{apiController}/{actionMethod}";

        // A null, empty or whitespace-only query adds no "?", so the URL has no dangling
        // separator.
        if (!string.IsNullOrWhiteSpace(queryParams))
        {
            direction = $"{direction}?{queryParams}";
        }

        // The URI is relative, so it must be resolved against a base address when sent. HttpClient
        // rejects a relative request URI when it has no BaseAddress.
        var requestUrl = new Uri(direction, UriKind.Relative);

        return requestUrl;
    }

    /// <summary>
    /// Method to add headers to request.
    /// </summary>
    /// <param name="httpRequestMessage">request message to add headers.</param>
    /// <param name="headers">headers to be added to the request.</param>
    private static void AddHeadersToHttpRequestMessage([DisallowNull] HttpRequestMessage httpRequestMessage,
        [AllowNull] IDictionary<string, string>? headers = null)
    {
        // A null or empty dictionary adds nothing.
        if (headers is { Count: > 0 })
        {
            foreach (var (key, value) in headers)
            {
                // Request headers are validated by HttpRequestHeaders.Add. Content headers such as
                // Content-Type throw here, so they must come from the content object instead.
                httpRequestMessage.Headers.Add(key, value);
            }
        }
    }

    /// <summary>
    /// Method to get the response from cache.
    /// </summary>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="queryParams">Query params to be send as part of the url</param>
    /// <typeparam name="T">Type of the target object.</typeparam>
    /// <returns></returns>
    [return: NotNull]
    private static async Task<T?> GetResponseFromCache<T>([DisallowNull] string apiController, [DisallowNull] string actionMethod, [AllowNull] object? queryParams = null)
    {
        await Task.CompletedTask;

        return default;
    }

    /// <summary>
    /// Method to create a http request message with query parameters.
    /// </summary>
    /// <param name="method">Http method to be called.</param>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="queryParams">Query params to be send as part of the url.</param>
    /// <param name="headers">Headers to be send with the request</param>
    /// <returns></returns>
    [return: NotNull]
    private HttpRequestMessage CreateHttpRequestMessageWithQueryParams([DisallowNull] HttpMethod method,
        [DisallowNull] string apiController,
        [DisallowNull] string actionMethod,
        [AllowNull] object? queryParams = null,
        [AllowNull] IDictionary<string, string>? headers = null)
    {
        // The same query-string serializer is used for GET and DELETE URLs and for form bodies, so
        // both use one encoding.
        var serializedQueryParams = _queryStringSerializer.SerializeObject(queryParams);
        var httpRequestMessage = new HttpRequestMessage(method, CreateRequestUrl(apiController, actionMethod, serializedQueryParams));

        AddHeadersToHttpRequestMessage(httpRequestMessage, headers);

        return httpRequestMessage;
    }

    /// <summary>
    /// Method to create a http request message with file.
    /// </summary>
    /// <param name="method">Http method to be called.</param>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="queryParams">Query params to be send as part of the url.</param>
    /// <param name="name">Name of the field.</param>
    /// <param name="filePath">file path to file.</param>
    /// <param name="stream">File to be uploaded to the server.</param>
    /// <param name="headers">Headers to be send with the request</param>
    /// <returns></returns>
    [return: NotNull]
    private HttpRequestMessage CreateHttpRequestMessageWithFile([DisallowNull] HttpMethod method,
        [DisallowNull] string apiController,
        [DisallowNull] string actionMethod,
        [AllowNull] object? queryParams,
        [DisallowNull] string name,
        [DisallowNull] string filePath,
        [DisallowNull] Stream stream,
        [AllowNull] IDictionary<string, string>? headers = null)
    {
        var serializedQueryParams = _queryStringSerializer.SerializeObject(queryParams);
        var httpRequestMessage = new HttpRequestMessage(method, CreateRequestUrl(apiController, actionMethod, serializedQueryParams))
        {
            Content = new MultipartFormDataContent { { new StreamContent(stream), name, filePath } } // the extra values are 'name' for the api call and 'filename' as part of the Content-Disposition header
        };

        AddHeadersToHttpRequestMessage(httpRequestMessage, headers);

        return httpRequestMessage;
    }

    /// <summary>
    /// Method to create a http request message with body.
    /// </summary>
    /// <param name="method">Http method to be called.</param>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="body">body to be send with the request.</param>
    /// <param name="headers">Headers to be send with the request</param>
    /// <returns></returns>
    [return: NotNull]
    private HttpRequestMessage CreateHttpRequestMessageWithBody([DisallowNull] HttpMethod method,
        [DisallowNull] string apiController,
        [DisallowNull] string actionMethod, [AllowNull] object? body = null,
        [AllowNull] IDictionary<string, string>? headers = null)
    {
        var httpRequestMessage = new HttpRequestMessage(method, CreateRequestUrl(apiController, actionMethod))
        {
            Content = new StringContent(_serializer.SerializeObject(body), Encoding.UTF8, _serializer.SerializationMimeType)
        };

        AddHeadersToHttpRequestMessage(httpRequestMessage, headers);

        return httpRequestMessage;
    }

    /// <summary>
    /// Method to create a http request message with form body.
    /// </summary>
    /// <param name="method">Http method to be called.</param>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="body">body to be send with the request.</param>
    /// <param name="headers">Headers to be send with the request</param>
    /// <returns></returns>
    [return: NotNull]
    private HttpRequestMessage CreateHttpRequestMessageWithFormBody([DisallowNull] HttpMethod method,
        [DisallowNull] string apiController,
        [DisallowNull] string actionMethod, [AllowNull] object? body = null,
        [AllowNull] IDictionary<string, string>? headers = null)
    {
        var httpRequestMessage = new HttpRequestMessage(method, CreateRequestUrl(apiController, actionMethod))
        {
            Content = new StringContent(_queryStringSerializer.SerializeObject(body), Encoding.UTF8, ContentType.UrlEncoded.AsString(EnumFormat.Description))
        };

        AddHeadersToHttpRequestMessage(httpRequestMessage, headers);

        return httpRequestMessage;
    }

    /// <summary>
    /// Method to set item asynchronously by request.
    /// </summary>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="queryParams">Query params to be send as part of the url</param>
    /// <param name="data">Data to be cached.</param>
    /// <typeparam name="T">Type of the target data.</typeparam>
    [return: NotNull]
    private async Task SetItemAsyncByRequest<T>([DisallowNull] string apiController, [DisallowNull] string actionMethod, [AllowNull] object? queryParams, [DisallowNull] T data)
    {
        // The storage key is derived from controller, action and query parameters. The same
        // request therefore always reads and writes the same cache slot.
        var storageKey = await _keyManager.GenerateStorageKeyForRequest(apiController, actionMethod, queryParams).ConfigureAwait(false);

        // The two flags are passed unchanged to the storage manager. The delete in InvalidateCache
        // uses the same pair of values.
        await _storageManager.SetItemAsync(storageKey, data, true, true).ConfigureAwait(false);
    }

    /// <summary>
    /// Method to handle response from server.
    /// </summary>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="queryParams">Query params to be send as part of the url</param>
    /// <param name="responseTuple">Response containing the data.</param>
    /// <param name="isCacheable">True if response should be stored as cache for reusage otherwise false.</param>
    /// <param name="businessErrors">Business error to be handled for the request.</param>
    /// <typeparam name="T">Type of the data</typeparam>
    /// <returns></returns>
    [return: NotNull]
    private async Task<T?> ServerResponseHandler<T>([DisallowNull] string apiController,
        [DisallowNull] string actionMethod,
        [AllowNull] object? queryParams,
        (HttpResponseMessage? httpResponse, T? parsedResponse) responseTuple,
        bool isCacheable,
        [AllowNull] IEnumerable<int>? businessErrors)
    {
        // The parsed value is returned as is. This method never re-reads or re-parses the response
        // content.
        var (response, parsedResponse) = responseTuple;

        switch (response.StatusCode)
        {
            case HttpStatusCode.OK:
            {
                // Only a 200 response with a non-null parsed body can be stored. Other success
                // codes such as 201 or 204 fall to the default branch, are not errors, and return
                // the parsed value unchanged without caching.
                if (parsedResponse is not null)
                {
                    // Two conditions must both hold: the caller asked for caching, and the
                    // server's headers allow it according to IsCacheable.
                    if (isCacheable && IsCacheable<T>(response))
                    {
                        await SetItemAsyncByRequest(apiController, actionMethod, queryParams, parsedResponse).ConfigureAwait(false);
                    }
                }
                break;
            }
            default:
            {
                // Any non-success status ends in an exception thrown by RequestFailureHandler, so
                // the return below is reached only for success codes.
                if (!response.IsSuccessStatusCode)
                {
                    await RequestFailureHandler(responseTuple).ConfigureAwait(false);
                }
                break;
            }
        }

        // For a success code other than 200, this may be null.
        return parsedResponse;
    }

    /// <summary>
    /// Method to handle request failure.
    /// </summary>
    /// <param name="responseTuple">Response containing the data.</param>
    /// <typeparam name="T">Type of the target data.</typeparam>
    [DoesNotReturn]
    private async Task RequestFailureHandler<T>((HttpResponseMessage? httpResponse, T? parsedResponse) responseTuple)
    {
        // Every branch below throws, so this method never completes normally.
        var status = responseTuple.httpResponse.StatusCode;

        switch (status)
        {
            // Authentication and permission statuses map to AuthorizationException. Each branch
            // reads the response body as text into ErrorDetails and uses the application name as
            // ErrorTitle.
            case HttpStatusCode.Unauthorized:
            case HttpStatusCode.PaymentRequired:
            case HttpStatusCode.Forbidden:
            case HttpStatusCode.ProxyAuthenticationRequired:
            case HttpStatusCode.NetworkAuthenticationRequired:
                throw new AuthorizationException(responseTuple.httpResponse)
                {
                    ErrorTitle = _applicationManager.Name,
                    ErrorDetails = await responseTuple.httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false)
                };
            // Conflict is grouped with the server-side failures, so it produces
            // InternalServerErrorException rather than a client error.
            case HttpStatusCode.Conflict:
            case HttpStatusCode.InternalServerError:
            case HttpStatusCode.NotImplemented:
            case HttpStatusCode.BadGateway:
            case HttpStatusCode.HttpVersionNotSupported:
            case HttpStatusCode.InsufficientStorage:
            case HttpStatusCode.LoopDetected:
                throw new InternalServerErrorException(responseTuple.httpResponse)
                {
                    ErrorTitle = _applicationManager.Name,
                    ErrorDetails = await responseTuple.httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false)
                };
            // Timeouts and temporary unavailability are reported as NetworkException, which keeps
            // them separate from definitive server errors.
            case HttpStatusCode.RequestTimeout:
            case HttpStatusCode.ServiceUnavailable:
            case HttpStatusCode.GatewayTimeout:
                throw new NetworkException(responseTuple.httpResponse)
                {
                    ErrorTitle = _applicationManager.Name,
                    ErrorDetails = await responseTuple.httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false)
                };
            // The listed client errors share the default branch, so they and every unlisted
            // non-success status end in BaseException.
            case HttpStatusCode.BadRequest:
            case HttpStatusCode.NotFound:
            case HttpStatusCode.MethodNotAllowed:
            case HttpStatusCode.NotAcceptable:
            case HttpStatusCode.LengthRequired:
            case HttpStatusCode.RequestEntityTooLarge:
            case HttpStatusCode.RequestUriTooLong:
            case HttpStatusCode.UnsupportedMediaType:
            case HttpStatusCode.UnprocessableEntity:
            case HttpStatusCode.TooManyRequests:
            case HttpStatusCode.RequestHeaderFieldsTooLarge:
            default:
                throw new BaseException(responseTuple.httpResponse)
                {
                    ErrorTitle = _applicationManager.Name,
                    ErrorDetails = await responseTuple.httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false)
                };
        }
    }

    #endregion

    #region Protocol

    /// <summary>
    /// Method to do a http get request.
    /// </summary>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="queryParams">Query params to be send as part of the url.</param>
    /// <param name="headers">Headers to be send with the request.</param>
    /// <param name="isCacheable">True if response should be stored as cache for reusage otherwise false.</param>
    /// <param name="source">from where data should be fetched.</param>
    /// <param name="businessErrors">Business error to be handled for the request.</param>
    /// <param name="ct">Token to cancel ongoing request.</param>
    /// <typeparam name="T">Type of the target data.</typeparam>
    /// <returns></returns>
    [return: NotNull]
    public async Task<T?> Get<T>([DisallowNull] string apiController,
        [DisallowNull] string actionMethod,
        [AllowNull] object? queryParams = null,
        [AllowNull] IDictionary<string, string>? headers = null,
        bool isCacheable = false,
        DataSource source = DataSource.Remote,
        [AllowNull] IEnumerable<int>? businessErrors = null,
        CancellationToken ct = default)
    {
        // Remote always sends the request and never reads the cache. Local reads only the cache
        // and never sends.
        switch (source)
        {
            case DataSource.Local:
            {
                return await GetResponseFromCache<T>(apiController, actionMethod, queryParams).ConfigureAwait(false);
            }
            case DataSource.Remote:
            {
                // The request message is created per call because an HttpRequestMessage can be
                // sent only once.
                var request = CreateHttpRequestMessageWithQueryParams(HttpMethod.Get, apiController, actionMethod, queryParams, headers);
                // The network manager returns both the raw response and the value parsed as T.
                // Status handling below depends on the raw response.
                var responseTuple = await _networkManager.Send<T>(request, ct).ConfigureAwait(false);
                return await ServerResponseHandler(apiController, actionMethod, queryParams, responseTuple, isCacheable, businessErrors).ConfigureAwait(false);
            }
            // Auto, Async and any other value first try the cache. A non-null cached value returns
            // immediately without a network call.
            case DataSource.Auto:
            case DataSource.Async:
            {
                var dataFromCache = await GetResponseFromCache<T>(apiController, actionMethod, queryParams).ConfigureAwait(false);
                if (dataFromCache is not null)
                {
                    return dataFromCache;
                }

                // The request is only built after a cache miss, so a cache hit creates no
                // HttpRequestMessage.
                var request = CreateHttpRequestMessageWithQueryParams(HttpMethod.Get, apiController, actionMethod, queryParams, headers);
                var responseTuple = await _networkManager.Send<T>(request, ct).ConfigureAwait(false);
                return await ServerResponseHandler(apiController, actionMethod, queryParams, responseTuple, isCacheable, businessErrors).ConfigureAwait(false);
            }
            default:
            {
                var dataFromCache = await GetResponseFromCache<T>(apiController, actionMethod, queryParams).ConfigureAwait(false);
                if (dataFromCache is not null)
                {
                    return dataFromCache;
                }
                
                var request = CreateHttpRequestMessageWithQueryParams(HttpMethod.Get, apiController, actionMethod, queryParams, headers);
                var responseTuple = await _networkManager.Send<T>(request, ct).ConfigureAwait(false);
                return await ServerResponseHandler(apiController, actionMethod, queryParams, responseTuple, isCacheable, businessErrors).ConfigureAwait(false);
            } 
        }
    }

    /// <summary>
    /// Method to do a http post request with body.
    /// </summary>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="body">body to be send with the request.</param>
    /// <param name="headers">Headers to be send with the request.</param>
    /// <param name="businessErrors">Business error to be handled for the request.</param>
    /// <param name="ct">Token to cancel ongoing request.</param>
    /// <typeparam name="T">Type of the target data.</typeparam>
    /// <returns></returns>
    [return: NotNull]
    public async Task<T?> Post<T>([DisallowNull] string apiController,
        [DisallowNull] string actionMethod,
        [AllowNull] object? body,
        [AllowNull] IDictionary<string, string>? headers = null,
        [AllowNull] IEnumerable<int>? businessErrors = null,
        CancellationToken ct = default)
    {
        var request = CreateHttpRequestMessageWithBody(HttpMethod.Post, apiController, actionMethod, body, headers);
        var responseTuple = await _networkManager.Send<T>(request, ct).ConfigureAwait(false);
        // Body-carrying calls pass null query parameters and false for caching, so their responses
        // are never stored.
        return await ServerResponseHandler(apiController, actionMethod, null, responseTuple, false, businessErrors).ConfigureAwait(false);
    }

    /// <summary>
    /// Method to do a http post request with form body.
    /// </summary>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="body">body to be send with the request.</param>
    /// <param name="headers">Headers to be send with the request.</param>
    /// <param name="businessErrors">Business error to be handled for the request.</param>
    /// <param name="ct">Token to cancel ongoing request.</param>
    /// <typeparam name="T">Type of the target data.</typeparam>
    /// <returns></returns>
    [return: NotNull]
    public async Task<T?> PostForm<T>([DisallowNull] string apiController,
        [DisallowNull] string actionMethod,
        [AllowNull] object? body,
        [AllowNull] IDictionary<string, string>? headers = null,
        [AllowNull] IEnumerable<int>? businessErrors = null,
        CancellationToken ct = default)
    {
        var request = CreateHttpRequestMessageWithFormBody(HttpMethod.Post, apiController, actionMethod, body, headers);
        var responseTuple = await _networkManager.Send<T>(request, ct).ConfigureAwait(false);
        return await ServerResponseHandler(apiController, actionMethod, null, responseTuple, false, businessErrors).ConfigureAwait(false);
    }

    /// <summary>
    /// Method to do a http post request with file.
    /// </summary>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="queryParams">Query params to be send as part of the url.</param>
    /// <param name="name">Name of the field.</param>
    /// <param name="filepath">path to file.</param>
    /// <param name="stream">File to be uploaded to the server.</param>
    /// <param name="headers">Headers to be send with the request.</param>
    /// <param name="businessErrors">Business error to be handled for the request.</param>
    /// <param name="ct">Token to cancel ongoing request.</param>
    /// <typeparam name="T">Type of the target data.</typeparam>
    /// <returns></returns>
    [return: NotNull]
    public async Task<T?> PostFile<T>([DisallowNull] string apiController,
        [DisallowNull] string actionMethod,
        [AllowNull] object? queryParams,
        [DisallowNull] string name,
        [DisallowNull] string filepath,
        [DisallowNull] Stream stream,
        [AllowNull] IDictionary<string, string>? headers = null,
        [AllowNull] IEnumerable<int>? businessErrors = null,
        CancellationToken ct = default)
    {
        var request = CreateHttpRequestMessageWithFile(HttpMethod.Post, apiController, actionMethod, queryParams, name, filepath, stream, headers);
        var responseTuple = await _networkManager.Send<T>(request, ct).ConfigureAwait(false);
        return await ServerResponseHandler(apiController, actionMethod, null, responseTuple, false, businessErrors).ConfigureAwait(false);
    }

    /// <summary>
    /// Method to do a http put request with body.
    /// </summary>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="body">body to be send with the request.</param>
    /// <param name="headers">Headers to be send with the request.</param>
    /// <param name="businessErrors">Business error to be handled for the request.</param>
    /// <param name="ct">Token to cancel ongoing request.</param>
    /// <typeparam name="T">Type of the target data.</typeparam>
    /// <returns></returns>
    [return: NotNull]
    public async Task<T?> Put<T>([DisallowNull] string apiController,
        [DisallowNull] string actionMethod,
        [AllowNull] object? body,
        [AllowNull] IDictionary<string, string>? headers = null,
        [AllowNull] IEnumerable<int>? businessErrors = null,
        CancellationToken ct = default)
    {
        var request = CreateHttpRequestMessageWithBody(HttpMethod.Put, apiController, actionMethod, body, headers);
        var responseTuple = await _networkManager.Send<T>(request, ct).ConfigureAwait(false);
        return await ServerResponseHandler(apiController, actionMethod, null, responseTuple, false, businessErrors).ConfigureAwait(false);
    }

    /// <summary>
    /// Method to do a http delete request.
    /// </summary>
    /// <param name="apiController">Name of the api controller.</param>
    /// <param name="actionMethod">Name of the action method to be called.</param>
    /// <param name="queryParams">Query params to be send as part of the url.</param>
    /// <param name="headers">Headers to be send with the request.</param>
    /// <param name="businessErrors">Business error to be handled for the request.</param>
    /// <param name="ct">Token to cancel ongoing request.</param>
    /// <typeparam name="T">Type of the target data.</typeparam>
    /// <returns></returns>
    [return: NotNull]
    public async Task<T?> Delete<T>([DisallowNull] string apiController,
        [DisallowNull] string actionMethod,
        [AllowNull] object? queryParams,
        [AllowNull] IDictionary<string, string>? headers = null,
        [AllowNull] IEnumerable<int>? businessErrors = null,
        CancellationToken ct = default)
    {
        var request = CreateHttpRequestMessageWithQueryParams(HttpMethod.Delete, apiController, actionMethod, queryParams, headers);
        var responseTuple = await _networkManager.Send<T>(request, ct).ConfigureAwait(false);
        // Delete sends its query parameters in the URL, but they are not passed on here, and the
        // response is never cached.
        return await ServerResponseHandler(apiController, actionMethod, null, responseTuple, false, businessErrors).ConfigureAwait(false);
    }

    /// <summary>
    /// Method to invalidate cache
    /// </summary>
    /// <param name="keysToInvalidate">Keys to be invalidated</param>
    [return: NotNull]
    public async Task InvalidateCache([AllowNull] IEnumerable<string>? keysToInvalidate)
    {
        string[] keys;

        // Null and empty mean different things. Null clears every stored request key, while an
        // empty sequence deletes nothing.
        if (keysToInvalidate == null)
        {
            var allKeys = await _storageManager.GetAllAsync().ConfigureAwait(false);
            // The keys are materialised once so that the index-based filter below sees the same
            // sequence that was checked.
            var allKeysArray = allKeys.ToArray();
            var keysTypes = await Task.WhenAll(allKeysArray.Select(key => _keyManager.IsRequestKey(key, false))).ConfigureAwait(false);
            // This relies on Task.WhenAll returning results in the same order as its inputs.
            // keysTypes[i] then belongs to allKeysArray[i], and only keys reported as request keys
            // are kept.
            keys = allKeysArray.Where((_, i) => keysTypes[i]).ToArray();
        }
        else
        {
            // The prefix is requested here with true, while the scan over all keys passes false to
            // IsRequestKey.
            var keyPrefixForRequest = await _keyManager.GetKeyPrefixForRequest(true).ConfigureAwait(false);
            // Caller keys are relative to the request prefix. For example, the prefix "p" and the
            // key "Users/Get" give "p/Users/Get".
            keys = keysToInvalidate.Select(keyToInvalidate => $"{keyPrefixForRequest}/{keyToInvalidate}").ToArray();
        }
            
        // All deletions are started together and awaited as a group. If any of them fails, the
        // whole call faults after the others finish.
        await Task.WhenAll(keys.Select(keyToInvalidate=> _storageManager.DeleteItemAsync(keyToInvalidate, true, true)).ToArray()).ConfigureAwait(false);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Method to check if response is cacheable.
    /// </summary>
    /// <param name="httpResponseToCheck">Http response to check.</param>
    /// <typeparam name="T">Type of the target response</typeparam>
    /// <returns></returns>
    internal static bool IsCacheable<T>(HttpResponseMessage httpResponseToCheck)
    {
        var headers = httpResponseToCheck.Headers;

        // A response is cached only if it has headers, is not marked no-cache, and its content
        // carries an "Expires" header. A null Content makes the conditional access yield null, and
        // null != true, so a response without content is also rejected here.
        if (headers is null || headers.CacheControl is { NoCache: true } || httpResponseToCheck.Content?.Headers.TryGetValues("Expires", out var expiresValues) != true)
        {
            return false;
        }

        // Each Expires value counts only if it parses as a plain number. Values that fail to parse
        // are dropped, so "3600" is accepted while "0", "-5" or any non-numeric text are not.
        var expireTimeToCheckValue = expiresValues
            .Select(expireValueStr => double.TryParse(expireValueStr, out var value)
                ? (double?)value
                : null)
            .OfType<double>();

        // At least one parsed value must be strictly positive. For example, the values "abc" and
        // "120" give [120] and make the response cacheable, while "0" alone gives [0] and does
        // not.
        return expireTimeToCheckValue.Any(expireValue => expireValue > 0d);
    }

    #endregion
}
