/*
 * Write side of per-machine cached state, which records a document title as viewed.
 */
using PRILALIO.SDK.Internal.Cache.Models;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface IMachineCommand 
    {
        Task<UpdateResult<IMachineData>> AddViewedDocument(string title);
    }
}
