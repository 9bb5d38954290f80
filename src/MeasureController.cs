/*
 * Draws a measurement between the objects mA and mB. It shows a line between them, a label frame
 * at their midpoint turned to the camera, and the distance as text, in millimetres or in feet and
 * inches depending on Config.MEASURE_SYSTEM. updateMeasure does all the work and runs on every
 * CameraController change and on every frame the left mouse button is held. When either endpoint
 * is missing, the object hides itself.
 */
using UnityEngine;
using UnityEngine.UI;


public class MeasureController : MonoBehaviour
{
    public GameObject mA;
    public GameObject mB;
    public LineRenderer ln;
    public GameObject labelFrame;
    Quaternion originalRotation = new Quaternion(0, 0, 0, 1);
    public Quaternion _lookRotation;
    public Text label;
    public Text sublabel;
    public Text sublabeltop;
    public float displacement;
    public string name;
    public float distance = 2;

    private void OnEnable() {
        CameraController.OnChanged += cameraChanged;
    }

    private void OnDisable() {
        CameraController.OnChanged -= cameraChanged;
    }

    private void cameraChanged(string cam) {
        updateMeasure();
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void updateMeasure()
    {
        if (mA != null && mB != null)
        {
            //calculate the new distance between a and b
            var newdist = Vector3.Distance(mA.transform.position, mB.transform.position);

            var direction = (mB.transform.position - mA.transform.position).normalized;


            _lookRotation = Quaternion.LookRotation(direction);

            // Converts metres to millimetres rounded to one decimal. For example, 1.23456 m gives
            // 12345.6, which rounds to 12346 and divides back to 1234.6.
            string labelValue = (Mathf.Round(newdist * 1000 * 10) / 10f).ToString() ?? "";

            if (Config.MEASURE_SYSTEM == 1)
            {
                // Inches are truncated to a whole number. For example, 1 m is 39.37 inches,
                // truncated to 39, which gives 3 ft 3 in and is shown as 3' 3".
                var valueInInches = (int)((newdist * 100)/2.54);
                var ft = (valueInInches - (valueInInches%12))/12;
                var inc = (valueInInches % 12);
                labelValue = ft + "\' " + inc +"\" ";
            }
            if (label != null)
            {
                label.text = name;
            }
            if (sublabel != null)
            {
                sublabel.text = labelValue;
            }
            distance = newdist;

            if (ln != null)
            {
                ln.SetPosition(0, mA.transform.position);
                ln.SetPosition(1, mB.transform.position);
            }
            var labelPost = new Vector3((mA.transform.position.x + mB.transform.position.x)/2,
                (mA.transform.position.y + mB.transform.position.y) / 2,
                (mA.transform.position.z + mB.transform.position.z) / 2);
            if (labelFrame != null)
            {
                var delta = mA.transform.position - mB.transform.position;
                // The label is lifted 0.2 units and shifted by displacement across the line's main
                // direction: along z when the line runs mostly along x, otherwise along x.
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.z)) {
                    labelPost = labelPost + new Vector3(0, 0.2f, 0f + displacement);
                }
                else
                {
                    labelPost = labelPost + new Vector3( 0f + displacement, 0.2f, 0);
                }
                labelFrame.transform.position = labelPost;
                // Copying the camera's rotation keeps the label facing the view.
                labelFrame.transform.rotation = Camera.main.transform.rotation * originalRotation;
            }




        }
        else
        {
            // Both endpoints are cleared, so the measure stays hidden until it is given new
            // endpoints and re-enabled.
            gameObject.SetActive(false);
            mA = null;
            mB = null;
        }


    }

    void Update()
    {

        if (Input.GetMouseButton(0))
        {
            updateMeasure();
        }
    }
}
