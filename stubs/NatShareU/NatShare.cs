/*
 * Stand-in for the NatShare plugin (the device's share sheet, not rebuilt): sharing logs the
 * message and the image's size, then calls back. It is compiled with the game, beside the
 * ShareCallback that src/NatShareU/ShareDialog.cs declares.
 */
using UnityEngine;

namespace NatShareU
{
	public static class NatShare
	{
		public static void ShareImage(Texture2D image, string message, ShareCallback callback)
		{
			Debug.Log("NatShare: " + image.width + "x" + image.height + " image, message: " + message);
			if (callback != null) callback();
		}
	}
}
