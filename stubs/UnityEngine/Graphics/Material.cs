// Stand-in for Unity's Material, MaterialPropertyBlock and Shader (the Unity engine is not on this
// machine): nothing is drawn; the property values and keywords set on them are kept and read back,
// Shader.Find answers a shader of that name and PropertyToID gives stable ids. No shader runs, so
// global values go nowhere.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

		// A blank shader where a scene would have referenced one.
		internal Shader () { }

		public static Shader Find (string name)
		{
			lock (s_Shaders)
			{
				if (!s_Shaders.TryGetValue(name, out Shader shader) || shader == null)
				{
					shader = new Shader { name = name };
					s_Shaders[name] = shader;
				}
				return shader;
			}
		}

		public static int PropertyToID (string name)
		{
			lock (s_Ids)
			{
				if (!s_Ids.TryGetValue(name, out int id))
				{
					id = s_Ids.Count + 1;
					s_Ids[name] = id;
				}
				return id;
			}
		}

		public static void SetGlobalFloat (string name, float value) { }
	}

	// The values a material or property block holds, by property id.
	[Serializable]
	internal sealed class MaterialValues
	{
		public Dictionary<int, float> floats = new Dictionary<int, float>();
		public Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
		public Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

		public MaterialValues Copy ()
		{
			return new MaterialValues
			{
				floats = new Dictionary<int, float>(floats),
				vectors = new Dictionary<int, Vector4>(vectors),
				textures = new Dictionary<int, Texture>(textures)
			};
		}

		public Vector4 GetVector (int id) { return vectors.TryGetValue(id, out Vector4 value) ? value : default(Vector4); }

		public Color GetColor (int id)
		{
			Vector4 v = GetVector(id);
			return new Color(v.x, v.y, v.z, v.w);
		}

		public void SetColor (int id, Color color) { vectors[id] = new Vector4(color.r, color.g, color.b, color.a); }

		public Texture GetTexture (int id) { return textures.TryGetValue(id, out Texture value) ? value : null; }

	}

	public class Material : Object
	{
		Shader m_Shader;
		MaterialValues m_Values = new MaterialValues();
		HashSet<string> m_Keywords = new HashSet<string>();
		Dictionary<string, string> m_Tags = new Dictionary<string, string>();
		int m_RenderQueue = -1;

		// A blank material where a scene would have referenced one.
		internal Material () { m_Shader = Shader.Find("Standard"); }

		public Material (Shader shader)
		{
			m_Shader = shader;
		}

		public Material (Material source)
		{
			m_Shader = source.m_Shader;
			m_Values = source.m_Values.Copy();
			m_Keywords = new HashSet<string>(source.m_Keywords);
			m_Tags = new Dictionary<string, string>(source.m_Tags);
			m_RenderQueue = source.m_RenderQueue;
			enableInstancing = source.enableInstancing;
			name = source.name;
		}

		// Property values, keywords and render queue of the other material, as Unity copies them.
		public void CopyPropertiesFromMaterial (Material mat)
		{
			if (mat == null) throw new ArgumentNullException("mat");
			m_Values = mat.m_Values.Copy();
			m_Keywords = new HashSet<string>(mat.m_Keywords);
			m_RenderQueue = mat.m_RenderQueue;
		}

		public void SetOverrideTag (string tag, string val) { m_Tags[tag] = val; }

		// Activates a pass for GL drawing; nothing is drawn, the pass is always there.
		public bool SetPass (int pass) { return true; }

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

		// -1 means "the shader's queue", which is 2000 (geometry) for the shaders here.
		public int renderQueue
		{
			get { return m_RenderQueue < 0 ? 2000 : m_RenderQueue; }
			set { m_RenderQueue = value; }
		}

		public bool enableInstancing { get; set; }

		public Color color { get { return m_Values.GetColor(Shader.PropertyToID("_Color")); } set { SetColor("_Color", value); } }

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetFloat (string name, float value) { SetFloat(Shader.PropertyToID(name), value); }

		public void SetFloat (int nameID, float value) { m_Values.floats[nameID] = value; }

		// Unity keeps integer properties as floats.
		public void SetInt (string name, int value) { SetFloat(name, value); }

		public void SetColor (string name, Color value) { SetColor(Shader.PropertyToID(name), value); }

		public void SetColor (int nameID, Color value) { m_Values.SetColor(nameID, value); }

		public void SetVector (string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }

		public void SetVector (int nameID, Vector4 value) { m_Values.vectors[nameID] = value; }

		public void SetTexture (string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }

		public void SetTexture (int nameID, Texture value) { m_Values.textures[nameID] = value; }

		public Texture GetTexture (string name) { return GetTexture(Shader.PropertyToID(name)); }

		public Texture GetTexture (int nameID) { return m_Values.GetTexture(nameID); }

		// Offset and scale of a texture are kept as Unity does, in the "<name>_ST" vector
		// (scale in xy, offset in zw).
		Vector4 TextureST (string name)
		{
			int id = Shader.PropertyToID(name + "_ST");
			return m_Values.vectors.TryGetValue(id, out Vector4 st) ? st : new Vector4(1f, 1f, 0f, 0f);
		}

		public void SetTextureScale (string name, Vector2 value)
		{
			Vector4 st = TextureST(name);
			m_Values.vectors[Shader.PropertyToID(name + "_ST")] = new Vector4(value.x, value.y, st.z, st.w);
		}

		public void SetTextureOffset (string name, Vector2 value)
		{
			Vector4 st = TextureST(name);
			m_Values.vectors[Shader.PropertyToID(name + "_ST")] = new Vector4(st.x, st.y, value.x, value.y);
		}

		public void EnableKeyword (string keyword) { m_Keywords.Add(keyword); }

		public void DisableKeyword (string keyword) { m_Keywords.Remove(keyword); }

		public bool IsKeywordEnabled (string keyword) { return m_Keywords.Contains(keyword); }
	}

	public sealed class MaterialPropertyBlock
	{
		internal MaterialValues m_Values = new MaterialValues();

		public void SetFloat (string name, float value) { SetFloat(Shader.PropertyToID(name), value); }

		public void SetFloat (int nameID, float value) { m_Values.floats[nameID] = value; }

		public void SetColor (string name, Color value) { SetColor(Shader.PropertyToID(name), value); }

		public void SetColor (int nameID, Color value) { m_Values.SetColor(nameID, value); }
	}
}
