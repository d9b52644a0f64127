// Stand-in for UnityEngine's rendering objects (Mesh, MeshFilter, Renderer, MeshRenderer, Light); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum LightType { Directional = 1, Point = 2 }
    public enum LightShadows { None = 0 }

    /// <summary>Vertices and triangles (one sub-mesh). The getters return copies, as in the engine.</summary>
    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] verts = new Vector3[0];
        [SerializeField] int[] tris = new int[0];
        int version, boxVersion = -1, triVersion = -1;
        Vector3[] triLo, triHi;
        Vector3 vertexLo, vertexHi;

        public Mesh() { }

        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            // Unity refuses a vertex array smaller than the current triangles reference and logs
            // an error. This setter stores any array, so TriangleBoxes must skip triangles whose
            // indices then fall outside it.
            set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); version++; }
        }
        public int vertexCount => verts.Length;

        /// <summary>Indices past the vertices are refused.</summary>
        public int[] triangles
        {
            get => (int[])tris.Clone();
            set
            {
                var t = value ?? new int[0];
                // Unity logs a separate error when the index count is not a multiple of three;
                // here that case also gets the out-of-bounds message.
                if (t.Length % 3 != 0 || t.Any(i => i < 0 || i >= verts.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                tris = (int[])t.Clone();
                version++;
            }
        }

        /// <summary>Nothing reads a mesh's bounds here.</summary>
        public void RecalculateBounds() { }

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

        /// <summary>Box around the current vertices.</summary>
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
    }

    public class Renderer : Component
    {
    }

    public class MeshRenderer : Renderer { }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public LightShadows shadows = LightShadows.None;
        public int cullingMask = -1;
    }
}
