/*
 * On Awake, and only while enabled, writes UVAnimationRate into the second UV channel of every
 * vertex of the shared mesh.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class WaterAnimation : MonoBehaviour {
    MeshFilter _meshFilter;
    public Vector2 UVAnimationRate = new Vector2(1, 0);

    void Awake() {
        if (enabled)
        {
            if (_meshFilter == null)
            {
                _meshFilter = GetComponent<MeshFilter>();
            }
            Mesh mesh = _meshFilter.sharedMesh;

            // The _animated suffix marks a mesh already written, so objects sharing one mesh write
            // uv2 once and keep the first object's rate.
            if (mesh != null && !mesh.name.EndsWith("_animated"))
            {
                var uv2 = new Vector2[mesh.vertexCount];
                for (int i = 0; i < mesh.vertexCount; i++)
                {
                    uv2[i] = UVAnimationRate;
                }
                mesh.uv2 = uv2;
                mesh.name += "_animated";
            }

            _meshFilter.sharedMesh = mesh;
        }
    }
}
