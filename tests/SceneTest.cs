using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]


/// <summary>
/// Each test gets a fresh engine world with its own persistentDataPath, the editor scene built by the
/// start's EditorScene, Config as shipped, and the backend stand-in (one for the whole run).
/// </summary>
public abstract class SceneTest : IDisposable
{
    static readonly Lazy<Backend.BackendServer> s_Backend = new Lazy<Backend.BackendServer>(() => Backend.BackendServer.Start());
    static readonly FieldInfo[] s_ConfigFields = typeof(Config).GetFields(BindingFlags.Public | BindingFlags.Static);
    static readonly object[] s_ConfigDefaults = s_ConfigFields.Select(f => f.GetValue(null)).ToArray();

    protected readonly EditorScene S;
    protected readonly string DataPath;
    protected static Backend.BackendServer Server => s_Backend.Value;

    protected SceneTest()
    {
        for (int i = 0; i < s_ConfigFields.Length; i++) s_ConfigFields[i].SetValue(null, s_ConfigDefaults[i]);
        Config.API_URL = Server.ApiUrl;
        EngineHost.LogToConsole = false;
        DataPath = Path.Combine(Path.GetTempPath(), "planner-tests", GetType().Name + "-" + Guid.NewGuid().ToString("N"));
        EngineHost.Reset(DataPath);
        Environment.SetEnvironmentVariable("HOME", DataPath);
        Directory.CreateDirectory(Path.Combine(DataPath, "Desktop"));
        S = EditorScene.Build();
        EngineHost.Frame();
    }

    /// <summary>Runs frames until the condition holds; fails the test when it never does.</summary>
    protected static void Until(Func<bool> condition, string what, int frames = 3000) =>
        Assert.True(EngineHost.RunUntil(condition, frames), "never happened: " + what);

    protected Elemento3d Item(string id) => S.Main.main_product_list.items.First(i => i.id == id);

    protected GameObject[] Placed(string id) =>
        S.ModelsGroup.transform.Cast<Transform>().Where(t => t.name == id).Select(t => t.gameObject).ToArray();

    /// <summary>Loads a product as its photo-list button does and waits until one more copy lies under modelsGroup, the loader hidden.</summary>
    protected GameObject Load(Elemento3d product)
    {
        int before = Placed(product.id).Length;
        S.Main.cargarProductoDesdeUrl(product);
        Until(() => Placed(product.id).Length > before && !S.Loading.loadingPanel.activeSelf, "product " + product.id + " placed");
        return Placed(product.id).Last();
    }

    protected ModelController Place(string id) => Load(Item(id)).GetComponent<ModelController>();

    /// <summary>Signs in through the login panel and waits for the catalogue.</summary>
    protected void SignIn(string user = "demo", string password = "demo123", EditorScene scene = null)
    {
        scene = scene ?? S;
        scene.Login.user.text = user;
        scene.Login.password.text = password;
        scene.Login.login();
        Until(() => scene.Main.main_product_list.items.Count > 0, "catalogue loaded");
    }

    /// <summary>Saves the scene as a project from the projects panel (.es3 when Config.ES3_SAVE is set).</summary>
    protected void Save(string name = "Gala")
    {
        S.LoadSave.projectsPanel.SetActive(true);
        S.LoadSave.projectName.text = name;
        S.LoadSave.saveProject();
        Until(() => S.Notification.gameObject.activeSelf, "saved");
    }

    /// <summary>A fresh run of the start on the same data folder.</summary>
    protected EditorScene Restart()
    {
        EngineHost.Reset(DataPath);
        var scene = EditorScene.Build();
        EngineHost.Frame();
        return scene;
    }

    /// <summary>Opens "Gala" in a fresh run; the open must finish within one wait (600 frames, 10 s).</summary>
    protected EditorScene Reopen()
    {
        var scene = Restart();
        if (Config.ES3_SAVE) scene.LoadSave.loadProjectEs("Gala " + DateTime.Now.ToString("MM-dd-yy") + ".es3");
        else scene.LoadSave.loadProject("Gala.3dl");
        Until(() => !scene.LoadSave.loadingPanelFiles.activeSelf, "project opened", 600);
        return scene;
    }

    public void Dispose()
    {
        EngineHost.Reset(DataPath);
        Directory.Delete(DataPath, true);
    }
}
