// Stand-in for Unity's physics: sphere colliders, rigidbodies, rope-like joints, ray and line casts, enter messages.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	[System.Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public class Collider : Component
	{
		public bool isTrigger;
		public bool enabled = true;

		internal virtual Vector3 WorldCenter { get { return transform.position; } }
		internal virtual float WorldRadius { get { return 0f; } }

		// The body the collider belongs to: on its own object or the nearest parent with one.
		internal Rigidbody AttachedBody()
		{
			for (Transform t = transform; t != null; t = t.parent) {
				Rigidbody body = t.GetComponent<Rigidbody>();
				if (body != null) return body;
			}
			return null;
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
		public Vector3 center;

		internal override Vector3 WorldCenter { get { return transform.position + transform.rotation * Physics.Scaled(center, transform.lossyScale); } }
		internal override float WorldRadius {
			get { Vector3 s = transform.lossyScale; return radius * System.Math.Max(System.Math.Abs(s.x), System.Math.Max(System.Math.Abs(s.y), System.Math.Abs(s.z))); }
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity, centerOfMass;
		public bool isKinematic, useGravity = true;
		public float mass = 1f;
		public RigidbodyConstraints constraints;
		Vector3 acceleration, velocityChange;	// forces added since the last step

		// Force and Acceleration act over the next step (Force divided by mass); Impulse (divided by mass)
		// and VelocityChange change the velocity at once on the next step.
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			switch (mode) {
				case ForceMode.Force: acceleration += force * (1f / mass); break;
				case ForceMode.Acceleration: acceleration += force; break;
				case ForceMode.Impulse: velocityChange += force * (1f / mass); break;
				default: velocityChange += force; break;
			}
		}

		internal void Integrate(float dt)
		{
			Vector3 a = acceleration, dv = velocityChange;
			acceleration = velocityChange = Vector3.zero;
			if (isKinematic) return;
			if (useGravity) a += Physics.gravity;
			velocity = Free(velocity + a * dt + dv, 1);
			transform.position += velocity * dt;
			Vector3 w = Free(angularVelocity, 4);
			float rate = w.magnitude;
			if (rate > 0f) transform.rotation = Quaternion.AngleAxis(rate * dt * 57.29578f, w * (1f / rate)) * transform.rotation;
		}

		// v with the axes frozen by the constraints zeroed (shift 1: position flags, 4: rotation flags).
		internal Vector3 Free(Vector3 v, int shift)
		{
			int c = (int)constraints >> shift;
			return new Vector3((c & 1) != 0 ? 0f : v.x, (c & 2) != 0 ? 0f : v.y, (c & 4) != 0 ? 0f : v.z);
		}

		internal void MoveTo(Vector3 position) { transform.position += Free(position - transform.position, 1); }
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 anchor;

		// From the object's position to the anchor, in world space.
		internal Vector3 AnchorOffset() { return transform.rotation * Physics.Scaled(anchor, transform.lossyScale); }
		// The joint's own body if the solver may move it.
		internal Rigidbody MovableBody()
		{
			Rigidbody body = GetComponent<Rigidbody>();
			return body != null && !body.isKinematic ? body : null;
		}
	}

	// A plain rope: the anchor stays within maxDistance of the connected body, outward velocity is removed.
	[RequireComponent(typeof(Rigidbody))]
	public class SpringJoint : Joint
	{
		public float spring = 2f, damper = 0.2f, maxDistance;

		internal void Solve()
		{
			Rigidbody body = MovableBody();
			if (body == null || connectedBody == null) return;
			Vector3 target = connectedBody.transform.position, offset = AnchorOffset();
			Vector3 d = transform.position + offset - target;
			float dist = d.magnitude;
			if (dist <= maxDistance || dist == 0f) return;
			Vector3 dir = d * (1f / dist);
			body.MoveTo(target + dir * maxDistance - offset);
			float outward = Vector3.Dot(body.velocity, dir);
			if (outward > 0f) body.velocity -= dir * outward;
		}
	}

	// Holds its body's anchor on the connected body, or where it stood at the start of the step when there is none.
	[RequireComponent(typeof(Rigidbody))]
	public class HingeJoint : Joint
	{
		Vector3 pin;

		internal void Pin() { pin = transform.position; }
		internal void Solve()
		{
			Rigidbody body = MovableBody();
			if (body == null) return;
			if (connectedBody == null) { body.MoveTo(pin); body.velocity = Vector3.zero; return; }
			body.MoveTo(connectedBody.transform.position - AnchorOffset());
			body.velocity = connectedBody.velocity;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.AttachedBody() : null; } }
		public Transform transform {
			get { Rigidbody body = rigidbody; return body != null ? body.transform : collider != null ? collider.transform : null; }
		}
	}

	// What an OnCollisionEnter receiver hit: the other collider, its body, and the body's object (else the collider's).
	public class Collision
	{
		internal Collision(Collider other) { collider = other; rigidbody = other.AttachedBody(); }
		public Collider collider { get; private set; }
		public Rigidbody rigidbody { get; private set; }
		public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
		public GameObject gameObject { get { return transform.gameObject; } }
	}

	public static class Physics
	{
		static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
		const int defaultLayers = ~(1 << 2);	// all but Ignore Raycast
		public static Vector3 gravity = defaultGravity;
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>(new PairComparer());

		static Physics() { Engine.OnReset += () => { touching.Clear(); gravity = defaultGravity; }; }

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = defaultLayers)
		{
			return Cast(origin, direction, distance, layerMask, out hitInfo);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = defaultLayers)
		{
			return Cast(ray.origin, ray.direction, distance, layerMask, out hitInfo);
		}
		public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = defaultLayers)
		{
			RaycastHit hit;
			return Cast(ray.origin, ray.direction, distance, layerMask, out hit);
		}
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = defaultLayers)
		{
			return Cast(start, end - start, (end - start).magnitude, layerMask, out hitInfo);
		}
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = defaultLayers)
		{
			RaycastHit hit;
			return Cast(start, end - start, (end - start).magnitude, layerMask, out hit);
		}

		// Nearest sphere entered by the ray within maxDistance; a sphere holding the origin is passed over.
		static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hit)
		{
			hit = new RaycastHit();
			if (direction == Vector3.zero) return false;
			Vector3 dir = direction.normalized;
			bool found = false;
			foreach (Collider c in Live()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Vector3 centre = c.WorldCenter, oc = origin - centre;
				float r = c.WorldRadius, outside = Vector3.Dot(oc, oc) - r * r, b = Vector3.Dot(oc, dir);
				if (outside <= 0f || b * b - outside < 0f) continue;
				float t = -b - (float)System.Math.Sqrt(b * b - outside);
				if (t < 0f || t > maxDistance || (found && t >= hit.distance)) continue;
				Vector3 point = origin + dir * t;
				hit = new RaycastHit { point = point, distance = t, collider = c, normal = r > 0f ? (point - centre) * (1f / r) : -dir };
				found = true;
			}
			return found;
		}

		static List<Collider> Live()
		{
			List<Collider> live = Object.FindLive<Collider>();
			live.RemoveAll(c => !c.enabled);
			return live;
		}

		// One frame of physics: bodies, then joints (hinges before the springs hanging from them), then new overlaps.
		internal static void Step(float deltaTime)
		{
			if (deltaTime <= 0f) return;
			List<HingeJoint> hinges = Object.FindLive<HingeJoint>();
			foreach (HingeJoint h in hinges) h.Pin();
			foreach (Rigidbody body in Object.FindLive<Rigidbody>()) body.Integrate(deltaTime);
			foreach (HingeJoint h in hinges) h.Solve();
			foreach (SpringJoint s in Object.FindLive<SpringJoint>()) s.Solve();

			List<Collider> live = Live();
			var now = new HashSet<(Collider, Collider)>(new PairComparer());
			var entered = new List<(Collider, Collider)>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++) {
					Collider a = live[i], b = live[j];
					if (a.AttachedBody() == null && b.AttachedBody() == null) continue;
					float reach = a.WorldRadius + b.WorldRadius;
					Vector3 d = a.WorldCenter - b.WorldCenter;
					if (Vector3.Dot(d, d) >= reach * reach) continue;
					now.Add((a, b));
					if (!touching.Contains((a, b))) entered.Add((a, b));
				}
			touching = now;
			foreach (var (a, b) in entered) {
				if (a == null || b == null) continue;
				if (a.isTrigger || b.isTrigger) { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); }
				else { Send(a, "OnCollisionEnter", new Collision(b)); Send(b, "OnCollisionEnter", new Collision(a)); }
			}
		}

		// To the collider's object, and to its body's object when that is another one.
		static void Send(Collider to, string message, object arg)
		{
			if (to == null) return;
			GameObject own = to.gameObject;
			Rigidbody body = to.AttachedBody();
			own.SendToScripts(message, arg);
			if (body != null && body.gameObject != own) body.gameObject.SendToScripts(message, arg);
		}

		internal static Vector3 Scaled(Vector3 v, Vector3 s) { return new Vector3(v.x * s.x, v.y * s.y, v.z * s.z); }

		// Unordered pair of colliders by reference.
		class PairComparer : IEqualityComparer<(Collider, Collider)>
		{
			public bool Equals((Collider, Collider) p, (Collider, Collider) q)
			{
				return ReferenceEquals(p.Item1, q.Item1) && ReferenceEquals(p.Item2, q.Item2) || ReferenceEquals(p.Item1, q.Item2) && ReferenceEquals(p.Item2, q.Item1);
			}
			public int GetHashCode((Collider, Collider) p)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item1) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item2);
			}
		}
	}
}
