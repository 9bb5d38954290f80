/*
 * Controls one placed 3D model. It reads the model's JSON config to group child objects, found by
 * tag or by name, into switchable optionals and locator lists. It also tracks selection and lock
 * state and swaps materials on the model's renderers. init must run first, because configs,
 * modelConfigs and the position lists it builds are read by optionalEnable, optionalIsEnabled and
 * hasSettings. Material choices go through changeTextureTag, which records each choice and starts
 * loadTextureFromUrl coroutines that take a texture from a file cache or download it.
 * modelToOutlines and modelTo3d work as a pair: the first snapshots materials by renderer instance
 * ID and swaps them, and the second restores them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System;
using UnityEngine.Networking;

using LeanTouch = Lean.Touch.LeanTouch;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Searches its own hierarchy with GetComponentsInChildren, so lock, unlock, outline and restore
/// also reach ModelController instances on child objects, and this one too.
/// </summary>
public class ModelController : MonoBehaviour
{
    /// <summary>
    /// Model data; init replaces it only when given a non-null argument, and most methods read it
    /// without a null check.
    /// </summary>
    public Elemento3d elemento;
    /// <summary>
    /// Set by select and cleared by unselect, including through deleteModel; OnTriggerEnter acts
    /// only while it is true.
    /// </summary>
    public bool selected;
    /// <summary>
    /// When true, changeTextureTag matches by material name even for a model that is not GLB.
    /// </summary>
    public bool isTent;
    /// <summary>
    /// Maps an optional's key to the child objects it toggles; rebuilt empty on every init call and
    /// looked up by optionalIsEnabled and optionalEnable.
    /// </summary>
    public Dictionary<string, List<GameObject>> configs;
    /// <summary>
    /// Objects found for localizador_elemento; init resets all three position lists to empty and
    /// fills one only if the config names its locator.
    /// </summary>
    public List<GameObject> objectPositions;
    public List<GameObject> objectPositions2;
    public List<GameObject> objectPositions3;
    /// <summary>
    /// Set to true whenever changeTextureTag starts a texture load; nothing in this class sets it
    /// back to false.
    /// </summary>
    public bool materialModified;
    /// <summary>
    /// True while outline materials are in place; modelToOutlines sets it on this and every nested
    /// controller, and modelTo3d clears it.
    /// </summary>
    public bool isOutlined;
    public LoadingController loadingController;
    /// <summary>
    /// Material arrays keyed by Renderer instance ID, saved by modelToOutlines and written back by
    /// modelTo3d; null until the first outline pass.
    /// </summary>
    public Dictionary<int, Material[]> originalMaterials = null;
    /// <summary>
    /// Per-key optional records kept across init calls; when a key already has a record, init
    /// refreshes only its object list and keeps its status.
    /// </summary>
    public List<ModelConfig> modelConfigs;
    public List<Material_Item> aplm;
    private Vector3 _startPos;
    public LineRenderer LineRenderer;

    /// <summary>
    /// Shows or hides an optional by setting each object's scale to exactly one or zero, not by
    /// deactivating it; optionalIsEnabled reads that scale back. Nothing happens unless the key is
    /// in both configs and modelConfigs.
    /// </summary>
    public void optionalEnable(bool enable, string key)
    {
        if (configs.ContainsKey(key))
        {
            ModelConfig match = modelConfigs.Find(e => e.key == key);
            if (match != null)
            {
                match.status = enable;
                foreach (GameObject go in match.objects)
                {
                    // Each object is tried on its own, so one object that throws does not stop the
                    // rest from being scaled; the status flag is already set by then.
                    try
                    {
                        go.transform.localScale = enable ? Vector3.one : Vector3.zero;
                    } catch(Exception e)
                    {

                    }
                }
            }
        }
    }

    /// <summary>
    /// Includes inactive descendants and also the root, because GetComponentsInChildren returns the
    /// root's own Transform.
    /// </summary>
    private void SetLayerAllChildren(Transform root, int layer)
    {
        var children = root.GetComponentsInChildren<Transform>(includeInactive: true);
        foreach (var child in children)
        {
            child.gameObject.layer = layer;
        }
    }

    /// <summary>
    /// If a FollowCameraUI exists anywhere in the hierarchy, the answer depends only on whether its
    /// mA field is null; without one, it is whether elemento.referencia equals TAG exactly.
    /// </summary>
    public bool isText()
    {
        FollowCameraUI followCameraUI = this.GetComponentInChildren<FollowCameraUI>();
        if (followCameraUI != null)
        {
            if (followCameraUI.mA == null)
            {
                return true;

            }
            else
            {
                return false;
            }
        }
        else
        {
            return elemento.referencia == "TAG";
        }
    }

    /// <summary>
    /// Rebuilds the optional and locator groups from elemento.config. Each key goes into configs
    /// before optionalIsEnabled reads it back for the status, so that order must hold.
    /// Dictionary.Add throws on a key already present, for example the same name in two opcional
    /// entries, and the rest of init is then skipped.
    /// </summary>
    public void init(Elemento3d e)
    {
        // With a null argument the earlier elemento stays, and the config read below depends on
        // one having been set.
        if (e != null)
        {
            this.elemento = e;
            // A null categoria throws inside this try, so the layer change is skipped but init
            // continues.
            try
            {
                if (e.categoria.Contains("Decorations") || e.categoria.Contains("Plates"))
                {
                    SetLayerAllChildren(gameObject.transform, 8);
                }
            } 
            catch (Exception err) { }
        }
        // Reset on every call, so a config that drops a locator leaves its list empty rather than
        // holding old objects.
        objectPositions = new List<GameObject>();
        objectPositions2 = new List<GameObject>();
        objectPositions3 = new List<GameObject>();

        // Existing records are kept so that statuses set before a re-init survive it.
        if (modelConfigs == null)
        {
            modelConfigs = new List<ModelConfig>();
        }


        configs = new Dictionary<string, List<GameObject>>();
        //Load config optionals
        if (elemento.config != "" && elemento.config != null)
        {
            Debug.Log(elemento.config);
            SimpleJSON.JSONNode configNode = SimpleJSON.JSON.Parse(elemento.config);
            // Probes opcional1 through opcional6 inclusive; each index is checked on its own, so
            // gaps are allowed.
            for (int i = 1; i <= 6; i++)
            {
                if (configNode["opcional" + i] != null)
                {
                    // findOptional gets the literal tag opcionalN, while the key stored in configs
                    // and modelConfigs is the text found under that entry.
                    List<GameObject> gameObjectList = findOptional("opcional" + i);
                    configs.Add(configNode["opcional" + i], gameObjectList);
                    ModelConfig modelConfig = new ModelConfig();
                    modelConfig.key = configNode["opcional" + i];
                    modelConfig.objects = gameObjectList;
                    // An optional counts as enabled only if it has at least one object and none of
                    // them is scaled to zero.
                    modelConfig.status = optionalIsEnabled(modelConfig.key);
                    //agregar a opcionales
                    var match = modelConfigs.Find(c => c.key == modelConfig.key);
                    if (match == null)
                    {
                        modelConfigs.Add(modelConfig);
                    }
                    else
                    {
                        match.objects = modelConfig.objects;
                    }
                    
                }



            }

            // Each entry under optionals supplies a name, which becomes the key, and an element,
            // which is matched exactly against child object names.
            if (configNode["optionals"].Count > 0)
            {
                foreach (KeyValuePair<string, SimpleJSON.JSONNode> opcionales in configNode["optionals"])
                {
                    SimpleJSON.JSONNode node = (SimpleJSON.JSONNode)opcionales;
                    Debug.Log("OPTIONAL:" + (string)node["name"]);
                    List<GameObject> gameObjectList = findChildByName((string)node["element"]);
                    configs.Add((string)node["name"], gameObjectList);

                    ModelConfig modelConfig = new ModelConfig();
                    modelConfig.key = (string)node["name"];
                    modelConfig.objects = gameObjectList;
                    modelConfig.status = optionalIsEnabled(modelConfig.key);
                    //agregar a opcionales
                    var match = modelConfigs.Find(c => c.key == modelConfig.key);
                    if (match == null)
                    {
                        modelConfigs.Add(modelConfig);
                    }
                    else
                    {
                        match.objects = modelConfig.objects;
                    }
                }
            }
            // Locators always get status true and a display name from their nested name field.
            // They are not added to configs, so hasSettings and optionalEnable ignore them. The
            // two blocks below repeat this for localizador_elemento2 and 3, each filling its own
            // position list.
            if (configNode["localizador_elemento"] != null)
            {
                objectPositions = findOptional("localizador_elemento");
                ModelConfig modelConfig = new ModelConfig();
                modelConfig.key = "localizador_elemento";
                modelConfig.name = configNode["localizador_elemento"]["name"];
                modelConfig.objects = objectPositions;
                modelConfig.status = true;
                //agregar a opcionales
                var match = modelConfigs.Find(c => c.key == modelConfig.key);
                if (match == null)
                {
                    modelConfigs.Add(modelConfig);
                }
                else
                {
                    match.objects = modelConfig.objects;
                }
            }
            if (configNode["localizador_elemento2"] != null)
            {
                objectPositions2 = findOptional("localizador_elemento2");
                ModelConfig modelConfig = new ModelConfig();
                modelConfig.key = "localizador_elemento2";
                modelConfig.name = configNode["localizador_elemento2"]["name"];
                modelConfig.objects = objectPositions2;
                modelConfig.status = true;
                //agregar a opcionales
                var match = modelConfigs.Find(c => c.key == modelConfig.key);
                if (match == null)
                {
                    modelConfigs.Add(modelConfig);
                }
                else
                {
                    match.objects = modelConfig.objects;
                }
            }
            if (configNode["localizador_elemento3"] != null)
            {
                objectPositions3 = findOptional("localizador_elemento3");
                ModelConfig modelConfig = new ModelConfig();
                modelConfig.key = "localizador_elemento3";
                modelConfig.name = configNode["localizador_elemento3"]["name"];
                modelConfig.objects = objectPositions3;
                modelConfig.status = true;
                //agregar a opcionales
                var match = modelConfigs.Find(c => c.key == modelConfig.key);
                if (match == null)
                {
                    modelConfigs.Add(modelConfig);
                }
                else
                {
                    match.objects = modelConfig.objects;
                }

            }
        }
    }

    /// <summary>
    /// True only for a non-group model whose configs holds at least one optional; locators do not
    /// count, and before init configs is null, so the answer is false.
    /// </summary>
    public bool hasSettings()
    {
        if (elemento.isGroup)
        {
            return false;
        }

        if (this.configs != null)
        {

            if (this.configs.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// For a non-group model, true if its own materiales list is non-empty, or else if any
    /// ModelController in its hierarchy has a non-empty list. That search also visits this
    /// component, whose list is already known to be empty.
    /// </summary>
    public bool hasMaterials()
    {
        if (elemento.isGroup)
        {
            return false;
        }

        if (elemento.materiales != null)
        {
            if (elemento.materiales.Count > 0)
            {
                return true;
            }
            else
            {
                var childrens = GetComponentsInChildren<ModelController>();
                foreach (ModelController item in childrens)
                {
                    if (item.elemento.materiales.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns false at the first object whose scale is exactly zero, and false for an empty list.
    /// If touching an object throws, it returns true at once, even when later objects are hidden.
    /// Example: scales one then zero give false at the second object. The key must be present in
    /// configs, or the indexer throws.
    /// </summary>
    public bool optionalIsEnabled(string key)
    {
        int cantidad = 0;
        foreach (GameObject go in this.configs[key])
        {
            cantidad++;
            try
            {
                if (go.transform.localScale == Vector3.zero)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                return true;
            }
        }
        if (cantidad == 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Collects the active children that make up one optional or locator. A child qualifies if its
    /// Unity tag equals the given tag, or if the tag is one of the listed ones and the child's name
    /// contains a listed fragment. The else-if chain adds each child at most once itself, but the
    /// techo_transparente branch also adds every Transform under the match, the match included
    /// again.
    /// </summary>
    private List<GameObject> findOptional(String tag)
    {
        List<GameObject> optionals = new List<GameObject>();
        // includeInactive is not passed, so inactive children are skipped; the root's own
        // Transform is included.
        var childrens = GetComponentsInChildren<Transform>();
        bool dropFarthestFlag = false;
        bool dropNearestFlag = false;
        foreach (Transform item in childrens)
        {
            if (item.CompareTag(tag))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional3" && item.name.Contains("tensores"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional3" && item.name.Contains("correa"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional3" && item.name.Contains("metal_2_B"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional3" && item.name.Contains("metal_2_1"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional3" && item.name.Contains("metal_2"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional3" && item.name.Contains("tela"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional3" && item.name.Contains("metal_A"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional6" && item.name.Contains("bandera"))
            {
                if (elemento.nombre.Contains("Aurora"))
                {
                    dropFarthestFlag = true;
                }
                else
                {
                    dropNearestFlag = true;
                }


                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional5" && item.name.Contains("piso"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional1" && item.name.Contains("techo_cerrado"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "opcional1" && item.name.Contains("techo_1_cerrado") && elemento.categoria.Contains("Navi"))
            {
                if(item.GetComponent<Renderer>() == null)
                {
                    optionals.Add(item.gameObject);
                }
            }
            else if (tag == "opcional2" && item.name.Contains("techo_transparente"))
            {
                optionals.Add(item.gameObject);
                foreach (Transform obje in item.GetComponentsInChildren<Transform>())
                {
                    optionals.Add(obje.gameObject);
                }
            }
            else if (tag == "opcional2" && item.name.Contains("techo_2_cerrado") && elemento.categoria.Contains("Navi"))
            {
                if (item.GetComponent<Renderer>() == null)
                {
                    optionals.Add(item.gameObject);
                }
            }
            else if (tag == "localizador_elemento" && (item.name == "10" || item.name == "15" || item.name == "20"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "localizador_elemento2" && item.name.Contains("centerpice"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "localizador_elemento" && item.name.Contains("silla"))
            {
                optionals.Add(item.gameObject);
            }
            else if (tag == "localizador_elemento3" && item.name.Contains("plate"))
            {
                optionals.Add(item.gameObject);
            }
        }




        // Sorts by distance from this model's root and removes one end. Example: objects at
        // distances 1, 4 and 9 keep 1 and 4 for an Aurora model and keep 4 and 9 otherwise. With
        // fewer than two objects nothing is removed.
        if (dropFarthestFlag && optionals.Count >= 2)
        {
            optionals = optionals.OrderBy(go => Vector3.Distance(go.transform.position, transform.position)).ToList();
            optionals.RemoveAt(optionals.Count - 1);
        }
        if (dropNearestFlag && optionals.Count >= 2)
        {
            optionals = optionals.OrderBy(go => Vector3.Distance(go.transform.position, transform.position)).ToList();
            optionals.RemoveAt(0);
        }
        return optionals;
    }

    /// <summary>
    /// Exact, case-sensitive name match over active descendants and the root; every match is
    /// returned, and an empty list means none matched.
    /// </summary>
    private List<GameObject> findChildByName(String name)
    {
        List<GameObject> optionals = new List<GameObject>();
        var childrens = GetComponentsInChildren<Transform>();
        foreach (Transform item in childrens)
        {
            if (item.name == name)
            {
                optionals.Add(item.gameObject);
            }
        }
        return optionals;
    }

    public void select()
    {
        selected = true;

    }

    /// <summary>
    /// Deselects the model and moves it to (-1000, -1000, 0) instead of destroying it, so the
    /// object and its state remain.
    /// </summary>
    public void deleteModel()
    {
        this.unselect();
        this.gameObject.transform.position = new Vector3(-1000, -1000, 0);
    }

    /// <summary>
    /// Retags only this object as Untagged and marks this and every nested controller's element as
    /// locked; child tags are left unchanged. unlockModel reverses this with the Player tag.
    /// </summary>
    public void lockModel()
    {
        this.tag = "Untagged";
        this.elemento.isLocked = true;
        foreach (ModelController child in GetComponentsInChildren<ModelController>())
        {
            child.elemento.isLocked = true;
        }
    }

    public void unlockModel()
    {
        this.tag = "Player";
        this.elemento.isLocked = false;
        foreach (ModelController child in GetComponentsInChildren<ModelController>())
        {
            child.elemento.isLocked = false;
        }
    }

    public void unselect()
    {
        selected = false;
    }

    public void Update()
    {

    }

    void Start()
    {

    }

    /// <summary>
    /// Reacts only to colliders tagged Player and only while this model is selected.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (col.tag == "Player" && selected == true)
        {
            Debug.Log(col.name);
            StartCoroutine(slowSpeedCamera());
        }
    }

    /// <summary>
    /// Starts from the first renderer's world bounds and grows them to enclose the rest; with no
    /// renderers it returns a zero-size box at the origin.
    /// </summary>
    Bounds GetChildRendererBounds()
    {
        // Bounds is a struct, defaults to mid point in 3d space and zero size.
        Bounds bounds = new Bounds();

        // Get an array of all Renderers in this gameObject and any child gameObjects
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();

        if (renderers.Length > 0)
        {
            // Start with the first Renderer's bounds, anything else will expand from this.
            Bounds boundsChild = renderers[0].bounds;

            // If there is more than one renderer we can expand by the rest...
            for (int i = 1, ni = renderers.Length; i < ni; i++)
            {
                boundsChild.Encapsulate(renderers[i].bounds);
            }
            bounds = boundsChild;
        }

        return bounds;
    }

    /// <summary>
    /// Uses this object's own collider bounds when it has a collider; only without one does it fall
    /// back to the union of child renderer bounds. Both are world-space sizes.
    /// </summary>
    public Vector3 modelSize()
    {
        Collider collider = GetComponent<Collider>();
        if (collider != null)
        {
            var bounds = collider.bounds;
            Debug.Log(bounds.size);
            return bounds.size;
        }
        else
        {
            return GetChildRendererBounds().size;
        }
    }

    /// <summary>
    /// Sets the main camera's TransformGizmo speed multiplier to 0.06, waits one frame and then one
    /// second, and sets it back to 1 rather than to the value it had before. Each trigger starts
    /// its own coroutine, so the first one to finish restores full speed.
    /// </summary>
    IEnumerator slowSpeedCamera()
    {
        Camera.main.GetComponent<RuntimeGizmos.TransformGizmo>().moveSpeedMultiplier = 0.06f;
        yield return null;
        yield return new WaitForSeconds(1);
        Camera.main.GetComponent<RuntimeGizmos.TransformGizmo>().moveSpeedMultiplier = 1f;
    }

    /// <summary>
    /// Replaces each material slot whose lowercased name contains nameOriginalMaterial with the
    /// Resources material at toMaterialName. The search text is not lowercased, so it matches only
    /// when passed in lowercase.
    /// </summary>
    public void updateMaterial(string nameOriginalMaterial, string toMaterialName)
    {


        Renderer[] rends = GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in rends)
        {
            bool modified = false;
            // rend.materials returns a separate array, so changes go into this copy and are
            // written back in one assignment, and only if a slot changed.
            Material[] materials = rend.materials;
            for (int i = 0; i < rend.materials.Length; i++)
            {
                if (rend.materials[i].name.ToLower().Contains(nameOriginalMaterial))
                {
                    modified = true;
                    materials[i] = Resources.Load(toMaterialName, typeof(Material)) as Material;
                }
            }
            if (modified)
            {
                rend.materials = materials;
            }
        }
    }

    /// <summary>
    /// Runs modelTo3d at once, then yields one frame, so a caller that waits on this coroutine
    /// resumes a frame later.
    /// </summary>
    public IEnumerator AsyncTo3d()
    {
        modelTo3d();
        yield return null;
    }


    /// <summary>
    /// Acts only while isOutlined is true. Each nested controller's snapshot is applied to every
    /// renderer in this hierarchy whose instance ID it holds. This controller's own snapshot is
    /// applied last, so it wins where IDs overlap. Renderers missing from a snapshot keep their
    /// current materials.
    /// </summary>
    public void modelTo3d()
    {
        Debug.Log("OUTLINED:" + isOutlined.ToString());
        if (isOutlined)
        {
            foreach (ModelController child in GetComponentsInChildren<ModelController>())
            {
                child.isOutlined = false;
                if (child.originalMaterials != null && child.originalMaterials.Count > 0)
                {

                    foreach (Renderer rend in GetComponentsInChildren<Renderer>())
                    {
                        Debug.Log("REND:" + rend.GetInstanceID().ToString());
                        if (child.originalMaterials.ContainsKey(rend.GetInstanceID()))
                        {
                            rend.materials = child.originalMaterials[rend.GetInstanceID()];
                        }
                    }
                }
            }
            if (originalMaterials != null && originalMaterials.Count > 0)
            {

                foreach (Renderer rend in GetComponentsInChildren<Renderer>())
                {
                    Debug.Log("REND:" + rend.GetInstanceID().ToString());
                    if (originalMaterials.ContainsKey(rend.GetInstanceID()))
                    {
                        Debug.Log(originalMaterials[rend.GetInstanceID()][0].name);
                        rend.materials = originalMaterials[rend.GetInstanceID()];
                    }
                }
            }
            isOutlined = false;
        }
        Debug.Log("OUTLINED:" + isOutlined.ToString());
    }

    /// <summary>
    /// Returns null for an empty path or a missing file; otherwise LoadImage replaces the 1x1
    /// placeholder with the decoded image. Callers check the resulting size themselves.
    /// </summary>
    Texture2D LoadTexture(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;

        if (File.Exists(path))
        {
            byte[] fileBytes = File.ReadAllBytes(path);
            Texture2D content = new Texture2D(1, 1);
            ImageConversion.LoadImage(content, fileBytes);
            return content;
        }
        return null;
    }

    /// <summary>
    /// Removes every material whose name contains Custom/Outline; each renderer's array is
    /// reassigned even when nothing was removed.
    /// </summary>
    public void cleanObjectMaterials()
    {
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in rends)
        {
            List<Material> newMats = new List<Material>();
            foreach (Material mat in rend.materials)
            {
                if (!mat.name.Contains("Custom/Outline"))
                {
                    newMats.Add(mat);
                }
            }
            rend.materials = newMats.ToArray();
        }
    }

    /// <summary>
    /// Re-applies stored choices without registering them again. A non-empty JSON string replaces
    /// the dictionary, then each entry goes through changeTextureTag with register false. A null
    /// JSON or dictionary, bad JSON, or a failure in any entry ends in the catch, and the remaining
    /// entries are skipped.
    /// </summary>
    public void applyMaterials()
    {
        try
        {
            if (this.elemento.appliedmaterialsjson != "")
            {
                this.elemento.appliedmateriales = JsonConvert.DeserializeObject<Dictionary<string, Material_Item>>(this.elemento.appliedmaterialsjson);
            }
            foreach (Material_Item mat in this.elemento.appliedmateriales.Values)
            {
                changeTextureTag(mat, false);
            }
        } catch(Exception e)
        {

        }
    }

    /// <summary>
    /// With register true the choice is first stored under its tag, replacing any earlier choice
    /// for that tag, and the JSON copy that applyMaterials reads is refreshed. BACKGROUND_IMAGE
    /// items set the image from ES3 on this object's own renderer and stop there. Otherwise GLB
    /// models and tents match by material name, other models by GameObject tag, and each match
    /// starts a texture load.
    /// </summary>
    public void changeTextureTag(Material_Item mat, bool register = true)
    {
        if (register)
        {
            if (this.elemento.appliedmateriales == null)
            {
                this.elemento.appliedmateriales = new Dictionary<string, Material_Item>();
            }

            if (this.elemento.appliedmateriales.ContainsKey(mat.tag))
            {
                this.elemento.appliedmateriales[mat.tag] = mat;
            }
            else
            {

                this.elemento.appliedmateriales.Add(mat.tag, mat);
            }

            this.elemento.appliedmaterialsjson = JsonConvert.SerializeObject(this.elemento.appliedmateriales);
        }

        Debug.Log("ELEMENTO" + JsonConvert.SerializeObject(this.elemento.appliedmateriales));
        if(mat.referencia == "BACKGROUND_IMAGE")
        {
            var image = ES3.LoadImage(mat.image_url);
            if (image != null)
            {
                this.GetComponent<Renderer>().material.mainTexture = image;
            }
            return;
        }

        if (this.elemento.isGlb() || isTent)
        {
            Renderer[] rends = GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in rends)
            {
                for (int i = 0; i < rend.materials.Length; i++)
                {
                    Material currentMaterial = rend.materials[i];
                    // Lowercases and strips spaces and the (instance) and (clone) suffixes.
                    // Example: a slot named Lona_ (Instance) becomes lona_, which equals a tag
                    // Lona_ after the same lowercasing and space removal.
                    string matName = rend.materials[i].name.ToLower().Replace(" ", "").Replace("(instance)", "");
                    matName = matName.Replace("(clone)", "");
                    Debug.Log("comparando:" + matName);
                    Debug.Log("con:" + mat.tag.ToLower().Replace(" ", ""));
                    // Any renderer whose parent name contains tensores is compared as if its
                    // material were named tensores, whatever its real material is.
                    if (rend.gameObject.transform.parent.name.Contains("tensores"))
                    {
                        matName = "tensores";
                    }
                    // Renderers directly under an object named exactly bandera also accept the tag
                    // lona_.
                    if (matName == mat.tag.ToLower().Replace(" ", "") || (rend.transform.parent.name == "bandera" && mat.tag.ToLower().Replace(" ", "") == "lona_"))
                    {

                        // The renderer name carries a :mat: suffix with the applied id, and the
                        // old suffix is cut first. Example: pole:mat:7 with id 9 becomes
                        // pole:mat:9, not pole:mat:7:mat:9.
                        if (rend.name.Contains(":mat:"))
                        {
                            rend.name = rend.name.Split(new string[] { ":mat:" }, StringSplitOptions.None)[0];
                        }
                        rend.name = rend.name + ":mat:" + mat.id;
                        // The slot's material and index i are passed so the coroutine clones that
                        // exact slot and writes back into the same position.
                        StartCoroutine(loadTextureFromUrl(mat, rend.gameObject, mat.id, currentMaterial, i));
                        materialModified = true;
                    }
                }
            }
        }
        else
        {
            Renderer[] rends = GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in rends)
            {

                Debug.Log("comparando:" + rend.gameObject.name);
                try
                {
                    // Here only the first material slot is replaced, and the try lets the loop
                    // move on to the next renderer if one renderer's match throws.
                    if (rend.gameObject.CompareTag(mat.tag))
                    {
                        if (rend.name.Contains(":mat:"))
                        {
                            rend.name = rend.name.Split(new string[] { ":mat:" }, StringSplitOptions.None)[0];
                        }
                        rend.name = rend.name + ":mat:" + mat.id;
                        Debug.Log("ok:" + rend.gameObject.name);
                        StartCoroutine(loadTextureFromUrl(mat, rend.gameObject, mat.id, rend.material, 0));
                        materialModified = true;
                    }
                }
                catch (Exception e) { }
            }
        }
    }

    /// <summary>
    /// Clones the original material, gives the clone a texture, and puts it in slot matpos of the
    /// object's renderer. TRANSPARENTE items, or URLs whose last segment contains empty.png, get
    /// the sinfondo texture in fully transparent white. Otherwise the texture comes from a cache
    /// file or a download. The loader is shown at the start and hidden at the end of each load.
    /// </summary>
    IEnumerator loadTextureFromUrl(Material_Item mat, GameObject objeto, string identificador, Material orginalMat, int matpos)
    {
        Debug.Log(mat.nombre + "......BUSCANDO........");
        if (loadingController != null)
        {
            loadingController.showLoader(false);
        }
        Debug.Log("load text");
        // Only the text after the last slash is used as the file name. The cache path is
        // persistentDataPath/identificador_name, for example id 42 and a URL ending in wood.jpg
        // give 42_wood.jpg.
        string[] links = mat.image_url.Split('/');
        Debug.Log(links[links.Length - 1]);
        Debug.Log(mat.referencia);

        // The clone keeps the change from reaching a material that other renderers share.
        var newMat = Instantiate(orginalMat);

        if (mat.referencia == "TRANSPARENTE" || links[links.Length - 1].Contains("empty.png"))
        {
            newMat.mainTexture = Resources.Load("Materials/sinfondo") as Texture;
            newMat.color = new Color(1, 1, 1, 0);
        }
        else
        {
            bool cargado = false;

            if (System.IO.File.Exists(Application.persistentDataPath + "/" + identificador + "_" + links[links.Length - 1]))
            {
                Texture2D uiTexture = LoadTexture(Application.persistentDataPath + "/" + identificador + "_" + links[links.Length - 1]);
                Debug.Log(uiTexture.height);
                Debug.Log(uiTexture.width);
                // A cached image is used only if both sides are at least 100 pixels. Example: a
                // 64x512 file fails on height, so it is downloaded again and overwritten.
                if (uiTexture.height < 100 || uiTexture.width < 100)
                {
                    cargado = false;
                }
                else
                {
                    cargado = true;
                    newMat.mainTexture = uiTexture;
                    if (newMat.HasProperty("_Color"))
                    {
                        newMat.color = Color.white;
                    }
                }
            }
            Debug.Log("CARGO" + cargado.ToString());
            if (cargado == false)
            {
                Debug.Log("entro");
                //Download Image
                UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(mat.image_url);



                DownloadHandler handle = uwr.downloadHandler;
                // The coroutine pauses here until the request completes; the loader stays visible
                // meanwhile.
                yield return uwr.SendWebRequest();
                Debug.Log(uwr.result);
                // On failure the error is only logged, and newMat keeps the original's texture but
                // is still assigned below.
                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(uwr.error);
                }
                else
                {
                    Debug.Log("bajo");
                    // The raw downloaded bytes are cached before use, so the next load of the same
                    // id and file name can skip the network.
                    File.WriteAllBytes(Application.persistentDataPath + "/" + identificador + "_" + links[links.Length - 1], handle.data);
                    Debug.Log(handle.data);
                    newMat.mainTexture = DownloadHandlerTexture.GetContent(uwr);

                    if (newMat.HasProperty("_Color"))
                    {
                        newMat.color = Color.white;
                    }
                }
                uwr.Dispose();
            }
        }
        // The materials array is read again only now, after the wait, so slots set by other loads
        // that finished in the meantime are kept.
        var materiales = objeto.GetComponent<Renderer>().materials;
        materiales[matpos] = newMat;
        objeto.GetComponent<Renderer>().materials = materiales;
        if (loadingController != null)
        {
            loadingController.hideLoader();
        }
        
    }

    /// <summary>
    /// Adjusts a loaded model: objects whose renderer name contains sombra are destroyed, and slots
    /// are replaced from Resources by name. Shader names containing error get white; aluminio, and
    /// lona without aurora, get their own materials plus a collider; transparente or 9mix get
    /// transparente. The tests read rend.materials, not the edited array, so a slot matching
    /// several rules ends with the last replacement.
    /// </summary>
    public void clearModel()
    {
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in rends)
        {
            bool modified = false;
            Material[] materials = rend.materials;

            if (rend.name.ToLower().Contains("sombra"))
            {
                // Destroy takes effect after the current frame's update, so the remaining
                // renderers are still processed in this loop.
                GameObject.Destroy(rend.transform.gameObject);
            }
            else
            {
                for (int i = 0; i < rend.materials.Length; i++)
                {
                    Debug.Log(rend.materials[i].shader.name);
                    if (rend.materials[i].shader.name.Contains("error"))
                    {
                        modified = true;
                        materials[i] = Resources.Load("white", typeof(Material)) as Material;
                    }

                    if (rend.materials[i].name.Contains("aluminio"))
                    {
                        modified = true;
                        materials[i] = Resources.Load("aluminio", typeof(Material)) as Material;
                        // A convex trigger MeshCollider is added each time a slot matches, so a
                        // renderer with two matching slots gets two, and each further call adds
                        // more.
                        MeshCollider mc = rend.gameObject.AddComponent<MeshCollider>();
                        mc.convex = true;
                        // Optionally set as a trigger collider; remove if you want it to collide with other objects.
                        mc.isTrigger = true;
                    }
                    if (rend.materials[i].name.Contains("lona") && rend.materials[i].name.Contains("aurora") == false)
                    {
                        modified = true;
                        materials[i] = Resources.Load("lona", typeof(Material)) as Material;
                        MeshCollider mc = rend.gameObject.AddComponent<MeshCollider>();
                        mc.convex = true;
                        // Optionally set as a trigger collider; remove if you want it to collide with other objects.
                        mc.isTrigger = true;
                    }
                    if (rend.materials[i].name.Contains("transparente") || rend.materials[i].name.Contains("9mix"))
                    {
                        modified = true;
                        materials[i] = Resources.Load("transparente", typeof(Material)) as Material;
                    }
                }
                if (modified)
                {
                    rend.materials = materials;
                }
            }
        }
    }

    /// <summary>
    /// Runs modelToOutlines at once, then yields one frame before the coroutine ends.
    /// </summary>
    public IEnumerator AsyncModelOutlines()
    {
        modelToOutlines();
        yield return null;
    }

    /// <summary>
    /// Acts only when Config.MODE3D_ENABLED is set and the model is not already outlined. Marks
    /// this and every nested controller outlined, then for each renderer saves its materials before
    /// swapping them. lona becomes outline, transparente or 9mix become transparente, and aluminio
    /// becomes white with a trigger collider. Only this controller's snapshot is replaced; nested
    /// controllers keep theirs.
    /// </summary>
    public void modelToOutlines()
    {
        if (Config.MODE3D_ENABLED)
        {
            Debug.Log("OUTLINED:" + isOutlined.ToString());
            if (isOutlined == false)
            {
                isOutlined = true;
                foreach (ModelController child in GetComponentsInChildren<ModelController>())
                {
                    child.isOutlined = true;
                }

                Renderer[] rends = GetComponentsInChildren<Renderer>();
                originalMaterials = new Dictionary<int, Material[]>();
                foreach (Renderer rend in rends)
                {
                    bool modified = false;
                    Material[] materials = rend.materials;
                    Debug.Log("ADDING:" + rend.GetInstanceID().ToString() + " ---" + rend.materials[0].name);
                    // Clone gives the snapshot its own array. It is taken before the sombra check,
                    // so a destroyed shadow object still leaves an entry that modelTo3d will not
                    // find a renderer for.
                    originalMaterials.Add(rend.GetInstanceID(), (Material[])rend.materials.Clone());
                    if (rend.name.ToLower().Contains("sombra"))
                    {
                        GameObject.Destroy(rend.transform.gameObject);
                    }
                    else
                    {
                        for (int i = 0; i < rend.materials.Length; i++)
                        {
                            if (rend.materials[i].name.Contains("lona"))
                            {
                                modified = true;
                                materials[i] = Resources.Load("outline", typeof(Material)) as Material;
                            }
                            if (rend.materials[i].name.Contains("transparente") || rend.materials[i].name.Contains("9mix"))
                            {
                                modified = true;
                                materials[i] = Resources.Load("transparente", typeof(Material)) as Material;
                            }
                            if (rend.materials[i].name.Contains("aluminio"))
                            {
                                modified = true;
                                materials[i] = Resources.Load("white", typeof(Material)) as Material;
                                MeshCollider mc = rend.gameObject.AddComponent<MeshCollider>();
                                mc.convex = true;
                                // Optionally set as a trigger collider; remove if you want it to collide with other objects.
                                mc.isTrigger = true;
                            }
                            // Unlike clearModel, a sombra material only disables its renderer; the
                            // object is not destroyed.
                            if (rend.materials[i].name.ToLower().Contains("sombra"))
                            {
                                rend.enabled = false;
                            }
                        }
                    }
                    if (modified)
                    {
                        rend.materials = materials;
                    }
                }
            }
        }
    }
}
