/*
 * Keeps one structural member stretched between two node handles, mA and mB. The body is moved to
 * mA, its z scale set to the node distance and its rotation turned toward mB. The line renderer's
 * endpoints and the distance label at the midpoint follow the same nodes. Start does this once
 * after init, and Update repeats it on every frame the left mouse button is held, so dragging a
 * node reshapes the member. Update also keeps calling init until started is set.
 * createStructureClone spawns a new member that shares one node with this one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileController : MonoBehaviour
{
    /// <summary>
    /// Set to the identity in Start, so multiplying by it leaves the camera rotation as it is and
    /// the label faces the same way as the camera.
    /// </summary>
    private Quaternion originalRotation;
    public Text label;
    /// <summary>
    /// Last measured node distance, stored by Start and by Update while the mouse is held; Update
    /// sizes the parent's box collider from it on every frame.
    /// </summary>
    public float distance = 2;
    public NodeController mA;
    public NodeController mB;

    public ModelController mc;
    public LineRenderer ln;

    public GameObject strctureBody;
    public Quaternion _lookRotation;
    /// <summary>
    /// Set only by init once the element's parameters exist; while it is false, Update calls init
    /// again on every frame.
    /// </summary>
    public bool started;
    public GameObject labelFrame;
    public float displacement;

    public GameObject attachedMa;
    public GameObject attachedMb;
    public CameraController cameraController;

    // Start is called before the first frame update
    void Start()
    {
        originalRotation = new Quaternion(0,0,0,1);

        if(mA.gameObject != null && mB != null)
        {
            init();

            float distance = Vector3.Distance(mA.transform.position, mB.transform.position);
            // Rounds to one decimal: 2.347 becomes 23.47, then 23, then 2.3.
            if(label != null) label.text = (Mathf.Round(distance*10) / 10).ToString() + "";

            strctureBody.transform.position = mA.gameObject.transform.position;
            // Only z is scaled, and LookRotation below points the body's z axis from mA toward mB,
            // so the body spans exactly the two nodes.
            strctureBody.transform.localScale = new Vector3(strctureBody.transform.localScale.x, strctureBody.transform.localScale.y, distance);
            Vector3 _direction = (mB.transform.position - mA.transform.position).normalized;
            _lookRotation = Quaternion.LookRotation(_direction);
            strctureBody.transform.rotation = _lookRotation;

            this.distance = distance;

            ln.SetPosition(0, mA.transform.position);
            ln.SetPosition(1, mB.transform.position);

            Vector3 labelPos = (mA.transform.position + mB.transform.position) / 2;
            if(labelFrame != null) {
                labelFrame.transform.rotation = Camera.main.transform.rotation * originalRotation;
                labelPos += new Vector3(0, 0.2f, 0f + displacement);
                labelFrame.transform.position = labelPos;
            }

        }
    }

    

    public void init()
    {
        // The camera controller is read later by createStructureClone to reach the gizmo on the
        // current camera.
        cameraController = GameObject.Find("UIController").GetComponent<CameraController>();
        gameObject.transform.parent.tag = "Untagged";
        gameObject.transform.parent.GetComponent<BoxCollider>();

        mc = GetComponent<ModelController>();
        if (mc != null && mc.elemento != null)
        {
            if (mc.elemento.parameters != null)
            {
                
                Debug.Log(mc.elemento.parameters);
                var N = SimpleJSON.JSON.Parse(mc.elemento.parameters);

                Debug.Log(N["FollowWall"]);
                // Node positions are restored only when the parameters hold a FollowWall object
                // with mAx to mBz.
                if(N["FollowWall"] != null)
                {
                    Debug.Log("INITIALIZING");
                    Debug.Log(mc.elemento.parameters);
                    mA.transform.position = new Vector3(N["FollowWall"]["mAx"], N["FollowWall"]["mAy"], N["FollowWall"]["mAz"]);
                    mB.transform.position = new Vector3(N["FollowWall"]["mBx"], N["FollowWall"]["mBy"], N["FollowWall"]["mBz"]);

                }

                // Set even without FollowWall, so init does not run again; if mc or its parameters
                // are null, init is retried on the next frame.
                started = true;
            }
        }
    }

    public void createStructureClone(NodeController relatedPoint, string direction)
    {
        Debug.Log(relatedPoint.nodeName+" Clone to "+direction);
        // The prefab's first child carries the new member's ProfileController, and its mB node is
        // replaced by relatedPoint further down, so the two members share that node.
        GameObject clone = Instantiate(Resources.Load("Prefabs/Structure/structure") as GameObject);

        // Registers this member on the shared node under the given direction.
        relatedPoint.addConection(direction, this);

        GameObject instance = clone.transform.GetChild(0).gameObject;
        instance.transform.parent = transform.parent;

        ProfileController profile = instance.GetComponent<ProfileController>();

        
        // A temporary copy of the node supplies the new mA position; it is moved in its own local
        // axes and destroyed after the position is copied.
        GameObject offsetPoint = Instantiate(relatedPoint.gameObject, transform.parent);
        
        float size = 1f;
        // Front and back shift one unit along local x before size can change, so they always use
        // 1.
        if (direction == "front")
        {
            offsetPoint.transform.Translate(new Vector3(-size, 0, 0), Space.Self);
        }
        if (direction == "back")
        {
            offsetPoint.transform.Translate(new Vector3(size, 0, 0), Space.Self);
        }

        // Left from B or right from A uses half this member's length instead: for a 4 unit member
        // the copy moves 2 units along local z.
        if ((direction == "left" && relatedPoint.nodeName == "B"))
        {
            size = Vector3.Distance(mA.transform.position, mB.transform.position) /2;
        }

        if ((direction == "right" && relatedPoint.nodeName == "A"))
        {
            size = Vector3.Distance(mA.transform.position, mB.transform.position) / 2;
        }

        if (direction == "left")
        {
            offsetPoint.transform.Translate(new Vector3(0, 0, -size), Space.Self);
        }
        if (direction == "right")
        {
            offsetPoint.transform.Translate(new Vector3(0, 0, size), Space.Self);
        }

        profile.mA.transform.position = offsetPoint.transform.position;
        Destroy(profile.mB.gameObject);
        profile.mB = relatedPoint;


        // Left from B records the new mA in this member's attachedMb, right from A in attachedMa;
        // every other case records the shared node in the new member's attachedMb.
        if ((direction == "left" && relatedPoint.nodeName == "B"))
        {
            attachedMb = profile.mA.gameObject;
        }
        else
        if ((direction == "right" && relatedPoint.nodeName == "A"))
        {   
            attachedMa = profile.mA.gameObject;
        }
        else
        {
            profile.attachedMb = relatedPoint.gameObject;
        }


        Destroy(offsetPoint);

        // The gizmo is cleared and given only the new mA, so the new member's free end is the one
        // the user drags next.
        RuntimeGizmos.TransformGizmo transformGizmo = cameraController.currentCamera.GetComponent<RuntimeGizmos.TransformGizmo>();
        transformGizmo.ClearTargets(true);
        transformGizmo.AddTarget(profile.mA.transform, false);

    }
    
    // Update is called once per frame
    void Update()
    {
        if (!started)
        {
            init();
        }
        

        if (Input.GetMouseButton(0) && mA != null && mB != null)
        {
            float distance = Vector3.Distance(mA.transform.position, mB.transform.position);
            strctureBody.transform.position = mA.transform.position;
            strctureBody.transform.localScale = new Vector3(strctureBody.transform.localScale.x, strctureBody.transform.localScale.y, distance);
            Vector3 _direction = (mB.transform.position - mA.transform.position).normalized;
            _lookRotation = Quaternion.LookRotation(_direction);
            strctureBody.transform.rotation = _lookRotation;

            // Turning both nodes along the member keeps their local axes aligned with it, which
            // the Space.Self translations in createStructureClone rely on.
            mA.transform.rotation = _lookRotation;
            mB.transform.rotation = _lookRotation;

            if (label != null) label.text = (Mathf.Round(distance*10)/10).ToString() + "";

            // Imperial mode overwrites the metric text: 2 m gives 78.74 inches, truncated to 78,
            // shown as 6' 6".
            if (label != null && Config.MEASURE_SYSTEM == 1) {
                int pulgadas = (int)(distance * 100/ 2.54);
                int feets = (pulgadas - (pulgadas % 12))/12;
                int restPulgadas = pulgadas % 12;

                label.text = feets.ToString() + "' "+ restPulgadas.ToString() + "\" ";
            }

            this.distance = distance;

            ln.SetPosition(0, mA.transform.position);
            ln.SetPosition(1, mB.transform.position);

            Vector3 labelPos = (mA.transform.position + mB.transform.position) /2;

            if (labelFrame != null)
            {
                labelFrame.transform.rotation = Camera.main.transform.rotation * originalRotation;

                Vector3 diference = mA.transform.position - mB.transform.position;

                // The label is pushed sideways from the member: along z when the member runs
                // mostly along x, otherwise along x.
                if (Mathf.Abs(diference.x) > Mathf.Abs(diference.z)) {
                    labelPos += new Vector3(0, 0.2f, 0f + displacement);
                }
                else {
                    labelPos += new Vector3(0f + displacement, 0.2f , 0);
                }


                
                labelFrame.transform.position = labelPos;
            }
        }

        

        // Destroys the member when exactly one node is gone; with both gone or both present,
        // nothing happens.
        if((mA == null && mB != null)|| (mA != null && mB == null))
        {
            Destroy(transform.gameObject);
        }

        BoxCollider boxCollider = transform.parent.GetComponent<BoxCollider>();
        if(boxCollider != null)
        {
            boxCollider.center = new Vector3(0, 0, 0);
            // Uses the stored distance, so the collider keeps its last size while the mouse is up;
            // it covers 95% of the length.
            boxCollider.size = new Vector3(distance * 0.95f, 0.3f, 0.3f);
        }
        


    }
}
