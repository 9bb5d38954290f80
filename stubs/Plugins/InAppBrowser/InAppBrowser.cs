// Stand-in for the InAppBrowser plug-in, written from the project's callers. A browser is a host:
// OpenURL, ExecuteJS and ClearCache are recorded in Calls and logged; the host delivers a page's
// message by invoking the bridge's onJSCallback.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public static class InAppBrowser
{
    public class DisplayOptions
    {
        public bool displayURLAsPageTitle = true;
        public string pageTitle;
    }

    /// <summary>What the application asked of the browser, in order (e.g. "OpenURL https://... title=...").</summary>
    public static readonly List<string> Calls = new List<string>();

    static void Record(string call) { Calls.Add(call); Debug.Log("InAppBrowser." + call); }

    public static void OpenURL(string url, DisplayOptions displayOptions) =>
        Record("OpenURL " + url + " title=" + (displayOptions.displayURLAsPageTitle ? url : displayOptions.pageTitle));
    public static void ExecuteJS(string jsCode) => Record("ExecuteJS " + jsCode);
    public static void ClearCache() => Record("ClearCache");
}

public class InAppBrowserBridge : MonoBehaviour
{
    [Serializable] public class BrowserJSCallback : UnityEvent<string> { }
    public BrowserJSCallback onJSCallback = new BrowserJSCallback();
}
