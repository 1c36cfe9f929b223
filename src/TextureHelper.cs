/*
 * Swaps materials and meshes across a GameObject hierarchy to highlight objects, fade them, tint
 * them grey or recolour them, and keeps static records so later calls can restore the originals.
 * _originalMaterial maps each renderer to its first-seen material. SetHighlighted, SetTransparency
 * and SetUnhighlighted all read and clear it, so restoring through one also ends the others'
 * effect. _pollutedMeshes caches one tinted copy per source mesh, shared by every object using
 * that mesh. _originalMeshes maps any copy made by TintObject or ShiftColor back to its source,
 * which UntintObject and RestoreMesh use. Shaders are loaded lazily before a material needs one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TextureHelper : MonoBehaviour
{
    static Shader transparentShader = null;
    static Shader normalShader = null;
    static Shader highlightShader = null;
    static Shader opaqueHighlightShader = null;
    static Shader etcHighlightShader = null;

    /// <summary>
    /// Added by the highlight shaders through "_HighlightColor"; alpha is 0.
    /// </summary>
    static Color highlightColor = new Color(0.1425f, 0.2075f, 0.0525f, 0);

    /// <summary>
    /// This is the "Daisy" color, we use it for most of our pollution effects.
    /// </summary>
    static Color32 PollutedTint = new Color32(184, 184, 184, 255);

    /// <summary>
    /// Maps a source mesh to its single tinted copy. Entries are never removed, so each copy lives
    /// as long as the program.
    /// </summary>
    private static Dictionary<Mesh, Mesh> _pollutedMeshes = new Dictionary<Mesh, Mesh>();
    private static Dictionary<Mesh, Mesh> _originalMeshes = new Dictionary<Mesh, Mesh>();

    private static Dictionary<Renderer, Material> _originalMaterial = new Dictionary<Renderer, Material>();

    /// <summary>
    /// Returns the cached tinted copy for a mesh, making it on first request.
    /// </summary>
    private static Mesh GetPollutedMesh(Mesh m)
    {
        // A mesh that is already a tinted copy stays as it is.
        if (_pollutedMeshes.ContainsValue(m))
        {
            return m;
        }
        if (!_pollutedMeshes.ContainsKey(m))
        {
            Mesh pm = (Mesh)Mesh.Instantiate(m);
            Color32[] colors = new Color32[m.vertices.Length];
            // A mesh with fewer vertex colours than vertices, such as one with none, gets the flat
            // tint on every vertex.
            if (m.colors.Length < colors.Length)
            {
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = PollutedTint;
                }
            }
            else
            {
                for (int i = 0; i < colors.Length; i++)
                {
                    Color32 c = m.colors[i];
                    // Multiplies each channel by the tint in integer arithmetic. For example,
                    // (200, 100, 50, 255) becomes (144, 72, 36, 255).
                    c.r = (byte)(PollutedTint.r * c.r / 255);
                    c.g = (byte)(PollutedTint.g * c.g / 255);
                    c.b = (byte)(PollutedTint.b * c.b / 255);
                    c.a = (byte)(PollutedTint.a * c.a / 255);
                    colors[i] = c;
                }
            }

            pm.colors32 = colors;
            _pollutedMeshes[m] = pm;

            // Store a reference back to the original mesh.. 
            // This is necessary because some of the code in this class 
            // mixes polluted and regular calls, which causes issues.
            _originalMeshes[pm] = m;
        }
        return _pollutedMeshes[m];
    }

    private static void LoadShadersIfNeeded()
    {
        if (transparentShader == null)
        {
            transparentShader = SVAssetManager.Load<Shader>("Shaders/AlphaWithFade");
        }
        if (normalShader == null)
        {
            normalShader = SVAssetManager.Load<Shader>("Shaders/UnlitTransparentColored");
        }
        if (highlightShader == null)
        {
            highlightShader = SVAssetManager.Load<Shader>("Shaders/HighlightSprite");
        }
        if (opaqueHighlightShader == null)
        {
            opaqueHighlightShader = SVAssetManager.Load<Shader>("Shaders/UnlitColoredHighlight");
        }
        if (etcHighlightShader == null)
        {
            etcHighlightShader = SVAssetManager.Load<Shader>("Shaders/ETCAlpha/HighlightSpriteETCAlpha");
        }
    }

    public static void RestoreMesh(GameObject target)
    {
        foreach (MeshFilter renderer in target.GetComponentsInChildren<MeshFilter>())
        {
            // ShiftColor leaves its copy as the shared mesh, so this matches the copies it stored
            // without making a new one.
            if (renderer.sharedMesh != null && _originalMeshes.ContainsKey(renderer.sharedMesh))
            {
                renderer.sharedMesh = _originalMeshes[renderer.sharedMesh];
            }
        }
        foreach (SkinnedMeshRenderer smc in target.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            if (_originalMeshes.ContainsKey(smc.sharedMesh))
            {
                smc.sharedMesh = _originalMeshes[smc.sharedMesh];
            }
        }
    }

    public static void SetHighlighted(GameObject target)
    {
        SetHighlighted(target, highlightColor);
    }
    public static void SetHighlighted(GameObject target, Color newColor)
    {
        LoadShadersIfNeeded();
        foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>())
        {
            // Skip anything with the grass mesh name in it on the island
            if (renderer.name.Contains("Expansion_Grass"))
            {
                continue;
            }

            // Skip partical mesh 
            if (renderer.gameObject.GetComponent<ParticleSystem>() != null)
            {
                continue;
            }

            // Records the material only once. Repeated highlights or fades then still know the
            // real original.
            if (!_originalMaterial.ContainsKey(renderer))
            {
                _originalMaterial[renderer] = renderer.sharedMaterial;
            }


            // Copied from the original, so highlighting again picks the shader by the original's.
            Material material = (Material)Material.Instantiate(_originalMaterial[renderer]);
            // Transparency
            if (material.shader.name.IndexOf("ETCAlpha") != -1)
            {
                material.shader = etcHighlightShader;
            }
            else if (material.shader.name.IndexOf("Texture with Vetex Color") != -1)
            {
                material.shader = opaqueHighlightShader;
            }
            else
            {
                // Non Transparent
                material.shader = highlightShader;
            }

            material.SetColor("_HighlightColor", newColor);

            // Keeps the highlighted copy in the same draw order as the original, whatever queue
            // the new shader uses.
            material.renderQueue = _originalMaterial[renderer].renderQueue;
            renderer.sharedMaterial = material;
        }
    }

    /// <summary>
    /// Hacky, makes it easier to change transparency for static art like buildings.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="alpha">Alpha.</param>
    public static void SetTransparency(GameObject target, float alpha)
    {
        MeshRenderer[] renderers = target.GetComponentsInChildren<MeshRenderer>();
        if (renderers.Length > 0)
        {
            LoadShadersIfNeeded();
            foreach (MeshRenderer renderer in renderers)
            {
                if (alpha < 1.0f)
                {
                    // The original is kept once, but the new material is copied from the current
                    // one, which may already be a highlighted or faded copy.
                    if (!_originalMaterial.ContainsKey(renderer))
                    {
                        _originalMaterial[renderer] = renderer.sharedMaterial;
                    }
                    Material material = (Material)Material.Instantiate(renderer.sharedMaterial);
                    // Transparency
                    material.shader = transparentShader;
                    material.SetFloat("_Fade", alpha);
                    renderer.sharedMaterial = material;

                }
                else
                {
                    // An alpha of 1 or more restores the original and forgets it. This also ends a
                    // highlight on the same renderer.
                    if (_originalMaterial.ContainsKey(renderer))
                    {
                        renderer.sharedMaterial = _originalMaterial[renderer];
                        _originalMaterial.Remove(renderer);
                    }
                }
            }
        }
    }

    public static void SetUnhighlighted(GameObject target)
    {
        LoadShadersIfNeeded();
        foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>())
        {
            if (_originalMaterial.ContainsKey(renderer))
            {
                renderer.sharedMaterial = _originalMaterial[renderer];
                _originalMaterial.Remove(renderer);
            }
        }
    }

    public static void ShiftColor(GameObject target, Color shiftColor)
    {
        foreach (MeshFilter renderer in target.GetComponentsInChildren<MeshFilter>())
        {
            Mesh origMesh = renderer.sharedMesh;
            // MeshFilter.mesh hands out a per-object copy and makes it the filter's mesh. After a
            // first shift, sharedMesh and mesh are the same copy.
            Mesh polluteMesh = renderer.mesh;
            Vector3[] vertices = polluteMesh.vertices;
            Color[] colors = new Color[vertices.Length];
            for (int v = 0; v < vertices.Length; v++)
            {
                // Every vertex gets the same colour, replacing any existing vertex colours.
                colors[v] = shiftColor;
            }
            polluteMesh.colors = colors;
            // A copy shifted before keeps the mesh it was first made from.
            if (!_originalMeshes.ContainsKey(polluteMesh))
            {
                _originalMeshes[polluteMesh] = origMesh;
            }
        }
        // Skinned renderers have no per-object mesh accessor, so a copy is made here by hand and
        // assigned.
        foreach (SkinnedMeshRenderer renderer in target.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            Mesh origMesh = renderer.sharedMesh;
            // A copy from an earlier shift is shifted again in place, as for mesh filters; a
            // shared tinted copy is copied.
            bool shiftedBefore = _originalMeshes.ContainsKey(origMesh) && !_pollutedMeshes.ContainsValue(origMesh);
            Mesh polluteMesh = shiftedBefore ? origMesh : (Mesh)Mesh.Instantiate(origMesh);
            Vector3[] vertices = polluteMesh.vertices;
            Color[] colors = new Color[vertices.Length];
            for (int v = 0; v < vertices.Length; v++)
            {
                colors[v] = shiftColor;
            }
            polluteMesh.colors = colors;
            if (!shiftedBefore)
            {
                _originalMeshes[polluteMesh] = origMesh;
            }
            renderer.sharedMesh = polluteMesh;

        }
    }

    /// <summary>
    /// Only readable meshes are swapped, since their vertex colours must be read and written. A
    /// null target does nothing.
    /// </summary>
    public static void TintObject(GameObject target)
    {
        if (target != null)
        {
            foreach (MeshFilter renderer in target.GetComponentsInChildren<MeshFilter>())
            {
                if (renderer.sharedMesh != null && renderer.sharedMesh.isReadable)
                {
                    renderer.sharedMesh = GetPollutedMesh(renderer.sharedMesh);
                }
            }
            foreach (SkinnedMeshRenderer renderer in target.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (renderer.sharedMesh != null && renderer.sharedMesh.isReadable)
                {
                    renderer.sharedMesh = GetPollutedMesh(renderer.sharedMesh);
                }
            }
        }
    }

    /// <summary>
    /// Swaps back any mesh that has a recorded source, whether it came from TintObject or
    /// ShiftColor.
    /// </summary>
    public static void UntintObject(GameObject target)
    {
        if (target != null)
        {
            foreach (MeshFilter renderer in target.GetComponentsInChildren<MeshFilter>())
            {
                if (renderer.sharedMesh != null && _originalMeshes.ContainsKey(renderer.sharedMesh))
                {
                    renderer.sharedMesh = _originalMeshes[renderer.sharedMesh];
                }
            }
            foreach (SkinnedMeshRenderer renderer in target.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (renderer.sharedMesh != null && _originalMeshes.ContainsKey(renderer.sharedMesh))
                {
                    renderer.sharedMesh = _originalMeshes[renderer.sharedMesh];
                }
            }
        }
    }
}
