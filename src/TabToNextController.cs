using UnityEngine;
using UnityEngine.UI;

public class TabToNextController : MonoBehaviour
{

    public InputField nextField;
    public LoginController loginController;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (GetComponent<InputField>().isFocused)
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                nextField.ActivateInputField();
            }
        }

        // Enter in the focused field sends the login.
        if (GetComponent<InputField>().isFocused)
        {
            if (Input.GetKeyDown(KeyCode.Return)) 
            {
                loginController.login();
            }
        }
    }
}
