using UnityEngine;
using UnityEngine.UI;
public class AppVersion : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
         // Requires a Text component on this same object, otherwise GetComponent returns null and
         // this line throws.
         gameObject.GetComponent<Text>().text = "V. " + Application.version;
    }


}
