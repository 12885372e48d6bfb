/*
 * Lists mod versions, each a ModVersionResult with a string id, an optional creation date and a
 * size; Versions stays null until assigned, unlike the list results here that start empty.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using System;
using System.Collections.Generic;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetModVersionsResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<ModVersionResult> Versions { get; set; }
    }
    public class ModVersionResult
    {
        public string Id { get; set; }
        public DateTime? CreatedDate { get; set; }
        public ulong Size { get; set; }
    }
}
