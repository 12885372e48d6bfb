/*
 * Turns an HTTP response into a typed body and a Result. The constructor decodes the body as UTF-8
 * and, when JSON is expected, deserializes it into T, flagging malformed JSON if parsing throws.
 * IsSuccess judges the status code, the body and the result field. GetResultObject combines that
 * verdict with the malformed flag and picks one of three error parsers on failure.
 */
using Errors = PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Network;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Network.Util;
using System;
using System.Text;
using TinyJson;

namespace PRILALIO.SDK.Internal.Util
{
    /// <typeparam name="T">A class that extends HTTPBodyBase</typeparam>
    internal class PRILALIOResponseParser<T>
        where T : HTTPBodyBase
    {
        /// <summary>
        /// Set only in the constructor's catch blocks. GetResultObject treats it as failure even
        /// when IsSuccess passes.
        /// </summary>
        private bool _malformedJSON;
        /// <summary>
        /// When false the body is never parsed, so IsSuccess accepts any 2xx status.
        /// </summary>
        private bool _hasJSONBody = true;
        
        /// <summary>
        /// Protected so the strict-status subclasses can read the status code. When it is null,
        /// IsSuccess fails and the error becomes NoResponseBody.
        /// </summary>
        protected Response _httpResponse;
        
        /// <summary>
        /// Null when there is no response, no body or a blank body, no JSON expected, or a parse
        /// failure.
        /// </summary>
        private T _responseBody;

        private Context _context;
        private FlowData _flowData;

        internal PRILALIOResponseParser(Context context, Response response, bool hasJSONBody = true, FlowData fd = null)
        {
            _context = context;
            _flowData = fd;
            _hasJSONBody = hasJSONBody;

            _httpResponse = response;
            
            if (_httpResponse != null)
            {
                try
                {
                    _malformedJSON = false;

                    // If we do not receive any response body, return the default type.
                    if (_httpResponse.Body == null)
                    {
                        _responseBody = default(T);
                        return;
                    }

                    string bodyString = Encoding.UTF8.GetString(_httpResponse.Body);
                    // If we receive a body that is empty, same as above.
                    if (string.IsNullOrWhiteSpace(bodyString))
                    {
                        _responseBody = default(T);
                        return;
                    }

                    if (hasJSONBody) _responseBody = JSONParser.FromJson<T>(bodyString);
                }
                catch (NullReferenceException)
                {
                    // Only these two exception types are caught; any other exception propagates
                    // out of the constructor.
                    _responseBody = default(T);
                    _malformedJSON = true;
                    Log("Could not parse HTTP response to default Result", LogLevel.L3_Error);
                }
                catch (IndexOutOfRangeException)
                {
                    _responseBody = default(T);
                    _malformedJSON = true;
                    Log("Possible malformed JSON", LogLevel.L3_Error);
                }
            }
        }

        private void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug) => _context.Log(msg, logLevel, flowData: _flowData);

        /// <summary>
        /// Check if the HTTP-response contains: 
        /// - StatusCode 2XX or 0; 
        /// - No parsing errors on body; 
        /// - 'result' = 'OK'.
        /// </summary>
        public virtual bool IsSuccess()
        {
            if (_httpResponse == null) return false;
            if (_httpResponse.StatusCode < 200 || _httpResponse.StatusCode > 299) return false;
            // A missing body passes only for 204 or 205, or when no JSON was expected.
            if (_responseBody == null)
            {
                if (_httpResponse.StatusCode == 204 || _httpResponse.StatusCode == 205) return true;
                if (_hasJSONBody) return false;
            }
            if (_hasJSONBody)
            {
                // The result field must equal OK exactly, so a 200 whose result is "ERROR" fails.
                if (_responseBody.result == null || _responseBody.result != "OK") return false;
            }
            return true;
        }

        /// <summary>
        /// The deserialized body from the HTTP response.
        /// </summary>
        public T GetResponse()
        {
            return _responseBody;
        }

        /// <summary>
        /// Generate a Result object with error information from the body and HTTP response.
        /// </summary>
        public Result GetResultObject()
            => GetResultObject<Result>();

        /// <summary>
        /// Generate a Result object with error information from the body and HTTP response.
        /// </summary>
        public U GetResultObject<U>() where U : Result, new()
        {
            var result = new U();
            // A 204 whose body failed to parse has a null body and passes IsSuccess, but it still
            // fails here.
            result.Success = !_malformedJSON && IsSuccess();
            if (_responseBody != null && _responseBody.requestId != null)
            {
                result.RequestId = _responseBody.requestId;
            }
            if (!result.Success)
            {
                string bodyString = _httpResponse?.Body != null ? Encoding.UTF8.GetString(_httpResponse.Body) : null;
                // A missing parsed body, or one with a message field, gives the default errors. A
                // body without an error object is read in the old errorCode format. Otherwise the
                // v2 error object is used.
                Error error = _responseBody == null || _responseBody.message != null ? CreateDefaultErrors(bodyString) 
                    : (_responseBody.error == null ? ParseOldError(bodyString) : ParseV2Error(bodyString));
                
                result.Error = MapThirdPartyError(error);
            }

            return result;
        }

        /// <summary>
        /// Only NotAuthorized with subcategory RejectedByThirdParty is rebuilt, from the string
        /// names of its category and subcategory plus its details and raw text. Other errors pass
        /// through unchanged.
        /// </summary>
        private static Error MapThirdPartyError(Error error)
        {
            if (error.Category != Errors.BaseCategory.NotAuthorized 
                || !error.SubCategory.Equals(Errors.NotAuthorized.RejectedByThirdParty))
            {
                return error;
            }
            
            return new Error(error.Category.ToString(), error.SubCategory.ToString(), error.Details, error.Raw);
        }

        /// <summary>
        /// Checks run in order: an empty body gives NoResponseBody, then a parse failure gives
        /// MalformedJSON, and any other body goes whole to the body-only Error constructor.
        /// </summary>
        private Error CreateDefaultErrors(string bodyString)
        {
            // Create new error if HTTP body is null or empty
            if (string.IsNullOrEmpty(bodyString)) return new Error(Errors.InvalidNetworkResponse.NoResponseBody, "", bodyString);
            // Create new error if HTTP body is not JSON-encoded
            if (_malformedJSON) return new Error(Errors.InvalidNetworkResponse.MalformedJSON, "", bodyString);
            // Create new error if HTTP body is JSON-encoded but we don't know how to parse it
            return new Error(bodyString);
        }

        private Error ParseOldError(string bodyString)
        {
            // Details fall back to errorMessage when the body has none.
            return new Error(OldErrorToNewErrorMapper.Map(_responseBody.errorCode, _responseBody.errorMessage), _responseBody.details ?? _responseBody.errorMessage, bodyString);
        }

        private Error ParseV2Error(string bodyString)
        {
            // Hyphens are stripped, so a category sent as "a-b" becomes "ab".
            string category = _responseBody.error.category.Replace("-", "");
            string subCategory = _responseBody.error.subCategory.Replace("-", "");

            return new Error(category, subCategory, _responseBody.error.detail, bodyString);
        }
    }

    /// <summary>
    /// Non-generic form for bodies that need only the base fields.
    /// </summary>
    internal class PRILALIOResponseParser : PRILALIOResponseParser<HTTPBodyBase>
    {
        internal PRILALIOResponseParser(Context context, Response response, bool hasJSONBody = true, FlowData flowData = null)
            : base (context, response, hasJSONBody, flowData) { }
    }
}
