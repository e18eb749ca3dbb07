/*
 * Stand-in for the Unity engine (not the engine itself): the player loop. The host registers
 * scenes and prefabs as builders and calls Step once a frame; a frame is 1/60 s of Time.time.
 * A frame loads a scene asked for asynchronously, moves the physics bodies, calls Start and
 * Update, resumes coroutines, then ends: WaitForEndOfFrame coroutines and due Destroy calls.
 * Messages (Awake, Start, Update, OnEnable, OnTriggerEnter2D...) are found by name on the most
 * derived type that declares them. A script's exception is logged and the loop goes on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static int building;
		static string pendingScene;

		/// <summary>The objects without a parent, in the order they were made.</summary>
		public static GameObject[] Roots => roots.ToArray();

		/// <summary>Every exception a script threw, in order, for the host and tests to read.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		public static void RegisterScene(string name, Action builder) => scenes[name] = builder;
		public static void RegisterPrefab(string path, Func<GameObject> builder) => prefabs[path] = builder;

		internal static GameObject Prefab(string path)
		{
			if (!prefabs.TryGetValue(path, out Func<GameObject> builder)) return null;
			return new GameObject(path.Substring(path.LastIndexOf('/') + 1), true) { builder = builder };
		}

		/// <summary>Runs a builder with Awake and OnEnable held back, then wakes what it built.</summary>
		internal static GameObject Build(Func<GameObject> builder, Action<GameObject> place)
		{
			building++;
			GameObject go;
			try { go = builder(); place?.Invoke(go); }
			finally { building--; }
			if (building == 0) foreach (GameObject root in roots.ToArray()) Refresh(root);
			return go;
		}

		internal static IEnumerable<GameObject> ActiveObjects()
		{
			Stack<Transform> stack = new Stack<Transform>();
			for (int i = roots.Count - 1; i >= 0; i--) stack.Push(roots[i].transform);
			while (stack.Count > 0) {
				Transform t = stack.Pop();
				if (!t.gameObject.active || t.destroyed) continue;
				yield return t.gameObject;
				for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
			}
		}

		static List<MonoBehaviour> Behaviours(GameObject top)
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			Stack<Transform> stack = new Stack<Transform>();
			stack.Push(top.transform);
			while (stack.Count > 0) {
				Transform t = stack.Pop();
				foreach (Component c in t.gameObject.components)
					if (c is MonoBehaviour mb) list.Add(mb);
				for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
			}
			return list;
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in ActiveObjects())
				foreach (Component c in go.components)
					if (c is MonoBehaviour mb && mb.live) list.Add(mb);
			return list;
		}

		/// <summary>Brings the behaviours under an object up to date: Awake, OnEnable, OnDisable.</summary>
		internal static void Refresh(GameObject go)
		{
			if (building > 0 || go == null) return;
			foreach (MonoBehaviour mb in Behaviours(go)) {
				if (mb.destroyed) continue;
				bool active = mb.gameObject.activeInHierarchy;
				if (active && !mb.awoken) {
					mb.awoken = true;
					Send(mb, "Awake");
				}
				bool live = mb.gameObject.activeInHierarchy && mb.enabled && !mb.destroyed;
				if (live && !mb.live) {
					mb.live = true;
					Send(mb, "OnEnable");
				} else if (!live && mb.live) {
					mb.live = false;
					Send(mb, "OnDisable");
				}
				if (!mb.gameObject.activeInHierarchy) StopCoroutines(mb);
			}
		}

		internal static void Send(Component c, string message, params object[] args)
		{
			Type type = c.GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo method)) {
				for (Type k = type; method == null && k != typeof(MonoBehaviour) && k != null; k = k.BaseType)
					foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == message && m.GetParameters().Length == args.Length) { method = m; break; }
				messages[(type, message)] = method;
			}
			if (method == null) return;
			try { method.Invoke(c, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException); }
		}

		internal static void LogException(Exception e)
		{
			Errors.Add(e);
			Debug.Log("Exception: " + e);
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			destroyQueue.Add((obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go) {
				foreach (MonoBehaviour mb in Behaviours(go)) Retire(mb);
				Stack<Transform> stack = new Stack<Transform>();
				stack.Push(go.transform);
				while (stack.Count > 0) {
					Transform t = stack.Pop();
					t.gameObject.destroyed = true;
					foreach (Component c in t.gameObject.components) c.destroyed = true;
					foreach (Transform child in t.children) stack.Push(child);
				}
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				else roots.Remove(go);
			} else if (obj is Component c) {
				if (c is MonoBehaviour mb) Retire(mb);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			} else {
				obj.destroyed = true;
			}
		}

		static void Retire(MonoBehaviour mb)
		{
			if (mb.destroyed) return;
			StopCoroutines(mb);
			if (mb.live) { mb.live = false; Send(mb, "OnDisable"); }
			if (mb.awoken) Send(mb, "OnDestroy");
			mb.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy) {
				Debug.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == (object)owner) co.done = true;
		}

		static void Advance(Coroutine co)
		{
			while (!co.done) {
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { LogException(e); co.done = true; break; }
				if (co.done) break;
				if (!more) {
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.wait = top.Current;
				co.frame = Time.frameCount;
				if (co.wait is WaitForSeconds w) co.until = Time.time + w.seconds;
				break;
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			if (co.wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || Time.frameCount <= co.frame) return false;
			switch (co.wait) {
				case WaitForSeconds _: return Time.time >= co.until - 1e-4f;
				case CustomYieldInstruction c: return !c.keepWaiting;
				case Coroutine other: return other.done;
				// A yielded WaitForFixedUpdate falls to this default, like null, and resumes on
				// the next frame. In Unity it resumes after the next fixed physics step.
				default: return true;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
				if (Ready(co, endOfFrame)) Advance(co);
			}
			coroutines.RemoveAll(co => co.done);
		}

		internal static void LoadScene(string name, bool async)
		{
			if (async) { pendingScene = name; return; }
			foreach (GameObject root in roots.ToArray())
				if (!root.keep) DestroyNow(root);
			if (!scenes.TryGetValue(name, out Action builder)) throw new ArgumentException("Scene '" + name + "' is not registered");
			Build(() => { builder(); return null; }, null);
			SceneManager.RaiseLoaded(name);
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			Time.frameCount++;
			Time.time += Time.deltaTime;
			// What was destroyed between frames is gone before a scene loads, as at a frame's end.
			DestroyDue();
			if (pendingScene != null) {
				string name = pendingScene;
				pendingScene = null;
				LoadScene(name, false);
			}
			// Physics moves once a frame by deltaTime, and Step never sends FixedUpdate or
			// LateUpdate. Unity calls FixedUpdate at each fixed physics step and LateUpdate after
			// every Update pass.
			Physics2D.Simulate(Time.deltaTime);
			List<MonoBehaviour> live = LiveBehaviours();
			foreach (MonoBehaviour mb in live)
				if (mb.live && !mb.started) { mb.started = true; Send(mb, "Start"); }
			foreach (MonoBehaviour mb in live)
				if (mb.live && mb.started) Send(mb, "Update");
			RunCoroutines(false);
			RunCoroutines(true);
			DestroyDue();
			Input.EndFrame();
		}

		static void DestroyDue()
		{
			foreach (var entry in destroyQueue.ToArray())
				if (entry.due <= Time.time) { destroyQueue.Remove(entry); DestroyNow(entry.obj); }
		}

		/// <summary>Sends a message with its arguments to every live behaviour (OnApplicationPause...).</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (MonoBehaviour mb in LiveBehaviours()) Send(mb, message, args);
		}

		/// <summary>Destroys every object, kept ones too, and forgets pending work.</summary>
		public static void Reset()
		{
			foreach (GameObject root in roots.ToArray()) DestroyNow(root);
			coroutines.Clear();
			destroyQueue.Clear();
			pendingScene = null;
			Errors.Clear();
		}
	}

	public static class Time
	{
		public static float deltaTime => 1f / 60f;
		/// <summary>
		/// Unity smooths this value over recent frames. Here it always equals the fixed deltaTime
		/// of 1/60 s.
		/// </summary>
		public static float smoothDeltaTime => deltaTime;
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int frame;
		internal float until;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// Unity's CustomYieldInstruction implements IEnumerator, but this one does not. So Advance
	/// never pushes it as a nested routine, and Ready polls keepWaiting once each frame.
	/// </summary>
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	/// <summary>
	/// Unity's AsyncOperation has isDone, progress and allowSceneActivation, but this one has no
	/// members. When yielded, it goes to the default case in Ready and resumes on the next frame,
	/// whether or not anything it stands for has finished.
	/// </summary>
	public class AsyncOperation : YieldInstruction { }
}
