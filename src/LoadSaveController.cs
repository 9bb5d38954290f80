/*
 * Saves the objects under mainGameObject to Easy Save (ES3) files and loads them back, in one of
 * two formats. A .es3 save stores the hierarchy plus per-renderer materials, box colliders and
 * tent meshes under "id::name" keys. A .3dl save stores a clone of the hierarchy, with background
 * images written as separate JPGs. Saving picks the format from Config.ES3_SAVE, and the project
 * list picks the loader from the file extension. Loading restores boundary size and wall materials
 * unless insertIntoCurrentProject is set, asks main to download linked assets, and polls
 * main.bulkLoad until it empties or a timeout runs out. savingRoutine lets the LoadingController
 * cancel event stop a running save or .es3 load, while cancelALL stops everything and clears the
 * models.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Siccity.GLTFUtility;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json.Serialization;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

public class LoadSaveController : MonoBehaviour
{
    /// <summary>
    /// List entries cloned by loadProjects. Each rebuild destroys them and clears the list, so
    /// entries never pile up.
    /// </summary>
    private List<GameObject> botones = new List<GameObject>();
    /// <summary>
    /// Keys already written during the current .es3 save. saveModel checks it before each write, so
    /// a key shared by several models (same elemento.id and renderer name) is stored only once, and
    /// the first model wins. savingSceneEs3 resets it at the start of every save.
    /// </summary>
    private Dictionary<string, int> keywords = new Dictionary<string, int>();
    /// <summary>
    /// link_assets strings already saved in the current .es3 save, so each distinct link gets a
    /// single ES3 entry keyed by the link text itself.
    /// </summary>
    private List<string> savedGLB = new List<string>();


    public InputField projectName;
    public GameObject projetPanel;
    public GameObject projectsPanel;
    public GameObject mainGameObject;
    public GameObject loadingPanelFiles;
    public GameObject cancelALLButton;
    public LoadingController loadingPanel;
    public GameObject generalUi;
    public NotificationController notification;
    public GameObject homePanel;
    public MainController main;
    public GameObject boundaries;
    public GameObject boundariesMaterials;
    public CameraController camController;


    /// <summary>
    /// When true, loading leaves the current projectId, boundary scale and wall materials alone and
    /// only adds the saved models to the scene.
    /// </summary>
    public bool insertIntoCurrentProject;


    public void setInsertIntoCurrentProject(bool insert)
    {
        insertIntoCurrentProject = insert;
    }

    /// <summary>
    /// Root object created by loadingScene, kept here so cancelALL can destroy a half-loaded
    /// project.
    /// </summary>
    public GameObject maincapa;
    /// <summary>
    /// StopAllCoroutines stops only coroutines started on this component. That covers the save and
    /// load coroutines and their per-model helpers, but not work running on main, which
    /// main.stopAll handles first.
    /// </summary>
    public void cancelALL()
    {
        if (maincapa != null)
        {
            Destroy(maincapa);
        }
        main.stopAll();
        StopAllCoroutines();
        loadingPanelFiles.SetActive(false);
        cancelALLButton.SetActive(false);
        main.clearAllModels();
        loadingPanel.hideLoader();
    }

    /// <summary>
    /// Holds the coroutine started by saveProject or loadProjectEs, so canceled can stop it. The
    /// .3dl load started by loadProject is not stored here.
    /// </summary>
    Coroutine savingRoutine;



    /// <summary>
    /// LoadingController.onCanceled is static, so the matching unsubscribe in OnDisable keeps it
    /// from calling a disabled or destroyed instance.
    /// </summary>
    void OnEnable()
    {
        LoadingController.onCanceled += canceled;
    }

    void canceled()
    {
        if (savingRoutine != null)
        {
            StopCoroutine(savingRoutine);
            savingRoutine = null;
        }
    }
    void OnDisable()
    {
        LoadingController.onCanceled -= canceled;
    }

    /// <summary>
    /// An empty name shows an error and saves nothing. A .es3 name gets a space and a
    /// month-day-year stamp appended, so saving under the same name on a later day produces a
    /// separate file name, while the same day reuses it.
    /// </summary>
    public void saveProject()
    {
        if (projectName.text != "")
        {
            loadingPanel.showLoader(true);
            if (Config.ES3_SAVE) {
                savingRoutine = StartCoroutine(savingSceneEs3(projectName.text + " " + DateTime.Now.ToString("MM-dd-yy")));
            }
            else {
                savingRoutine = StartCoroutine(savingScene(projectName.text));
            }
            

        }
        else
        {
            main.notification.showNotification("Error", "Debe indicar un nombre para guardar");
        }
    }

    /// <summary>
    /// saveModel yields only once, at its very end, so all of its ES3.Save calls run inside
    /// StartCoroutine. Waiting on the list afterwards only makes sure every model is finished
    /// before the boundaries are saved and the file is stored.
    /// </summary>
    IEnumerator savingSceneEs3(string file)
    {
        List<Coroutine> cor = new List<Coroutine>(); 
        keywords = new Dictionary<string, int>();
        ES3Settings settings = new ES3Settings(ES3.Location.Cache);
        settings.path = file + ".es3";
        // The whole root is saved first under "Models". The per-model material, collider and mesh
        // entries that follow sit beside it under their own keys.
        ES3.Save("Models", mainGameObject, settings);

        var allModels = mainGameObject.GetComponentsInChildren<ModelController>();
        savedGLB = new List<string>();
        foreach (ModelController model in allModels) {
            cor.Add(StartCoroutine(saveModel(model, settings)));
        }
        foreach (Coroutine c in cor)
        {
            yield return c;
        }
        ES3.Save("BoundariesSize", boundaries.transform.localScale, settings);
        ES3.Save("BoundariesMaterials", boundariesMaterials.GetComponent<ModelController>(), settings);


        // Saves to the Cache location stay in memory until StoreCachedFile writes them to disk.
        // loadProjects then rebuilds the list so the new file appears.
        ES3.StoreCachedFile(file + ".es3");
        notification.showNotification("Project Saved", "Saved");
        loadingPanel.hideLoader();
        loadProjects();
    }

    /// <summary>
    /// Writes the keys that loadModel reads back: "id::boxcollider", "id::rendererName" for
    /// material arrays, and "id::rendererName::mesh" for renderers nested in tents. For example,
    /// elemento.id "42" with a renderer named "Seat" stores its materials under "42::Seat".
    /// </summary>
    IEnumerator saveModel(ModelController model, ES3Settings settings) {
        var children = model.GetComponentsInChildren<Renderer>();
        // The collider is saved only if the model actually has a BoxCollider, and keywords records
        // the key so the same id is not written twice.
        if (!keywords.ContainsKey(model.elemento.id + "::boxcollider"))
        {
            BoxCollider boxCollider = model.gameObject.GetComponent<BoxCollider>();
            if (boxCollider != null)
            {
                ES3.Save(model.elemento.id + "::boxcollider", boxCollider, settings);
                keywords.Add(model.elemento.id + "::boxcollider", 1);
            }
        }
        foreach (Renderer item in children)
        {
            Debug.Log(item.name);
            if (!keywords.ContainsKey(model.elemento.id + "::" + item.name))
            {
                ES3.Save(model.elemento.id + "::" + item.name, item.materials, settings);
                keywords.Add(model.elemento.id + "::" + item.name, 1);
            }
        }
        // Models linked to a .glb asset, or to a measure or label anchor, are saved whole under
        // the link text. loadModel later sends these same kinds of links back to main for
        // download.
        if (model.elemento != null && model.elemento.link_assets != null) {
            Debug.Log(model.name);
            if (model.elemento.link_assets.Contains(".glb") || model.elemento.link_assets.Contains("Anchor/measure") || model.elemento.link_assets.Contains("Anchor/label"))
            {
                if (savedGLB.Contains(model.elemento.link_assets) == false) {
                    savedGLB.Add(model.elemento.link_assets);
                    ES3.Save(model.elemento.link_assets, model, settings);
                }
            }
        }
        // For tents, GetComponentsInChildren also returns the tent itself, so the meshes of its
        // own renderers and of every nested model are saved. Models whose id is null are skipped.
        if (model.isTent)
        {
            var childModels = model.GetComponentsInChildren<ModelController>();
            foreach (ModelController modelController in childModels)
            {
                Debug.Log(modelController.elemento.id);
                var renderers = modelController.GetComponentsInChildren<Renderer>();
                foreach(Renderer childrenRenderer in renderers)
                {
                    if (modelController.elemento.id != null)
                    {
                        MeshFilter mf = childrenRenderer.gameObject.GetComponent<MeshFilter>();
                        if (!keywords.ContainsKey(modelController.elemento.id + "::" + childrenRenderer.name + "::mesh"))
                        {
                            ES3.Save(modelController.elemento.id + "::" + childrenRenderer.name + "::mesh", mf.sharedMesh, settings);
                            keywords.Add(modelController.elemento.id + "::" + childrenRenderer.name + "::mesh", 1);
                        }
                    }
                }
            }
        }
        // The single yield makes this a coroutine the caller can wait on. All of the work above
        // has already run by this point.
        yield return null;
    }

    /// <summary>
    /// The .3dl path saves a clone, so the rewrites of elemento below don't touch the live scene
    /// objects. The clone is made, written and destroyed within one frame, so a cancelled save
    /// never leaves it in the scene.
    /// </summary>
    IEnumerator savingScene(string file)
    {
        // The work starts on the next frame, so the loader shown by saveProject gets one frame on
        // screen before the clone is built.
        yield return null;
        var cloneMain = Instantiate(mainGameObject);
        cloneMain.name = "Models";
        if (main.imagePicked)
        {
            // Written as the project name plus "_background_.jpg". loadingScene rebuilds this same
            // name under persistentDataPath to restore the background.
            ES3.SaveImage((Texture2D)main.cameraController.photo.GetComponent<PhotoCameraController>().backgroud.gameObject.GetComponent<Renderer>().material.mainTexture, file + "_background_.jpg");
        }
        // Progress counts every transform under the clone, not only models. For example, 50 of 200
        // gives 0.25, which is shown as "25%".
        var allTransforms = cloneMain.GetComponentsInChildren<Transform>();
        int total = allTransforms.Length;
        int processed = 0;
        foreach (Transform model in allTransforms)
        {
            processed += 1;
            float progress = (float)processed / (float)total;
            loadingPanel.updateMsj(Mathf.Round(progress * 100).ToString() +"%");

            
            ModelController modelController = model.gameObject.GetComponent<ModelController>();
            // The clone's root passes this check, but the inner test skips it, so only objects
            // that carry a ModelController are rewritten.
            if (modelController != null || model.gameObject.name == cloneMain.name)
            {
                if (model.gameObject.name != cloneMain.name)
                {
                    // relatedObject points at the object's own GameObject in the clone. The second
                    // pass of loadingScene compares relatedObject with model.gameObject to pick
                    // the models whose configs need reapplying.
                    modelController.elemento.relatedObject = model.gameObject;
                    // appliedmateriales is rebuilt from the JSON string held in
                    // appliedmaterialsjson. It is null when that JSON deserializes to nothing, and
                    // the check below guards that case.
                    modelController.elemento.appliedmateriales = JsonConvert.DeserializeObject<Dictionary<string, Material_Item>>(modelController.elemento.appliedmaterialsjson);
                    if (modelController.elemento.appliedmateriales != null)
                    {
                        if (modelController.elemento.appliedmateriales.ContainsKey("BACKGROUND_IMAGE"))
                        {
                            var render = modelController.gameObject.GetComponent<Renderer>();
                            // The texture is written as a JPG named after this transform's
                            // instance ID, and image_url is pointed at that same name so the saved
                            // data refers to the file.
                            modelController.elemento.appliedmateriales["BACKGROUND_IMAGE"].image_url = modelController.gameObject.transform.GetInstanceID().ToString() + "_texture.jpg";
                            ES3.SaveImage((Texture2D)render.material.mainTexture, modelController.gameObject.transform.GetInstanceID().ToString() + "_texture.jpg");
                        }
                    }

                }
            }
        }
        ES3Settings settings = new ES3Settings(ES3.Location.Cache);
        // Member references to Unity objects are stored by reference rather than as full copies.
        settings.memberReferenceMode = ES3.ReferenceMode.ByRef;

        settings.path = file + ".3dl";
        ES3.Save("Models", cloneMain, settings);
        // The clone is written before it is destroyed. Destroy only takes effect at the end of the
        // frame.
        Destroy(cloneMain);
        ES3.Save("BoundariesSize", boundaries.transform.localScale, settings);
        ES3.Save("BoundariesMaterials", boundariesMaterials.GetComponent<ModelController>(), settings);

        var camera3D = main.cameraController.photo.GetComponent<Camera3DController>();
        // The camera orbit is saved only when positionConfig is non-zero. On load, a missing key
        // comes back as Vector3.zero and the camera is left untouched, so both sides agree.
        if (camera3D.positionConfig != Vector3.zero)
        {
            ES3.Save("3doffset", camera3D.targetOffset, settings);
            ES3.Save("3dconfig", camera3D.positionConfig, settings);
            
        }


        yield return null;
        yield return null;
        // Only here does the .3dl data leave the cache and reach disk. A save cancelled before
        // this point writes no file.
        ES3.StoreCachedFile(file + ".3dl");
        loadProjects();
        notification.showNotification("Proyecto Guardado", "Guardado");
        loadingPanel.hideLoader();
    }



    /// <summary>
    /// Every file ES3 lists becomes one entry built from the projetPanel template in the template's
    /// own parent. Child 0 of each entry is the load button and child 1 the delete button. Names
    /// containing ".3dl" load through loadingScene and those containing ".es3" through
    /// loadingSceneEs. The shown name has its extension removed.
    /// </summary>
    public void loadProjects()
    {
        var projectPaths = ES3.GetFiles();
        {
            foreach (GameObject pagina in botones)
            {
                Destroy(pagina);
            }
            botones.Clear();
            foreach (string projectPath in projectPaths)
            {
                if (projectPath.Contains(".3dl"))
                {
                    GameObject clone = Instantiate(projetPanel, projetPanel.transform.parent);
                    clone.GetComponentInChildren<Text>().text = projectPath.Replace(".3dl", "");
                    clone.SetActive(true);

                    // Each foreach iteration has its own projectPath variable, so every button
                    // keeps the path of its own entry.
                    clone.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(delegate () {
                        loadProject(projectPath);
                    });

                    clone.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate () {
                        deleteFile(projectPath);
                    });



                    botones.Add(clone);
                }
                if (projectPath.Contains(".es3"))
                {
                    GameObject clone = Instantiate(projetPanel, projetPanel.transform.parent);
                    clone.GetComponentInChildren<Text>().text = projectPath.Replace(".es3", "");
                    clone.SetActive(true);

                    clone.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(delegate () {
                        loadProjectEs(projectPath);
                    });

                    clone.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate () {
                        deleteFile(projectPath);
                    });



                    botones.Add(clone);
                }
            }
        }

    }

    /// <summary>
    /// The list is rebuilt right away so the deleted entry disappears.
    /// </summary>
    public void deleteFile(string file)
    {
        ES3.DeleteFile(file);
        loadProjects();
    }

    public void loadProject(string pathProject)
    {
        loadingPanel.showLoader(false);
        if (projectName != null)
        {
            // Fills the name field with the file name minus ".3dl", so a later save reuses the
            // same project name.
            projectName.text = pathProject.Replace(".3dl", "");
        }
        StartCoroutine(loadingScene(pathProject));
    }

    /// <summary>
    /// Walks up from the given transform, including it, and returns true at the first
    /// ModelController whose link_assets is non-empty. loadingScene passes a model's parent, so
    /// only the outermost linked model in a chain is queued for download.
    /// </summary>
    bool CheckParentHasAsset(Transform currentTransform)
    {
        while (currentTransform != null)
        {
            if (currentTransform.GetComponent<ModelController>() != null)
            {
                var controller = currentTransform.GetComponent<ModelController>();
                if (controller.elemento.link_assets != "")
                {
                    return true;
                }
            }
            // Move to the parent transform
            currentTransform = currentTransform.parent;
        }
        return false;
    }
    IEnumerator loadingScene(string file)
    {
        loadingPanelFiles.SetActive(true);
        cancelALLButton.SetActive(true);
        Debug.Log(file);
        ES3Settings settings = new ES3Settings(ES3.Location.Cache);
        settings.path = file;
        // Reads the file into the ES3 cache. Every Load below, which uses the same Cache settings,
        // reads from that copy.
        ES3.CacheFile(settings);

        //Load background
        var backgroundPath = Application.persistentDataPath + "/" + file.Replace(".3dl", "") +"_background_.jpg";
        Debug.Log(backgroundPath);
        if (File.Exists(backgroundPath))
        {
           Texture2D texture = main.LoadTexture(backgroundPath);
            Debug.Log(texture.height);
            Debug.Log(texture.width);
            var rendererBackground = main.cameraController.photo.GetComponent<PhotoCameraController>().backgroud.gameObject.GetComponent<Renderer>();
            // Reading Renderer.material gives this renderer its own material instance, so the
            // texture set below changes only this renderer. If that assignment throws, the error
            // is ignored and imagePicked is still set.
            _ = rendererBackground.material;
            try
            {
                rendererBackground.material.mainTexture = texture;
            }
            catch (System.Exception)
            {
            }
            main.imagePicked = true;
        }

        // Loading a GameObject from ES3 creates the saved hierarchy in the scene. Its root is the
        // "Models" object that the save wrote.
        var capa = ES3.Load<GameObject>("Models", settings);

        maincapa = capa;
        // Only a full load takes over the saved project's id. An insert keeps the current
        // project's id.
        if (insertIntoCurrentProject == false)
        {
            var currentProyectData = capa.GetComponent<proyectData>();
            if (currentProyectData != null)
            {
                var objectPD = mainGameObject.GetComponent<proyectData>();
                if (objectPD != null)
                {
                    objectPD.projectId = currentProyectData.projectId;
                }
            }
        }
        // Both values default to Vector3.zero when the save skipped them. x, y and z map to alpha,
        // beta and radius.
        var camera3DConfig = ES3.Load("3dconfig", Vector3.zero, settings);
        var camera3Doff = ES3.Load("3doffset", Vector3.zero, settings);
        if (camera3DConfig != Vector3.zero)
        {

            var camera3DController = main.cameraController.photo.GetComponent<Camera3DController>();
            camera3DController.targetOffset = camera3Doff;
            camera3DController.alpha = camera3DConfig.x;
            camera3DController.beta = camera3DConfig.y;
            camera3DController.radius = camera3DConfig.z;
            camera3DController.changePosition = true;

        }
        // The saved wall materials are applied only if at least one was stored. The loaded
        // ModelController is destroyed once its elemento has been handed to the live
        // boundariesMaterials component.
        if (insertIntoCurrentProject == false)
        {
            var boundariesSize = ES3.Load("BoundariesSize", Vector3.one, settings);
            var boundariesMat = ES3.Load<ModelController>("BoundariesMaterials", new ModelController(), settings);

            Debug.Log(boundariesSize);
            boundaries.transform.localScale = boundariesSize;
            if (boundariesMat != null)
            {
                if (boundariesMat.elemento.appliedmateriales.Count > 0)
                {
                    main.walls = boundariesMaterials;
                    main.configWalls(boundariesMat.elemento.id);
                    var boundariesModel = boundariesMaterials.GetComponent<ModelController>();
                    boundariesModel.elemento = boundariesMat.elemento;

                    foreach (var material in boundariesModel.elemento.appliedmateriales.Values)
                    {
                        boundariesModel.changeTextureTag(material, false);

                    }
                }
            }
            boundariesMaterials.transform.parent = boundaries.transform;

            Destroy(boundariesMat);
        }

        main.bulkLoad = new List<GameObject>();
        // First pass. Models that have a config but no asset link are initialised in place. Models
        // with a link and no linked ancestor are added to bulkLoad and their download is requested
        // from main.
        foreach (ModelController model in capa.GetComponentsInChildren<ModelController>())
        {

            if (model.elemento.config != "" && model.elemento.link_assets == "")
            {
                model.init(model.elemento);
            }
            else if (CheckParentHasAsset(model.transform.parent) == false && model.elemento.link_assets != "")
            {
                main.bulkLoad.Add(model.gameObject);

                main.cargarProductoDesdeUrl(model.elemento, null);
            }
        }


        // The loop polls every 2 seconds, up to 150 times, so it waits about 300 seconds at most.
        // After the timeout, loading goes on even if bulkLoad still holds entries.
        int timeout = 150;
        while (main.bulkLoad.Count > 0 && timeout > 0)
        {
            Debug.Log("Esperando");
            yield return new WaitForSeconds(2f);
            timeout--;
        }


        // Second pass, over tents and models whose relatedObject is not themselves, using the
        // relatedObject's modelConfigs. Configs with an empty name toggle an optional part.
        // Configs that carry an elemento queue a further download, placed by the config with the
        // matching key in main.locations.
        foreach (ModelController model in capa.GetComponentsInChildren<ModelController>())
        {
            if (model.elemento.relatedObject != model.gameObject || model.isTent == true)
            {


                if (model.elemento.relatedObject != null)
                {
                    if (model.elemento.relatedObject.GetComponent<ModelController>().modelConfigs != null)
                    {

                        if (model.isTent == true)
                        {
                            // Before a tent is re-initialised, the objects tagged "delete" that
                            // sit under it are moved under the "DeletedModels" object.
                            var deletegameObjects = GameObject.FindGameObjectsWithTag("delete");
                            foreach (var deleteELem in deletegameObjects)
                            {
                                if (main.IsParetnOf(deleteELem.transform, model.transform))
                                {
                                    deleteELem.transform.SetParent(GameObject.Find("DeletedModels").transform);
                                }
                            }
                            model.init(model.elemento);
                            main.reloadWalls(model);

                        }
                        foreach (ModelConfig mconf in model.elemento.relatedObject.GetComponent<ModelController>().modelConfigs)
                        {
                            if (mconf.name == "")
                            {
                                model.optionalEnable(mconf.status, mconf.key);
                            }

                            if (mconf.elemento != null)
                            {

                                main.locations = model.modelConfigs.Find(e => e.key == mconf.key);
                                main.bulkLoad.Add(mconf.elemento.elemento.relatedObject);
                                main.cargarProductoDesdeUrl(mconf.elemento.elemento, main.locations);
                            }
                        }

                    }
                }
            }
        }
        // Waits again, with the same cap of about 300 seconds, for the downloads queued by the
        // second pass.
        timeout = 150;
        while (main.bulkLoad.Count > 0 && timeout > 0)
        {
            Debug.Log("Esperando");
            yield return new WaitForSeconds(2f);
            timeout--;
        }
        // One locked model anywhere is enough to show the lock button. Tents get their materials
        // applied in the same pass.
        bool lockBtn = false;
        foreach (ModelController model in capa.GetComponentsInChildren<ModelController>())
        {
            lockBtn = lockBtn || model.elemento.isLocked;
            if (model.isTent)
            {
                model.applyMaterials();
            }
        }
        if (lockBtn)
        {
            main.lockBtn.SetActive(true);
        }

        // Objects still tagged "delete" are removed at once with DestroyImmediate, so the
        // reparenting below no longer sees them.
        var temps = GameObject.FindGameObjectsWithTag("delete");
        foreach (var temp in temps)
        {
            DestroyImmediate(temp);
        }
        yield return new WaitForSeconds(2f);
        // The children are collected first and moved afterwards, because reparenting while looping
        // over capa.transform would change the collection being iterated. Children named "shadow"
        // stay under the loaded root.
        var children = new List<Transform>();
        foreach (Transform c in capa.transform)
        {
            if (c.name != "shadow")
            {
                children.Add(c);
            }
        }
        foreach (Transform c in children)
        {
            Debug.Log("child" + c.name);
            c.SetParent(mainGameObject.transform);
        }


        // Resets main's placement state once the load has finished.
        main.locations = new ModelConfig();
        main.locateOnce = true;

        Debug.Log(capa.GetComponentsInChildren<Transform>().Length);
        loadingPanelFiles.SetActive(false);
        loadingPanel.hideLoader();
        homePanel.SetActive(false);
        // The view ends in top camera mode, raised to a height of 10, with pan and zoom enabled.
        camController.switchCameraState("top");
        Camera.main.transform.position = new Vector3(0, 10, 0);
        camController.controlSetEnable(true);
        camController.top.GetComponent<PanZoom>().enabled = true;

        projectsPanel.SetActive(false);
        generalUi.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Unlike loadingScene, the UI switches to the top-camera view right away while loading
    /// continues in the background. The coroutine is stored in savingRoutine so the cancel event
    /// can stop it.
    /// </summary>
    public void loadProjectEs(string pathProject)
    {

        loadingPanelFiles.SetActive(true);
        loadingPanel.showLoader(true);
        savingRoutine = StartCoroutine(loadingSceneEs(pathProject));
        homePanel.SetActive(false);
        camController.switchCameraState("top");
        Camera.main.transform.position = new Vector3(0, 10, 0);
        camController.controlSetEnable(true);
        camController.top.GetComponent<PanZoom>().enabled = true;
        generalUi.SetActive(true);


    }
    IEnumerator loadingSceneEs(string file)
    {

        Debug.Log(file);
        ES3Settings settings = new ES3Settings(ES3.Location.Cache);
        settings.path = file;
        ES3.CacheFile(settings);

        var capa = ES3.Load<GameObject>("Models", settings);

        if (insertIntoCurrentProject == false)
        {
            var boundariesSize = ES3.Load("BoundariesSize", Vector3.one, settings);
            var boundariesMat = ES3.Load<ModelController>("BoundariesMaterials", new ModelController(), settings);

            Debug.Log(boundariesSize);
            boundaries.transform.localScale = boundariesSize;
            if (boundariesMat != null)
            {
                if (boundariesMat.elemento.appliedmateriales.Count > 0)
                {
                    main.walls = boundariesMaterials;
                    main.configWalls(boundariesMat.elemento.id);
                    var boundariesModel = boundariesMaterials.GetComponent<ModelController>();
                    boundariesModel.elemento = boundariesMat.elemento;

                    foreach (var material in boundariesModel.elemento.appliedmateriales.Values)
                    {
                        boundariesModel.changeTextureTag(material, false);

                    }
                }
            }
            boundariesMaterials.transform.parent = boundaries.transform;

            Destroy(boundariesMat);
        }
        var allModels = capa.GetComponentsInChildren<ModelController>();
        main.bulkLoad = new List<GameObject>();
        List<Coroutine> cor = new List<Coroutine>();
        // Waits once the batch holds more than 5 coroutines, so at 6. Because loadModel does its
        // work before its only yield, each wait holds the loop for about a frame rather than for
        // any download.
        foreach (ModelController model in allModels) {
            cor.Add(StartCoroutine(loadModel(model, settings)));
            if ( cor.Count > 5)
            {
                foreach (Coroutine c in cor)
                {
                    yield return c;
                }
                cor.Clear();
            }
        }
        // As in loadingScene: waits for the downloads (capped at about 5 minutes), then removes
        // the originals they replaced.
        int timeout = 150;
        while (main.bulkLoad.Count > 0 && timeout > 0)
        {
            yield return new WaitForSeconds(2f);
            timeout--;
        }
        foreach (var temp in GameObject.FindGameObjectsWithTag("delete"))
        {
            DestroyImmediate(temp);
        }
        // As in loadingScene, any locked model shows the lock button.
        if (capa.GetComponentsInChildren<ModelController>().Any(m => m.elemento.isLocked))
        {
            main.lockBtn.SetActive(true);
        }
        projectsPanel.SetActive(false);

        loadingPanelFiles.SetActive(false);
        loadingPanel.hideLoader();

     }

    /// <summary>
    /// Reverses saveModel. Materials are restored per renderer from "id::name". A trigger
    /// BoxCollider with the saved size and center is added only if none exists, which in practice
    /// happens at most once. Tent meshes are reassigned from "::mesh" keys. Linked models are
    /// queued in bulkLoad for download.
    /// </summary>
    IEnumerator loadModel(ModelController model, ES3Settings settings) {
        var renderersChildren = model.GetComponentsInChildren<Renderer>();
        foreach (Renderer item in renderersChildren)
        {
            if (ES3.KeyExists(model.elemento.id + "::" + item.name, settings))
            {
                item.materials = ES3.Load<Material[]>(model.elemento.id + "::" + item.name, settings);
            }
            if (ES3.KeyExists(model.elemento.id + "::boxcollider", settings) && model.gameObject.GetComponent<BoxCollider>() == null)
            {
                BoxCollider savedCollider = ES3.Load<BoxCollider>(model.elemento.id + "::boxcollider", settings);
                BoxCollider boxCollider = model.gameObject.AddComponent<BoxCollider>();
                boxCollider.isTrigger = true;
                boxCollider.size = savedCollider.size;
                boxCollider.center = savedCollider.center;
            }
        }
        if (model.elemento != null && model.elemento.link_assets != null) {
            if (model.elemento.link_assets.Contains(".glb") || model.elemento.link_assets.Contains("Anchor/measure") || model.elemento.link_assets.Contains("Anchor/label"))
            {
                // Models tagged "Player" are moved directly under mainGameObject before their
                // download is requested.
                if (model.gameObject.tag == "Player")
                {
                    model.gameObject.transform.parent = mainGameObject.transform;
                }
                model.elemento.relatedObject = model.gameObject;
                main.bulkLoad.Add(model.gameObject);
                main.cargarProductoDesdeUrl(model.elemento, null);
            }
        }

        if (model.isTent)
        {
            var children = model.GetComponentsInChildren<ModelController>();
            foreach (ModelController modelController in children)
            {
                if (modelController.elemento.id != null)
                {
                    var renderers = modelController.GetComponentsInChildren<Renderer>();
                    foreach(Renderer childrenRenderer in renderers)
                    {
                        if (ES3.KeyExists(modelController.elemento.id + "::" + childrenRenderer.name + "::mesh", settings))
                        {
                            childrenRenderer.gameObject.GetComponent<MeshFilter>().sharedMesh = ES3.Load<Mesh>(modelController.elemento.id + "::" + childrenRenderer.name + "::mesh", settings);
                        }
                    }

                }
            }
        }
        // Runs after any mesh swap, so the materials are applied to the restored tent geometry.
        model.applyMaterials();
        yield return null;

    }

}
