// Stand-in for the Unity engine (not the engine itself): the data of meshes, materials, renderers
// and particle systems. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct Color32
	{
		public byte r, g, b, a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static implicit operator Color32(Color c)
		{
			return new Color32(To(c.r), To(c.g), To(c.b), To(c.a));
		}

		public static implicit operator Color(Color32 c)
		{
			return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		}

		private static byte To(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255); }
	}

	/// <summary>Vertices, colours, a second uv set and triangles per submesh. Arrays are handed out as copies.</summary>
	public sealed class Mesh : Object, ICloneable
	{
		private Vector3[] vertexArray = new Vector3[0];
		private Color[] colorArray = new Color[0];
		private Vector2[] uv2Array = new Vector2[0];
		private List<int[]> submeshes = new List<int[]> { new int[0] };

		public Mesh()
		{
			name = "";
		}

		public bool isReadable { get; set; } = true;
		public int vertexCount { get { return vertexArray.Length; } }
		public Vector3[] vertices { get { return (Vector3[])vertexArray.Clone(); } set { vertexArray = (Vector3[])value.Clone(); } }
		public Color[] colors { get { return (Color[])colorArray.Clone(); } set { colorArray = (Color[])value.Clone(); } }
		public Color32[] colors32 { get { return colorArray.Select(c => (Color32)c).ToArray(); } set { colorArray = value.Select(c => (Color)c).ToArray(); } }
		public Vector2[] uv2 { get { return (Vector2[])uv2Array.Clone(); } set { uv2Array = (Vector2[])value.Clone(); } }

		public int subMeshCount
		{
			get { return submeshes.Count; }
			set
			{
				while (submeshes.Count < value) submeshes.Add(new int[0]);
				if (submeshes.Count > value) submeshes.RemoveRange(value, submeshes.Count - value);
			}
		}

		public int[] GetTriangles(int submesh) { return (int[])submeshes[submesh].Clone(); }
		public void SetTriangles(int[] triangles, int submesh) { submeshes[submesh] = (int[])triangles.Clone(); }

		/// <summary>A copy with its own arrays, named as the engine names copies.</summary>
		public object Clone()
		{
			var copy = (Mesh)MemberwiseClone();
			copy.submeshes = submeshes.Select(t => (int[])t.Clone()).ToList();
			copy.name = name + "(Clone)";
			return copy;
		}
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>The shader of that name; shaders are data here, so every name has one.</summary>
		public static Shader Find(string name)
		{
			Shader shader;
			if (!shaders.TryGetValue(name, out shader))
				shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}

	public class Material : Object, ICloneable
	{
		private Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader == null ? "" : shader.name;
		}

		/// <summary>A copy of the source's name, shader, queue and properties.</summary>
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			properties = new Dictionary<string, object>(source.properties);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
		public Color GetColor(string propertyName) { object v; return properties.TryGetValue(propertyName, out v) ? (Color)v : Color.white; }
		public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
		public float GetFloat(string propertyName) { object v; return properties.TryGetValue(propertyName, out v) ? (float)v : 0f; }

		public object Clone() { var copy = new Material(this); copy.name = name + "(Clone)"; return copy; }
	}

	public class Renderer : Component
	{
		private Material[] shared = new Material[0];
		private Material instance;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { shared = new[] { value }; instance = null; }
		}

		public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); instance = null; } }

		/// <summary>This renderer's own copy of its first material, made on first use.</summary>
		public Material material
		{
			get
			{
				if (instance == null)
				{
					var copy = sharedMaterial == null ? new Material((Shader)null) : (Material)sharedMaterial.Clone();
					sharedMaterial = copy;
					instance = copy;
				}
				return instance;
			}
			set { sharedMaterial = value; instance = value; }
		}

		/// <summary>
		/// The shared materials are handed out and taken as they are, unlike Unity, where reading
		/// materials gives this renderer its own copies of them.
		/// </summary>
		public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public class ParticleSystemRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float startWidth { get; set; } = 1;
		public float endWidth { get; set; } = 1;
	}

	public class MeshFilter : Component
	{
		private Mesh instance;

		public Mesh sharedMesh { get; set; }

		/// <summary>On first use, a copy of the shared mesh that this filter keeps and uses from then on.</summary>
		public Mesh mesh
		{
			get
			{
				if (instance == null || sharedMesh != instance)
				{
					instance = sharedMesh == null ? new Mesh() : (Mesh)sharedMesh.Clone();
					sharedMesh = instance;
				}
				return instance;
			}
			set { sharedMesh = value; instance = value; }
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
}
