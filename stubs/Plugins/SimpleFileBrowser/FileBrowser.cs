// Stand-in for the SimpleFileBrowser plug-in, written from the project's callers. Its dialog is a
// host: the choice is the one the host supplies in HostChoice (null cancels); waiting for the dialog
// takes one frame.
using System.Collections;
using System.IO;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public enum PickMode { Files = 0, Folders = 1, FilesAndFolders = 2 }

        /// <summary>Host side: the paths the next dialog returns (consumed by it); null cancels.</summary>
        public static string[] HostChoice;
        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        public static IEnumerator WaitForLoadDialog(PickMode pickMode, bool allowMultiSelection, string initialPath, string initialFilename, string title, string loadButtonText)
        {
            yield return null;
            Result = HostChoice;
            Success = HostChoice != null && HostChoice.Length > 0;
            HostChoice = null;
        }
    }

    public static class FileBrowserHelpers
    {
        public static byte[] ReadBytesFromFile(string sourcePath) => File.ReadAllBytes(sourcePath);
    }
}
