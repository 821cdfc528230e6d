// Stand-in for Unity's rendering data: Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, SpriteRenderer),
// MeshFilter and Mesh, Material, Shader, Texture/Texture2D, Sprite, QualitySettings, Projector, LODGroup and
// UnityEngine.Rendering.ShadowCastingMode. Nothing is drawn: every object keeps what is set on it, renderers hand out
// per-renderer material copies the way Unity does, and Renderer.bounds is worked out from the mesh, sprite or text.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		// Shared materials, and for each slot the copy this renderer made itself (Renderer.material), if any.
		// Both arrays are replaced, never changed in place, so a copied component never shares a change.
		[SerializeField] Material[] m_materials = new Material[0];
		[NonSerialized] Material[] m_instances = new Material[0];

		[field: SerializeField] public bool enabled { get; set; } = true;
		[field: SerializeField] public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		[field: SerializeField] public bool receiveShadows { get; set; } = true;
		[field: SerializeField] public int sortingLayerID { get; set; }
		[field: SerializeField] public string sortingLayerName { get; set; } = "Default";
		[field: SerializeField] public int sortingOrder { get; set; }

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set
			{
				var list = m_materials.Length > 0 ? (Material[])m_materials.Clone() : new Material[1];
				list[0] = value;
				SetShared(list);
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { SetShared(value == null ? new Material[0] : (Material[])value.Clone()); }
		}

		// Reading gives this renderer its own copy of the shared material, made once.
		public Material material
		{
			get { return m_materials.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_materials.Length; i++) Instance(i);
				return (Material[])m_materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		// World-space box around what the renderer draws.
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds();
				Vector3 c = local.center, e = local.extents;
				Vector3 min = Vector3.zero, max = Vector3.zero;
				for (int i = 0; i < 8; i++)
				{
					var corner = new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z));
					Vector3 p = transform.TransformPoint(corner);
					if (i == 0) { min = p; max = p; continue; }
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		// The box in the object's own space; a renderer with nothing to draw has an empty box at its pivot.
		internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }

		void SetShared(Material[] list)
		{
			var owned = new Material[list.Length];
			for (int i = 0; i < list.Length && i < m_instances.Length; i++)
				if (ReferenceEquals(list[i], m_instances[i])) owned[i] = m_instances[i];
			m_materials = list;
			m_instances = owned;
		}

		Material Instance(int i)
		{
			Material shared = m_materials[i];
			if (ReferenceEquals(shared, null) || (i < m_instances.Length && ReferenceEquals(shared, m_instances[i]))) return shared;
			var copy = new Material(shared) { name = shared.name + " (Instance)" };
			var list = (Material[])m_materials.Clone();
			var owned = new Material[list.Length];
			Array.Copy(m_instances, owned, Math.Min(m_instances.Length, owned.Length));
			list[i] = copy;
			owned[i] = copy;
			m_materials = list;
			m_instances = owned;
			return copy;
		}
	}

	public class MeshRenderer : Renderer
	{
		// A TextMesh on the object sizes the box from its text; otherwise the MeshFilter's mesh does.
		internal override Bounds LocalBounds()
		{
			var text = GetComponent<TextMesh>();
			if (text != null) return text.LocalBounds();
			var filter = GetComponent<MeshFilter>();
			if (filter != null && filter.sharedMesh != null) return filter.sharedMesh.bounds;
			return base.LocalBounds();
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
		static Material s_defaultMaterial;

		[field: SerializeField] public Sprite sprite { get; set; }
		[field: SerializeField] public Color color { get; set; } = Color.white;

		// Like Unity, a new sprite renderer draws with the shared "Sprites-Default" material (white _Color).
		public SpriteRenderer()
		{
			if (s_defaultMaterial == null)
			{
				s_defaultMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
				s_defaultMaterial.color = Color.white;
			}
			sharedMaterial = s_defaultMaterial;
		}

		internal override Bounds LocalBounds() { return sprite != null ? sprite.bounds : base.LocalBounds(); }
	}

	public sealed class MeshFilter : Component
	{
		[NonSerialized] Mesh m_instance;

		[field: SerializeField] public Mesh sharedMesh { get; set; }

		// Reading gives this filter its own copy of the shared mesh, made once.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || ReferenceEquals(sharedMesh, m_instance)) return sharedMesh;
				m_instance = new Mesh { name = sharedMesh.name + " Instance", bounds = sharedMesh.bounds };
				sharedMesh = m_instance;
				return m_instance;
			}
			set { sharedMesh = value; }
		}
	}

	public sealed class Mesh : Object
	{
		public Bounds bounds { get; set; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
		readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_colors = new Dictionary<string, Color>(source.m_colors);
			m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
		}

		public Shader shader { get; set; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		// A property exists once it has been given a value (the stand-in shaders declare none of their own).
		public bool HasProperty(string name)
		{
			return m_floats.ContainsKey(name) || m_colors.ContainsKey(name) || m_vectors.ContainsKey(name) || m_textures.ContainsKey(name);
		}

		public void SetFloat(string name, float value) { m_floats[name] = value; }
		public float GetFloat(string name) { float v; return m_floats.TryGetValue(name, out v) ? v : 0f; }
		public void SetColor(string name, Color value) { m_colors[name] = value; }
		public Color GetColor(string name) { Color v; return m_colors.TryGetValue(name, out v) ? v : new Color(0f, 0f, 0f, 0f); }
		public void SetVector(string name, Vector4 value) { m_vectors[name] = value; }
		void SetTexture(string name, Texture value) { m_textures[name] = value; }
		Texture GetTexture(string name) { Texture v; return m_textures.TryGetValue(name, out v) ? v : null; }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, float> s_globalFloats = new Dictionary<string, float>();
		static readonly Dictionary<string, Vector4> s_globalVectors = new Dictionary<string, Vector4>();

		Shader() { }

		// Every name finds a shader; the same name gives the same shader.
		public static Shader Find(string name)
		{
			Shader s;
			if (!s_shaders.TryGetValue(name, out s)) s_shaders[name] = s = new Shader { name = name };
			return s;
		}

		public static void SetGlobalFloat(string name, float value) { s_globalFloats[name] = value; }
		public static float GetGlobalFloat(string name) { float v; return s_globalFloats.TryGetValue(name, out v) ? v : 0f; }
		public static void SetGlobalVector(string name, Vector4 value) { s_globalVectors[name] = value; }
		public static Vector4 GetGlobalVector(string name) { Vector4 v; return s_globalVectors.TryGetValue(name, out v) ? v : Vector4.zero; }
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public sealed class Texture2D : Texture
	{
		readonly Color[] m_pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color[width * height];
		}

		// Bilinear sample at normalized coordinates, pixel centres at (i + 0.5) / size, clamped at the edges.
		public Color GetPixelBilinear(float u, float v)
		{
			if (width == 0 || height == 0) return new Color(0f, 0f, 0f, 0f);
			float fx = u * width - 0.5f, fy = v * height - 0.5f;
			int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
			float tx = fx - x0, ty = fy - y0;
			Color a = Lerp(Pixel(x0, y0), Pixel(x0 + 1, y0), tx);
			Color b = Lerp(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), tx);
			return Lerp(a, b, ty);
		}

		Color Pixel(int x, int y)
		{
			x = Math.Max(0, Math.Min(width - 1, x));
			y = Math.Max(0, Math.Min(height - 1, y));
			return m_pixels[y * width + x];
		}

		static Color Lerp(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}

	public sealed class Sprite : Object
	{
		Sprite() { }

		Rect rect;
		// Pivot in pixels from the rect's lower-left corner.
		Vector2 pivot;
		float pixelsPerUnit;

		// Box in the sprite's own space, in world units, around the pivot.
		internal Bounds bounds
		{
			get
			{
				var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				var center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		// pivot is given relative to the rect (0..1), as in Unity.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite
			{
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit,
			};
		}
	}

	public static class QualitySettings
	{
		public static float shadowDistance { get; set; } = 150f;
		public static int shadowCascades { get; set; } = 4;
	}

	public sealed class Projector : Behaviour
	{
		[field: SerializeField] public float orthographicSize { get; set; } = 10f;
		[field: SerializeField] public float farClipPlane { get; set; } = 100f;
		[field: SerializeField] public int ignoreLayers { get; set; }
	}

	public class LODGroup : Component
	{
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1 }
}
