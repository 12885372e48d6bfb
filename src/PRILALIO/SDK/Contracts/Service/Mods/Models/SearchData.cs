/*
 * Holds mod search filters with lowercase-first names; nullable filters may be left null, while
 * sortBy and orderBy are plain enums, so when unset they take the enum's zero value.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class SearchData
    {
        public string? searchQuery { get; set; }
        public string? author { get; set; }
        public string? requiredVersion { get; set; }
        public List<string>? tags { get; set; }
        public int? page { get; set; }
        public int? pageSize { get; set; }
        public SortMethod sortBy { get; set; }
        public SearchOrder orderBy { get; set; }
        public bool? onlyModsByMe { get; set; }
        public List<ModState> states { get; set; }
    }
}
