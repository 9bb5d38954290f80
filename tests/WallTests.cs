/*
 * Places a label and a wall measure from catalogue ids, sets the wall's two points by
 * press-and-hold, and checks the drawn wall, its saved parameters and its reload from a saved
 * project. Further facts check that saved points survive a comma-decimal culture and that a
 * standalone measure tracks its points and is destroyed with one of them. Hold and Child are small
 * helpers for timed presses and parented objects.
 */
using System.Globalization;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Pointer;

public class WallTests : SceneTest
{
    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// Keeps the button down for the given number of frames, then releases it in one more frame, so
    /// the hold length is what the wall states count.
    /// </summary>
    static void Hold(float x, float y, int frames)
    {
        EngineHost.SetMousePosition(new Vector3(x, y));
        EngineHost.SetMouseButton(0, true);
        EngineHost.Frames(frames);
        EngineHost.SetMouseButton(0, false);
        EngineHost.Frame();
    }

    [Fact]
    public void ALabelAndAMeasureFromTheCatalogueAreEditedDrawnByHoldingAndReopenedFromASavedProject()
    {
        SignIn();
        var zoom = S.Cameras.zoomCamera;
        var hint = zoom.panelText.GetComponentInChildren<Text>(true);
        S.Cameras.top.GetComponent<Camera>().orthographicSize = 5;
        var label = Place("601").gameObject;
        S.Main.setLabelController(label);
        Assert.Equal("Texto", S.Main.labelText.text);
        S.Main.labelText.text = "Entrada";
        S.Main.setLabelText();

        var wall = Place("602").GetComponent<FollowWall>();
        // A wall of lights is the same prefab with a repeated prefab along it.
        wall.repeatPrefab = "Prefabs/Anchor/wallLight";
        S.Cameras.top.GetComponent<RuntimeGizmos.TransformGizmo>().AddTarget(wall.transform);
        Assert.True(zoom.zooming);
        Assert.Equal("Press and hold to set the start", hint.text);
        // Thirty held frames enter "first" and open the zoom panel; a 51-frame hold advances to
        // "second" and, at another spot, to "finish".
        Hold(640, 360, 30);
        Assert.True(wall.state == "first" && zoom.zoompanel.gameObject.activeSelf);
        Hold(640, 360, 51);
        Assert.Equal("second", wall.state);
        EngineHost.Frame();
        Assert.Equal("Press and hold to set the end", hint.text);
        Hold(784, 360, 51);
        Assert.Equal("finish", wall.state);
        // The end point was held 144 pixels right of centre, 2 units at 72 pixels a unit, and the
        // zoom camera ends above it.
        Near(new Vector3(2, 10, 0), zoom.transform.position);
        Assert.False(wall.autoEnable || zoom.zooming || zoom.panelText.activeSelf || zoom.selector.activeSelf || zoom.zoompanel.gameObject.activeSelf);
        Assert.True(S.Cameras.top.GetComponent<PanZoom>().panZoomEnabled);

        Near(Vector3.zero, wall.mA.transform.position);
        Near(new Vector3(2, 0, 0), wall.mB.transform.position);
        Assert.Equal(2, wall.wall.transform.localScale.z, 3);
        Near(new Vector3(1, 0.01f, 0), wall.transform.position);
        // The wall spans 2 units between its points, centred at x 1, with a collider 0.1 shorter.
        Assert.Equal(1.9f, wall.GetComponent<BoxCollider>().size.x, 3);
        Assert.Equal("6' 6\" ", wall.label.text);
        Config.MEASURE_SYSTEM = 0;
        wall.updateMeasure();
        Assert.Equal("2", wall.label.text);
        EngineHost.Frame();
        // Seven lights sit a third of a unit apart from 0 to 2, both ends included.
        Assert.Equal(Enumerable.Range(0, 7), wall.GetComponentsInChildren<Light>().Select(l => (int)Mathf.Round(l.transform.position.x * 3)));
        var saved = wall.GetComponent<ModelController>().elemento.parameters;
        // Saved coordinates are strings with four decimals.
        Assert.Equal("2.0000", (string)JSON.Parse(saved)["FollowWall"]["mBx"]);

        // The measure system is set back before saving, so the reloaded label reads in feet and
        // inches again.
        Config.MEASURE_SYSTEM = 1;
        Save("Medidas");
        var scene = Restart();
        scene.LoadSave.loadProject("Medidas.3dl");
        Until(() => !scene.LoadSave.loadingPanelFiles.activeSelf, "project opened", 20000);
        Assert.Equal("Entrada", scene.ModelsGroup.transform.Find("601").GetComponentInChildren<Text>().text);
        var copy = scene.ModelsGroup.GetComponentInChildren<FollowWall>();
        Assert.Equal("finish", copy.state);
        Near(new Vector3(2, 0, 0), copy.mB.transform.position);
        Assert.Equal("6' 6\" ", copy.label.text);
        // Destroying one point removes the whole wall within two frames.
        Object.Destroy(copy.mA);
        EngineHost.Frames(2);
        Assert.True(copy == null);
    }

    [Fact]
    public void AWallSavedUnderACommaDecimalCultureIsRestoredAtItsPoints()
    {
        SignIn();
        var wall = Place("602").GetComponent<FollowWall>();
        wall.autoEnable = false;
        wall.mB.transform.position = new Vector3(2.5f, 0, 1);
        var culture = CultureInfo.CurrentCulture;
        // es-ES writes decimals with a comma; the culture is restored in finally so later facts
        // run unchanged, and init must still read the point back as (2.5, 0, 1).
        CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        try { Hold(640, 360, 1); }
        finally { CultureInfo.CurrentCulture = culture; }
        wall.mB.transform.position = new Vector3(9, 0, 9);
        wall.init();
        Near(new Vector3(2.5f, 0, 1), wall.mB.transform.position);
    }

    [Fact]
    public void AMeasureFollowsItsPointsAndDecorationsAreCulledByDistance()
    {
        var measure = new GameObject("measure") { tag = "Player" };
        var follow = Child("UI", measure).AddComponent<FollowCameraUI>();
        follow.mA = Child("A", measure);
        follow.mB = Child("B", measure);
        follow.mB.transform.position = new Vector3(3, 0, 1.6f);
        follow.ln = follow.gameObject.AddComponent<LineRenderer>();
        follow.labelFrame = Child("Frame", follow.gameObject);
        follow.label = follow.labelFrame.AddComponent<Text>();
        EngineHost.Frame();
        // The points are sqrt(9 + 2.56) = 3.4 apart; the label sits at their midpoint raised 0.2,
        // and the line ends at B.
        Assert.Equal("3.4", follow.label.text);
        Near(new Vector3(1.5f, 0.2f, 0.8f), follow.labelFrame.transform.position);
        Near(new Vector3(3, 0, 1.6f), follow.ln.GetPosition(1));
        Assert.Equal(Camera.main.transform.rotation, follow.transform.rotation);
        Object.Destroy(follow.mB);
        EngineHost.Frames(2);
        Assert.True(measure == null);

        S.Cameras.switchCameraState("cam3d");
        EngineHost.Frame();
        // Of 32 layers only layer 8 gets a cull distance, 10; zero leaves the others at the
        // camera's far plane.
        Assert.Equal(new float[32].Select((d, layer) => layer == 8 ? 10f : 0f), S.Cameras.Cam3d.GetComponent<Camera>().layerCullDistances);
    }
}
