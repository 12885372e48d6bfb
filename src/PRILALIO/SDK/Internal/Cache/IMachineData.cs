/*
 * Read side of per-machine cached state, listing the viewed document titles.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface IMachineData
    {
        List<string> ViewedDocuments { get; }
    }
}
