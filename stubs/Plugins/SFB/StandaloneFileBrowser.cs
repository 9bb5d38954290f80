// Stand-in for the StandaloneFileBrowser (SFB) plug-in, written from the project's callers. A native
// dialog is a host: the file choice is the one the host (example or test) supplies in HostChoice;
// with none the dialog counts as cancelled (an empty array). The callback runs on the next frame.
using System;
using UnityEngine;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string filterName, params string[] filterExtensions) { Name = filterName; Extensions = filterExtensions; }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>Host side: the paths the next dialog returns (consumed by it); null cancels.</summary>
        public static string[] HostChoice;

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            var paths = HostChoice ?? new string[0];
            HostChoice = null;
            Debug.Log("File dialog '" + title + "': " + (paths.Length == 0 ? "cancelled" : string.Join(", ", paths)));
            EngineHost.RunOnMainThread(() => cb(paths));
        }
    }
}
