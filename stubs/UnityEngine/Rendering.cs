// Stand-in for UnityEngine's rendering objects (Mesh, MeshFilter, Renderer, MeshRenderer,
// Material, Shader, Light, RenderSettings): the values callers set and read back; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    /// <summary>Vertices and triangles (one sub-mesh). The getters return copies, as in the engine.</summary>
    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] verts = new Vector3[0];
        [SerializeField] int[] tris = new int[0];
        [SerializeField] Vector3[] norms = new Vector3[0];
        [SerializeField] Vector2[] uvs = new Vector2[0];
        [SerializeField] Color[] cols = new Color[0];
        [SerializeField] Bounds box;
        int version, boxVersion = -1, triVersion = -1;
        Vector3[] triLo, triHi;
        Vector3 vertexLo, vertexHi;

        public Mesh() { }

        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); version++; }
        }
        public int vertexCount => verts.Length;

        /// <summary>Setting triangles recalculates the bounds; indices past the vertices are refused.</summary>
        public int[] triangles
        {
            get => (int[])tris.Clone();
            set
            {
                var t = value ?? new int[0];
                if (t.Length % 3 != 0 || t.Any(i => i < 0 || i >= verts.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                tris = (int[])t.Clone();
                version++;
                RecalculateBounds();
            }
        }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = value == null ? new Color[0] : (Color[])value.Clone(); }
        public Bounds bounds { get => box; set => box = value; }
        public int subMeshCount => 1;

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
        public void SetUVs(int channel, List<Vector2> inUVs) { if (channel == 0) uv = inUVs?.ToArray(); }
        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
        public void SetTriangles(int[] inTriangles, int submesh) => triangles = inTriangles;
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles?.ToArray();
        public int[] GetTriangles(int submesh) => triangles;

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0];
            tris = new int[0];
            norms = new Vector3[0];
            uvs = new Vector2[0];
            cols = new Color[0];
            box = default;
            version++;
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = default; return; }
            VertexBox(out Vector3 lo, out Vector3 hi);
            box = new Bounds();
            box.SetMinMax(lo, hi);
        }

        /// <summary>Each vertex gets the normalized sum of its triangles' face normals, weighted by area.</summary>
        public void RecalculateNormals()
        {
            var sum = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var n = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                sum[tris[i]] += n;
                sum[tris[i + 1]] += n;
                sum[tris[i + 2]] += n;
            }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            norms = sum;
        }

        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }

        internal Vector3[] VertexArray => verts;

        /// <summary>Box around each triangle, for quick rejection in ray casts.</summary>
        internal void TriangleBoxes(out Vector3[] lo, out Vector3[] hi)
        {
            if (triVersion != version || triLo == null)
            {
                int count = tris.Length / 3;
                triLo = new Vector3[count];
                triHi = new Vector3[count];
                for (int i = 0; i < count; i++)
                {
                    int a = tris[3 * i], b = tris[3 * i + 1], c = tris[3 * i + 2];
                    if ((uint)a >= (uint)verts.Length || (uint)b >= (uint)verts.Length || (uint)c >= (uint)verts.Length) continue;
                    triLo[i] = Vector3.Min(verts[a], Vector3.Min(verts[b], verts[c]));
                    triHi[i] = Vector3.Max(verts[a], Vector3.Max(verts[b], verts[c]));
                }
                triVersion = version;
            }
            lo = triLo;
            hi = triHi;
        }
        internal int[] TriangleArray => tris;

        /// <summary>Box around the current vertices (kept apart from bounds, which only changes
        /// when recalculated or set).</summary>
        internal void VertexBox(out Vector3 lo, out Vector3 hi)
        {
            if (boxVersion != version)
            {
                vertexLo = verts.Length > 0 ? verts[0] : Vector3.zero;
                vertexHi = vertexLo;
                foreach (var v in verts)
                {
                    vertexLo = Vector3.Min(vertexLo, v);
                    vertexHi = Vector3.Max(vertexHi, v);
                }
                boxVersion = version;
            }
            lo = vertexLo;
            hi = vertexHi;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        bool ownMesh;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; ownMesh = false; } }

        /// <summary>This filter's own copy of the shared mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (ownMesh && m_Mesh != null) return m_Mesh;
                var copy = new Mesh();
                if (m_Mesh != null)
                {
                    copy.name = m_Mesh.name + " Instance";
                    copy.vertices = m_Mesh.VertexArray;
                    copy.triangles = m_Mesh.TriangleArray;
                    copy.normals = m_Mesh.normals;
                    copy.uv = m_Mesh.uv;
                    copy.colors = m_Mesh.colors;
                    copy.bounds = m_Mesh.bounds;
                }
                m_Mesh = copy;
                ownMesh = true;
                return copy;
            }
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        bool ownMaterials;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isVisible => m_Enabled && owner != null && owner.activeInHierarchy;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                var list = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                list[0] = value;
                m_Materials = list;
                ownMaterials = false;
            }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); ownMaterials = false; }
        }

        /// <summary>This renderer's own copies of its materials, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (!ownMaterials)
                {
                    m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    ownMaterials = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }
        public Material material
        {
            get { var list = materials; return list.Length > 0 ? list[0] : null; }
            set => sharedMaterial = value;
        }

        /// <summary>World box around the mesh of this object's MeshFilter (an empty box at the
        /// object's position when it has none).</summary>
        public Bounds bounds
        {
            get
            {
                var pose = new Pose3(transform);
                var mesh = LocalMesh();
                if (mesh == null || mesh.vertexCount == 0) return new Bounds(pose.position, Vector3.zero);
                var b = mesh.bounds;
                return pose.WorldBox(b.min, b.max);
            }
        }

        internal virtual Mesh LocalMesh()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        internal override Mesh LocalMesh() => m_Mesh;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        Shader() { }

        /// <summary>The stand-in has no shader library: every name is found, and the same name
        /// gives the same Shader.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (known.TryGetValue(name, out var s) && s) return s;
            s = new Shader { name = name };
            known[name] = s;
            return s;
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name ?? "", out int id)) ids[name ?? ""] = id = ids.Count + 1;
                return id;
            }
        }

        public int renderQueue => 2000;
    }

    /// <summary>Named colour and float properties kept as plain values. A new material has
    /// _Color (white).</summary>
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly HashSet<string> keywords = new HashSet<string>();
        Shader shaderRef;
        int queue = -1;

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            shaderRef = shader;
            colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            shaderRef = source.shaderRef;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get => shaderRef; set => shaderRef = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        /// <summary>-1 means the shader's queue.</summary>
        public int renderQueue { get => queue >= 0 || shaderRef == null ? queue : shaderRef.renderQueue; set => queue = value; }
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); if (value != null) keywords.UnionWith(value); } }

        public bool HasProperty(string name) => colors.ContainsKey(name) || floats.ContainsKey(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetInt(string name, int value) => floats[name] = value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) throw new ArgumentNullException(nameof(mat));
            foreach (var p in mat.colors) colors[p.Key] = p.Value;
            foreach (var p in mat.floats) floats[p.Key] = p.Value;
            keywords.Clear();
            keywords.UnionWith(mat.keywords);
            queue = mat.queue;
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public LightShadows shadows = LightShadows.None;
        public float shadowStrength = 1f;
        public int cullingMask = -1;
    }

    public static class RenderSettings
    {
        static RenderSettings() => Reset();

        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Material skybox { get; set; }
        public static Light sun { get; set; }

        internal static void Reset()
        {
            ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
            ambientIntensity = 1f;
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
            fogStartDistance = 0f;
            fogEndDistance = 300f;
            skybox = null;
            sun = null;
        }
    }
}
