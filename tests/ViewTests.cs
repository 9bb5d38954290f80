/*
 * Drives the scene's camera controller and related components through one xUnit fact per
 * behaviour: switching among five views, control toggles and resets, frame-rate fallbacks, 3D
 * orbit and fly-to, top-view panning and following, room sizing, photo backgrounds, box selection
 * and the AR locator. Pointer turns screen positions into mouse input and advances one engine
 * frame per step, so each Press, MoveTo or Release is a frame the scene reacts to. Each fact
 * reaches scene objects through S and checks their state after calls or frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RuntimeGizmos;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;
using static Pointer;

/// <summary>The user's pointer, one frame a step, and a tolerant vector comparison.</summary>
static class Pointer
{
    public static void Press(float x, float y) { EngineHost.SetMousePosition(new Vector3(x, y)); EngineHost.SetMouseButton(0, true); EngineHost.Frame(); }
    public static void MoveTo(float x, float y) { EngineHost.SetMousePosition(new Vector3(x, y)); EngineHost.Frame(); }
    public static void Release() { EngineHost.SetMouseButton(0, false); EngineHost.Frame(); }
    /// <summary>
    /// A drag spans three frames: button down at the start, a move to the end, and button up with
    /// the pointer still at the end.
    /// </summary>
    public static void Drag(float x0, float y0, float x1, float y1) { Press(x0, y0); MoveTo(x1, y1); Release(); }
    /// <summary>
    /// Compares by straight-line distance, so one tolerance bounds the error of all three axes
    /// together; callers widen it for motion or large distances.
    /// </summary>
    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");
}

public class ViewTests : SceneTest
{
    CameraController C => S.Cameras;
    Camera Top => C.top.GetComponent<Camera>();

    [Fact]
    public void EachViewIsShownAloneWithItsCameraShadowsAndEvent()
    {
        // Views and names share one order, so index i pairs a state name with its object: top is 0
        // and live is 2.
        var views = new[] { C.top, C.Cam3d, C.live, C.photo, C.catalogue };
        string[] names = { "top", "cam3d", "live", "photo", "catalogue" };
        var raised = new List<string>();
        CameraController.CameraChanged listener = raised.Add;
        CameraController.OnChanged += listener;
        for (int i = 0; i < names.Length; i++)
        {
            C.switchCameraState(names[i]);
            Assert.Equal(views.Select((v, n) => n == i), views.Select(v => v.activeSelf));
            Assert.Same(views[i].GetComponent<Camera>(), C.currentCamera);
            // Only the top view runs without shadows, and only live turns touch on.
            Assert.Equal(i == 0 ? LightShadows.None : LightShadows.Soft, C.mainLight.shadows);
            Assert.Equal(i == 2, C.leanTouch.UseTouch);
        }
        // An unknown name deactivates all five views yet still raises the event with that name, as
        // the expected list shows.
        C.switchCameraState("nowhere");
        CameraController.OnChanged -= listener;
        Assert.All(views, v => Assert.False(v.activeSelf));
        Assert.Equal(names.Append("nowhere"), raised);

        C.switchCamera();
        C.switchCamera();
        Assert.Equal("cam3d", C.activeCamera);
        C.switchCameraLiveEnabled(true);
        Assert.True(C.live.activeSelf && C.ar.enabled);
        C.switchCameraLiveEnabled(false);
        Assert.True(C.top.activeSelf && !C.ar.enabled);
        C.switchPhotoCamera(true);
        C.switchCamera3dEnabled(false);
        Assert.Equal("top", C.activeCamera);
    }

    [Fact]
    public void ControlsResetDistanceAndCataloguePosition()
    {
        var pan = C.top.GetComponent<PanZoom>();
        var gizmo3d = C.Cam3d.GetComponent<TransformGizmo>();
        var orbit3d = C.Cam3d.GetComponent<Camera3DController>();
        var catalogue = C.catalogue.GetComponent<Camera3DController>();
        // With the gizmo flag false, the three camera controls go off but the 3D gizmo keeps its
        // state; controlSetEnable also reaches the gizmo.
        C.controlSetEnabledWithGizmo(false, false);
        Assert.False(pan.panZoomEnabled || catalogue.cameraEnabled || orbit3d.enabled);
        Assert.True(gizmo3d.isEnabled);
        C.controlSetEnable(false);
        Assert.False(gizmo3d.isEnabled);
        C.controlSetEnable(true);
        Assert.True(pan.panZoomEnabled && catalogue.cameraEnabled && orbit3d.enabled && gizmo3d.isEnabled);

        // The 3D camera is moved and photo post-processing turned off so the reset has something
        // to undo: position back, top size 9, post-processing on.
        var cam3d = C.Cam3d.transform.position;
        C.Cam3d.transform.position = Vector3.one;
        C.photo.GetComponent<PostProcessLayer>().enabled = false;
        C.resetCamerasPosition();
        Assert.Equal(cam3d, C.Cam3d.transform.position);
        Assert.Equal(9, Top.orthographicSize);
        Assert.True(C.photo.GetComponent<PostProcessLayer>().enabled);

        C.switchCameraState("catalogue");
        // A request for distance 2 raises the minimum to 4 at once; it holds through 58 frames and
        // is back at 2 by frame 62, the camera then 6 units from its target.
        C.setCameraDistance(2);
        Assert.Equal(4, catalogue.minDistance);
        EngineHost.Frames(58);
        Assert.Equal(4, catalogue.minDistance);
        EngineHost.Frames(4);
        Assert.Equal((6f, 2f), (catalogue.distance, catalogue.minDistance));
        Assert.Equal(6, Vector3.Distance(catalogue.target.position, C.catalogue.transform.position), 3);

        C.postionCatalogueCamera(30, 0, 5);
        Assert.False(catalogue.changePosition);
        // A request made before the switch is applied on the first frame after it: yaw 90, pitch
        // 45 and distance 4 put the camera 4 units behind the target along Euler(45, 90, 0).
        C.postionCatalogueCamera(90, 45, 4);
        C.switchCameraState("catalogue");
        EngineHost.Frame();
        Near(catalogue.target.position + Quaternion.Euler(45, 90, 0) * Vector3.back * 4, C.catalogue.transform.position);
    }

    [Fact]
    public void SlowFramesDropShadowsThenPostProcessingOutsideTheTopView()
    {
        C.switchCameraState("cam3d");
        var post = C.Cam3d.GetComponent<PostProcessLayer>();
        // At 0.05 s a frame, 20 slow frames keep shadows; by the 30th they are dropped while
        // post-processing stays, and one more slow frame turns post-processing off.
        EngineHost.Frames(20, 0.05f);
        Assert.Equal(LightShadows.Soft, C.mainLight.shadows);
        EngineHost.Frames(10, 0.05f);
        Assert.True(C.mainLight.shadows == LightShadows.None && post.enabled);
        EngineHost.Frame(0.05f);
        Assert.False(post.enabled);

        C.switchCameraState("photo");
        // The slow runs here total 25 frames, split by 10 normal ones, under the 30 that dropped
        // shadows, so the soft shadows set by the switch remain.
        EngineHost.Frames(10, 0.05f);
        EngineHost.Frames(10);
        EngineHost.Frames(15, 0.05f);
        Assert.Equal(LightShadows.Soft, C.mainLight.shadows);

        C.switchCameraState("top");
        EngineHost.Frames(40, 0.05f);
        Assert.True(C.top.GetComponent<PostProcessLayer>().enabled);
    }

    [Fact]
    public void The3DCameraOrbitsZoomsAndFliesToAnObject()
    {
        C.switchCameraState("cam3d");
        EngineHost.Frame();
        var orbit = C.Cam3d.GetComponent<Camera3DController>();
        var camera = C.Cam3d.transform;
        // The test takes the root of 136 as the starting orbit distance and keeps the current
        // pitch.
        float distance = Mathf.Sqrt(136), pitch = camera.eulerAngles.x;
        // A 50-pixel drag to the right turns the yaw to 20 degrees at the same pitch and distance.
        Drag(600, 400, 650, 400);
        Near(Quaternion.Euler(pitch, 20, 0) * Vector3.back * distance, camera.position);
        EngineHost.SetScroll(0.75f);
        EngineHost.Frame();
        Assert.Equal(distance / 2, orbit.distance, 3);
        EngineHost.SetScroll(3);
        EngineHost.Frame();
        Assert.Equal(orbit.minDistance, camera.position.magnitude, 3);

        var nav = C.Cam3d.GetComponent<NavigateToPoint>();
        var sofa = new GameObject("sofa").transform;
        sofa.SetPositionAndRotation(new Vector3(4, 0, 3), Quaternion.Euler(0, 90, 0));
        nav.lookAtObject = sofa.gameObject;
        // Navigation turns the orbit control off, moves its target onto the object and aims its
        // desired rotation at it.
        nav.enableNavigation(true);
        EngineHost.Frame();
        Assert.False(orbit.enabled);
        Assert.Equal(sofa.position, orbit.target.position);
        Assert.True(Quaternion.Angle(orbit.desiredRotation, Quaternion.LookRotation(sofa.position - orbit.position)) < 1);
        Until(() => nav.lookAtCamera == Vector3.zero, "arrival");
        Near(new Vector3(-11, 6, 3), camera.position, 1);
        Assert.True(Quaternion.Angle(camera.rotation, Quaternion.LookRotation(sofa.position - camera.position)) < 1);
    }

    [Fact]
    public void TheTopViewPansWithinItsLimitsZoomsFollowsAndScrollsAtTheEdges()
    {
        var pan = C.top.GetComponent<PanZoom>();
        var camera = C.top.transform;
        // At orthographic size 5 the view is 10 units high; over a 720-pixel height that is 72
        // pixels a unit, the scale behind the expected values below.
        Top.orthographicSize = 5;
        Press(640, 360);
        MoveTo(768, 360);
        Near(new Vector3(-16 / 9f, 10, 0), camera.position);
        Release();
        camera.position = new Vector3(55, 10, 0);
        // An 800-pixel drag left would carry the camera from x 55 to about 66.1, but it stops at
        // 60, the pan limit.
        Drag(1000, 360, 200, 360);
        Near(new Vector3(60, 10, 0), camera.position);

        // Two touches moving 50 pixels apart each pinch the size from 5 to 4; they are cleared so
        // later frames see none.
        EngineHost.SetTouches(new Touch { position = new Vector2(500, 360), deltaPosition = new Vector2(-50, 0) },
            new Touch { fingerId = 1, position = new Vector2(700, 360), deltaPosition = new Vector2(50, 0) });
        EngineHost.Frame();
        EngineHost.SetTouches();
        Assert.Equal(4, Top.orthographicSize, 3);
        EngineHost.SetScroll(1);
        EngineHost.Frame();
        Assert.Equal(2, Top.orthographicSize, 3);

        pan.enablePanZoom(false);
        pan.followModelEnabled = true;
        (pan.modelToFollow = new GameObject("model")).transform.position = new Vector3(10, 0, 20);
        EngineHost.Frame();
        // Following closes 1/24 of the gap per frame: from (60, 10, 0) toward the point above the
        // model, (-50, 0, 20) / 24.
        Near(new Vector3(60 - 50 / 24f, 10, 20 / 24f), camera.position);
        EngineHost.Frames(300);
        float left = Vector3.Distance(new Vector3(10, 10, 20), camera.position);
        // After 300 more frames the camera stops between 0.45 and 0.5 units short of that point,
        // not on it.
        Assert.True(left <= 0.5f && left > 0.45f, left.ToString());

        pan.followModelEnabled = false;
        var start = camera.position;
        // Press and release at the last pixel column are two frames at the right edge; the
        // expected shift right is the product written below.
        Press(1279, 360);
        Release();
        Near(start + Vector3.right * (4 * 0.5f * 63 / 64f * 4 / 60f), camera.position);
    }

    [Fact]
    public void TheRoomSizeScalesTheFloorMovesTheCamerasAndFitsTheTopView()
    {
        var room = S.Boundaries;
        Vector3 cam3d = C.Cam3d.transform.position, photo = C.photo.transform.position;
        Assert.True(room.widthFeet.gameObject.activeSelf && !room.width.gameObject.activeSelf);
        room.kind.value = 0;
        Assert.True(room.width.gameObject.activeSelf && !room.depthInch.gameObject.activeSelf);
        room.sizePanel.SetActive(true);
        (room.width.text, room.depth.text) = ("4", "2,5");
        C.top.transform.position = new Vector3(3, 10, 3);
        room.updateBoundaries();
        Assert.Equal(new Vector3(4, 1, 2.5f), room.transform.localScale);
        Near(cam3d + C.Cam3d.transform.forward * 2.5f, C.Cam3d.transform.position);
        Near(photo + C.photo.transform.forward * 3.75f, C.photo.transform.position);
        EngineHost.Frame();
        // The expected sizes fit the larger of half the depth and half the width times 9/16, plus
        // 10%: width 4 gives 1.125, under half-depth 1.25, so 1.375; the view also recentres and
        // the panel closes.
        Assert.Equal(2.5f / 2 * 1.1f, Top.orthographicSize, 3);
        Assert.Equal(new Vector3(0, 10, 0), C.top.transform.position);
        Assert.False(room.sizePanel.activeSelf);

        room.kind.value = 1;
        (room.widthFeet.text, room.widthInch.text, room.depthFeet.text, room.depthInch.text) = ("20", "6", "8", "");
        room.updateBoundaries();
        // 20 feet 6 inches by 8 feet convert at 3.281 feet and 39.37 inches a metre, the empty
        // inch field counting as zero: about 6.25 by 2.44.
        var size = new Vector3(6 / 39.37f + 20 / 3.281f, 1, 8 / 3.281f);
        Near(size, room.transform.localScale);
        Assert.Equal(size.x / 2 * 9 / 16 * 1.1f, Top.orthographicSize, 3);

        // An empty field, non-numeric text, zero and a negative width each set the error and leave
        // the last valid scale.
        room.depthFeet.text = "";
        room.updateBoundaries();
        Assert.Equal("Invalid dimensions, please try again", room.error.text);
        room.kind.value = 0;
        foreach (var width in new[] { "abc", "0", "-2" })
        {
            (room.error.text, room.width.text) = ("", width);
            room.updateBoundaries();
            Assert.Equal("Invalid dimensions, please try again", room.error.text);
        }
        Near(size, room.transform.localScale);

        var plane = S.Main.GetComponent<ScenePlaneController>();
        plane.showBaseGrid(false);
        Assert.False(plane.grid.activeSelf || plane.bounds.activeSelf || plane.planeBase.activeSelf);
        plane.reseBoundaries();
        Assert.Equal(Vector3.one, room.transform.localScale);
    }

    [Fact]
    public void PhotoModeAsksForItsBackgroundOnceAndFitsItToTheCamera()
    {
        var file = Path.Combine(DataPath, "room.png");
        File.WriteAllBytes(file, new Texture2D(40, 20).EncodeToPNG());
        SFB.StandaloneFileBrowser.HostChoice = new[] { file };
        S.Main.simulationOverPhoto();
        var photoMode = C.photo.GetComponent<PhotoCameraController>();
        var background = photoMode.backgroud.transform;
        Assert.True(C.photo.activeSelf && background.gameObject.activeSelf && photoMode.shadow.activeSelf);
        Assert.True(S.Notification.cameraInteraction.activeSelf);
        Assert.False(S.Main.GetComponent<ScenePlaneController>().grid.activeSelf);
        EngineHost.Frame();
        Texture Shown() => background.GetComponent<Renderer>().material.mainTexture;
        Assert.Equal((40, 20), (Shown().width, Shown().height));
        var camera = C.photo.GetComponent<Camera>();
        Near(camera.transform.position + camera.transform.forward * 600.3f, background.position, 0.01f);
        // The background sits 600.3 units ahead; with tan 30 degrees per half-height the visible
        // height there is 2 · tan 30 · 600.3, the 10 divisor turns it into scale, and the width
        // doubles it for the 2:1 image.
        float height = Mathf.Tan(30 * Mathf.Deg2Rad) * 600.3f * 2 / 10;
        Near(new Vector3(height * 2, 0.8f, height), background.localScale, 0.01f);
        var right = background.right;
        background.GetComponent<FillScreenPlane>().changeRotation();
        EngineHost.Frame();
        Near(Vector3.Cross(background.up, right), background.right);

        // With an image already picked, a second call leaves the browser answer unread, so photo
        // mode does not ask again.
        SFB.StandaloneFileBrowser.HostChoice = new[] { "elsewhere.png" };
        S.Main.simulationOverPhoto();
        Assert.NotNull(SFB.StandaloneFileBrowser.HostChoice);
        SFB.StandaloneFileBrowser.HostChoice = null;
        S.Main.setImagePicked(false);
        S.Main.simulationOverPhoto();
        EngineHost.Frame();
        Assert.True(Shown().width == 40 && S.Main.imagePicked);

        camera.orthographic = true;
        camera.orthographicSize = 5;
        EngineHost.Frame();
        Near(new Vector3(16 / 9f, 1, 1), background.localScale);
        photoMode.setEnablePhotoMode(false);
        Assert.False(background.gameObject.activeSelf || photoMode.shadow.activeSelf);

        var image = new GameObject("image");
        // KeepRationImage keeps z at 2 and sets x to z times the texture's 32/18 aspect.
        image.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(32, 18) };
        image.AddComponent<KeepRationImage>();
        image.transform.localScale = new Vector3(1, 1, 2);
        EngineHost.Frame();
        Near(new Vector3(2 * 32 / 18f, 1, 2), image.transform.localScale);
    }

    [Fact]
    public void ABoxDraggedWithShiftOrInAddingModeSelectsThePlayerModelsInside()
    {
        // Models are tagged Player unless stated and parented to the models group; the untagged
        // one at (1.5, 2.5) sits among the others to show that the tag decides selection.
        ModelController Model(float x, float z, string tag = "Player")
        {
            var go = new GameObject("m" + x + z) { tag = tag };
            go.transform.SetParent(S.ModelsGroup.transform);
            go.transform.position = new Vector3(x, 0, z);
            var model = go.AddComponent<ModelController>();
            model.elemento = new Elemento3d();
            return model;
        }
        var models = new[] { Model(1, 2), Model(2, 3), Model(1.5f, 2.5f, "Untagged"), Model(1, -2), Model(-3, 2) };
        var gizmo = C.top.GetComponent<TransformGizmo>();
        var pan = C.top.GetComponent<PanZoom>();
        Top.orthographicSize = 5;
        Drag(700, 450, 800, 600);
        Assert.Equal(0, gizmo.selectedSize());

        C.top.transform.position = new Vector3(0, 10, 0);
        // Holding Shift turns a drag into a selection box: panning stops during it and returns on
        // release, and only the two tagged models inside are selected.
        EngineHost.SetKey(KeyCode.LeftShift, true);
        Press(700, 450);
        MoveTo(800, 600);
        Assert.True(!pan.panZoomEnabled && gizmo.isEnabled);
        Release();
        EngineHost.SetKey(KeyCode.LeftShift, false);
        Assert.True(pan.panZoomEnabled);
        Assert.Equal(new[] { true, true, false, false, false }, models.Select(m => m.selected));

        // In adding mode a second box adds the model at (-3, 2) to the two already chosen instead
        // of replacing them.
        gizmo.isAdding = true;
        Drag(450, 550, 350, 450);
        Assert.True(gizmo.selectedSize() == 3 && models[4].selected);
    }

    [Fact]
    public void WithoutAnARDeviceTheLiveButtonsHideAndTheLocatorPlacesAndPutsBackTheModels()
    {
        var general = EngineHost.FindPath("Canvas/GeneralUI").transform;
        Assert.False(S.Main.arCapableDevice || general.Find("LiveButton1").gameObject.activeSelf || general.Find("LiveButton2").gameObject.activeSelf);
        var locator = EngineHost.FindPath("ARSession").GetComponent<ArLocator>();
        var models = S.ModelsGroup.transform;
        C.switchCameraLiveEnabled(true);
        locator.setLocator(true);
        Assert.False(S.ModelsGroup.activeSelf);
        EngineHost.Frame();
        Assert.True(locator.floorLocator.transform.localScale == Vector3.zero && locator.poseMessage.activeSelf);

        var pose = (position: new Vector3(1, 0, 2), rotation: Quaternion.Euler(0, 30, 0));
        locator.floorLocator.transform.SetPositionAndRotation(pose.position, pose.rotation);
        // Locking puts the group at the locator's pose, shows the shadow and stops locating; its
        // yaw is 210, the locator's 30 plus a half turn.
        locator.lockModels();
        Assert.True(S.ModelsGroup.activeSelf && locator.shadow.activeSelf && !locator.locatePosition);
        Near(pose.position, models.position);
        Assert.Equal(210, models.eulerAngles.y, 2);
        locator.resetModels();
        Assert.Equal((Vector3.zero, Vector3.zero), (models.position, models.eulerAngles));
        Assert.False(locator.shadow.activeSelf);

        // A child named by the "arrowlocator" preference becomes the pivot: locking detaches it,
        // parents the group under it and places it at the pose, so the group sits at the pose
        // minus the rotated 0.5 offset; reset restores the hierarchy.
        var arrow = new GameObject("arrow7").transform;
        arrow.SetParent(models);
        arrow.localPosition = new Vector3(0.5f, 0, 0);
        PlayerPrefs.SetString("arrowlocator", "arrow7");
        locator.setLocator(true);
        locator.lockModels();
        Assert.True(arrow.parent == null && models.parent == arrow);
        Near(pose.position, arrow.position);
        Near(pose.position + pose.rotation * new Vector3(-0.5f, 0, 0), models.position);
        locator.resetModels();
        Assert.True(arrow.parent == models && models.parent == null);
        Near(new Vector3(0.5f, 0, 0), arrow.position);
    }
}
