/*
 * Checks the visual-effect components one at a time. Each is built on a bare GameObject by Make,
 * with its private fields set by name, then run with Engine.Step and read back through its
 * renderer, its material, the shader globals or reflection. Get, and Set together with CreateMesh,
 * reach private members so the tests can see internal state such as stored scales, meshes and
 * buffers. MakeRain and MakeShadows build the rain and planar-shadow setups that several tests
 * share. Materials use the Standard shader so that texture offsets, scales and colours can be read
 * back.
 */
using System.Collections.Generic;
using System.Reflection;
using AlteDex;
using DesertWars;
using OBDEZA;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class EffectsTests : SceneTest
{
    /// <summary>
    /// Counts the spawn and despawn messages the pool sends to each copy.
    /// </summary>
    class Probe : MonoBehaviour
    {
        public int spawned, despawned;
        void OnSpawned() => spawned++;
        void OnDespawned() => despawned++;
    }

    /// <summary>
    /// Reads a field by name whatever its access. A missing field makes GetField return null, so
    /// GetValue throws.
    /// </summary>
    static object Get(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    static Material NewMaterial() => new Material(Shader.Find("Standard"));

    [Fact]
    public void BurnoutFollowsSinOfTime()
    {
        var burnout = Make<F3DBurnoutExample>("Turret");
        var part = new GameObject("Part").AddComponent<MeshRenderer>();
        part.sharedMaterial = NewMaterial();
        part.transform.SetParent(burnout.transform);
        // After π/2 of time the sine is 1, so the burnout value is 1.
        Engine.Step(Mathf.PI / 2);
        Assert.Equal(1f, part.sharedMaterial.GetFloat("_BurnOut"), 3);
        // A further π of time puts the sine at -1, yet the value reads 0 and does not go negative.
        Engine.Step(Mathf.PI);
        Assert.Equal(0f, part.sharedMaterial.GetFloat("_BurnOut"));
    }

    [Fact]
    public void CurvedBeamArcsToTheTargetWithAScrollingTexture()
    {
        var dest = new GameObject("Target").transform;
        dest.position = new Vector3(10, 0, 0);
        // Five points span the 10 m to the target with a 2 m arc height.
        var beam = Make<F3DCurvedBeam>("Beam", "dest", dest, "curvePoints", 5, "curveHeight", 2f, "UVTime", 1f, "beamScale", 10f);
        var line = beam.GetComponent<LineRenderer>();
        line.sharedMaterial = NewMaterial();
        Engine.Step(0.5f);
        Assert.Equal(5, line.positionCount);
        // Point 1 sits a quarter of the way along: x = 2.5 and y = 2·sin(π/4) ≈ 1.414. The arc is
        // therefore a sine over the span, and the middle point reaches the full 2 m.
        Assert.Equal((2.5f, 1.414f), (line.GetPosition(1).x, Mathf.Round(line.GetPosition(1).y * 1000) / 1000));
        Assert.Equal(new Vector3(5, 2, 0), line.GetPosition(2));
        Assert.Equal(new Vector3(10, 0, 0), line.GetPosition(4));
        Assert.Equal(new Vector2(10, 1), line.sharedMaterial.GetTextureScale("_MainTex"));
        Assert.InRange(line.sharedMaterial.GetTextureOffset("_MainTex").x, 0.5f, 5.5f);
    }

    [Fact]
    public void ParticleScaleStoresTheStartScale()
    {
        var scale = Make<F3DParticleScale>("Fx", "ParticleScale", 2f);
        Engine.Step(0.1f);
        // The ParticleScale of 2 is what the component holds as its previous scale after the first
        // frame.
        Assert.Equal(2f, Get(scale, "prevScale"));
    }

    [Fact]
    public void PoolOldSpawnsAndDespawnsPrewarmedCopiesAndAudioSources()
    {
        var prefab = new GameObject("Spark", typeof(Probe)).transform;
        var clip = Resources.Load<AudioClip>("Sounds/Zap");
        var pool = Make<F3DPoolOld>("Pool", "poolItems", new[] { prefab }, "poolLength", new[] { 2 },
            "audioPoolItems", new[] { clip }, "audioPoolLength", new[] { 1 }, "audioSourcePrefab", new GameObject("Audio", typeof(AudioSource)).transform);
        Engine.Step(0.1f);
        // Two prewarmed copies of the prefab plus one audio source make three children of the
        // pool.
        Assert.Equal(3, pool.transform.childCount);

        var copy = pool.Spawn(prefab, new Vector3(1, 2, 3), Quaternion.identity, new GameObject("Car").transform);
        Assert.NotNull(pool.Spawn(prefab, Vector3.zero, Quaternion.identity, null));
        // The pool length of 2 caps the copies, so a third spawn returns null instead of creating
        // one.
        Assert.Null(pool.Spawn(prefab, Vector3.zero, Quaternion.identity, null));
        Assert.Equal((new Vector3(1, 2, 3), 1), (copy.position, copy.GetComponent<Probe>().spawned));
        pool.Despawn(copy);
        // Despawn deactivates the copy, sends it the despawn message and puts it back under the
        // pool.
        Assert.Equal((false, 1, pool.transform), (copy.gameObject.activeSelf, copy.GetComponent<Probe>().despawned, copy.parent));

        var source = pool.SpawnAudio(clip, Vector3.one, null);
        Assert.Equal((clip, Vector3.one), (source.clip, source.transform.position));
        // The only audio source is already in use, so a second request returns null.
        Assert.Null(pool.SpawnAudio(clip, Vector3.one, null));
    }

    [Fact]
    public void PulsewaveGrowsFadesAndLoops()
    {
        var renderer = Make<MeshRenderer>("Wave");
        renderer.sharedMaterial = NewMaterial();
        var wave = renderer.gameObject.AddComponent<F3DPulsewave>();
        wave.ScaleSize = new Vector3(4, 4, 4);
        wave.duration = 2f;
        wave.maxAlpha = 0.5f;
        wave.defaultColor = Color.red;
        wave.alphaCurve = AnimationCurve.Linear(0, 1, 1, 0);
        Engine.Step(0.5f);
        // At 0.5 s of a 2 s duration the progress is 0.25, so the scale is 4 × 0.25 = 1.
        Assert.Equal(Vector3.one, wave.transform.localScale);
        // The linear curve at 0.25 gives 0.75, and times maxAlpha 0.5 that makes an alpha of 0.375
        // on the default red.
        Assert.Equal(new Color(1, 0, 0, 0.375f), renderer.sharedMaterial.GetColor("_TintColor"));
        for (int i = 0; i < 3; i++) Engine.Step(0.5f);
        // At 2 s the wave wraps back to zero scale and starts its next loop.
        Assert.Equal(Vector3.zero, wave.transform.localScale);
    }

    [Fact]
    public void LightningJittersOnItsTimerAndScrollsItsUVs()
    {
        var line = Make<LineRenderer>("Line");
        line.sharedMaterial = NewMaterial();
        var lightning = Make<F3DLightningAdditional>("Lightning", "LineRendererMain", line, "Oscillate", true, "Points", 5,
            "OscillateTime", 0.1f, "BeamLength", 20f, "Amplitude", 1f, "AnimateUV", true, "UVTime", 1.5f);
        lightning.OscillateThis();
        Engine.Step(0.1f);
        // Five Points gives ten line positions.
        Assert.Equal(10, line.positionCount);
        Assert.Equal((Vector3.zero, new Vector3(0, 0, 20)), (line.GetPosition(0), line.GetPosition(9)));
        // The positions are spread evenly over the 20 m beam, so position 4 sits at 20/9·4 ≈ 8.89
        // on z, jittered on x within the 1 m amplitude.
        Assert.Equal(20f / 9 * 4, line.GetPosition(4).z, 4);
        Assert.InRange(line.GetPosition(4).x, -1f, 1f);
        // A UVTime of 1.5 over 0.1 s moves the offset by 0.15 from the random start offset that
        // the component keeps.
        Assert.Equal(0.15f + (float)Get(lightning, "initialBeamOffset"), line.sharedMaterial.GetTextureOffset("_MainTex").x, 4);

        // Once disabled, the component no longer rewrites the line, even when its oscillation
        // timer runs out.
        lightning.enabled = false;
        line.positionCount = 0;
        Engine.Step(0.2f);
        Assert.Equal(0, line.positionCount);
    }

    [Fact]
    public void ParticleCollisionSwitchesOnAfterTheDelay()
    {
        var particles = Make<ParticleSystem>("Sparks");
        var delayed = Make<DelayedParticleSystemCollision>("Delay", "_particleSystem", particles, "_delay", 0.5f);
        // The 0.5 s delay ends between 0.3 s and 0.6 s; disabling the component turns collision
        // off again at once.
        Engine.Step(0.3f);
        Assert.False(particles.collision.enabled);
        Engine.Step(0.3f);
        Assert.True(particles.collision.enabled);
        delayed.enabled = false;
        Assert.False(particles.collision.enabled);
    }

    [Fact]
    public void ScrollingUVsOffsetTheTextureWhileTheRendererIsEnabled()
    {
        var renderer = Make<MeshRenderer>("Tracks");
        renderer.sharedMaterials = new[] { NewMaterial(), NewMaterial() };
        Make<ScrollingUVs>("Scroller", "_renderer", renderer, "materialIndex", 1, "uvAnimationRate", new Vector2(0.5f, 0));
        // Four 0.1 s frames at 0.5 per second move material 1 by 0.2.
        for (int i = 0; i < 4; i++) Engine.Step(0.1f);
        Assert.Equal(new Vector2(0.2f, 0), renderer.sharedMaterials[1].GetTextureOffset("_MainTex"));
        renderer.enabled = false;
        // While the renderer is disabled the offset stays put, and it resumes from 0.2 once the
        // renderer is enabled again.
        Engine.Step(0.1f);
        Assert.Equal(new Vector2(0.2f, 0), renderer.sharedMaterials[1].GetTextureOffset("_MainTex"));
        renderer.enabled = true;
        Engine.Step(0.1f);
        Assert.Equal(new Vector2(0.3f, 0), renderer.sharedMaterials[1].GetTextureOffset("_MainTex"));
    }

    [Fact]
    public void ReflectionProbeUsageIsOverriddenWhileEnabled()
    {
        var renderer = Make<MeshRenderer>("Body");
        var settings = Make<SetMeshRendererSettings>("Settings", "_renderer", renderer, "_reflectionProbeUsage", ReflectionProbeUsage.Off);
        Assert.Equal(ReflectionProbeUsage.Off, renderer.reflectionProbeUsage);
        settings.enabled = false;
        // Disabling the component brings back BlendProbes, the renderer's usage before the
        // override.
        Assert.Equal(ReflectionProbeUsage.BlendProbes, renderer.reflectionProbeUsage);
    }

    /// <summary>
    /// Builds a rain manager over a 20 m area and 10 m height, with one RainBox child per x given,
    /// in the order given.
    /// </summary>
    static RainManager MakeRain(Mesh[] meshes, Camera camera, params float[] boxesX)
    {
        var manager = Make<RainManager>("Rain", "preGennedMeshes", meshes, "_camera", camera, "areaSize", 20f, "areaHeight", 10f,
            "fallingSpeed", 5f, "rotationSpeed", 90f);
        foreach (var x in boxesX)
        {
            var box = new GameObject("Box", typeof(MeshFilter), typeof(RainBox)).transform;
            box.SetParent(manager.transform);
            box.position = new Vector3(x, 0, 0);
        }
        return manager;
    }

    [Fact]
    public void RainBoxTakesAMeshFallsSpinsAndWraps()
    {
        var meshes = new[] { new Mesh(), null, new Mesh() };
        var boxes = MakeRain(meshes, null, 0, 20).GetComponentsInChildren<RainBox>();
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        // The null entry in the middle is skipped, so the second box gets meshes[2].
        Assert.Equal((meshes[0], meshes[2]), (boxes[0].GetComponent<MeshFilter>().sharedMesh, boxes[1].GetComponent<MeshFilter>().sharedMesh));
        // Only one of the two frames moves the box: 0.1 s at 5 m/s gives -0.5, and at 90°/s gives
        // 9°.
        Assert.Equal(-0.5f, boxes[0].transform.position.y, 4);
        Assert.Equal(9f, boxes[0].transform.eulerAngles.y, 3);

        boxes[0].transform.position = new Vector3(0, -9.6f, 0);
        Engine.Step(0.1f);
        // -9.6 less 0.5 is -10.1, past the 10 m height, so the box is lifted by 20 m to 9.9.
        Assert.Equal(9.9f, boxes[0].transform.position.y, 4);
    }

    [Fact]
    public void RainManagerHandsOutMeshesInTurnAndMovesColumnsAfterTheCamera()
    {
        var camera = Make<Camera>("Camera");
        var meshes = new[] { new Mesh(), new Mesh(), new Mesh() };
        var manager = MakeRain(meshes, camera, 0, 0, 20, 20);
        Engine.Step(0.1f);
        // The four boxes took meshes 0, 1, 2 and 0 in turn, so the next mesh handed out is
        // meshes[1].
        Assert.Same(meshes[1], manager.GetPreGennedMesh());

        camera.transform.position = new Vector3(25, 0, 0);
        Engine.Step(0.1f);
        var xs = new List<float>();
        foreach (var box in manager.GetComponentsInChildren<RainBox>()) xs.Add(box.transform.position.x);
        // With the camera at x 25, the columns at 0 are 25 m behind and jump 40 m ahead, while
        // those at 20 are only 5 m away and stay.
        Assert.Equal(new[] { 40f, 40f, 20f, 20f }, xs);
        // A flake's quad: its diagonals cross at its centre.
        camera.tag = "MainCamera";
        Set(manager, "numberOfParticles", 1);
        Set(manager, "particleSize", 1f);
        // CreateMesh is private, so it is invoked by reflection after one particle of size 1 has
        // been set.
        var v = ((Mesh)typeof(RainManager).GetMethod("CreateMesh", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, null)).vertices;
        Assert.True(v[0] + v[2] == v[1] + v[3]);
    }

    [Fact]
    public void FlareProxyRegistersWhileEnabledAndReportsItsColour()
    {
        Engine.Step(0.1f);
        var a = Make<FlareProxy>("A", "_color", new Color32(255, 200, 0, 255));
        var b = Make<FlareProxy>("B");
        // Instances lists the proxies in the order they were enabled.
        Assert.Equal(new[] { a, b }, FlareProxy.Instances);
        Assert.Equal(new Color32(255, 200, 0, 255), a.GetColor());
        Engine.Step(0.1f);
        b.enabled = false;
        // Disabling a proxy takes it off the list.
        Assert.Equal((1, 2), (FlareProxy.Instances.Count, FlareProxy.InstanceListTimestamp));
    }

    [Fact]
    public void FlaresRendererBuildsTheFlareMeshAndCompositesItInOnRenderImage()
    {
        var quad = new Mesh { vertices = new Vector3[4], uv = new Vector2[4], triangles = new[] { 0, 1, 2, 0, 2, 3 } };
        var blur = NewMaterial();
        var flares = Make<Camera>("Camera").gameObject.AddComponent<FlaresRenderer>();
        Set(flares, "_flareMesh", quad);
        Set(flares, "_material", blur);
        Make<FlareProxy>("Facing", "_color", new Color32(255, 255, 255, 255)).transform.rotation = Quaternion.LookRotation(Vector3.back);
        // A unit vector (0.9375 + 0.0625 = 1) a quarter of the way toward the back direction; this
        // flare's colour comes out at half white.
        Make<FlareProxy>("Aside", "_color", new Color32(255, 255, 255, 255)).transform.rotation = Quaternion.LookRotation(new Vector3(Mathf.Sqrt(0.9375f), 0, -0.25f));
        Engine.Step(0.1f);

        var mesh = (Mesh)Get(flares, "_mesh");
        Assert.Equal(8, mesh.vertexCount);
        Assert.Equal((Color.white, Color.white * 0.5f), (mesh.colors[0], mesh.colors[4]));
        // Each flare adds the quad's four vertices and two triangles, with the second flare's
        // indexes offset by four.
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 }, mesh.triangles);
        Assert.Equal((240, 135), (blur.GetTexture("_FlareBuffer").width, blur.GetTexture("_FlareBuffer").height));
        // RenderTexture.active is back to null after the composite.
        Assert.Null(RenderTexture.active);
        // A shader pass that fails to set still gives the intensity buffer back.
        var pool = new[] { RenderTexture.GetTemporary(1920, 1080, 24), RenderTexture.GetTemporary(1920, 1080, 24) };
        foreach (var t in pool) RenderTexture.ReleaseTemporary(t);
        // A material with a null shader makes the intensity pass fail.
        Set(flares, "_flareIntensityMaterial", new Material((Shader)null));
        Engine.Step(0.1f);
        // Getting both temporaries again shows that the intensity buffer went back to the pool
        // despite the failed pass.
        Assert.Contains(RenderTexture.GetTemporary(1920, 1080, 24), pool);
        Assert.Contains(RenderTexture.GetTemporary(1920, 1080, 24), pool);
    }

    /// <summary>
    /// Sets up a main camera with a 90° field of view and an aspect of 1, so its frustum's
    /// half-width equals the distance. The shadow renderer goes on a second camera with a 256×128
    /// target and a 1–10 m range.
    /// </summary>
    static PlanarShadowRenderer MakeShadows(out Camera main, out Camera light)
    {
        main = Make<Camera>("Main");
        main.tag = "MainCamera";
        main.fieldOfView = 90;
        main.aspect = 1;
        light = Make<Camera>("Shadows");
        var shadows = light.gameObject.AddComponent<PlanarShadowRenderer>();
        Set(shadows, "_shadowResolutionX", 256);
        Set(shadows, "_shadowResolutionY", 128);
        Set(shadows, "_shadowNearClipPlane", 1f);
        Set(shadows, "_shadowFarClipPlane", 10f);
        return shadows;
    }

    [Fact]
    public void PlanarShadowCasterRegistersItsRenderer()
    {
        var shadows = MakeShadows(out _, out _);
        var body = Make<MeshRenderer>("Body");
        var caster = body.gameObject.AddComponent<PlanarShadowCaster>();
        // Enabling the caster registers its renderer with the shadow renderer, and disabling it
        // removes the renderer.
        Assert.Equal(new Renderer[] { body }, (List<Renderer>)Get(shadows, "_renderers"));
        caster.enabled = false;
        Assert.Empty((List<Renderer>)Get(shadows, "_renderers"));
    }

    [Fact]
    public void PlanarShadowRendererRendersTheCastersBeforeTheMainCamera()
    {
        var shadows = MakeShadows(out var main, out var light);
        main.transform.position = new Vector3(10, 0, 0);
        main.transform.rotation = Quaternion.Euler(0, 30, 0);
        Make<MeshRenderer>("Car").gameObject.AddComponent<PlanarShadowCaster>();
        Make<MeshRenderer>("Bot").gameObject.AddComponent<PlanarShadowCaster>();
        // The keyword is on as soon as the shadow renderer is enabled, before any frame has run.
        Assert.True(Shader.IsKeywordEnabled("ENABLE_PLANAR_SHADOWS"));
        Engine.Step(0.1f);

        var texture = (RenderTexture)Shader.GetGlobalTexture("_PlanarShadowTexture");
        Assert.Equal((256, 128, RenderTextureFormat.RG16), (texture.width, texture.height, texture.format));
        // One draw per caster is queued in the light camera's command buffer before opaque
        // geometry.
        Assert.Equal(2, light.GetCommandBuffers(CameraEvent.BeforeForwardOpaque)[0].draws.Count);
        Assert.Equal(-0.95f, Shader.GetGlobalMatrix("_PlanarShadowMatrix_VP").MultiplyPoint(main.transform.position).x, 4);

        shadows.enabled = false;
        // Once disabled, the keyword is off and the white texture is set, so no shadow is applied;
        // after re-enabling and one frame, a render texture is set again.
        Assert.Equal((false, Texture2D.whiteTexture), (Shader.IsKeywordEnabled("ENABLE_PLANAR_SHADOWS"), Shader.GetGlobalTexture("_PlanarShadowTexture")));
        shadows.enabled = true;
        Engine.Step(0.1f);
        Assert.IsType<RenderTexture>(Shader.GetGlobalTexture("_PlanarShadowTexture"));
    }

    [Fact]
    public void PlanarShadowOrthoMatrixFitsTheMainFrustum()
    {
        MakeShadows(out _, out var light);
        Engine.Step(0.1f);
        Assert.Equal(10f, light.farClipPlane, 4);
        // At 90° and aspect 1 the 10 m far plane has a half-width of 10, so the orthographic box
        // spans ±10 in x, y and z.
        var expected = Matrix4x4.Ortho(-10, 10, -10, 10, -10, 10);
        for (int i = 0; i < 16; i++) Assert.Equal(expected[i], light.projectionMatrix[i], 3);
    }

    /// <summary>
    /// Records BlurBehind.viewport while the camera renders.
    /// </summary>
    class ViewportProbe : MonoBehaviour { public Rect seen; void OnPreRender() => seen = BlurBehind.viewport; }

    [Fact]
    public void WeaponViewSwapsThePresetModelAndExposesItsShootSlots()
    {
        var model = new GameObject("Sniper", typeof(MeshRenderer), typeof(HitChance));
        // The prefab carries yaw, pitch and two shoot slots, which are found by name.
        foreach (var part in new[] { "yaw", "pitch", "shootslot1", "shootslot2" }) new GameObject(part).transform.SetParent(model.transform);
        var view = Make<F3DWeaponView>("View");
        view.Presets.Add(new F3DWeaponPreset { Type = F3DFXType.Sniper, Prefab = model });
        Transform changed = null;
        view.OnChangeModel = t => changed = t;
        view.SetCurrentWeapon(F3DFXType.Sniper);
        var weapon = view.CurrentWeaponInstance;
        // The instance is parented to the view and passed to OnChangeModel.
        Assert.Equal((view.transform, weapon.transform), (weapon.transform.parent, changed));
        Assert.Equal(("yaw", "pitch", 2), (view.Yaw.name, view.Pitch.name, view.TurretSocket.Length));
        Assert.Equal(weapon.GetComponent<HitChance>(), view.HitChance);
        Assert.True(weapon.GetComponent<PestelMeshCombiner>().IncludeThisTransformToCombine);
        view.SetCurrentWeapon(F3DFXType.LaserTazer);
        Engine.Step(0.1f);
        // A type with no preset leaves no weapon. The old weapon is gone after one frame, so the
        // check uses == null, which Unity's destroyed-object equality answers.
        Assert.True(view.CurrentWeaponInstance == null);
    }

    [Fact]
    public void BlurBehindViewportIsSetAroundTheCamerasRender()
    {
        var camera = Make<Camera>("UiCamera");
        camera.rect = new Rect(0.5f, 0, 0.5f, 1);
        camera.gameObject.AddComponent<BlurBehindViewport>();
        var probe = camera.gameObject.AddComponent<ViewportProbe>();
        camera.Render();
        // During the render the viewport is the camera's rect, and after the render it goes back
        // to the full screen.
        Assert.Equal((new Rect(0.5f, 0, 0.5f, 1), new Rect(0, 0, 1, 1)), (probe.seen, BlurBehind.viewport));
    }
}
