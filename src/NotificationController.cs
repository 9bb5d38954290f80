/*
 * Shows a translated title-and-message notification by activating its own GameObject, and
 * separately reveals a camera interaction object.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationController : MonoBehaviour
{
    public Text title;
    public Text message;
    public GameObject okCancelButtons;
    public GameObject okButtons;

    public GameObject cameraInteraction;
    public LanguageController lang;
    public void showCameraInteraction()
    {
        cameraInteraction.SetActive(true);
    }
    public void showNotification(string title,string message)
    {
        // Both strings pass through the translator, so callers pass the source text.
        this.title.text = lang.translate(title);
        this.message.text = lang.translate(message);
        gameObject.SetActive(true);
    }
}
