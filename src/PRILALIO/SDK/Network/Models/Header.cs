/*
 * A single name-value header pair, collected in a list by Request.
 */
namespace PRILALIO.SDK.Network.Models
{
    public class Header
    {
        public string Key;
        public string Value;
    }
}
