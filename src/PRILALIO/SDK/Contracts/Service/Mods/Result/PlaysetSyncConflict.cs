/*
 * Describes a sync clash between an online and a local playset, each given by id, name and a
 * non-nullable updated date.
 */
using System;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    public class PlaysetSyncConflict
    {
        public PlaysetSyncConflictMetadata OnlinePlayset { get; set; }
        public PlaysetSyncConflictMetadata LocalPlayset { get; set; }
    }
    public class PlaysetSyncConflictMetadata
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
