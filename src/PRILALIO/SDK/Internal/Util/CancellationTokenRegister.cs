/*
 * Hands out cancellation tokens tagged with a registration type. Each token's source is kept in a
 * concurrent dictionary keyed by the token, so tokens can later be cancelled in bulk, either all
 * of one type or all at once. An entry stays in the dictionary until RemoveToken is called for it
 * or a bulk cancel reaches it.
 */
namespace PRILALIO.SDK.Internal.Util
{
    using Contracts.Logging;
    using Enums;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using Contracts.Internal;
    using Contracts.Enums;

    internal class CancellationTokenRegister : ICancellationTokenRegister
    {
        private readonly ILogger _logger;
        private ConcurrentDictionary<CancellationToken, CancellationTokenRegistration> _registrations = new ConcurrentDictionary<CancellationToken, CancellationTokenRegistration>();

        public CancellationTokenRegister(ILogger logger = null)
        {
            _logger = logger;
        }

        public CancellationToken GetToken(CancellationTokenRegistrationType type, FlowData flowData = null)
        {
            FlowData ctrFlowData = new FlowData(flowData);
            _logger?.Log($"[GetToken] Issuing a new cancellation token for type {type}", LogLevel.L0_Info, ctrFlowData);
            var cancellationTokenSource = new CancellationTokenSource();
            var registration = new CancellationTokenRegistration
            {
                RegistrationType = type,
                TokenSource = cancellationTokenSource,
            };
            // The key is the token of a freshly created source, and the stored source is what
            // PerformCancel later cancels.
            _registrations.TryAdd(cancellationTokenSource.Token, registration);
            return registration.TokenSource.Token;
        }

        public void RemoveToken(CancellationToken token)
        {
            _registrations.TryRemove(token, out var registration);
        }

        public void CancelAllTokensOfType(CancellationTokenRegistrationType type, FlowData flowData = null)
        {
            // ToList takes a snapshot, so PerformCancel can remove entries from the dictionary
            // while it walks the list.
            this.PerformCancel(_registrations.Values.Where(x => x.RegistrationType == type).ToList(), flowData);
        }

        public void CancelAllTokens(FlowData flowData = null)
        {
            PerformCancel(_registrations.Values.ToList(), flowData);
        }

        private void PerformCancel(System.Collections.Generic.List<CancellationTokenRegistration> registrations,
            FlowData flowData = null)
        {
            FlowData ctrFlowData = new FlowData(flowData);
            _logger?.Log($"[PerformCancel] About to cancel {registrations.Count} token registrations", LogLevel.L0_Info, ctrFlowData);
            foreach (var item in registrations)
            {
                try
                {
                    // An exception from Cancel is swallowed so the remaining registrations are
                    // still cancelled, and the finally step removes the entry whether or not
                    // Cancel threw.
                    item.TokenSource.Cancel();
                }
                catch { }
                finally
                {
                    this.RemoveToken(item.TokenSource.Token);
                }
            }
        }
    }
}
