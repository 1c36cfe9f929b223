// Stand-in for the Unity standard-assets script MeshCombineUtility (not the original): combines
// mesh instances into one mesh, each moved by its matrix, with one submesh per target index.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Merges each instance's vertex positions (moved by its matrix), colors and second UVs into one
/// mesh, but never copies normals, tangents or first UVs, which the standard-assets script also
/// combines.
/// </summary>
public static class MeshCombineUtility
{
	public class MeshInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
		public int renderQueue;
		public int targetSubMeshIndex;
	}

	/// <summary>sortInstances orders each submesh's instances by render queue.</summary>
	public static Mesh Combine(List<MeshInstance> combines, bool sortInstances)
	{
		var vertices = new List<Vector3>();
		var colors = new List<Color>();
		var uv2 = new List<Vector2>();
		var submeshes = new SortedDictionary<int, List<int>>();
		var ordered = sortInstances ? combines.OrderBy(c => c.renderQueue).ToList() : combines;
		foreach (var instance in ordered)
		{
			if (instance.mesh == null)
				continue;
			int offset = vertices.Count;
			var meshVertices = instance.mesh.vertices;
			var meshColors = instance.mesh.colors;
			var meshUv2 = instance.mesh.uv2;
			for (int i = 0; i < meshVertices.Length; i++)
			{
				vertices.Add(instance.transform.MultiplyPoint(meshVertices[i]));
				colors.Add(i < meshColors.Length ? meshColors[i] : Color.white);
				uv2.Add(i < meshUv2.Length ? meshUv2[i] : new Vector2(0, 0));
			}
			List<int> triangles;
			if (!submeshes.TryGetValue(instance.targetSubMeshIndex, out triangles))
				submeshes[instance.targetSubMeshIndex] = triangles = new List<int>();
			triangles.AddRange(instance.mesh.GetTriangles(instance.subMeshIndex).Select(t => t + offset));
		}
		var combined = new Mesh { vertices = vertices.ToArray(), colors = colors.ToArray(), uv2 = uv2.ToArray() };
		combined.subMeshCount = submeshes.Count == 0 ? 1 : submeshes.Keys.Max() + 1;
		foreach (var submesh in submeshes)
			combined.SetTriangles(submesh.Value.ToArray(), submesh.Key);
		return combined;
	}
}
