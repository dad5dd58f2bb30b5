/*
 * Outcomes of an ad-server request: Success, Fail, Timeout or NoInventory.
 */
namespace WelroRo.Remote
{
    internal enum HermesResponseCase
    {
        Success,
        Fail,
        Timeout,
        NoInventory,
    }
}
