/*
 * Holds a profile's display name plus banned and developer flags, both false by default.
 */
namespace PRILALIO.SDK.Contracts.Service.Profile.Models
{
    public class UserProfile
    {
        public string               DisplayName         { get; set; }
        public bool                 IsBanned            { get; set; }
        public bool                 Developer { get; set; }
    }
}
