/*
 * Stand-in for the Unity engine (not the engine itself): camera, screen, sprites, textures,
 * audio and assets. Nothing is drawn or played. Resources.Load gives blank placeholder sprites
 * and clips, and the prefab registered under a path; a texture keeps the PNG bytes it was given.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// A fixed portrait size, unlike Unity, which reports the window or display.
		/// </summary>
		public static int width => 1080;
		public static int height => 1920;
	}

	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		public static Camera main
		{
			get {
				foreach (GameObject go in Engine.ActiveObjects())
					if (go.tag == "MainCamera")
						foreach (Component c in go.components)
							if (c is Camera cam) return cam;
				return null;
			}
		}

		Vector2 HalfSize => new Vector2(orthographicSize * Screen.width / Screen.height, orthographicSize);

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector2 h = HalfSize;
			Vector3 local = new Vector3((p.x / Screen.width * 2f - 1f) * h.x, (p.y / Screen.height * 2f - 1f) * h.y, p.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector2 h = HalfSize;
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3((local.x / h.x + 1f) / 2f * Screen.width, (local.y / h.y + 1f) / 2f * Screen.height, local.z);
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public enum TextureFormat { RGB24 }

	public sealed class Texture2D : Texture
	{
		byte[] png;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

		/// <summary>Keeps the bytes and reads the size from a PNG header; false when they are no PNG.</summary>
		public bool LoadImage(byte[] data)
		{
			// JPG data is refused here, unlike Unity, which loads PNG or JPG.
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			png = data;
			width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
			height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			return true;
		}

		/// <summary>
		/// ReadPixels and Apply do nothing, so this gives only the loaded bytes, or none, where
		/// Unity encodes the texture's pixels.
		/// </summary>
		public byte[] EncodeToPNG() => png ?? new byte[0];
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public sealed class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
	}

	public sealed class AudioClip : Object { }

	public sealed class SpriteRenderer : Component
	{
		public Sprite sprite;
		public Color color = Color.white;
		public int sortingOrder;
		public Vector2 size = Vector2.one;
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool playOnAwake = true;
		public bool loop;

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
	}

	public static class Resources
	{
		public static Object Load(string path, Type type)
		{
			if (type == typeof(GameObject)) return Engine.Prefab(path);
			// Any type other than GameObject and Sprite gets an AudioClip, so Load<T> of another
			// type fails its cast, where Unity gives null.
			return type == typeof(Sprite) ? new Sprite { name = path } : new AudioClip { name = path };
		}

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static T[] LoadAll<T>(string path) where T : Object => new T[] { Load<T>(path) };
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (typeof(Debug)) Console.WriteLine(text);
			Application.RaiseLog(text, LogType.Log);
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}
}
