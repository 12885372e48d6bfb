/*
 * Describes an outgoing HTTP request: a header list, a raw byte body, flow data and a timeout,
 * with string bodies encoded to bytes before storage.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Network.Models
{
    using PRILALIO.SDK.Contracts.Internal;
    using System.Text;

    public class Request
    {
        public List<Header> Headers;
        public byte[] Body;
        public FlowData FlowData;
        public int Timeout;

        public Request()
        {
            Headers = new List<Header>();
            Body = null;
            FlowData = null;
            Timeout = 0;
        }

        public void SetBody(byte[] body)
        {
            Body = body;
        }

        public void SetBody(string body, Encoding encoding = null)
        {
            // With no encoding given, the string is stored as UTF-8 bytes.
            SetBody(encoding == null ? Encoding.UTF8.GetBytes(body) : encoding.GetBytes(body));
        }
    }
}
