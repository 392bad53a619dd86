// Stand-in for UnityEngine.Physics, RaycastHit and Collision (the Unity engine is not on this
// machine): no physics world runs, so every ray, cast and overlap query finds nothing, and there
// are no collisions to ignore.
namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }

		public Vector3 point { get; internal set; }

		public Vector3 normal { get; internal set; }

		public float distance { get; internal set; }

		public Vector2 textureCoord { get; internal set; }

		public Transform transform { get { return collider != null ? collider.transform : null; } }

		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	// Passed to OnCollisionEnter/Stay/Exit, which nothing here sends.
	public class Collision
	{
		public GameObject gameObject { get; internal set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static int defaultSolverIterations { get; set; } = 6;

		public static int defaultSolverVelocityIterations { get; set; } = 1;

		public static bool Raycast (Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return false;
		}

		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] SphereCastAll (Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return new RaycastHit[0];
		}

		public static bool CheckSphere (Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return false;
		}

		public static bool CheckCapsule (Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return false;
		}

		public static bool Linecast (Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return false;
		}

		public static void IgnoreCollision (Collider collider1, Collider collider2, bool ignore = true) { }
	}
}
