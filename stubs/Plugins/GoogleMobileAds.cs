/*
 * Stand-in for the Google Mobile Ads plugin (an ad service, not rebuilt): the types that
 * GoogleMobileAds/Common/IAds.cs names. Nothing loads or shows an ad.
 */
using System;

namespace GoogleMobileAds.Api
{
	public sealed class AdRequest { }

	public sealed class AdFailedToLoadEventArgs : EventArgs { }

	public sealed class CustomNativeEventArgs : EventArgs { }
}
