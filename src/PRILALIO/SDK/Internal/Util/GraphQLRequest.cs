/*
 * Request body for a GraphQL call: the query text, an operation name and string-valued variables.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Util
{
    [Preserve] 
    internal class GraphQLRequest
    {
        [Preserve] public string query { get; set; }
        [Preserve] public string operationName { get; set; }
        [Preserve] public Dictionary<string, string> variables { get; set; }
    }
}
