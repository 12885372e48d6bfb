/*
 * Frame-rate options whose values equal the rate itself, with -1 meaning uncapped.
 */
namespace ElveNo
{
    public enum AOptionFPS
    {
        FPS30 = 30,
        FPS60 = 60,
        FPS120 = 120,
        FPS240 = 240,
        Uncapped = -1
    }
}
