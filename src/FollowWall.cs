/*
 * Stretches a wall object between two marker objects, mA and mB. updateMeasure scales and turns
 * the wall, markers and arrow, writes the length label and moves the line and label frame. When
 * autoEnable is set, the user places the wall in two steps. In "first" both markers follow the
 * pointer. A long hold, counted in FixedUpdate, then a release moves to "second", where only mB
 * follows. A second hold and release reach "finish". On each release the marker positions are
 * saved under "FollowWall" in the element parameters, and init reads them back to restore the
 * wall. An optional repeatPrefab is copied every 0.3 units between the markers.
 */
using System.Globalization;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class FollowWall : MonoBehaviour
{
    public float distance = 2;
    Quaternion originalRotation;
    public Text label;
    public GameObject mA;
    public GameObject mB;
    public ModelController mc;
    public LineRenderer ln;
    public GameObject wall;
    public GameObject arrow;
    public Quaternion _lookRotation;
    public bool started = false;
    public GameObject labelFrame;
    public string state = "first";
    public float displacement = 0f;
    public CameraController cameras;
    /// <summary>
    /// FixedUpdate ticks the button must be held to fix a point. Camera control is already switched
    /// off after 40 ticks.
    /// </summary>
    int holdLimit = 50;
    public int hold = 0;
    public string repeatPrefab = "";
    public bool autoEnable = false;
    bool followMouse = false;
    float interval = 0.3f;
    /// <summary>
    /// Container for the repeatPrefab copies. Null means none exist, and CreateLightsBetweenPoints
    /// and LateUpdate test this.
    /// </summary>
    GameObject instantiatedElements;
    /// <summary>
    /// Makes each prompt text be set only once per step: "none" goes to "firstShow", and later
    /// "secondReady" goes to "secondShow".
    /// </summary>
    string confirmState = "none";
    // Start is called before the first frame update
    void Start()
    {
        // Needs a GameObject named UIController that carries a CameraController.
        cameras = GameObject.Find("UIController").GetComponent<CameraController>();
        originalRotation = new Quaternion(0f, 0f, 0f, 1f);
        // Without both markers, init is not run here. Update keeps calling it while started is
        // false.
        if(mA != null && mB != null)
        {
            init();
            if (autoEnable)
            {
                cameras.zoomCamera.zooming = true;
            }
            updateMeasure();
        }
    }

    /// <summary>
    /// started is only set when the element parameters exist, so until then Update calls init every
    /// frame. The instantiatedElements check keeps the copies from being built twice.
    /// </summary>
    public void init(){

        mc = GetComponent<ModelController>();
        if (mc != null && mc.elemento != null && mc.elemento.parameters !=null)
        {
            Debug.Log(mc.elemento.parameters);
            var jsonParameters = JSON.Parse(mc.elemento.parameters);
            Debug.Log(jsonParameters["FollowWall"]);
            // The (float) casts read back the F4 invariant-culture strings that Update stores on
            // mouse release.
            if (jsonParameters["FollowWall"] != null)
            {
                Debug.Log("INITIALIZING");
                Debug.Log(mc.elemento.parameters);
                //INITIAL POSITION
                mA.transform.position =
                    new Vector3((float) jsonParameters["FollowWall"]["mAx"],
                        (float) jsonParameters["FollowWall"]["mAy"], 
                        (float) jsonParameters["FollowWall"]["mAz"]);

                mB.transform.position = 
                    new Vector3((float) jsonParameters["FollowWall"]["mBx"],
                            (float) jsonParameters["FollowWall"]["mBy"],
                            (float) jsonParameters["FollowWall"]["mBz"]);
                // Saved positions mean placement is complete, so pointer-following and the hold
                // logic are skipped.
                autoEnable = false;
                state = "finish";
            }

            started = true;
        }
        if(repeatPrefab != "" && instantiatedElements==null){
            CreateLightsBetweenPoints(mA.transform.position,mB.transform.position);
        }

    }

    /// <summary>
    /// Spaces copies evenly from A to B, including both ends, so points + 1 copies are made. For
    /// example, a distance of 1.0 gives floor(1.0 / 0.3) = 3 and t = 0, 1/3, 2/3 and 1, which is 4
    /// copies about 0.333 apart.
    /// </summary>
    void CreateLightsBetweenPoints(Vector3 A, Vector3 B){
        int points = Mathf.FloorToInt(Vector3.Distance(A,B)/interval );
        instantiatedElements = new GameObject("elements");
        instantiatedElements.transform.parent= this.transform;
        
        for (int i = 0; i <= points; i++)
	    {
            // A distance under interval gives points = 0. The guard avoids dividing by zero and
            // puts a single copy at A.
            float t = points > 0 ? (float)i / (float)points : 0f;
            Vector3 pos = Vector3.Lerp(A, B, t);
            GameObject instantiatedPrefab = Instantiate(Resources.Load(repeatPrefab), pos, Quaternion.identity) as GameObject;
            instantiatedPrefab.transform.parent = instantiatedElements.transform;
        }
    }

    /// <summary>
    /// The wall sits at mA with its z scale set to the distance, and LookRotation turns its local z
    /// axis toward mB. The markers get an extra 90 degrees about y, so they stand across the wall.
    /// </summary>
    public void updateMeasure()
    {
        if (mA != null && mB != null)
        {
            var dis = Vector3.Distance(mA.transform.position, mB.transform.position);
            wall.transform.position = mA.transform.position;
            wall.transform.localScale = new Vector3(
                wall.transform.localScale.x, 
                wall.transform.localScale.y, 
                dis);

            Vector3 _direction = (mB.transform.position - mA.transform.position).normalized;
            _lookRotation = Quaternion.LookRotation(_direction);
            Quaternion right = Quaternion.Euler(0f, 90f, 0f);
            mA.transform.rotation = _lookRotation * right;
            mB.transform.rotation = _lookRotation * right;
            wall.transform.rotation = _lookRotation;
            
            if (label != null)
            {
                label.text = (Mathf.Round(dis * 10.0f) / 10f) + "" ;
            }
            if (label != null && Config.MEASURE_SYSTEM == 1)
            {

                // Metres to whole inches, truncated. For example, 2.0 m gives 78.74, so 78 inches,
                // which is 6 feet and 6 inches, shown as 6' 6".
                int totalInches = (int)((dis*100)/2.54);
                int feet = (totalInches - (totalInches % 12))/12;
                int inches = totalInches % 12;
                label.text = feet.ToString() + "' " + inches.ToString() + (char)34 + " ";
            }
            distance = dis;
            ln.SetPosition(0, mA.transform.position);
            ln.SetPosition(1, mB.transform.position);
            Vector3 arrowPos = (mA.transform.position + mB.transform.position) / 2f;
            arrow.transform.position = arrowPos;
            
            arrow.transform.rotation = _lookRotation;
            if (labelFrame != null)
            {
                labelFrame.transform.rotation = Camera.main.transform.rotation * originalRotation;
                Vector3 diff = (mA.transform.position - mB.transform.position);

                // A run mostly along x gets the displacement on z, otherwise on x. Either way the
                // frame is lifted 0.2 above the midpoint.
                if (Mathf.Abs(diff.x) > Mathf.Abs(diff.z))
                {
                    arrowPos += new Vector3(0, 0.2f, 0f + displacement);
                }
                else
                {
                    arrowPos += new Vector3(0f + displacement, 0.2f, 0f);
                }
                labelFrame.transform.position = arrowPos;
            }
        }
    }

    /// <summary>
    /// Only counts while placing. Each held tick keeps zoom on. Once the hold passes holdLimit, the
    /// point is fixed: followMouse is set, the selector is shown and the count restarts.
    /// </summary>
    void FixedUpdate()
    {
        if(Input.GetMouseButton(0) && autoEnable){
            hold += 1;
            cameras.zoomCamera.zooming = true;
            Debug.Log(hold);
            if (hold > 40 || followMouse)
            {
                cameras.controlSetEnable(false);
            }
            else
            {
                cameras.controlSetEnable(true);
            }

            if (hold > holdLimit && !followMouse)
            {
                Debug.Log("DEFINIDO");
                cameras.zoomCamera.enableSelector();
                cameras.zoomCamera.setText("Definido, suelte para guardar");
                followMouse = true;
                hold = 0;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(!started){
            init();
        }
        if(autoEnable)
        {
            if (state == "first")
            {
                Vector3 pointerWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // Only x and z of the pointer are used, with y fixed at 0. mB sits one unit along
                // x, so the wall has length while the first point moves.
                mA.transform.position = new Vector3(pointerWorld.x, 0, pointerWorld.z);
                mB.transform.position = new Vector3(pointerWorld.x + 1, 0, pointerWorld.z);
                if (confirmState == "none")
                {
                    cameras.zoomCamera.setText("Mantenga presionado para definir inicio");
                    confirmState = "firstShow";
                }

                updateMeasure();
            }

            if (state == "second")
            {
                Vector3 pointerWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                mB.transform.position = new Vector3(pointerWorld.x, 0, pointerWorld.z);
                updateMeasure();
                if (confirmState == "secondReady")
                {
                    cameras.zoomCamera.setText("Mantenga presionado para definir final");
                    confirmState = "secondShow";
                }
            }
        }
        
        if(Input.GetMouseButton(0))
        {
           updateMeasure();
        }
        // The first branch clears followMouse, so the second branch cannot also fire on the same
        // release. One release advances at most one step.
        if(Input.GetMouseButtonUp(0))
        {
            hold = 0;
            if (followMouse && state == "first")
            {
                state = "second";
                confirmState = "secondReady";
                cameras.controlSetEnable(true);
                followMouse = false;
                cameras.zoomCamera.disableZoom();
                cameras.zoomCamera.zooming = true;
            }

            if (followMouse && state == "second")
            {
                
                cameras.controlSetEnable(true);
                autoEnable = false;
                state = "finish";
                confirmState = "none";
                cameras.zoomCamera.disableZoom();
            }
            
            updateMeasure();
            // The first child is detached while the root moves onto the wall renderer's position
            // and turns 90 degrees from the wall direction. It is then reattached, so it keeps its
            // world position. At least one child must exist.
            var child = transform.GetChild(0);
            child.transform.parent = null;
            
            transform.position = wall.transform
                .GetComponentInChildren<Renderer>().transform.position; 
            transform.rotation =  _lookRotation * Quaternion.Euler(0f, 90f, 0f);

            child.transform.parent = transform;
            // Runs on every release, not only at "finish". It writes the marker positions as F4
            // invariant strings that init parses back.
            if (mc != null)
            {
                Debug.Log(mc.elemento.parameters);
                var jsonParameters = JSON.Parse(mc.elemento.parameters);
                var part = new SimpleJSON.JSONObject();
                part.Add("mAx", mA.transform.position.x.ToString("F4", CultureInfo.InvariantCulture));
                part.Add("mAy", mA.transform.position.y.ToString("F4", CultureInfo.InvariantCulture));
                part.Add("mAz", mA.transform.position.z.ToString("F4", CultureInfo.InvariantCulture));

                part.Add("mBx", mB.transform.position.x.ToString("F4", CultureInfo.InvariantCulture));
                part.Add("mBy", mB.transform.position.y.ToString("F4", CultureInfo.InvariantCulture));
                part.Add("mBz", mB.transform.position.z.ToString("F4", CultureInfo.InvariantCulture));

                jsonParameters.Add("FollowWall", part);
                mc.elemento.parameters = jsonParameters.ToString();
            }
        }
        
        // Exactly one marker missing destroys this wall object.
        if ((mA == null && mB != null) || (mA != null && mB == null))
        {
            Destroy(transform.gameObject);
        }
        
        var collider = GetComponent<BoxCollider>();
        if(collider != null)
        {
            collider.center = new Vector3(0, 0,0);
            if (wall != null && wall.transform.GetComponentInChildren<MeshRenderer>() != null)
            {
                // Recomputed every frame: 95% of the wall length wide, as tall as the wall mesh
                // bounds and 1 deep.
                collider.size = new Vector3(distance * 0.95f, 
                    wall.transform.GetComponentInChildren<MeshRenderer>().bounds.size.y,
                    1);
            }
        
        }
        
    }

    

    /// <summary>
    /// Only active when repeatPrefab is set. Pressing while the wall or either marker is selected
    /// removes the copies. Releasing rebuilds them at the new positions, or, with nothing selected,
    /// only creates them if missing. mc and both markers' ModelController must exist.
    /// </summary>
    void LateUpdate()
    {
        if (Input.GetMouseButtonDown(0) && repeatPrefab != "")
        {
            if (mc.selected || mA.GetComponent<ModelController>().selected ||
                mB.GetComponent<ModelController>().selected)
            {
                if (instantiatedElements != null)
                {
                    GameObject.Destroy(instantiatedElements);
                }
            }
        }

        if (Input.GetMouseButtonUp(0) && repeatPrefab != "")
        {
            if (mc.selected || mA.GetComponent<ModelController>().selected ||
                mB.GetComponent<ModelController>().selected)
            {
                // 1.- eliminar todas las cosas
                if (instantiatedElements != null)
                {
                    GameObject.Destroy(instantiatedElements);
                }

                // 2.- generar de nuevo
                CreateLightsBetweenPoints(mA.transform.position, mB.transform.position);
            }
            else
            {
                if (instantiatedElements == null)
                {
                    CreateLightsBetweenPoints(mA.transform.position, mB.transform.position);
                }
            }
            
        }
    }
}
