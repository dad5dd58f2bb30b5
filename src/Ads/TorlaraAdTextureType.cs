/*
 * Marks whether an ad image is opaque or needs alpha; TorlaraAd.SetupShader uses it to pick the
 * shader family.
 */
namespace WelroRo.Ads
{
    internal enum TorlaraAdTextureType
    {
        Opaque,
        Transparent,
    }

}
