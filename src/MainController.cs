/*
 * Drives a Unity catalogue and room planner that lists products from a server, downloads their 3D
 * assets and turns each loaded object into a ModelController under modelsGroup. Menu clicks go
 * through accionMenuDinamico and cargarMenuFotos to cargarProductoDesdeUrl. That method fetches
 * the product record and passes it to a Resources prefab, to loadGlbFromUrl, or to
 * loadSceneFromUrl, whose scene is handed over in OnLevelWasLoaded. Each of these paths ends in
 * processNewModel, which applies materials, config lights, gizmo selection, slot copies and tent
 * assembly. Shared fields carry state between calls: elementoCargado is the last requested
 * product, locations holds slots for the next load, tentGroup marks an assembly in progress, and
 * coroutine is the running product list. processNewModel resets locations at its end, so a slot
 * configuration serves exactly one load.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Proyecto26;
using UnityEngine.SceneManagement;
using SimpleJSON;
using CommandUndoRedo;
using Siccity.GLTFUtility;
using UnityEngine.EventSystems;
using RuntimeGizmos;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Globalization;
using SFB;
using UnityEngine.Networking;
using SimpleFileBrowser;
/// <summary>
/// Unity calls Start, OnEnable, OnDisable, OnLevelWasLoaded and Update on this behaviour itself;
/// every other public method is reached from UI buttons or other scripts.
/// </summary>
public class MainController : MonoBehaviour
{
    //VARIABLES INICIO

    //Variables Menus
    public GameObject menuItem, menuPhotoItem;
    public OptionsModelController optionsModel;
    public ListaNavegacion main_navigation_list;
    public ListaElementos main_product_list;
    /// <summary>
    /// Products whose scene bundle has been requested. loadSceneFromUrl appends each one just
    /// before LoadScene, and OnLevelWasLoaded takes them back in the same order.
    /// </summary>
    public List<Elemento3d> modelsInProyect;
    /// <summary>
    /// Index of the next entry in modelsInProyect to pair with a freshly loaded scene. It advances
    /// by one for each loaded scene that has a Player root.
    /// </summary>
    private int escenasCargadas = 0;
    public GameObject menuCatalogue, menuPhotoCatalogue;
    public LoadingController loadingController;
    /// <summary>
    /// Product of the most recent request. processNewModel falls back to it when no element is
    /// passed.
    /// </summary>
    public Elemento3d elementoCargado;
    public GameObject  modelsGroup;
    public Light sun;
    public CameraController cameraController;
    public NotificationController notification;
    public LanguageController lang;
    public GameObject lockBtn;
    /// <summary>
    /// Model whose options and materials the panels act on. It is set by gizmo selection in
    /// modelSelected and by every processNewModel.
    /// </summary>
    public ModelController lastModelOpened;
    public bool arCapableDevice = false;
    public GameObject boundaries;
    /// <summary>
    /// Set in OnLevelWasLoaded and cleared when cargarProductoDesdeUrl starts a new request. While
    /// it is true, processNewModel calls clearModel on the controller it builds.
    /// </summary>
    bool isScene;
    /// <summary>
    /// Whether a photo background has been chosen. simulationOverPhoto opens the picker only while
    /// this is false, and clearAllModels resets it.
    /// </summary>
    public bool imagePicked;
    public GameObject menuMaterialButton;
    public GameObject menuMaterialPanel;
    /// <summary>
    /// Label of the selected text model. setLabelController fills it, and setLabelText writes the
    /// input field back into it.
    /// </summary>
    FollowCameraUI labelcontroller;
    public InputField labelText;
    public Text productDescText;
    public wallBuilder wallOptions;
    public ModelSizeController modelSizeController;

    //Variables wall selection
    public GameObject walls;
    public GameObject bntOptions;
    public GameObject btnMaterials;
    public GameObject btnText;

    //variables simulacion
    public Text modelDesc;

    //variables de botonear
    public GameObject enable3dbtn;
    public GameObject disable3dbtn;
    /// <summary>
    /// Current display mode. When false, processNewModel turns new models and slot copies into
    /// outlines. to3dMode and clearAllModels set it.
    /// </summary>
    bool mode3d = true;

    //Variables de Posicionar modelo original
    public ModelConfig locations = new ModelConfig();
    /// <summary>
    /// Works together with locations, the slot configuration above. When true, processNewModel
    /// swaps locations for a fresh ModelConfig after filling the slots, so the next product loads
    /// free-standing.
    /// </summary>
    public bool locateOnce = true;
    /// <summary>
    /// Menu whose product list was shown last; searchMenufoto rebuilds the list for it with the
    /// search text.
    /// </summary>
    Navegacion lastMenuLoaded;
    /// <summary>
    /// Product buttons from the last cargarMenuFotos run. They are destroyed before each rebuild.
    /// </summary>
    List<GameObject> photoButtons = new List<GameObject>();
    /// <summary>
    /// Material buttons keyed "materialId:aplicacion:elementId", for example "12:top:340". The key
    /// stops the same material for the same model from getting two buttons.
    /// </summary>
    Dictionary<string, GameObject> materialButtons = new Dictionary<string, GameObject>();
    #region MyRegion

    /// <summary>
    /// Running product-list coroutine. It is stopped before a new list starts or a product loads,
    /// so two lists never fill the panel at once.
    /// </summary>
    IEnumerator coroutine;
    /// <summary>
    /// Objects waiting to be replaced by a download. processNewModel removes the relatedObject it
    /// replaces from this list.
    /// </summary>
    public List<GameObject> bulkLoad;

    #endregion
    public List<Material_Item> items = new List<Material_Item>();
    /// <summary>
    /// Option toggles made by openModelOptions. They are destroyed when the panel opens again.
    /// </summary>
    List<GameObject> btnOptions = new List<GameObject>();
    //VARIABLES FIN

    AssetBundle assetBundleAsset;
    /// <summary>
    /// Bundles from the previous scene load. loadSceneFromUrl unloads both with Unload(false)
    /// before downloading new ones, which leaves objects already loaded from them in place.
    /// </summary>
    AssetBundle assetBundle;

    /// <summary>
    /// Stack of opened menus. accionMenuDinamico pushes, volverMenu pops, and loading the root menu
    /// (parent id 0) empties it.
    /// </summary>
    private List<Navegacion> menu_navigation = new List<Navegacion>();
    Vector3 _startPos;
    /// <summary>
    /// Builds one button per navigation entry whose parent is id_padre. Each button is cloned from
    /// the menuItem template as a sibling of it, and clicking it runs accionMenuDinamico for its
    /// entry.
    /// </summary>
    public void loadMenu(int id_padre)
    {
        // Parent id 0 is the root level, so opening it starts the navigation history again.
        if (id_padre == 0)
        {
            menu_navigation.Clear();
        }
        // Every object tagged btn_dynamic goes, which includes material, product and tent buttons
        // created elsewhere with the same tag.
        foreach (GameObject btn_dynamic in GameObject.FindGameObjectsWithTag("btn_dynamic"))
        {
            Destroy(btn_dynamic);
        }
        foreach (Navegacion menu_item in main_navigation_list.navegacion)
        {
            if (menu_item.id_padre==id_padre)
            {
                // In the catalogue camera, entries whose ref3 contains NO_CATALOG are hidden; in
                // any other camera every child entry is shown.
                if((cameraController.activeCamera == "catalogue" && !menu_item.ref3.Contains("NO_CATALOG")) || cameraController.activeCamera != "catalogue")
                {
                    GameObject itemMenuBack = Instantiate(menuItem);
                    itemMenuBack.name = "btn_" + menu_item.id;
                    itemMenuBack.SetActive(true);
                    itemMenuBack.tag = "btn_dynamic";
                    itemMenuBack.transform.SetParent(menuItem.transform.parent);
                    itemMenuBack.transform.localScale = new Vector3(1f, 1f, 1f);
                    itemMenuBack.transform.GetChild(0).GetComponent<Text>().text = menu_item.nombre.ToUpper();
                    // menu_item is the foreach variable, so each listener keeps its own entry.
                    itemMenuBack.GetComponent<Button>().onClick.AddListener(() => { accionMenuDinamico(menu_item); });
                    itemMenuBack.transform.rotation = new Quaternion(0, 0, 0, 0);
                }
            }
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        // Keeps the scene's sun so OnLevelWasLoaded can restore it after a scene bundle replaces
        // the scene.
        sun = RenderSettings.sun;
        // Config.FORCE_HORIZONTAL locks the screen to landscape at startup.
        if (Config.FORCE_HORIZONTAL)
        {
            Screen.orientation = ScreenOrientation.Landscape;
        }
    }
    /// <summary>
    /// Called by Unity after SceneManager.LoadScene finishes. The loaded scene becomes a model:
    /// roots not tagged "Player" are destroyed, and the last Player-tagged root found is handed to
    /// processNewModel.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        loadingController.showLoader(false);
        // The scene's own skybox and sun are replaced by the app's skybox from Resources and the
        // sun captured in Start.
        RenderSettings.skybox = Resources.Load("Sky_8", typeof(Material)) as Material;
        RenderSettings.sun = sun;
        GameObject playerParent = null;
        Scene scene = SceneManager.GetActiveScene();
        GameObject[] allGameObjects = scene.GetRootGameObjects();
        foreach (GameObject go in allGameObjects)
        {
            if (go.tag != "Player")
            {
                Destroy(go);
            }
            else {
                playerParent = go;
            }
        }

        if (playerParent != null)
        {
            // isScene makes processNewModel call clearModel on the imported scene model. Scene loads
            // run in the order loadSceneFromUrl asked for them, so the model goes with the product
            // added to modelsInProyect for this load, not with elementoCargado, which during a
            // bulk load holds whichever product's answer arrived last.
            isScene = true;
            processNewModel(playerParent, modelsInProyect[escenasCargadas++]);

        }
        loadingController.hideLoader();
    }
    
    /// <summary>
    /// Lets UI code reset the flag so the next simulationOverPhoto asks for a new background.
    /// </summary>
    public void setImagePicked(bool status) {
        imagePicked = status;
    }

    /// <summary>
    /// Enters photo simulation. Only the first call asks for a background image, because later
    /// calls see imagePicked already true. Then the base grid is hidden, photo mode is enabled and
    /// the photo camera is switched on.
    /// </summary>
    public void simulationOverPhoto() {
        if (!imagePicked){
            imagePicked = true;
            PickImage(2000);
            
        }
        this.GetComponent < ScenePlaneController>().showBaseGrid(false);
        cameraController.photo.GetComponent<PhotoCameraController>().setEnablePhotoMode(true);
        cameraController.switchPhotoCamera(true);
        notification.showCameraInteraction();
    }
    /// <summary>
    /// Opens a native image dialog. The callback puts the first chosen file on the photo camera's
    /// background. A cancelled dialog or an unreadable file ends inside the catch and leaves the
    /// background unchanged.
    /// </summary>
    private void PickImage(int maxSize)
    {
        var extensions = new[] {
            new ExtensionFilter("Image", "png", "jpg","jpeg" )
        };
        StandaloneFileBrowser.OpenFilePanelAsync(lang.translate("Seleccionar fondo"), "", extensions, false, (string[] paths) =>
        {
            try {
                byte[] fileData = FileBrowserHelpers.ReadBytesFromFile(paths[0]);
                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // decoded image.
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(fileData);
                cameraController.photo.GetComponent<PhotoCameraController>().changeImageBackground(texture);
            } catch (Exception e) { 
            }
           
        });
    }

    /// <summary>
    /// Asks for an image file and puts it as the main texture of toObject. saveLoadedMaterial then
    /// records the file path, so the image counts as an applied material for quotes and reloads.
    /// The gizmo is enabled before the dialog opens.
    /// </summary>
    private void loadBackground(GameObject toObject)
    {
        var extensions = new[] {
            new ExtensionFilter("Image", "png", "jpg","jpeg" )
        };
        TransformGizmo gizmo = cameraController.currentCamera.gameObject.GetComponent<TransformGizmo>();
        if (gizmo != null)
        {
            gizmo.isEnabled = true;
        }
        StandaloneFileBrowser.OpenFilePanelAsync(lang.translate("Seleccionar fondo"), "", extensions, false, (string[] paths) =>
        {
            // As in loadFileCoroutine, camera control comes back whether or not a file was chosen;
            // a cancelled dialog leaves paths empty and the model as it is.
            cameraController.controlSetEnable(true);
            if (paths.Length == 0) return;
            byte[] fileData = FileBrowserHelpers.ReadBytesFromFile(paths[0]);

            Texture2D texture = new Texture2D(2, 2);
            // LoadImage decodes the PNG or JPEG bytes and resizes the texture to the image.
            texture.LoadImage(fileData);
            toObject.GetComponent<Renderer>().material.mainTexture = texture;
            saveLoadedMaterial(toObject, paths[0]);
        });
    }
    /// <summary>
    /// SimpleFileBrowser version of loadBackground. It waits for the in-app dialog, logs every
    /// chosen path but uses only the first, and gives camera control back whichever way the dialog
    /// closes.
    /// </summary>
    IEnumerator loadFileCoroutine(GameObject toObject) {
        yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, "Select Background", "Load");
        Debug.Log(FileBrowser.Success);
        if (FileBrowser.Success)
        {
            for (int i = 0; i < FileBrowser.Result.Length; i++)
                Debug.Log(FileBrowser.Result[i]);

            byte[] fileData = FileBrowserHelpers.ReadBytesFromFile(FileBrowser.Result[0]);
            
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(fileData);
                toObject.GetComponent<Renderer>().material.mainTexture = texture;
            saveLoadedMaterial(toObject,FileBrowser.Result[0]);
        }
        cameraController.controlSetEnable(true);
    }

    /// <summary>
    /// Replaces the model's applied materials with one entry keyed by its product referencia, whose
    /// image_url is the local file path. The JSON copy is written too, because sendQuote groups
    /// models by appliedmaterialsjson and processNewModel copies the dictionary.
    /// </summary>
    public void saveLoadedMaterial(GameObject toObject, string url) {
        ModelController mc = toObject.GetComponent<ModelController>();
        if (mc != null)
        {
            Material_Item item = new Material_Item();
            item.nombre = mc.elemento.referencia;
            item.image_url = url;
            item.tag = "";
            item.aplicacion = mc.elemento.referencia;
            item.referencia = mc.elemento.referencia;
            item.empresa_id = "";
            Dictionary<string, Material_Item> materiales = new Dictionary<string, Material_Item>();
            materiales.Add(item.nombre, item);
            mc.elemento.appliedmateriales = materiales;
            mc.elemento.appliedmaterialsjson = JsonConvert.SerializeObject(materiales);
        }
    }
    /// <summary>
    /// Shows the in-app file dialog and, on success, sets the first chosen image as the photo
    /// camera background.
    /// </summary>
    IEnumerator ShowLoadDialogCoroutine()
    {
        yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, "Select Background", "Load");

        Debug.Log(FileBrowser.Success);
        if (FileBrowser.Success)
        {
            for (int i = 0; i < FileBrowser.Result.Length; i++)
                Debug.Log(FileBrowser.Result[i]);

            byte[] fileData = FileBrowserHelpers.ReadBytesFromFile(FileBrowser.Result[0]);
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(fileData);
            cameraController.photo.GetComponent<PhotoCameraController>().changeImageBackground(texture);
        }
    }

    /// <summary>
    /// Finds the FollowCameraUI under the selected text model and copies its current text into the
    /// input field, so editing starts from the label as it is.
    /// </summary>
    public void setLabelController(GameObject gmo) {
        labelcontroller = gmo.GetComponentInChildren<FollowCameraUI>();
        Debug.Log(labelcontroller.label.text);
        labelText.text = labelcontroller.label.text;
    }

    /// <summary>
    /// Does nothing until a text model has been selected, since labelcontroller stays null until
    /// setLabelController runs.
    /// </summary>
    public void setLabelText() {
        if (labelcontroller != null) {
            labelcontroller.updateLabel(labelText.text);
        }
    }

    public void setEnableBtnText(bool options) {
        btnText.SetActive(options);
    }

    /// <summary>
    /// Searches shorter than two characters show the full list; with no model opened there is no
    /// list.
    /// </summary>
    public void searchMaterials(string value)
    { 
        Debug.Log(value);
        if (value.Length >= 2 && lastModelOpened != null)
        {
            // The search text is lowercased because loadMaterialsUI compares it with lowercased
            // material names.
            loadMaterialModels(lastModelOpened, value.ToLower());
        }
        else if (lastModelOpened != null) {
            loadMaterialModels(lastModelOpened, "");
        }
    }
    /// <summary>
    /// Builds material buttons in two passes: first the element's own materials, then those of
    /// every ModelController under it. A material shows only if its lowercased name contains
    /// search, and an empty search matches every name. Clicking a button calls changeMaterialModel
    /// for that material and its model.
    /// </summary>
    public void loadMaterialsUI(ModelController element, string search="")
    {
        
        Debug.Log(element.elemento.materiales.Count);
        foreach (Material_Item producto in element.elemento.materiales)
        {
            // The key check keeps this pass from adding a button a previous call already made for
            // the same material, application and model.
            if (!materialButtons.ContainsKey(producto.id + ":" + producto.aplicacion + ":" +element.elemento.id) && producto.nombre.ToLower().Contains(search)){
                GameObject itemMaterial = Instantiate(menuMaterialButton, menuMaterialButton.transform.parent);
                itemMaterial.name = producto.id;
                itemMaterial.SetActive(true);
                itemMaterial.GetComponentInChildren<Text>().text = producto.nombre.ToUpper();
                itemMaterial.transform.GetChild(0).GetComponent<Text>().text = producto.nombre.ToUpper();
                itemMaterial.transform.GetChild(1).GetComponent<Text>().text = producto.aplicacion.ToUpper();
                itemMaterial.GetComponent<Button>().onClick.AddListener(() => { changeMaterialModel(element, producto); });
                // Thumbnails are cached on disk under a "producto" + id prefix, so a product and a
                // material with equal ids share no file.
                StartCoroutine(loadImageFromUrl(producto.miniatura_url, itemMaterial.transform.GetChild(3).GetComponent<Image>(), "producto" + producto.id));
                itemMaterial.tag = "btn_dynamic";
                materialButtons.Add(producto.id + ":" + producto.aplicacion + ":" + element.elemento.id, itemMaterial);
            }
            
        }

        // GetComponentsInChildren also returns element's own controller, so its materials are
        // looked up again in this loop.
        ModelController[] modelControllers = element.GetComponentsInChildren<ModelController>();
        for (int i = 0; i < modelControllers.Length; i++)
        {
            ModelController nestedModel = modelControllers[i];
            if (nestedModel.elemento.materiales.Count > 0)
            {
                foreach (Material_Item producto in nestedModel.elemento.materiales)
                {
                    // A button already keyed for this material and model gets one more click
                    // listener; otherwise a new button is made when the name matches search.
                    if (materialButtons.ContainsKey(producto.id + ":" + producto.aplicacion + ":" + nestedModel.elemento.id)){
                        materialButtons[producto.id + ":" + producto.aplicacion + ":" + nestedModel.elemento.id].gameObject.GetComponent<Button>().onClick.AddListener(() => { changeMaterialModel(nestedModel, producto); });
                    }
                    else if (producto.nombre.ToLower().Contains(search))
                    {
                        GameObject itemMaterial = Instantiate(menuMaterialButton, menuMaterialButton.transform.parent);
                        itemMaterial.name = producto.id;
                        itemMaterial.SetActive(true);
                        itemMaterial.transform.GetChild(0).GetComponent<Text>().text = (producto.nombre.ToUpper());
                        // Nested buttons show the application and the nested model's name, for
                        // example "TOP:SIDEWALL".
                        itemMaterial.transform.GetChild(1).GetComponent<Text>().text = (producto.aplicacion.ToUpper() + ":" + nestedModel.elemento.nombre.ToUpper());
                        itemMaterial.GetComponent<Button>().onClick.AddListener(() => { changeMaterialModel(nestedModel, producto); });
                        StartCoroutine(loadImageFromUrl(producto.miniatura_url, itemMaterial.transform.GetChild(3).GetComponent<Image>(), "producto" + producto.id));
                        itemMaterial.tag = "btn_dynamic";
                        materialButtons.Add(producto.id + ":" + producto.aplicacion + ":" + nestedModel.elemento.id, itemMaterial);
                    }
                    
                }

            }
        }
        menuMaterialPanel.SetActive(true);
    }

    /// <summary>
    /// Clears every material button, then builds the list for element. When
    /// element.elemento.materiales is null, the product record is first fetched from the app data
    /// URL (URL setting + "/app_data/" + company id + "/" + element id). Its materials and asset
    /// links are copied in before the buttons are built.
    /// </summary>
    public void loadMaterialModels(ModelController element, string search = "")
    {
        foreach (GameObject gmo in materialButtons.Values) {
            Destroy(gmo);
        }
        materialButtons.Clear();
        if (element.elemento.materiales == null)
        {
            Debug.Log(JsonUtility.ToJson(element.elemento));
            string url = PlayerPrefs.GetString("URL") + "/app_data/" + PlayerPrefs.GetInt("id_empresa").ToString() + "/" + element.elemento.id;

            Debug.Log(url);
            loadingController.showLoader(false);
            var requestHelper = new RequestHelper
            {
                Uri = url,
                Method = "GET",
                Headers = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " +  PlayerPrefs.GetString("api_token") }
                }
            };
            requestHelper.EnableDebug = true;
            RestClient.Request(requestHelper).Then(response =>
            {
                Debug.Log(response.StatusCode);
                Debug.Log(response.Text);

                var N = JSON.Parse(response.Text);
                Debug.Log(N["data"]);

                // The "data" node is converted back to a JSON string so JsonUtility can fill an
                // Elemento3d.
                Elemento3d serverElement = JsonUtility.FromJson<Elemento3d>(N["data"].ToString());
                element.elemento.materiales = serverElement.materiales;
                element.elemento.link_assets = serverElement.link_assets;
                element.elemento.link_assets_mat = serverElement.link_assets_mat;
                loadingController.hideLoader();
                loadMaterialsUI(element, search);
            }).Catch(err =>
            {
                // On a failed request only the loader is hidden; no buttons are built and
                // materiales stays null, so the next open asks the server again.
                Debug.Log(err.Message);
                loadingController.hideLoader();
            });
        }
        else {
            loadMaterialsUI(element, search);
        }
    }

    public void materialPanelSetEnabled(bool state)
    {
        menuMaterialPanel.SetActive(state);
    }

    /// <summary>
    /// The model is switched back to 3D before its texture changes. The true flag, as in the other
    /// changeTextureTag calls here, registers the choice among the model's applied materials.
    /// </summary>
    private void changeMaterialModel(ModelController element, Material_Item material)
    {
        Debug.Log("aplicar a " + element.elemento.nombre + " el material" + material.nombre);
        element.modelTo3d();
        element.changeTextureTag(material,true);
    }

    /// <summary>
    /// Writes one line per applied material, "APLICACION:nombre", in the dictionary's enumeration
    /// order.
    /// </summary>
    public void setProductDescription(ModelController element)
    {
        string description = "";
        Debug.Log("ELELEMNTOS" + element.elemento.appliedmateriales.Count.ToString());
        foreach (Material_Item value in element.elemento.appliedmateriales.Values)
        {
            description = description + value.aplicacion.ToUpper()+":" + value.nombre + " \n";
        }
        productDescText.text = description;
    }

    /// <summary>
    /// Rebuilds the wall choices for a model whose config has a "walls" key. The key names a
    /// category, and the products whose categoria equals it are sorted by name and passed to
    /// wallOptions.
    /// </summary>
    public void reloadWalls(ModelController element)
    {
        if (element.elemento.config != "")
        {
            var config = JSON.Parse(element.elemento.config);
            if (config["walls"] != null)
            {
                var wallFiltered = main_product_list.items.Where(a => (JSONNode)a.categoria == config["walls"]);
                wallFiltered = wallFiltered.OrderBy(e => e.nombre);
                wallOptions.initialize(element.gameObject, wallFiltered.ToList());
            }

        }
    }

    /// <summary>
    /// Fills the options panel for element. Config keys decide which buttons show: walls, the
    /// Tablecloth materials button, and up to three locator buttons, one for each non-empty
    /// objectPositions list. Then one slider is made per entry in element.configs except
    /// Tablecloth. init runs first so configs and the position lists reflect the element's current
    /// data.
    /// </summary>
    public void openModelOptions(ModelController element)
    {
        element.init(element.elemento);
        if (element.elemento.config != "")
        {
            var config = JSON.Parse(element.elemento.config);
            if (config["walls"] != null)
            {
                optionsModel.buttonWalls.SetActive(true);
                var wallFiltered = main_product_list.items.Where(a => (JSONNode)a.categoria == config["walls"]);
                wallFiltered = wallFiltered.OrderBy(e => e.nombre);
                wallOptions.initialize(element.gameObject,wallFiltered.ToList());
            }
            else
            {
                optionsModel.buttonWalls.SetActive(false);
            }
            
            // Only the value "Tablecloth" of opcional1 shows the materials button; any other value
            // hides it.
            if (config["opcional1"] == "Tablecloth")
            {
                optionsModel.buttonMaterials.SetActive(true);
            }
            else
            {
                optionsModel.buttonMaterials.SetActive(false);
            }
        }
        
        optionsModel.titulo.text = element.elemento.nombre;
        if (element.objectPositions.Count > 0)
        {
            var config = JSON.Parse(element.elemento.config);
            // The locator button caption and listener read localizador_elemento from the config,
            // so a model with positions also needs that config entry.
            optionsModel.buttonLocate.GetComponentInChildren<Text>(true).text = "Set " + config["localizador_elemento"]["name"];
            // The locate button acts on the model whose panel was opened last.
            optionsModel.buttonLocate.GetComponent<Button>().onClick.RemoveAllListeners();
            optionsModel.buttonLocate.GetComponent<Button>().onClick.AddListener(() => { accionMenuFotoUbicacion(config["localizador_elemento"]["name"],config["localizador_elemento"]["cat"],element); });
            optionsModel.buttonLocate.SetActive(true);
        }
        else {
            optionsModel.buttonLocate.SetActive(false);
        }

        if (element.objectPositions2.Count > 0)
        {
            var config = JSON.Parse(element.elemento.config);
            optionsModel.buttonLocate2.GetComponentInChildren<Text>(true).text = "Set " + config["localizador_elemento2"]["name"];
            optionsModel.buttonLocate2.GetComponent<Button>().onClick.RemoveAllListeners();
            optionsModel.buttonLocate2.GetComponent<Button>().onClick.AddListener(() => { accionMenuFotoUbicacion(config["localizador_elemento2"]["name"], config["localizador_elemento2"]["cat"], element); });
            optionsModel.buttonLocate2.SetActive(true);
        }
        else
        {
            optionsModel.buttonLocate2.SetActive(false);
        }
        if (element.objectPositions3.Count > 0)
        {
            var config = JSON.Parse(element.elemento.config);
            optionsModel.buttonLocate3.GetComponentInChildren<Text>(true).text = "Set " + config["localizador_elemento3"]["name"];
            optionsModel.buttonLocate3.GetComponent<Button>().onClick.RemoveAllListeners();
            optionsModel.buttonLocate3.GetComponent<Button>().onClick.AddListener(() => { accionMenuFotoUbicacion(config["localizador_elemento3"]["name"], config["localizador_elemento3"]["cat"], element); });
            optionsModel.buttonLocate3.SetActive(true);
        }
        else
        {
            optionsModel.buttonLocate3.SetActive(false);
        }
        // Toggles left from the previous model are destroyed before this model's toggles are made.
        foreach (GameObject gmo in btnOptions)
        {
            Destroy(gmo);
        }
        optionsModel.gameObject.SetActive(true);
        foreach (KeyValuePair<string, List<GameObject>> entry in element.configs)
        {
            Debug.Log(entry.Key);
            if (entry.Key != "Tablecloth")
            {
                GameObject activePrefab = Instantiate(optionsModel.itemOption, optionsModel.itemOption.transform.parent);
                // Each new toggle is put at sibling index 2, so later entries end up above earlier
                // ones in the panel.
                activePrefab.transform.SetSiblingIndex(2);
                activePrefab.name = entry.Key;
                activePrefab.SetActive(true);
                btnOptions.Add(activePrefab);
                activePrefab.GetComponentInChildren<Text>().text = entry.Key.ToUpper();
                // Slider value 1 means the optional part is on and 0 means off; sliderColor gets
                // the same value so its colour matches.
                activePrefab.GetComponentInChildren<Slider>().value = element.optionalIsEnabled(entry.Key) ? 1:0;
                activePrefab.GetComponentInChildren<sliderColor>().updateValue(element.optionalIsEnabled(entry.Key) ? 1:0);
                // Any non-zero slider value turns the part on, and entry is captured per iteration
                // so each slider switches its own key.
                activePrefab.GetComponentInChildren<Slider>().onValueChanged.AddListener((e) => { element.optionalEnable(e == 0 ? false : true, entry.Key); });
            } 
        }
    }

    

    public void openLastModelMaterials() {
        loadMaterialModels(lastModelOpened, "");
    }

    /// <summary>
    /// Collects the placed models into quote lines and posts them to the proposal endpoint with the
    /// project id as a header. Models without an element or id, and models parked at x = -1000, are
    /// skipped. On success a screenshot is taken under the returned id and the proposal page opens
    /// in the browser.
    /// </summary>
    public void sendQuote() {
        loadingController.showLoader(false);
        Dictionary<string, QuoteElement3d> quoteElements = new Dictionary<string, QuoteElement3d>();
        foreach(ModelController element in modelsGroup.GetComponentsInChildren<ModelController>()){
            // x == -1000 is checked exactly, so only models placed at that coordinate are left
            // out.
            if (element.elemento != null && element.gameObject.transform.position.x != -1000 && element.elemento.id != null && element.elemento.id.Length > 0)
            {
                // Models with the same id, applied-materials JSON and size share a line. For
                // example, two models with id "50", equal materials and size 3x2x1 both give the
                // key "50:{...}:3x2x1", and the line ends with cant 2.
                if (quoteElements.ContainsKey(element.elemento.id + ":" +  element.elemento.appliedmaterialsjson + ":" + element.elemento.largo.ToString() + "x" + element.elemento.alto.ToString() + "x" + element.elemento.ancho.ToString()))
                {
                    quoteElements[element.elemento.id + ":" + element.elemento.appliedmaterialsjson + ":" + element.elemento.largo.ToString() + "x" + element.elemento.alto.ToString() + "x" + element.elemento.ancho.ToString()].cant ++;
                }
                else
                {


                    QuoteElement3d quote = new QuoteElement3d();
                    quote.id = element.elemento.id;
                    quote.cant = 1;
                    quote.parameters = element.elemento.parameters;
                    // Dimensions are added only when all three are non-zero, written as width x
                    // length x height in feet and inches.
                    if (element.elemento.alto != 0 && element.elemento.ancho != 0 && element.elemento.largo != 0) {
                        quote.info = lang.translate("Dimensionado") + ": ( " + ModelSizeController.convertToFeetInch(element.elemento.ancho) + " x " + ModelSizeController.convertToFeetInch(element.elemento.largo) + " x " + ModelSizeController.convertToFeetInch(element.elemento.alto) + " )";
                    }
                    // The description follows the dimensions on a new line; without dimensions,
                    // info begins with the line break itself.
                    if (element.elemento.descripcion != "") {
                        quote.info = quote.info + " \n" + element.elemento.descripcion;
                    }
                    if (element.elemento.appliedmaterialsjson != null)
                    {
                        quote.appliedMaterials= JsonConvert.DeserializeObject<Dictionary<string, Material_Item>>(element.elemento.appliedmaterialsjson);
                    }
                    quoteElements.Add(quote.id + ":" +element.elemento.appliedmaterialsjson+ ":" + element.elemento.largo.ToString() + "x" + element.elemento.alto.ToString() + "x" + element.elemento.ancho.ToString(), quote);
                }
            }
        }
        Debug.Log(JsonConvert.SerializeObject(quoteElements.Values.ToArray()));
        Debug.Log(getProjectId());
        var requestHelper = new RequestHelper
        {
            Uri = Config.API_URL+"/proposal_data",
            Method = "POST",
            Headers = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " +  PlayerPrefs.GetString("api_token") },
                    { "Proposalid", getProjectId()??"" }
                },
            BodyString = JsonConvert.SerializeObject(quoteElements.Values.ToArray()),
            EnableDebug = true
        };
        RestClient.Request(requestHelper).Then(response =>
        {
            Debug.Log(response.Text);
            var N = JSON.Parse(response.Text);
            // SimpleJSON turns the "success" node into a bool; a missing or false value takes the
            // error branch.
            if( N["success"])
            {
                cameraController.takeCameraScreenshot(N["id"], true);
                loadingController.hideLoader();
                Application.OpenURL(Config.MAIN_URL + "/api/proposal/" + N["id"]);
            }
            else
            {
                loadingController.hideLoader();
                notification.showNotification("Error", " 1 No se pudo generar la cotización intente nuevamente");
            }
        }).
        Catch(err => {
            Debug.Log(err.Message);
            loadingController.hideLoader();
            notification.showNotification("Error", " 2 No se pudo generar la cotización intente nuevamente");
        });
    }

    /// <summary>
    /// Loads the wall product with the given id onto the walls object and applies its config
    /// materials. An empty id falls back to "755". Single throws unless exactly one catalogue item
    /// has that id.
    /// </summary>
    public void configWalls(string wallid) {
        if (wallid == "") {
            wallid = "755";
        }
        
        Debug.Log(wallid);
        Elemento3d wall = main_product_list.items.Single(element => element.id == wallid);
        Debug.Log(wall.nombre);
        if (PlayerPrefs.HasKey("wallheight")) {
            // A stored wall height above zero sets the wall's Y scale to 0.25 times it; for
            // example, a height of 10 gives a Y scale of 2.5.
            float tempHeight = PlayerPrefs.GetFloat("wallheight", 0);
            if (tempHeight > 0)
            {
                walls.transform.localScale = new Vector3(walls.transform.localScale.x, 0.25f * tempHeight, walls.transform.localScale.z);
            }
        }
        // The walls object keeps one ModelController, so later lookups find the current wall.
        ModelController currentModel = walls.GetComponent<ModelController>();
        // Setting elemento directly, without init, only swaps the data; the textures change
        // through changeTextureTag below.
        if (currentModel == null) currentModel = walls.AddComponent<ModelController>();
        currentModel.loadingController = loadingController;
        currentModel.elemento = wall;
        
        var config = JSON.Parse(currentModel.elemento.config);
        if (config != null)
        {
            var mats = config["materials"];
            if (mats != null)
            {
                foreach (KeyValuePair<string, JSONNode> matTag in mats)
                {
                    Debug.Log(matTag.Value);
                    Material_Item configMaterial = new Material_Item();
                    configMaterial.image_url = matTag.Value["url"];
                    configMaterial.tag = matTag.Value["object"];
                    // A config material whose target is missing on this wall only logs, so the
                    // remaining materials are still applied.
                    try
                    {
                        currentModel.changeTextureTag(configMaterial, true);
                    }
                    catch (Exception e) { Debug.Log("Walls Not found"); }
                }
            }
        }
    }

    /// <summary>
    /// Returns the project id kept in the proyectData on modelsGroup, or a fixed string when that
    /// component is absent. sendQuote sends this value as the Proposalid header.
    /// </summary>
    public string getProjectId()
    {
        proyectData py = modelsGroup.GetComponent<proyectData>();
        if (py != null)
        {
            return py.projectId;
        }
        else {
             return "AAAAA";
        }
        
    }

    /// <summary>
    /// For one configured app name, a new project starts by loading a fixed product id through
    /// cargarProductoDesdeUrl; for other apps nothing is loaded.
    /// </summary>
    public void triggerNewProject() {
        if (Config.APP_NAME == "Structure")
        {
            Elemento3d structure = new Elemento3d();
            structure.id = "1388";
            cargarProductoDesdeUrl(structure);
        }
    }
    /// <summary>
    /// Gives the project a new id when it has none or newProject is true. The id is the user id
    /// followed by the UTC time as yyyyMMddHHmmss; for example, user 12 gives "12" followed by
    /// fourteen digits.
    /// </summary>
    public void setProjectId(bool newProject)
    {
        proyectData py = modelsGroup.GetComponent<proyectData>();
        if (py.projectId==null || py.projectId == "" || newProject)
        {
            var newProjectId = PlayerPrefs.GetInt("user_id").ToString() + DateTime.UtcNow.ToString("yyyyMMddHHmmss") ;
            py.projectId = newProjectId ;
            triggerNewProject();
        }
    }

    /// <summary>
    /// Opens the material list for whatever wall configWalls put on the walls object.
    /// </summary>
    public void loadWallMaterials() {
        Debug.Log(walls.name);
        loadMaterialModels(walls.GetComponent<ModelController>());
    }

    public void setEnableBtnOptions(bool options) {
        bntOptions.SetActive(options);
    }

    /// <summary>
    /// Both methods pass straight to the shared UndoRedoManager history.
    /// </summary>
    public void undo()
    {
        UndoRedoManager.Undo();
    }

    public void redo()
    {
        UndoRedoManager.Redo();
    }

    /// <summary>
    /// Destroys the ModelController that comes last in the tent group's hierarchy order. The
    /// group's own controller is also returned by GetComponentsInChildren, so the check stops the
    /// group itself from being destroyed. tentGroup has to be set when this runs.
    /// </summary>
    public void deleteLastModelControllerInGroup() {
        ModelController controller = null;
        foreach (ModelController element in tentGroup.GetComponentsInChildren<ModelController>())
        {
            Debug.Log(element.name);
            controller = element;
        }
        if (controller != null && controller.gameObject != tentGroup) {
             Destroy(controller.gameObject);
        }
    }

    public void setEnableBtnMaterials(bool options)
    {
        btnMaterials.SetActive(options);
    }

    /// <summary>
    /// The handler is removed again in OnDisable, so the static event does not call a disabled or
    /// destroyed controller.
    /// </summary>
    private void OnEnable()
    {
        TransformGizmo.OnAddedTarget += modelSelected;
    }
    private void OnDisable()
    {
        TransformGizmo.OnAddedTarget -= modelSelected;
    }

    /// <summary>
    /// The model the gizmo selects becomes lastModelOpened, and the Options, Materials and Text
    /// buttons show only for what it has.
    /// </summary>
    private void modelSelected(GameObject item, TransformGizmo gz)
    {
        ModelController mc = item.GetComponent<ModelController>();
        if (mc != null)
        {
            lastModelOpened = mc;
            setEnableBtnOptions(mc.hasSettings());
            setEnableBtnMaterials(mc.hasMaterials());
            setEnableBtnText(mc.isText());
            // Only text models link the label editor; for other models the editor keeps its last
            // label.
            if (mc.isText())
            {
                setLabelController(item);
            }
        }
    }

    /// <summary>
    /// Opens the resize panel with the models the current camera's gizmo has selected.
    /// </summary>
    public void openModelSize()
    {
        modelSizeController.showDimensionsPanel(cameraController.currentCamera.GetComponent<TransformGizmo>().selectedTargets());
    }
    /// <summary>
    /// Turns a freshly loaded or instantiated object into a placed model. It adds a collider and a
    /// new ModelController, applies materials and config, sets the gizmo selection, copies the
    /// model into slots or attaches it to a tent, and may ask for a background image. A null
    /// element or locations falls back to the fields, and this.locations is reset at the end.
    /// </summary>
    public void processNewModel(GameObject player, Elemento3d elementoCargado=null, ModelConfig locations=null)
    {
        if (locations==null)
        {
            locations = this.locations;
        }
        if (elementoCargado == null)
        {
            elementoCargado = this.elementoCargado;
        }

        //get limites del objeto
        Bounds dim = GetChildRendererBounds(player);

        ModelController existentElement = player.GetComponent<ModelController>();
        //Prepara el objeto para convertirlo en ModelController añadiendo tags, posición de la cámara y limite de colliders
        bool materialsFromRuntime = false;
        // In the catalogue viewer only one model is shown, so the others are cleared first.
        // clearAllModels resets this.locations, but the local locations taken above is kept.
        if (cameraController.activeCamera == "catalogue")
        {
            modelDesc.text = elementoCargado.nombre;
            cameraController.setCameraDistance(dim.max.magnitude);
            clearAllModels();
        }
        if (player.GetComponent<BoxCollider>() == null)
        {
            // A collider is added when there is none and either no tent is being built or the
            // asset is a glb. It is a trigger sized and centred on the renderer bounds.
            if (tentGroup == null || elementoCargado.link_assets.Contains("glb"))
            {
                BoxCollider bc = player.AddComponent<BoxCollider>();
                bc.isTrigger = true;
                bc.size = dim.size;
                bc.center = dim.center;
            }
        }
        
        // Objects that are not yet models go under modelsGroup, named by product id. In the top
        // camera, one still at the origin is moved under the camera in X and Z.
        if (existentElement == null)
        {
            player.transform.parent = modelsGroup.transform;
            player.name = elementoCargado.id;
            if (cameraController.activeCamera == "top")
            {
                if (cameraController.top.GetComponent<TransformGizmo>().isSnappingLocked)
                {
                    // With snapping, each axis rounds up to a 0.25 grid; camera x 1.1 gives
                    // ceil(4.4) = 5, so 1.25, and x -1.1 gives ceil(-4.4) = -4, so -1.0.
                    float x = (float)(System.Math.Ceiling(cameraController.currentCamera.transform.position.x / 0.25)) * 0.25f;
                    float y = (float)(System.Math.Ceiling(cameraController.currentCamera.transform.position.y / 0.25)) * 0.25f;
                    float z = (float)(System.Math.Ceiling(cameraController.currentCamera.transform.position.z / 0.25)) * 0.25f;
                    if (player.transform.position == Vector3.zero)
                    {
                        player.transform.position = new Vector3(x, player.transform.position.y, z);
                    }
                }
                else
                {
                    if (player.transform.position == Vector3.zero)
                    {
                        player.transform.position = new Vector3(cameraController.currentCamera.transform.position.x, player.transform.position.y, cameraController.currentCamera.transform.position.z);
                    }
                }
            }
        }
        
        if (player.tag != "Player" && existentElement==null)
        {
            player.tag = "Player";
        }


        // A second ModelController is added even when one exists. The old one gives up its
        // materials and parameters below and is then destroyed.
        ModelController currentModel = player.AddComponent<ModelController>();
        currentModel.loadingController = loadingController;
        currentModel.init(elementoCargado);
        if (elementoCargado.appliedmateriales != null)
        {
            foreach (Material_Item mat in elementoCargado.appliedmateriales.Values)
            {
                // Once any runtime material is applied, the config's default materials are not
                // applied later, so user choices survive a reload. They are already registered in
                // the dictionary being enumerated, so they are applied without registering again.
                materialsFromRuntime = true;
                currentModel.changeTextureTag(mat, false);
            }
        }

        // A model from a scene bundle is cleared right after init.
        if (isScene)
        {

            currentModel.clearModel();
        }
        
        // A re-processed model keeps the materials and parameters of its old controller,
        // overriding what init set up from the element.
        if (existentElement != null)
        {
            if(existentElement.elemento.appliedmateriales != null)
            {
                currentModel.elemento.appliedmateriales = existentElement.elemento.appliedmateriales;
                currentModel.elemento.appliedmaterialsjson = JsonConvert.SerializeObject(currentModel.elemento.appliedmateriales);
            }
            if (existentElement.elemento.parameters != null)
            {
                currentModel.elemento.parameters = existentElement.elemento.parameters;
            }
        }

        // A download that replaces an existing object takes its transform, tag and parent. The old
        // object is renamed "DELETE" and tagged "delete", and it leaves bulkLoad.
        if (elementoCargado.relatedObject != null)
        {
            player.transform.position = elementoCargado.relatedObject.transform.position;
            player.transform.localScale = elementoCargado.relatedObject.transform.localScale;
            player.transform.rotation = elementoCargado.relatedObject.transform.rotation;
            player.transform.tag = elementoCargado.relatedObject.transform.tag;
            player.name = elementoCargado.id;
            if (bulkLoad != null && bulkLoad.Contains(elementoCargado.relatedObject))
            {
                bulkLoad.Remove(elementoCargado.relatedObject);
            }
            elementoCargado.relatedObject.name = "DELETE";
            elementoCargado.relatedObject.tag = "delete";
            player.transform.parent = elementoCargado.relatedObject.transform.parent;
            // A part downloaded again drops the flag its saved copy no longer had (an Aurora end
            // placed after another part).
            if (!elementoCargado.relatedObject.GetComponentsInChildren<Transform>(true).Any(t => t.CompareTag("opcional6")))
            {
                // The flag part is looked for on the whole new hierarchy, inactive children
                // included.
                foreach (Transform t in player.GetComponentsInChildren<Transform>(true))
                {
                    if (t.CompareTag("opcional6"))
                    {
                        Destroy(t.gameObject);
                    }
                }
            }
            foreach (ModelController controller in elementoCargado.relatedObject.GetComponentsInChildren<ModelController>())
            {
                Debug.Log(controller.name);
            }
        }
        Debug.Log(JsonUtility.ToJson(currentModel.elemento));
        Debug.Log(currentModel.elemento.parameters);
        // The old controller is destroyed only after its data has been copied to the new one.
        Destroy(existentElement);
        lastModelOpened = currentModel;
        
        // Config keys handled here: materials (applied only when no runtime materials were),
        // forcetopcamera, and light, which puts a point light under every transform with the named
        // name.
        var configs = JSON.Parse(elementoCargado.config);
        if (configs!=null)
        {
            var configMaterials = configs["materials"];
            if (configMaterials != null && materialsFromRuntime==false)
            {
                foreach (KeyValuePair<string, JSONNode> matTag in configMaterials)
                {
                    Debug.Log(matTag.Value);
                    Material_Item configMaterial = new Material_Item();
                    configMaterial.image_url = matTag.Value["url"];
                    configMaterial.tag = matTag.Value["object"];
                    currentModel.changeTextureTag(configMaterial, true);
                }
            }

            if (configs["forcetopcamera"] != null)
            {
                cameraController.switchCameraState("top");
            }
            if (configs["light"] != null)
            {
                foreach (Transform t in player.GetComponentsInChildren<Transform>())
                {
                    if (t.name == configs["light"]["name"])
                    {
                        GameObject light = Instantiate(Resources.Load("Prefabs/light")) as GameObject;
                        light.transform.parent = t;
                        light.transform.localPosition = Vector3.zero;
                        Light l = light.GetComponent<Light>();
                        l.color = Color.white;
                        // An empty colorR keeps the light white. Otherwise the three values are
                        // read as floats from 0 to 1 for Color.
                        if (configs["light"]["colorR"] != "")
                        {
                            l.color = new Color(configs["light"]["colorR"], configs["light"]["colorG"], configs["light"]["colorB"]);
                        }
                        // The range comes from the config too, so a light config without it gives
                        // a range of zero.
                        l.range = configs["light"]["range"];
                        l.type = LightType.Point;
                    }
                }
            }
        }
        
        cameraController.controlSetEnable(true);


        // In every branch except locations with slot objects, the selection is cleared and the new
        // model selected. Models with a noselect config key or a relatedObject are not selected;
        // when slot objects exist the selection is left alone here.
        TransformGizmo gizmo = cameraController.currentCamera.GetComponent<TransformGizmo>();

        if (locations != null)
        {
            if (locations.objects != null)
            {
                if (locations.objects.Count == 0)
                {
                    if (gizmo != null)
                    {
                        gizmo.ClearTargets(true);
                        if (configs != null && configs["noselect"] == null && elementoCargado.relatedObject == null)
                        {
                            gizmo.AddTarget(player.transform);
                        }
                    }
                }
            }
            else {
                if (gizmo != null)
                {
                    gizmo.ClearTargets(true);
                    if (configs != null && configs["noselect"] == null && elementoCargado.relatedObject == null)
                    {
                        gizmo.AddTarget(player.transform);
                    }
                }
            }
        }
        else
        {
            if (gizmo != null)
            {
                gizmo.ClearTargets(true);
                if (configs != null && configs["noselect"] == null && elementoCargado.relatedObject == null)
                {
                    gizmo.AddTarget(player.transform);
                }
            }
        }


        //Verificación de configuraciones para construir los grupos anidados
        

        if (locations != null && locations.objects != null && locations.objects.Count > 0)
        {
            // Each slot object loses its children and gets a copy of the model with the slot's
            // position, rotation and scale. The template is destroyed, so only the copies remain.
            // locations.elemento points at the first copy's controller.
            if (locations.objects != null)
            {
                if (locations.objects.Count > 0)
                {
                    player.tag ="Untagged";//modeloprincipal
                    List<GameObject> gameObjects = new List<GameObject>();
                    foreach (GameObject locationObject in locations.objects)
                    {
                        foreach (Transform child in locationObject.transform)
                        {
                            Destroy(child.gameObject);
                        }

                        GameObject copy = UnityEngine.Object.Instantiate<GameObject>(player);
                        copy.transform.position = locationObject.transform.position; 
                        copy.transform.rotation = locationObject.transform.rotation;
                        copy.transform.localScale = locationObject.transform.localScale;
                        copy.transform.parent = locationObject.transform;
                        gameObjects.Add(copy);
                        // The template's texture downloads end with it, so each copy loads its own.
                        copy.GetComponent<ModelController>().applyMaterials();
                        // Copies follow the current mode, so in outline mode they are converted as
                        // they are made.
                        if (!mode3d)
                        {
                            copy.GetComponent<ModelController>().modelToOutlines();
                        }
                    }
                    locations.elemento = gameObjects[0].GetComponent<ModelController>();
                    
                    Destroy(player);
                    if (locateOnce)
                    {
                        this.locations = new ModelConfig();
                    }
                    // The created objects are registered with the gizmo's creation history, either
                    // all slot copies or just this model.
                    gizmo.setCreationHistory(gameObjects);
                }
            }
        }else{
            List<GameObject> gameObjects = new List<GameObject>();
            gameObjects.Add(player);
            gizmo.setCreationHistory(gameObjects);
            
        }
        // The flag is cleared before modelToOutlines, so conversion starts from the 3D state.
        currentModel.isOutlined = false;
        if (!mode3d)
        {
            currentModel.modelToOutlines();
        }


        // While a tent is being assembled, new models are cleared and the selection moves to the
        // group. A part of the group's category joins it; any other category ends the assembly.
        if (tentGroup != null) {
            
            currentModel.clearModel();
            gizmo.ClearTargets(true);
            gizmo.AddTarget(tentGroup.transform);
            if (tentGroup.GetComponent<ModelController>().elemento.categoria == elementoCargado.categoria)
            {
                player.tag = "Untagged";
                // The first part is parented to the empty group as it is. A part whose name
                // contains "end" is turned 180 degrees, and its attach point is turned with it.
                if (tentGroup.transform.childCount == 0)
                {
                    player.transform.parent = tentGroup.transform;
                    if (elementoCargado.nombre.ToLower().Contains("end")){
                        player.transform.Rotate(Vector3.up, 180);
                        if (tentGroup.name.ToLower().Contains("century"))
                        {
                            // For one group name, an end placed first loses its descendants tagged
                            // opcional6.
                            foreach (GameObject go in GameObject.FindGameObjectsWithTag("opcional6"))
                            {
                                if (IsParetnOf(go.transform, player.transform))
                                {
                                    Destroy(go);
                                }
                            }
                        }
                        Transform attachPoint = null;
                        // The attach point is the last object tagged localizador_modelo found
                        // anywhere under the group. When there is none, the last descendant named
                        // "fin" is used.
                        foreach (GameObject go in GameObject.FindGameObjectsWithTag("localizador_modelo"))
                        {
                            Debug.Log(go.name);
                            if (IsParetnOf(go.transform, tentGroup.transform)){
                                attachPoint = go.transform;
                            }
                        }

                        if (attachPoint == null)
                        {
                            foreach (Transform child in tentGroup.GetComponentsInChildren<Transform>())
                            {
                                Debug.Log(child.name);
                                if (child.name == "fin")
                                {
                                    attachPoint = child;
                                }
                            }
                        }
                        attachPoint.transform.Rotate(Vector3.up, 180);
                    }
                    
                }
                else
                {
                    // Later parts move to the attach point the same way. A replacement part, which
                    // has a relatedObject, keeps the transform taken from the object it replaces.
                    Transform attachPoint = null;
                    foreach (GameObject go in GameObject.FindGameObjectsWithTag("localizador_modelo"))
                    {
                        Debug.Log(go.name);
                        if (IsParetnOf(go.transform, tentGroup.transform))
                        {
                            attachPoint = go.transform;
                        }
                    }

                    if (attachPoint == null)
                    {
                        foreach (Transform child in tentGroup.GetComponentsInChildren<Transform>())
                        {
                            if (child.name == "fin")
                            {
                                attachPoint = child;
                            }
                        }
                    }
                    if (attachPoint!=null && elementoCargado.relatedObject == null)
                    {
                        player.transform.parent = tentGroup.transform;
                        player.transform.position = attachPoint.position;
                        player.transform.rotation = attachPoint.rotation;
                    }
                    
                    // Adding an end part finishes the assembly; for one group name it also loses
                    // its opcional6 descendants.
                    if (elementoCargado.nombre.ToLower().Contains("end"))
                    {
                        
                        if (tentGroup.name.ToLower().Contains("aurora"))
                        {
                            foreach (GameObject go in GameObject.FindGameObjectsWithTag("opcional6"))
                            {
                                if (IsParetnOf(go.transform, player.transform))
                                {
                                    Destroy(go);
                                }
                            }
                        }
                        
                        closeTentGroup();
                    }
                }
            }
            else
            {
                // A part from another category marks the group as a tent and closes it; the new
                // model stays where it was placed above.
                tentGroup.GetComponent<ModelController>().isTent = true;
                tentButton.transform.parent.gameObject.SetActive(false);
                closeTentGroup();
            }
        }
        
        // A background image product with no stored image asks for a file and sizes itself to a
        // tenth of the boundaries' scale; camera control stays off until the dialog closes.
        if (currentModel.elemento.referencia == "BACKGROUND_IMAGE" && currentModel.elemento.appliedmateriales.Count == 0)
        {
            cameraController.controlSetEnable(false);
            player.transform.localScale = boundaries.transform.localScale * 0.1f;
            loadBackground(player);
        }
        this.locations = new ModelConfig();
    }


    /// <summary>
    /// Climbs child's parents one level at a time, so any ancestor counts, not only the direct
    /// parent. For A above B above C, IsParetnOf(C, A) is true, and IsParetnOf(A, A) is false.
    /// </summary>
    public bool IsParetnOf(Transform child, Transform parent)
    {
        Debug.Log("Evaluate: " + child);
        if (child.parent == null) { 
            return false;
        }
        if (child.parent == parent)
        {
            return true;
        }
        else {
            return IsParetnOf(child.parent, parent);
        }
    }

    /// <summary>
    /// Unlocks every model except those directly under a controller marked isTent. Models whose
    /// parent has no controller, such as those right under modelsGroup, are unlocked.
    /// </summary>
    public void unlockAll() {
        foreach (ModelController element in modelsGroup.GetComponentsInChildren<ModelController>())
        {
            ModelController ElementParent = element.transform.parent.GetComponent<ModelController>();
            if (ElementParent != null)
            {
                if (ElementParent.isTent == false)
                {
                    element.unlockModel();
                }
            }
            else {
                element.unlockModel();
            }
        }
    }
  
    //cambia de modo de visualización
    public void switch3dMode(bool mode3DSet)
    {
        // The loader stays up until to3dMode has finished converting every model.
        loadingController.showLoader(false);
        StartCoroutine(to3dMode(mode3DSet));
    }


    //cambia de modo de visualización
    IEnumerator to3dMode(bool mode3DSet)
    {
        // One conversion coroutine starts per model, so all run side by side, and the waits
        // afterwards end when the slowest finishes. The visible button shows the mode that can be
        // switched to.
        List<Coroutine> coroutines = new List<Coroutine>();
        disable3dbtn.SetActive(!mode3DSet);
        enable3dbtn.SetActive(mode3DSet);
        mode3d = mode3DSet;

        foreach (ModelController element in modelsGroup.GetComponentsInChildren<ModelController>())
        {
            if (mode3DSet)
            {
                coroutines.Add(StartCoroutine(element.GetComponent<ModelController>().AsyncTo3d()));
            }
            else
            {
                coroutines.Add(StartCoroutine(element.GetComponent<ModelController>().AsyncModelOutlines()));
            }
        }
        foreach (Coroutine action in coroutines)
        {
            yield return action;
        }
        loadingController.hideLoader();
    }

    /// <summary>
    /// Stops every coroutine started on this behaviour, including menu lists, downloads and mode
    /// changes.
    /// </summary>
    public void stopAll() { 
        StopAllCoroutines();
    }

    //limpia el aditamento del modelo
    public void clearAllModels()
    {
        
        // Resets placement, display mode and photo state, and destroys every direct child of
        // modelsGroup except the one named "shadow". Unity destroys them at the end of the frame.
        locations = new ModelConfig();
        locateOnce = true;
        mode3d = true;
        imagePicked = false;
        foreach (Transform model in modelsGroup.transform)
        {
            if (model.name != "shadow")
            {
                Destroy(model.gameObject);
            }
        }
        cameraController.resetCamerasPosition();
    }

    //Acciones de la UI
    public void salir()
    {
        Application.Quit();
    }

    /// <summary>
    /// Returns bounds covering all child renderers. With no renderers the result is empty at the
    /// origin.
    /// </summary>
    private Bounds GetChildRendererBounds(GameObject objeto)
    {
        Bounds b = new Bounds();
        Renderer[] renderers = objeto.GetComponentsInChildren<Renderer>();

        if (renderers.Length > 0)
        {
            // The union starts from the first renderer's bounds rather than an empty Bounds, so
            // the origin is not pulled into the result.
            Bounds bounds = renderers[0].bounds;

            for (int i = 1, ni = renderers.Length; i < ni; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            b = bounds;
        }
        return b;
    }

    /// <summary>
    /// Lists the products of category menu.ref2 whose lowercased name contains search, sorted by
    /// name, with the title taken from menu.ref1. Other dynamic buttons are hidden rather than
    /// destroyed. One button is made per frame, so stopping the coroutine leaves a partial list.
    /// </summary>
    IEnumerator cargarMenuFotos(Navegacion menu, string search = "")
    {
        lastMenuLoaded = menu;
        Debug.Log("buscando:" + search);
        menuPhotoCatalogue.transform.GetComponentInChildren<Text>().text = menu.ref1.ToUpper();
        foreach (GameObject gmo in photoButtons)
        {
            Destroy(gmo);
        }
        foreach (GameObject btn_dynamic in GameObject.FindGameObjectsWithTag("btn_dynamic"))
        {
            btn_dynamic.SetActive(false);
        }
        photoButtons.Clear();
        // Where is deferred until the ToList after the frame wait, which reads the catalogue as it
        // is then.
        var busqueda = main_product_list.items.Where(element => element.categoria_id == menu.ref2 && element.nombre.ToLower().Contains(search));
        yield return null;
        busqueda = busqueda.OrderBy(o => o.nombre).ToList();
        foreach (Elemento3d elem in busqueda)
        {
            // Buttons get a trimmed copy of the catalogue element, and each click loads its own copy
            // of that, so no load changes another's record; parameters start as an empty JSON object.
            Elemento3d data = new Elemento3d();
            // Only id, asset links, name, reference and image are copied.
            data.id = elem.id;
            data.link_assets = elem.link_assets;
            data.link_assets_mat = elem.link_assets_mat;
            data.nombre = elem.nombre;
            data.referencia = elem.referencia;
            data.link_imagen = elem.link_imagen;
            GameObject itemMenuBack = Instantiate(menuPhotoItem, menuPhotoItem.transform.parent);
            data.parameters = "{}";
            itemMenuBack.name = data.id;
            itemMenuBack.SetActive(true);
            itemMenuBack.GetComponentInChildren<Text>().text = data.nombre.ToUpper();
            itemMenuBack.GetComponent<Button>().onClick.AddListener(() => { cargarProductoDesdeUrl(JsonUtility.FromJson<Elemento3d>(JsonUtility.ToJson(data))); });
            // Product thumbnails are cached on disk under "producto" + id.
            StartCoroutine(loadImageFromUrl(data.link_imagen, itemMenuBack.transform.GetChild(3).GetComponent<Image>(), "producto" + data.id));
            itemMenuBack.tag = "btn_dynamic";
            
            photoButtons.Add(itemMenuBack);
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Two or more characters filter the last product list; anything shorter shows the full list.
    /// The running list coroutine is stopped first in both cases.
    /// </summary>
    public void searchMenufoto(string value)
    {
        Debug.Log(value);
        if (value.Length >= 2 && lastMenuLoaded!=null)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            coroutine = cargarMenuFotos(lastMenuLoaded, value.ToLower());
            StartCoroutine(coroutine);
        }
        else
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            coroutine = cargarMenuFotos(lastMenuLoaded, "");
            StartCoroutine(coroutine);
        }

    }

    /// <summary>
    /// Stops the product-list coroutine so a closed panel is not filled further.
    /// </summary>
    public void stopLoadingCoroutineMenu()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
    }

    public void cargarProductoDesdeUrl(Elemento3d producto, ModelConfig locations=null)
    {
        isScene = false;
        elementoCargado = producto;
        
        Debug.Log(JsonUtility.ToJson(producto));
        string url = PlayerPrefs.GetString("URL") + "/app_data/" + PlayerPrefs.GetInt("id_empresa").ToString() + "/" + producto.id;
        Debug.Log(url);
        menuCatalogue.SetActive(false);
        menuPhotoCatalogue.SetActive(false);
        loadingController.showLoader(false);
        // A running product list is stopped, so it does not keep adding buttons while the model
        // loads.
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        var requestHelper = new RequestHelper
        {
            Uri = url,
            Method = "GET",
            Headers = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " +  PlayerPrefs.GetString("api_token") }
                }, 
            Timeout=60, 
            EnableDebug = true
        };
        RestClient.Request(requestHelper).Then(response =>
        {
            Debug.Log(response.StatusCode);
            Debug.Log(response.Text);

            var N = JSON.Parse(response.Text);
            Debug.Log(N["data"]);

            Elemento3d serverElement = JsonUtility.FromJson<Elemento3d>(N["data"].ToString());
            producto.materiales = serverElement.materiales;
            producto.categoria = serverElement.categoria;
            producto.categoria_id = serverElement.categoria_id;
            producto.link_assets = serverElement.link_assets;
            producto.link_assets_mat = serverElement.link_assets_mat;
            producto.config = serverElement.config;
            if (serverElement.link_assets_alt != null && serverElement.link_assets_alt != "")
            {
                producto.link_assets = serverElement.link_assets_alt;
            }
            elementoCargado = producto;
            Debug.Log(producto);
            Debug.Log(producto.link_assets);
            if (producto.link_assets != null)
            {
                if (producto.link_assets.Contains("prefab://"))
                {
                    Debug.Log("okokokokokokok");
                    GameObject instancedModel = Instantiate(Resources.Load("Prefabs/" + producto.link_assets.Replace("prefab://", ""))) as GameObject;
                    Debug.Log(elementoCargado.GetHashCode());
                    if (instancedModel != null)
                    {
                        // Prefabs go straight to processNewModel with the caller's slot
                        // configuration; the glb and scene coroutines hide the loader themselves.
                        processNewModel(instancedModel,elementoCargado, locations);
                        loadingController.hideLoader();
                    }
                }
                else if (!producto.link_assets.Contains("scene://"))
                {
                    if (producto.link_assets.Contains(".glb"))
                    {
                        StartCoroutine(loadGlbFromUrl(producto, false,locations));
                    }
                    else
                    {
                        if (producto.link_assets != null && producto.link_assets != "" && !producto.link_assets.Contains("dummy-image.jpg"))
                        {
                            StartCoroutine(loadSceneFromUrl(producto));
                        }
                    }
                }
            }
        })
        .Catch(err => {
            // A failed request hides the loaders and tells the user to restart; producto keeps the
            // data it had before.
            loadingController.hideLoader();
            Debug.Log("HUBO ERROR");
            Debug.Log(notification.name);
            notification.showNotification("Error de Usuario", "Error de carga, reiniciar aplicacion");
            GameObject.Find("LoadingPanelFILES").SetActive(false);
            Debug.Log(err.Message);
        });
        // Logged before the response arrives, since the request only completes later.
        Debug.Log("DESPUES");
    }

    /// <summary>
    /// FormD splits accented letters into a base letter plus combining marks. The marks are dropped
    /// and the rest is recomposed, so "Campaña" becomes "Campana".
    /// </summary>
    private static string RemoveDiacritics(string text)
    {
        string normalizedString = text.Normalize(NormalizationForm.FormD);
        StringBuilder stringBuilder = new StringBuilder(normalizedString.Length);

        for (int i = 0; i < normalizedString.Length; i++)
        {
            char c = normalizedString[i];
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                stringBuilder.Append(c);
        }

        return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Caches the glb under persistentDataPath as id + "_" + the decoded file name without accents.
    /// It downloads when the file is missing or forceReload is set, imports with GLTFUtility, wraps
    /// the result in a new parent and hands that to processNewModel. A missing file after the
    /// download shows an error.
    /// </summary>
    public IEnumerator loadGlbFromUrl(Elemento3d producto, bool forceReload = false, ModelConfig locations = null)
    {
        string url = producto.link_assets;
        string identificador = producto.id;
        loadingController.showLoader(false);//Extraer Hasta que quede cargado el modelo
        bool hideLoader = true;
        string[] links = url.Split('/');
        // The last URL segment is URL-decoded and stripped of accents; id "42" and a segment
        // "Carpa%20A%C3%B1o.glb" give "42_Carpa Ano.glb".
        string filePath = Application.persistentDataPath + "/" + identificador + "_" + RemoveDiacritics(WWW.UnEscapeURL(links[links.Length -1]));
        Debug.Log(filePath);
        int fileLength = 0;
        var fileExists = (System.IO.File.Exists(filePath));
        Debug.Log(fileExists);
        Debug.Log(forceReload);
        if (fileExists)
        {
            var currentFileBytes = System.IO.File.ReadAllBytes(filePath);
            fileLength = currentFileBytes.Length;
        }
        if (!fileExists || forceReload)
        {
            // One frame passes before the request starts, so the loader can draw.
            yield return null;
            UnityWebRequest www = UnityWebRequest.Get(url);
            www.timeout = 60;
            www.SendWebRequest();
            string msj = lang.translate("Descargando") + "... ";
            loadingController.updateMsj(msj);
            
            // Progress is polled every 0.01 seconds and shown as a rounded percentage, for example
            // 0.456 as "46%".
            while (!www.isDone)
            {
                Debug.Log(www.downloadProgress);
                loadingController.updateProgress(Mathf.Round(www.downloadProgress * 100).ToString() + "%");
                yield return new WaitForSeconds(0.01f);
            }
            if (www.downloadHandler.data != null)
            {
                if (www.result == UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.GetResponseHeader("Content-Length"));
                    // The cache is rewritten only when the download's length differs from the
                    // cached file, and fileLength is 0 when there was none.
                    if (www.downloadHandler.data.Length != fileLength)
                    { 
                        System.IO.File.WriteAllBytes(filePath, www.downloadHandler.data);
                        Debug.Log("Writing Success");
                    }
                }
            }
            www.Dispose();
        }
        Debug.Log(filePath);
        if (System.IO.File.Exists(filePath))
        {
            AnimationClip[] clips;
            var importedObject = Importer.LoadFromFile(filePath, new ImportSettings(), out clips);
            // The first clip is marked legacy so the legacy Animation component can play it; it
            // then loops.
            if (clips.Length > 0)
            {
                var animation = importedObject.AddComponent<Animation>();
                clips[0].legacy = true;
                animation.AddClip(clips[0], clips[0].name);
                animation.wrapMode = WrapMode.Loop;
                animation.Play(clips[0].name);
            }
            // The wrapper is what becomes the model, so the importer's root keeps its own local
            // transform inside it.
            GameObject newParent = new GameObject();
            importedObject.transform.SetParent(newParent.transform, false);
            Debug.Log("Finished importing " + importedObject.name);
            foreach (MeshRenderer mr in importedObject.GetComponentsInChildren<MeshRenderer>())
            {
                // Every renderer whose name lacks "aluminio" gets metallic 0.
                if (!mr.name.Contains("aluminio"))
                {
                    mr.material.SetFloat("_Metallic", 0.0f);
                }
            }
            if (newParent != null)
            {
                processNewModel(newParent, producto, locations);
            }   
        }
        else {
            notification.showNotification("ERROR","No se pudo cargar el modelo");
        }
        if (hideLoader)
        {
            loadingController.hideLoader();
        }
    }

    /// <summary>
    /// Downloads an assets bundle and a scene bundle with the "_windows" suffix and opens the
    /// bundle's first scene in Single mode. The assets URL is link_assets_mat + suffix, or
    /// link_assets + "_assets" + suffix when that is empty. The scene continues in
    /// OnLevelWasLoaded.
    /// </summary>
    IEnumerator loadSceneFromUrl(Elemento3d producto)
    {
        string sceneURL = producto.link_assets;
        string materialesURL = producto.link_assets_mat;
        loadingController.showLoader(false); //Extraer Hasta que quede cargado el modelo
        if (sceneURL != "" && sceneURL != null)
        {
            string plataforma = "_windows";
            if (assetBundleAsset != null)
            {
                assetBundleAsset.Unload(false);
            }
            if (assetBundle != null)
            {
                assetBundle.Unload(false);
            }
            string url_assets = "";
            if (materialesURL != null && materialesURL != "")
            {
                url_assets = materialesURL + plataforma;
            }
            else
            {
                url_assets = sceneURL + "_assets" + plataforma;
            }
            Debug.Log(url_assets);
            // With a fixed version of 1, a URL already cached is served from the cache instead of
            // downloaded again.
            WWW bundleWWWAsset = WWW.LoadFromCacheOrDownload(url_assets, 1);
            yield return bundleWWWAsset;

            // A missing assets bundle only prints a message; loading goes on without it.
            if (!string.IsNullOrEmpty(bundleWWWAsset.error))
                print("no tiene assets");

            try
            {
                assetBundleAsset = bundleWWWAsset.assetBundle;
            }
            catch (Exception e)
            {
                assetBundleAsset = null;
            }
        
            WWW bundleWWW = WWW.LoadFromCacheOrDownload(sceneURL + plataforma, 1);
            yield return bundleWWW;
            assetBundle = bundleWWW.assetBundle;
            bundleWWWAsset.Dispose();
            bundleWWW.Dispose();
            
            print("url:" + sceneURL + plataforma);

            // The scene opens when its own bundle loaded; the assets bundle is optional.
            if (assetBundle != null)
            {
                if (assetBundle.isStreamedSceneAssetBundle)
                {
                    var scenePaths = assetBundle.GetAllScenePaths();

                    String sceneName = Path.GetFileNameWithoutExtension(scenePaths[0]);
                    loadingController.hideLoader();
                    // The product is queued just before LoadScene, so OnLevelWasLoaded pairs this
                    // scene with it by position in modelsInProyect.
                    modelsInProyect.Add(producto);
                    SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
                }
                else {
                    loadingController.hideLoader();
                }
            }
            else {
                loadingController.hideLoader();
            }
        }
        else
        {
            loadingController.hideLoader();
        }
        loadingController.hideLoader();
    }

    /// <summary>
    /// Reads an image file into a sprite with a centred pivot. An empty path or a missing file
    /// gives null.
    /// </summary>
    private Sprite LoadSprite(string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        if (System.IO.File.Exists(path))
        {
            var bytes = System.IO.File.ReadAllBytes(path);
            var texture = new Texture2D(1, 1);
            texture.LoadImage(bytes);
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        return null;
    }

    /// <summary>
    /// Same as LoadSprite but returns the texture; the 1x1 size is replaced by LoadImage.
    /// </summary>
    public Texture2D LoadTexture(string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        if (System.IO.File.Exists(path))
        {
            var bytes = System.IO.File.ReadAllBytes(path);
            var texture = new Texture2D(1, 1);
            texture.LoadImage(bytes);
            return texture;
        }
        return null;
    }
    /// <summary>
    /// Puts mat's image on objeto's renderer, using a cached file named identificador + "_" + last
    /// URL segment when possible. A cached texture smaller than 100 pixels on either side is
    /// downloaded again; for example, a 64x512 file is downloaded and overwrites the cache.
    /// Downloads time out after 20 seconds.
    /// </summary>
    public IEnumerator loadTextureFromUrl(Material_Item mat , GameObject objeto, string identificador)
    {
        Debug.Log("load text");
        string[] links = mat.image_url.Split('/');
        Debug.Log(links[links.Length - 1]);
        bool loadImage = false;
        if ((System.IO.File.Exists(Application.persistentDataPath + "/" + identificador + "_" +links[links.Length - 1])))
        {
            var texture = LoadTexture(Application.persistentDataPath + "/" + identificador + "_" + links[links.Length - 1]);
            Debug.Log(texture.height);
            Debug.Log(texture.width);

            //Añadido para las velas
            if (texture.height < 100 || texture.width<100){
                loadImage = false;
            }
            else
            {
                loadImage = true;
                // renderer.material returns this renderer's own material instance, and that
                // instance is put back if setting the texture throws.
                Material currentMat = objeto.GetComponent<Renderer>().material;
                try
                {
                    objeto.GetComponent<Renderer>().material.mainTexture = texture;
                    // The colour goes to white only for shaders with _Color, so the texture shows
                    // without a tint.
                    if (currentMat.HasProperty("_Color"))
                    {
                        objeto.GetComponent<Renderer>().material.color = Color.white;
                    }
                }
                catch (Exception e)
                {
                    objeto.GetComponent<Renderer>().material = currentMat;
                }
            }
            
        }
        if (!loadImage)
        {
            UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(mat.image_url);
            uwr.timeout = 20;
            DownloadHandler handle = uwr.downloadHandler;
            yield return uwr.SendWebRequest();
            if (uwr.result != UnityWebRequest.Result.Success)
            {
                // A failed download leaves the renderer as it was and notifies the user.
                Debug.Log(uwr.error);
                loadingController.hideLoader();
                notification.showNotification("Error", "No fue posible descargar la textura, intenta nuevamente");
            }
            else
            {
                System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + identificador + "_" + links[links.Length - 1], handle.data);

                objeto.GetComponent<Renderer>().material.mainTexture = DownloadHandlerTexture.GetContent(uwr);
                objeto.GetComponent<Renderer>().material.color = Color.white;
            }
            uwr.Dispose();
        }
        yield return null;

    }
    /// <summary>
    /// Puts a thumbnail on img, using the cached file when it is at least 100 pixels wide. The
    /// starting sprite has a 0x0 texture, so a missing cache also takes the download path. A failed
    /// download falls back to a white sprite from Resources.
    /// </summary>
    public IEnumerator loadImageFromUrl(string url, Image img, string identificador)
    {
        string[] links = url.Split('/');
        Debug.Log(links[links.Length - 1]);
        Sprite soloSprite = Sprite.Create(new Texture2D(0, 0), new Rect(0, 0, 0, 0), new Vector2(.5f, .5f));
        if ((System.IO.File.Exists(Application.persistentDataPath + "/" + identificador + "_" + links[links.Length - 1])))
        {
            soloSprite = LoadSprite(Application.persistentDataPath + "/" + identificador + "_" + links[links.Length - 1]);
        }
        Debug.Log(soloSprite.texture.width);
        if (soloSprite.texture.width < 100)
        {
            Debug.Log("DOWNLOADING IMAGE");
            UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url);
            DownloadHandler handle = uwr.downloadHandler;
            yield return uwr.SendWebRequest();
            string msj = lang.translate("Descargando")+"... ";
            loadingController.updateMsj(msj);
            while (!uwr.isDone)
            {
                Debug.Log(uwr.downloadProgress);
                loadingController.updateProgress(Mathf.Round(uwr.downloadProgress * 100).ToString() + "%");
                yield return new WaitForSeconds(0.01f);
            }
            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(uwr.error);
                soloSprite = Resources.Load<Sprite>("lona/blanco");
            }
            else
            {
                System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + identificador + "_" + links[links.Length - 1], handle.data);
                Debug.Log("Writing Success");

                Texture2D loadTexture = DownloadHandlerTexture.GetContent(uwr);
                // Downloaded sprites use a bottom-left pivot, while cached ones from LoadSprite
                // use a centred pivot.
                soloSprite = Sprite.Create(loadTexture, new Rect(0.0f, 0.0f, loadTexture.width, loadTexture.height), new Vector2(0, 0));
            }
            uwr.Dispose();
        }
        // The colour goes to white so the sprite shows untinted.
        img.sprite = soloSprite;
        img.color = Color.white;

    }


    /// <summary>
    /// Raycasts every EventSystem raycaster at the mouse position; any hit counts as being over the
    /// UI.
    /// </summary>
    private bool IsPointerOverUIObject()
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    /// <summary>
    /// Returns the nearest object tagged "Player" from child upwards. A root object returns null
    /// before its tag is checked, so a tagged root is never found.
    /// </summary>
    private GameObject searchPlayerParent(GameObject child)
    {
        if (child.transform.root == child.transform) { //If is the root
            return null;
        }
        if (child.transform.tag == "Player") //if the player was finded
        {
            return child;
        }
        else
        {
            return searchPlayerParent(child.transform.parent.gameObject);
        }
    }

    /// <summary>
    /// Unity reports the Android back button as Escape too, so both open the exit prompt.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            exitNotification.showNotification("Salir", "Deseas salir?");
        }
    }

    /// <summary>
    /// Replaces every material slot whose lowercased name contains nameOriginalMaterial with the
    /// Resources material toMaterialName. The argument is not lowercased, so only a lowercase
    /// search text can match.
    /// </summary>
    public void updateMaterial(GameObject objectToChange, string nameOriginalMaterial, string toMaterialName)
    {
        Renderer[] renderers = objectToChange.GetComponentsInChildren<Renderer>();
        foreach (Renderer childRenderer in renderers)
        {
            bool needChange = false;
            // Slots that do not match keep their current material.
            Material[] mats = childRenderer.materials;
            // materials returns instance copies, so the array is assigned back only when a slot
            // changed.
            for (int i = 0; i < childRenderer.materials.Length; i++)
            {
                if (childRenderer.materials[i].name.ToLower().Contains(nameOriginalMaterial))
                {
                    needChange = true;
                    mats[i] = Resources.Load(toMaterialName, typeof(Material)) as Material;
                }
            }
            if (needChange)
            {
                childRenderer.materials = mats;
            }
        }
    }

    /// <summary>
    /// Opens the product list for category ref2 so the next product fills the slot config named
    /// ref1 in mc.modelConfigs. Find gives null when no config has that name, and processNewModel
    /// then falls back to the default configuration. The options and catalogue panels close.
    /// </summary>
    public void accionMenuFotoUbicacion(string ref1, string ref2, ModelController mc)
    {
        Debug.Log(ref1);
        Debug.Log(ref2);
        ModelConfig slotConfig = mc.modelConfigs.Find(e => e.name == ref1);
            locateOnce = true;
            locations = slotConfig;
            Navegacion menu = new Navegacion();
            menu.ref1 = ref1;
            menu.ref2 = ref2;
            menuPhotoCatalogue.SetActive(true);
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            coroutine = cargarMenuFotos(menu);
            StartCoroutine(coroutine);
            optionsModel.gameObject.SetActive(false);
        menuCatalogue.SetActive(false);

    }


    /// <summary>
    /// Goes back one menu. With an empty history it shows the root catalogue. Otherwise it reopens
    /// the previous menu, which accionMenuDinamico pushes again, and removes the duplicate. Tracing
    /// [A, B, C]: C is removed, B is reopened giving [A, B, B], and the final Remove takes out the
    /// first B, leaving [A, B].
    /// </summary>
    public void volverMenu()
    {
        Debug.Log(menu_navigation.Count);
        if (menu_navigation.Count>0)
        {
           // List.Remove removes the first entry equal to the argument.
           menu_navigation.Remove(menu_navigation.Last());
        }
        Debug.Log(menu_navigation.Count);
        if (menu_navigation.Count == 0)
        {
            menuPhotoCatalogue.SetActive(false);
            menuCatalogue.SetActive(true);
            Debug.Log("cargar menu base");
            loadMenu(0);
        }
        else
        {
            Navegacion latestMenu = menu_navigation.Last();
            Debug.Log(latestMenu.nombre);
            Debug.Log(latestMenu.accion);
            Debug.Log(latestMenu.id);
            accionMenuDinamico(latestMenu);
            menu_navigation.Remove(menu_navigation.Last());
        }
    }
    /// <summary>
    /// Pushes the menu onto the history and acts on its accion. "menu_confoto" lists products of
    /// category ref2. "menu_fixed" opens the tent size panel for category ref1, with widths from
    /// ref2 and heights from ref3 split on ';' ("3;4.5;6" gives three options). "menu_texto" opens
    /// the submenu whose parent id is ref1.
    /// </summary>
    public void accionMenuDinamico(Navegacion menu)
    {
        menu_navigation.Add(menu);
        Debug.Log("ADICIONADO");
        Debug.Log(menu.nombre);
        Debug.Log(menu.accion);
        Debug.Log(menu.id);
        if (menu.accion == "menu_confoto")
        {
            menuPhotoCatalogue.SetActive(true);
            menuCatalogue.SetActive(false);
            coroutine = cargarMenuFotos(menu);
            StartCoroutine(coroutine);
        }
        else if (menu.accion == "menu_fixed")
        {
            // One menu id gets labels with units; every other id gets bare labels.
            if (menu.id == 37)
            {
                txt_height.text = "HEIGHT: (m)";
                txt_width.text = "WIDTH: (m)";
            }
            else
            {
                txt_height.text = "HEIGHT:";
                txt_width.text = "WIDTH:";
            }
            
            widthSelect.ClearOptions();
            widthSelect.AddOptions(menu.ref2.Split(';').ToList());
            widthSelect.value = 0;
            categoriaSelected = menu.ref1;
            heightSelect.ClearOptions();
            heightSelect.AddOptions(menu.ref3.Split(';').ToList());
            heightSelect.value = 0;
            sizePanel.SetActive(true);
        }

        // The catalogue is hidden for every action and shown again only for a submenu.
        menuCatalogue.SetActive(false);
        if (menu.accion == "menu_texto")
        {
            menuCatalogue.SetActive(true);
            menuPhotoCatalogue.SetActive(false);
            // ref1 must hold an integer parent id, since int.Parse throws on other text.
            loadMenu(int.Parse(menu.ref1));
        }
    }
    /// <summary>
    /// Part buttons made by loadTentSettings, destroyed when the list is rebuilt.
    /// </summary>
    List<GameObject> buttons = new List<GameObject>();
    /// <summary>
    /// Ends tent assembly: the group's slot configs are dropped, its controller is re-initialised
    /// with its element, and its options panel opens. tentGroup becomes null so processNewModel
    /// stops attaching parts.
    /// </summary>
    public void closeTentGroup()
    {
        if (tentGroup != null)
        {
            tentGroup.GetComponent<ModelController>().modelConfigs = null;
            tentGroup.GetComponent<ModelController>().init(tentGroup.GetComponent<ModelController>().elemento);
            openModelOptions(tentGroup.GetComponent<ModelController>());
            tentGroup = null;
            tentButton.transform.parent.gameObject.SetActive(false);
        }
    }
    public GameObject tentButton;
    /// <summary>
    /// While non-null, a tent is being assembled and processNewModel treats each new model as a
    /// part of it.
    /// </summary>
    public GameObject tentGroup;
    public GameObject sizePanel;

    public Dropdown widthSelect;
    public Dropdown heightSelect;
    string categoriaSelected;
    public Text txt_width, txt_height;
    public NotificationController exitNotification;

    /// <summary>
    /// Starts tent assembly. An empty group named after the selected category is created under
    /// modelsGroup and tagged Player, with a tent ModelController. Its element takes id, config and
    /// materials from the catalogue item named category + " [MAIN]", so the category "Frame" looks
    /// for "Frame [MAIN]". Then the part buttons for the chosen width are listed.
    /// </summary>
    public void setTentSize() {
        sizePanel.SetActive(false);
        tentGroup = new GameObject();
        tentGroup.transform.parent = modelsGroup.transform;
        tentGroup.name = categoriaSelected;
        tentGroup.tag = "Player";
        ModelController mc = tentGroup.AddComponent<ModelController>();
        mc.isTent = true;
        Elemento3d element = new Elemento3d();
        // The width text must parse as a number in the current culture; the parts filter below
        // takes the same width.
        element.ancho =  float.Parse(widthSelect.options[widthSelect.value].text);
        // When several items match the main name, the last one's data wins.
        element.categoria = categoriaSelected;
        Debug.Log(element.categoria);
        foreach (Elemento3d mainItem in main_product_list.items.Where(el => el.nombre == categoriaSelected+" [MAIN]")){
            Debug.Log(mainItem.nombre);
            element.id = mainItem.id;
            element.config = mainItem.config;
            element.materiales = new List<Material_Item>(mainItem.materiales);
            Material_Item matItem = new Material_Item();
            matItem.id = "1";
            // An extra material with id "1" is added to the tent's own copy of the list.
            element.materiales.Add(matItem);
            element.nombre = mainItem.categoria;
            
        }
        
        //Obtiene los materiales del top de las carpas
        string url = PlayerPrefs.GetString("URL") + "/app_data/" + PlayerPrefs.GetInt("id_empresa").ToString() + "/" + element.id;

        Debug.Log(url);
        loadingController.showLoader(false);
        var requestHelper = new RequestHelper
        {
            Uri = url,
            Method = "GET",
            Headers = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " +  PlayerPrefs.GetString("api_token") }
                },
            EnableDebug = true
        };
        RestClient.Request(requestHelper).Then(response =>
        {
            Debug.Log(response.StatusCode);
            Debug.Log(response.Text);

            var N = JSON.Parse(response.Text);
            Debug.Log(N["data"]);

            Elemento3d serverElement = JsonUtility.FromJson<Elemento3d>(N["data"].ToString());
            // This replaces the tent's material list when the response arrives, after mc.init has
            // already run with the copied list.
            element.materiales = serverElement.materiales;
            loadingController.hideLoader(); 
        });

        mc.init(element);
        // A new group sits at the origin, so it moves under the camera in X and Z.
        if (tentGroup.transform.position == Vector3.zero)
        {
            tentGroup.transform.position = new Vector3(cameraController.currentCamera.transform.position.x, tentGroup.transform.position.y, cameraController.currentCamera.transform.position.z);
        }
        // The group follows the current display mode through isOutlined.
        mc.isOutlined = !mode3d;
        loadTentSettings(categoriaSelected, element.ancho, 0);
        tentButton.transform.parent.gameObject.SetActive(true);
    }
    /// <summary>
    /// Lists the parts of a category sorted by name, keeping only those whose width and height
    /// equal the given values; a zero skips that filter. setTentSize passes height 0, so parts of
    /// every height show. Each button loads a copy of its part through cargarProductoDesdeUrl.
    /// </summary>
    public void loadTentSettings(string categoria , float ancho, int alto)
    {
        Debug.Log(categoria);
        Debug.Log(ancho);
        Debug.Log(alto);
        foreach (GameObject gmo in buttons)
        {
            Destroy(gmo);
        }
        buttons.Clear();
            var busqueda = main_product_list.items.Where(element => element.categoria == categoria);
        busqueda = busqueda.OrderBy(e => e.nombre).ToList();
        // Widths are compared as exact floats, so a dropdown text "4.5" matches only parts stored
        // with width 4.5.
        if (ancho!=0) {
            busqueda = busqueda.Where(element => element.ancho == ancho);
        }
        if (alto != 0)
        {
            busqueda = busqueda.Where(element => element.alto == alto);
        }
            foreach (Elemento3d item in busqueda)
            {
                GameObject actual = Instantiate(tentButton);
                actual.SetActive(true);
                actual.name = item.nombre;
                actual.GetComponentInChildren<Text>().text = item.nombre.ToUpper();
                actual.tag = "btn_dynamic";
                // The button is cloned unparented and then moved next to the template, so its
                // scale is set back to one.
                actual.transform.parent = tentButton.transform.parent;
                actual.transform.localScale = Vector3.one;
                actual.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // item is the foreach variable, captured per iteration, so each button
                        // loads its own part, each click a copy of its catalogue entry.
                        cargarProductoDesdeUrl(JsonUtility.FromJson<Elemento3d>(JsonUtility.ToJson(item)));
                    }
                );
                buttons.Add(actual);
            }
        
    }

}
