// Stand-in for Unity's physics queries. Every collider is a sphere: SphereCollider a solid ball, and
// MeshCollider Unity's built-in sphere mesh (radius 0.5 x the largest scale), solid when convex,
// otherwise a hollow surface that rays and bodies inside meet from within. Rigidbodies are not
// simulated: the game moves its bodies itself.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal, Ignore }

	public class Collider : Behaviour
	{
		public bool isTrigger;

		public Collider() => Physics.colliders.Add(this);

		internal virtual Vector3 Offset => Vector3.zero;
		internal virtual float UnitRadius => 0.5f;
		internal virtual bool Hollow => false;

		internal float Radius
		{
			get { Vector3 s = transform.lossyScale; return UnitRadius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
		}

		internal Vector3 CenterAt(Vector3 position, Quaternion rotation) => position + rotation * Vector3.Scale(transform.lossyScale, Offset);
		internal Vector3 Center => CenterAt(transform.position, transform.rotation);
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
		public Vector3 center;
		internal override Vector3 Offset => center;
		internal override float UnitRadius => radius;
	}

	public class MeshCollider : Collider
	{
		public bool convex;
		internal override bool Hollow => !convex;
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1f;
		public bool isKinematic;
		public Vector3 position { get => transform.position; set => transform.position = value; }
		/// <summary>
		/// The position changes at once here, whereas Unity applies MovePosition during the next
		/// physics step.
		/// </summary>
		public void MovePosition(Vector3 position) => transform.position = position;
	}

	public class Renderer : Component { }
	public class Camera : Behaviour { }

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform => collider?.transform;
		public Rigidbody rigidbody => collider?.GetComponentInParent<Rigidbody>();
	}

	public static class Physics
	{
		internal static readonly List<Collider> colliders = new List<Collider>();

		/// <summary>
		/// Fixed at 6, Unity's default, while Unity takes the value from project settings and lets
		/// a setter change it.
		/// </summary>
		public static int defaultSolverIterations => 6;

		static IEnumerable<Collider> Live(int mask, QueryTriggerInteraction query)
		{
			colliders.RemoveAll(c => c.destroyed);
			return colliders.Where(c => c.enabled && c.gameObject.activeInHierarchy && (mask & (1 << c.gameObject.layer)) != 0 &&
				!(c.isTrigger && query == QueryTriggerInteraction.Ignore)).ToList();
		}

		static bool Overlaps(Collider c, Vector3 center, float radius)
		{
			float d = Vector3.Distance(center, c.Center), r = c.Radius;
			return c.Hollow ? d > r - radius && d < r + radius : d < r + radius;
		}

		/// <summary>The first crossing of the sphere's surface along the ray; none from inside a solid one.</summary>
		static bool Cast(Collider c, Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
		{
			hit = default;
			Vector3 center = c.Center, m = origin - center;
			float r = c.Radius, b = Vector3.Dot(m, direction), k = m.sqrMagnitude - r * r, disc = b * b - k;
			if (disc < 0f || (k < 0f && !c.Hollow)) return false;
			// From inside a hollow sphere the ray hits the far wall; Unity's default queries skip
			// the back faces of a mesh collider, so there a ray cast from inside would miss.
			float t = k < 0f ? -b + MathF.Sqrt(disc) : -b - MathF.Sqrt(disc);
			if (t < 0f || t > maxDistance) return false;
			Vector3 point = origin + direction * t, normal = (point - center).normalized;
			if (Vector3.Dot(normal, direction) > 0f) normal = -normal;
			hit = new RaycastHit { point = point, normal = normal, distance = t, collider = c };
			return true;
		}

		static int Fill(IEnumerable<RaycastHit> hits, RaycastHit[] results)
		{
			int n = 0;
			foreach (RaycastHit hit in hits.OrderBy(h => h.distance).Take(results.Length)) results[n++] = hit;
			return n;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Live(layerMask, query))
				if (Cast(c, ray.origin, ray.direction, maxDistance, out RaycastHit hit)) hits.Add(hit);
			hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
			return hits.Count > 0;
		}

		/// <summary>
		/// The box is swept as a ray from its centre, reaching as far further as the box reaches along
		/// the sweep. A box that starts inside a solid collider hits it at distance 0, as in Unity.
		/// </summary>
		public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance, int layerMask, QueryTriggerInteraction query)
		{
			direction = direction.normalized;
			Vector3 local = Quaternion.Inverse(orientation) * direction;
			float reach = Math.Abs(local.x) * halfExtents.x + Math.Abs(local.y) * halfExtents.y + Math.Abs(local.z) * halfExtents.z;
			var hits = new List<RaycastHit>();
			foreach (Collider c in Live(layerMask, query))
			{
				if (!c.Hollow && Vector3.Distance(center, c.Center) < c.Radius)
					hits.Add(new RaycastHit { normal = -direction, collider = c });
				else if (Cast(c, center, direction, maxDistance + reach, out RaycastHit hit))
				{
					hit.distance = Math.Max(0f, hit.distance - reach);
					hits.Add(hit);
				}
			}
			return Fill(hits, results);
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask) =>
			Live(layerMask, QueryTriggerInteraction.UseGlobal).Any(c => Overlaps(c, position, radius));

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction query)
		{
			int n = 0;
			foreach (Collider c in Live(layerMask, query))
				if (n < results.Length && Overlaps(c, position, radius)) results[n++] = c;
			return n;
		}

		/// <summary>colliderA is taken as its sphere; the direction moves it out of colliderB.</summary>
		public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
		{
			Vector3 a = colliderA.CenterAt(positionA, rotationA), b = colliderB.CenterAt(positionB, rotationB), fromB = a - b;
			float ra = colliderA.Radius, rb = colliderB.Radius, d = fromB.magnitude;
			direction = fromB.normalized;
			if (!colliderB.Hollow) distance = ra + rb - d;
			else if (d < rb) { distance = d + ra - rb; direction = -direction; }
			else distance = rb + ra - d;
			if (distance > 0f) return true;
			(direction, distance) = (Vector3.zero, 0f);
			return false;
		}

		/// <summary>
		/// Always false, because this stub keeps no ignored pairs, while Unity reports pairs set
		/// with Physics.IgnoreCollision.
		/// </summary>
		public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => false;
	}
}
