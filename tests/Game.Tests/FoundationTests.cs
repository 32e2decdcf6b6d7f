/*
 * Exercises the game's foundation code through a simulated engine: settings persistence,
 * build-version checks, URL encoding and GIF records, maths helpers, octree zone indexing, decal
 * mesh clipping, and props that act over frames. Each test builds objects with helpers such as
 * Make, SetStatic and GetField, then advances time with EngineLoop.Run or Step. It checks
 * positions, text or enabled flags against values worked out by hand. Several tests reset static
 * state first, because handlers, flags and singletons kept in statics persist between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FoundationTests : GameTest
{
    [Fact]
    public void SettingsNotifyOnlyRealChangesAndSurviveARestart()
    {
        // Handlers are held in a static collection, so entries left by another test would add
        // calls here; clearing first keeps the expected call list exact.
        SettingsManager.settingChangeHandlers.Clear();
        var calls = new List<string>();
        SettingsManager.RegisterHandler("Volume", (key, oldValue, newValue) => calls.Add(key + " " + oldValue + " " + newValue));

        SettingsManager.SetDefaultSetting("Volume", 0.5f);
        // A second default for a key that already has one is expected not to replace it. Saving
        // the value the setting already holds must not notify either, so the call list stays
        // empty.
        SettingsManager.SetDefaultSetting("Volume", 0.9f);
        SettingsManager.SaveSetting("Volume", 0.5f);
        Assert.Empty(calls);
        Assert.Equal(0.5f, SettingsManager.GetFloat("Volume"));

        // Only Volume has a handler, so only the change from 0.5 to 0.25 is recorded, formatted as
        // key, old value, new value; Other, Flag and Name add nothing.
        SettingsManager.SaveSetting("Volume", 0.25f);
        SettingsManager.SaveSetting("Other", 3);
        SettingsManager.SaveSetting("Flag", true);
        SettingsManager.SaveSetting("Name", "abc");
        Assert.Equal(new[] { "Volume 0.5 0.25" }, calls);

        // The saved values are written before EngineLoop.Reset simulates a restart, and each typed
        // getter must then read back what was saved; an unknown key reports as absent.
        SettingsManager.WriteChanges();
        EngineLoop.Reset();
        Assert.True(SettingsManager.HasSetting("Volume"));
        Assert.Equal(0.25f, SettingsManager.GetFloat("Volume"));
        Assert.Equal(3, SettingsManager.GetInt("Other"));
        Assert.True(SettingsManager.GetBool("Flag"));
        Assert.Equal("abc", SettingsManager.GetString("Name"));
        Assert.False(SettingsManager.HasSetting("Missing"));
    }

    /// <summary>
    /// Clears the static flags through reflection and restores the runtime version and ID, so the
    /// next ReadBuildInfo call starts as on a fresh launch.
    /// </summary>
    static void FreshBuildInfo()
    {
        SetStatic(typeof(PaintTheTownRed), "HasReadBuildInfo", false);
        SetStatic(typeof(PaintTheTownRed), "LastRunVersion", null);
        PaintTheTownRed.RuntimeVersion = "0.2.4";
        PaintTheTownRed.RuntimeBuildID = "Unknown";
    }

    [Fact]
    public void BuildInfoReadsTheResourceAndComparesVersions()
    {
        string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
        string file = Path.Combine(resources, "BuildID.txt");
        FreshBuildInfo();
        // With no BuildID.txt under Resources, the ID becomes the placeholder text and the version
        // stays 0.2.4, which is recorded as the last build ran.
        PaintTheTownRed.ReadBuildInfo();
        Assert.Equal("Unknown Build ID", PaintTheTownRed.RuntimeBuildID);
        Assert.Equal("0.2.4", SettingsManager.GetString(PaintTheTownRed.LastBuildRanSetting));
        Assert.True(PaintTheTownRed.FirstRunOfVersion());
        Assert.True(PaintTheTownRed.LastRunVersionWasEarlierThan("0.0.1"));

        Directory.CreateDirectory(resources);
        // The resource holds the build ID on its first line and the version on its second.
        File.WriteAllText(file, "build-77\n0.3.0");
        try
        {
            FreshBuildInfo();
            PaintTheTownRed.ReadBuildInfo();
        }
        finally
        {
            // Deleted in finally so that later tests see no resource file even if reading throws.
            File.Delete(file);
        }
        Assert.Equal("build-77", PaintTheTownRed.RuntimeBuildID);
        Assert.Equal("0.3.0", PaintTheTownRed.RuntimeVersion);
        Assert.Equal("0.3.0", SettingsManager.GetString(PaintTheTownRed.LastBuildRanSetting));
        // The 0.2.4 recorded by the first read is now the last run, so 0.3.0 counts as a first run
        // and the comparisons below are made against 0.2.4.
        Assert.True(PaintTheTownRed.FirstRunOfVersion());
        Assert.True(PaintTheTownRed.LastRunVersionWasEarlierThan("0.2.5"));
        Assert.True(PaintTheTownRed.LastRunVersionWasEarlierThan("0.2.4.1"));
        Assert.False(PaintTheTownRed.LastRunVersionWasEarlierThan("0.2.4"));
        Assert.False(PaintTheTownRed.LastRunVersionWasEarlierThan("0.2"));
        Assert.False(PaintTheTownRed.LastRunVersionWasEarlierThan("0.1.9"));
        // A part that is not a number, as in 0.x, is still expected to give true.
        Assert.True(PaintTheTownRed.LastRunVersionWasEarlierThan("0.x"));
    }

    [Fact]
    public void UrlsAreEncodedAndGifRecordsGoUnderTheDataFolder()
    {
        // Each of space, ampersand, equals and percent is percent-encoded: space to %20, & to %26,
        // = to %3D, % to %25.
        Assert.Equal("a%20b%26c%3D100%25", NetUtils.URLEncode("a b&c=100%"));
        // The character passed as the second argument is dropped from the output, while the slash
        // is still encoded as %2F.
        Assert.Equal("ab%2F", NetUtils.URLEncode("a#b/", '#'));

        string folder = SaveManager.LocalGifDirectory();
        Assert.Equal(Path.Combine(DataPath, "Gifs"), folder);
        Assert.True(Directory.Exists(folder));
        SaveManager.AppendURLToUploadedGifsFile("http://host/1.gif");
        SaveManager.AppendURLToUploadedGifsFile("http://host/2.gif");
        // Blank lines are filtered out before counting, so only the two records matter; each ends
        // with a colon, a space and the URL.
        string[] lines = File.ReadAllLines(Path.Combine(folder, "UploadedGIFs.txt")).Where(l => l.Length > 0).ToArray();
        Assert.Equal(2, lines.Length);
        Assert.EndsWith(": http://host/2.gif", lines[1]);
    }

    [Fact]
    public void MathsHelpersAndOctreeZones()
    {
        foreach (float v in new[] { 0.3f, 0.71f, 0.05f })
            Assert.Equal(v, BlockMath.RGBAToFloat(BlockMath.FloatToRGBA(v)), 4);
        // The w channel counts too: it carries the finest part of the value.
        Assert.Equal(1.0 / 160581375.0, BlockMath.RGBAToFloat(new Vector4(0f, 0f, 0f, 1f)), 12);
        // Each component is floored, not truncated: -0.5 becomes -1, 0.2 becomes 0 and 2.9 becomes
        // 2.
        Assert.Equal(new Vector3(-1f, 0f, 2f), BlockMath.FloorVector3(new Vector3(-0.5f, 0.2f, 2.9f)));

        // Y is ignored: dx = 3 and dz = 4 give 9 + 16 = 25.
        Assert.Equal(25f, JALVIRIOMath.DistanceXZSqr(new Vector3(1f, 5f, 2f), new Vector3(4f, -3f, 6f)));
        // Point (1,5,0) projects inside the segment from the origin to (2,0,0), so the call
        // succeeds with distance 5; point (3,1,0) projects past the end and the call returns
        // false.
        Assert.True(JALVIRIOMath.DistancePointLine(new Vector3(1f, 5f, 0f), Vector3.zero, new Vector3(2f, 0f, 0f), out float distance));
        Assert.Equal(5f, distance, 4);
        Assert.False(JALVIRIOMath.DistancePointLine(new Vector3(3f, 1f, 0f), Vector3.zero, new Vector3(2f, 0f, 0f), out distance));
        // The point (1,0,3), given as three floats, lies 3 from the segment along z, so the
        // squared distance is 9.
        Assert.True(JALVIRIOMath.DistancePointLineSqr(1f, 0f, 3f, Vector3.zero, new Vector3(2f, 0f, 0f), 4f, out float distanceSqr));
        Assert.Equal(9f, distanceSqr, 4);

        // Resetting HasSetup lets the new Octree register itself as Instance.
        SetStatic(typeof(Octree), "HasSetup", false);
        Octree octree = Make<Octree>(o => o.transform.position = new Vector3(10f, -2f, 20f));
        Assert.Same(octree, Octree.Instance);
        // The expectations fit an index of x * 15 + y * 5 + z: zone (2,1,3) gives 30 + 5 + 3 = 38.
        Assert.Equal(75, Octree.numZones);
        Assert.Equal(38, Octree.ZonePositionToIndex(2, 1, 3));
        // Offsets of (19, 5, 9) from the octree's position fall in zone (2,1,1), index 30 + 5 + 1
        // = 36.
        Vector3 world = new Vector3(10f + 19f, -2f + 5f, 20f + 9f);
        Assert.Equal(2 * 15 + 1 * 5 + 1, Octree.WorldPositionToZoneIndex(world));
        Assert.Equal(new Vector3(2f, 1f, 1f), Octree.WorldPositionToZonePosition(world));
    }

    [Fact]
    public void DecalClipsAnotherMeshToItsBoxInItsOwnSpace()
    {
        var target = new GameObject("Wall");
        var mesh = new Mesh();
        // Corner a lies inside the decal box, while b lies outside it in x and c lies outside it
        // in y.
        Vector3 a = new Vector3(0.1f, 0.1f, 1f), b = new Vector3(2f, 0.3f, 1f), c = new Vector3(0.3f, 2f, 1f);
        mesh.vertices = new[] { a, b, c };
        mesh.normals = new[] { Vector3.back, Vector3.back, Vector3.back };
        mesh.tangents = new[] { new Vector4(1f, 0f, 0f, 1f), new Vector4(1f, 0f, 0f, 1f), new Vector4(1f, 0f, 0f, 1f) };
        mesh.triangles = new[] { 0, 1, 2 };
        MeshFilter wallFilter = target.AddComponent<MeshFilter>();
        wallFilter.sharedMesh = mesh;

        // The decal object stands away from the wall and is turned 90 degrees, so its vertices
        // match only after InverseTransformPoint; the result is built in the decal's own space.
        DecalMesh decal = Make<DecalMesh>(d =>
        {
            d.gameObject.AddComponent<MeshFilter>();
            d.testMeshFilters = new[] { wallFilter };
            d.transform.position = new Vector3(5f, 1f, 0f);
            d.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        });
        // The box is centred on the wall's origin with size (1,1,2), which puts the x and y faces
        // used below at 0.5.
        decal.CreateDecal(target.transform, Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, 2f));

        Mesh result = decal.GetComponent<MeshFilter>().sharedMesh;
        // The edges leaving the one inside corner are cut where they leave the box (x = 0.5, then
        // y = 0.5), and the corner between those faces closes the gap.
        Vector3[] expectedWorld = { a, a + (b - a) * (0.4f / 1.9f), a + (c - a) * (0.4f / 1.9f), new Vector3(0.5f, 0.5f, 1f) };
        // b - a = (1.9, 0.2, 0), so the x = 0.5 face is reached at the fraction 0.4 / 1.9; c - a
        // gives the same fraction along y.
        for (int i = 0; i < expectedWorld.Length; i++)
        {
            Vector3 expected = decal.transform.InverseTransformPoint(expectedWorld[i]);
            Assert.True((result.vertices[i] - expected).magnitude < 1e-4f, "vertex " + i + " is " + result.vertices[i] + ", expected " + expected);
        }
        // The clipped quad is split into two triangles that share the edge from vertex 1 to vertex
        // 2.
        Assert.Equal(new[] { 0, 1, 2, 1, 3, 2 }, result.triangles.Take(6).ToArray());

        // A second decal, on the wall turned in its own plane, starts at vertex 4.
        target.transform.rotation = Quaternion.Euler(0f, 0f, 20f);
        decal.CreateDecal(target.transform, Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, 2f));
        // The mesh tangent was (1,0,0), so this tangent, mapped back to world space, must follow
        // the wall's rotated right axis.
        Vector4 tangent = decal.GetComponent<MeshFilter>().sharedMesh.tangents[4];
        Assert.True((decal.transform.TransformDirection(tangent) - target.transform.right).magnitude < 1e-4f);

        // A wall with no tangent data, and an edge along the box's y axis: that edge is cut where it
        // leaves at y = 0.5, not at the x face time of the other edge's ray.
        target.transform.rotation = Quaternion.identity;
        mesh.vertices = new[] { new Vector3(0.3f, 0f, 0.5f), new Vector3(2f, 0.2f, 0.5f), new Vector3(0.3f, 2f, 0.5f) };
        mesh.tangents = new Vector4[0];
        // As before, the triangle lies on the box's z face, here z = 0.5 for a unit box.
        decal.CreateDecal(target.transform, Vector3.zero, Quaternion.identity, Vector3.one);
        Mesh third = decal.GetComponent<MeshFilter>().sharedMesh;
        Vector3 cut = decal.transform.InverseTransformPoint(new Vector3(0.3f, 0.5f, 0.5f));
        Assert.Contains(third.vertices, v => (v - cut).magnitude < 1e-4f);

        // An object with neither a mesh nor a mesh collider gets no decal; what is shown stays.
        decal.CreateDecal(new GameObject("Bare").transform, Vector3.zero, Quaternion.identity, Vector3.one);
        Assert.Same(third, decal.GetComponent<MeshFilter>().sharedMesh);

        // Filled to capacity, Clear Decal empties what is shown and lets decals be made again.
        mesh.vertices = new[] { new Vector3(0f, 0f, 0.5f), new Vector3(0.1f, 0f, 0.5f), new Vector3(0f, 0.1f, 0.5f) };
        // Every copy reuses the same three vertices inside the box.
        mesh.triangles = Enumerable.Repeat(new[] { 0, 1, 2 }, 22000).SelectMany(t => t).ToArray();
        decal.CreateDecal(target.transform, Vector3.zero, Quaternion.identity, Vector3.one);
        // ClearMesh is invoked by message name, as the engine would invoke it.
        decal.SendMessage("ClearMesh");
        Assert.Empty(decal.GetComponent<MeshFilter>().sharedMesh.vertices);
        mesh.triangles = new[] { 0, 1, 2 };
        decal.CreateDecal(target.transform, Vector3.zero, Quaternion.identity, Vector3.one);
        Vector3 corner = decal.transform.InverseTransformPoint(new Vector3(0.1f, 0f, 0.5f));
        // After clearing, a triangle wholly inside the box is copied without cuts and numbering
        // restarts at 0, so vertex 1 is the corner (0.1, 0, 0.5).
        Assert.True((decal.GetComponent<MeshFilter>().sharedMesh.vertices[1] - corner).magnitude < 1e-4f);
    }

    [Fact]
    public void TransformPropsMoveOverFrames()
    {
        // At 90 degrees a second, half a second of frames turns the spinner 45 degrees about y.
        var spinner = Make<JALVIRIOSimpleRotate>(r => r.eulerAnglePerSecond = new Vector3(0f, 90f, 0f));
        var roll = new GameObject("Roll").transform;
        var thing = new GameObject("Thing").transform;
        thing.forward = Vector3.right;
        // Over the same time, RollThing is expected to turn roll 45 degrees about z while thing
        // keeps facing along +x.
        Make<RollThing>(r => { r.roll = roll; r.thing = thing; });
        var top = new GameObject("Top").transform;
        var bottom = new GameObject("Bottom").transform;
        bottom.position = new Vector3(0f, -4f, 0f);
        Transform[] links = Enumerable.Range(0, 4).Select(i => new GameObject("Link" + i).transform).ToArray();
        // Four links hang from top at y = 0 toward bottom at y = -4; the expected spacing of 1
        // puts link i at y = -i.
        Make<PunchingBagChain>(c => { c.topConnection = top; c.bottomConnection = bottom; c.links = links; });
        // Index 2 is null, to check that a missing link is passed over and the others are still
        // placed.
        Transform[] flail = Enumerable.Range(0, 4).Select(i => i == 2 ? null : new GameObject("Flail" + i).transform).ToArray();
        // With top and bottom swapped and nunchucks set, flail i lands at i - 4: link 0 sits on
        // the bottom object at -4 and link 3 at -1.
        Make<PunchingBagChain>(c => { c.topConnection = bottom; c.bottomConnection = top; c.links = flail; c.nunchucks = true; });

        // Ten steps of 0.05 seconds.
        EngineLoop.Run(0.5f, 0.05f);

        Assert.Equal(45f, spinner.transform.eulerAngles.y, 2);
        Assert.Equal(45f, roll.eulerAngles.z, 2);
        Assert.True((thing.forward - Vector3.right).magnitude < 1e-4f);
        for (int i = 0; i < 4; i++) Assert.Equal(-i, links[i].position.y, 4);
        foreach (int i in new[] { 0, 1, 3 }) Assert.Equal(i - 4f, flail[i].position.y, 4);
    }

    [Fact]
    public void TimedPropsActOnTheirDelays()
    {
        var target = new GameObject("Target");
        var collider = target.AddComponent<BoxCollider>();
        collider.enabled = false;
        var late = target.AddComponent<JALVIRIOSimpleRotate>();
        late.enabled = false;
        // Enabling waits 0.5 s: still off at the 0.4 s check, on at 0.7 s.
        Make<EnableComponentsAfterTime>(e => { e.time = 0.5f; e.behaviours = new Behaviour[] { late }; e.colliders = new Collider[] { collider }; });

        var shockwave = Make<PushEffect>(p =>
        {
            var child = new GameObject("Mesh");
            child.transform.SetParent(p.transform);
            // The shockwave's material is read from a child renderer, so the test gives it one
            // with a Standard material that carries _ImpactIntensity.
            child.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        });
        Material wave = shockwave.GetComponentInChildren<Renderer>().sharedMaterial;

        var text = Make<Text>(t => t.text = "abc");
        // Typing starts after 0.2 s and adds a character every 0.1 s: one character by 0.4 s, all
        // three by 0.7 s.
        Make<UITypewriter>(t => { t.text = text; t.timeBeforeStart = 0.2f; t.charWait = 0.1f; });

        var info = Make<Text>();
        info.gameObject.AddComponent<DebugInfo>();
        DebugInfo.ShowInfo("saved", 1f);

        EngineLoop.Run(0.4f, 0.05f);
        Assert.False(collider.enabled);
        Assert.False(late.enabled);
        Assert.Equal("a", text.text);
        Assert.True(info.enabled);
        Assert.Equal("saved", info.text);
        // The new message replaces the text at once, and the label must be off at the last check,
        // 0.7 s later.
        DebugInfo.ShowInfo("loaded", 0.5f);

        EngineLoop.Run(0.1f, 0.05f);
        Assert.Equal("loaded", info.text);
        // Half a second in, the scale sits a quarter of the way from 0.3 to 20, which is 0.3 +
        // 19.7 * 0.25 = 5.225 per axis, and the intensity reads 0.375.
        Assert.Equal(0.5f, GetField<float>(shockwave, "t"), 3);
        Assert.True((Vector3.Lerp(new Vector3(0.3f, 0.3f, 0.3f), new Vector3(20f, 20f, 20f), 0.25f) - shockwave.transform.localScale).magnitude < 1e-3f);
        Assert.Equal(0.375f, wave.GetFloat("_ImpactIntensity"), 3);

        EngineLoop.Run(0.2f, 0.05f);
        Assert.True(collider.enabled);
        Assert.True(late.enabled);
        Assert.Equal("abc", text.text);

        EngineLoop.Run(0.4f, 0.05f);
        // By 1.1 s the shockwave has destroyed itself; Unity's overloaded == reports a destroyed
        // object as null.
        Assert.True(shockwave == null);
        Assert.False(info.enabled);
    }

    [Fact]
    public void ScenePropsChooseRemoveAndToggle()
    {
        var heads = new List<GameObject[]>();
        for (int seed = 0; seed < 8; seed++)
        {
            // A fixed seed for each head makes its random pick repeatable, and eight seeds give
            // varied picks.
            UnityEngine.Random.seed = seed;
            GameObject[] combs = Enumerable.Range(0, 3).Select(i => new GameObject("Comb" + i)).ToArray();
            Make<Afro>(a => a.combs = combs);
            // One step lets this Afro make its pick before the next head is built.
            EngineLoop.Step(0.02f);
            heads.Add(combs);
        }

        var zone = Make<CleanupZone>();
        var falling = new GameObject("Falling");
        var fallingCollider = falling.AddComponent<BoxCollider>();

        var shown = new GameObject("Shown");
        shown.SetActive(false);
        var toggle = Make<WorldButtonObjectActiveToggle>(t => t.objectToToggle = shown);

        EngineLoop.Step(0.02f);
        // The trigger message is sent directly with the falling object's collider; the result is
        // checked after the next step, since Unity destroys objects at the end of a frame.
        zone.SendMessage("OnTriggerEnter", fallingCollider);
        toggle.DoPressAction();
        Assert.True(shown.activeSelf);
        EngineLoop.Step(0.02f);

        // Every head keeps exactly one of its three combs.
        Assert.All(heads, combs => Assert.Equal(1, combs.Count(c => c != null)));
        Assert.True(falling == null);
        // Unpressing hides the object again.
        toggle.DoUnpressAction();
        Assert.False(shown.activeSelf);
    }
}
