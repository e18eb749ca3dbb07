/*
 * Stand-in for the Unity engine (not the engine itself): objects, components and transforms.
 * Scenes are not written, so a missing scene object is a blank placeholder made on lookup:
 * Transform.Find makes an empty child when none has that name, GetChild makes empty children up
 * to the index, and GetComponent<T> adds T when the object has none. GameObject.Find and
 * FindObjectOfType only find.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static long made;
		internal readonly long serial = ++made;
		string objectName;
		internal bool destroyed;

		public virtual string name { get => objectName; set => objectName = value; }

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		/// <summary>
		/// Equals is plain reference equality here, so a destroyed object is not Equals(null),
		/// unlike Unity, where Equals compares as == does and a destroyed object equals null.
		/// </summary>
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			// Only a GameObject can be cloned here, and the clone is made by Engine.Build from the
			// prefab's builder rather than copied from the prefab's current state; Unity also
			// clones a component passed in, together with its object.
			GameObject prefab = (GameObject)original;
			return Engine.Build(prefab.builder, go => {
				go.name = prefab.name + "(Clone)";
				go.transform.position = position;
				go.transform.rotation = rotation;
			});
		}

		public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);

		public static void DontDestroyOnLoad(Object target)
		{
			// Climbs to the root and marks it, so a child keeps its whole tree, unlike Unity,
			// which applies this only to root objects and warns for others.
			Transform t = target is GameObject go ? go.transform : ((Component)target).transform;
			while (t.parent != null) t = t.parent;
			t.gameObject.keep = true;
		}

		// Unity leaves the order open; this gives the newest, as the game expects of the popups it spawns.
		public static Object FindObjectOfType(Type type)
		{
			Component found = null;
			foreach (GameObject go in Engine.ActiveObjects())
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed && (found is null || c.serial > found.serial)) found = c;
			return found;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool keep;
		internal Func<GameObject> builder;

		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool detached)
		{
			this.name = name;
			// Every object gets a RectTransform here, unlike Unity, where a plain GameObject gets
			// a Transform.
			transform = new RectTransform();
			Attach(transform);
			if (!detached) Engine.roots.Add(this);
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			Engine.Refresh(this);
		}

		void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			Engine.Refresh(this);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) return null;
			return AddComponent(type);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/')) {
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject root in Engine.roots.ToArray()) {
					if (root.name != parts[0] || !root.activeInHierarchy) continue;
					Transform t = root.transform;
					for (int i = 1; i < parts.Length && t != null; i++) t = t.FindChild(parts[i]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Engine.ActiveObjects())
				if (go.name == name) return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.ActiveObjects())
				if (go.tag == tag) found.Add(go);
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set { isEnabled = value; Engine.Refresh(gameObject); }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, live;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		public void StopAllCoroutines() => Engine.StopCoroutines(this);
	}

	public class Transform : Component
	{
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;
		Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();

		public bool hasChanged;

		public Transform parent { get => parentT; set => SetParent(value); }
		public int childCount => children.Count;

		public Vector3 localPosition { get => localPos; set { localPos = value; hasChanged = true; } }
		public Quaternion localRotation { get => localRot; set { localRot = value; hasChanged = true; } }
		public Vector3 localScale { get => localScl; set { localScl = value; hasChanged = true; } }

		public Vector3 position
		{
			get => parentT == null ? localPos : parentT.TransformPoint(localPos);
			set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentT == null ? localRot : parentT.rotation * localRot;
			set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localPos + localRot * Vector3.Scale(localScl, p);
			return parentT == null ? local : parentT.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentT != null) p = parentT.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
		}

		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public void Rotate(Vector3 eulers) => localRotation = localRot * Quaternion.Euler(eulers);

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			Vector3 pos = position, scl = lossyScale;
			Quaternion rot = rotation;
			if (parentT != null) parentT.children.Remove(this);
			else Engine.roots.Remove(gameObject);
			parentT = p;
			if (p != null) p.children.Add(this);
			else Engine.roots.Add(gameObject);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(scl.x, ps.x), Div(scl.y, ps.y), Div(scl.z, ps.z));
			}
			Engine.Refresh(gameObject);
		}

		internal Transform FindChild(string n)
		{
			foreach (Transform c in children)
				if (c.name == n && !c.destroyed) return c;
			return null;
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
				t = t.FindChild(part) ?? Placeholder(t, part);
			return t;
		}

		public Transform GetChild(int index)
		{
			while (children.Count <= index) Placeholder(this, "GameObject");
			return children[index];
		}

		static Transform Placeholder(Transform parent, string n)
		{
			GameObject go = new GameObject(n);
			go.transform.SetParent(parent, false);
			return go.transform;
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta, anchorMin, anchorMax;

		public Vector2 anchoredPosition
		{
			// This is just the x and y of localPosition here, and the anchors and sizeDelta play
			// no part, unlike Unity, which measures it from the anchors.
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}
	}
}
