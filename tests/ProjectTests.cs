/*
 * Checks saving and reopening projects: a furnished room is saved as .3dl, or in ES3 form when
 * Config.ES3_SAVE is set, and restored into a fresh scene with its positions, materials, options,
 * camera and boundaries. Facts build state through the SceneTest helpers SignIn, Place, Save,
 * Restart and Reopen. Because opening and saving run over several frames, they wait with Until on
 * panels or pending requests. Other facts cover listing and deleting projects, an empty name,
 * cancelling, inserting an ES3 save into the current project and unlocking a locked product.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProjectTests : SceneTest
{
    /// <summary>
    /// Searches the whole subtree under the models group, so chairs nested in locator slots are
    /// found too; only active controllers are returned by default.
    /// </summary>
    static ModelController[] Models(EditorScene scene, string id) =>
        scene.ModelsGroup.GetComponentsInChildren<ModelController>().Where(m => m.name == id).ToArray();

    /// <summary>A table with a chair on each slot and its tablecloth off, and a chair dressed in grey fabric.</summary>
    void Furnish()
    {
        SignIn();
        // A project id is set before furnishing, so the reopen can check that it is restored.
        S.Main.setProjectId(true);
        var table = Place("201");
        table.transform.position = new Vector3(2, 0, 1);
        S.Main.accionMenuFotoUbicacion("Chairs", "10", table);
        S.Main.cargarProductoDesdeUrl(Item("103"));
        Until(() => table.objectPositions.All(p => p.transform.childCount == 1), "chairs on the slots");
        table.optionalEnable(false, "Tablecloth");
        var chair = Place("102");
        chair.transform.position = new Vector3(-3, 0, 0);
        // Applies the chair's first catalogue material. The wait also needs zero pending requests,
        // so the texture download ends before any save.
        chair.GetComponent<ModelController>().changeTextureTag(Item("102").materiales[0]);
        Until(() => chair.GetComponentsInChildren<Renderer>().Any(r => r.name.EndsWith(":mat:908")) && EngineHost.PendingRequests == 0, "fabric applied");
    }

    [Fact]
    public void ASavedProjectReopensInAFreshRunWithItsModelsPositionsMaterialsAndOptions()
    {
        Furnish();
        string projectId = S.Main.getProjectId();
        // Boundaries, a picked background image and a photo orbit are set here so the reopen can
        // check each of them.
        S.Boundaries.transform.localScale = new Vector3(12, 1, 8);
        S.Main.imagePicked = true;
        S.Cameras.photo.GetComponent<PhotoCameraController>().changeImageBackground(new Texture2D(64, 32));
        var orbit = S.Cameras.photo.GetComponent<Camera3DController>();
        orbit.postionCamera(30, 20, 8);
        orbit.targetOffset = Vector3.up;
        Save("Fiesta");
        Assert.Equal("Project saved", S.Notification.title.text);
        Assert.True(File.Exists(Path.Combine(DataPath, "Fiesta.3dl")));
        Assert.True(File.Exists(Path.Combine(DataPath, "Fiesta_background_.jpg")));

        // A fresh run opens the project through the list as a user would. Child 0 of the list is
        // skipped, as Listed does further down.
        var scene = Restart();
        scene.LoadSave.projectsPanel.SetActive(true);
        scene.LoadSave.loadProjects();
        var entry = scene.LoadSave.projetPanel.transform.parent.GetChild(1);
        Assert.Equal("Fiesta", entry.GetComponentInChildren<Text>(true).text);
        entry.GetChild(0).GetComponent<Button>().onClick.Invoke();
        Until(() => !scene.LoadSave.loadingPanelFiles.activeSelf, "project opened", 20000);

        Assert.Equal(projectId, scene.Main.getProjectId());
        Assert.Equal(64, scene.Cameras.photo.GetComponent<PhotoCameraController>().backgroud.GetComponent<Renderer>().material.mainTexture.width);
        var camera = scene.Cameras.photo.GetComponent<Camera3DController>();
        Assert.Equal((new Vector3(30, 20, 8), Vector3.up, true), (camera.positionConfig, camera.targetOffset, camera.changePosition));
        Assert.Equal(new Vector3(12, 1, 8), scene.Boundaries.transform.localScale);
        var table = Models(scene, "201").Single();
        Assert.Equal(new Vector3(2, 0, 1), table.transform.position);
        Assert.False(table.optionalIsEnabled("Tablecloth"));
        // Each slot comes back holding a chair with id 103.
        Assert.All(table.objectPositions, p => Assert.Equal("103", p.transform.GetChild(0).GetComponent<ModelController>().elemento.id));
        var chair = Models(scene, "102").Single();
        Assert.Equal(new Vector3(-3, 0, 0), chair.transform.position);
        Assert.Contains(chair.GetComponentsInChildren<Renderer>(), r => r.name.EndsWith(":mat:908") && r.material.mainTexture.width == 256);
        // No replaced originals tagged delete are left behind after the open.
        Assert.Empty(GameObject.FindGameObjectsWithTag("delete"));
        Assert.Equal("top", scene.Cameras.activeCamera);
    }

    [Fact]
    public void SavingLeavesNoCopyOfTheModelsInTheScene()
    {
        SignIn();
        var lamp = Place("301");
        Save();
        // Destroying the only placed model must leave no ModelController anywhere, which shows the
        // save made no hidden copy.
        Object.Destroy(lamp.gameObject);
        // Destroy takes effect at the end of the frame, so one frame passes before the check.
        EngineHost.Frame();
        Assert.Empty(Object.FindObjectsOfType<ModelController>());
    }

    [Fact]
    public void APosterProjectReopensAtItsPlaceWithItsImage()
    {
        SignIn();
        var file = Path.Combine(DataPath, "poster.png");
        // A 4 x 3 PNG is set as the file browser's next choice, so placing poster 303 picks it
        // without a dialog.
        File.WriteAllBytes(file, new Texture2D(4, 3).EncodeToPNG());
        SFB.StandaloneFileBrowser.HostChoice = new[] { file };
        var poster = Place("303");
        Until(() => poster.GetComponent<Renderer>().sharedMaterial.mainTexture != null, "image shown");
        poster.transform.position = new Vector3(1, 0, 2);
        Save();
        var reopened = Models(Reopen(), "303").Single();
        Assert.Equal(new Vector3(1, 0, 2), reopened.transform.position);
        // A width of 4 shows the saved image itself came back.
        Assert.Equal(4, reopened.GetComponent<Renderer>().sharedMaterial.mainTexture.width);
    }

    [Fact]
    public void ABundleProjectReopensEveryTimeWithEachProductAtItsPlaceInOneWait()
    {
        SignIn();
        Place("203").transform.position = new Vector3(4, 0, 0);
        Place("203");
        Place("301");
        Place("501");
        Save();
        // Reopened three times to show each run gives the same result: tables at x 0 and 4, one
        // lamp and one tent.
        for (int run = 0; run < 3; run++)
        {
            var scene = Reopen();
            // The order of the found models is not fixed, so the x values are sorted before
            // comparing.
            Assert.Equal(new[] { 0f, 4f }, Models(scene, "203").Select(m => m.transform.position.x).OrderBy(x => x));
            Assert.Single(Models(scene, "301"));
            Assert.Single(Models(scene, "501"));
        }
    }

    [Fact]
    public void AnEs3OpenLeavesNoReplacedOriginals()
    {
        // ES3_SAVE switches saving to the ES3 format for this fact.
        Config.ES3_SAVE = true;
        SignIn();
        Place("501");
        Save();
        Assert.Single(Models(Reopen(), "501"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("delete"));
    }

    [Fact]
    public void UnlockShowsAfterAnEs3OpenWithALockedProduct()
    {
        Config.ES3_SAVE = true;
        SignIn();
        Place("101").lockModel();
        Save();
        var scene = Reopen();
        // The lock button shows after the reopen, and clicking it unlocks product 101.
        Assert.True(scene.Main.lockBtn.activeInHierarchy);
        scene.Main.lockBtn.GetComponent<Button>().onClick.Invoke();
        Assert.False(Object.FindObjectsOfType<ModelController>().Single(m => m.name == "101").elemento.isLocked);
    }

    [Fact]
    public void CancelAllIsOfferedOnlyWhileAnOpenIsUnderWay()
    {
        SignIn();
        Place("301");
        Save();
        var scene = Restart();
        // Opens the file directly by name. The cancel button shows at once and hides when the
        // files panel closes.
        scene.LoadSave.loadProject("Gala.3dl");
        Assert.True(scene.LoadSave.cancelALLButton.activeInHierarchy);
        Until(() => !scene.LoadSave.loadingPanelFiles.activeSelf, "project opened");
        Assert.False(scene.LoadSave.cancelALLButton.activeInHierarchy);
    }

    [Fact]
    public void ProjectsAreListedDeletedAndAnEmptyNameSavesNothing()
    {
        // An empty name shows a notice and writes no .3dl file.
        S.LoadSave.projectName.text = "";
        S.LoadSave.saveProject();
        Assert.Equal("Enter a name to save", S.Notification.message.text);
        Assert.Empty(Directory.GetFiles(DataPath, "*.3dl"));

        // One project file of each format is written. The list shows them by name without
        // extension, in this order.
        File.WriteAllText(Path.Combine(DataPath, "Boda.3dl"), "{}");
        File.WriteAllText(Path.Combine(DataPath, "Gala 01-02-26.es3"), "{}");
        S.LoadSave.projectsPanel.SetActive(true);
        S.LoadSave.loadProjects();
        var content = S.LoadSave.projetPanel.transform.parent;
        string[] Listed() => content.Cast<Transform>().Skip(1).Select(t => t.GetComponentInChildren<Text>().text).ToArray();
        Assert.Equal(new[] { "Boda", "Gala 01-02-26" }, Listed());

        // Child 1 of the first entry is its delete button. After a frame, Boda.3dl and its row are
        // gone.
        content.GetChild(1).GetChild(1).GetComponent<Button>().onClick.Invoke();
        EngineHost.Frame();
        Assert.False(File.Exists(Path.Combine(DataPath, "Boda.3dl")));
        Assert.Equal(new[] { "Gala 01-02-26" }, Listed());
    }

    [Fact]
    public void AnEs3SaveKeepsEachModelsPartsAndIsInsertedIntoTheCurrentProject()
    {
        Config.ES3_SAVE = true;
        SignIn();
        Place("501");
        Place("101").transform.position = new Vector3(4, 0, 0);
        S.Boundaries.transform.localScale = new Vector3(20, 1, 20);
        S.LoadSave.projectsPanel.SetActive(true);
        S.LoadSave.projectName.text = "Gala";
        S.LoadSave.saveProject();
        Until(() => S.Notification.gameObject.activeSelf, "saved");
        // An ES3 save is named after the project plus today's date as MM-dd-yy. Its keys include
        // the id with a part or boxcollider suffix, and the model's asset link.
        var file = "Gala " + System.DateTime.Now.ToString("MM-dd-yy") + ".es3";
        var settings = new ES3Settings(ES3.Location.File) { path = file };
        Assert.True(ES3.KeyExists("501::boxcollider", settings));
        Assert.StartsWith("lona", ES3.Load<Material[]>("501::techo", settings)[0].name);
        Assert.True(ES3.KeyExists(Item("501").link_assets, settings));

        // Inserting into the current project keeps the new scene's own project id and boundaries
        // instead of the saved 20 x 1 x 20.
        var scene = Restart();
        scene.Main.setProjectId(true);
        string projectId = scene.Main.getProjectId();
        scene.LoadSave.setInsertIntoCurrentProject(true);
        scene.LoadSave.loadProjectEs(file);
        Until(() => Models(scene, "501").Length == 1 && Models(scene, "101").Length == 1 && EngineHost.PendingRequests == 0, "models back");
        EngineHost.Frames(5);
        Assert.Equal(projectId, scene.Main.getProjectId());
        Assert.Equal(Vector3.one, scene.Boundaries.transform.localScale);
        Assert.Equal(new Vector3(4, 0, 0), Models(scene, "101").Single().transform.position);
        Assert.NotNull(Models(scene, "501").Single().GetComponent<BoxCollider>());

        // cancelALL removes every loaded model and hides its own button.
        scene.LoadSave.cancelALL();
        EngineHost.Frame();
        Assert.Empty(scene.ModelsGroup.GetComponentsInChildren<ModelController>());
        Assert.False(scene.LoadSave.cancelALLButton.activeSelf);
    }

    [Fact]
    public void CancellingTheLoaderStopsASaveUnderWay()
    {
        // No sign-in here. The save is cancelled from the loading panel right after it starts, and
        // ten frames later no file exists and the panel is closed.
        S.LoadSave.projectsPanel.SetActive(true);
        S.LoadSave.projectName.text = "Borrador";
        S.LoadSave.saveProject();
        Assert.True(S.Loading.cancelButton.activeSelf);
        S.Loading.cancelButton.GetComponent<Button>().onClick.Invoke();
        EngineHost.Frames(10);
        Assert.False(File.Exists(Path.Combine(DataPath, "Borrador.3dl")));
        Assert.False(S.Loading.loadingPanel.activeSelf);
    }
}
