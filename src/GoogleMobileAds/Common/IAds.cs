/*
 * Declares the contracts a platform ad client fulfils. One contract loads an ad from an AdRequest
 * and reports success or failure through events. The other exposes a loaded custom native
 * template's text and image assets and reports clicks and impressions.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    // An interface that presents a background for loading ads including
    // sending ad requests, handling the various methods, providing callbacks,
    // and return information about the ad status.
    public interface IAdLoaderClient
    {
        // Sends a request ot the backend to load an ad.
        void LoadAd(AdRequest request);

        /// <summary>
        /// Raised when a LoadAd request fails.
        /// </summary>
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        // CustomNativeTemplateAds

        // Raised when the ad has finished loading.
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;
    }

    // An interface presenting a client interface for the Custom Native Ad
    // format.
    public interface ICustomNativeTemplateClient
    {
        string GetTemplateId();

        /// <summary>
        /// Returns the raw image bytes stored under the given asset key.
        /// </summary>
        byte[] GetImageByteArray(string key);

        List<string> GetAvailableAssetNames();

        string GetText(string key);

        // Perform the click.
        void PerformClick(string assetName);

        // Indicate that an impression event occurred.
        void RecordImpression();
    }
}
