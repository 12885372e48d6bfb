/*
 * Plain record pairing an achievement ID with a platform completion flag.
 */
namespace ElveNo
{
    public class AAchievementStatus
    {
        public string ID;
        public bool CompletedOnPlatform;
    }
}
