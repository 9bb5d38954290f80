/*
 * Moves this object to follow the mouse while zooming is true, and shows the zoom panel when the
 * left button is pressed. disableZoom switches zooming, the panel, the selector and the message
 * off together. setText and hideText show a translated message in panelText or clear it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoomCameraController : MonoBehaviour
{
    public bool zooming;
    public bool disableOnRelease;
    public Canvas zoompanel;
    public GameObject selector;
    public GameObject panelText;
    public LanguageController lang; 

    private Text message;

    // Start is called before the first frame update
    void Start()
    {
        // message is assigned only here, so setText and hideText need Start to have run first.
        message = panelText.GetComponentInChildren<Text>();
    }

    public void disableZoom()
    {
        zooming = false;
        zoompanel.gameObject.SetActive(false);
        selector.gameObject.SetActive(false);
        hideText();
    }

    public void enableSelector()
    {
        selector.gameObject.SetActive(true);
    }

    public void setText(string text)
    {
        panelText.gameObject.SetActive(true);
        message.text = lang.translate(text);
    }

    public void hideText()
    {
        message.text = "";
        panelText.gameObject.SetActive(false);

    }


    void Update()
    {
        if (zooming)
        {
            if (Input.GetMouseButtonDown(0))
            {
                zoompanel.gameObject.SetActive(true);
            }

            Vector3 mousePosition = Input.mousePosition;
            // ScreenToWorldPoint reads z as the distance in front of the camera, so the object's
            // own z sets how deep the cursor point lands.
            mousePosition.z = transform.position.z;
            Vector3 targetPos = Camera.main.ScreenToWorldPoint(mousePosition);
            transform.position = targetPos;

            // When disableOnRelease is false, the panel stays open after the button is released.
            if (Input.GetMouseButtonUp(0) && disableOnRelease)
            {
                zoompanel.gameObject.SetActive(false);
            }
        }
    }
}
