/*
 * Stand-in for the Unity engine (not the engine itself): plain 2D physics. A simulated,
 * non-kinematic body moves by its velocity each frame and slows to rest by a fixed friction.
 * No collisions are computed: the host or a test delivers contacts through Touch and Hit, to
 * the components of both objects. CircleCast sweeps a circle against the circle and box
 * colliders of active objects, triggers too, and skips a collider that holds the origin.
 */
using System;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }

	public sealed class Rigidbody2D : Component
	{
		public const float Friction = 2f, RestSpeed = 0.05f;

		public Vector2 velocity;
		public float mass = 1f;
		public bool isKinematic;
		public bool simulated = true;

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (isKinematic) return;
			// Force mode scales by Time.deltaTime of the calling frame here, unlike Unity, which
			// applies the force over its physics step.
			velocity += mode == ForceMode2D.Impulse ? force / mass : force * Time.deltaTime / mass;
		}

		internal void Simulate(float dt)
		{
			// No gravity acts here, unlike Unity, where a dynamic body also falls by its gravity
			// scale.
			if (!simulated || isKinematic) return;
			if (velocity == Vector2.zero) return;
			transform.position += (Vector3)(velocity * dt);
			velocity *= Math.Max(0f, 1f - Friction * dt);
			if (velocity.magnitude < RestSpeed) velocity = Vector2.zero;
		}
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		internal Vector2 Center => transform.TransformPoint(offset);
		internal abstract bool Holds(Vector2 p);

		/// <summary>Where a circle of radius r moving from o along the unit d first touches it.</summary>
		internal abstract bool Sweep(Vector2 o, float r, Vector2 d, out float t, out Vector2 point, out Vector2 normal);
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		float WorldRadius
		{
			get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
		}

		internal override bool Holds(Vector2 p) => (p - Center).magnitude <= WorldRadius;

		internal override bool Sweep(Vector2 o, float r, Vector2 d, out float t, out Vector2 point, out Vector2 normal)
		{
			Vector2 c = Center, f = o - c;
			float rc = WorldRadius, reach = r + rc;
			float b = Vector3.Dot(f, d), cc = Vector3.Dot(f, f) - reach * reach;
			t = 0f; point = normal = Vector2.zero;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			t = cc <= 0f ? 0f : -b - (float)Math.Sqrt(disc);
			if (t < 0f) return false;
			normal = (o + d * t - c).normalized;
			point = c + normal * rc;
			return true;
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		Vector2 Half
		{
			get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f); }
		}

		Vector2 ToLocal(Vector2 p) => Quaternion.Inverse(transform.rotation) * (Vector3)(p - Center);

		internal override bool Holds(Vector2 p)
		{
			Vector2 l = ToLocal(p), h = Half;
			return Math.Abs(l.x) <= h.x && Math.Abs(l.y) <= h.y;
		}

		internal override bool Sweep(Vector2 o, float r, Vector2 d, out float t, out Vector2 point, out Vector2 normal)
		{
			// A ray against the box grown by r; its corners are square, not rounded.
			Quaternion inv = Quaternion.Inverse(transform.rotation);
			Vector2 lo = ToLocal(o), ld = inv * (Vector3)d, h = Half + new Vector2(r, r);
			float tMin = 0f, tMax = float.PositiveInfinity;
			t = 0f; point = normal = Vector2.zero;
			for (int axis = 0; axis < 2; axis++) {
				float p = axis == 0 ? lo.x : lo.y, v = axis == 0 ? ld.x : ld.y, e = axis == 0 ? h.x : h.y;
				if (Math.Abs(v) < 1e-9f) {
					if (Math.Abs(p) > e) return false;
					continue;
				}
				float t1 = (-e - p) / v, t2 = (e - p) / v;
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
				if (tMin > tMax) return false;
			}
			t = tMin;
			Vector2 at = lo + ld * t, hb = Half;
			Vector2 near = new Vector2(Mathf.Clamp(at.x, -hb.x, hb.x), Mathf.Clamp(at.y, -hb.y, hb.y));
			point = (Vector2)(transform.rotation * (Vector3)near) + Center;
			normal = (transform.rotation * (Vector3)(at - near)).normalized;
			return true;
		}
	}

	public sealed class EdgeCollider2D : Collider2D
	{
		/// <summary>
		/// An edge collider never holds a point or gets hit here, and CircleCast skips it, unlike
		/// Unity, where casts hit edge colliders.
		/// </summary>
		internal override bool Holds(Vector2 p) => false;

		internal override bool Sweep(Vector2 o, float r, Vector2 d, out float t, out Vector2 point, out Vector2 normal)
		{
			t = 0f; point = normal = Vector2.zero;
			return false;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public Vector2 normal;
		public float distance;
	}

	public sealed class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 relativeVelocity { get; internal set; }
	}

	public static class Physics2D
	{
		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction)
		{
			// A miss leaves collider null, as in Unity, but distance at positive infinity instead
			// of zero.
			RaycastHit2D best = new RaycastHit2D { distance = float.PositiveInfinity };
			Vector2 d = direction.normalized;
			foreach (GameObject go in Engine.ActiveObjects())
				foreach (Component c in go.components) {
					if (!(c is Collider2D col) || !col.enabled || col is EdgeCollider2D || col.Holds(origin)) continue;
					if (col.Sweep(origin, radius, d, out float t, out Vector2 point, out Vector2 normal) && t < best.distance)
						best = new RaycastHit2D { collider = col, point = point, normal = normal, distance = t };
				}
			return best;
		}

		internal static void Simulate(float dt)
		{
			foreach (GameObject go in Engine.ActiveObjects())
				foreach (Component c in go.components.ToArray())
					if (c is Rigidbody2D rb) rb.Simulate(dt);
		}

		static Collider2D ColliderOf(GameObject go)
		{
			foreach (Component c in go.components)
				if (c is Collider2D col && col.enabled) return col;
			return null;
		}

		static Vector2 VelocityOf(GameObject go)
		{
			foreach (Component c in go.components)
				if (c is Rigidbody2D rb) return rb.velocity;
			return Vector2.zero;
		}

		/// <summary>Delivers a trigger contact (enter or exit) between two objects, to both.</summary>
		public static void Touch(GameObject a, GameObject b, bool enter)
		{
			string message = enter ? "OnTriggerEnter2D" : "OnTriggerExit2D";
			Collider2D ca = ColliderOf(a), cb = ColliderOf(b);
			foreach (Component c in a.components.ToArray()) if (c is MonoBehaviour) Engine.Send(c, message, cb);
			foreach (Component c in b.components.ToArray()) if (c is MonoBehaviour) Engine.Send(c, message, ca);
		}

		/// <summary>Delivers a collision between two objects, to both.</summary>
		public static void Hit(GameObject a, GameObject b)
		{
			Vector2 va = VelocityOf(a), vb = VelocityOf(b);
			// Each side gets the other object's first enabled collider, or null when it has none,
			// not the collider that made the contact, as Unity reports.
			Collision2D toA = new Collision2D { collider = ColliderOf(b), relativeVelocity = vb - va };
			Collision2D toB = new Collision2D { collider = ColliderOf(a), relativeVelocity = va - vb };
			foreach (Component c in a.components.ToArray()) if (c is MonoBehaviour) Engine.Send(c, "OnCollisionEnter2D", toA);
			foreach (Component c in b.components.ToArray()) if (c is MonoBehaviour) Engine.Send(c, "OnCollisionEnter2D", toB);
		}
	}
}
