/*
 * Labels the connectivity condition: unknown, offline, or high or low bandwidth.
 */
namespace WelroRo.Core
{
    internal enum TorlaraMode
    {
        Unknown,
        Offline,
        HighBandwidth,
        LowBandwidth,
    }
}
