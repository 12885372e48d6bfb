/*
 * Groups a key-value service and a cloud-save service under one service registered as
 * "DataStorage", building both from the same context when constructed.
 */
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Service.DataStorage;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue;
using PRILALIO.SDK.Internal.Service.DataStorage.CloudSave;
using PRILALIO.SDK.Internal.Service.DataStorage.KeyValue;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Service.DataStorage
{
    /// <summary>
    /// Data Storage Service.
    /// </summary>
    internal class DataStorageService : InternalService, IDataStorageService
    {
        /// <summary>
        /// Public setter, so a caller can swap in another key-value implementation after
        /// construction.
        /// </summary>
        public IKeyValueService KeyValue { get; set; }

        public ICloudSaveService CloudSave { get; set; }

        public DataStorageService(Context context, IPathFactory pathFactory) :
            base("DataStorage", context)
        {
            KeyValue = new KeyValueService(context);
            // Only cloud save receives the path factory.
            CloudSave = new CloudSaveService(context, pathFactory);
        }
    }
}
