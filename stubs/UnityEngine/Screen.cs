// Stand-in for UnityEngine's Screen (headless): a screen size the host can set (default 1920x1080).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }
}
