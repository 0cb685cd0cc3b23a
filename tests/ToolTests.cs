/*
 * Exercises the edit-mode mesh tools and the AmmoType enum generators on small hand-built meshes
 * and a temp folder, checking triangle, vertex and uv arrays, renderer states and written files.
 * Strip builds the test meshes and MeshObject wraps one in a GameObject. InTempFolder points the
 * working directory at this test's Dir, so generated files land there and can be read through
 * EnumFile. Most tests set one of a tool's bool triggers, run EngineLoop.EditStep, and assert.
 * Logs are captured as "Type: text" so that error and exception messages can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Edit-mode mesh tools and the AmmoType enum generators.
public class ToolTests : TestBase, IDisposable
{
    readonly List<string> logs = new List<string>();

    public ToolTests()
    {
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string text, string stack, LogType type) => logs.Add(type + ": " + text);

    // A row of n unit quads along x (2n triangles), facing up, with uvs.
    static Mesh Strip(int n)
    {
        var v = new List<Vector3>();
        var t = new List<int>();
        for (int i = 0; i < n; i++)
        {
            // b is the first vertex of this quad. Quads share no vertices, so Strip(2) has 8
            // vertices and 12 indices, made as triangles (b, b+1, b+2) and (b, b+2, b+3).
            int b = v.Count;
            v.Add(new Vector3(i, 0, 0));
            v.Add(new Vector3(i, 0, 1));
            v.Add(new Vector3(i + 1, 0, 1));
            v.Add(new Vector3(i + 1, 0, 0));
            t.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
        }
        var m = new Mesh { vertices = v.ToArray(), triangles = t.ToArray() };
        // Each uv copies the vertex's x and z. For Strip(1), uv[2] is therefore (1, 1), which the
        // UV test relies on.
        m.uv = v.Select(p => new Vector2(p.x, p.z)).ToArray();
        m.RecalculateNormals();
        return m;
    }

    static GameObject MeshObject(string name, Mesh mesh, Transform parent = null)
    {
        var go = new GameObject(name);
        // Assigning sharedMesh keeps the exact Mesh instance, so tests can use Assert.Same to tell
        // whether a tool swapped in a copy or put the original back.
        go.transform.SetParent(parent);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        return go;
    }

    [Fact]
    public void MeshCombinerMergesChildrenPerMaterialAndRestores()
    {
        EngineLoop.EditMode = true;
        var red = new Material(Shader.Find("Standard"));
        var blue = new Material(Shader.Find("Standard"));
        var root = new GameObject("root");
        var parts = new List<Renderer>();
        for (int i = 0; i < 3; i++)
        {
            var c = MeshObject("part" + i, Strip(1), root.transform);
            // The parts sit at x = 0, 5 and 10. The two red parts (x = 0 and 5) merge into one
            // mesh, and the blue one gets its own, which gives CombinedMeshCount 2.
            c.transform.position = new Vector3(i * 5, 0, 0);
            var r = c.AddComponent<MeshRenderer>();
            r.sharedMaterial = i == 2 ? blue : red;
            parts.Add(r);
        }
        var mc = root.AddComponent<MeshCombiner>();
        mc.CombineNow = true;
        EngineLoop.EditStep();
        Assert.Equal(2, mc.CombinedMeshCount);
        Assert.All(parts, r => Assert.False(r.enabled));
        var merged = root.transform.Find("CombinedMesh0");
        Assert.Same(red, merged.GetComponent<Renderer>().sharedMaterial);
        var mesh = merged.GetComponent<MeshFilter>().sharedMesh;
        // The two red unit quads give 2 × 6 = 12 indices. Max x of 6 is the second part's offset
        // of 5 plus the quad width of 1, so merged vertices are placed by position rather than
        // left in local space.
        Assert.Equal(12, mesh.triangles.Length);
        Assert.Equal(6f, mesh.vertices.Max(p => p.x));
        // Combining again replaces the combined set instead of combining it too.
        mc.CombineNow = true;
        EngineLoop.EditStep();
        Assert.Equal(12, root.transform.Find("CombinedMesh0").GetComponent<MeshFilter>().sharedMesh.triangles.Length);
        mc.Restore = true;
        EngineLoop.EditStep();
        // Restore deletes the combined child and re-enables every original renderer.
        Assert.Null(root.transform.Find("CombinedMesh0"));
        Assert.All(parts, r => Assert.True(r.enabled));
    }

    [Fact]
    public void PolyEditDeletesTheTriangleOfADeletedGizmoAndUndoes()
    {
        EngineLoop.EditMode = true;
        var original = Strip(2);
        var go = MeshObject("wall", original);
        var pe = go.AddComponent<PolyEdit>();
        pe.EditMesh = true;
        EngineLoop.EditStep();
        // There is one gizmo per triangle, and Strip(2) has 4 triangles.
        Assert.Equal(4, pe.TriEdit.Count);
        UnityEngine.Object.DestroyImmediate(pe.TriEdit[3].gameObject);
        EngineLoop.EditStep();
        var mesh = go.GetComponent<MeshFilter>().sharedMesh;
        // Destroying the fourth gizmo deletes the last triangle, leaving the first 9 of the
        // original 12 indices.
        Assert.Equal(original.triangles.Take(9), mesh.triangles);
        // The original mesh still has all 12 indices, so the tool edits a copy.
        Assert.Equal(12, original.triangles.Length);
        pe.UndoDelete = true;
        EngineLoop.EditStep();
        Assert.Equal(original.triangles, mesh.triangles);
        Assert.Equal(4, pe.TriEdit.Count);
        pe.Restore = true;
        EngineLoop.EditStep();
        // Restore puts back the exact original Mesh instance and removes every DrawCubeGizmo
        // child.
        Assert.Same(original, go.GetComponent<MeshFilter>().sharedMesh);
        Assert.Empty(go.GetComponentsInChildren<DrawCubeGizmo>());
    }

    [Theory]
    [InlineData(true, 0)]
    [InlineData(false, 2)]
    public void PolyEditBoxDeletesAllOrOnlyFacesTurnedToItsCentre(bool all, int left)
    {
        EngineLoop.EditMode = true;
        var go = MeshObject("floor", Strip(2));
        var pe = go.AddComponent<PolyEdit>();
        pe.EditMesh = true;
        EngineLoop.EditStep();
        // This box sits around the first quad only (x from 0 to 1), with its centre above the
        // strip at y = 1. The faces point up, toward the centre, so both modes delete those 2
        // triangles.
        pe.HollowMeshSettings = new PolyEdit.HollowMOut { CenterOffset = new Vector3(0.5f, 1, 0.5f), Scale = new Vector3(1.2f, 3, 1.2f), DeleteAll = all };
        pe.DeleteAllInBoundary = true;
        EngineLoop.EditStep();
        Assert.Contains("Log: Triangles deleted: 2", logs);
        Assert.Equal(6, go.GetComponent<MeshFilter>().sharedMesh.triangles.Length);
        // The box now covers the second quad, with its centre below the strip. With DeleteAll its
        // 2 triangles go and none are left. Without it they point away from the centre and are
        // kept, leaving 2 triangles.
        pe.HollowMeshSettings.CenterOffset = new Vector3(1.5f, -1, 0.5f);
        pe.DeleteAllInBoundary = true;
        EngineLoop.EditStep();
        Assert.Equal(left * 3, go.GetComponent<MeshFilter>().sharedMesh.triangles.Length);
    }

    [Fact]
    public void VertexEditMovesEveryVertexUnderADraggedHandle()
    {
        EngineLoop.EditMode = true;
        var original = Strip(2);
        var go = MeshObject("rock", original);
        var ve = go.AddComponent<VertexEdit>();
        ve.EditVertex = true;
        EngineLoop.EditStep();
        // Handles are made per distinct position. Strip(2) has 8 vertices, but the two positions
        // at x = 1 are shared by both quads, so there are 6 handles, and seam handles list 2
        // vertex ids.
        Assert.Equal(6, ve.VertsEdit.Count);
        var seam = ve.VertsEdit.First(e => e.cubeids.Count == 2);
        seam.CubeSelect.localPosition += Vector3.up;
        EngineLoop.EditStep();
        var mesh = go.GetComponent<MeshFilter>().sharedMesh;
        Assert.NotSame(original, mesh);
        Assert.All(seam.cubeids, i => Assert.Equal(1f, mesh.vertices[i].y));
        // Moving the seam handle up by 1 lifts both vertices under it to y = 1 and no others. The
        // NotSame check and the untouched original show the tool works on a copy.
        Assert.Equal(2, mesh.vertices.Count(p => p.y == 1f));
        Assert.All(original.vertices, p => Assert.Equal(0f, p.y));
        ve.EditVertex = false;
        EngineLoop.EditStep();
        // Turning EditVertex off removes all the handle children.
        Assert.Equal(0, go.transform.childCount);
    }

    [Fact]
    public void UVScrollEditTilesAndOffsetsACopyAndRestores()
    {
        EngineLoop.EditMode = true;
        var original = Strip(1);
        var go = MeshObject("river", original);
        var uv = go.AddComponent<UVScrollEdit>();
        uv.UvTile = new Vector2(2, 3);
        uv.UvOffSet = new Vector2(0.5f, 0);
        uv.EditUv = true;
        EngineLoop.EditStep();
        var shown = go.GetComponent<MeshFilter>().sharedMesh;
        // Each uv becomes uv × tile + offset, applied to a copy: (1, 1) × (2, 3) + (0.5, 0) =
        // (2.5, 3). The original uv stays (1, 1).
        Assert.Equal(new Vector2(2.5f, 3), shown.uv[2]);
        Assert.Equal(new Vector2(1, 1), original.uv[2]);
        uv.UvOffSet = new Vector2(0, 1);
        EngineLoop.EditStep();
        // The new offset is applied to the original uvs, not to the last result: (2, 3) + (0, 1) =
        // (2, 4).
        Assert.Equal(new Vector2(2, 4), go.GetComponent<MeshFilter>().sharedMesh.uv[2]);
        uv.EditUv = false;
        uv.RestorOriginal = true;
        EngineLoop.EditStep();
        Assert.Same(original, go.GetComponent<MeshFilter>().sharedMesh);
    }

    [Fact]
    public void LowMeshGenSwapsInTheLowPolyKeepingBindPosesAndRestores()
    {
        EngineLoop.EditMode = true;
        var high = Strip(3);
        high.bindposes = new[] { Matrix4x4.Translate(Vector3.up) };
        var go = new GameObject("body");
        var smr = go.AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = high;
        var low = go.AddComponent<LowMeshGen>();
        low.LowPoly = Strip(1);
        // Restore before anything was generated keeps the mesh.
        low.Restore = true;
        EngineLoop.EditStep();
        Assert.Same(high, smr.sharedMesh);
        low.GenerateLow = true;
        EngineLoop.EditStep();
        low.GenerateLow = true;
        EngineLoop.EditStep();
        // Generating twice keeps BackUp pointing at the high mesh, not at the first generated
        // mesh, so Restore still returns the real original.
        Assert.Same(high, low.BackUp);
        Assert.Same(low.Generated, smr.sharedMesh);
        Assert.Equal(6, smr.sharedMesh.triangles.Length);
        Assert.Equal(4, smr.sharedMesh.vertexCount);
        // The generated mesh has Strip(1)'s 6 indices and 4 vertices, but the bind poses are
        // copied over from the high mesh.
        Assert.Equal(high.bindposes, smr.sharedMesh.bindposes);
        low.Restore = true;
        EngineLoop.EditStep();
        Assert.Same(high, smr.sharedMesh);
    }

    [Fact]
    public void RemoteCrunchSimplifiesToTheQualityAskedEachTimeItChanges()
    {
        var grid = new Mesh();
        var v = new List<Vector3>();
        var t = new List<int>();
        // The grid has 9 × 9 vertices and 8 × 8 quads, which is 128 triangles.
        for (int z = 0; z <= 8; z++)
        {
            for (int x = 0; x <= 8; x++)
            {
                v.Add(new Vector3(x, 0, z));
                if (x < 8 && z < 8)
                {
                    int b = z * 9 + x;
                    t.AddRange(new[] { b, b + 9, b + 10, b, b + 10, b + 1 });
                }
            }
        }
        grid.vertices = v.ToArray();
        grid.triangles = t.ToArray();
        var go = MeshObject("statue", grid);
        var rc = go.AddComponent<RemoteCrunch>();
        rc._quality = 0.5f;
        EngineLoop.Run(2);
        int half = go.GetComponent<MeshFilter>().sharedMesh.triangles.Length / 3;
        // At quality 0.5 the simplified mesh must keep between 33 and 64 of the 128 triangles
        // after two frames.
        Assert.InRange(half, 33, 64);
        rc._quality = 1;
        EngineLoop.Run(1);
        // Raising quality to 1 brings back all 128 triangles, so each change simplifies from the
        // source mesh and not from the last result.
        Assert.Equal(128, go.GetComponent<MeshFilter>().sharedMesh.triangles.Length / 3);
    }

    /// <summary>
    /// This creates the script folder under Dir/Assets and makes Dir the working directory, so the
    /// generators' relative path writes into the temp folder. The edit step runs inside the try so
    /// the trigger is handled before the working directory is restored, and finally restores it
    /// even if an assertion fails.
    /// </summary>
    void InTempFolder(Action act)
    {
        string cwd = Environment.CurrentDirectory;
        Directory.CreateDirectory(Path.Combine(Dir, "Assets", "CynenixScripts"));
        Environment.CurrentDirectory = Dir;
        try
        {
            EngineLoop.EditMode = true;
            act();
            EngineLoop.EditStep();
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
    }

    string EnumFile => Path.Combine(Dir, "Assets", "CynenixScripts", "AmmoType.cs");

    [Fact]
    public void EnumTestWritesTheAmmoTypeEnumAndNumbersItsEntries()
    {
        var et = new GameObject("enum").AddComponent<EnumTest>();
        InTempFolder(() =>
        {
            et.testArray = new[] { new EnumTestClass { name = "Arrow" }, new EnumTestClass { name = "Bolt" } };
            et.buildTheEnum = true;
        });
        // Each entry is tab-indented and followed by a comma. Carriage returns are removed so the
        // check holds with either line ending.
        Assert.Equal("public enum AmmoType\n{\n\tArrow,\n\tBolt,\n}\n", File.ReadAllText(EnumFile).Replace("\r", ""));
        // After building, each entry's type is set to its own position, so Bolt, the second entry,
        // gets 1.
        Assert.Equal(1, (int)et.testArray[1].type);
        // buildTheEnum is a one-shot trigger that the component clears after writing.
        Assert.False(et.buildTheEnum);
    }

    [Fact]
    public void ItemLibraryWritesTheAmmoTypeEnumFromItsAmmo()
    {
        var lib = new GameObject("army").AddComponent<ItemLibrary>();
        InTempFolder(() =>
        {
            lib.AllAmmo = new[] { new AmmunitionType { type = "Musket" }, new AmmunitionType { type = "Cannon" } };
            lib.AllWeapons = new Weapon[0];
            lib.AllSimpleWeapons = new SimpleWeapon[0];
            lib.buildAmmoEnum = true;
        });
        Assert.Equal("public enum AmmoType\n{\n\tMusket,\n\tCannon,\n}\n", File.ReadAllText(EnumFile).Replace("\r", ""));
        Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));
    }

    [Theory]
    [InlineData("", "is null")]
    [InlineData("9mm", "does not start with a letter")]
    [InlineData("Musket", "matches AllAmmo[0]")]
    public void ItemLibraryRefusesBadAmmoNamesAndWritesNothing(string name, string error)
    {
        var lib = new GameObject("army").AddComponent<ItemLibrary>();
        InTempFolder(() =>
        {
            // Entry 0 is always valid. The theory varies entry 1: an empty name, a name starting
            // with a digit, or a duplicate of entry 0.
            lib.AllAmmo = new[] { new AmmunitionType { type = "Musket" }, new AmmunitionType { type = name } };
            lib.buildAmmoEnum = true;
        });
        Assert.False(File.Exists(EnumFile));
        // A single bad name stops the whole file from being written, and the logged error names
        // the bad index, AllAmmo[1], along with the reason.
        Assert.Contains(logs, l => l.StartsWith("Error: AllAmmo[1]") && l.Contains(error));
    }

    /// <summary>
    /// The handler is unhooked before the base Dispose resets the engine and deletes Dir.
    /// </summary>
    void IDisposable.Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Dispose();
    }
}
