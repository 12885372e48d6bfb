/*
 * Groups the cloud-save and key-value storage services as two properties, both with setters.
 */
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue;

namespace PRILALIO.SDK.Contracts.Service.DataStorage
{
    public interface IDataStorageService
    {
        ICloudSaveService CloudSave { get; set; }
        IKeyValueService KeyValue { get; set; }
    }
}
