/*
 * Turns a user-edited set of nodes into sized structural members in a Unity scene. Each
 * recalculation (calculateStructure) reads every node's active measures into node pairs, finds the
 * closed loops among them and puts a uniformly loaded plane on each smallest loop. It then calls
 * calculateProfiles, which runs groupPairs, afferenceCalc, showOutputResult and conectionsCalc in
 * that order; each step reads what the previous one left in shared fields such as pairs,
 * planesCycles and listProfiles. Beams are sized before posts because post sizing reads the
 * reactions already stored on the beams that meet each post. Gizmo and camera events, mouse clicks
 * and UI input fields trigger these recalculations and switch what can be edited or seen.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RuntimeGizmos;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Globalization;

/// <summary>
/// MonoBehaviour whose children hold the nodes and the generated cycle planes, profiles and
/// connections; a recalculation replaces the generated containers instead of updating them.
/// </summary>
public class StructureController : MonoBehaviour
{
    /// <summary>
    /// Overwritten in Start with the CameraController found on the UIController object; its
    /// currentCamera supplies the gizmo used on clicks and deletions.
    /// </summary>
    public CameraController cameraController;
    /// <summary>
    /// The seed node: Start names it Node1 and makes it the only entry of nodes, and
    /// setStructureHeight moves it and clones its post bottom.
    /// </summary>
    public NodeController firstNode;
    /// <summary>
    /// Every node of the structure. calculateStructure reads each node's measures from it and uses
    /// it as the vertex set for the cycle search, so a deleted node must leave this list before
    /// recalculating.
    /// </summary>
    public List<NodeController> nodes;
    /// <summary>
    /// Rebuilt by calculateStructure with one node pair per active measure: posts as mA then mB,
    /// beams ordered so Item1 has the larger x, or the larger z when x is equal. groupPairs and
    /// BuildGraph both read it.
    /// </summary>
    private List<Tuple<NodeController, NodeController>> pairs;
    /// <summary>
    /// Reset to an empty list in Start and on every calculateStructure.
    /// </summary>
    private List<PlaneForceController> planes;
    /// <summary>
    /// Gizmo of the current camera, fetched again on every click in Update and LateUpdate.
    /// </summary>
    public TransformGizmo gz;
    /// <summary>
    /// Running counters that label posts with numbers and beams with letters; calculateStructure
    /// and groupPairs each reset them to 1 before numbering.
    /// </summary>
    public int postNo;
    public int beamNo;
    /// <summary>
    /// Counter behind node names: Start sets it to 1 and getNextNode increments it before returning
    /// it.
    /// </summary>
    public int nodeNo;
    /// <summary>
    /// Receives the text report built by showOutputResult.
    /// </summary>
    public Text outputResult;
    /// <summary>
    /// Design wind speed, read as km/h; sizing passes a candidate only if its computed limit speed
    /// is higher than this.
    /// </summary>
    public float windSpeed;
    /// <summary>
    /// Load given to every cycle plane that calculateStructure creates.
    /// </summary>
    public float standardLoad;
    public float floorQuality;
    public float structureHeight;
    /// <summary>
    /// Filled with preset values by changeValueFloor and changeValueLoad.
    /// </summary>
    public InputField sueloInput;
    public InputField loadInput;
    /// <summary>
    /// Container for the cycle planes; destroyed and recreated on each calculateStructure.
    /// </summary>
    private GameObject cyclesPlanes;
    /// <summary>
    /// Serialized, so an inspector value replaces this default; it enters the capacity term Zxx *
    /// fy / 100 in CalcProfile and in the profile-based CalcProfileUpright.
    /// </summary>
    [SerializeField]
    float fy = 2261;
    [SerializeField]
    float young = 700000;

    /// <summary>
    /// Candidate sections in the order afferenceCalc tries them. It is rebuilt from the four perfil
    /// fields at the start of each calculateStructure, so inspector edits to those fields apply on
    /// the next recalculation.
    /// </summary>
    private List<ProfileModel> standardProfilesList;

    #region Perfiles por grosor 6 cm
    /// <summary>
    /// The four candidate sections. conectionsCalc matches their Name values (6x6, 6x8, 6x10, 6x12)
    /// as strings, and the ModelId of the chosen one becomes the part id of a sized profile.
    /// </summary>
    [SerializeField]
    ProfileModel perfil6x6= new ProfileModel(37.1f, 203.3f, 203.3f, "6x6", 1321.28f, 1321.28f, 0, 1750, 1461);
    [SerializeField]
    ProfileModel perfil8x6 = new ProfileModel(43.547f, 305.43f, 250.41f, "6x8", 2607.22f, 1665.52f, 0, 1750, 1462);
    [SerializeField]
    ProfileModel perfil10x6 = new ProfileModel(50, 424.53f, 297.53f, "6x10", 4455.519f, 2009.83f, 0, 1750, 1463);
    [SerializeField]
    ProfileModel perfil12x6 = new ProfileModel(56.451f, 559.72f, 344.64f, "6x12", 6948.25f, 2354.09f, 0, 1750, 1464);
    #endregion
    /// <summary>
    /// Nodes touched by X-group segments in groupPairs; the later Z pass reads it to decide where a
    /// Z run must break.
    /// </summary>
    private List<NodeController> mergedInX;
    private List<NodeController> mergedInZ;
    /// <summary>
    /// Segments grouped by the coordinate they share. X groups hold pairs with equal x and y keyed
    /// by x, Z groups pairs with equal z and y keyed by z, and Up groups posts keyed by the y of
    /// Item1. Keys are matched as exact floats.
    /// </summary>
    private Dictionary<float, List<Tuple<NodeController, NodeController>>> gruposDePerfilesX;
    private Dictionary<float, List<Tuple<NodeController, NodeController>>> gruposDePerfilesZ;
    private Dictionary<float, List<Tuple<NodeController, NodeController>>> gruposDePerfilesUp;
    /// <summary>
    /// Planes built for the current cycles; GetLoadProfile sums loads only from this list.
    /// </summary>
    private List<PlaneForceController> planesCycles;
    /// <summary>
    /// Container for generated profile objects, destroyed and replaced by groupPairs.
    /// </summary>
    private GameObject profiles;
    private GameObject conections;
    /// <summary>
    /// Profiles of the current calculation keyed by each component's GetHashCode; afferenceCalc,
    /// showOutputResult, conectionsCalc and cameraChanged all iterate it.
    /// </summary>
    private Dictionary<int, StructureProfile> listProfiles = new Dictionary<int, StructureProfile>();
    /// <summary>
    /// Adjacency lists built by BuildGraph and walked by DFS.
    /// </summary>
    private Dictionary<NodeController, List<NodeController>> graph; 
    /// <summary>
    /// Subscribes to three static events; OnDisable removes the same three handlers, so a disabled
    /// controller receives none of them.
    /// </summary>
    private void OnEnable()
    {
        CameraController.OnChanged += cameraChanged;
        TransformGizmo.OnDeleted += modelDeleted;
        TransformGizmo.OnAddedTarget += elementSelected;
    }
    private void OnDisable()
    {
        CameraController.OnChanged -= cameraChanged;
        TransformGizmo.OnDeleted -= modelDeleted;
        TransformGizmo.OnAddedTarget -= elementSelected;
    }


    /// <summary>
    /// A target whose parent is this structure is one of its nodes, so the gizmo is limited to
    /// moving it; any other target, or none, gets every transform type.
    /// </summary>
    private void elementSelected(GameObject item, TransformGizmo gz)
    {
         Debug.Log("EXEC ELEMENT SELECTED");
        Transform targetRoot = gz.mainTargetRoot;
        if (targetRoot != null)
        {
            if (targetRoot.parent.gameObject == this.gameObject)
            {
                gz.transformTypeMOVE();
            }
            else
            {
                gz.transformTypeALL();
            }
        }
        else
        {
            gz.transformTypeALL();
        }
    }
    /// <summary>
    /// Removes a node and the node beneath it, then recomputes the structure and moves the gizmo to
    /// a neighbour, or to the first other node; with none left, nothing is selected.
    /// </summary>
    private void modelDeleted(GameObject deletedNode)
    {
        NodeController nodeDeleted = deletedNode.GetComponent<NodeController>();
        // Chosen before the node is destroyed so the gizmo has a place to go at the end.
        GameObject nextNode = nodeDeleted.nextNode();
        // mB of the downward post measure is the bottom node; it is removed from nodes before it
        // is destroyed.
        if (nodeDeleted.measurePostDOWN.mB != null)
        {
            NodeController nodeBelow = nodeDeleted.measurePostDOWN.mB.GetComponent<NodeController>();
            if (nodeBelow != null)
            {
                nodes.Remove(nodeBelow);
                Destroy(nodeBelow.gameObject);
            }

        }
        // Deleting a post bottom selects its parent instead and clears the parent's postNode; for
        // the first node, this makes setStructureHeight clone a new bottom again.
        if (nodeDeleted.clonedirection == "postdown")
        {
            nextNode = nodeDeleted.parentNode.gameObject;
            nodeDeleted.parentNode.postNode = null;
        }
        if (nextNode == null)
        {
            nextNode = nodes.FirstOrDefault(n => n != nodeDeleted)?.gameObject;
        }

        // Destroy only takes effect at the end of the frame, so the node has to leave nodes first
        // or relatedAxisNodes and calculateStructure below would still visit it.
        nodes.Remove(nodeDeleted);
        Destroy(deletedNode);
        foreach (NodeController node in nodes)
        {
            node.relatedAxisNodes();
        }
        calculateStructure();
        TransformGizmo gizmo = cameraController.currentCamera.GetComponent<TransformGizmo>();
        gizmo.ClearTargets(false);
        if (nextNode != null) gizmo.AddTarget(nextNode.transform, false);
    }
    /// <summary>
    /// In the top view, post-bottom nodes are locked and post measures hidden; any other view
    /// unlocks them and shows the measures. Beam measures are not touched.
    /// </summary>
    void cameraChanged(string cam)
    {
        Debug.Log("CAMERA CHANGED:" + cam);
        foreach (NodeController n in nodes)
        {
            if (n.clonedirection == "postdown")
            {
                if (cam == "top")
                {
                    n.gameObject.GetComponent<ModelController>().lockModel();
                }
                else
                {
                    n.gameObject.GetComponent<ModelController>().unlockModel();
                }
            }
        }
        foreach (StructureProfile item in listProfiles.Values)
        {
            if (item.profileDirection == StructureProfile.direction.post)
            {
                if (cam == "top")
                {
                    item.measure.gameObject.SetActive(false);
                }
                else
                {
                    item.measure.gameObject.SetActive(true);
                }
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // Resets nodes to just firstNode, named Node1, so getNextNode continues from 2. The gizmo
        // taken here is the top camera's; clicks replace it later with the current camera's.
        nodeNo = 1;
        nodes = new List<NodeController>();
        firstNode.name = "Node" + nodeNo;
        nodes.Add(firstNode);
        this.tag = "Untagged";
        cameraController = GameObject.Find("UIController").GetComponent<CameraController>();
        gz = cameraController.top.GetComponent<TransformGizmo>();
        this.planes = new List<PlaneForceController>();

    }

    public void setVelViento(InputField input)
    {
        // Commas become dots and the text is parsed with the invariant culture, so 12,5 and 12.5
        // both give 12.5. Text that does not parse, such as 1.234,5 (which becomes 1.234.5),
        // leaves windSpeed unchanged.
        if (float.TryParse(input.text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out float valor)) this.windSpeed = valor;
    }
    public void setStandardLoad(InputField input)
    {
        // Same parsing rule as setVelViento; unparsable text keeps the previous standardLoad.
        if (float.TryParse(input.text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out float valor)) this.standardLoad = valor;
    }
    public void setFloorQuality(InputField input)
    {
        // Same parsing rule as setVelViento; unparsable text keeps the previous floorQuality.
        if (float.TryParse(input.text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out float valor)) this.floorQuality = valor;
    }
    /// <summary>
    /// Height is entered in mm and scene units are metres. The first node is set to that height and,
    /// while it has no post, a post bottom is cloned that distance below it.
    /// </summary>
    public void setStructureHeight(InputField input)
    {
        // Unlike the setters above, this uses float.Parse with the current culture, so text that
        // is not a number throws a FormatException before anything changes. Example: 2500 moves
        // the first node to y = 2.5.
        this.structureHeight = float.Parse(input.text);
        this.firstNode.transform.position =new Vector3(this.firstNode.transform.position.x, this.structureHeight/1000, this.firstNode.transform.position.z);
        // calculateStructure is called directly only in the else branch, when a post already
        // exists; the clone branch does not call it here.
        if (this.firstNode.postNode == null)
            this.firstNode.cloneNode("postdown", this.structureHeight / 1000f, false);
        else
            calculateStructure();
    }

    /// <summary>
    /// Maps a dropdown index 0, 1 or 2 to a preset value and writes it into sueloInput; any other
    /// index is written unchanged as its own number.
    /// </summary>
    public void changeValueFloor(int a)
    {
        switch (a)
        {
            case 0:
                a = 8;
                break;
            case 1:
                a = 15;
                break;
            case 2:
                a = 22;
                break;
        }
        sueloInput.text = a.ToString();
    }
    /// <summary>
    /// Same mapping scheme for loadInput; index 2 writes 0, and any other unlisted index is written
    /// as itself.
    /// </summary>
    public void changeValueLoad(int a)
    {
        switch (a)
        {
            case 0:
                a = 11;
                break;
            case 1:
                a = 12;
                break;
            case 2:
                a = 0;
                break;
        }
        loadInput.text = a.ToString();
    }
    /// <summary>
    /// On mouse release, node meshes are shown when the selected target is a node of this structure
    /// and hidden when nothing is selected and there is more than one node. A selection elsewhere
    /// leaves them as they are.
    /// </summary>
    void LateUpdate()
    {
        if (Input.GetMouseButtonUp(0))
        {
            gz = cameraController.currentCamera.GetComponent<TransformGizmo>();
            Transform targetRoot = gz.mainTargetRoot;
            if (targetRoot != null)
            {
                if (targetRoot.parent.gameObject == this.gameObject)
                {
                    foreach (var n in nodes)
                    {
                        n.GetComponent<MeshRenderer>().enabled = true;
                    }

                }
            }
            else
            {
                if (nodes.Count > 1)
                {
                    foreach (var n in nodes)
                    {
                        n.GetComponent<MeshRenderer>().enabled = false;
                    }
                }
            }

        }
    }
    // Update is called once per frame
    void Update()
    {
        // Both press and release of the left button recalculate the structure while one of its
        // nodes is selected; otherwise the gizmo goes back to all transform types.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
        {
            gz = cameraController.currentCamera.GetComponent<TransformGizmo>();
            Transform targetRoot = gz.mainTargetRoot;
            if (targetRoot != null)
            {
                if (targetRoot.parent.gameObject == this.gameObject)
                {
                    this.calculateStructure();
                }
                else
                {
                    gz.transformTypeALL();
                }
            }
            else
            {
                gz.transformTypeALL();
            }
        }
    }
    /// <summary>
    /// Must run after any change to nodes or their measures. It rebuilds pairs, cycles and planes,
    /// then calls calculateProfiles, which needs all three.
    /// </summary>
    public void calculateStructure()
    {
        // Rebuilt on each call from the serialized fields, in the order 6x6, 6x8, 6x10, 6x12,
        // which is the order sizing tries them.
        standardProfilesList = new List<ProfileModel>();
        standardProfilesList.Add(perfil6x6);
        standardProfilesList.Add(perfil8x6);
        standardProfilesList.Add(perfil10x6);
        standardProfilesList.Add(perfil12x6);
        pairs = new List<Tuple<NodeController, NodeController>>();
        Debug.Log("Calculando vigas");
        // Counters restart so measure labels run 1, 2, ... for posts and A, B, ... for beams, in
        // the order nodes and their measures are visited; groupPairs restarts them again for
        // profile ids.
        this.postNo = 1;
        this.beamNo = 1;
        foreach (NodeController n in nodes)
        {
            foreach (MeasureController measure in n.measures.Values)
            {
                // An inactive measure yields no pair, so it takes no part in grouping or in the
                // cycle search.
                if (measure.gameObject.activeSelf)
                {
                    // Posts and beams are told apart only by the substring Post in the measure
                    // object's name.
                    if (measure.gameObject.name.Contains("Post"))
                    {
                        measure.name = this.postNo.ToString();
                        this.postNo++;
                        Tuple<NodeController,NodeController> postpair = Tuple.Create<NodeController, NodeController> (measure.mA.GetComponent<NodeController>(), measure.mB.GetComponent<NodeController>());
                        pairs.Add(postpair);
                    }
                    else
                    {
                        measure.name = ConvertNumberToLetter(this.beamNo);
                        Tuple<NodeController,NodeController> newpair= Tuple.Create<NodeController, NodeController>(new NodeController(), new NodeController());
                        // Beams are oriented so Item1 has the larger z when both ends share x, and
                        // otherwise the larger x; for ends at x = 0 and x = 3, the x = 3 node is
                        // Item1. groupPairs relies on this: after sorting by descending midpoint,
                        // a continuing segment's Item1 equals the previous Item2.
                        if (measure.mA.transform.position.x == measure.mB.transform.position.x)
                        {
                            if (measure.mA.transform.position.z > measure.mB.transform.position.z)
                            {
                                newpair = Tuple.Create<NodeController, NodeController>(measure.mA.GetComponent<NodeController>(), measure.mB.GetComponent<NodeController>());
                            }
                            else
                            {
                                newpair = Tuple.Create<NodeController, NodeController>(measure.mB.GetComponent<NodeController>(), measure.mA.GetComponent<NodeController>());
                            }

                        }
                        else
                        {
                            if (measure.mA.transform.position.x > measure.mB.transform.position.x)
                            {
                                newpair = Tuple.Create<NodeController, NodeController>(measure.mA.GetComponent<NodeController>(), measure.mB.GetComponent<NodeController>());
                            }
                            else
                            {
                                newpair = Tuple.Create<NodeController, NodeController>(measure.mB.GetComponent<NodeController>(), measure.mA.GetComponent<NodeController>());
                            }
                        }
                        pairs.Add(newpair);
                        this.beamNo++;
                    }

                }
            }
        }

        // DFS starts from every node and can close a loop in either direction, so the same loop is
        // returned several times.
        var chordlessCycles = FindChordlessCycles(nodes, pairs);

        Debug.Log("Chordless Cycles:");

        foreach (var cycle in chordlessCycles)
        {
            Debug.Log(string.Join(" -> ", cycle.Select(node => node.name)));
        }
        List<List<NodeController>> removeEquivalentInnerCycles=new List<List<NodeController>>();

        // Keeps the first cycle found for each node set, so A-B-C-D and C-D-A-B count as one.
        foreach (var cycleA in chordlessCycles)
        {

            bool isequivalentCycle = false;
            foreach (var cycleB in removeEquivalentInnerCycles)
            {
                if (AreCyclesEquivalent(cycleA, cycleB))
                {
                    isequivalentCycle = true;
                    break;
                }
            }
            if (!isequivalentCycle)
            {
                removeEquivalentInnerCycles.Add(cycleA);
            }
        }

        Debug.Log("Smaller Cycles:");

        foreach (var cycle in removeEquivalentInnerCycles)
        {
            Debug.Log(string.Join(" -> ", cycle.Select(node => node.name)));
        }

        Debug.Log("Inner Cycles:");
        // The previous planes are destroyed together with their container before new ones are
        // made.
        if(cyclesPlanes!=null){
            Destroy(cyclesPlanes);
        }
        cyclesPlanes = new GameObject("CyclePlanes");
        cyclesPlanes.transform.parent=this.transform;
        planes=new List<PlaneForceController>();
        // Drops any cycle that encloses smaller ones; a 2x1 grid keeps its two four-node squares
        // and loses the six-node outer loop.
        var removeParentcycles = RemoveParentcycles(removeEquivalentInnerCycles);
        planesCycles = new List<PlaneForceController>();
        foreach (var chordlessCycle in removeParentcycles)
        {
            string cyclename = string.Join(" -> ", chordlessCycle.Select(node => node.name));
            Debug.Log(cyclename);
            GameObject planeObject = new GameObject(cyclename);
            planeObject.transform.parent = cyclesPlanes.transform;
            // Every plane starts uniform with standardLoad. plane.nodes holds the cycle's
            // transforms, which GetLoadProfile later matches against both ends of a segment.
            PlaneForceController plane = planeObject.AddComponent<PlaneForceController>();
            plane.structurecontroller = this;
            plane.nodes = chordlessCycle.Select(x=> x.transform).ToList();
            plane.loadtype = PlaneForceController.loadType.Uniform;
            plane.load = this.standardLoad;
            plane.CreatePlane();
            planesCycles.Add(plane);

        }
        // Runs with the pairs and planesCycles built in this call.
        calculateProfiles();
    }

    /// <summary>
    /// Order matters: groupPairs creates listProfiles, afferenceCalc sizes each profile, the report
    /// reads the sized values, and connections are chosen from the profile names set during sizing.
    /// </summary>
    public void calculateProfiles()
    {
        groupPairs();
        afferenceCalc();
        showOutputResult();
        conectionsCalc();
    }

    /// <summary>
    /// Writes one tab-separated line per profile: id, section name, length label, check, wind speed
    /// as a whole number in km/h, deflection to two decimals and reaction as a whole number. Posts
    /// are listed before beams, prefixed POSTE and VIGA respectively.
    /// </summary>
    private void showOutputResult()
    {
        string postresult = "";
        string beamresult = "";
        foreach (StructureProfile profile in listProfiles.Values)
        {
            string result = profile.profileID + "(" + profile.measure.sublabeltop.text + ")\t " + profile.measure.sublabel.text + "mm\t" + profile.check + "\t" + string.Format("{0:0}", profile.velViento) + "km/h\t" + string.Format("{0:0.00}", profile.AuDl) + "cm\t" + string.Format("{0:0}", profile.react) + "kg\n";
            if (profile.profileDirection == StructureProfile.direction.post)
            {
                postresult += "POSTE" + result;
            }
            else
            {
                beamresult += "VIGA" + result;
            }
        }
        this.outputResult.text = postresult + "\n" + beamresult;
    }

    /// <summary>
    /// Adds two connection models per profile based on its section name: posts get two different
    /// ids, beams the same id twice. A name outside the four known ones adds nothing.
    /// </summary>
    private void conectionsCalc()
    {
        if(profiles!=null){
            Destroy(conections);
        }
        conections = new GameObject("conections");
        conections.transform.parent=this.transform;
        foreach (StructureProfile profile in listProfiles.Values)
        {

            if (profile.profileDirection == StructureProfile.direction.post)
            {
                switch (profile.profileName)
                {
                    case "6x6":
                        createConection(conections, "1465");
                        createConection(conections, "1469");
                        break;
                    case "6x8":
                        createConection(conections, "1466");
                        createConection(conections, "1470");
                        break;
                    case "6x10":
                        createConection(conections, "1467");
                        createConection(conections, "1471");
                        break;
                    case "6x12":
                        createConection(conections, "1468");
                        createConection(conections, "1472");
                        break;
                }

            }else{
                switch (profile.profileName)
                {
                    case "6x6":
                        createConection(conections, "1473");
                        createConection(conections, "1473");
                        break;
                    case "6x8":
                        createConection(conections, "1474");
                        createConection(conections, "1474");
                        break;
                    case "6x10":
                        createConection(conections, "1475");
                        createConection(conections, "1475");
                        break;
                    case "6x12":
                        createConection(conections, "1476");
                        createConection(conections, "1476");
                        break;
                }
            }

        }
    }

    /// <summary>
    /// Creates an empty child under parent and initializes a ModelController on it with an
    /// Elemento3d that carries only id.
    /// </summary>
    private void createConection(GameObject parent, string id)
    {
        Elemento3d data=new Elemento3d();
        data.id = id;
         GameObject connectionObject=new GameObject("conection");
        connectionObject.transform.parent = parent.transform;
        connectionObject.AddComponent<ModelController>().init(data);
    }

    /// <summary>
    /// The first pass links each profile to neighbouring posts and perpendicular beams and sizes
    /// every beam. The second pass sizes posts, which needs the react and Wy values the first pass
    /// stored on the beams.
    /// </summary>
    private void afferenceCalc()
    {
        float standarWindspeed = this.windSpeed;
        foreach (StructureProfile profile in listProfiles.Values)
        {
            // Collected fresh for each profile and assigned once the inner loop has seen every
            // other profile.
            List<StructureProfile> startprofiles = new List<StructureProfile>();
            List<StructureProfile> endprofiles = new List<StructureProfile>();
            foreach (StructureProfile prof in listProfiles.Values)
            {
                if (prof != profile && prof.profileDirection != StructureProfile.direction.none)
                {
                    if (prof.profileDirection == StructureProfile.direction.post)
                    {
                        // A post whose start shares x and z with this profile's start becomes
                        // startPost; a later match overwrites an earlier one.
                        if (prof.start.transform.position.x == profile.start.transform.position.x && prof.start.transform.position.z == profile.start.transform.position.z)
                        {
                            profile.startPost = prof;
                        }
                        else if (prof.profileDirection == StructureProfile.direction.post && prof.start.transform.position.x == profile.end.transform.position.x && prof.end.transform.position.z == profile.end.transform.position.z)
                        {
                            profile.endPost = prof;
                        }
                    }
                    else if (profile.profileDirection != prof.profileDirection)
                    {
                        // A perpendicular beam touches this profile's start when that point lies
                        // on the beam's line: same x and z within its span, or same z and x within
                        // its span, bounds included. A post's start and end share x and z, so its
                        // start and end lists come out identical.
                        if ((profile.start.transform.position.x == prof.start.transform.position.x && isInside(profile.start.transform.position.z, prof.start.transform.position.z, prof.end.transform.position.z)) || (profile.start.transform.position.z == prof.start.transform.position.z && isInside(profile.start.transform.position.x, prof.start.transform.position.x, prof.end.transform.position.x)))
                        {
                            startprofiles.Add(prof);
                        }
                        if ((profile.end.transform.position.x == prof.start.transform.position.x && isInside(profile.end.transform.position.z, prof.start.transform.position.z, prof.end.transform.position.z)) || (profile.end.transform.position.z == prof.start.transform.position.z && isInside(profile.end.transform.position.x, prof.start.transform.position.x, prof.end.transform.position.x)))
                        {
                            endprofiles.Add(prof);
                        }
                    }
                }
            }
            profile.startProfiles = startprofiles;
            profile.endProfiles = endprofiles;

        // Only beams are sized here; posts wait for the second loop.
        if (profile.profileDirection != StructureProfile.direction.post)
        {
            int mpos = standardProfilesList.Count() - 1;
            // Each candidate is applied as it is tried. If none passes, the loop ends with the
            // largest applied and mpos keeps naming it, so the part data names that profile.
            for (int i = 0; i < standardProfilesList.Count(); i++)
            {
                // CalcProfile writes its results and colour straight onto profile, so after the
                // loop the profile shows the figures of the last candidate tried.
                LoadResultModel loadresult = CalcProfile(standarWindspeed, profile, standardProfilesList[i]);

                profile.profileName = standardProfilesList[i].Name;
                profile.setProfile(standardProfilesList[i].Name,true);
                profile.measure.sublabeltop.text = profile.profileName;

                // A candidate passes when its limit wind speed is above the design speed and the
                // combined ratio SSIt is at most 1; setting i to Count ends the loop.
                if (loadresult.VelViento > standarWindspeed && loadresult.SSIt <= 1)
                {
                    mpos = i;
                    i = standardProfilesList.Count();
                }
            }
           
            // createProfile adds a ModelController to each profile it makes, so this normally
            // finds one.
            var modelcontroller=profile.gameObject.GetComponent<ModelController>();
            if (modelcontroller != null)
            {
                // Part id and name come from the candidate at mpos, which is either the first one
                // that passed or the last in the list.
                modelcontroller.elemento.id = standardProfilesList[mpos].ModelId.ToString();
                modelcontroller.elemento.nombre = standardProfilesList[mpos].Name;
                modelcontroller.elemento.categoria = "VIGA";
                // Length is stored in millimetres, e.g. 2.4 becomes 2400, and written with four
                // decimals into the parameters JSON.
                modelcontroller.elemento.largo = profile.getLenght() * 1000;
                var parameters = new SimpleJSON.JSONObject();
                parameters.Add("largo", modelcontroller.elemento.largo.ToString("F4"));
                parameters.Add("tipo", modelcontroller.elemento.categoria);
                modelcontroller.elemento.parameters = parameters.ToString();
                modelcontroller.elemento.descripcion = modelcontroller.elemento.categoria+" "+ modelcontroller.elemento.largo + " mm";
            }
        }
        }



        // Runs only after every beam is sized, because CalcProfileUpright reads react and Wy from
        // the beams in each post's startProfiles.
        foreach (StructureProfile profile in listProfiles.Values)
        {
            if (profile.profileDirection == StructureProfile.direction.post)
            {
                int mpos = standardProfilesList.Count() - 1;
                for (int i = 0; i < standardProfilesList.Count(); i++)
                {
                    LoadResultModel loadresult = CalcProfileUpright(standarWindspeed, profile, standardProfilesList[i]);
                    profile.profileName = standardProfilesList[i].Name;
                    profile.setProfile(standardProfilesList[i].Name, false);
                    profile.measure.sublabeltop.text = profile.profileName;

                    // Posts are judged on Ise1, which CalcProfileUpright sets to its moment ratio,
                    // instead of SSIt.
                    if (loadresult.VelViento > standarWindspeed && loadresult.Ise1 <= 1)
                    {
                        mpos = i;
                        i = standardProfilesList.Count();
                    }
                }
                var modelcontroller=profile.gameObject.GetComponent<ModelController>();
                // The summed lengths of the x and z beams at the post's end decide its
                // orientation. Example: x beams of 3 and z beams of 4 and 4 give 8 > 3, so the
                // section is turned 90 degrees about the left axis. Each calculation starts from a
                // freshly created profile, so the rotation does not build up.
                float xsum = 0f, zsum = 0f;
                foreach (StructureProfile prof in profile.endProfiles)
                {
                    if (prof.profileDirection == StructureProfile.direction.x)
                    {
                        xsum += prof.getLenght();
                    }
                    if (prof.profileDirection == StructureProfile.direction.z)
                    {
                        zsum += prof.getLenght();
                    }

                }
                if (zsum > xsum)
                {
                     
                    profile.profile.transform.Rotate(Vector3.left, 90);
                }
                if (modelcontroller != null)
                {
                    modelcontroller.elemento.id = standardProfilesList[mpos].ModelId.ToString();
                    modelcontroller.elemento.nombre = standardProfilesList[mpos].Name;
                    modelcontroller.elemento.largo = profile.getLenght() * 1000;
                    modelcontroller.elemento.categoria = "POSTE";
                    var parameters = new SimpleJSON.JSONObject();
                    parameters.Add("largo", modelcontroller.elemento.largo.ToString("F4"));
                    parameters.Add("tipo", modelcontroller.elemento.categoria);
                    modelcontroller.elemento.parameters = parameters.ToString();
                    modelcontroller.elemento.descripcion = modelcontroller.elemento.categoria+" "+ modelcontroller.elemento.largo + " mm";
                }
            }
        }
    }

    /// <summary>
    /// Checks a post loaded by the reactions of the beams meeting its start. Every result and a
    /// colour are written onto the profile, and the same values are returned.
    /// </summary>
    public LoadResultModel CalcProfileUpright(float windspeed, StructureProfile profile, ProfileModel material)
    {

        // Divides afferenceDivisionDist in the three wind-speed terms below.
        float alimit = 2;
        float reaction = 0;
        float wy_up = 0;
        float afferenceDivisionDist = profile.getSupportingLenght();
        float deadload_up = profile.load;

        // A beam carried by posts at both ends passes half its reaction and Wy; any other beam
        // passes all of it. Example: reactions of 400 (posts at both ends) and 300 give 200 + 300
        // = 500.
        foreach (StructureProfile prof in profile.startProfiles)
        {
            float afferenceDivision = 1;
            if (prof.startPost != null && prof.endPost != null)
            {
                afferenceDivision = 2;
            }
            reaction += prof.react / afferenceDivision;
            wy_up += prof.Wy / afferenceDivision;
        }
        // Continuing the example, 500 * 0.1 gives 50.
        float loadresultante = reaction * 0.1f;



        float f_y_up = fy;


        // Factored moment 1.6 * load * L * L / 2; with 50 and L = 2.5 this is 1.6 * 50 * 2.5 *
        // 1.25 = 250.
        float sumswickTemp = 1.6f * loadresultante * profile.getLenght() * (profile.getLenght() / 2);



        f_y_up = fy;


        // Capacity is Zxx * fy / 100, reduced by 0.9. The moment divided by it gives Vse1_up, and
        // anything above 1 fails.
        float Ms_up = material.Zxx * f_y_up / 100;

        float Msd_up = Ms_up * 0.9f;
        float Vse1_up = sumswickTemp / Msd_up;
        float y_up = material.Ixx;

        // Deflection uses the summed Wy, the length in centimetres (L * 100) cubed, and the
        // section's Ixx.
        float DL_up_load = 0.2f * wy_up * Mathf.Pow(profile.getLenght() * 100, 3) / (3 * y_up * 700000f);

        // Inverts the moment formula: reduced capacity times 0.9 over 1.6 * L * L / 2, divided by
        // 0.1 and scaled by 2 over the supporting length. It feeds the three wind-speed terms.
        float x8 = 0.9f * (Ms_up * 0.9f) / (1.6f * profile.getLenght() * (profile.getLenght() / 2)) / 0.1f * 2/ afferenceDivisionDist;

        string check = "CHECKS";
        // The limit is the length in centimetres over 240, rounded to two decimals: L = 2.5 gives
        // 250 / 240 = 1.0417, stored as 1.04.
        float A_limit_up = Mathf.Round((profile.getLenght() * 100 / 240 * 100)) / 100;
        // Strength is tested first, so a post that fails both tests is reported as FAIL, not
        // DEFLECTS.
        if (Vse1_up > 1)
            check = "FAIL";
        else if (DL_up_load > A_limit_up)
            check = "DEFLECTS";


        // The angle is fixed at 0, so the cosine is 1 and the terms reduce to plain load
        // differences.
        float angle1 = 0f;
        float cosenoalfa = Mathf.Cos(angle1 * Mathf.PI / 180);
        float ssx4 = Mathf.Abs(((x8 / (afferenceDivisionDist / alimit) / cosenoalfa) - 1.2f * (deadload_up) - 0) / 0.5f);
        float ssx1 = Mathf.Abs(((x8 / (afferenceDivisionDist / alimit) / cosenoalfa) - 1.2f * (deadload_up) - 0f) / 1f);
        float sstemp = Mathf.Abs(((x8 / (afferenceDivisionDist / alimit) / cosenoalfa) - 0.9f * (deadload_up)) / 1.3f);
        Debug.Log("---------Calculo postes--------");
        Debug.Log(sstemp);
        Debug.Log(ssx1);
        Debug.Log(ssx4);
        // The smallest of the three absolute terms sets the speed.
        float minss = Mathf.Min(ssx4, ssx1, sstemp);
        Debug.Log(minss);

        // Converts the term back into a speed: sqrt(minss * 10 / 0.613) gives m/s, and dividing by
        // 1000 / 3600 gives km/h, which is rounded. Example: minss 6.13 gives sqrt(100) = 10 m/s,
        // which is 36 km/h.
        float velViento = Mathf.RoundToInt(Mathf.Sqrt(minss * 10f / 0.613f) / (1000f / 3600f));

        profile.Wy = wy_up;
        profile.Alimit = A_limit_up;
        profile.AuDl = DL_up_load;
        profile.Ise1 = Vse1_up;
        profile.react = reaction;
        profile.check = check;
        profile.velViento = velViento;
        // Green for CHECKS, red for a strength failure, yellow when only the deflection limit is
        // exceeded.
        if (check == "CHECKS")
        {
            profile.setColorProfile(Color.green);
        }
        else if (Vse1_up > 1)
        {
            profile.setColorProfile(Color.red);
        }
        else
        {
            profile.setColorProfile(Color.yellow);
        }

        LoadResultModel calc = new LoadResultModel
        {
            Wy = wy_up,
            Alimit = A_limit_up,
            AuDl = DL_up_load,
            Ise1 = Vse1_up,
            React = reaction,
            Check = check,
            VelViento = velViento,
        };
        Debug.Log(calc.Wy);
        return calc;
    }

    /// <summary>
    /// Checks a beam against its plane loads and the given wind speed. It writes stress ratios,
    /// deflection, reaction, check text, limit speed and colour onto the profile and returns the
    /// same values.
    /// </summary>
    public LoadResultModel CalcProfile(float windspeed, StructureProfile profile, ProfileModel material)
    {
        float service_deadload = profile.load;

        // alfa is 4 for a beam with no plane load and 2 otherwise; it divides the length and the
        // supporting length in the load and deflection terms.
        float alfa = service_deadload == 0 ? 4 : 2;
        float length = profile.getLenght();
        float afferenceDivisionDist = profile.getSupportingLenght();
        // Wind term 0.613 * v * v / 10 with v in m/s: 36 km/h is 10 m/s and gives 6.13.
        float servicewindload = 0.613f * ((Mathf.Pow(windspeed * 1000f / 3600f, 2) / 10f));
        Debug.Log("wind:" + servicewindload);
        ///////////////////Loads
        float includeAngle = 1;

        // With the angle fixed at 0, the sine is 0 and the cosine is 1, so every y combination is
        // 0 and only the x combinations matter.
        float angle = 0f;
        float cosenoalfa = Mathf.Cos(angle * Mathf.PI / 180);
        float senoalfa = Mathf.Sin(angle * Mathf.PI / 180);
       

        // Seven factored combinations of dead load and wind; the largest one governs.
        float loaddl_1y = 1.4f * service_deadload * includeAngle * senoalfa;
        float loaddl_1x = 1.4f * service_deadload * includeAngle * cosenoalfa;

        float loadvien_vdl_15y = ((1.2f * service_deadload) + (1.5f * servicewindload)) * includeAngle * senoalfa;
        float loadvien_dl_15x = ((1.2f * service_deadload) + (1.5f * servicewindload)) * includeAngle * cosenoalfa;

        float loadvien_vdl_05y = ((1.2f * service_deadload) + (0.5f * servicewindload)) * includeAngle * senoalfa;
        float loadvien_dl_05x = ((1.2f * service_deadload) + (0.5f * servicewindload)) * includeAngle * cosenoalfa;

        float loadvien_vdl_1y = ((1.2f * service_deadload) + (1f * servicewindload)) * includeAngle * senoalfa;
        float loadvien_dl_1x = ((1.2f * service_deadload) + (1f * servicewindload)) * includeAngle * cosenoalfa;

        float loaddl_12y = 1.2f * service_deadload * includeAngle * senoalfa;
        float loaddl_12x = 1.2f * service_deadload * includeAngle * cosenoalfa;

        float loadvien_vdl_09y = ((0.9f * service_deadload) + (1.6f * servicewindload)) * includeAngle * senoalfa;
        float loadvien_dl_09x = ((0.9f * service_deadload) + (1.6f * servicewindload)) * includeAngle * cosenoalfa;

        float loadvien_vdl_1_Ey = ((1f * service_deadload) + (0.75f * servicewindload)) * includeAngle * senoalfa;
        float loadvien_dl_1_Ex = ((1f * service_deadload) + (0.75f * servicewindload)) * includeAngle * cosenoalfa;

        // Example with no dead load and a wind term of 6.13: the x combinations are 0, 9.195,
        // 3.065, 6.13, 0, 9.808 and 4.5975, so sumsx is 9.808.
        float sumsy = Mathf.Max(loaddl_1y, loadvien_vdl_15y, loadvien_vdl_05y, loadvien_vdl_1y, loaddl_12y, loadvien_vdl_09y, loadvien_vdl_1_Ey);
        float sumsx = Mathf.Max(loaddl_1x, loadvien_dl_15x, loadvien_dl_05x, loadvien_dl_1x, loaddl_12x, loadvien_dl_09x, loadvien_dl_1_Ex);

        // Continuing, L = 3 and alfa = 4 give rx = 0.75 * 9.808 = 7.356, and the moment is 7.356 *
        // 9 / 8 = 8.2755.
        float rx = (length / alfa) * sumsx / includeAngle;
        float ry = (length / alfa) * sumsy / includeAngle;
        float sumsx2 = rx * Mathf.Pow(length, 2) / 8;
        float sumsy2 = ry * Mathf.Pow(length, 2) / 8;
        // Capacity is 0.9 * Zxx * fy / 100, and ssx is the moment ratio for the candidate being
        // tried.
        float psd = 0.9f * material.Zxx * fy / 100;
        float ssx = sumsx2 / psd;

        //////////VIENTOS
        float psdwind = 0.9f * material.Zxx * fy / 100;
        // With ry at 0 this ratio is 0, so SSIt equals ssx.
        float ssywind = sumsy2 / psdwind;

        float ssitemp = ssywind + ssx;


        float y = material.Ixx;
        float Ldl_load = (service_deadload + servicewindload) * (afferenceDivisionDist / alfa) * Mathf.Pow(length, 2) / 8 * 100 * (Mathf.Pow(length * 100, 2)) / (9.6f * y * 700000);
        // The limit is the length in centimetres over 240. vse1 uses this unrounded limit, while
        // the stored Alimit is rounded to two decimals further down.
        float lim = (length * 100 / 240) ;
        float vse1 = Ldl_load / lim;

        // A beam with posts at both ends splits its reaction between them: rx * L / 2 instead of
        // rx * L.
        float reactionsvigas = 1;
        if( profile.startPost != null && profile.endPost!=null){
            reactionsvigas = 2;
        }
        float reaction = ((rx * length) / reactionsvigas) ;

        // Inverts the capacity into a load per unit length scaled by 0.89, then subtracts factored
        // dead load in three ways; the smallest of these sets the limit wind speed.
        float fi = psd * 8 / Mathf.Pow(length, 2) * 0.89f;
        float x881 = ((fi / (afferenceDivisionDist / alfa) / cosenoalfa) - 1.2f * (service_deadload) - 1.6f * (service_deadload)) / 0.5f;
        float x882 = ((fi / (afferenceDivisionDist / alfa) / cosenoalfa) - 1.2f * (service_deadload) - 0.5f * (service_deadload)) / 1f;
        float x883 = ((fi / (afferenceDivisionDist / alfa) / cosenoalfa) - 0.9f * (service_deadload)) / 1.3f;
        float loadresultante = Mathf.Min(x881, x882, x883) * 10f / 0.613f;
        // Speed in m/s from the wind term, divided by 0.2777778 for km/h and reduced by 1.
        // Example: a minimum of 6.13 gives 10 m/s, which is 36 km/h, stored as 35. A negative
        // minimum makes Sqrt return NaN, and NaN fails the speed comparison in afferenceCalc, so
        // that candidate cannot pass.
        float velvientocalculado = Mathf.Sqrt(loadresultante);
        float convertervelvienocalculado = 0.2777778f;
        float velVientoKmn = (velvientocalculado / convertervelvienocalculado)-1;






        string check = "CHECKS";


        // FAIL when the combined ratio is above 1; otherwise DEFLECTS when the deflection is above
        // the limit.
        if (ssitemp > 1)
            check = "FAIL";
        else if (Ldl_load > lim)
            check = "DEFLECTS";

        lim = (Mathf.Round(lim * 100)) / 100;
        profile.SSIx = ssx;
        profile.SSIy = ssywind;
        profile.SSIt = ssitemp;
        profile.Wy = rx;
        profile.Alimit = lim;
        profile.AuDl = Ldl_load;
        profile.Ise1 = vse1;
        profile.Ise1 = vse1;
        profile.react = reaction;
        profile.check = check;
        profile.velViento = velVientoKmn;
        if (check == "CHECKS")
        {
            profile.setColorProfile(Color.green);
        }
        else if (ssitemp > 1)
        {
            profile.setColorProfile(Color.red);
        }
        else
        {
            profile.setColorProfile(Color.yellow);
        }

        return new LoadResultModel(ssx, ssywind, ssitemp, rx, lim, Ldl_load, vse1, reaction, check, velVientoKmn);
    }

    /// <summary>
    /// Works from passed values and an earlier LoadResultModel instead of a profile. It writes
    /// nothing onto any profile, sets no colour, and returns calcResult.React unchanged.
    /// </summary>
    public LoadResultModel CalcProfileUpright(float windspeed, float deadload, float afferenceDivision, float length, float supportingLength, ProfileModel profile, LoadResultModel calcResult)
    {

        int alimit = 1;
        float A_limit_up = 0;

        float loadresultante = calcResult.React * 0.1f;

        float f_y_up = 0;



        float sumswickTemp = 1.6f * loadresultante * length * (length / 2);





        float Ms_up = profile.Zxx * f_y_up / 100;

        float Msd_up = Ms_up * 0.9f;
        float Vse1_up = sumswickTemp / Msd_up;
        float y_up = profile.Ixx;

        float DL_up_load = 0.2f * calcResult.Wy * Mathf.Pow(length * 100, 3) / (3 * y_up * alimit);

        float x8 = 0.9f * (Ms_up * 0.9f) / (1.6f * length * (length / 2)) / 0.1f * 2 / supportingLength;

        string check = "CHECKS";
        if (Vse1_up > 1)
            check = "FAIL";
        else if (DL_up_load > A_limit_up)
            check = "DEFLECTS";
        A_limit_up = (float)Math.Round(length * 100 / 240 * 100) / 100;


        float angle1 = 0f;
        float cosenoalfa = Mathf.Cos(angle1 * Mathf.PI / 180);
        float ssx4 = Mathf.Abs(((x8 / (supportingLength / afferenceDivision) / cosenoalfa) - 1.2f * deadload - 0) / 0.5f);
        float ssx1 = Mathf.Abs(((x8 / (supportingLength / afferenceDivision) / cosenoalfa) - 1.2f * deadload - 0f) / 1f);
        float sstemp = Mathf.Abs(((x8 / (supportingLength / afferenceDivision) / cosenoalfa) - 0.9f * deadload) / 1.3f);
        Debug.Log("---------Calculo postes--------");
        Debug.Log(sstemp);
        Debug.Log(ssx1);
        Debug.Log(ssx4);
        float minss = Mathf.Min(ssx4, ssx1, sstemp);
        Debug.Log(minss);

        // Same speed conversion as the profile-based overload, rounded to whole km/h.
        float loadresultanteWind = minss * 10f / 0.613f;
        float velViento = Mathf.Round(Mathf.Sqrt(loadresultanteWind) / 0.2777778f);

        LoadResultModel calc = new LoadResultModel
        {
            Alimit = A_limit_up,
            AuDl = DL_up_load,
            Ise1 = Vse1_up,
            React = calcResult.React,
            Check = check,
            VelViento = velViento,
        };
        Debug.Log(calc);
        return calc;
    }

    /// <summary>
    /// Inclusive range test that accepts the bounds in either order: isInside(3, 5, 1) is true, and
    /// so is isInside(1, 5, 1).
    /// </summary>
    bool isInside(float target, float bound1, float bound2)
    {
        float lower = Math.Min(bound1, bound2);
        float upper = Math.Max(bound1, bound2);

        return target >= lower && target <= upper;
    }

    /// <summary>
    /// Turns pairs into StructureProfile objects. Each post becomes its own profile, while
    /// collinear beam segments are merged into longer profiles whose load is the sum of the plane
    /// loads along them.
    /// </summary>
    private void groupPairs()
    {
        if(profiles!=null){
            Destroy(profiles);
        }
        profiles = new GameObject("profiles");
        profiles.transform.parent=this.transform;
        // Clears the profiles and restarts numbering, so ids begin again at 1 and A on each
        // recalculation.
        listProfiles = new Dictionary<int, StructureProfile>();
        beamNo = 1;
        postNo = 1;
        mergedInX = new List<NodeController>();
        mergedInZ = new List<NodeController>();
        gruposDePerfilesX = new Dictionary<float, List<Tuple<NodeController, NodeController>>>();
        gruposDePerfilesZ = new Dictionary<float, List<Tuple<NodeController, NodeController>>>();
        gruposDePerfilesUp = new Dictionary<float, List<Tuple<NodeController, NodeController>>>();
        foreach (Tuple<NodeController, NodeController> segment in pairs)
        {
            string perfile = "x";
            float centralValue = 0;
            bool close = false;
            // Classification uses exact float equality. Equal x and y go to the x group keyed by
            // x, equal z and y to the z group keyed by z, and equal x and z make a post. A pair
            // that matches none of these, such as a diagonal, makes no profile.
            if (segment.Item1.transform.position.x == segment.Item2.transform.position.x && segment.Item1.transform.position.y == segment.Item2.transform.position.y)
            {
                perfile = "x";
                centralValue = segment.Item1.transform.position.x;
                close = true;
            }
            else if (segment.Item1.transform.position.z == segment.Item2.transform.position.z && segment.Item1.transform.position.y == segment.Item2.transform.position.y)
            {
                perfile = "z";
                centralValue = segment.Item1.transform.position.z;
                close = true;
            }
            else if (segment.Item1.transform.position.z == segment.Item2.transform.position.z && segment.Item1.transform.position.x == segment.Item2.transform.position.x)
            {
                perfile = "up";
                centralValue = segment.Item1.transform.position.y;
                close = true;
            }
            if (close)
            {
                if (perfile == "x")
                {
                    if (gruposDePerfilesX.ContainsKey(centralValue))
                    {
                        gruposDePerfilesX[centralValue].Add(segment);
                    }
                    else
                    {
                        List<Tuple<NodeController, NodeController>> addtogroup = new List<Tuple<NodeController, NodeController>>();
                        addtogroup.Add(segment);
                        gruposDePerfilesX.Add(centralValue, addtogroup);
                    }
                }
                else if (perfile == "z")
                {
                    if (gruposDePerfilesZ.ContainsKey(centralValue))
                    {
                        gruposDePerfilesZ[centralValue].Add(segment);
                    }
                    else
                    {
                        List<Tuple<NodeController, NodeController>> addtogroup = new List<Tuple<NodeController, NodeController>>();
                        addtogroup.Add(segment);
                        gruposDePerfilesZ.Add(centralValue, addtogroup);
                    }
                }
                else if (perfile == "up")
                {
                    // Posts become profiles at once with zero load; their Up grouping is stored
                    // but not merged here.
                    createProfile(segment.Item1,segment.Item2,StructureProfile.direction.post,0, new List<PlaneForceController>());
                    if (gruposDePerfilesUp.ContainsKey(centralValue))
                    {
                        gruposDePerfilesUp[centralValue].Add(segment);
                    }
                    else
                    {
                        List<Tuple<NodeController, NodeController>> addtogroup = new List<Tuple<NodeController, NodeController>>();
                        addtogroup.Add(segment);
                        gruposDePerfilesUp.Add(centralValue, addtogroup);
                    }
                }
            }
        }

        foreach (var item in gruposDePerfilesX)
        {
            // Sorting by midpoint z, highest first, puts touching segments next to each other;
            // with the pair orientation from calculateStructure, a continuing segment starts where
            // the previous one ended.
            var organizedpoints = item.Value.OrderByDescending(elemento => (CalculateCenterPoint(elemento.Item1.transform.position, elemento.Item2.transform.position) - Vector3.zero).z);
            bool addStart = true;
            NodeController start = null, end = null;
            float load = 0;
            float addload = 0;
            List<PlaneForceController> currentPlanes = new List<PlaneForceController>();
            foreach (var segment in organizedpoints)
            {
                if (addStart)
                {
                    start = segment.Item1;
                    end = segment.Item2;
                    addStart = false;
                    addload = 0;
                    // currentPlanes accumulates across the whole run, so a plane shared by two
                    // segments is counted only once.
                    GetLoadProfile(segment.Item1, segment.Item2, StructureProfile.direction.x, currentPlanes, out addload, out currentPlanes);
                    load += addload;
                    if (!mergedInX.Contains(segment.Item1))
                    {
                        mergedInX.Add(segment.Item1);
                    }
                }
                else
                {
                    // Counts the pairs of any direction, posts included, that touch the joint
                    // node.
                    int segmentCount = pairs.Count((e) => { return e.Item1 == segment.Item1 || e.Item2 == segment.Item1; });

                    // A segment continues the run only if it starts at the current end and no post
                    // hangs below that joint; a post below or a gap closes the current profile and
                    // starts a new one.
                    if (segment.Item1 == end && segment.Item1.measurePostDOWN.mB==null && end.measurePostDOWN.mB==null )
                    {
                        // mergedInZ is still empty during this X pass, so the test always holds
                        // here. In the Z pass the matching test breaks a run at a joint with four
                        // or more pairs that X runs have already used.
                        if (segmentCount < 4 || !mergedInZ.Contains(segment.Item1))
                        {
                            end = segment.Item2;
                            addload = 0;
                            GetLoadProfile(segment.Item1, segment.Item2, StructureProfile.direction.x, currentPlanes, out addload, out currentPlanes);
                            load += addload;

                        }
                        else
                        {
                            // A joint with four or more pairs that the other direction already
                            // used splits the run even when no post is below it.
                            createProfile(start, end, StructureProfile.direction.x, load, currentPlanes);
                            start = segment.Item1;
                            end = segment.Item2;
                            load = 0;
                            currentPlanes = new List<PlaneForceController>();
                            addload = 0;
                            GetLoadProfile(segment.Item1, segment.Item2, StructureProfile.direction.x, currentPlanes, out addload, out currentPlanes);
                            load += addload;
                        }
                    }
                    else
                    {
                        createProfile(start, end, StructureProfile.direction.x, load, currentPlanes);
                        start = segment.Item1;
                        end = segment.Item2;
                        load = 0;
                        currentPlanes =  new List<PlaneForceController>();
                        addload = 0;
                        GetLoadProfile(segment.Item1, segment.Item2, StructureProfile.direction.x, currentPlanes, out addload, out currentPlanes);
                        load += addload;
                    }
                    if (!mergedInX.Contains(segment.Item1))
                    {
                        mergedInX.Add(segment.Item1);
                    }
                }
            }
            // After the loop the last run is closed. GetLoadProfile is asked once more for planes
            // holding both run ends, and the skip list stops planes already counted from being
            // added again.
            if (!mergedInX.Contains(end))
            {
                mergedInX.Add(end);
            }
            addload = 0;
            GetLoadProfile(start, end, StructureProfile.direction.x, currentPlanes, out addload, out currentPlanes);
            load += addload;
            createProfile(start, end, StructureProfile.direction.x, load, currentPlanes);
            Debug.Log("organizado");
        }
        foreach (var item in gruposDePerfilesZ)
        {
            // Mirror of the X pass, sorted by midpoint x. It runs second, so mergedInX is already
            // filled and crossings with four or more pairs split Z runs.
            var organizedpoints = item.Value.OrderByDescending(elemento => (CalculateCenterPoint(elemento.Item1.transform.position, elemento.Item2.transform.position) - Vector3.zero).x);
            bool addStart = true;
            NodeController start = null, end = null;
            float load = 0;
            float addload = 0;
            List<PlaneForceController> currentPlanes = new List<PlaneForceController>();
            foreach (var segment in organizedpoints)
            {
                if (addStart)
                {
                    start = segment.Item1;
                    end = segment.Item2;
                    addStart = false;
                    addload = 0;
                    GetLoadProfile(segment.Item1, segment.Item2, StructureProfile.direction.z, currentPlanes, out addload, out currentPlanes);
                    load += addload;
                    if (!mergedInZ.Contains(segment.Item1))
                    {
                        mergedInZ.Add(segment.Item1);
                    }
                }
                else
                {
                    int segmentCount = pairs.Count((e) => { return e.Item1 == segment.Item1 || e.Item2 == segment.Item1; });

                    if (segment.Item1 == end && segment.Item1.measurePostDOWN.mB==null && end.measurePostDOWN.mB==null)
                    {
                        if (segmentCount < 4 || !mergedInX.Contains(segment.Item1))
                        {
                            end = segment.Item2;
                            addload = 0;
                            GetLoadProfile(segment.Item1, segment.Item2, StructureProfile.direction.z, currentPlanes, out addload, out currentPlanes);
                            load += addload;
                        }
                        else
                        {
                            createProfile(start, end, StructureProfile.direction.z, load, currentPlanes);
                            start = segment.Item1;
                            end = segment.Item2;
                            load = 0;
                            currentPlanes = new List<PlaneForceController>();
                            addload = 0;
                            GetLoadProfile(segment.Item1, segment.Item2, StructureProfile.direction.z, currentPlanes, out addload, out currentPlanes);
                            load += addload;
                        }
                    }
                    else
                    {
                        createProfile(start, end, StructureProfile.direction.z, load, currentPlanes);
                        start = segment.Item1;
                        end = segment.Item2;
                        load = 0;
                        currentPlanes = new List<PlaneForceController>();
                        addload = 0;
                        GetLoadProfile(segment.Item1, segment.Item2, StructureProfile.direction.z, currentPlanes, out addload, out currentPlanes);
                        load += addload;
                    }
                    if (!mergedInZ.Contains(segment.Item1))
                    {
                        mergedInZ.Add(segment.Item1);
                    }
                }
            }
            if (!mergedInZ.Contains(end))
            {
                mergedInZ.Add(end);
            }
            addload = 0;
            GetLoadProfile(start, end, StructureProfile.direction.z, currentPlanes, out addload, out currentPlanes);
            load += addload;
            createProfile(start, end, StructureProfile.direction.z, load, currentPlanes);
            Debug.Log("organizado");
        }
    }

    /// <summary>
    /// Sums the loads of the planes in planesCycles that are not yet in loads and whose node list
    /// contains both segment ends. Uniform planes always count, OnlyY only for z profiles and OnlyX
    /// only for x profiles. Example: a segment shared by two uniform planes of 12 adds 24.
    /// </summary>
    void GetLoadProfile(NodeController start, NodeController prevEnd, StructureProfile.direction direction, List<PlaneForceController> loads, out float load, out List<PlaneForceController> loadsResult)
    {
        load = 0;
        foreach (PlaneForceController plane in planesCycles)
        {
            if (!loads.Contains(plane))
            {
                if (plane.nodes.Contains(start.transform) && plane.nodes.Contains(prevEnd.transform))
                {
                    if (plane.loadtype == PlaneForceController.loadType.Uniform)
                    {
                        load += plane.load;
                        loads.Add(plane);
                    }
                    else if (plane.loadtype == PlaneForceController.loadType.OnlyY && direction == StructureProfile.direction.z)
                    {
                        load += plane.load;
                        loads.Add(plane);

                    }
                    else if (plane.loadtype == PlaneForceController.loadType.OnlyX && direction == StructureProfile.direction.x)
                    {
                        load += plane.load;
                        loads.Add(plane);
                    }
                    else
                    {
                        load += 0;
                    }
                }
            }
        }
        // loads is changed in place and handed back as the same list.
        loadsResult = loads;
    }
    Vector3 CalculateCenterPoint(Vector3 point1, Vector3 point2)
    {
        return Vector3.Lerp(point1, point2, 0.5f);
    }
    /// <summary>
    /// Instantiates the perfil prefab under profiles and links its measure and its ends to the two
    /// nodes. Posts are numbered from postNo; every other direction is lettered from beamNo.
    /// </summary>
    void createProfile(NodeController startNode, NodeController endNode, StructureProfile.direction direction, float load, List<PlaneForceController> loads)
    {

        GameObject profile = Instantiate(Resources.Load("Prefabs/Structure/perfil")) as GameObject;
        profile.name = "perfil:" + startNode.name + " - " + endNode.name;
        profile.transform.parent = profiles.transform;
        // Every profile gets a ModelController with an empty Elemento3d, which afferenceCalc fills
        // in once a section is chosen.
        profile.AddComponent<ModelController>().init(new Elemento3d());
        StructureProfile structureProfile = profile.GetComponent<StructureProfile>();
        structureProfile.measure.mA = startNode.gameObject;
        structureProfile.measure.mB = endNode.gameObject;
        structureProfile.start = startNode;
        structureProfile.planes = loads;
        structureProfile.end = endNode;
        structureProfile.profileDirection = direction;
        structureProfile.load = load;
        if (direction == StructureProfile.direction.post)
        {
            structureProfile.profileID = this.postNo.ToString();
            postNo++;
            // A post's measure starts hidden when the top camera is active, the same state
            // cameraChanged sets.
            if (cameraController.activeCamera == "top")
            {
                structureProfile.measure.gameObject.SetActive(false);
            }
        }
        else
        {
            structureProfile.profileID = ConvertNumberToLetter(this.beamNo);
            beamNo++;
        }
        structureProfile.measure.name = structureProfile.profileID;
        structureProfile.paintProfile();
        structureProfile.measure.updateMeasure();

        // Keyed by GetHashCode; when the key already exists, the dictionary keeps its existing
        // entry.
        if (listProfiles.ContainsKey(structureProfile.GetHashCode()))
        {
            StructureProfile p = listProfiles[structureProfile.GetHashCode()];
        }
        else
        {

            listProfiles.Add(structureProfile.GetHashCode(), structureProfile);
        }


    }

    /// <summary>
    /// Takes two lines, each given by two points, and returns one point on each: a1 + s * dirA and
    /// b1 + t * dirB, with s and t built from the dot products below.
    /// </summary>
    static void JoinLines(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, out Vector3 joinedPointA, out Vector3 joinedPointB)
    {
        // Calculate direction vectors of the lines
        Vector3 dirA = a2 - a1;
        Vector3 dirB = b2 - b1;

        // Calculate the dot products
        float dotAA = Vector3.Dot(dirA, dirA);
        float dotBB = Vector3.Dot(dirB, dirB);
        float dotAB = Vector3.Dot(dirA, dirB);

        // Calculate the parameters along the lines
        float s = (dotAB * dotBB - Vector3.Dot(dirA, b1 - a1) * dotAA) / (dotAA * dotBB - dotAB * dotAB);
        float t = (dotAB * dotAA - Vector3.Dot(dirB, a1 - b1) * dotBB) / (dotAA * dotBB - dotAB * dotAB);

        // Calculate the joined points on each line
        joinedPointA = a1 + s * dirA;
        joinedPointB = b1 + t * dirB;
    }

    /// <summary>
    /// For each profile lying along another one (IsLineContained), adds its load to the other and,
    /// when the two share an end node, creates a new StructureProfile object under profiles
    /// spanning their outer ends. Profiles found to be contained are then removed from the passed
    /// dictionary and destroyed, and that same dictionary is returned.
    /// </summary>
    public Dictionary<int, StructureProfile> FilterProfiles(Dictionary<int, StructureProfile> profiles)
    {

        Dictionary<int, StructureProfile> filterPRofiles=new Dictionary<int, StructureProfile>();
        foreach (StructureProfile profile1 in profiles.Values)
        {
            bool found = false;
            foreach (StructureProfile profile2 in profiles.Values)
            {
                if (profile1.GetHashCode() != profile2.GetHashCode() && IsLineContained(profile2.start.transform.position, profile2.end.transform.position, profile1.start.transform.position, profile1.end.transform.position))
                {
                    Debug.Log(profile1.name+" is contained in "+profile2.name);
                    // The containing profile's load grows even when no new profile is created
                    // below.
                    profile2.load += profile1.load;
                    // Define start and end points for the new line
                    NodeController newStart = null, newEnd = null;

                    // If the end point of profile1 is the start point of profile2
                    if (profile1.start == profile2.end)
                    {
                        newStart = profile1.end;
                        newEnd = profile2.start;
                    }

                    // If the start point of profile1 is the end point of profile2
                    if (profile1.end == profile2.start)
                    {
                        newStart = profile1.start;
                        newEnd = profile2.end;
                    }

                    // If start points of both profiles are the same
                    if (profile1.start == profile2.start)
                    {
                        newStart = profile1.start;

                        // The new end is the point that is farthest from the start
                        if (Vector3.Distance(profile1.start.transform.position, profile1.end.transform.position) > Vector3.Distance(profile2.start.transform.position, profile2.end.transform.position))
                        {
                            newEnd = profile1.end;
                        }
                        else
                        {
                            newEnd = profile2.end;
                        }
                    }

                    // If end points of both profiles are the same
                    if (profile1.end == profile2.end)
                    {
                        newEnd = profile1.end;

                        // The new start is the point that is farthest from the end
                        if (Vector3.Distance(profile1.start.transform.position, profile1.end.transform.position) > Vector3.Distance(profile2.start.transform.position, profile2.end.transform.position))
                        {
                            newStart = profile1.start;
                        }
                        else
                        {
                            newStart = profile2.start;
                        }
                    }

                    // Create the new larger profile
                    if (newStart != null && newEnd != null)
                    {
                        // The new object takes profile1's direction and profile2's load, which
                        // already includes profile1's.
                        GameObject largerProfileObject = new GameObject("perfil:" + newStart.name + " - " + newEnd.name);
                        largerProfileObject.transform.parent = this.profiles.transform;
                        StructureProfile largerProfile = largerProfileObject.AddComponent<StructureProfile>();
                        largerProfile.start = newStart;
                        largerProfile.end = newEnd;
                        largerProfile.profileDirection = profile1.profileDirection;

                        largerProfile.load = profile2.load;
                    }

                    found = true;
                    break;
                }
            }
            // Contained profiles are collected first and removed after the loops, because changing
            // a Dictionary while enumerating it throws.
            if (found)
            {
                filterPRofiles.Add(profile1.GetHashCode(), profile1);
            }
        }

        foreach(var profile in filterPRofiles){
            profiles.Remove(profile.Key);
            Destroy(profile.Value.gameObject);
        }
        return profiles;
    }
    /// <summary>
    /// True when both lines are constant in the same coordinate with the same value (x, or else z),
    /// are parallel, and both ends of line2 lie at or ahead of line1's start along line1's
    /// direction.
    /// </summary>
    private static bool IsLineContained(Vector3 line1StartPoint, Vector3 line1EndPoint, Vector3 line2StartPoint, Vector3 line2EndPoint)
    {
        // Check if lines are axis-aligned
        Debug.Log(line1StartPoint);
        Debug.Log(line1EndPoint);
        Debug.Log(line2StartPoint);
        Debug.Log(line2EndPoint);
        if ((line1StartPoint.x == line1EndPoint.x && line2StartPoint.x == line2EndPoint.x && line1StartPoint.x == line2EndPoint.x) ||
            (line1StartPoint.z == line1EndPoint.z && line2StartPoint.z == line2EndPoint.z && line1StartPoint.z == line2EndPoint.z))
        {
            // Check if the lines are parallel
            Vector3 line1Direction = (line1EndPoint - line1StartPoint).normalized;
            Vector3 line2Direction = (line2EndPoint - line2StartPoint).normalized;

            Vector3 cross1 = Vector3.Cross(line1Direction, line2Direction);
            Vector3 cross2 = Vector3.Cross(line2Direction, line1Direction);

            // Parallel here means a near-zero cross product under Mathf.Approximately, so lines
            // pointing in opposite directions also pass.
            if (Mathf.Approximately(cross1.sqrMagnitude, 0f) && Mathf.Approximately(cross2.sqrMagnitude, 0f))
            {
                // Lines are parallel, now check if line2 is contained within line1
                Vector3 start2ToStart1 = line2StartPoint - line1StartPoint;
                Vector3 end2ToStart1 = line2EndPoint - line1StartPoint;

                // Check if both end points of line2 are on the same side of line1
                if (Vector3.Dot(start2ToStart1, line1Direction) >= 0 && Vector3.Dot(end2ToStart1, line1Direction) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Compares raw coordinates: profile1's start x, end x and end z must be at least profile2's,
    /// and its start z at most profile2's.
    /// </summary>
    public static bool IsProfileContained(StructureProfile profile1, StructureProfile profile2)
    {
        return profile1.start.transform.position.x >= profile2.start.transform.position.x &&
               profile1.start.transform.position.z <= profile2.start.transform.position.z &&
               profile1.end.transform.position.x >= profile2.end.transform.position.x &&
               profile1.end.transform.position.z >= profile2.end.transform.position.z;
    }

    /// <summary>
    /// Keeps only the cycles that IsParentofCycles does not mark as enclosing others, in their
    /// original order.
    /// </summary>
    static List<List<NodeController>> RemoveParentcycles(List<List<NodeController>> cycles)
    {
        List<List<NodeController>> childcycles = new List<List<NodeController>>();
        foreach (var parentCheckcycle in cycles)
        {
            if (!IsParentofCycles(parentCheckcycle, cycles))
            {
                childcycles.Add(parentCheckcycle);
            }
        }
        return childcycles;
    }

    /// <summary>
    /// A cycle counts as a parent if some smaller cycle lies wholly within its nodes, or if the
    /// smaller cycles together cover all of its nodes. Only strictly smaller cycles are compared,
    /// so cycles of equal size never remove each other, and the smallest cycles are always kept.
    /// </summary>
    private static bool IsParentofCycles(List<NodeController> parentCheckcycle, List<List<NodeController>> cycles)
    {
        List<NodeController> unparentNode = new List<NodeController>(parentCheckcycle);
        foreach (var cycle in cycles)
        {
            if (cycle.Count < parentCheckcycle.Count)
            {
                if (IsSubCycle(cycle, parentCheckcycle))
                {
                    return true;
                }
                else
                {
                    foreach (var node in parentCheckcycle)
                    {
                        if (cycle.Contains(node))
                        {
                            unparentNode.Remove(node);
                        }
                    }
                }
            }
        }
        if (unparentNode.Count == 0)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Same length and same node set, whatever the order or starting node.
    /// </summary>
    private static bool AreCyclesEquivalent(List<NodeController> cycleA, List<NodeController> cycleB)
    {
        if (cycleA.Count != cycleB.Count)
        {
            return false;
        }
        var setA = new HashSet<NodeController>(cycleA);
        var setB = new HashSet<NodeController>(cycleB);
        return setA.SetEquals(setB);
    }
    /// <summary>
    /// True when every node of cycle also appears in parentCheckcycle; an empty cycle counts as a
    /// subcycle.
    /// </summary>
    private static bool IsSubCycle(List<NodeController> cycle, List<NodeController> parentCheckcycle)
    {
        foreach (var node in cycle)
        {
            if (!parentCheckcycle.Contains(node))
            {
                return false; // Un nodo de cycle no está en parentCheckcycle
            }
        }
        return true;
    }

    /// <summary>
    /// Runs DFS from every node and returns every closed path found, so each loop shows up several
    /// times, once per start and direction; calculateStructure removes the duplicates and filters
    /// the rest. Each start enumerates simple paths, so cost grows quickly with node count.
    /// </summary>
    public List<List<NodeController>> FindChordlessCycles(List<NodeController> nodes, List<Tuple<NodeController, NodeController>> pairs)
    {
        BuildGraph(nodes, pairs);

        List<List<NodeController>> chordlessCycles = new List<List<NodeController>>();

        foreach (var node in nodes)
        {
            List<NodeController> cycle = new List<NodeController>();         // Initialize the cycle
            cycle.Add(node);
            DFS(node, node, cycle, chordlessCycles);
        }

        return chordlessCycles;
    }

    /// <summary>
    /// Builds an undirected adjacency list: each pair adds each node to the other's list. A pair
    /// naming a node that is not in nodes makes the indexer throw KeyNotFoundException, and a
    /// repeated pair adds a repeated neighbour.
    /// </summary>
    private void BuildGraph(List<NodeController> nodes, List<Tuple<NodeController, NodeController>> pairs)
    {
        graph = new Dictionary<NodeController, List<NodeController>>();

        foreach (var node in nodes)
        {
            graph[node] = new List<NodeController>();
        }

        foreach (var pair in pairs)
        {
            var nodeA = pair.Item1;
            var nodeB = pair.Item2;

            graph[nodeA].Add(nodeB);
            graph[nodeB].Add(nodeA);
        }
    }

    /// <summary>
    /// Extends the path depth-first through neighbours not yet on it, undoing each step afterwards.
    /// When a neighbour is the start and the path already has at least three nodes, a copy is
    /// recorded and this level returns, leaving its remaining neighbours unexplored.
    /// </summary>
    private void DFS(NodeController startNode, NodeController currentNode, List<NodeController> cycle, List<List<NodeController>> chordlessCycles)
    {
        foreach (var neighbor in graph[currentNode])
        {
            if (neighbor == startNode && cycle.Count > 2)
            {
                // We found a cycle
                chordlessCycles.Add(new List<NodeController>(cycle));
                return;
            }

            if (!cycle.Contains(neighbor))
            {
                cycle.Add(neighbor);
                DFS(startNode, neighbor, cycle, chordlessCycles);
                cycle.Remove(neighbor);
            }
        }
    }

    /// <summary>
    /// Increments before returning, so the first call after Start gives 2.
    /// </summary>
    public string getNextNode()
    {
        nodeNo++;

        return nodeNo.ToString();
    }

     /// <summary>
     /// Base-26 letter label with no zero digit, for numbers from 1: 1 is A, 26 is Z, 27 is AA, 28
     /// is AB and 53 is BA.
     /// </summary>
     private static string ConvertNumberToLetter(int number)
    {
        const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        number -= 1; // Subtract 1 to make it 0-indexed

        // Example for 28: number becomes 27, letterIndex is 1 and positionIndex is 1; the
        // recursive call on 1 gives A, then letters[1] adds B, giving AB. An input below 1 makes
        // positionIndex negative, and the indexer throws.
        int letterIndex = number / 26;
        int positionIndex = number % 26;

        string result = string.Empty;

        if (letterIndex > 0)
        {
            result += ConvertNumberToLetter(letterIndex);
        }

        result += letters[positionIndex];

        return result;
    }
}
