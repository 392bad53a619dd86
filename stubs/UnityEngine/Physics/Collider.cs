// Stand-in for UnityEngine.Collider and its shapes (Box, Sphere, Capsule, Mesh) and PhysicMaterial
// (the Unity engine is not on this machine): the shapes keep their settings, and bounds is the
// world-space box around the shape as the transform places it. That box is what the physics
// stand-in (Physics.cs) queries and overlaps; a mesh collider also gives the texture coordinate
// at a hit. A material's dynamic friction, combined as Unity documents, slows a body sliding on a
// floor.
namespace UnityEngine
{
	public enum PhysicMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }

	// Unity's defaults: friction 0.6, averaged with the other surface's.
	public class PhysicMaterial : Object
	{
		public float dynamicFriction { get; set; } = 0.6f;

		public PhysicMaterialCombine frictionCombine { get; set; }

		static readonly PhysicMaterial s_Default = new PhysicMaterial();

		// The friction between two touching surfaces (a collider without a material has the
		// defaults). Where their combine modes differ, the higher of Average < Minimum < Multiply <
		// Maximum is used.
		internal static float Friction (PhysicMaterial a, PhysicMaterial b)
		{
			a = a ?? s_Default;
			b = b ?? s_Default;
			int Rank (PhysicMaterialCombine mode) => mode == PhysicMaterialCombine.Minimum ? 1 : mode == PhysicMaterialCombine.Multiply ? 2 : mode == PhysicMaterialCombine.Maximum ? 3 : 0;
			switch (Rank(a.frictionCombine) >= Rank(b.frictionCombine) ? a.frictionCombine : b.frictionCombine)
			{
				case PhysicMaterialCombine.Minimum: return Mathf.Min(a.dynamicFriction, b.dynamicFriction);
				case PhysicMaterialCombine.Multiply: return a.dynamicFriction * b.dynamicFriction;
				case PhysicMaterialCombine.Maximum: return Mathf.Max(a.dynamicFriction, b.dynamicFriction);
				default: return (a.dynamicFriction + b.dynamicFriction) / 2f;
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public bool isTrigger { get; set; }

		public PhysicMaterial sharedMaterial { get; set; }

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		// Empty for a disabled collider or an inactive object, as in Unity.
		public Bounds bounds
		{
			get
			{
				if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return new Bounds();
				return WorldBounds();
			}
		}

		internal virtual Bounds WorldBounds () { return new Bounds(transform.position, Vector3.zero); }

		internal static float MaxAbs (float a, float b) { return Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds WorldBounds () { return new Bounds(center, size).Transformed(transform.localToWorldMatrix); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		// A sphere stays a sphere, scaled by the largest axis of the object's scale.
		internal override Bounds WorldBounds ()
		{
			Vector3 s = transform.lossyScale;
			float r = radius * Mathf.Max(MaxAbs(s.x, s.y), Mathf.Abs(s.z));
			return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		// The axis the capsule runs along: 0 = X, 1 = Y, 2 = Z.
		public int direction { get; set; } = 1;

		// The two end spheres, with the radius scaled by the larger of the two cross axes.
		internal override Bounds WorldBounds ()
		{
			Vector3 s = transform.lossyScale;
			Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			float crossScale = direction == 0 ? MaxAbs(s.y, s.z) : direction == 2 ? MaxAbs(s.x, s.y) : MaxAbs(s.x, s.z);
			float r = radius * crossScale;
			float half = Mathf.Max(height * 0.5f - radius, 0f);
			var result = new Bounds(transform.TransformPoint(center + axis * half), Vector3.one * (2f * r));
			result.Encapsulate(new Bounds(transform.TransformPoint(center - axis * half), Vector3.one * (2f * r)));
			return result;
		}
	}

	// Its bounds are its mesh's bounds placed by the transform.
	public class MeshCollider : Collider
	{
		public bool convex { get; set; }

		public Mesh sharedMesh { get; set; }

		internal override Bounds WorldBounds ()
		{
			if (sharedMesh == null) return base.WorldBounds();
			return sharedMesh.bounds.Transformed(transform.localToWorldMatrix);
		}

		// The mesh's uv at a world point, taken onto the plane of the triangle that holds it; zero
		// where no triangle does.
		internal Vector2 TextureCoord (Vector3 worldPoint)
		{
			if (sharedMesh == null) return Vector2.zero;
			Vector3 p = transform.InverseTransformPoint(worldPoint);
			Vector3[] vertices = sharedMesh.vertices;
			Vector2[] uv = sharedMesh.uv;
			int[] triangles = sharedMesh.triangles;
			if (uv.Length != vertices.Length) return Vector2.zero;
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int i0 = triangles[i], i1 = triangles[i + 1], i2 = triangles[i + 2];
				Vector3 ab = vertices[i1] - vertices[i0], ac = vertices[i2] - vertices[i0], ap = p - vertices[i0];
				float bb = Vector3.Dot(ab, ab), bc = Vector3.Dot(ab, ac), cc = Vector3.Dot(ac, ac);
				float pb = Vector3.Dot(ap, ab), pc = Vector3.Dot(ap, ac);
				float den = bb * cc - bc * bc;
				if (den == 0f) continue;
				float s = (cc * pb - bc * pc) / den, t = (bb * pc - bc * pb) / den;
				if (s < -1e-4f || t < -1e-4f || s + t > 1f + 1e-4f) continue;
				return uv[i0] * (1f - s - t) + uv[i1] * s + uv[i2] * t;
			}
			return Vector2.zero;
		}
	}
}
