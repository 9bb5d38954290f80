/*
 * Turns a label to face the main camera every frame. When both markers mA and mB are set, it draws
 * a line between them, shows their distance rounded to one decimal and places the label frame 0.2
 * above their midpoint. The label text is read from, and written back to, the parent's
 * ModelController parameters JSON under the "label" key. If exactly one marker is gone, the whole
 * parent object is destroyed.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class FollowCameraUI : MonoBehaviour
{
    Quaternion originalRotation;
    public Text label;
    public GameObject mA;
    public GameObject mB;
    public LineRenderer ln;
    public GameObject labelFrame;
    public GameObject parent;
   // Start is called before the first frame update
    void Start()
    {
        // Identity rotation, so the label ends up with exactly the camera's rotation.
        originalRotation = new Quaternion(0,0,0,1);
        
        Debug.Log(originalRotation.x);
        Debug.Log(originalRotation.y);
        Debug.Log(originalRotation.z);
        Debug.Log(originalRotation.w);
        if (parent != null)
        {
            var modelController = parent.GetComponent<ModelController>();
            if (modelController != null)
            {
                var jsonParameters = JSON.Parse(modelController.elemento.parameters);
                Debug.Log(jsonParameters["label"]);
                // The text is only replaced when the parameters JSON has a "label" entry.
                if (jsonParameters["label"] != null)
                {
                    label.text = (string) jsonParameters["label"];
                }
            }
        }
    }

    /// <summary>
    /// Shows the new text and stores it under "label" in the parent's parameters JSON, so Start can
    /// restore it later.
    /// </summary>
    public void updateLabel(string label)
    {
        this.label.text = label;
        if (parent != null)
        {
            var modelController = parent.GetComponent<ModelController>();
            if (modelController != null)
            {
                
                Debug.Log(modelController.elemento.parameters);
                var jsonParameters = JSON.Parse(modelController.elemento.parameters);
                jsonParameters.Add("label", label);
                modelController.elemento.parameters = jsonParameters.ToString();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        transform.rotation = Camera.main.transform.rotation * originalRotation;

        if (mA != null & mB != null)
        {
            // While both markers exist, the parent is untagged on every frame.
            transform.parent.tag = "Untagged";    
            var dis = Vector3.Distance(mA.transform.position, mB.transform.position);
            // Rounds to one decimal. For example, 2.347 becomes 23.47, then 23, then 2.3.
            label.text = (Mathf.Round(dis * 10.0f) / 10f) + "" ;
            ln.SetPosition(0, mA.transform.position);
            ln.SetPosition(1, mB.transform.position);
            Vector3 labelPos = (mA.transform.position + mB.transform.position) / 2f;
            labelPos += new Vector3(0,0.2f,0);
            labelFrame.transform.position = labelPos;
        }
        
        // Both markers null leaves the object alone. Only a half-deleted pair removes the parent.
        if ((mA == null && mB != null) || (mA != null && mB == null))
        {
            Destroy(transform.parent.gameObject);
        }
    }
}
