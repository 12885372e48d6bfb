/*
 * Deserialization model for a GraphQL response: data holds the typed result, and errors lists
 * reported errors, each with a message and string-valued extensions.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Util
{
    [Preserve]
    internal class GraphQLResponse<T> : HTTPBodyBase where T : class
    {
        [Preserve] public T data { get; set; }
        [Preserve] public List<GraphQLResponseError> errors { get; set; }    
    }

    [Preserve]
    internal class GraphQLResponseError
    {
        [Preserve] public string message;
        [Preserve] public Dictionary<string, string> extensions;
    }
}
