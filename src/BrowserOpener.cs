/*
 * Button handlers open the configured page in an in-app browser or clear that browser's cache.
 */
using UnityEngine;

public class BrowserOpener : MonoBehaviour
{
    public string pageToOpen = "https://www.google.com";

    public void OnButtonClicked()
    {
        var displayOptions = new InAppBrowser.DisplayOptions();

        // Show the fixed title below instead of the page URL.
        displayOptions.displayURLAsPageTitle = false;
        displayOptions.pageTitle = "InAppBrowser example";

        InAppBrowser.OpenURL(pageToOpen, displayOptions);
    }

    public void OnClearCacheClicked()
    {
        InAppBrowser.ClearCache();
    }
}
