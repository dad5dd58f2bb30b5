/*
 * Names the stages an ad display can report: querying, caching and cached.
 */
namespace WelroRo.Display
{
    internal enum TorlaraAdDisplayStatus
    {
        Querying,
        Caching,
        Cached,
    }
}
