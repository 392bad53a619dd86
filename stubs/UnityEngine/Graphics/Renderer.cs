// Stand-in for Unity's renderer components (the Unity engine is not on this machine): Renderer,
// MeshRenderer, SkinnedMeshRenderer, LineRenderer, SpriteRenderer and MeshFilter. Nothing is
// drawn; the material, property block and settings are kept, .material makes the renderer's own
// copy as Unity does, and bounds come from the mesh (or the line's points) and the transform.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;
		bool m_Enabled = true;
		ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
		[NonSerialized] bool m_OwnsMaterial;
		[NonSerialized] MaterialValues m_Block;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public ShadowCastingMode shadowCastingMode { get { return m_ShadowCastingMode; } set { m_ShadowCastingMode = value; } }

		public Material sharedMaterial
		{
			get { return m_Material; }
			set
			{
				m_Material = value;
				m_OwnsMaterial = false;
			}
		}

		public void GetSharedMaterials (List<Material> m)
		{
			m.Clear();
			if (m_Material != null) m.Add(m_Material);
		}

		// The renderer's own copy of its material, made on first use (named "<name> (Instance)").
		public Material material
		{
			get
			{
				if (m_Material == null) return null;
				if (!m_OwnsMaterial)
				{
					m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
					m_OwnsMaterial = true;
				}
				return m_Material;
			}
			set { sharedMaterial = value; }
		}

		public void SetPropertyBlock (MaterialPropertyBlock properties)
		{
			m_Block = properties == null ? null : properties.m_Values.Copy();
		}

		public void GetPropertyBlock (MaterialPropertyBlock dest)
		{
			dest.m_Values = m_Block == null ? new MaterialValues() : m_Block.Copy();
		}

		// World-space box around what the renderer would draw.
		public Bounds bounds { get { return WorldBounds(); } }

		internal virtual Bounds WorldBounds ()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return MeshBounds(filter != null ? filter.sharedMesh : null);
		}

		internal Bounds MeshBounds (Mesh mesh)
		{
			if (mesh == null) return new Bounds(transform.position, Vector3.zero);
			return mesh.bounds.Transformed(transform.localToWorldMatrix);
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		Gradient m_ColorGradient = new Gradient();

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
		}

		public void SetPosition (int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length) throw new IndexOutOfRangeException("LineRenderer.SetPosition index out of bounds!");
			m_Positions[index] = position;
		}

		public Gradient colorGradient { get { return m_ColorGradient; } set { m_ColorGradient = value ?? new Gradient(); } }

		internal override Bounds WorldBounds ()
		{
			if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
			// The points are in world space (Unity's default).
			var result = new Bounds(m_Positions[0], Vector3.zero);
			foreach (Vector3 p in m_Positions) result.Encapsulate(p);
			return result;
		}
	}

	public class SpriteRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}
}
