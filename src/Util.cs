/*
 * Shared helpers: UI coroutines (fade, scale, delayed call), images saved as PNG files, assets
 * from Resources, the saved user and config in PlayerPrefs, number and vector formatting for the
 * network streams (invariant culture, ':' between the parts) and platform checks.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class Util
{
	public const string CONFIG_KEY = "Config";
	private const string USER_KEY = "CurrentUser";
	private const char SEP = ':';

	/// <summary>
	/// Each frame lerps from the current alpha, not the starting one, with a fraction t *
	/// speedMultiplier that grows over time, so the fade speeds up. With speed 2 at 0.1 s per frame
	/// it covers 20%, then 40%, then 60% of the remaining gap. It stops within 0.01 of the target
	/// and then snaps to it.
	/// </summary>
	public static IEnumerator FadeCg(CanvasGroup cg, float alpha, float speedMultiplier)
	{
		float t = 0f;
		while (Mathf.Abs(cg.alpha - alpha) > 0.01f)
		{
			t += Time.deltaTime;
			cg.alpha = Mathf.Lerp(cg.alpha, alpha, t * speedMultiplier);
			yield return null;
		}
		cg.alpha = alpha;
	}

	/// <summary>
	/// Same growing-fraction lerp as FadeCg. The distance test comes before the yield, so a scale
	/// already within 0.1 snaps and calls back in the first frame. The callback always gets true.
	/// </summary>
	public static IEnumerator AnimateScale(Transform trn, Vector3 scl, float speedMultiplier, Action<bool> callback)
	{
		float t = 0f;
		while (true)
		{
			t += Time.deltaTime;
			trn.localScale = Vector3.Lerp(trn.localScale, scl, t * speedMultiplier);
			if (Vector3.Distance(trn.localScale, scl) < 0.1f)
			{
				break;
			}
			yield return null;
		}
		trn.localScale = scl;
		callback(true);
	}

	public static IEnumerator WaitAndExecute(float delay, Action<bool> callback)
	{
		// WaitForSeconds counts scaled time, so Time.timeScale stretches or shortens the delay.
		yield return new WaitForSeconds(delay);
		callback(true);
	}

	//returns null when there is no image at the path
	public static Sprite LoadImage(string path)
	{
		if (!File.Exists(path))
		{
			return null;
		}
		// The 2x2 size only fills the constructor; LoadImage resizes the texture to the decoded
		// image.
		Texture2D tex = new Texture2D(2, 2);
		tex.LoadImage(File.ReadAllBytes(path));
		// The pivot is the centre of the full texture.
		return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
	}

	public static Sprite SaveImage(Texture2D tex, string path)
	{
		// CreateDirectory also makes missing parent folders and does nothing when the folder
		// exists, so the write below always has a folder.
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, tex.EncodeToPNG());
		return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
	}

	public static Sprite LoadSprite(string path)
	{
		return Resources.Load<Sprite>(path);
	}

	public static AudioClip LoadAudioClip(string path)
	{
		return Resources.Load<AudioClip>(path);
	}

	public static bool isNetworkReachable()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	public static void SaveCurrentUser(User user)
	{
		PlayerPrefs.SetString(USER_KEY, user.Serialized());
	}

	//an empty user, with an empty id, when nobody has logged in
	public static User GetCurrentUser()
	{
		if (!PlayerPrefs.HasKey(USER_KEY))
		{
			// HomeScreenController.Start treats this empty id as no one logged in and opens the
			// login screen.
			return new User() { id = string.Empty };
		}
		return new User(PlayerPrefs.GetString(USER_KEY));
	}

	public static Config GetConfig()
	{
		if (!PlayerPrefs.HasKey(CONFIG_KEY))
		{
			// Without a saved config, the Config defaults apply; FetchInfos saves the data string
			// of the config answer under CONFIG_KEY.
			return new Config();
		}
		return JsonConvert.DeserializeObject<Config>(PlayerPrefs.GetString(CONFIG_KEY));
	}

	public static string FormatNumber(int number)
	{
		// Invariant "N0" groups thousands with commas and drops decimals: 1234567 gives
		// "1,234,567".
		return number.ToString("N0", CultureInfo.InvariantCulture);
	}

	//cuts the value to the given number of decimals
	public static float Truncate(float value, int digits)
	{
		// The cut is toward zero: 1.239 with 2 digits gives factor 100, 123.9 truncates to 123,
		// result 1.23; -1.239 gives -1.23.
		double factor = Math.Pow(10, digits);
		return (float)(Math.Truncate(value * factor) / factor);
	}

	public static string Vector2ToString(Vector2 v)
	{
		// The invariant culture always writes '.' as the decimal point, so ':' is the only
		// separator: (1.5, -2) gives "1.5:-2".
		return string.Join(SEP, v.x.ToString(CultureInfo.InvariantCulture), v.y.ToString(CultureInfo.InvariantCulture));
	}

	public static string Vector3ToString(Vector3 v)
	{
		return string.Join(SEP, v.x.ToString(CultureInfo.InvariantCulture), v.y.ToString(CultureInfo.InvariantCulture), v.z.ToString(CultureInfo.InvariantCulture));
	}

	public static Vector2 StringToVector2(string s)
	{
		// Parts beyond the second are ignored; fewer parts throw IndexOutOfRangeException and a
		// bad number throws FormatException.
		string[] parts = s.Split(SEP);
		return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
	}

	public static Vector3 StringToVector3(string s)
	{
		string[] parts = s.Split(SEP);
		return new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
	}

	public static bool IntToBool(int i)
	{
		// Any nonzero value counts as true, not only 1.
		return i != 0;
	}

	public static bool isMobile()
	{
		return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
	}

	public static bool isAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}
}
