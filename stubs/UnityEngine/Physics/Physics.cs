// Stand-in for UnityEngine.Physics, RaycastHit and Collision (the Unity engine is not on this
// machine): a plain world of boxes, not a physics engine. The queries test the enabled colliders of
// active objects by their world box (Collider.bounds), honouring the layer mask and
// QueryTriggerInteraction; the sphere and capsule queries grow each box by the radius, and a ray
// does not hit a box it starts inside, as in Unity. Once per FixedUpdate step (Engine.Frame calls
// Step) the non-kinematic bodies move (Rigidbody.Step), then each pair of overlapping boxes gets
// Unity's messages: OnTriggerEnter, OnTriggerStay and OnTriggerExit where one is a trigger and one
// has a body (no exit where a collider was destroyed, deactivated or disabled), OnCollisionEnter
// where neither is a trigger and one has a non-kinematic body; a pair given to IgnoreCollision, or
// on two layers given to IgnoreLayerCollision (the project's layer collision matrix), gets none
// until it is allowed again.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }

		public Vector3 point { get; internal set; }

		public Vector3 normal { get; internal set; }

		public float distance { get; internal set; }

		// The mesh's texture coordinate where a ray hits a MeshCollider; zero for the other shapes.
		public Vector2 textureCoord { get; internal set; }

		// The hit body's transform, or the collider's where it has none, as Unity gives it.
		public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null; } }

		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	// Passed to OnCollisionEnter: the other collider.
	public class Collision
	{
		public Collider collider { get; internal set; }

		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static int defaultSolverIterations { get; set; } = 6;

		public static int defaultSolverVelocityIterations { get; set; } = 1;

		// A live collider and the body it belongs to.
		internal struct Shape
		{
			public Collider collider;
			public Rigidbody body;
		}

		sealed class Contact
		{
			public Shape a, b;
			public bool trigger;
			// Seen overlapping in this step; sent its first message.
			public bool seen;
			public bool entered;
		}

		static readonly Dictionary<(int, int), Contact> s_Contacts = new Dictionary<(int, int), Contact>();
		static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();
		static readonly HashSet<(int, int)> s_IgnoredLayers = new HashSet<(int, int)>();

		public static bool Raycast (Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask, queryTriggerInteraction);
		}

		// The nearest hit.
		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero) return false;
			bool found = false;
			foreach (Collider c in Queried(layerMask, queryTriggerInteraction))
			{
				Bounds box = c.WorldBounds();
				if (Inside(box, origin) || !Enter(box, origin, dir, maxDistance, out float distance, out Vector3 normal)) continue;
				if (found && distance >= hitInfo.distance) continue;
				found = true;
				hitInfo = new RaycastHit { collider = c, point = origin + dir * distance, normal = normal, distance = distance };
			}
			if (found && hitInfo.collider is MeshCollider mesh) hitInfo.textureCoord = mesh.TextureCoord(hitInfo.point);
			return found;
		}

		// Every box the sphere meets on its way; one it overlaps at the start gives distance 0, point
		// zero and the normal against the direction, as Unity documents.
		public static RaycastHit[] SphereCastAll (Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			foreach (Collider c in Queried(layerMask, queryTriggerInteraction))
			{
				Bounds box = Grown(c.WorldBounds(), radius);
				if (Inside(box, origin)) hits.Add(new RaycastHit { collider = c, normal = -dir });
				else if (dir != Vector3.zero && Enter(box, origin, dir, maxDistance, out float distance, out Vector3 normal))
					hits.Add(new RaycastHit { collider = c, point = origin + dir * distance - normal * radius, normal = normal, distance = distance });
			}
			return hits.ToArray();
		}

		public static bool CheckSphere (Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return CheckCapsule(position, position, radius, layerMask, queryTriggerInteraction);
		}

		public static bool CheckCapsule (Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Vector3 dir = (end - start).normalized;
			foreach (Collider c in Queried(layerMask, queryTriggerInteraction))
			{
				Bounds box = Grown(c.WorldBounds(), radius);
				if (Inside(box, start) || (dir != Vector3.zero && Enter(box, start, dir, Vector3.Distance(start, end), out float distance, out Vector3 normal)))
					return true;
			}
			return false;
		}

		public static bool Linecast (Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(start, end - start, Vector3.Distance(start, end), layerMask, queryTriggerInteraction);
		}

		public static void IgnoreCollision (Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore) s_Ignored.Add(Key(collider1, collider2));
			else s_Ignored.Remove(Key(collider1, collider2));
		}

		public static void IgnoreLayerCollision (int layer1, int layer2, bool ignore = true)
		{
			(int, int) key = (Mathf.Min(layer1, layer2), Mathf.Max(layer1, layer2));
			if (ignore) s_IgnoredLayers.Add(key);
			else s_IgnoredLayers.Remove(key);
		}

		// The enabled colliders of the scene's active objects.
		static IEnumerable<Collider> Live ()
		{
			foreach (Object found in Engine.FindObjects(typeof(Collider), false))
				if (((Collider)found).enabled) yield return (Collider)found;
		}

		// UseGlobal takes Unity's default, which hits triggers.
		static IEnumerable<Collider> Queried (int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			foreach (Collider c in Live())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
				yield return c;
			}
		}

		static (int, int) Key (Collider a, Collider b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x, y) : (y, x);
		}

		static Bounds Grown (Bounds box, float radius) { return new Bounds(box.center, box.size + Vector3.one * (2f * radius)); }

		static bool Inside (Bounds box, Vector3 p)
		{
			Vector3 min = box.min, max = box.max;
			return p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
		}

		static bool Overlap (Bounds a, Bounds b)
		{
			Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
			return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
		}

		// Where a ray (unit direction) from outside enters the box within maxDistance, and the
		// normal of the face it enters by.
		static bool Enter (Bounds box, Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
		{
			Vector3 min = box.min, max = box.max;
			float near = 0f, far = maxDistance;
			normal = -dir;
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (dir[i] == 0f)
				{
					if (origin[i] < min[i] || origin[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
				float side = -1f;
				if (t1 > t2)
				{
					(t1, t2) = (t2, t1);
					side = 1f;
				}
				if (t1 > near)
				{
					near = t1;
					normal = Vector3.zero;
					normal[i] = side;
				}
				far = Mathf.Min(far, t2);
				if (near > far) return false;
			}
			distance = near;
			return true;
		}

		// One physics step, after the FixedUpdate calls: the bodies move, then the messages.
		internal static void Step (float deltaTime)
		{
			var shapes = new List<Shape>();
			foreach (Collider c in Live()) shapes.Add(new Shape { collider = c, body = c.attachedRigidbody });
			foreach (Object found in Engine.FindObjects(typeof(Rigidbody), false))
				((Rigidbody)found).Step(deltaTime, shapes);
			SendContacts(shapes);
		}

		static bool Moving (Rigidbody body) { return body != null && !body.isKinematic; }

		static void SendContacts (List<Shape> shapes)
		{
			foreach (Contact contact in s_Contacts.Values) contact.seen = false;
			var boxes = new Bounds[shapes.Count];
			for (int i = 0; i < shapes.Count; i++) boxes[i] = shapes[i].collider.WorldBounds();
			var current = new List<Contact>();
			for (int i = 0; i < shapes.Count; i++)
			{
				for (int j = i + 1; j < shapes.Count; j++)
				{
					Shape a = shapes[i], b = shapes[j];
					// The colliders of one body never meet.
					if (a.body != null && a.body == b.body) continue;
					bool trigger = a.collider.isTrigger || b.collider.isTrigger;
					if (trigger ? a.body == null && b.body == null : !Moving(a.body) && !Moving(b.body)) continue;
					if (!Overlap(boxes[i], boxes[j])) continue;
					(int, int) key = Key(a.collider, b.collider);
					if (s_Ignored.Contains(key)) continue;
					int layerA = a.collider.gameObject.layer, layerB = b.collider.gameObject.layer;
					if (s_IgnoredLayers.Contains((Mathf.Min(layerA, layerB), Mathf.Max(layerA, layerB)))) continue;
					if (!s_Contacts.TryGetValue(key, out Contact contact)) s_Contacts[key] = contact = new Contact { trigger = trigger };
					contact.a = a;
					contact.b = b;
					contact.seen = true;
					current.Add(contact);
				}
			}
			var gone = new List<(int, int)>();
			foreach (KeyValuePair<(int, int), Contact> pair in s_Contacts)
				if (!pair.Value.seen) gone.Add(pair.Key);
			foreach ((int, int) key in gone)
			{
				Contact contact = s_Contacts[key];
				s_Contacts.Remove(key);
				// A collider destroyed, deactivated or disabled inside a trigger gets no exit, as in Unity.
				bool live = shapes.Exists(s => s.collider == contact.a.collider) && shapes.Exists(s => s.collider == contact.b.collider);
				if (contact.trigger && live && !s_Ignored.Contains(key)) Send(contact, "OnTriggerExit");
			}
			foreach (Contact contact in current)
			{
				if (contact.entered)
				{
					if (contact.trigger) Send(contact, "OnTriggerStay");
					continue;
				}
				contact.entered = true;
				Send(contact, contact.trigger ? "OnTriggerEnter" : "OnCollisionEnter");
			}
		}

		// To both sides, each naming the other: the collider's object and its body's object.
		static void Send (Contact contact, string message)
		{
			Send(contact.a, contact.b.collider, message);
			Send(contact.b, contact.a.collider, message);
		}

		static void Send (Shape self, Collider other, string message)
		{
			object argument = message == "OnCollisionEnter" ? new Collision { collider = other } : (object)other;
			GameObject go = self.collider.gameObject;
			Send(go, message, argument);
			if (self.body != null && self.body.gameObject != go) Send(self.body.gameObject, message, argument);
		}

		// Disabled behaviours get it too, as Unity documents; an inactive or destroyed object none.
		static void Send (GameObject go, string message, object argument)
		{
			if (go == null || !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour && !c.m_Destroyed) Engine.InvokeMessage(c, message, argument);
		}
	}
}
