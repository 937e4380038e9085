// Stand-in for UnityEngine.Camera, Graphics, LightProbes, Gizmos and UnityEngine.Rendering (CommandBuffer with a flat software rasteriser, enums, SphericalHarmonicsL2).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 2,
        CustomProvided = 4
    }

    /// <summary>
    /// Empty here, unlike Unity's SphericalHarmonicsL2, which holds nine coefficients per colour
    /// channel behind an indexer.
    /// </summary>
    public struct SphericalHarmonicsL2
    {
    }

    public struct RenderTargetIdentifier
    {
        internal readonly Texture Texture;

        public RenderTargetIdentifier(Texture tex)
        {
            Texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }

    /// <summary>
    /// Records commands and runs them on Graphics.ExecuteCommandBuffer. DrawMesh really draws: each triangle
    /// goes through projection * view * model and the pixels whose centres it covers are filled, flat, with
    /// the material's colour (red without a material); both windings are drawn, there is no depth test.
    /// </summary>
    public class CommandBuffer : IDisposable
    {
        private readonly List<Action<State>> _commands = new List<Action<State>>();

        public string name { get; set; }

        public void Clear() => _commands.Clear();
        public void Dispose() => _commands.Clear();

        public void SetRenderTarget(RenderTargetIdentifier rt) => _commands.Add(s => s.Target = rt.Texture as RenderTexture);

        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) => _commands.Add(s =>
        {
            s.View = view;
            s.Proj = proj;
        });

        /// <summary>
        /// clearDepth and depth are ignored because no depth buffer is kept, whereas Unity also
        /// clears depth when asked.
        /// </summary>
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) => _commands.Add(s =>
        {
            if (clearColor && s.Target != null) Array.Fill(s.Target.Pixels, (Color32)backgroundColor);
        });

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1,
            MaterialPropertyBlock properties = null) => _commands.Add(s =>
        {
            if (s.Target == null || mesh == null || submeshIndex < 0 || submeshIndex >= mesh.subMeshCount) return;
            var color = material != null ? (Color32)material.color : new Color32(255, 0, 0, 255);
            Rasterize(s.Target, s.Proj * s.View * matrix, mesh.vertices, mesh.GetTriangles(submeshIndex), color);
        });

        internal void Execute()
        {
            var state = new State { Target = RenderTexture.active };
            foreach (var command in _commands) command(state);
        }

        private static void Rasterize(RenderTexture target, Matrix4x4 m, Vector3[] vertices, int[] triangles, Color32 color)
        {
            int w = target.width, h = target.height;
            var pixels = target.Pixels;
            var sx = new float[vertices.Length];
            var sy = new float[vertices.Length];
            var sz = new float[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                var v = vertices[i];
                float cw = m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33;
                if (cw <= 1e-12f)
                {
                    sz[i] = float.NaN;
                    continue;
                }
                sx[i] = ((m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03) / cw * 0.5f + 0.5f) * w;
                sy[i] = ((m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13) / cw * 0.5f + 0.5f) * h;
                sz[i] = (m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23) / cw;
            }
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
                if (float.IsNaN(sz[a] + sz[b] + sz[c])) continue;
                // Outside the near/far range as a whole: clipped.
                if ((sz[a] < -1f && sz[b] < -1f && sz[c] < -1f) || (sz[a] > 1f && sz[b] > 1f && sz[c] > 1f)) continue;
                float area = Edge(sx[a], sy[a], sx[b], sy[b], sx[c], sy[c]);
                if (Math.Abs(area) < 1e-12f) continue;
                int x0 = Math.Max(0, (int)Math.Ceiling(Math.Min(sx[a], Math.Min(sx[b], sx[c])) - 0.5f));
                int x1 = Math.Min(w - 1, (int)Math.Floor(Math.Max(sx[a], Math.Max(sx[b], sx[c])) - 0.5f));
                int y0 = Math.Max(0, (int)Math.Ceiling(Math.Min(sy[a], Math.Min(sy[b], sy[c])) - 0.5f));
                int y1 = Math.Min(h - 1, (int)Math.Floor(Math.Max(sy[a], Math.Max(sy[b], sy[c])) - 0.5f));
                float sign = Math.Sign(area);
                for (int y = y0; y <= y1; y++)
                {
                    float py = y + 0.5f;
                    for (int x = x0; x <= x1; x++)
                    {
                        float px = x + 0.5f;
                        if (sign * Edge(sx[b], sy[b], sx[c], sy[c], px, py) >= 0f &&
                            sign * Edge(sx[c], sy[c], sx[a], sy[a], px, py) >= 0f &&
                            sign * Edge(sx[a], sy[a], sx[b], sy[b], px, py) >= 0f)
                            pixels[y * w + x] = color;
                    }
                }
            }
        }

        private static float Edge(float ax, float ay, float bx, float by, float px, float py) => (bx - ax) * (py - ay) - (by - ay) * (px - ax);

        private sealed class State
        {
            public RenderTexture Target;
            public Matrix4x4 View = Matrix4x4.identity;
            public Matrix4x4 Proj = Matrix4x4.identity;
        }
    }
}

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        /// <summary>Invoked by the frame's render step for each enabled camera before culling.</summary>
        public static CameraCallback onPreCull;

        private static readonly List<Camera> All = new List<Camera>();

        public Camera()
        {
            lock (All) All.Add(this);
        }

        /// <summary>The first live, enabled camera.</summary>
        public static Camera main
        {
            // Tags are not checked, so any enabled camera can be returned, whereas Unity's
            // Camera.main returns only an enabled camera tagged MainCamera.
            get
            {
                lock (All)
                {
                    All.RemoveAll(c => c == null);
                    return All.Find(c => c.enabled);
                }
            }
        }

        /// <summary>The frame's render step (after LateUpdate): each live, active and enabled camera culls, so onPreCull runs for it.</summary>
        internal static void Render()
        {
            Graphics.InstancedBatches.Clear();
            Camera[] cameras;
            lock (All)
            {
                All.RemoveAll(c => c == null);
                cameras = All.FindAll(c => c.isActiveAndEnabled).ToArray();
            }
            foreach (var camera in cameras) onPreCull?.Invoke(camera);
        }
    }

    public static class Graphics
    {
        public static void ExecuteCommandBuffer(CommandBuffer buffer) => buffer.Execute();

        /// <summary>
        /// Draws and records nothing, while Unity submits the mesh for rendering in the current
        /// frame; the overload below behaves the same way.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }

        /// <summary>
        /// Only records the mesh and a segment over the caller's matrix array and draws nothing,
        /// while Unity renders the instances; the other arguments are ignored.
        /// </summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count = -1,
            MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true,
            int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes)
        {
            if (count < 0) count = matrices.Length;
            if (count > 1023) throw new ArgumentOutOfRangeException(nameof(count), "An instanced draw takes at most 1023 matrices.");
            InstancedBatches.Add((mesh, new ArraySegment<Matrix4x4>(matrices, 0, count)));
        }

        /// <summary>What the last frame's render step was asked to draw instanced: each call's mesh and matrices, not copied (nothing is drawn).</summary>
        public static readonly List<(Mesh mesh, ArraySegment<Matrix4x4> matrices)> InstancedBatches = new List<(Mesh mesh, ArraySegment<Matrix4x4> matrices)>();
    }

    public sealed class LightProbes : Object
    {
        /// <summary>No probes are baked: the arrays are left as they are.</summary>
        public static void CalculateInterpolatedLightAndOcclusionProbes(Vector3[] positions, SphericalHarmonicsL2[] lightProbes, Vector4[] occlusionProbes) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>
        /// Draws nothing, and neither does DrawCube, whereas Unity draws the shape in the Scene
        /// view using color and matrix.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }

        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}
