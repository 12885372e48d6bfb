/*
 * Pairs a screenshot's full image with its thumbnail, both as strings.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class Screenshot
    {
        public string Image                             { get; set; }
        public string Thumbnail                         { get; set; }
    }
}
