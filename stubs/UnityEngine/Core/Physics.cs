// Stand-in for the Unity engine: plain physics (rigidbodies integrate velocity; box/sphere colliders for rays, overlaps, trigger and collision messages; wheel rays). No solver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		public Vector3 centerOfMass { get; set; }
		public float maxAngularVelocity { get; set; } = 7;
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		internal Vector3 force, torque;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
		{
			float m = Math.Max(mass, 1e-4f);
			switch (mode)
			{
				case ForceMode.Force: force += f; break;
				case ForceMode.Acceleration: force += f * m; break;
				case ForceMode.Impulse: velocity += f / m; break;
				default: velocity += f; break;
			}
		}
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
		public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(f), mode); }
		public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeForce(new Vector3(x, y, z), mode); }
		/// <summary>
		/// Torque in Force and Impulse modes is divided by mass, not by the inertia tensor as in
		/// Unity, so a body's shape and size do not change how fast it spins up.
		/// </summary>
		public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
		{
			float m = Math.Max(mass, 1e-4f);
			switch (mode)
			{
				case ForceMode.Force: torque += t; break;
				case ForceMode.Acceleration: torque += t * m; break;
				case ForceMode.Impulse: angularVelocity += t / m; break;
				default: angularVelocity += t; break;
			}
		}
		public void AddRelativeTorque(Vector3 t, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(t), mode); }
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeTorque(new Vector3(x, y, z), mode); }
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0, ForceMode mode = ForceMode.Force)
		{
			Vector3 d = position - explosionPosition; float dist = d.magnitude;
			if (explosionRadius > 0 && dist > explosionRadius) return;
			float fall = explosionRadius > 0 ? 1 - dist / explosionRadius : 1;
			Vector3 dir = (d + Vector3.up * upwardsModifier).normalized; if (dir == Vector3.zero) dir = Vector3.up;
			AddForce(dir * explosionForce * fall, mode);
		}
		public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; force = torque = Vector3.zero; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return go?.GetComponentInParent<Rigidbody>(); } }
		internal bool usable { get { return enabled && !destroyed && go != null && go.live && !(this is WheelCollider); } }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
	}
	public class WheelCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		public float suspensionDistance { get; set; } = 0.3f;
		public float motorTorque { get; set; }
		public float brakeTorque { get; set; }
		public float steerAngle { get; set; }
		public Vector3 center { get; set; }
		internal bool grounded;
		public bool isGrounded { get { return grounded; } }
		internal override void OnCloned() { grounded = false; }
	}

	/// <summary>
	/// This stub's ContactPoint has no members, while Unity's carries point, normal, separation and
	/// both colliders.
	/// </summary>
	public struct ContactPoint
	{
	}

	/// <summary>
	/// This Collision holds only the other collider and the relative velocity; Unity's Collision
	/// also exposes contacts, impulse, rigidbody and transform.
	/// </summary>
	public class Collision
	{
		internal Collider other; internal Vector3 relVel;
		public Collider collider { get { return other; } }
		public GameObject gameObject { get { return other?.gameObject; } }
		public Vector3 relativeVelocity { get { return relVel; } }
	}

	public struct RaycastHit
	{
		internal Collider col; internal Vector3 p, n; internal float dist;
		public Collider collider { get { return col; } }
		public Vector3 point { get { return p; } set { p = value; } }
		public Vector3 normal { get { return n; } set { n = value; } }
		public float distance { get { return dist; } set { dist = value; } }
		public Rigidbody rigidbody { get { return col?.attachedRigidbody; } }
		public Transform transform { get { return col?.transform; } }
	}

	/// <summary>
	/// Origin and direction are stored but not exposed here, while Unity's Ray has public origin
	/// and direction properties.
	/// </summary>
	public struct Ray
	{
		Vector3 o, d;
		public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
		public Vector3 GetPoint(float distance) { return o + d * distance; }
		public override string ToString() { return "Origin: " + o + ", Dir: " + d; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1, IgnoreRaycastLayer = 1 << 2;
		static readonly Vector3 defaultGravity = new Vector3(0, -9.81f, 0);
		public static Vector3 gravity { get; set; } = defaultGravity;
		public static bool queriesHitTriggers { get; set; } = true;
		internal static readonly HashSet<long> ignored = new HashSet<long>();
		internal static Dictionary<long, Pair> contacts = new Dictionary<long, Pair>();
		internal class Pair { public Collider a, b; public bool trigger; }

		internal static void Reset() { gravity = defaultGravity; queriesHitTriggers = true; ignored.Clear(); contacts.Clear(); }
		static long Key(Collider a, Collider b) { int x = Math.Min(a.id, b.id), y = Math.Max(a.id, b.id); return ((long)x << 32) | (uint)y; }
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (collider1 is null || collider2 is null) return;
			if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
		}

		// shapes: box (c, q, h) or sphere (c, r)
		internal struct Shape { public bool box; public Vector3 c, h; public Quaternion q; public float r; }
		internal static Shape ShapeOf(Collider col)
		{
			// Any collider that is neither a box nor a sphere is treated as a sphere at the
			// transform's position, with a radius of half the largest scale axis; Unity uses the
			// collider's real shape.
			Transform t = col.transform; Vector3 s = t.lossyScale; s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
			if (col is BoxCollider b) return new Shape { box = true, c = t.TransformPoint(b.center), q = t.rotation, h = Vector3.Scale(b.size, s) * 0.5f };
			if (col is SphereCollider sp) return new Shape { c = t.TransformPoint(sp.center), r = sp.radius * Math.Max(s.x, Math.Max(s.y, s.z)) };
			return new Shape { c = t.position, r = 0.5f * Math.Max(s.x, Math.Max(s.y, s.z)) };
		}
		static bool Layer(Collider c, int mask) { return (mask & (1 << c.gameObject.layer)) != 0; }

		static bool RayShape(Shape s, Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			n = Vector3.zero; t = 0;
			if (!s.box)
			{
				Vector3 m = o - s.c; float b = Vector3.Dot(m, d), c = m.sqrMagnitude - s.r * s.r;
				if (c <= 0) return false;
				float disc = b * b - c; if (b > 0 || disc < 0) return false;
				t = -b - (float)Math.Sqrt(disc); n = (o + d * t - s.c).normalized; return true;
			}
			Quaternion iq = Quaternion.Inverse(s.q); Vector3 lo = iq * (o - s.c), ld = iq * d;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 1;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ld[i]) < 1e-9f) { if (Math.Abs(lo[i]) > s.h[i]) return false; continue; }
				float t1 = (-s.h[i] - lo[i]) / ld[i], t2 = (s.h[i] - lo[i]) / ld[i], sg = -1;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; sg = 1; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = sg; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (axis < 0 || tmin < 0) return false;
			Vector3 ln = Vector3.zero; ln[axis] = sign; n = s.q * ln; t = tmin; return true;
		}

		internal static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, Func<Collider, bool> skip, bool triggers)
		{
			hit = default; Vector3 d = direction.normalized; if (d == Vector3.zero) return false;
			float best = maxDistance; bool found = false;
			foreach (Collider c in Engine.colliders)
			{
				if (!c.usable || !Layer(c, layerMask) || (c.isTrigger && !triggers) || (skip != null && skip(c))) continue;
				if (RayShape(ShapeOf(c), origin, d, out float t, out Vector3 n) && t <= best)
				{ best = t; found = true; hit = new RaycastHit { col = c, p = origin + d * t, n = n, dist = t }; }
			}
			return found;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return Cast(origin, direction, out hitInfo, maxDistance, layerMask, null, queriesHitTriggers); }

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			var l = new List<Collider>(); Shape s = new Shape { c = position, r = radius };
			foreach (Collider c in Engine.colliders)
				if (c.usable && Layer(c, layerMask) && (queriesHitTriggers || !c.isTrigger) && Overlap(ShapeOf(c), s, out _, out _)) l.Add(c);
			return l.ToArray();
		}

		// overlap of a and b; n points from b towards a; depth > 0 when they intersect
		internal static bool Overlap(Shape a, Shape b, out Vector3 n, out float depth)
		{
			if (!a.box && !b.box)
			{
				Vector3 d = a.c - b.c; float m = d.magnitude;
				n = m > 1e-6f ? d / m : Vector3.up; depth = a.r + b.r - m; return depth > 0;
			}
			if (a.box && !b.box) { bool r = Overlap(b, a, out n, out depth); n = -n; return r; }
			if (!a.box)
			{
				Quaternion iq = Quaternion.Inverse(b.q); Vector3 lp = iq * (a.c - b.c), cl = lp;
				for (int i = 0; i < 3; i++) cl[i] = Mathf.Clamp(lp[i], -b.h[i], b.h[i]);
				Vector3 diff = lp - cl; float m = diff.magnitude;
				if (m > 1e-6f) { n = b.q * (diff / m); depth = a.r - m; return depth > 0; }
				int ax = 0; float best = float.MaxValue;
				for (int i = 0; i < 3; i++) { float f = b.h[i] - Math.Abs(lp[i]); if (f < best) { best = f; ax = i; } }
				Vector3 ln = Vector3.zero; ln[ax] = lp[ax] >= 0 ? 1 : -1;
				n = b.q * ln; depth = a.r + best; return true;
			}
			// box-box: separating axis test
			Vector3[] ua = { a.q * Vector3.right, a.q * Vector3.up, a.q * Vector3.forward }, ub = { b.q * Vector3.right, b.q * Vector3.up, b.q * Vector3.forward };
			var axes = new List<Vector3>(15); axes.AddRange(ua); axes.AddRange(ub);
			foreach (Vector3 x in ua) foreach (Vector3 y in ub) { Vector3 c = Vector3.Cross(x, y); if (c.sqrMagnitude > 1e-6f) axes.Add(c.normalized); }
			Vector3 dc = a.c - b.c; depth = float.MaxValue; n = Vector3.up;
			foreach (Vector3 ax in axes)
			{
				float ra = 0, rb = 0;
				for (int i = 0; i < 3; i++) { ra += a.h[i] * Math.Abs(Vector3.Dot(ua[i], ax)); rb += b.h[i] * Math.Abs(Vector3.Dot(ub[i], ax)); }
				float dist = Vector3.Dot(dc, ax), pen = ra + rb - Math.Abs(dist);
				if (pen < depth) { depth = pen; n = dist >= 0 ? ax : -ax; }
			}
			return depth > 0;
		}

		static bool Dynamic(Rigidbody rb) { return rb != null && !rb.isKinematic; }
		static bool BodyLive(Rigidbody rb) { return rb != null && !rb.destroyed && rb.go.live; }

		/// <summary>
		/// Each step integrates gravity, the forces added since the last step, and drag into
		/// velocity, moves the bodies, then resolves overlaps directly. There is no constraint
		/// solver as in Unity.
		/// </summary>
		internal static void Step(float dt)
		{
			var bodies = Engine.bodies.FindAll(b => BodyLive(b));
			foreach (Rigidbody rb in bodies)
			{
				if (rb.isKinematic) { rb.force = rb.torque = Vector3.zero; continue; }
				float m = Math.Max(rb.mass, 1e-4f);
				Vector3 v = rb.velocity + (rb.useGravity ? gravity * dt : Vector3.zero) + rb.force / m * dt;
				rb.velocity = v / (1 + rb.drag * dt);
				Vector3 w = (rb.angularVelocity + rb.torque / m * dt) / (1 + rb.angularDrag * dt);
				rb.angularVelocity = Vector3.ClampMagnitude(w, rb.maxAngularVelocity);
				rb.force = rb.torque = Vector3.zero;
			}
			Wheels(dt);
			foreach (Rigidbody rb in bodies)
			{
				if (rb.isKinematic) continue;
				Transform t = rb.transform;
				t.position += rb.velocity * dt;
				Vector3 w = rb.angularVelocity; float a = w.magnitude * dt * Mathf.Rad2Deg;
				if (a > 1e-6f) t.rotation = Quaternion.AngleAxis(a, w) * t.rotation;
			}
			Contacts();
		}

		/// <summary>
		/// Each wheel is a single ray. Motor and brake torque change the body's velocity directly,
		/// downward velocity is cancelled, and the body is snapped up to half the suspension
		/// travel. Unlike Unity's WheelCollider, there is no spring, damper, friction curve or
		/// sideways grip.
		/// </summary>
		static void Wheels(float dt)
		{
			var lift = new Dictionary<Rigidbody, Vector3>();
			foreach (Collider c in Engine.colliders.ToArray())
			{
				if (!(c is WheelCollider wc) || !wc.enabled || wc.destroyed || !wc.go.live) { if (c is WheelCollider w0) w0.grounded = false; continue; }
				Rigidbody rb = wc.attachedRigidbody;
				Transform t = wc.transform, root = t.root;
				Vector3 up = t.up, o = t.TransformPoint(wc.center);
				float len = wc.radius + wc.suspensionDistance;
				wc.grounded = Cast(o, -up, out RaycastHit h, len, DefaultRaycastLayers, x => ReferenceEquals(x.transform.root, root), false);
				if (!wc.grounded || rb == null || rb.isKinematic || !BodyLive(rb)) continue;
				Vector3 fwd = Quaternion.AngleAxis(wc.steerAngle, up) * t.forward;
				float m = Math.Max(rb.mass, 1e-4f);
				Vector3 v = rb.velocity; float vn = Vector3.Dot(v, up);
				if (vn < 0) v -= up * vn;
				v += fwd * (wc.motorTorque / Math.Max(wc.radius, 1e-3f) / m * dt);
				if (wc.brakeTorque > 0)
				{
					float fv = Vector3.Dot(v, fwd), dv = Math.Min(Math.Abs(fv), wc.brakeTorque / Math.Max(wc.radius, 1e-3f) / m * dt);
					v -= fwd * (Math.Sign(fv) * dv);
				}
				rb.velocity = v;
				float target = wc.radius + wc.suspensionDistance * 0.5f;
				if (h.distance < target)
				{
					Vector3 corr = up * (target - h.distance);
					if (!lift.TryGetValue(rb, out Vector3 cur) || corr.sqrMagnitude > cur.sqrMagnitude) lift[rb] = corr;
				}
			}
			foreach (var kv in lift) kv.Key.transform.position += kv.Value;
		}

		static void Send(Collider self, Collider other, string msg, object arg)
		{
			if (self.destroyed || self.go == null) return;
			Engine.Message(self.go, msg, arg);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && !ReferenceEquals(rb.go, self.go)) Engine.Message(rb.go, msg, arg);
		}
		static Collision MakeCollision(Collider other, Vector3 rel)
		{
			return new Collision { other = other, relVel = rel };
		}

		/// <summary>
		/// Overlaps are pushed apart by the full depth, split evenly when both bodies are dynamic
		/// whatever their masses, and only the approaching normal velocity is removed. Unity's
		/// solver weighs mass and applies friction and bounce.
		/// </summary>
		static void Contacts()
		{
			var cols = Engine.colliders.FindAll(c => c.usable);
			int n0 = cols.Count;
			var shapes = new Dictionary<Collider, Shape>();
			var rbs = new Rigidbody[n0]; var roots = new Transform[n0];
			for (int i = 0; i < n0; i++) { Collider c = cols[i]; shapes[c] = ShapeOf(c); rbs[i] = c.attachedRigidbody; roots[i] = c.transform.root; }
			var now = new Dictionary<long, Pair>();
			var events = new List<Action>();
			for (int i = 0; i < n0; i++)
			{
				Collider a = cols[i]; Rigidbody ra = rbs[i];
				if (ra == null || !ra.detectCollisions) continue;
				for (int j = 0; j < n0; j++)
				{
					Collider b = cols[j]; if (i == j) continue;
					Rigidbody rb = rbs[j];
					if (rb != null && (!rb.detectCollisions || j < i)) continue;
					if (ReferenceEquals(roots[i], roots[j]) || ReferenceEquals(ra, rb)) continue;
					long key = Key(a, b);
					if (now.ContainsKey(key) || ignored.Contains(key)) continue;
					bool trig = a.isTrigger || b.isTrigger;
					if (!Overlap(shapes[a], shapes[b], out Vector3 n, out float depth) && (trig || depth < -0.01f)) continue;
					now[key] = new Pair { a = a, b = b, trigger = trig };
					bool was = contacts.ContainsKey(key);
					if (trig) { string m = was ? "OnTriggerStay" : "OnTriggerEnter"; Collider x = a, y = b; events.Add(() => { Send(x, y, m, y); Send(y, x, m, x); }); continue; }
					Vector3 va = ra.velocity, vb = rb != null ? rb.velocity : Vector3.zero, rel = va - vb;
					bool da = Dynamic(ra), db = Dynamic(rb);
					if (depth > 0 && (da || db))
					{
						float sa = da && db ? 0.5f : da ? 1 : 0;
						if (da) ra.transform.position += n * (depth * sa);
						if (db) rb.transform.position -= n * (depth * (1 - sa));
					}
					float vr = Vector3.Dot(rel, n);
					if (vr < 0)
					{
						if (da && db) { ra.velocity -= n * (vr * 0.5f); rb.velocity += n * (vr * 0.5f); }
						else if (da) ra.velocity -= n * vr;
						else if (db) rb.velocity += n * vr;
					}
					// Collision messages are sent for any touching non-trigger pair that has a
					// rigidbody on the outer collider, including kinematic against static and
					// kinematic against kinematic; Unity sends none for those pairs.
					string cm = was ? "OnCollisionStay" : "OnCollisionEnter"; Collider ca = a, cb = b;
					events.Add(() => { Send(ca, cb, cm, MakeCollision(cb, rel)); Send(cb, ca, cm, MakeCollision(ca, -rel)); });
				}
			}
			foreach (var kv in contacts)
			{
				if (now.ContainsKey(kv.Key)) continue;
				Pair p = kv.Value;
				if (p.a.destroyed || p.b.destroyed) continue;
				if (p.trigger) events.Add(() => { Send(p.a, p.b, "OnTriggerExit", p.b); Send(p.b, p.a, "OnTriggerExit", p.a); });
				else events.Add(() => { Send(p.a, p.b, "OnCollisionExit", MakeCollision(p.b, Vector3.zero)); Send(p.b, p.a, "OnCollisionExit", MakeCollision(p.a, Vector3.zero)); });
			}
			contacts = now;
			foreach (Action e in events) e();
		}
	}
}
