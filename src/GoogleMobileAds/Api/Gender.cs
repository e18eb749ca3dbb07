/*
 * Values for targeting an ad request by gender, with Unknown as zero.
 */
namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Gender-targeting options for a request.
    /// </summary>
    public enum Gender
    {
        Unknown = 0,

        Male = 1,

        Female = 2
    }
}
