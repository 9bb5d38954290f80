// Stand-in for the Siccity.GLTFUtility plug-in (runtime .glb/.gltf import), written from its one caller
// (MainController.loadGlbFromUrl). The file is read by SharpGLTF (SharpGLTF.Core); this file only turns
// SharpGLTF's model into engine objects: GameObjects per node, MeshFilter + MeshRenderer per mesh, clips.
//
// Coordinates: glTF is right-handed, the engine left-handed. As glTF importers for Unity do, the X axis
// is mirrored: positions and vertices (x, y, z) -> (-x, y, z), rotations (x, y, z, w) -> (x, -y, -z, w),
// scale unchanged, and each triangle's winding is flipped (a, b, c) -> (a, c, b).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using G = SharpGLTF.Schema2;
using N = System.Numerics;

namespace Siccity.GLTFUtility
{
    /// <summary>Import options; the caller passes the defaults.</summary>
    public class ImportSettings { }

    public static class Importer
    {
        /// <summary>
        /// Builds the file's default scene in the running scene and returns its root: the single root node,
        /// or a GameObject named after the file holding several. <paramref name="animations"/> gets one clip
        /// per glTF animation. Throws when the file cannot be read.
        /// </summary>
        public static GameObject LoadFromFile(string filepath, ImportSettings importSettings, out AnimationClip[] animations)
        {
            var model = G.ModelRoot.Load(filepath, new G.ReadSettings { Validation = SharpGLTF.Validation.ValidationMode.TryFix });
            var scene = model.DefaultScene ?? model.LogicalScenes.FirstOrDefault();
            var roots = scene != null ? scene.VisualChildren.ToList() : model.LogicalNodes.Where(n => n.VisualParent == null).ToList();

            GameObject root;
            if (roots.Count == 1) root = Build(roots[0], null);
            else
            {
                root = new GameObject(Path.GetFileNameWithoutExtension(filepath));
                foreach (var n in roots) Build(n, root.transform);
            }

            animations = model.LogicalAnimations.Select(a => new AnimationClip
            {
                name = string.IsNullOrEmpty(a.Name) ? "animation" + a.LogicalIndex : a.Name,
                length = a.Channels.Count == 0 ? 0f : a.Duration, // SharpGLTF: the largest sampler input time
            }).ToArray();
            return root;
        }

        static GameObject Build(G.Node node, Transform parent)
        {
            var go = new GameObject(string.IsNullOrEmpty(node.Name) ? "Node" + node.LogicalIndex : node.Name);
            if (parent != null) go.transform.SetParent(parent, false);
            var t = node.LocalTransform.GetDecomposed();
            go.transform.localPosition = Pos(t.Translation);
            go.transform.localRotation = new Quaternion(t.Rotation.X, -t.Rotation.Y, -t.Rotation.Z, t.Rotation.W);
            go.transform.localScale = new Vector3(t.Scale.X, t.Scale.Y, t.Scale.Z);

            if (node.Mesh != null)
            {
                // The engine stand-in's Mesh has no sub-meshes: the primitives are appended into one mesh,
                // with one material per primitive on the renderer.
                var vertices = new List<Vector3>();
                var triangles = new List<int>();
                var materials = new List<Material>();
                foreach (var prim in node.Mesh.Primitives)
                {
                    int offset = vertices.Count;
                    var positions = prim.GetVertexAccessor("POSITION")?.AsVector3Array();
                    if (positions != null) vertices.AddRange(positions.Select(Pos));
                    foreach (var (a, b, c) in prim.GetTriangleIndices())
                        triangles.AddRange(new[] { offset + a, offset + c, offset + b });
                    var m = prim.Material;
                    materials.Add(new Material(Shader.Find("Standard"))
                    {
                        name = !string.IsNullOrEmpty(m?.Name) ? m.Name : "material" + (m?.LogicalIndex ?? prim.LogicalIndex),
                    });
                }
                var mesh = new Mesh { name = string.IsNullOrEmpty(node.Mesh.Name) ? go.name : node.Mesh.Name };
                mesh.vertices = vertices.ToArray();
                mesh.triangles = triangles.ToArray();
                mesh.RecalculateBounds();
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>().sharedMaterials = materials.ToArray();
            }

            foreach (var child in node.VisualChildren) Build(child, go.transform);
            return go;
        }

        static Vector3 Pos(N.Vector3 v) => new Vector3(-v.X, v.Y, v.Z);
    }
}
