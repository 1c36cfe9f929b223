/*
 * Tests rendering and input helpers: merging a scenery object's child meshes by material and
 * splitting them back through a debug-server command, and a water animation writing its rate into
 * a shared mesh. It also tests highlight, fade, tint and color-shift changes, which must restore
 * the original material or mesh instances. The rest covers particle playback and render queues,
 * console watches, and two-finger pinch gestures. Quad builds the small mesh most tests share, and
 * objects made here are destroyed at the end of each test.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class GraphicsTests
{
    /// <summary>
    /// Builds a unit quad with four vertices and two triangles. The last vertex is half gray so the
    /// tint tests can tell it apart from the white ones.
    /// </summary>
    private static Mesh Quad(string name)
    {
        var mesh = new Mesh
        {
            name = name,
            vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1) },
            colors = new[] { Color.white, Color.white, Color.white, new Color(0.5f, 0.5f, 0.5f) },
        };
        // The winding 0,2,1 and 1,2,3 splits the quad along the diagonal from vertex 1 to vertex
        // 2.
        mesh.SetTriangles(new[] { 0, 2, 1, 1, 2, 3 }, 0);
        return mesh;
    }

    [Fact]
    public void SceneryCombinesPerMaterialAndUncombines()
    {
        _ = Game.Backend;
        var scenery = GameObject.Find("Scenery");
        var children = scenery.GetComponentsInChildren<MeshRenderer>().Where(r => r.gameObject != scenery).ToList();
        // Before combining, the fourth child already has 0.5 in uv2.x on every vertex. The
        // combined mesh must keep exactly those four entries.
        Assert.All(children[3].GetComponent<MeshFilter>().sharedMesh.uv2, uv => Assert.Equal(0.5f, uv.x));
        // The same command toggles. The first run merges the children into one mesh on the parent
        // and disables their renderers. The second run removes the combined filter and re-enables
        // them. An unknown command returns null.
        string said = SVDebugServer.Instance.Run("combineChildren");
        Assert.NotNull(said);

        var mesh = scenery.GetComponent<MeshFilter>().sharedMesh;
        var renderer = scenery.GetComponent<MeshRenderer>();
        Assert.Equal("Combined Mesh", mesh.name);
        // Four quads of four vertices give 16. The vertices are in the parent's space, so the
        // farthest one reaches x 3 and none goes past it.
        Assert.Equal(16, mesh.vertexCount);
        Assert.Contains(new Vector3(3, 0, 1), mesh.vertices);
        Assert.DoesNotContain(mesh.vertices, v => v.x > 3.01f);
        // There is one material per submesh, ordered by render queue 2000, 2050 and 2100, so the
        // mesh has three submeshes.
        Assert.Equal(new[] { "Grass", "Grass2050", "Water" }, renderer.materials.Select(m => m.name));
        Assert.Equal(new[] { 2000, 2050, 2100 }, renderer.materials.Select(m => m.renderQueue));
        Assert.Equal(3, mesh.subMeshCount);
        Assert.Equal(4, mesh.uv2.Count(uv => uv.x == 0.5f));
        Assert.All(children, r => Assert.False(r.enabled));
        Assert.True(renderer.enabled && scenery.isStatic);

        SVDebugServer.Instance.Run("combineChildren");
        Assert.Null(scenery.GetComponent<MeshFilter>());
        Assert.All(children, r => Assert.True(r.enabled));
        Assert.Null(SVDebugServer.Instance.Run("noSuchCommand"));
    }

    [Fact]
    public void WaterWritesItsRateIntoTheSharedMeshOnce()
    {
        var mesh = Quad("pond");
        GameObject Pond(float rate)
        {
            var go = new GameObject("Pond");
            // The components are added while the object is inactive, so WaterAnimation wakes up
            // only on SetActive(true), when the mesh is already assigned.
            go.SetActive(false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<WaterAnimation>().UVAnimationRate = new Vector2(rate, 0);
            go.SetActive(true);
            return go;
        }
        var first = Pond(0.25f);
        var second = Pond(0.75f);
        // Both ponds share one mesh. It is renamed with "_animated" and keeps the first pond's
        // rate of 0.25, because the second pond finds it already written.
        Assert.Equal("pond_animated", mesh.name);
        Assert.All(mesh.uv2, uv => Assert.Equal(0.25f, uv.x));
        var bare = new GameObject("Bare pond").AddComponent<WaterAnimation>();
        // When the object has no MeshFilter, the component adds one itself.
        Assert.NotNull(bare.GetComponent<MeshFilter>());
        Object.Destroy(first);
        Object.Destroy(second);
        Object.Destroy(bare.gameObject);
    }

    [Fact]
    public void HighlightsFadesTintsAndShiftsAreUndone()
    {
        _ = Game.Backend;
        var go = new GameObject("Barn");
        var renderer = go.AddComponent<MeshRenderer>();
        var original = new Material(Shader.Find("Unlit/Texture")) { name = "Barn", renderQueue = 2400 };
        renderer.sharedMaterial = original;
        var filter = go.AddComponent<MeshFilter>();
        var mesh = Quad("barn");
        filter.sharedMesh = mesh;
        // RestoreMesh on an object that was never changed leaves its mesh untouched.
        TextureHelper.RestoreMesh(go);
        Assert.Same(mesh, filter.sharedMesh);

        TextureHelper.SetHighlighted(go, Color.red);
        // Highlighting swaps in a highlight material with the given color and keeps the original
        // render queue of 2400. Unhighlighting restores the very same material instance.
        Assert.Equal(("Shaders/HighlightSprite", Color.red, 2400), (renderer.sharedMaterial.shader.name, renderer.sharedMaterial.GetColor("_HighlightColor"), renderer.sharedMaterial.renderQueue));
        TextureHelper.SetUnhighlighted(go);
        Assert.Same(original, renderer.sharedMaterial);

        TextureHelper.SetTransparency(go, 0.5f);
        // A fade below 1 swaps in a fade material, and setting 1 restores the original instance.
        Assert.Equal(("Shaders/AlphaWithFade", 0.5f), (renderer.sharedMaterial.shader.name, renderer.sharedMaterial.GetFloat("_Fade")));
        TextureHelper.SetTransparency(go, 1f);
        Assert.Same(original, renderer.sharedMaterial);

        // Tinting twice must apply the tint once. White becomes 184 and the half-gray vertex
        // becomes 92, the same factor applied a single time.
        TextureHelper.TintObject(go);
        TextureHelper.TintObject(go);
        Assert.NotSame(mesh, filter.sharedMesh);
        Assert.Equal(new Color32(184, 184, 184, 255), filter.sharedMesh.colors32[0]);
        Assert.Equal(new Color32(92, 92, 92, 255), filter.sharedMesh.colors32[3]);
        // Untinting and RestoreMesh both return the original shared mesh, which is unchanged
        // because tinting works on a copy.
        TextureHelper.UntintObject(go);
        Assert.Same(mesh, filter.sharedMesh);
        TextureHelper.TintObject(go);
        TextureHelper.RestoreMesh(go);
        Assert.Same(mesh, filter.sharedMesh);

        // A second shift replaces the first color instead of mixing with it. The copy ends all
        // green while the original's first three vertices stay white.
        TextureHelper.ShiftColor(go, Color.red);
        TextureHelper.ShiftColor(go, Color.green);
        Assert.All(filter.sharedMesh.colors, c => Assert.Equal(Color.green, c));
        Assert.All(mesh.colors.Take(3), c => Assert.Equal(Color.white, c));
        TextureHelper.RestoreMesh(go);
        Assert.Same(mesh, filter.sharedMesh);
        Object.Destroy(go);

        var scarecrow = new GameObject("Scarecrow").AddComponent<SkinnedMeshRenderer>();
        // A skinned renderer with a vertex-color shader gets a different highlight shader, and
        // highlighting it twice keeps that shader. A second color shift reuses the mesh copy made
        // by the first.
        scarecrow.sharedMaterial = new Material(Shader.Find("Custom/Texture with Vetex Color"));
        scarecrow.sharedMesh = mesh;
        TextureHelper.SetHighlighted(scarecrow.gameObject, Color.red);
        TextureHelper.SetHighlighted(scarecrow.gameObject, Color.green);
        Assert.Equal("Shaders/UnlitColoredHighlight", scarecrow.sharedMaterial.shader.name);
        TextureHelper.ShiftColor(scarecrow.gameObject, Color.red);
        var shifted = scarecrow.sharedMesh;
        TextureHelper.ShiftColor(scarecrow.gameObject, Color.green);
        Assert.Same(shifted, scarecrow.sharedMesh);
        TextureHelper.RestoreMesh(scarecrow.gameObject);
        Assert.Same(mesh, scarecrow.sharedMesh);
        Object.Destroy(scarecrow.gameObject);
    }

    [Fact]
    public void ParticlesPlayOnTheTriggerAndTheirQueuesRiseOnce()
    {
        var go = new GameObject("Smoke");
        var system = go.AddComponent<ParticleSystem>();
        system.Play();
        var control = go.AddComponent<ParticleScriptControl>();
        control.particlelist = new List<ParticleSystem> { system };
        // On the first step the control stops the system, which was already playing, because
        // TriggerPlay is false. It then follows the flag each step.
        Host.Step();
        Assert.False(system.isPlaying);
        control.TriggerPlay = true;
        Host.Step();
        Assert.True(system.isPlaying);
        control.TriggerPlay = false;
        Host.Step();
        Assert.False(system.isPlaying);
        Object.Destroy(go);

        var sparkle = new Material(Shader.Find("Particles/Additive")) { name = "Sparkle", renderQueue = 3000 };
        var smoke = new Material(Shader.Find("Particles/Alpha")) { name = "Smoke", renderQueue = 3000 };
        var sameName = new Material(Shader.Find("Particles/Alpha")) { name = "Smoke", renderQueue = 3000 };
        var effect = new GameObject("Effect");
        // sparkle is used twice, and sameName is a distinct material that carries smoke's name.
        foreach (var material in new[] { sparkle, smoke, sparkle, sameName })
        {
            var child = new GameObject("System");
            child.transform.parent = effect.transform;
            child.AddComponent<ParticleSystem>();
            child.AddComponent<ParticleSystemRenderer>().sharedMaterial = material;
        }
        effect.AddComponent<ChangePaticalMat>();
        // Each distinct material is raised from 3000 to 3500 only once, even when two systems use
        // it. A material named like an earlier one is skipped and stays at 3000. Instantiating a
        // copy of the effect does not raise the queues again.
        Assert.Equal((3500, 3500, 3000), (sparkle.renderQueue, smoke.renderQueue, sameName.renderQueue));
        var again = Object.Instantiate(effect);
        Assert.Equal((3500, 3500), (sparkle.renderQueue, smoke.renderQueue));
        Object.Destroy(again);
        Object.Destroy(effect);
    }

    [Fact]
    public void WatchesAreReadThroughTheConsole()
    {
        var seeds = new WatchInt("seeds") { Value = 3 };
        var speed = new WatchFloat("speed") { Value = 1.5f };
        var raining = new WatchBool("raining") { Value = true };
        // A watch keeps the name it was created with. The value change shows up, but renaming it
        // to "wet" leaves the entry under "raining".
        seeds.Value = 4;
        raining.Name = "wet";
        var read = SVDebugConsole.ReadWatches();
        Assert.Equal((4, 1.5f, true), (read["seeds"], read["speed"], read["raining"]));
    }

    [Fact]
    public void TwoTouchesPinchWithTheirDeltaAndGap()
    {
        var go = new GameObject("Pinch");
        var recognizer = go.AddComponent<PinchRecognizer>();
        var events = new List<(ContinuousGesturePhase, float, float)>();
        recognizer.OnGesture += g => events.Add((g.Phase, g.Delta, g.Gap));
        // Places a finger on the x axis, so the gap between two fingers is their x distance.
        Touch At(int finger, float x) => new Touch { fingerId = finger, position = new Vector2(x, 0) };
        try
        {
            // The gap goes 10, 16, 13. The first frame starts with delta 0, and each update
            // reports the change from the last gap, +6 then -3. Lifting both fingers ends the
            // pinch with delta 0 and the last gap.
            Input.SetTouches(At(0, 0), At(1, 10));
            Host.Step();
            Input.SetTouches(At(0, 0), At(1, 16));
            Host.Step();
            Input.SetTouches(At(0, 0), At(1, 13));
            Host.Step();
            Input.SetTouches();
            Host.Step();
        }
        finally
        {
            Input.SetTouches();
            Object.Destroy(go);
        }
        Assert.Equal(new[]
        {
            (ContinuousGesturePhase.Started, 0f, 10f),
            (ContinuousGesturePhase.Updated, 6f, 16f),
            (ContinuousGesturePhase.Updated, -3f, 13f),
            (ContinuousGesturePhase.Ended, 0f, 13f),
        }, events);

        var gesture = new PinchGesture();
        // Ready maps to None, while Failed and Ended both map to Ended.
        var phases = new[] { GestureRecognitionState.Ready, GestureRecognitionState.Started, GestureRecognitionState.InProgress, GestureRecognitionState.Failed, GestureRecognitionState.Ended }
            .Select(s => { gesture.State = s; return gesture.Phase; });
        Assert.Equal(new[] { ContinuousGesturePhase.None, ContinuousGesturePhase.Started, ContinuousGesturePhase.Updated, ContinuousGesturePhase.Ended, ContinuousGesturePhase.Ended }, phases);
    }
}
