// Stands in for Unity's physics (Rigidbody, Collider, Physics, Collision): each fixed step moves the non-kinematic bodies
// by their velocity and angular velocity (forces by ForceMode and mass; drag scales velocity by 1 - drag * dt), finds
// the enabled sphere and box colliders (a box by its bounds) that overlap where one holds a Rigidbody, and sends the
// trigger or collision enter/stay/exit messages; the ray, sphere and overlap queries test the same shapes by layer mask.
// No gravity, friction, bounce or push-apart: bodies pass through each other and report the contact.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1 }
	[Flags] public enum RigidbodyConstraints { FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotation = 112 }
	public partial class Rigidbody : Component
	{
		Vector3 m_force, m_torque;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public bool isKinematic { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		// Force is applied over the next step (F * dt), Impulse at once; both are held until that step.
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { m_force += mode == ForceMode.Impulse ? force / Time.fixedDeltaTime : force; }
		public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(rotation * new Vector3(x, y, z), mode); }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { m_torque += mode == ForceMode.Impulse ? torque / Time.fixedDeltaTime : torque; }
		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(rotation * new Vector3(x, y, z), mode); }
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		internal void Step(float dt)
		{
			Vector3 f = m_force * dt, t = m_torque * dt;
			m_force = m_torque = Vector3.zero;
			if (isKinematic) return;
			float m = mass > 0f ? mass : 1f;
			// Inertia of a solid sphere of the body's own sphere collider (radius 1 without one); Unity's default angular
			// drag (0.05) and turn-rate cap (7 rad/s).
			SphereCollider s = GetComponent<SphereCollider>();
			float r = s != null ? s.WorldRadius : 1f, inertia = Mathf.Max(0.4f * m * r * r, 1e-6f);
			Vector3 v = (velocity + f / m) * Mathf.Max(0f, 1f - drag * dt), w = (angularVelocity + t / inertia) * Mathf.Max(0f, 1f - 0.05f * dt);
			if (w.sqrMagnitude > 49f) w = w.normalized * 7f;
			int k = (int)constraints;
			for (int i = 0; i < 3; i++) { if ((k & (2 << i)) != 0) v[i] = 0f; if ((k & (16 << i)) != 0) w[i] = 0f; }
			velocity = v; angularVelocity = w;
			if (v != Vector3.zero) transform.position += v * dt;
			if (w != Vector3.zero) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
		}
	}

	public partial class Collider : Component
	{
		internal readonly HashSet<Collider> m_ignored = new HashSet<Collider>();
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		// The body on this object or the nearest parent: its colliders move with it and never touch each other.
		public Rigidbody attachedRigidbody { get { for (Transform t = transform; t != null; t = t.parent) { Rigidbody b = t.GetComponent<Rigidbody>(); if (b != null) return b; } return null; } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Physics.Hit(this, ray.origin, ray.direction, 0f, maxDistance, false, out hitInfo); }
		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

		// The shape: a box collider's bounds, a sphere collider's sphere; other colliders have none and touch nothing.
		internal virtual bool HasShape { get { return false; } }
		internal bool Live { get { return Alive(this) && enabled && HasShape && gameObject.activeInHierarchy; } }
		// The point of the shape nearest p (p itself when inside).
		internal virtual Vector3 Closest(Vector3 p) { return bounds.ClosestPoint(p); }
		// How far along the unit direction d from o a sphere of radius r first touches the shape: below 0 never, 0 from inside.
		internal virtual float Cast(Vector3 o, Vector3 d, float r)
		{
			Vector3 lo = bounds.min - Vector3.one * r, hi = bounds.max + Vector3.one * r;
			float near = 0f, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-8f) { if (o[i] < lo[i] || o[i] > hi[i]) return -1f; continue; }
				float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
				near = Mathf.Max(near, Mathf.Min(a, b)); far = Mathf.Min(far, Mathf.Max(a, b));
			}
			return near <= far ? near : -1f;
		}
	}
	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override bool HasShape { get { return true; } }
		// The world box that holds the scaled, turned box.
		public override Bounds bounds
		{
			get
			{
				Vector3 e = Vector3.Scale(size * 0.5f, transform.lossyScale), h = Vector3.zero;
				Quaternion q = transform.rotation;
				for (int i = 0; i < 3; i++) { Vector3 a = Vector3.zero; a[i] = e[i]; a = q * a; h += new Vector3(Mathf.Abs(a.x), Mathf.Abs(a.y), Mathf.Abs(a.z)); }
				return new Bounds(transform.TransformPoint(center), h * 2f);
			}
		}
	}
	public partial class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override bool HasShape { get { return true; } }
		internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius)); } }
		internal override Vector3 Closest(Vector3 p)
		{
			Vector3 c = transform.TransformPoint(center), d = p - c;
			float r = WorldRadius;
			return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
		}
		internal override float Cast(Vector3 o, Vector3 d, float r)
		{
			Vector3 m = o - transform.TransformPoint(center);
			float R = WorldRadius + r, b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - R * R;
			if (c <= 0f) return 0f;
			if (b > 0f || b * b < c) return -1f;
			return -b - Mathf.Sqrt(b * b - c);
		}
	}
	public partial class CharacterController : Collider
	{
		public bool SimpleMove(Vector3 speed) { transform.position += speed * Time.deltaTime; return false; }
	}
	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
	public partial struct ContactPoint { public Vector3 point { get; set; } }
	// What one side of a contact is told of the other: its collider and body, their relative velocity, the contact point.
	public partial class Collision
	{
		public Collider collider { get; set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public GameObject gameObject { get { Rigidbody b = rigidbody; return b != null ? b.gameObject : collider != null ? collider.gameObject : null; } }
		public Vector3 relativeVelocity { get; set; }
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
	}

	public sealed partial class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;
		// A collider's shape for one step: its bounds, and a sphere's centre and radius (-1 for a box).
		sealed class Shape { internal Collider c; internal Rigidbody body; internal Vector3 min, max, center; internal float radius; }
		// Boxes overlap where their bounds meet (tested before this); a sphere where the other shape comes within its radius.
		static bool Overlap(Shape x, Shape y)
		{
			if (x.radius < 0f) { Shape t = x; x = y; y = t; }
			if (x.radius < 0f) return true;
			Vector3 p = y.radius < 0f ? Vector3.Max(y.min, Vector3.Min(y.max, x.center)) : y.center;
			float r = x.radius + Mathf.Max(y.radius, 0f);
			return (p - x.center).sqrMagnitude <= r * r;
		}
		// The pairs touching after the last step: true for a trigger contact.
		static Dictionary<(Collider, Collider), bool> s_contacts = new Dictionary<(Collider, Collider), bool>();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return First(Cast(origin, direction, 0f, maxDistance, layerMask, false), out hitInfo); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, false).ToArray(); }
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) { return Cast(start, end - start, 0f, (end - start).magnitude, layerMask, false).Count > 0; }
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return First(Cast(origin, direction, radius, maxDistance, layerMask, false), out hitInfo); }
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask); }
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return Cast(origin, direction, radius, maxDistance, layerMask, true).ToArray(); }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Colliders()) if (InMask(c, layerMask) && (c.Closest(position) - position).sqrMagnitude <= radius * radius) found.Add(c);
			return found.ToArray();
		}
		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) { return OverlapSphere(position, radius, layerMask).Length > 0; }
		public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
		{
			if (ignore) { a.m_ignored.Add(b); b.m_ignored.Add(a); }
			else { a.m_ignored.Remove(b); b.m_ignored.Remove(a); }
		}

		static bool InMask(Collider c, int mask) { return (mask & (1 << c.gameObject.layer)) != 0; }
		static List<Collider> Colliders()
		{
			List<Collider> l = new List<Collider>();
			foreach (GameObject go in EngineDriver.AllObjects())
				foreach (Component c in go.m_components) if (c is Collider col && col.Live) l.Add(col);
			return l;
		}
		static bool First(List<RaycastHit> hits, out RaycastHit hit) { hit = hits.Count > 0 ? hits[0] : new RaycastHit(); return hits.Count > 0; }
		// A ray (radius 0) or sphere swept along direction, nearest first; a shape the start is inside counts (at distance 0) only when `inside`.
		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, bool inside)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Colliders())
				if (InMask(c, layerMask) && Hit(c, origin, direction, radius, maxDistance, inside, out RaycastHit h)) hits.Add(h);
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}
		internal static bool Hit(Collider c, Vector3 origin, Vector3 direction, float radius, float maxDistance, bool inside, out RaycastHit hit)
		{
			Vector3 d = direction.normalized;
			float t = d == Vector3.zero || !c.Live ? -1f : c.Cast(origin, d, radius);
			bool ok = t > 0f && t <= maxDistance || t == 0f && inside;
			hit = ok ? new RaycastHit { point = c.Closest(origin + d * t), distance = t, collider = c } : new RaycastHit();
			return ok;
		}

		// One fixed step (after FixedUpdate): move the bodies, then find the contacts and send their messages.
		internal static void Simulate(float dt)
		{
			foreach (GameObject go in EngineDriver.AllObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go.m_components) if (c is Rigidbody rb && Object.Alive(rb)) rb.Step(dt);
			List<Shape> live = new List<Shape>();
			foreach (Collider c in Colliders())
			{
				Bounds b = c.bounds;
				live.Add(new Shape { c = c, body = c.attachedRigidbody, min = b.min, max = b.max, center = b.center, radius = c is SphereCollider s ? s.WorldRadius : -1f });
			}
			// Sweep along x: only shapes whose bounds meet are tested.
			live.Sort((p, q) => p.min.x.CompareTo(q.min.x));
			Dictionary<(Collider, Collider), bool> now = new Dictionary<(Collider, Collider), bool>();
			for (int i = 0; i < live.Count; i++)
			{
				Shape x = live[i];
				for (int j = i + 1; j < live.Count && live[j].min.x <= x.max.x; j++)
				{
					Shape y = live[j];
					if (x.min.y > y.max.y || y.min.y > x.max.y || x.min.z > y.max.z || y.min.z > x.max.z || (object)x.body == y.body || x.c.m_ignored.Contains(y.c)) continue;
					bool trigger = x.c.isTrigger || y.c.isTrigger;
					// Solid contacts need a body that the engine moves; triggers any body.
					if (!trigger && (x.body is null || x.body.isKinematic) && (y.body is null || y.body.isKinematic)) continue;
					if (Overlap(x, y)) now[x.c.GetInstanceID() < y.c.GetInstanceID() ? (x.c, y.c) : (y.c, x.c)] = trigger;
				}
			}
			Dictionary<(Collider, Collider), bool> before = s_contacts;
			s_contacts = now;
			foreach (var kv in now)
			{
				bool was = before.TryGetValue(kv.Key, out bool wasTrigger) && wasTrigger == kv.Value;
				if (kv.Value) { if (!was) Tell(kv.Key, "OnTriggerEnter", true); }
				else Tell(kv.Key, was ? "OnCollisionStay" : "OnCollisionEnter", false);
			}
			// Pairs that came apart; one disabled, deactivated or destroyed is dropped unsaid, as Unity does.
			foreach (var kv in before)
				if (!now.ContainsKey(kv.Key) && kv.Key.Item1.Live && kv.Key.Item2.Live) Tell(kv.Key, kv.Value ? "OnTriggerExit" : "OnCollisionExit", kv.Value);
		}

		// Each side is told of the other, on the collider's object and on its body's if that is another.
		static void Tell((Collider, Collider) pair, string message, bool trigger)
		{
			var (a, b) = pair;
			Tell(a, b, message, trigger);
			Tell(b, a, message, trigger);
		}
		static void Tell(Collider self, Collider other, string message, bool trigger)
		{
			if (!Object.Alive(self) || !Object.Alive(other)) return;
			object arg = other;
			if (!trigger)
			{
				Rigidbody mine = self.attachedRigidbody, theirs = other.attachedRigidbody;
				Vector3 center = self.bounds.center;
				arg = new Collision { collider = other, relativeVelocity = (mine != null ? mine.velocity : Vector3.zero) - (theirs != null ? theirs.velocity : Vector3.zero), contacts = new[] { new ContactPoint { point = other.Closest(center) } } };
			}
			GameObject go = self.gameObject;
			Rigidbody body = self.attachedRigidbody;
			go.Send(message, arg);
			if (body != null && body.gameObject != go && Object.Alive(body.gameObject)) body.gameObject.Send(message, arg);
		}

		internal static void Reset() { s_contacts.Clear(); }
	}
}
