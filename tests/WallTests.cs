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

    /// <summary>A hand-drawn wall as its prefab holds it: the ends, the wall pivot with its body, line, arrow and label under one content object.</summary>
    static FollowWall Wall(string parameters, bool autoEnable)
    {
        var root = new GameObject("FollowWall");
        var content = Child("Content", root);
        var wall = root.AddComponent<FollowWall>();
        wall.mA = Child("A", content);
        wall.mB = Child("B", content);
        wall.mA.AddComponent<ModelController>();
        wall.mB.AddComponent<ModelController>();
        wall.wall = Child("Wall", content);
        var body = Child("Body", wall.wall);
        body.transform.localPosition = new Vector3(0, 0.5f, 0.5f);
        body.AddComponent<MeshFilter>().sharedMesh = Mesh.Builtin("cube");
        body.AddComponent<MeshRenderer>();
        wall.arrow = Child("Arrow", content);
        wall.ln = Child("Line", content).AddComponent<LineRenderer>();
        wall.labelFrame = Child("LabelFrame", content);
        wall.label = wall.labelFrame.AddComponent<Text>();
        root.AddComponent<BoxCollider>();
        root.AddComponent<ModelController>().elemento = new Elemento3d { parameters = parameters };
        wall.repeatPrefab = "Prefabs/Anchor/wallLight";
        wall.autoEnable = autoEnable;
        return wall;
    }

    static void Hold(float x, float y, int frames)
    {
        EngineHost.SetMousePosition(new Vector3(x, y));
        EngineHost.SetMouseButton(0, true);
        EngineHost.Frames(frames);
        EngineHost.SetMouseButton(0, false);
        EngineHost.Frame();
    }

    [Fact]
    public void AWallIsDrawnByHoldingAtItsStartAndEndAndIsRestoredFromItsParameters()
    {
        var zoom = S.Cameras.zoomCamera;
        var hint = zoom.panelText.GetComponentInChildren<Text>(true);
        S.Cameras.top.GetComponent<Camera>().orthographicSize = 5;
        var wall = Wall("{}", true);
        EngineHost.Frame();
        S.Cameras.top.GetComponent<RuntimeGizmos.TransformGizmo>().AddTarget(wall.transform);
        Assert.True(zoom.zooming);
        Assert.Equal("Press and hold to set the start", hint.text);
        Hold(640, 360, 30);
        Assert.True(wall.state == "first" && zoom.zoompanel.gameObject.activeSelf);
        Hold(640, 360, 51);
        Assert.Equal("second", wall.state);
        EngineHost.Frame();
        Assert.Equal("Press and hold to set the end", hint.text);
        Hold(784, 360, 51);
        Assert.Equal("finish", wall.state);
        Near(new Vector3(2, 10, 0), zoom.transform.position);
        Assert.False(wall.autoEnable || zoom.zooming || zoom.panelText.activeSelf || zoom.selector.activeSelf || zoom.zoompanel.gameObject.activeSelf);
        Assert.True(S.Cameras.top.GetComponent<PanZoom>().panZoomEnabled);

        Near(Vector3.zero, wall.mA.transform.position);
        Near(new Vector3(2, 0, 0), wall.mB.transform.position);
        Assert.Equal(2, wall.wall.transform.localScale.z, 3);
        Near(new Vector3(1, 0.5f, 0), wall.transform.position);
        Assert.Equal(1.9f, wall.GetComponent<BoxCollider>().size.x, 3);
        Assert.Equal("6' 6\" ", wall.label.text);
        Config.MEASURE_SYSTEM = 0;
        wall.updateMeasure();
        Assert.Equal("2", wall.label.text);
        EngineHost.Frame();
        Assert.Equal(Enumerable.Range(0, 7), wall.GetComponentsInChildren<Light>().Select(l => (int)Mathf.Round(l.transform.position.x * 3)));
        var saved = wall.GetComponent<ModelController>().elemento.parameters;
        Assert.Equal("2.0000", (string)JSON.Parse(saved)["FollowWall"]["mBx"]);

        var copy = Wall(saved, false);
        EngineHost.Frame();
        Assert.Equal("finish", copy.state);
        Near(new Vector3(2, 0, 0), copy.mB.transform.position);
        Assert.Equal(7, copy.GetComponentsInChildren<Light>().Length);
        Object.Destroy(copy.mA);
        EngineHost.Frames(2);
        Assert.True(copy == null);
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
        Assert.Equal("3.4", follow.label.text);
        Near(new Vector3(1.5f, 0.2f, 0.8f), follow.labelFrame.transform.position);
        Near(new Vector3(3, 0, 1.6f), follow.ln.GetPosition(1));
        Assert.Equal(Camera.main.transform.rotation, follow.transform.rotation);
        Object.Destroy(follow.mB);
        EngineHost.Frames(2);
        Assert.True(measure == null);

        S.Cameras.switchCameraState("cam3d");
        EngineHost.Frame();
        Assert.Equal(new float[32].Select((d, layer) => layer == 8 ? 10f : 0f), S.Cameras.Cam3d.GetComponent<Camera>().layerCullDistances);
    }
}
