/*
 * Describes one changelog entry of a mod: its version strings, an optional release date, details
 * text and size.
 */
using System;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class Change
    {
        public string   Version         { get; set; }
        public DateTime? ReleasedDate    { get; set; }
        public string   Details         { get; set; }
        public ulong    Size            { get; set; }
        public string   UserModVersion  { get; set; }
    }
}
