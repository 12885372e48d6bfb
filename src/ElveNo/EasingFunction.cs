/*
 * Easing signature mapping the current time, start and end values, and total duration to a float.
 */
namespace ElveNo
{
    public delegate float EasingFunction(float currTime, float startVal, float endVal, float totalDuration);
}
