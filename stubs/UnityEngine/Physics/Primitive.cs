// Stand-in for UnityEngine.GameObject.CreatePrimitive, PrimitiveType and MeshCollider's mesh (the
// Unity engine is not on this machine): a primitive is a new object with a MeshFilter, a
// MeshRenderer with a Standard material and the primitive's collider at Unity's default size (the
// built-in meshes are not here: the MeshFilter is left without a mesh); a mesh collider's bounds
// are its mesh's bounds placed by the transform. This file uses the render stand-in's types
// (Mesh, MeshFilter, MeshRenderer, Material, Shader), so Stubs.csproj leaves it out until those
// are in.
namespace UnityEngine
{
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

	public partial class MeshCollider
	{
		public Mesh sharedMesh { get; set; }

		internal override Bounds WorldBounds ()
		{
			if (sharedMesh == null) return base.WorldBounds();
			Bounds local = sharedMesh.bounds;
			return LocalBoxToWorld(local.center, local.size);
		}
	}

	public sealed partial class GameObject
	{
		public static GameObject CreatePrimitive (PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			switch (type)
			{
				case PrimitiveType.Sphere:
					go.AddComponent<SphereCollider>();
					break;
				case PrimitiveType.Capsule:
				case PrimitiveType.Cylinder:
					go.AddComponent<CapsuleCollider>();
					break;
				case PrimitiveType.Cube:
					go.AddComponent<BoxCollider>();
					break;
				default:
					go.AddComponent<MeshCollider>();
					break;
			}
			return go;
		}
	}
}
