/*
 * Stand-in for the Unity engine (not the engine itself): UI components, events, the event system
 * and the scene manager. Nothing is drawn; the host prints the texts of active objects.
 */
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => listeners.Add(call);
		public void RemoveAllListeners() => listeners.Clear();

		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray()) call();
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public sealed class Text : Graphic
	{
		public string text = string.Empty;
	}

	public sealed class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public sealed class Button : MonoBehaviour
	{
		public sealed class ButtonClickedEvent : Events.UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public bool interactable = true;
	}
}

namespace UnityEngine.EventSystems
{
	public sealed class EventSystem : MonoBehaviour
	{
		/// <summary>
		/// One fixed instance made with new and on no object, so its gameObject is null, unlike
		/// Unity, where current is the scene's active event system.
		/// </summary>
		public static EventSystem current { get; } = new EventSystem();

		public GameObject currentSelectedGameObject;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName, false);

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			Engine.LoadScene(sceneName, true);
			return new AsyncOperation();
		}

		internal static void RaiseLoaded(string name)
		{
			if (sceneLoaded == null) return;
			foreach (Events.UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList()) {
				try { handler(new Scene { name = name }, LoadSceneMode.Single); }
				catch (System.Exception e) { Engine.LogException(e); }
			}
		}
	}
}

namespace UnityEngine.Networking
{
	/// <summary>Declared so that the namespace exists for a using directive; nothing calls it.</summary>
	public sealed class UnityWebRequest { }
}
