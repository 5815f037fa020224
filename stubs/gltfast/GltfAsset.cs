// Stand-in for glTFast's GltfAsset, GltfBoundsAsset, InstantiationSettings and ComponentType (GLTFast),
// written for this project's build; not the package. The file is read with SharpGLTF; each node of the main
// scene becomes a GameObject (glTF's right-handed axes mirrored on X, as the engine's are left-handed), with a MeshRenderer
// for a mesh when the instantiation mask lets meshes in. Nothing is rendered.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SharpGLTF.Schema2;
using UnityEngine;
using Matrix4x4 = System.Numerics.Matrix4x4;
using NVector3 = System.Numerics.Vector3;

namespace GLTFast
{
    [Flags]
    public enum ComponentType
    {
        Mesh = 1,
        Animation = 2
    }

    [Serializable]
    public class InstantiationSettings
    {
        public ComponentType Mask;
    }

    public class GltfAsset : MonoBehaviour
    {
        private static readonly HttpClient client = new();

        public string Url { get; set; }
        public bool LoadOnStartup { get; set; } = true;
        public InstantiationSettings InstantiationSettings { get; set; }

        protected virtual void Start()
        {
            if (LoadOnStartup && !string.IsNullOrEmpty(Url))
            {
                _ = Load(Url);
            }
        }

        public virtual async Task<bool> Load(string gltfUrl)
        {
            ModelRoot model;
            try
            {
                model = await Task.Run(() => Read(gltfUrl));
            }
            catch (Exception e)
            {
                Debug.LogError($"glTF: cannot load {gltfUrl}: {e.Message}");
                return false;
            }

            var scene = model.DefaultScene ?? model.LogicalScenes.FirstOrDefault();
            if (this == null || scene == null)
            {
                return false;
            }

            var root = new GameObject(scene.Name ?? "Scene");
            root.transform.SetParent(transform, false);
            // Only the Mesh flag is read, so Animation in the mask adds nothing, whereas glTFast
            // would set up the file's animation.
            bool meshes = InstantiationSettings == null || InstantiationSettings.Mask.HasFlag(ComponentType.Mesh);
            foreach (var node in scene.VisualChildren)
            {
                AddNode(node, root.transform, meshes);
            }
            OnSceneInstantiated(scene);
            return true;
        }

        protected virtual void OnSceneInstantiated(Scene scene)
        {
        }

        private static async Task<ModelRoot> Read(string url)
        {
            if (File.Exists(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return ModelRoot.Load(url);
            }
            if (uri.IsFile)
            {
                return ModelRoot.Load(uri.LocalPath);
            }

            var temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(uri.AbsolutePath));
            try
            {
                using (var response = await client.GetAsync(uri))
                {
                    response.EnsureSuccessStatusCode();
                    await File.WriteAllBytesAsync(temp, await response.Content.ReadAsByteArrayAsync());
                }
                return ModelRoot.Load(temp);
            }
            finally
            {
                File.Delete(temp);
            }
        }

        // A node with a mesh gets a renderer when the mask lets meshes in.
        private static void AddNode(Node node, Transform parent, bool meshes)
        {
            var go = new GameObject(node.Name ?? $"Node-{node.LogicalIndex}");
            go.transform.SetParent(parent, false);
            Matrix4x4.Decompose(node.LocalMatrix, out var s, out var r, out var t);
            go.transform.localPosition = new Vector3(-t.X, t.Y, t.Z);
            go.transform.localRotation = new Quaternion(r.X, -r.Y, -r.Z, r.W);
            go.transform.localScale = new Vector3(s.X, s.Y, s.Z);
            if (meshes && node.Mesh != null)
            {
                // The renderer gets no MeshFilter, mesh or material, whereas glTFast builds the
                // mesh and its materials and assigns them.
                go.AddComponent<MeshRenderer>();
            }
            foreach (var child in node.VisualChildren)
            {
                AddNode(child, go.transform, meshes);
            }
        }
    }

    public class GltfBoundsAsset : GltfAsset
    {
        public bool CreateBoxCollider { get; set; } = true;

        // Bounds of every mesh's POSITION min/max, carried through its node's matrix within the scene.
        protected override void OnSceneInstantiated(Scene scene)
        {
            if (!CreateBoxCollider)
            {
                return;
            }

            var min = new NVector3(float.MaxValue);
            var max = new NVector3(float.MinValue);
            foreach (var node in Node.Flatten(scene).Where(n => n.Mesh != null))
            {
                foreach (var primitive in node.Mesh.Primitives)
                {
                    var (lo, hi) = primitive.GetVertexAccessor("POSITION")?.Bounds ?? default;
                    if (lo == null || lo.Count < 3 || hi.Count < 3)
                    {
                        continue;
                    }
                    for (int i = 0; i < 8; i++)
                    {
                        var corner = new NVector3(
                            (float)((i & 1) == 0 ? lo[0] : hi[0]),
                            (float)((i & 2) == 0 ? lo[1] : hi[1]),
                            (float)((i & 4) == 0 ? lo[2] : hi[2]));
                        corner = NVector3.Transform(corner, node.WorldMatrix);
                        min = NVector3.Min(min, corner);
                        max = NVector3.Max(max, corner);
                    }
                }
            }
            if (min.X > max.X)
            {
                return;
            }

            var collider = gameObject.AddComponent<BoxCollider>();
            collider.center = new Vector3(-(min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2);
            collider.size = new Vector3(max.X - min.X, max.Y - min.Y, max.Z - min.Z);
        }
    }
}
