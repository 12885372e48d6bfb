using System;
using System.Collections.Generic;
using System.Linq;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Network;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Util.Progress
{
    /// <summary>
    /// Base class for providing progress information for <see cref="IProceduralProgress"/>
    /// </summary>
    internal class ProgressControllerBase : IProgressController
    {
        #region IProgressController

        /// <inheritDoc />
        public event EventHandler<float>? ProgressChanged;

        #endregion IProgressController

        /// <inheritDoc />
        public string? Reference { get; protected set; }

        #region Methods

        /// <summary>
        /// Returns the total progress for this <see cref="IProceduralProgress"/>
        /// </summary>
        /// <returns>Float value representing progress between 0 and 100</returns>
        public virtual float GetTotalProgress()
        {
            // With no chunks registered there is nothing to measure, so progress reads as 0 rather
            // than dividing by zero.
            if (_subProgresses.Count == 0)
            {
                return 0f;
            }

            // Each chunk carries an equal share of the whole regardless of its size, e.g. three
            // chunks are worth a third each, so a 10-byte chunk at 100% adds 33.3 while a 1 GB
            // chunk at 50% adds 16.7.
            var chunkWorth = 100f / _subProgresses.Count;
            // Chunks with Max of zero are skipped to avoid dividing by zero, but they still count
            // in the divisor, so they hold the total below 100.
            var adjustedProgress = _subProgresses.Where(x => x.Max != 0)
                    .Sum(x => chunkWorth * ((float)x.Current / x.Max));
            // The reported value never goes down, even if a chunk's Current drops, so listeners
            // never see progress move backwards.
            _lastProgress = Math.Max(_lastProgress, adjustedProgress);
            return _lastProgress;
        }

        /// <summary>
        /// Each new chunk enlarges the divisor, so adding one after progress has started lowers the
        /// computed value; the latched maximum hides that drop.
        /// </summary>
        public ISubProgressChunk GetSubProcessChunk(ulong max)
        {
            var subProgress = new SubProgressChunk(max, OnProgressChanged);
            _subProgresses.Add(subProgress);
            return subProgress;
        }

        #endregion Methods

        #region Private

        private readonly List<ISubProgressChunk> _subProgresses = new List<ISubProgressChunk>();
        private float _lastProgress;

        /// <inheritDoc/>
        public virtual TransferStatus GetTransferStatus(
            ETransferType transferType = ETransferType.Download,
            ETransferServiceType serviceType = ETransferServiceType.NotSpecified,
            string? id = null)
        {
            var status = new TransferStatus(transferType, serviceType, id);
            // The transfer status is wrapped so its progress joins the total, but updates to it
            // raise no ProgressChanged event; they only show on the next recompute.
            AddSubProgressChunk(new TransferStatusToSubProgressChunk(status));
            return status;
        }

        /// <summary>
        /// Add a sub-progress chunk
        /// </summary>
        /// <param name="subProgressChunk"></param>
        protected void AddSubProgressChunk(ISubProgressChunk subProgressChunk)
        {
            _subProgresses.Add(subProgressChunk);
        }

        private void OnProgressChanged()
        {
            // Every recorded increment recomputes the total across all chunks and raises the
            // event, even if the value is unchanged.
            ProgressChanged?.Invoke(this, GetTotalProgress());
        }

        #endregion Private
    }
}
