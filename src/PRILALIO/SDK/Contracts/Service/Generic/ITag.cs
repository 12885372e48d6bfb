/*
 * A tag that pairs an id with a separate display name.
 */
namespace PRILALIO.SDK.Contracts.Service.Generic
{
    public interface ITag
    {
        string Id { get; }
        string DisplayName { get; }
    }
}
