// The host's part: builds the editor's scene as the Unity scene holds it, with the project's real
// classes and the references the scene would give them (UIController with MainController,
// CameraController, ModelLoadController, ScenePlaneController and HiResScreenShoots; the cameras;
// the panels and the button templates the code clones; modelsGroup). Every root is built inactive
// and switched on at the end, so Awake and OnEnable see their fields set, as in a loaded scene.
using System;
using System.Collections.Generic;
using System.Linq;
using Lean.Touch;
using RuntimeGizmos;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

/// <summary>
/// Holds the components a caller drives after Build; each public field is assigned once inside
/// Create, and an instance made with the plain constructor and never passed through Create keeps
/// every field null.
/// </summary>
public sealed class EditorScene
{
    public MainController Main;
    public CameraController Cameras;
    public ModelLoadController ModelLoad;
    public LoginController Login;
    public LoadSaveController LoadSave;
    public LoadingController Loading;
    public NotificationController Notification, ExitNotification;
    public LanguageController Language;
    public BoudariesController Boundaries;
    public ModelSizeController ModelSize;
    public InfoController Info;
    public GameObject ModelsGroup, Canvas;

    /// <summary>
    /// Each object made by Root, paired with the state it should end in. The final loop walks this
    /// list in creation order, so earlier roots such as the light and the cameras wake before
    /// Canvas and UIController.
    /// </summary>
    readonly List<(GameObject go, bool active)> m_Roots = new List<(GameObject, bool)>();

    /// <summary>
    /// Creates a top-level object, turns it off and records whether it should end up shown; pass
    /// false for the views that must start hidden.
    /// </summary>
    GameObject Root(string name, bool active = true)
    {
        var go = new GameObject(name);
        // Turned off before any component is added, so Awake and OnEnable of everything added
        // later in Create wait until the final loop, after all fields are assigned.
        go.SetActive(false);
        go.AddComponent<DontDestroy>();
        m_Roots.Add((go, active));
        return go;
    }

    /// <summary>
    /// Creates a UI child with a RectTransform. The parent may be a GameObject or any Component,
    /// whose transform is used. A null parent fails with a NullReferenceException, and any other
    /// type fails with an InvalidCastException.
    /// </summary>
    static GameObject Make(string name, object parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // worldPositionStays is false, so the child keeps default local position, rotation and
        // scale rather than offsetting for the parent.
        go.transform.SetParent(parent is GameObject g ? g.transform : ((Component)parent).transform, false);
        // Children default to active but sit under an inactive root, so they stay inactive in the
        // hierarchy until their root is switched on.
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Adds a Text component with the given caption, which defaults to empty.
    /// </summary>
    static Text Label(string name, object parent, string text = "")
    {
        var t = Make(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// The caption goes on a child named Text. A listener is added only when onClick is given, so
    /// templates and caption-only buttons leave here with an empty onClick.
    /// </summary>
    static Button Btn(string name, object parent, string label, UnityAction onClick = null, bool active = true)
    {
        var b = Make(name, parent, active).AddComponent<Button>();
        Label("Text", b, label);
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// Adds only the InputField itself; it gets no Text child or placeholder.
    /// </summary>
    static InputField Field(string name, object parent, string text = "")
    {
        var f = Make(name, parent).AddComponent<InputField>();
        f.text = text;
        return f;
    }

    /// <summary>A button template with the children the code reads: 0 name, 1 detail, 2 frame, 3 thumbnail.</summary>
    static GameObject ItemTemplate(string name, object parent)
    {
        // The template is made inactive so it stays hidden. Its children are appended in the order
        // 0 to 3 named in the summary, so reordering the next four lines changes the indices that
        // are read.
        var b = Make(name, parent, false).AddComponent<Button>();
        Label("Name", b);
        Label("Detail", b);
        Make("Frame", b);
        // Only the thumbnail gets an Image; the frame is a bare RectTransform.
        Make("Thumbnail", b).AddComponent<Image>();
        return b.gameObject;
    }

    /// <summary>
    /// Every camera root gets a Camera, the MainCamera tag, a TransformGizmo and a
    /// PostProcessLayer. T picks what is returned: Camera returns the camera itself, and any other
    /// type is added and returned. For example, Cam&lt;Camera3DController&gt;(cam3d, false) adds a
    /// perspective camera and returns the new orbit controller.
    /// </summary>
    static T Cam<T>(GameObject root, bool orthographic) where T : Component
    {
        var cam = root.AddComponent<Camera>();
        cam.orthographic = orthographic;
        // All five camera roots share this tag, so Camera.main depends on which one is active.
        // After the final loop that is only TopCamera.
        root.tag = "MainCamera";
        root.AddComponent<TransformGizmo>();
        root.AddComponent<PostProcessLayer>();
        // The cast goes through Component because C# won't convert Camera straight to a type
        // parameter constrained to Component.
        return typeof(T) == typeof(Camera) ? (T)(Component)cam : root.AddComponent<T>();
    }

    /// <summary>
    /// Each call creates its own Standard-shader Material named by the argument, so the floor,
    /// every wall and the background never share a material.
    /// </summary>
    static MeshRenderer Solid(GameObject go, string mesh, string material)
    {
        go.AddComponent<MeshFilter>().sharedMesh = Mesh.Builtin(mesh);
        var r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(Shader.Find("Standard")) { name = material };
        return r;
    }

    /// <summary>
    /// Creates the scene and fills it in one step.
    /// </summary>
    public static EditorScene Build() => new EditorScene().Create();

    /// <summary>
    /// Order matters only for references. Every field a component reads in Awake or OnEnable must
    /// be assigned before the final loop, and method groups passed to Btn bind whichever instance
    /// the field holds at that moment.
    /// </summary>
    EditorScene Create()
    {
        var sunObject = Root("Directional Light");
        var sun = sunObject.AddComponent<Light>();
        sun.type = LightType.Directional;
        sun.shadows = LightShadows.Soft;
        sunObject.transform.rotation = Quaternion.Euler(50, -30, 0);
        // Registers this light as the sun used by RenderSettings.
        RenderSettings.sun = sun;

        var target = Root("CameraTarget");
        var top = Root("TopCamera");
        // Orthographic size 9 spans 18 units vertically. The camera sits at y = 10, turned 90
        // degrees about X to look straight down.
        var topCam = Cam<Camera>(top, true);
        topCam.orthographicSize = 9;
        top.AddComponent<PanZoom>().panZoomEnabled = true;
        top.transform.SetPositionAndRotation(new Vector3(0, 10, 0), Quaternion.Euler(90, 0, 0));
        // Camera3DController.OnEnable measures distance to target when it wakes, so the target and
        // the pose below must be set before the final loop. From (0, 6, -10) to the origin the
        // distance is √136 ≈ 11.66, within 2 to 60, and the pitch read back is about 31 degrees.
        var cam3d = Root("Camera3D", false);
        var orbit3d = Cam<Camera3DController>(cam3d, false);
        orbit3d.target = target.transform;
        cam3d.AddComponent<NavigateToPoint>();
        cam3d.AddComponent<LayerCulling>();
        // LookAt runs after the position is set, because it aims from the current position.
        cam3d.transform.position = new Vector3(0, 6, -10);
        cam3d.transform.LookAt(Vector3.zero);
        var live = Root("LiveCamera", false);
        Cam<Camera>(live, false);
        var photo = Root("PhotoCamera", false);
        var photoOrbit = Cam<Camera3DController>(photo, false);
        photoOrbit.target = target.transform;
        // OnEnable later reads this pose: √68 ≈ 8.25 units from the target.
        photo.transform.position = new Vector3(0, 2, -8);
        photo.transform.LookAt(Vector3.zero);
        var photoMode = photo.AddComponent<PhotoCameraController>();
        // Field names such as backgroud are used as the component declares them. The child starts
        // hidden.
        photoMode.backgroud = Make("Background", photo, false);
        Solid(photoMode.backgroud, "plane", "background").sharedMaterial.mainTexture = new Texture2D(16, 9);
        // Cam added the Camera without returning it, since it returned the orbit controller, so
        // the camera is fetched back here.
        photoMode.backgroud.AddComponent<FillScreenPlane>().lCamera = photo.GetComponent<Camera>();
        photoMode.shadow = Make("Shadow", photo, false);
        var catalogue = Root("CatalogueCamera", false);
        var catalogueOrbit = Cam<Camera3DController>(catalogue, false);
        catalogueOrbit.target = target.transform;
        // The catalogue orbit starts √45 ≈ 6.71 units from the target.
        catalogue.transform.position = new Vector3(0, 3, -6);
        catalogue.transform.LookAt(Vector3.zero);

        // ModelsGroup is later given to ArLocator, LoadSave, Info and Main. All of them get this
        // same object.
        ModelsGroup = Root("Models");
        ModelsGroup.AddComponent<proyectData>();
        // The hidden shadow child is passed to ArLocator.shadow.
        var shadow = Make("shadow", ModelsGroup, false);
        // Passed to Info.deletedModels.
        var deleted = Root("DeletedModels");

        // This same root later carries BoudariesController and is passed as Main.boundaries,
        // LoadSave.boundaries and plane.bounds.
        var floor = Root("Boundaries");
        // 1 unit per metre, as BoudariesController scales it: a tenth of the 10 x 10 plane.
        Solid(Make("Floor", floor), "plane", "floor").transform.localScale = Vector3.one / 10;
        var walls = Make("Walls", floor);
        // Four walls under one holder, each tagged lona with its own material. No position or
        // scale is set here.
        foreach (var side in new[] { "N", "S", "E", "W" })
        {
            var wall = Make("Wall" + side, walls);
            wall.tag = "lona";
            Solid(wall, "cube", "pared");
        }
        var grid = Root("Grid");
        var planeBase = Root("PlaneBase");

        var session = Root("ARSession");
        // The ARSession is disabled while its root is still inactive, so it is never enabled
        // during the final loop.
        session.AddComponent<ARSession>().enabled = false;
        var locator = session.AddComponent<ArLocator>();
        locator.aRRaycastManager = session.AddComponent<ARRaycastManager>();
        locator.floorLocator = Make("FloorLocator", session);
        locator.Models = ModelsGroup;
        locator.shadow = shadow;
        locator.poseMessage = Make("PoseMessage", session, false);

        // Makes EventSystem.current available, which Camera3DController checks so it doesn't orbit
        // while the pointer is over UI.
        Root("EventSystem").AddComponent<EventSystem>();
        var touch = Root("LeanTouch").AddComponent<LeanTouch>();
        // Has no Camera; ZoomCameraController is added to it later.
        var zoomObject = Root("ZoomCamera");
        var browser = Root("Browser");
        browser.AddComponent<InAppBrowserBridge>();
        browser.AddComponent<BrowserOpener>();
        browser.AddComponent<JSExecute>();
        var cloneGroup = Root("CloneGroup").AddComponent<CloneGroupController>();
        cloneGroup.mainModel = Make("Model", cloneGroup);

        Canvas = Root("Canvas");
        Canvas.AddComponent<Canvas>();
        // One object carries all these controllers plus ModelSizeController, which is added
        // further down. wallBuilder.main receives this object.
        var ui = Root("UIController");
        Main = ui.AddComponent<MainController>();
        Cameras = ui.AddComponent<CameraController>();
        ModelLoad = ui.AddComponent<ModelLoadController>();
        var plane = ui.AddComponent<ScenePlaneController>();
        var shots = ui.AddComponent<HiResScreenShoots>();
        Login = ui.AddComponent<LoginController>();
        LoadSave = ui.AddComponent<LoadSaveController>();
        var selection = ui.AddComponent<SelectionController>();
        var arCheck = ui.AddComponent<CheckArSession>();
        Language = ui.AddComponent<LanguageController>();

        // Panels of the canvas.
        var loadingHolder = Make("Loading", Canvas);
        Loading = loadingHolder.AddComponent<LoadingController>();
        Loading.loadingPanel = Make("LoadingPanel", loadingHolder, false);
        Loading.msj = Label("Msj", Loading.loadingPanel);
        Loading.progress = Label("Progress", Loading.loadingPanel);
        // Loading.cancel binds the instance already assigned above. Moving this line before that
        // assignment would bind null.
        Loading.cancelButton = Btn("Cancel", Loading.loadingPanel, "Cancelar", Loading.cancel).gameObject;
        // Stays shown, and its CancelALL button starts hidden. It becomes
        // LoadSave.loadingPanelFiles.
        var loadingFiles = Make("LoadingPanelFILES", Canvas);

        // Each call builds a hidden notification. Its Ok lambda captures n, so each Ok button
        // hides only its own panel. Language must already be assigned, because lang copies the
        // field's current value.
        NotificationController Notice(string name)
        {
            var n = Make(name, Canvas, false).AddComponent<NotificationController>();
            n.title = Label("Title", n);
            n.message = Label("Message", n);
            n.okCancelButtons = Make("OkCancel", n);
            n.okButtons = Btn("Ok", n, "Aceptar", () => n.gameObject.SetActive(false)).gameObject;
            n.lang = Language;
            return n;
        }
        Notification = Notice("Notification");
        ExitNotification = Notice("ExitNotification");
        // Only ExitNotification's OkCancel holder gets a button. Main.salir binds the Main
        // assigned above.
        Btn("Exit", ExitNotification.okCancelButtons, "Salir", Main.salir);
        var cameraHint = Make("CameraHint", Canvas, false);
        // Both notifications share this hint object, and its Close button is wired to the hint's
        // own switchBtn.
        Btn("Close", cameraHint, "Aceptar", cameraHint.AddComponent<switchVisivilityGameObject>().switchBtn);
        Notification.cameraInteraction = ExitNotification.cameraInteraction = cameraHint;

        var loginPanel = Make("LoginPanel", Canvas);
        Login.user = Field("User", loginPanel);
        Login.password = Field("Password", loginPanel);
        // Each field points to the other, so tabbing cycles from user to password and back.
        foreach (var (field, next) in new[] { (Login.user, Login.password), (Login.password, Login.user) })
        {
            var tab = field.gameObject.AddComponent<TabToNextController>();
            tab.nextField = next;
            tab.loginController = Login;
        }
        var loginButton = Btn("LoginButton", loginPanel, "Ingresar", Login.login).gameObject;
        // Btn adds no Image, so the login button gets one here alongside its colour changer.
        loginButton.AddComponent<Image>();
        loginButton.AddComponent<PaletteColorChanger>();
        Login.loginPanel = loginPanel;
        Login.modelLoadController = ModelLoad;
        Login.loadingController = Loading;
        Login.notification = Notification;

        var home = Make("HomePanel", Canvas);
        var general = Make("GeneralUI", Canvas);
        Main.menuCatalogue = Make("MenuCatalogue", Canvas, false);
        // The lambda reads Main.menuCatalogue when clicked, shows the panel and then calls
        // loadMenu(0).
        Btn("CatalogueButton", general, "Catálogo", () => { Main.menuCatalogue.SetActive(true); Main.loadMenu(0); });
        Btn("Back", Main.menuCatalogue, "Volver", Main.volverMenu);
        // The left side is evaluated first, so ScrollToTop is added before the ScrollRect it
        // receives.
        Main.menuCatalogue.AddComponent<ScrollToTop>().scroll = Main.menuCatalogue.AddComponent<ScrollRect>();
        // The catalogue's item template is hidden, has an empty caption and no listener.
        Main.menuItem = Btn("MenuItem", Make("Content", Main.menuCatalogue), "", null, false).gameObject;
        Main.menuPhotoCatalogue = Make("MenuPhotoCatalogue", Canvas, false);
        Label("Title", Main.menuPhotoCatalogue);
        Btn("Back", Main.menuPhotoCatalogue, "Volver", Main.volverMenu);
        Field("Search", Main.menuPhotoCatalogue).onValueChanged.AddListener(Main.searchMenufoto);
        Main.menuPhotoItem = ItemTemplate("PhotoItem", Make("Content", Main.menuPhotoCatalogue));

        Main.menuMaterialPanel = Make("MaterialPanel", Canvas, false);
        // onValueChanged passes the field's new text to searchMaterials on every edit.
        Field("Search", Main.menuMaterialPanel).onValueChanged.AddListener(Main.searchMaterials);
        var materialContent = Make("Content", Main.menuMaterialPanel);
        Main.menuMaterialButton = ItemTemplate("MaterialButton", materialContent);
        Main.menuMaterialPanel.AddComponent<AutoScreenWidth>();
        Main.menuMaterialPanel.AddComponent<ContentFitterRefresh>();
        var materialGrid = Main.menuMaterialPanel.AddComponent<materialGUIController>();
        // The grid layout sits on the Content child, not on the panel.
        materialGrid.grid = materialContent.AddComponent<GridLayoutGroup>();
        materialGrid.content = materialContent;
        // The buttons that fill the material panel show it first, so the new buttons are active when their texts are set.
        UnityAction openMaterials = () => { Main.menuMaterialPanel.SetActive(true); Main.openLastModelMaterials(); };

        // The option row template is hidden. Each row holds a caption and a Slider, and
        // sliderColor gets the slider's background Image.
        var options = Make("OptionsPanel", Canvas, false).AddComponent<OptionsModelController>();
        options.titulo = Label("Title", options);
        Make("Header", options);
        options.itemOption = Make("ItemOption", options, false);
        Label("Text", options.itemOption);
        var slider = Make("Slider", options.itemOption);
        slider.AddComponent<Slider>();
        slider.AddComponent<sliderColor>().background = Make("Background", slider).AddComponent<Image>();
        // The three Locate buttons get no listener here.
        options.buttonLocate = Btn("Locate1", options, "Set").gameObject;
        options.buttonLocate2 = Btn("Locate2", options, "Set").gameObject;
        options.buttonLocate3 = Btn("Locate3", options, "Set").gameObject;
        options.buttonMaterials = Btn("Materials", options, "Materiales", openMaterials).gameObject;
        // PanelUIHidder is added to the options panel itself, and its openClose is bound at once.
        Btn("Hide", options, "<", options.gameObject.AddComponent<PanelUIHidder>().openClose);
        Main.optionsModel = options;

        var wallPanel = Make("WallPanel", Canvas, false);
        Main.wallOptions = wallPanel.AddComponent<wallBuilder>();
        Main.wallOptions.camera3d = cam3d;
        Main.wallOptions.main = ui;
        // Starts as an empty list.
        Main.wallOptions.locations = new List<Transform>();
        Main.wallOptions.buttonWall = Btn("WallButton", Make("Content", wallPanel), "", null, false).gameObject;
        // Only this lambda shows the wall panel from here.
        options.buttonWalls = Btn("Walls", options, "Paredes", () => wallPanel.SetActive(true)).gameObject;

        Main.sizePanel = Make("SizePanel", Canvas, false);
        Main.widthSelect = Make("Width", Main.sizePanel).AddComponent<Dropdown>();
        Main.heightSelect = Make("Height", Main.sizePanel).AddComponent<Dropdown>();
        Main.txt_width = Label("TxtWidth", Main.sizePanel);
        Main.txt_height = Label("TxtHeight", Main.sizePanel);
        Btn("Accept", Main.sizePanel, "Aceptar", Main.setTentSize);
        // The tent button template and its TentParts holder both start hidden.
        Main.tentButton = Btn("TentButton", Make("TentParts", Canvas, false), "", null, false).gameObject;

        // enable3dbtn is the button shown while 3D is on (it switches to outlines), disable3dbtn the one shown in outline mode.
        Main.enable3dbtn = Btn("Btn2D", general, "2D", () => Main.switch3dMode(false)).gameObject;
        // Starts hidden, as the 3D button is shown only in outline mode.
        Main.disable3dbtn = Btn("Btn3D", general, "3D", () => Main.switch3dMode(true), false).gameObject;
        Main.lockBtn = Btn("LockButton", general, "Unlock", Main.unlockAll, false).gameObject;
        // The lambda reads Main.lastModelOpened at click time, not now.
        Main.bntOptions = Btn("OptionsButton", general, "Opciones", () => { options.gameObject.SetActive(true); Main.openModelOptions(Main.lastModelOpened); }, false).gameObject;
        Main.btnMaterials = Btn("MaterialsButton", general, "Materiales", openMaterials, false).gameObject;
        Main.btnText = Btn("TextButton", general, "Texto", null, false).gameObject;
        Btn("ResizeButton", general, "Redimensionar", Main.openModelSize);
        // Both Live buttons start shown with no listener and are handed to CheckArSession.
        arCheck.liveBtn1 = Btn("LiveButton1", general, "Live").gameObject;
        arCheck.liveBtn2 = Btn("LiveButton2", general, "Live").gameObject;
        arCheck.main = Main;
        Main.labelText = Field("LabelText", general);
        Main.productDescText = Label("ProductDesc", general);
        Main.modelDesc = Label("ModelDesc", general);
        // The version label gets AppVersion and the SECONDARY palette colour.
        var version = Label("Version", general).gameObject;
        version.AddComponent<AppVersion>();
        version.AddComponent<PaletteColorChanger>().colorOption = PaletteColorChanger.colorPalette.SECONDARY;
        Make("TouchControls", general).AddComponent<DisableForPC>();
        Canvas.AddComponent<ConsoleToGUI>();

        var projects = Make("ProjectsPanel", Canvas, false);
        LoadSave.projectName = Field("ProjectName", projects);
        Btn("Save", projects, "Guardar", LoadSave.saveProject);
        // PanelController sits on the Canvas, and the Projects button opens the panel through it
        // before calling loadProjects.
        var panels = Canvas.AddComponent<PanelController>();
        Btn("ProjectsButton", general, "Proyectos", () => { panels.openPanel(projects); LoadSave.loadProjects(); });
        // Unlike the other templates, this project row is created active. Its Open and Delete
        // buttons have no listeners here.
        var projectItem = Make("ProjectItem", Make("Content", projects));
        Btn("Open", projectItem, "Abrir");
        Btn("Delete", projectItem, "Borrar");
        LoadSave.projetPanel = projectItem;
        LoadSave.projectsPanel = projects;
        LoadSave.mainGameObject = ModelsGroup;
        LoadSave.loadingPanelFiles = loadingFiles;
        LoadSave.cancelALLButton = Btn("CancelALL", loadingFiles, "Cancelar", LoadSave.cancelALL, false).gameObject;
        LoadSave.loadingPanel = Loading;
        LoadSave.generalUi = general;
        LoadSave.notification = Notification;
        LoadSave.homePanel = home;
        LoadSave.main = Main;
        // boundaries is the whole room root, and boundariesMaterials is only the Walls holder.
        LoadSave.boundaries = floor;
        LoadSave.boundariesMaterials = walls;
        LoadSave.camController = Cameras;

        var dims = Make("DimensionsPanel", Canvas, false);
        // Added on the UIController object, next to MainController.
        ModelSize = ui.AddComponent<ModelSizeController>();
        ModelSize.sizePanel = dims;
        // Three groups of three fields, one group per naming pattern, for width, depth and height.
        ModelSize.width = Field("Width", dims); ModelSize.depth = Field("Depth", dims); ModelSize.height = Field("Height", dims);
        ModelSize.widthFeet = Field("WidthFeet", dims); ModelSize.depthFeet = Field("DepthFeet", dims); ModelSize.heightFeet = Field("HeightFeet", dims);
        ModelSize.widthInch = Field("WidthInch", dims); ModelSize.depthInch = Field("DepthInch", dims); ModelSize.heightInch = Field("HeightInch", dims);
        ModelSize.kind = Make("Kind", dims).AddComponent<Dropdown>();
        // Dropdown.onValueChanged passes the selected index to changeSystem. No options are added
        // here.
        ModelSize.kind.onValueChanged.AddListener(ModelSize.changeSystem);
        ModelSize.error = Label("Error", dims);
        Btn("Accept", dims, "Aceptar", ModelSize.scale);
        ModelSize.lang = Language;
        Main.modelSizeController = ModelSize;

        var roomPanel = Make("BoundariesPanel", Canvas, false);
        // The controller lives on the room root, while its fields point into the canvas panel.
        Boundaries = floor.AddComponent<BoudariesController>();
        Boundaries.sizePanel = roomPanel;
        Boundaries.width = Field("Width", roomPanel); Boundaries.depth = Field("Depth", roomPanel);
        Boundaries.widthFeet = Field("WidthFeet", roomPanel); Boundaries.depthFeet = Field("DepthFeet", roomPanel);
        Boundaries.widthInch = Field("WidthInch", roomPanel); Boundaries.depthInch = Field("DepthInch", roomPanel);
        Boundaries.kind = Make("Kind", roomPanel).AddComponent<Dropdown>();
        Boundaries.kind.onValueChanged.AddListener(Boundaries.changeSystem);
        Boundaries.error = Label("Error", roomPanel);
        // Wall materials reuse the same panel as model materials but load a different list.
        Btn("WallMaterials", roomPanel, "Materiales", () => { Main.menuMaterialPanel.SetActive(true); Main.loadWallMaterials(); });
        Boundaries.cam = topCam;
        // The 3D and photo roots returned controllers from Cam, so their cameras are fetched with
        // GetComponent.
        Boundaries.cam2 = cam3d.GetComponent<Camera>();
        Boundaries.cam3photo = photo.GetComponent<Camera>();
        Boundaries.generalUI = general;
        Boundaries.grid = grid;
        Boundaries.lang = Language;

        Info = Make("Info", Canvas).AddComponent<InfoController>();
        Info.text = Label("Text", Info);
        Info.models = ModelsGroup;
        // Info reads the shown models and the deleted ones from two separate roots.
        Info.deletedModels = deleted;

        var zoom = zoomObject.AddComponent<ZoomCameraController>();
        // The zoom panel and the logo below are canvases nested under the main Canvas.
        zoom.zoompanel = Make("ZoomPanel", Canvas, false).AddComponent<Canvas>();
        zoom.selector = Make("Selector", Canvas, false);
        zoom.panelText = Make("PanelText", Canvas);
        Label("Text", zoom.panelText);
        zoom.lang = Language;

        var materials = Make("MaterialsCatalogue", Canvas, false).AddComponent<MaterialsController>();
        materials.main = Main;
        materials.camControll = catalogueOrbit;
        // The materials catalogue gets its own item template, separate from Main's.
        materials.menuPhotoItem = ItemTemplate("PhotoItem", Make("Content", materials));

        var logo = Make("Logo", Canvas, false);
        logo.AddComponent<Canvas>();

        // The UIController's references.
        Main.loadingController = Loading;
        Main.modelsGroup = ModelsGroup;
        Main.cameraController = Cameras;
        Main.notification = Notification;
        Main.exitNotification = ExitNotification;
        Main.lang = Language;
        Main.boundaries = floor;
        Main.walls = walls;
        // These lists start empty on every build.
        Main.main_navigation_list = new ListaNavegacion();
        Main.main_product_list = new ListaElementos();
        Main.modelsInProyect = new List<Elemento3d>();
        // Each camera is passed as its root GameObject, not its Camera.
        Cameras.top = top; Cameras.Cam3d = cam3d; Cameras.live = live; Cameras.photo = photo; Cameras.catalogue = catalogue;
        Cameras.zoomCamera = zoom;
        // The ARSession component handed over is the one left disabled above.
        Cameras.ar = session.GetComponent<ARSession>();
        Cameras.leanTouch = touch;
        Cameras.mainLight = sun;
        // The FPS label is created here, directly under Canvas.
        Cameras.fps = Label("FPS", Canvas);
        ModelLoad.loadingController = Loading;
        // The same CameraTarget transform the three orbit cameras use as their target.
        ModelLoad.objectLocator = target.transform;
        plane.planeBase = planeBase;
        plane.grid = grid;
        plane.bounds = floor;
        plane.mainLight = sun;
        shots.notification = Notification;
        shots.Logo = logo;
        shots.camController = Cameras;
        selection.cameraController = Cameras;
        selection.main = Main;

        // Each root is switched on once so its DontDestroy wakes and keeps it across a bundle's scene
        // load; the views that start hidden are then switched off again.
        foreach (var (go, active) in m_Roots) { go.SetActive(true); go.SetActive(active); }
        // After the final loop 16 of the 20 roots are active; Camera3D, LiveCamera, PhotoCamera
        // and CatalogueCamera have been enabled once and switched off again.
        return this;
    }
}
