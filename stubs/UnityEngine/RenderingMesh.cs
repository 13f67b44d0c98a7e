// Stand-in for UnityEngine's Mesh, MeshFilter, Renderer, MeshRenderer, Material and Shader (data only, nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine {

	public class Mesh : Object {
		Vector3[] v, n;
		Vector2[] uvs;
		Color[] cols;
		int[] tris;
		bool blank = true;

		/// <summary>
		/// Unity's new Mesh is empty; this one starts as a unit quad, which is dropped when
		/// vertices are first assigned.
		/// </summary>
		public Mesh() {
			v = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
			n = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
			uvs = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			cols = new[] { Color.white, Color.white, Color.white, Color.white };
			tris = new[] { 0, 3, 1, 3, 0, 2 };
			RecalculateBounds();
		}

		public Vector3[] vertices {
			get { return (Vector3[])v.Clone(); }
			set {
				if (blank) Clear();
				v = (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public Vector3[] normals { get { return (Vector3[])n.Clone(); } set { blank = false; n = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { blank = false; uvs = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])cols.Clone(); } set { blank = false; cols = (Color[])value.Clone(); } }
		/// <summary>
		/// Indices are not checked against the vertex count here; Unity rejects triangles that
		/// reference out-of-range vertices and logs an error.
		/// </summary>
		public int[] triangles { get { return (int[])tris.Clone(); } set { blank = false; tris = (int[])value.Clone(); } }
		public int vertexCount => v.Length;
		public Bounds bounds { get; set; }

		public void Clear() {
			blank = false;
			v = n = new Vector3[0];
			uvs = new Vector2[0];
			cols = new Color[0];
			tris = new int[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds() {
			Bounds b = new Bounds(v.Length > 0 ? v[0] : Vector3.zero, Vector3.zero);
			foreach (Vector3 p in v) b.Encapsulate(p);
			bounds = b;
		}

		public void RecalculateNormals() {
			blank = false;
			n = new Vector3[v.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3) {
				Vector3 f = Vector3.Cross(v[tris[i + 1]] - v[tris[i]], v[tris[i + 2]] - v[tris[i]]).normalized;
				for (int k = 0; k < 3; k++) n[tris[i + k]] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
		}

		internal Mesh Duplicate() => new Mesh { v = v, n = n, uvs = uvs, cols = cols, tris = tris, bounds = bounds, blank = blank, name = name };
	}

	public class MeshFilter : Component {
		Mesh shared;
		bool own;

		public Mesh sharedMesh { get { return shared; } set { shared = value; own = false; } }

		public Mesh mesh {
			get {
				if (shared == null) { shared = new Mesh(); own = true; }
				if (!own) { shared = shared.Duplicate(); own = true; }
				return shared;
			}
			set { shared = value; own = true; }
		}
	}

	public class Renderer : Component {
		Material[] shared = new Material[1];
		bool own;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { sharedMaterials = new[] { value }; } }
		public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); own = false; } }
		public Material material { get { return materials[0]; } set { materials = new[] { value }; } }

		public Material[] materials {
			get {
				if (shared.Length == 0) shared = new Material[1];
				if (!own) for (int i = 0; i < shared.Length; i++) shared[i] = shared[i] == null ? new Material() : new Material(shared[i]);
				own = true;
				return (Material[])shared.Clone();
			}
			set { shared = (Material[])value.Clone(); own = true; }
		}

		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class MeshRenderer : Renderer {
		public override Bounds bounds {
			get {
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null) return base.bounds;
				Bounds local = f.sharedMesh.bounds, world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				Vector3 e = local.extents;
				for (int i = 1; i < 8; i++)
					world.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return world;
			}
		}
	}

	public class Shader : Object {
		static readonly Dictionary<string,Shader> found = new Dictionary<string,Shader>();

		/// <summary>
		/// Any name gives a shader here, and the same name returns the same instance; Unity's Find
		/// returns null for a name that has no shader.
		/// </summary>
		public static Shader Find(string name) {
			Shader s;
			if (!found.TryGetValue(name, out s)) found[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object {
		readonly Dictionary<string,object> props = new Dictionary<string,object>();

		public Shader shader;

		internal Material() : this(Shader.Find("Standard")) {}
		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source) {
			shader = source.shader;
			name = source.name;
			props = new Dictionary<string,object>(source.props);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string name, Color c) { props[name] = c; }
		public Color GetColor(string name) { object o; return props.TryGetValue(name, out o) ? (Color)o : Color.white; }
		public void SetTexture(string name, Texture t) { props[name] = t; }
		public Texture GetTexture(string name) { object o; return props.TryGetValue(name, out o) ? (Texture)o : null; }
	}
}
