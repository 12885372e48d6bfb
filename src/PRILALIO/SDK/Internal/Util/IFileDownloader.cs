/*
 * Declares one async download from a remote URL to an absolute local path. Progress can be
 * reported through a TransferStatus, and the download can be stopped with a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Util;


[Preserve]
internal interface IFileDownloader
{
    Task<Result> PerformDownload(string remoteUrl, string localAbsolutePath, TransferStatus? downloadTransfer = null, FlowData? flowData = null, bool doNotSetTransferStateToSuccessful = false, CancellationToken cancellationToken = default);
}
