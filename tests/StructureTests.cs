/*
 * Exercises the structure designer end to end: Open signs in with Structure mode and waits for the
 * StructureController that a new project creates. Nodes are then grown with the clone arrows,
 * moved with Drag and removed with the Delete key. Each test reads the results back from the
 * controller's nodes, its profiles and panel children, and the tab-separated result table. Nodes
 * are found by name (NodeN), so the numbering the controller assigns is part of what the tests
 * rely on. In the shapes built here the odd nodes are tops and the even ones their post bottoms,
 * and the gizmo's selection decides which node the arrows and Delete act on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RuntimeGizmos;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The structure designer: catalogue product 1388 in Structure mode, grown node by node.</summary>
public class StructureTests : SceneTest
{
    /// <summary>
    /// Set by Open; every helper below reads it, so Open must run first.
    /// </summary>
    StructureController s;
    TransformGizmo Gizmo => S.Cameras.top.GetComponent<TransformGizmo>();
    /// <summary>
    /// Throws when no node has that name, for example after a delete has renumbered the rest.
    /// </summary>
    NodeController N(int i) => s.nodes.First(n => n.name == "Node" + i);
    /// <summary>
    /// Each row holds name(section), length, check, speed in km/h, deflection and a kg figure, tab
    /// separated; empty lines are dropped.
    /// </summary>
    string[] Table => s.outputResult.text.Split('\n').Where(l => l != "").ToArray();
    /// <summary>
    /// A throwaway InputField, because the controller's setters read their value from a field's
    /// text.
    /// </summary>
    static InputField Field(string text) { var f = new GameObject("Field").AddComponent<InputField>(); f.text = text; return f; }

    /// <summary>Signs in, starts a new project in Structure mode and raises the first node to 3000 mm.</summary>
    void Open(float wind = 100, bool raise = true)
    {
        Config.APP_NAME = "Structure";
        // With 0 the measure labels read in millimetres, as the later "2000" and "1234.6" checks
        // expect.
        Config.MEASURE_SYSTEM = 0;
        SignIn();
        S.Main.triggerNewProject();
        // The controller exists only once the new project has loaded product 1388, hence the wait.
        Until(() => Object.FindObjectOfType<StructureController>() != null, "structure product");
        EngineHost.Frame();
        s = Object.FindObjectOfType<StructureController>();
        s.setVelViento(Field(wind.ToString()));
        // Index 1 of the load list puts "12" in loadInput, which setStandardLoad then reads into
        // standardLoad.
        s.changeValueLoad(1);
        s.setStandardLoad(s.loadInput);
        // Without raise only Node1 exists and no post or calculation has happened yet.
        if (raise) s.setStructureHeight(Field("3000"));
    }

    /// <summary>A click on an arrow of the selected node (the arrows show a frame after selecting).</summary>
    void Grow(NodeController from, string direction)
    {
        EngineHost.Frame();
        EngineHost.ClickObject(from.cloneButtons.transform.Find(direction).gameObject);
    }

    /// <summary>The gizmo drags the node: pressed, moved off its axis, held for some frames, released.</summary>
    void Drag(NodeController node, Vector3 to, int held = 2)
    {
        EngineHost.SetMousePosition(new Vector3(640, 360, 0));
        // The button goes down before the node moves, so the gizmo treats the move as a drag.
        EngineHost.SetMouseButton(0, true);
        EngineHost.Frame();
        // The position is set directly; what the tests then check is the controller's own
        // correction of it (snapping, axis locking).
        node.transform.position = to;
        EngineHost.Frames(held);
        // With held 0 the move and the release come on consecutive frames; the last frame lets the
        // release be handled.
        EngineHost.SetMouseButton(0, false);
        EngineHost.Frame();
    }

    /// <summary>Node1 (0,3,0), Node3 (2,3,0), Node5 (2,3,2), Node7 (0,3,2); the even nodes are their post bottoms.</summary>
    void Square(float wind = 100)
    {
        Open(wind);
        // Selects Node1 so its arrows act; each Grow leaves the new node selected for the next
        // Grow.
        Gizmo.AddTarget(s.firstNode.transform);
        Grow(N(1), "back");
        Grow(N(3), "right");
        Grow(N(5), "front");
    }

    /// <summary>
    /// ToDictionary throws if two profiles share an id; beams take letters and posts digits.
    /// </summary>
    Dictionary<string, StructureProfile> Profiles() =>
        s.transform.Find("profiles").GetComponentsInChildren<StructureProfile>().ToDictionary(p => p.profileID);

    /// <summary>
    /// Only the first panel is read; an outline that is not closed has none.
    /// </summary>
    PlaneForceController Panel => s.transform.Find("CyclePlanes").GetComponentInChildren<PlaneForceController>();

    [Fact]
    public void ANewStructureProjectLoadsTheProductAndTheFirstNodeTakesItsHeightAndPost()
    {
        Open(raise: false);
        Assert.Equal("1388", s.name);
        Assert.Equal(S.ModelsGroup.transform, s.transform.parent);
        Assert.Equal("Untagged", s.tag);
        Assert.Equal("1388", s.GetComponent<ModelController>().elemento.id);
        Assert.Equal(new[] { "Node1" }, s.nodes.Select(n => n.name));
        Assert.Same(S.Cameras, s.cameraController);
        Assert.Same(Gizmo, s.gz);
        // 100 is Open's default wind, and the load index 1 gave 12.
        Assert.Equal(100f, s.windSpeed);
        Assert.Equal("12", s.loadInput.text);
        Assert.Equal(12f, s.standardLoad);

        s.changeValueFloor(0);
        s.setFloorQuality(s.sueloInput);
        Assert.Equal(8f, s.floorQuality);
        // Select is lazy: Assert.Equal enumerates it, calling changeValueFloor for 1, 2 and 5 in
        // turn and reading the field after each call.
        var floors = new[] { 1, 2, 5 }.Select(i => { s.changeValueFloor(i); return s.sueloInput.text; });
        Assert.Equal(new[] { "15", "22", "5" }, floors);
        var loads = new[] { 0, 2, 7 }.Select(i => { s.changeValueLoad(i); return s.loadInput.text; });
        Assert.Equal(new[] { "11", "0", "7" }, loads);

        s.setVelViento(Field("0"));
        s.setStructureHeight(Field("3000"));
        // 3000 mm puts Node1 at y = 3 m and creates the post bottom Node2 at the origin below it.
        Assert.Equal(3000f, s.structureHeight);
        Assert.Equal(new Vector3(0, 3, 0), N(1).transform.position);
        var post = N(2);
        Assert.Equal(new Vector3(0, 0, 0), post.transform.position);
        Assert.Equal("postdown", post.clonedirection);
        Assert.Same(post, N(1).postNode);
        Assert.Same(N(1), post.parentNode);
        Assert.True(post.GetComponent<ModelController>().elemento.isLocked);
        Assert.Equal("Untagged", post.tag);
        Assert.Same(post.gameObject, N(1).measurePostDOWN.mB);
        // A lone post: no beams on it, so the supporting length is 1 and the 6x6 carries 1834 km/h.
        Assert.Equal(new[] { "POSTE1(6x6)\t 3000mm\tCHECKS\t1834km/h\t0.00cm\t0kg" }, Table);
        // A lone post gets the connection parts 1465 and 1469.
        Assert.Equal(new[] { "1465", "1469" }, s.transform.Find("conections").GetComponentsInChildren<ModelController>().Select(m => m.elemento.id));
    }

    [Fact]
    public void AnArrowClonesTheNodeTwoMetresAwayWithItsPostAndADraggedNodeKeepsToItsAxis()
    {
        Open();
        Gizmo.AddTarget(N(1).transform);
        EngineHost.Frame();
        // Only the selected node shows its arrows; its post bottom does not.
        Assert.True(N(1).cloneButtons.activeSelf);
        Assert.False(N(2).cloneButtons.activeSelf);

        // "back" adds a node 2 m along +x from Node1, with its own post bottom, and selects it.
        Grow(N(1), "back");
        NodeController node = N(3), post = N(4);
        Assert.Equal(new Vector3(2, 3, 0), node.transform.position);
        Assert.Equal(new Vector3(2, 0, 0), post.transform.position);
        Assert.Equal(s.transform, node.transform.parent);
        Assert.Same(post, node.postNode);
        Assert.Equal(node.transform, Gizmo.mainTargetRoot);
        // The 2 m gap to Node1 shows as 2000 on the left label, while the up label stays hidden.
        Assert.Equal("2000", node.leftlabel.text);
        Assert.True(node.leftlabel.transform.parent.gameObject.activeSelf);
        Assert.False(node.uplabel.transform.parent.gameObject.activeSelf);
        // One measure per pair: the new node holds it and the first node's right measure is cleared.
        Assert.Same(N(1).gameObject, node.measureLEFT.mB);
        Assert.False(N(1).measureRIGHT.gameObject.activeSelf);
        Assert.Contains("VIGAA(6x6)\t 2000mm\tCHECKS\t2188km/h\t0.00cm\t38kg", Table);

        // The gizmo drags it off its axis; the node snaps to 0.01 and keeps only x, the post follows.
        Drag(node, new Vector3(2.5037f, 3.4f, 0.7f));
        // 2.5037 snaps to 2.50, while y and z return to 3 and 0 because this node moves only along
        // x.
        Assert.Equal(new Vector3(2.5f, 3, 0), node.transform.position);
        Assert.Equal(new Vector3(2.5f, 0, 0), post.transform.position);
        // The longer 2500 mm beam deflects more and carries less wind: 1750 against 2188 km/h.
        Assert.Contains("VIGAA(6x6)\t 2500mm\tCHECKS\t1750km/h\t0.01cm\t59kg", Table);
    }

    [Fact]
    public void ASquareIsNumberedSizedAndTabledWithItsPanel()
    {
        Square(wind: 1200);
        // Every odd-index entry of nodes is a post bottom, so tops and bottoms alternate in the
        // list.
        Assert.Equal(new[] { "postdown" }, s.nodes.Where((n, i) => i % 2 == 1).Select(n => n.clonedirection).Distinct());
        // At 1200 km/h the 6x6 and 6x8 posts fail (917, 1124 km/h) and the 6x6 beams (1093 km/h).
        var post = "(6x10)\t 3000mm\tDEFLECTS\t1325km/h\t6.30cm\t10909kg";
        var beam = "(6x8)\t 2000mm\tCHECKS\t1340km/h\t0.78cm\t10909kg";
        Assert.Equal(new[] { "POSTE1" + post, "POSTE2" + post, "POSTE3" + post, "POSTE4" + post,
            "VIGAA" + beam, "VIGAB" + beam, "VIGAC" + beam, "VIGAD" + beam }, Table);

        var p = Profiles();
        Assert.Equal("perfil:Node5 - Node3", p["A"].name);
        Assert.Equal(StructureProfile.direction.x, p["A"].profileDirection);
        Assert.Equal("perfil:Node3 - Node1", p["C"].name);
        Assert.Equal(StructureProfile.direction.z, p["C"].profileDirection);
        Assert.Equal("perfil:Node7 - Node8", p["4"].name);
        // Beam C runs between the posts with ids 2 and 1, and post 1 starts both beam B and beam
        // C.
        Assert.Same(p["2"], p["C"].startPost);
        Assert.Same(p["1"], p["C"].endPost);
        Assert.Equal(new[] { p["B"], p["C"] }, p["1"].startProfiles);
        // In a Uniform panel every beam gets the full standard load of 12.
        Assert.Equal(new[] { 12f }, p.Values.Where(m => m.profileDirection != StructureProfile.direction.post).Select(m => m.load).Distinct());
        var model = p["A"].GetComponent<ModelController>().elemento;
        // The beam's model records product 1462, its section as nombre, its length in mm and a
        // generated description.
        Assert.Equal(("1462", "6x8", 2000f, "VIGA 2000 mm"), (model.id, model.nombre, model.largo, model.descripcion));
        // parameters is a JSON string holding the length at four decimals and the member type.
        Assert.Equal("{\"largo\":\"2000.0000\",\"tipo\":\"VIGA\"}", model.parameters);
        Assert.Equal("1463", p["1"].GetComponent<ModelController>().elemento.id);
        Assert.Equal("6x10", p["1"].measure.sublabeltop.text);
        // Only the chosen section's child is at full scale; the other sections are scaled to zero.
        Assert.Equal(Vector3.one, p["1"].profile.transform.Find("6x10").localScale);
        Assert.Equal(Vector3.zero, p["1"].profile.transform.Find("6x6").localScale);
        // Painting and sizing a member again keep its length and the height of its section.
        p["A"].paintProfile();
        p["A"].setProfile("6x8");
        // The x scale of 2 is the 2 m length, and the section's y offset is unchanged by painting
        // and sizing again.
        Assert.Equal((2f, -0.09020371f), (p["A"].profile.transform.localScale.x, p["A"].profile.transform.Find("6x8").localPosition.y));
        Assert.Equal(Color.green, p["A"].profile.GetComponentInChildren<MeshRenderer>().sharedMaterial.color);
        var parts = s.transform.Find("conections").GetComponentsInChildren<ModelController>().Select(m => m.elemento.id).ToList();
        // GroupBy keeps first-appearance order like Distinct, so the counts 4, 4 and 8 line up
        // with 1467, 1471 and 1474.
        Assert.Equal(new[] { "1467", "1471", "1474" }, parts.Distinct());
        Assert.Equal(new[] { 4, 4, 8 }, parts.GroupBy(x => x).Select(g => g.Count()));

        var panel = Panel;
        Assert.Equal("Node1 -> Node3 -> Node5 -> Node7", panel.name);
        Assert.Equal(12f, panel.load);
        Assert.Equal("PlaneForce", panel.GetComponent<MeshRenderer>().sharedMaterial.name);
        var mesh = panel.GetComponent<MeshFilter>().mesh;
        // All vertices sit at 2.9, 0.1 m under the 3 m tops; a square takes two triangles, so six
        // indices.
        Assert.Equal(new[] { 2.9f }, mesh.vertices.Select(v => v.y).Distinct());
        Assert.Equal(6, mesh.triangles.Length);
        // A centre of (1, 2.9, 1) and a size of 2 × 0 × 2 cover the 2 m square exactly.
        Assert.Equal(new Bounds(new Vector3(1, 2.9f, 1), new Vector3(2, 0, 2)), panel.GetComponent<BoxCollider>().bounds);

        var letters = typeof(StructureController).GetMethod("ConvertNumberToLetter", BindingFlags.NonPublic | BindingFlags.Static);
        // The private helper numbers like spreadsheet columns: 1 to 26 give A to Z, 27 gives AA,
        // and since 26 + 26² = 702 is the last two-letter id, 703 is AAA.
        Assert.Equal(new[] { "A", "Z", "AA", "AB", "AAA" }, new[] { 1, 26, 27, 28, 703 }.Select(i => letters.Invoke(null, new object[] { i })));
    }

    [Fact]
    public void AnotherHeightSetsTheFirstNodeAndAPostBottomDragsOnlyUpAndDown()
    {
        Open();
        // A new height moves Node1 to 2.5 m without adding a node, and the post row follows it.
        s.setStructureHeight(Field("2500"));
        Assert.Equal(new Vector3(0, 2.5f, 0), N(1).transform.position);
        Assert.Equal(2, s.nodes.Count);
        Assert.StartsWith("POSTE1(6x6)\t 2500mm", Table.Single());

        S.Cameras.switchCameraState("cam3d");
        // In the 3D view the gizmo on the current camera, not the top one, selects the post
        // bottom.
        S.Cameras.currentCamera.GetComponent<TransformGizmo>().AddTarget(N(2).transform);
        // The last move comes with the release, when the top node no longer pulls its post bottom.
        Drag(N(2), new Vector3(0.7f, 0.2f, 0.4f), held: 0);
        // Only y survives on a post bottom: x 0.7 and z 0.4 are reset to its top's 0 and 0.
        Assert.Equal(new Vector3(0, 0.2f, 0), N(2).transform.position);
    }

    /// <summary>Nothing passes: a 2 m beam at 2700 km/h fails its stress with little deflection, and so do the posts under a 12 m beam at 500 km/h.</summary>
    [Theory]
    [InlineData(2700f, 2f)]
    [InlineData(500f, 12f)]
    public void AMemberThatNoProfilePassesTakesTheLargestPartAndShowsItsCheck(float wind, float length)
    {
        Open(wind);
        Gizmo.AddTarget(N(1).transform);
        Grow(N(1), "back");
        Drag(N(3), new Vector3(length, 3, 0));
        var colours = new Dictionary<string, Color> { ["CHECKS"] = Color.green, ["DEFLECTS"] = Color.yellow, ["FAIL"] = Color.red };
        // At least one member fails on stress while its deflection AuDl stays under its limit
        // Alimit.
        Assert.Contains(Profiles().Values, p => p.check == "FAIL" && p.AuDl < p.Alimit);
        // Every member ends on the largest section, 6x12 (product 1464), coloured by its own check
        // result.
        Assert.All(Profiles().Values, p => Assert.Equal((colours[p.check], "6x12", "1464"), (p.profile.GetComponentInChildren<MeshRenderer>().sharedMaterial.color,
            p.GetComponent<ModelController>().elemento.nombre, p.GetComponent<ModelController>().elemento.id)));
    }

    [Fact]
    public void AConcaveOutlineGetsAPanelThatCoversItExactly()
    {
        // A U (0,0) (6,0) (6,3) (4,3) (4,2) (2,2) (2,4) (0,4): 18 m² in six triangles.
        Open();
        Gizmo.AddTarget(N(1).transform);
        Grow(N(1), "back");
        // Each Grow adds 2 m from its starting node; the drags stretch Node3 to x = 6, Node5 to z
        // = 3 and Node9 to z = 2, giving the uneven U.
        Drag(N(3), new Vector3(6, 3, 0));
        Grow(N(3), "right");
        Drag(N(5), new Vector3(6, 3, 3));
        Grow(N(5), "front");
        // From (4, 3) "left" lands at z = 1, which the next drag moves to z = 2.
        Grow(N(7), "left");
        Drag(N(9), new Vector3(4, 3, 2));
        Grow(N(9), "front");
        Grow(N(11), "right");
        Grow(N(13), "front");
        var mesh = Panel.GetComponent<MeshFilter>().mesh;
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        // Each triangle's area is half the y part of the cross product of two edges, taken
        // absolute so winding does not matter.
        float area = Enumerable.Range(0, t.Length / 3).Sum(i => Mathf.Abs(Vector3.Cross(v[t[3 * i + 1]] - v[t[3 * i]], v[t[3 * i + 2]] - v[t[3 * i]]).y) / 2);
        // 6 × 4 = 24 m², less the 2 × 1 notch at x 4–6, z 3–4 and the 2 × 2 notch at x 2–4, z 2–4,
        // leaves 18 m²; six triangles give 18 indices.
        Assert.Equal((18, 18f), (t.Length, area));
    }

    [Fact]
    public void CollinearSegmentsSplitAtAPostAndMergeOnceItsBottomIsDeleted()
    {
        Open();
        Gizmo.AddTarget(N(1).transform);
        Grow(N(1), "back");
        // Two back arrows put Node1, Node3 and Node5 in one line, split at Node3's post into beams
        // A and B.
        Grow(N(3), "back");
        Assert.Equal(new[] { "perfil:Node5 - Node3", "perfil:Node3 - Node1" }, new[] { "A", "B" }.Select(id => Profiles()[id].name));

        Gizmo.ClearTargets();
        Gizmo.AddTarget(N(4).transform);
        // Deleting Node3's post bottom leaves Node3 without a post and selected.
        EngineHost.PressKey(KeyCode.Delete);
        Assert.Null(N(3).postNode);
        Assert.Equal(N(3).transform, Gizmo.mainTargetRoot);
        // Post rows are cut to their first six characters because only their names matter here; A
        // now spans the 4000 mm from Node1 to Node5.
        Assert.Equal(new[] { "POSTE1", "POSTE2", "VIGAA(6x6)\t 4000mm\tCHECKS\t1093km/h\t0.04cm\t151kg" },
            Table.Select(l => l.StartsWith("POSTE") ? l.Substring(0, 6) : l));
        Assert.Equal("perfil:Node5 - Node1", Profiles()["A"].name);
    }

    [Fact]
    public void ClickingThePanelCyclesItsLoadBetweenTheXAndZBeams()
    {
        Square();
        Gizmo.ClearTargets();
        // Reads the beam loads in the fixed order A, B, C, D.
        float[] Loads() { var p = Profiles(); return new[] { "A", "B", "C", "D" }.Select(id => p[id].load).ToArray(); }
        Assert.Equal(new[] { 12f, 12, 12, 12 }, Loads());

        // The first click gives OnlyX: all of the load goes to beams A and B, and C and D get
        // none.
        EngineHost.ClickObject(Panel.gameObject);
        Assert.Equal(PlaneForceController.loadType.OnlyX, Panel.loadtype);
        Assert.Equal("PlaneForceX", Panel.GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.Equal(new[] { 12f, 12, 0, 0 }, Loads());
        Assert.Contains("VIGAA(6x6)\t 2000mm\tCHECKS\t1093km/h\t0.01cm\t86kg", Table);
        // Loaded A's last figure rises to 86 kg against unloaded C's 38 kg, and its speed drops to
        // 1093 km/h against 1547.
        Assert.Contains("VIGAC(6x6)\t 2000mm\tCHECKS\t1547km/h\t0.01cm\t38kg", Table);
        // Nothing of the structure is selected, so the node markers hide on release.
        Assert.False(N(1).GetComponent<MeshRenderer>().enabled);

        // The second click moves the load to C and D, and the third returns it to Uniform.
        EngineHost.ClickObject(Panel.gameObject);
        Assert.Equal("PlaneForceY", Panel.GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.Equal(new[] { 0f, 0, 12, 12 }, Loads());
        EngineHost.ClickObject(Panel.gameObject);
        Assert.Equal(PlaneForceController.loadType.Uniform, Panel.loadtype);
        Assert.Equal(new[] { 12f, 12, 12, 12 }, Loads());
    }

    [Fact]
    public void DeletingANodeRelinksTheRestAndViewsLockPostsWhileMeasuresLabelTheirLength()
    {
        Square();
        Gizmo.ClearTargets();
        Gizmo.AddTarget(N(7).transform);
        // Deleting Node7 with its post renumbers the rest to Node1–Node6 and selects Node1.
        EngineHost.PressKey(KeyCode.Delete);
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }.Select(i => "Node" + i), s.nodes.Select(n => n.name));
        Assert.Equal(N(1).transform, Gizmo.mainTargetRoot);
        Assert.Equal(new[] { "POSTE1", "POSTE2", "POSTE3", "VIGAA", "VIGAB" }, Table.Select(l => l.Substring(0, l.IndexOf('('))));
        // With the outline open, no panel remains.
        Assert.Equal(0, s.transform.Find("CyclePlanes").childCount);
        Assert.False(N(5).measureLEFT.gameObject.activeSelf);
        // Node3's left measure now reaches Node1, while Node5's is hidden.
        Assert.Same(N(1).gameObject, N(3).measureLEFT.mB);

        var posts = Profiles().Values.Where(p => p.profileDirection == StructureProfile.direction.post).ToList();
        // The 3D view frees post bottoms (Player tag, unlocked) and shows post measures; switching
        // back to top locks them and hides the measures.
        S.Cameras.switchCameraState("cam3d");
        Assert.Equal("Player", N(2).tag);
        Assert.False(N(2).GetComponent<ModelController>().elemento.isLocked);
        Assert.All(posts, p => Assert.True(p.measure.gameObject.activeSelf));
        S.Cameras.switchCameraState("top");
        Assert.True(N(4).GetComponent<ModelController>().elemento.isLocked);
        Assert.All(posts, p => Assert.False(p.measure.gameObject.activeSelf));

        var measure = N(3).measureLEFT;
        N(3).transform.position = new Vector3(1.23456f, 3, 0);
        measure.updateMeasure();
        // 1.23456 m is 1234.56 mm, shown to one decimal as 1234.6; the label sits halfway to Node1
        // at x 0, so x = 0.61728, and 0.2 above the 3 m top.
        Assert.Equal("1234.6", measure.sublabel.text);
        Assert.Equal(new Vector3(0.61728f, 3.2f, 0), measure.labelFrame.transform.position);
        Config.MEASURE_SYSTEM = 1;
        measure.updateMeasure();
        // 1234.56 mm is 48.6 in, shown as 4' 0" with the fraction of an inch left out.
        Assert.Equal("4' 0\" ", measure.sublabel.text);

        var log = new List<string>();
        Application.LogCallback record = (m, st, t) => log.Add(m);
        Application.logMessageReceived += record;
        Gizmo.ClearTargets();
        EngineHost.Frame();
        EngineHost.ClickObject(measure.labelFrame);
        // The handler comes off right after the click so later logging is not recorded.
        Application.logMessageReceived -= record;
        Assert.Contains("Clicked on measure A of node Node3", log);
    }

    [Fact]
    public void A6x10PostDeflectsByTheFormulaWithItsIxxAndNoNodeCarriesABeam()
    {
        Square(wind: 1200);
        var post = Profiles()["1"];
        Assert.Equal("6x10", post.profileName);
        // 0.2·Wy·L³ / (3·Ixx·E), L in cm, Ixx 4455.519, against the 300/240 = 1.25 cm limit.
        Assert.Equal(0.2f * post.Wy * Mathf.Pow(300, 3) / (3 * 4455.519f * 700000f), post.AuDl, 4);
        Assert.Equal("DEFLECTS", post.check);
        Assert.Equal(Color.yellow, post.profile.GetComponentInChildren<MeshRenderer>().sharedMaterial.color);
        // With true inactive objects count too, so no ProfileController exists at all, hidden or
        // not.
        Assert.Empty(s.GetComponentsInChildren<ProfileController>(true));
    }

    [Fact]
    public void ViewsSwitchBeforeTheFirstCalculation()
    {
        Open(raise: false);
        S.Cameras.switchCameraState("cam3d");
        S.Cameras.switchCameraState("top");
        // Switching views before any height is set runs no calculation, so the table stays empty.
        Assert.Equal("", s.outputResult.text);
    }
}
