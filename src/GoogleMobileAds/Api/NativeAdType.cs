/*
 * Lists the native ad formats, with CustomTemplate as the only member.
 */
namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Native ad types supported by the Unity plugin.
    /// </summary>
    public enum NativeAdType
    {
        CustomTemplate
    }
}
