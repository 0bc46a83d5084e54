/*
 * Each value is its own frame rate, so casting to int gives 30 to 240; Unlimited is −1.
 */
namespace _Project.Develop.Runtime.Utilities.Settings
{
    public enum FrameRateLimit
    {
        FPS30 = 30,
        FPS60 = 60,
        FPS120 = 120,
        FPS144 = 144,
        FPS240 = 240,
        Unlimited = -1
    }
}
