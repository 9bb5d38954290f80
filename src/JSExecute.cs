/*
 * Answers a "ping" message from the in-app browser's JavaScript by running the configured script.
 */
using UnityEngine;

public class JSExecute : MonoBehaviour
{
    public string javaScriptCode = "alert('pong!')";

    void Start()
    {
        // An InAppBrowserBridge must exist in the scene when this starts.
        FindObjectOfType<InAppBrowserBridge>().onJSCallback.AddListener(OnMessageFromJS);
    }

    void OnMessageFromJS(string jsMessage)
    {
        if (jsMessage.Equals("ping"))
        {
            Debug.Log("Ping message received!");
            InAppBrowser.ExecuteJS(javaScriptCode);
        }
    }
}
