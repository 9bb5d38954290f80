/*
 * Drives the room editor through catalogue products of three kinds (prefab, glb download, asset
 * bundle) and checks where each lands, how it is wrapped, whether it is selected, and that undo
 * and redo hide and show the same object again. Each fact signs in through the shared SceneTest
 * helpers and loads products by id with Load or through the Main entry points. It then waits with
 * Until for the asynchronous work before asserting. AssertPlaced holds the placement rules all
 * products share. Gizmo reads the transform gizmo from whichever camera is current, so it follows
 * camera switches. Further facts cover failed loads, placing under the top camera and on the
 * snapping grid, locator slots, replacement and deletion.
 */
using System;
using System.IO;
using System.Linq;
using RuntimeGizmos;
using UnityEngine;
using Xunit;
using static Pointer;

/// <summary>Placing catalogue products (prefab, glb, asset bundle) in the room, selection, delete and undo.</summary>
public class PlacementTests : SceneTest
{
    /// <summary>
    /// Looked up on each access rather than stored, so after a camera switch it returns the gizmo
    /// of the new current camera.
    /// </summary>
    TransformGizmo Gizmo => S.Cameras.currentCamera.GetComponent<TransformGizmo>();

    /// <summary>Placed as the jobs require: trigger box from the renderers' bounds, Player tag, and selected only
    /// when the product has a config (an empty one parses to null, which keeps it unselected).</summary>
    void AssertPlaced(GameObject model, Bounds bounds, bool selected)
    {
        Assert.Equal(S.ModelsGroup.transform, model.transform.parent);
        Assert.Equal("Player", model.tag);
        var box = model.GetComponent<BoxCollider>();
        Assert.True(box.isTrigger);
        Near(bounds.size, box.size);
        Near(bounds.center, box.center);
        Assert.Equal(selected, model.GetComponent<ModelController>().selected);
        // Selection is checked twice: the controller flag and the gizmo's main target must agree,
        // so a model flagged selected but not targeted fails.
        Assert.Equal(selected, model.transform == Gizmo.mainTargetRoot);
    }

    [Fact]
    public void PrefabProductIsPlacedSelectedAndUndoTakesItAwayAndBack()
    {
        SignIn();
        var chair = Load(Item("101"));
        // The chair is 0.45 wide and deep and 0.9 high and rests on the floor, so its centre sits
        // at half its height, y 0.45.
        AssertPlaced(chair, new Bounds(new Vector3(0, 0.45f, 0), new Vector3(0.45f, 0.9f, 0.45f)), true);
        var controller = chair.GetComponent<ModelController>();
        // Exactly one controller guards against a second ModelController being added to the same
        // object by the load path.
        Assert.Single(chair.GetComponents<ModelController>());
        Assert.Equal("Silla Tiffany", controller.elemento.nombre);
        Assert.Equal("respaldo", controller.modelConfigs.Single(c => c.key == "Respaldo").objects.Single().name);
        // Main records this chair's controller as the most recently opened model.
        Assert.Same(controller, S.Main.lastModelOpened);

        // Undo deactivates the placed object rather than destroying it, so redo brings back the
        // very same instance.
        S.Main.undo();
        Assert.False(chair.activeSelf);
        S.Main.redo();
        Assert.True(chair.activeSelf);
    }

    [Fact]
    public void GlbProductIsImportedWrappedAndReadFromTheCacheTheSecondTime()
    {
        SignIn();
        // Counts the model downloads made before this fact, so Downloads reports only those made
        // here; requests are matched by their /files/models/ path.
        int before = Server.Requests.Count(r => r.Contains("/files/models/"));
        int Downloads() => Server.Requests.Count(r => r.Contains("/files/models/")) - before;
        var tent = Load(Item("501"));
        // The cache file is expected in DataPath, named with the id, an underscore and the model's
        // file name.
        var cached = Path.Combine(DataPath, "501_carpa cafe.glb");
        Assert.True(File.Exists(cached));
        Assert.Equal(1, Downloads());
        Assert.Equal("Downloading... ", S.Loading.msj.text);

        // The import is wrapped: the placed object is a parent, and the file's own root, named
        // carpa, is its first child with the four parts in file order.
        var imported = tent.transform.GetChild(0);
        Assert.Equal("carpa", imported.name);
        Assert.Equal(new[] { "techo", "estructura", "sombra_piso", "tensores" }, imported.Cast<Transform>().Select(t => t.name));
        Near(new Vector3(0, 2.35f, 0), imported.Find("techo").localPosition);
        Assert.StartsWith("aluminio", imported.Find("estructura").GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.Equal(4, tent.GetComponentsInChildren<MeshRenderer>().Length);
        var animation = imported.GetComponent<Animation>();
        // The glb's clip named abrir is expected to be playing and set to loop.
        Assert.Equal("abrir", animation.playing);
        Assert.Equal(WrapMode.Loop, animation.wrapMode);
        // The file's meshes: roof 3 x 0.3 x 3 at y 2.35, frame 2.9 x 2.2 x 2.9, floor shadow 3 x 3, and a
        // cable 2.2 high tilted 5.73 degrees at (-1.4, 1.1, 1.4) once X is mirrored (it sticks out 0.0297).
        AssertPlaced(tent, new Bounds(new Vector3(-0.01485f, 1.25f, 0), new Vector3(3.0297f, 2.5f, 3f)), false);

        // The write time is kept so the later checks can show that neither the cached load nor the
        // forced same-length download rewrites the file.
        var written = File.GetLastWriteTimeUtc(cached);
        var second = Load(Item("501"));
        Assert.NotSame(tent, second);
        // Still one download and an empty loading message: the second tent is read from the cached
        // file.
        Assert.Equal(1, Downloads());
        Assert.Equal("", S.Loading.msj.text);
        // Undo takes away only the latest placement, so the first tent stays active.
        S.Main.undo();
        Assert.False(second.activeSelf);
        Assert.True(tent.activeSelf);

        // A forced download of the same length leaves the cached file as it is.
        File.SetLastWriteTimeUtc(cached, written.AddHours(-1));
        // Passing true forces a download despite the cache. Placed should then report three 501
        // objects: the first tent, the undone second one and the new one.
        S.Main.StartCoroutine(S.Main.loadGlbFromUrl(Item("501"), true));
        Until(() => Placed("501").Length == 3, "forced reload");
        Assert.Equal(2, Downloads());
        // The write time set an hour back is unchanged, so the same-length download left the file
        // alone.
        Assert.Equal(written.AddHours(-1), File.GetLastWriteTimeUtc(cached));
    }

    [Fact]
    public void BundleProductReplacesTheSceneKeepingItsPlayerRootAndTheEditor()
    {
        SignIn();
        var table = Load(Item("203"));
        // Both mesa bundles, the assets one and the other, are requested from the server.
        Assert.Contains(Server.Requests, r => r.Contains("/files/bundles/mesa_assets_windows"));
        Assert.Contains(Server.Requests, r => r.Contains("/files/bundles/mesa_windows"));
        // Opening the bundle's scene is expected to destroy the other roots of the active scene.
        // The FindPath checks below show that the editor canvas and camera can still be found
        // afterwards.
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Length == 0, "other roots destroyed");
        // The expected box is built from the table's own renderers. A new Bounds starts at the
        // origin with zero size, so Encapsulate also takes in the origin.
        var bounds = new Bounds();
        foreach (var r in table.GetComponentsInChildren<Renderer>()) bounds.Encapsulate(r.bounds);
        // Guards against an empty box, which would let AssertPlaced pass trivially.
        Assert.True(bounds.size.x > 0);
        AssertPlaced(table, bounds, false);
        Assert.NotNull(EngineHost.FindPath("Canvas/LoginPanel"));
        Assert.NotNull(EngineHost.FindPath("Camera3D"));
        S.Main.undo();
        Assert.False(table.activeSelf);
        S.Main.redo();
        Assert.True(table.activeSelf);
    }

    [Fact]
    public void ABundleWithoutItsAssetsBundleStillOpensItsScene()
    {
        // Copies the whole backend data tree into a folder of its own, so one file can be deleted
        // without touching the shared server data.
        var folder = Path.Combine(DataPath, "backend");
        foreach (var file in Directory.GetFiles(Server.DataDir, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(folder, Path.GetRelativePath(Server.DataDir, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        // With the assets bundle gone, the fact passes if Load still places the table.
        File.Delete(Path.Combine(folder, "files", "bundles", "mesa_assets_windows"));
        // A second backend serves the copied folder. API_URL points at it before sign-in so every
        // request goes there, and the using block stops the server at the end.
        using (var server = Backend.BackendServer.Start(folder))
        {
            Config.API_URL = server.ApiUrl;
            SignIn();
            Load(Item("203"));
        }
    }

    [Fact]
    public void FailedLoadsTellTheUser()
    {
        SignIn();
        // Product 999 is expected to fail as a user error, with both loading panels hidden
        // afterwards.
        S.Main.cargarProductoDesdeUrl(new Elemento3d("999"));
        Until(() => S.Notification.gameObject.activeSelf, "error notification");
        Assert.Equal("User error", S.Notification.title.text);
        Assert.False(EngineHost.FindPath("Canvas/LoadingPanelFILES").activeSelf);
        Assert.False(S.Loading.loadingPanel.activeSelf);

        // The notification is hidden first, so the next wait sees a fresh one.
        S.Notification.gameObject.SetActive(false);
        // The link points at a glb the server lacks. The failed download must leave no cache file
        // and place nothing.
        var missing = new Elemento3d("777") { link_assets = Server.BaseUrl + "/files/models/missing.glb" };
        S.Main.StartCoroutine(S.Main.loadGlbFromUrl(missing));
        Until(() => S.Notification.gameObject.activeSelf, "model notification");
        Assert.Equal(("ERROR", "The model could not be loaded"), (S.Notification.title.text, S.Notification.message.text));
        Assert.False(File.Exists(Path.Combine(DataPath, "777_missing.glb")));
        Assert.Empty(Placed("777"));
    }

    [Fact]
    public void NewModelsGoUnderTheTopCameraOnTheSnappingGridWithTheirConfig()
    {
        SignIn();
        // The top camera sits at x 1.1, z -2.3, and the new model lands on the floor right under
        // it.
        S.Cameras.top.transform.position = new Vector3(1.1f, 10, -2.3f);
        var lamp = Load(Item("301"));
        Near(new Vector3(1.1f, 0, -2.3f), lamp.transform.position);
        var light = lamp.transform.Find("bulb").GetComponentInChildren<Light>();
        Assert.Equal(new Color(1, 0.8f, 0.6f), light.color);
        Assert.Equal(5f, light.range);
        Assert.Equal(LightType.Point, light.type);

        // With snapping locked, the same spot gives 1.25, -2.25 instead of 1.1, -2.3.
        Gizmo.isSnappingLocked = true;
        var plant = Load(Item("302"));
        Near(new Vector3(1.25f, 0, -2.25f), plant.transform.position);
        Assert.False(plant.GetComponent<ModelController>().selected);
        Assert.False(lamp.GetComponent<ModelController>().selected);

        // Even from the 3D camera, loading a product brings the active camera back to top.
        S.Cameras.switchCameraState("cam3d");
        Load(Item("401"));
        Assert.Equal("top", S.Cameras.activeCamera);

        var wall = Load(Item("755"));
        // Only renderers tagged lona take the config's material; the wait allows time for its
        // texture download.
        var lona = wall.GetComponentsInChildren<Renderer>().Where(r => r.CompareTag("lona")).ToArray();
        Assert.Equal(2, lona.Length);
        Until(() => lona.All(r => r.sharedMaterial.mainTexture != null && r.sharedMaterial.mainTexture.width == 256), "config material on the lona parts");
        Assert.EndsWith("lona_blanca.png", wall.GetComponent<ModelController>().elemento.appliedmateriales["lona"].image_url);

        // A material chosen before loading overrides the config. The same instance stays on the
        // element, every renderer gets a :mat:902 suffix, and the image is cached as id_filename.
        var chosen = new Material_Item { id = "902", tag = "lona", image_url = Server.BaseUrl + "/files/tex/lona_roja.png" };
        var wall2 = Item("756");
        wall2.appliedmateriales["lona"] = chosen;
        var red = Load(wall2);
        Assert.Same(chosen, red.GetComponent<ModelController>().elemento.appliedmateriales["lona"]);
        Until(() => red.GetComponentsInChildren<Renderer>().All(r => r.name.EndsWith(":mat:902") && r.sharedMaterial.mainTexture != null), "runtime material kept");
        Assert.True(File.Exists(Path.Combine(DataPath, "902_lona_roja.png")));
    }

    [Fact]
    public void LocatorSlotsGetACopyEachAndAReplacementTakesThePlaceOfTheOld()
    {
        SignIn();
        var table = Load(Item("201"));
        var tableModel = table.GetComponent<ModelController>();
        // Table 201 has four locator slots and a Tablecloth config holding one object.
        Assert.Equal(4, tableModel.objectPositions.Count);
        Assert.Equal("mantel", tableModel.configs["Tablecloth"].Single().name);
        table.transform.position = new Vector3(3, 0, 0);

        // Opening the Chairs locator on the table first sends the next product into its slots
        // rather than into the room.
        S.Main.accionMenuFotoUbicacion("Chairs", "10", tableModel);
        S.Main.cargarProductoDesdeUrl(Item("103"));
        Until(() => tableModel.objectPositions.All(p => p.transform.childCount == 1), "a chair on every slot");
        // After one more frame, nothing is placed in the room as 103. Each copy sits centred on
        // its slot, the table stays selected and the locator's pending objects are cleared.
        EngineHost.Frame();
        Assert.Empty(Placed("103"));
        var seats = tableModel.objectPositions.Select(p => p.transform.GetChild(0).gameObject).ToArray();
        foreach (var seat in seats) Near(seat.transform.parent.position, seat.transform.position);
        Assert.True(tableModel.selected);
        Assert.Null(S.Main.locations.objects);

        S.Main.undo();
        Assert.All(seats, s => Assert.False(s.activeSelf));
        S.Main.redo();
        Assert.All(seats, s => Assert.True(s.activeSelf));

        // A product carrying relatedObject takes the old model's position and its 45 degree turn.
        // The old model is renamed DELETE and tagged delete, and the replacement is left
        // unselected.
        var old = Load(Item("101"));
        old.transform.SetPositionAndRotation(new Vector3(-2, 0, 1), Quaternion.Euler(0, 45, 0));
        S.Main.cargarProductoDesdeUrl(new Elemento3d("102") { nombre = "Silla Plegable", relatedObject = old });
        Until(() => Placed("102").Length == 1, "replacement");
        var replacement = Placed("102")[0];
        Near(old.transform.position, replacement.transform.position);
        Assert.Equal(45f, replacement.transform.eulerAngles.y, 3);
        Assert.Equal(("DELETE", "delete"), (old.name, old.tag));
        Assert.False(replacement.GetComponent<ModelController>().selected);

        // In the catalogue camera the room keeps only the newest product besides shadow and shows
        // its name. The minimum orbit distance is twice the diagonal of a 0.3 x 1.2 x 0.3 box: 2 x
        // sqrt(1.62), about 2.546.
        S.Cameras.switchCameraState("catalogue");
        Load(Item("302"));
        EngineHost.Frame();
        Assert.Equal(new[] { "302" }, S.ModelsGroup.transform.Cast<Transform>().Where(t => t.name != "shadow").Select(t => t.name));
        Assert.Equal("Planta Decorativa", S.Main.modelDesc.text);
        Assert.Equal(2 * new Vector3(0.3f, 1.2f, 0.3f).magnitude, S.Cameras.catalogue.GetComponent<Camera3DController>().minDistance, 3);
    }

    [Fact]
    public void DeletingParksTheSelectionAndTouchingAnotherModelSlowsTheGizmo()
    {
        SignIn();
        GameObject deleted = null;
        // Subscribes to the static OnDeleted event and always unsubscribes in finally, so the
        // handler cannot leak into later facts.
        Action<GameObject> onDeleted = g => deleted = g;
        TransformGizmo.OnDeleted += onDeleted;
        try
        {
            var first = Load(Item("101"));
            Assert.Equal(1f, Gizmo.moveSpeedMultiplier);
            // A second chair at the same spot touches the first and drops the gizmo speed to 0.06.
            // It recovers after about a second of game time, 0.99 to 1.1.
            var second = Load(Item("101"));
            Until(() => Gizmo.moveSpeedMultiplier < 1, "slowed on touch");
            Assert.Equal(0.06f, Gizmo.moveSpeedMultiplier);
            float slowedAt = Time.time;
            Until(() => Gizmo.moveSpeedMultiplier == 1f, "speed back");
            Assert.InRange(Time.time - slowedAt, 0.99f, 1.1f);

            // Delete parks the selected second chair at x -1000 instead of destroying it, clears
            // the selection and raises OnDeleted with that chair. The first chair stays at x 0.
            EngineHost.PressKey(KeyCode.Delete);
            Assert.Same(second, deleted);
            Assert.Equal(-1000f, second.transform.position.x);
            Assert.False(second.GetComponent<ModelController>().selected);
            Assert.Null(Gizmo.mainTargetRoot);
            Assert.Equal(0f, first.transform.position.x);
        }
        finally { TransformGizmo.OnDeleted -= onDeleted; }
    }
}
