/*
 * Caches achievement images along with an ETag, through calls to initialise, read the cached image
 * data, store the ETag, and store images from a server string.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Internal.Service.Achievements.Models;

namespace PRILALIO.SDK.Internal.Service.Achievements
{
    internal interface IAchievementsImageCache
    {
        Task Init();

        Task<IAchievementsImageData> GetAchievementsImageData();

        /// <summary>
        /// Returns an update over the metadata data type rather than the image data type that
        /// SetImages returns.
        /// </summary>
        Task<UpdateResult<IAchievementsMetadataData>> SetImageDataEtag(string etag);

        Task<UpdateResult<IAchievementsImageData>> SetImages(string serverData);
    }
}
