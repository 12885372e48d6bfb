using System.Collections.Generic;
using System.Text;

namespace PRILALIO.SDK.Network.Models
{
    public class Response
    {
        public Dictionary<string, string> Headers;
        public byte[] Body;
        public int StatusCode;

        /// <summary>
        /// StatusCode stays -1 until a reply sets it.
        /// </summary>
        public Response()
        {
            Headers = new Dictionary<string, string>();
            Body = new byte[1]; // don't start out at null because if we don't get a valid response we'll try to access the empty body when trying to respond
            StatusCode = -1; // initialize to a proper error value
        }

        /// <summary>
        /// Without a status code the response gets 418, so callers can tell it apart from a real
        /// reply; Body is the UTF-8 bytes of errorBody.
        /// </summary>
        public static Response CreateErrorResponse(string errorBody, int? statusCode = null)
        {
            var response = new Response();
            response.StatusCode = statusCode ?? 418; // 418 => I'am a teapot, should not be used, test IP error code
            response.Headers = new Dictionary<string, string>();
            response.Body = Encoding.UTF8.GetBytes(errorBody);
            return response;
        }
    }
}
