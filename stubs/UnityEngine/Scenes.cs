// Stand-in for Unity's asset bundles and scene management, written from the project's callers. An
// asset bundle here is a JSON file: { "scenes": [ { "path": "Assets/Scenes/x.unity", "roots": [
// hierarchy, ... ] } ] } (a bundle of shared assets may hold no scenes). A single-mode scene load
// keeps the DontDestroyOnLoad objects, builds the scene's roots and sends OnLevelWasLoaded.
// Also the AR Foundation and post-processing components the scripts reference (no AR device here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        internal JArray m_Scenes = new JArray();

        internal static AssetBundle FromBytes(byte[] bytes)
        {
            try
            {
                var o = JObject.Parse(Encoding.UTF8.GetString(bytes ?? new byte[0]));
                var b = new AssetBundle { m_Scenes = o["scenes"] as JArray ?? new JArray() };
                s_Loaded.Add(b);
                return b;
            }
            catch (Exception)
            {
                Debug.LogError("The downloaded data is not an asset bundle.");
                return null;
            }
        }

        public bool isStreamedSceneAssetBundle => m_Scenes.Count > 0;
        public string[] GetAllScenePaths() => m_Scenes.Select(s => (string)s["path"]).ToArray();
        public void Unload(bool unloadAllLoadedObjects) => s_Loaded.Remove(this);

        internal static JObject FindScene(string name) =>
            s_Loaded.SelectMany(b => b.m_Scenes).Cast<JObject>()
                .LastOrDefault(s => Path.GetFileNameWithoutExtension((string)s["path"]) == name);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        /// <summary>The roots of the loaded scene (objects kept with DontDestroyOnLoad live apart, as in the engine).</summary>
        public GameObject[] GetRootGameObjects() => World.Roots().Where(r => !r.m_DontDestroy).ToArray();
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { name = "Main", buildIndex = 0 };
        public static Scene GetActiveScene() => s_Active;

        /// <summary>Loads a scene of a loaded asset bundle at the start of the next frame, as the engine does.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            EngineHost.RunOnMainThread(() =>
            {
                var scene = AssetBundle.FindScene(sceneName);
                if (scene == null) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded."); return; }
                if (mode == LoadSceneMode.Single) World.UnloadScene();
                s_Active = new Scene { name = sceneName, buildIndex = s_Active.buildIndex + 1 };
                foreach (JObject root in (JArray)scene["roots"]) Serialization.ReadHierarchy(root, true);
                foreach (var go in World.AllSceneObjects().ToList())
                    foreach (var c in go.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.isActiveAndEnabled) World.Send(mb, "OnLevelWasLoaded", s_Active.buildIndex);
            });
        }
    }
}

namespace UnityEngine.XR.ARSubsystems
{
    [Flags] public enum TrackableType { None = 0, Planes = 7 }
}

namespace UnityEngine.XR.ARFoundation
{
    using UnityEngine.XR.ARSubsystems;

    public sealed class ARSession : Behaviour { }

    public struct ARRaycastHit
    {
        public Pose pose { get; internal set; }
    }

    /// <summary>No AR device here: no plane is ever hit.</summary>
    public sealed class ARRaycastManager : Behaviour
    {
        public bool Raycast(Vector2 screenPoint, List<ARRaycastHit> hitResults, TrackableType trackableTypes)
        {
            hitResults.Clear();
            return false;
        }
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : Behaviour { }
}
