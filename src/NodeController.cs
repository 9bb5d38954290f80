/*
 * Each node of a structure links itself to the nearest other node on each axis line through it,
 * points a MeasureController at that node, and shows the distances on labels while selected.
 * cloneNode spawns a new node offset along a local axis, registers it with the
 * structureController, relinks and recalculates the structure. While the gizmo holds exactly one
 * target and the mouse is held, Update on each node snaps its position to hundredths, locks it to
 * one axis and drags its post along. LateUpdate then relinks. Measure keys must match the strings
 * returned by getConectionDirection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NodeController : MonoBehaviour
{
    
    public Dictionary<string, NodeController> conections;
    public string nodeName;
    /// <summary>
    /// Set by cloneNode to the direction the node was created in; Update reads it to choose the
    /// drag axis.
    /// </summary>
    public string clonedirection;

    public MeasureController measureUP;
    public MeasureController measurePostUP;
    public MeasureController measurePostDOWN;
    public MeasureController measureDOWN;
    public MeasureController measureLEFT;
    public MeasureController measureRIGHT;

    /// <summary>
    /// The node directly below this one. It is set the first time relinking finds one and is not
    /// cleared afterwards; Update keeps it under this node's x and z.
    /// </summary>
    public NodeController postNode = null;
    public NodeController parentNode = null;

    public GameObject postUPBTN;

    public GameObject postDownBTN;

    /// <summary>
    /// Direction keys mapped to measures. init fills it, so it is null until init has run.
    /// </summary>
    public Dictionary<string, MeasureController> measures;

    public StructureController structureController;

    /// <summary>
    /// Number of directions linked by the last relatedAxisNodes call.
    /// </summary>
    public int foundNodes = 0;

    public Text uplabel;
    public Text downlabel;
    public Text leftlabel;
    public Text rightlabel;
    // Start is called before the first frame update
    void Start()
    {
        init();
    }
    /// <summary>
    /// A value of -1 means no count has been recorded since the last press, so the first reading in
    /// a drag is only stored.
    /// </summary>
    public int previousFoundNodes = -1;
    /// <summary>
    /// Captured on mouse press; a zero touchStart means no press is in progress.
    /// </summary>
    Vector3 positionStart = Vector3.zero;
    Vector3 touchStart = Vector3.zero;
    private void OnMouseDown()
    {
        Debug.Log("mouse selected");

    }

    /// <summary>
    /// True only while relinking has found a node directly below, because the postdown measure is
    /// activated only then.
    /// </summary>
    public bool hasPost(){
        return measurePostDOWN.gameObject.activeSelf;
    }

    /// <summary>
    /// Returns the far-end object of the first linked non-post measure in the dictionary's
    /// enumeration order, or null.
    /// </summary>
    public GameObject nextNode(){
        foreach(string direction in measures.Keys){
            if (measures[direction].mB!=null && !direction.Contains("post")){
                return measures[direction].mB;
            }
        }
        return null;
    }

    /// <summary>
    /// cloneNode calls this directly on a new node, because that node's Start has not run yet and
    /// relinking reads its measures.
    /// </summary>
    void init(){
        conections = new Dictionary<string, NodeController>();
        measures = new Dictionary<string, MeasureController>();
        measures.Add("up",measureUP);
        measures.Add("down",measureDOWN);
        measures.Add("postdown",measurePostDOWN);
        measures.Add("left",measureLEFT);
        measures.Add("right",measureRIGHT);
    }

    /// <summary>
    /// First pass: for each direction, keep the nearest node lying exactly on the matching axis
    /// line. Second pass: point each measure at that node, or hide the measure if there is none.
    /// </summary>
    public void relatedAxisNodes(){

        Dictionary<string,NodeController> closestNodes = new Dictionary<string, NodeController>();
        Dictionary<string,float> distances = new Dictionary<string, float>();

        distances.Add("up",float.PositiveInfinity);
        distances.Add("down",float.PositiveInfinity);
        distances.Add("postdown",float.PositiveInfinity);
        distances.Add("left",float.PositiveInfinity);
        distances.Add("right",float.PositiveInfinity);
        foreach (NodeController nc in structureController.nodes){
            // Nodes at the identical position, including this node itself, are skipped.
            if (nc.transform.position!=this.transform.position){
                
                string conDirect = getConectionDirection(nc);
                if (conDirect!="none"){
                    // A node at y 0 only counts in a post direction, and getConectionDirection
                    // never returns "postup", so in practice that means postdown.
                    if (nc.transform.position.y!=0 || (nc.transform.position.y==0 && (conDirect=="postup" || conDirect=="postdown"))){
                        float distanceTo = Vector3.Distance(this.transform.position,nc.transform.position);
                        // Example: with neighbours to the right at +2 and +5, whichever comes
                        // first, the +2 node ends up kept with distance 2.
                        if (distanceTo < distances[conDirect]){
                            if (closestNodes.ContainsKey(conDirect)){
                                closestNodes[conDirect] = nc;    
                            }else{
                                closestNodes.Add(conDirect,nc);
                            }
                            distances[conDirect] = distanceTo;
                        }
                    }
                }
            }
        }

        if (this.GetComponent<ModelController>().selected){
            // Labels show distance ×1000, so 1.25 units reads "1250". Zero or infinity (no
            // neighbour) hides the label's parent. Postdown has no label.
            if (distances["up"]!=0 && distances["up"]!=float.PositiveInfinity){
                uplabel.transform.parent.gameObject.SetActive(true);
                uplabel.text = (distances["up"]*1000).ToString();
            }else{
                uplabel.transform.parent.gameObject.SetActive(false);
            }

            if (distances["down"]!=0 && distances["down"]!=float.PositiveInfinity){
                downlabel.transform.parent.gameObject.SetActive(true);
                downlabel.text = (distances["down"]*1000).ToString();
            }else{
                downlabel.transform.parent.gameObject.SetActive(false);
            }

            if (distances["left"]!=0 && distances["left"]!=float.PositiveInfinity){
                leftlabel.transform.parent.gameObject.SetActive(true);
                leftlabel.text = (distances["left"]*1000).ToString();
            }else{
                leftlabel.transform.parent.gameObject.SetActive(false);
            }

            if (distances["right"]!=0 && distances["right"]!=float.PositiveInfinity){
                rightlabel.transform.parent.gameObject.SetActive(true);
                rightlabel.text = (distances["right"]*1000).ToString();
            }else{
                rightlabel.transform.parent.gameObject.SetActive(false);
            }
        }
        
        
        // Clearing the neighbour's opposite-facing measure means each pair is drawn only once,
        // from the node relinked last.
        foundNodes = 0;
        foreach(KeyValuePair<string,MeasureController> conection in measures){
            
            if (closestNodes.ContainsKey(conection.Key)){
                NodeController node = closestNodes[conection.Key];
                // opositeConection returns "none" for postdown, which is not a key, so the node
                // below keeps its measures.
                if (node.measures.ContainsKey(opositeConection(conection.Key))){
                    node.measures[opositeConection(conection.Key)].mB=null;
                    node.measures[opositeConection(conection.Key)].gameObject.SetActive(false);
                }
                
                conection.Value.mA = this.gameObject;
                conection.Value.mB = node.gameObject;
               
                conection.Value.gameObject.SetActive(true);
                foundNodes++;

                // This compares by GameObject name, so the postdown measure object must be named
                // "measurePostDown". A postNode that is already set is never replaced.
                if (conection.Value.gameObject.name=="measurePostDown" && postNode==null){
                    postNode = node;
                    node.parentNode = this;
                }

            }else{
                // With no neighbour, the measure is hidden and its far end cleared, so nextNode
                // and hasPost treat it as unlinked.
                conection.Value.gameObject.SetActive(false);
                conection.Value.mB = null;
            }
        }
    }

    /// <summary>
    /// The test uses exact float equality on two coordinates and the sign of the third. For this
    /// node at (0,1,0): (0,1,3) gives "up", (0,0,0) gives "postdown", and (1,1,3) gives "none". A
    /// node higher on the same vertical is also "none".
    /// </summary>
    string getConectionDirection(NodeController node){
        if (node.transform.position.x>this.transform.position.x && node.transform.position.z == this.transform.position.z && node.transform.position.y == this.transform.position.y){
            return "right";
        }
        if (node.transform.position.x<this.transform.position.x && node.transform.position.z == this.transform.position.z && node.transform.position.y == this.transform.position.y){
            return "left";
        }
        if (node.transform.position.z<this.transform.position.z && node.transform.position.x == this.transform.position.x && node.transform.position.y == this.transform.position.y){
            return "down";
        }
        if (node.transform.position.z>this.transform.position.z && node.transform.position.x == this.transform.position.x && node.transform.position.y == this.transform.position.y){
            return "up";
        }
        if (node.transform.position.y<this.transform.position.y && node.transform.position.x == this.transform.position.x && node.transform.position.z == this.transform.position.z){
            return "postdown";
        }
        return "none";
    }

    /// <summary>
    /// Only the horizontal directions have an opposite; anything else gives "none".
    /// </summary>
    string opositeConection(string direction){
        switch(direction){
                    case "up" : return "down";
                    case "down" : return "up";
                    case "left" : return "right";
                    case "right" : return "left";
            }
        return "none";
    }

    /// <summary>
    /// The new node is the first child of the structure prefab. It is moved under this node's
    /// parent at this node's position, then shifted by distance along a local axis: front (−x),
    /// back (+x), left (−z), right (+z), postup (+y), postdown (−y). Any other direction leaves it
    /// on top of this node.
    /// </summary>
    public void cloneNode(string direction, float distance=2, bool selectme = true){
        RuntimeGizmos.TransformGizmo gizmo = structureController.cameraController.currentCamera.GetComponent<RuntimeGizmos.TransformGizmo>();

        if (selectme){
            gizmo.ClearTargets();
            gizmo.AddTarget(this.transform);
        }
        
        GameObject instancePrefab = Instantiate(Resources.Load("Prefabs/Structure/structure") as GameObject);
        GameObject instanceModel = instancePrefab.transform.GetChild(0).gameObject;

        instanceModel.name = "Node"+structureController.getNextNode();
        
        instanceModel.transform.parent = this.transform.parent;
        instanceModel.transform.position = this.transform.position;

        // The child was reparented first, so destroying the prefab root leaves the new node in
        // place.
        Destroy(instancePrefab);

        NodeController instanceController = instanceModel.GetComponent<NodeController>();
        instanceController.init();

        structureController.nodes.Add(instanceController);
        instanceController.structureController = structureController;
        
        if (direction =="front")
            instanceModel.transform.Translate(new Vector3(-distance,0,0),Space.Self);
        if (direction =="back")
            instanceModel.transform.Translate(new Vector3(distance,0,0),Space.Self);
        if (direction =="left")
            instanceModel.transform.Translate(new Vector3(0,0,-distance),Space.Self);
        if (direction =="right")
            instanceModel.transform.Translate(new Vector3(0,0,distance),Space.Self);
        if (direction =="postup")
            instanceModel.transform.Translate(new Vector3(0,distance,0),Space.Self);
        if (direction =="postdown"){
            instanceModel.transform.Translate(new Vector3(0,-distance,0),Space.Self);
            // A postdown clone made while the "top" camera is active gets locked through its
            // ModelController.
            if (structureController.cameraController.activeCamera=="top"){
                instanceModel.gameObject.GetComponent<ModelController>().lockModel();
            }
        }
        instanceController.clonedirection = direction;

        // With selectme, the gizmo ends up targeting only the new node.
        if (selectme){
            gizmo.ClearTargets();
            gizmo.AddTarget(instanceController.transform);
        }

        // Only this node is relinked here, so it now measures to the new node if that node is its
        // nearest in that direction.
        relatedAxisNodes();

        // A horizontal clone of a node at the top height (structureHeight/1000) gets its own post
        // the same distance straight down, without selecting it. For example, a height of 3000
        // gives a top at y 3 and a post at y 0. A post clone contains "post", so the recursion
        // stops after one level.
        if (!direction.Contains("post") && this.transform.position.y==structureController.structureHeight/1000){
            instanceController.cloneNode("postdown",structureController.structureHeight/1000,false);
        }
        structureController.calculateStructure();
    }

    bool locatenodes = false;
    /// <summary>
    /// LateUpdate runs after every Update of the frame, so relinking sees every node's snapped and
    /// locked position.
    /// </summary>
    void LateUpdate(){
        if (locatenodes){
            relatedAxisNodes();
            locatenodes = false;
        }
    }

    public GameObject cloneButtons;
    // Update is called once per frame
    void Update()
    {
        // Buttons, snapping and dragging all require the gizmo to hold exactly one target.
        RuntimeGizmos.TransformGizmo gizmo = structureController.cameraController.currentCamera.GetComponent<RuntimeGizmos.TransformGizmo>();
        

        if (gizmo.selectedSize()==1){
            if (this.GetComponent<ModelController>().selected){
                cloneButtons.SetActive(true);
            }else{
                cloneButtons.SetActive(false);
            }
            
        

            if (Input.GetMouseButtonDown(0)){
                
                positionStart =  this.transform.position;
                touchStart = Input.mousePosition;
                
            }

            // While the button is held, the post node is placed under this node's x and z, keeping
            // its own y.
            if (Input.GetMouseButton(0) && gizmo.selectedSize()==1 && postNode!=null){
                Debug.Log("MOVE");
                postNode.transform.position = new Vector3(this.transform.position.x,postNode.transform.position.y,this.transform.position.z);
            }

            if (touchStart!=Vector3.zero){
                // Snapping to 0.01 (for example, 1.23678 becomes 1.24) lets nodes dragged into
                // line compare exactly equal in getConectionDirection.
                this.transform.position = new Vector3(Mathf.Round(this.transform.position.x * 100) / 100.0f,Mathf.Round(this.transform.position.y * 100) / 100.0f,Mathf.Round(this.transform.position.z * 100) / 100.0f); 
                    float diffX = Mathf.Abs(this.transform.position.x - positionStart.x);
                    float diffZ = Mathf.Abs(this.transform.position.z - positionStart.z);
                    float diffY = Mathf.Abs(this.transform.position.y - positionStart.y);

                    // Logs only when the link count rises during a drag, not on the first reading
                    // after the press.
                    if (previousFoundNodes!=foundNodes){
                        if (foundNodes-previousFoundNodes>0 && previousFoundNodes!=-1){
                            Debug.Log("********CONEXION NUEVA***********");    
                        }
                        previousFoundNodes = foundNodes;
                    }

                    

                    // Axis lock: nodes cloned front or back move only along x, left or right only
                    // along z, a selected postup or postdown only along y (one not selected is left
                    // to follow its top node); with an empty clonedirection the axis that moved
                    // most since the press wins, with ties going to x, then y.
                    if ((Mathf.Max(diffX,diffY,diffZ)==diffX && clonedirection=="") || (clonedirection=="back" || clonedirection == "front")){
                        
                        this.transform.position = new Vector3(this.transform.position.x,positionStart.y,positionStart.z);
                    }else if ((Mathf.Max(diffX,diffY,diffZ)==diffY && clonedirection=="") || ((clonedirection == "postup" || clonedirection == "postdown") && this.GetComponent<ModelController>().selected)){
                        this.transform.position = new Vector3(positionStart.x,this.transform.position.y,positionStart.z);
                    }else if ((Mathf.Max(diffX,diffY,diffZ)==diffZ && clonedirection=="") || (clonedirection=="left" || clonedirection == "right")){
                        
                        this.transform.position = new Vector3(positionStart.x,positionStart.y,this.transform.position.z);
                    }
                    // Relinking is left to LateUpdate so that it runs once, after all nodes have
                    // moved.
                    locatenodes = true;
            }

            if (Input.GetMouseButtonUp(0)){
                
                // Releasing the button stops snapping and axis locking until the next press.
                touchStart = Vector3.zero;
                previousFoundNodes = -1;
            }
        }else{
            cloneButtons.SetActive(false);
        }
    }

    public void addConection(string direction,ProfileController profile){

    }
}
