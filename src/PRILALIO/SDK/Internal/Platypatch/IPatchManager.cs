/*
 * Lists the operations of one patch (its factory takes a zip path) and applies them under a target
 * root together with a folder manifest. Because it is IDisposable, it needs disposing after use.
 */
using System;
using System.Threading.Tasks;

using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Util.Progress;
using PRILALIO.SDK.Internal.Platypatch.Models;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IPatchManager : IDisposable
    {
        Task<PatchOperation[]> GetOperations(FlowData flowData = default);
        Task<Result> ApplyOperations(PatchOperation[] operations, FolderManifest manifest, string targetAbsoluteRoot, IProgressController progressController = null, FlowData flowData = default);
    }
}
