/*
 * Free and total storage space, both in bytes as signed longs.
 */
namespace PRILALIO.SDK.Contracts.Service.Generic
{
    public interface IStorageInformation
    {
        long AvailableFreeBytes { get; }
        long TotalBytes { get; }
    }
}
