/*
 * Tracks the progress of one transfer: callers set the total size once, add byte counts as data is
 * processed, and read Progress as a fraction from 0 to 1. Start stamps the UTC start time, and
 * State, which begins as Ongoing, is the only property callers can assign directly.
 */
namespace PRILALIO.SDK.Network.Models
{
    using System;
    using PRILALIO.SDK.Contracts.Enums;
    using PRILALIO.SDK.Contracts.Network;

    public class TransferStatus : ITransferStatus
    {
        public ETransferType Type { get; }
        public ETransferServiceType ServiceType { get; }
        public ETransferState State { get; set; }
        public string Id { get; }
        public ulong ProcessedBytes { get; private set; }
        public ulong Size { get; private set; }
        public float Progress
        {
            get
            {
                var progress = 0f;
                // A Size of zero means the size is unset, so progress reads zero instead of
                // dividing by zero.
                if(Size > 0)
                {
                    // For example, 250 bytes processed of 1000 gives 0.25.
                    progress = (float) ProcessedBytes / Size;
                }

                // sets a maximum value on the ratio, this is to keep it safe in any environment
                if (progress < 0f)
                {
                    return 0f;
                }
                else if (progress > 1f)
                {
                    // Processed bytes beyond the declared size would push the ratio past 1, so it
                    // is capped.
                    return 1f;
                }
                
                return progress;
            }
        }

        public DateTime StartTime { get; private set; }

        public TransferStatus(ETransferType type, ETransferServiceType service, string id)
        {
            Type = type;
            ServiceType = service;
            State = ETransferState.Ongoing;
            Id = id;
            ProcessedBytes = 0;
        }

        public void Start()
        {
            StartTime = DateTime.UtcNow;
        }

        public void SetSize(ulong size)
        {
            // Because zero means unset, later calls are ignored; a call with size 0 leaves it open
            // to a later size.
            if (Size == 0)
            {
                // size should only be set once
                Size = size;
            }
        }

        public void AddToProcessedBytes(ulong add)
        {
            ProcessedBytes += add;
        }
    }
}
