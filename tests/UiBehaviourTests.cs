/*
 * Checks the editor's interface in a freshly built scene: texts translated at start and on demand,
 * how a language is chosen, notifications and the exit prompt, palette colours, and the in-game
 * console log. It also covers the material panel's sizing and layout order, panel toggles, a scene
 * loaded from a bundle served by a second backend, and the in-app browser bridge. Tests find
 * objects by hierarchy path through EngineHost.FindPath, invoke button handlers or press keys
 * directly, and run frames only where the code reacts once per frame.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class UiBehaviourTests : SceneTest
{
    /// <summary>A layout group that records the passes asked of it.</summary>
    public class RecordingLayout : LayoutGroup
    {
        /// <summary>
        /// Static, so every instance appends to one list; the test clears it before adding any
        /// layout.
        /// </summary>
        public static readonly List<string> Passes = new List<string>();
        public override void SetLayoutHorizontal() => Passes.Add(name + " H");
        public override void SetLayoutVertical() => Passes.Add(name + " V");
    }

    static Text Label(string path) => EngineHost.FindPath(path).GetComponent<Text>();
    static Button Button(string path) => EngineHost.FindPath(path).GetComponent<Button>();

    /// <summary>
    /// The label is made first, then a LanguageController, and a frame runs so the controller
    /// translates texts already in the scene; the returned text shows which language it picked.
    /// </summary>
    static string StartLanguage(string text)
    {
        var label = new GameObject("label").AddComponent<Text>();
        label.text = text;
        new GameObject("language").AddComponent<LanguageController>();
        EngineHost.Frame();
        return label.text;
    }

    [Fact]
    public void TheStartTranslatesTheKnownTextsInactiveOnesIncluded()
    {
        Assert.Equal("Sign in", Label("Canvas/LoginPanel/LoginButton/Text").text);
        Assert.Equal("Accept", Label("Canvas/Notification/Ok/Text").text);
        Assert.Equal("Exit", Label("Canvas/ExitNotification/OkCancel/Exit/Text").text);
        Assert.Equal("Walls", Label("Canvas/OptionsPanel/Walls/Text").text);
        Assert.Equal("Live", Label("Canvas/GeneralUI/LiveButton1/Text").text);
        // translate maps a known Spanish key to English, returns an unknown key unchanged and
        // gives null for null.
        Assert.Equal("Feet - Inches", S.Language.translate("Pies - Pulgadas"));
        Assert.Equal("no such key", S.Language.translate("no such key"));
        Assert.Null(S.Language.translate(null));
    }

    [Fact]
    public void TheLanguageComesFromThePrefsElseTheSystemAndFallsBackToEnglish()
    {
        var shipped = EngineHost.AssetsPath;
        // A private Lang folder holds the shipped English file and a one-key Spanish file, and
        // AssetsPath points at it so the test controls both.
        var lang = Path.Combine(DataPath, "Assets", "Resources", "Lang");
        Directory.CreateDirectory(lang);
        File.Copy(Path.Combine(shipped, "Resources", "Lang", "lang_English.json"), Path.Combine(lang, "lang_English.json"));
        File.WriteAllText(Path.Combine(lang, "lang_Spanish.json"), "{\"Save\":\"Guardar\"}");
        EngineHost.AssetsPath = Path.Combine(DataPath, "Assets");
        Application.systemLanguage = SystemLanguage.Spanish;
        try
        {
            // With no prefs entry the Spanish system language picks the Spanish file.
            Assert.Equal("Guardar", StartLanguage("Save"));
            PlayerPrefs.SetString("lang", "English");
            // A "lang" pref overrides the system language, and the English file maps "Guardar"
            // back to "Save".
            Assert.Equal("Save", StartLanguage("Guardar"));
            PlayerPrefs.SetString("lang", "Klingon");
            // An unknown language in prefs falls back to English, not to the system's Spanish.
            Assert.Equal("Save", StartLanguage("Guardar"));
        }
        finally
        {
            // Restored in finally because both settings are static and would leak into later tests
            // whenever an assertion fails.
            EngineHost.AssetsPath = shipped;
            Application.systemLanguage = SystemLanguage.English;
        }
    }

    [Fact]
    public void NotificationsAreTranslatedAndEscapeAsksBeforeQuitting()
    {
        // Spanish title and message come out translated.
        S.Notification.showNotification("Captura Guardada", "Disponible en el escritorio");
        Assert.True(S.Notification.gameObject.activeSelf);
        Assert.Equal("Screenshot saved", S.Notification.title.text);
        Assert.Equal("Available on the desktop", S.Notification.message.text);

        var hint = EngineHost.FindPath("Canvas/CameraHint");
        S.Notification.showCameraInteraction();
        Assert.True(hint.activeSelf);
        Button("Canvas/CameraHint/Close").onClick.Invoke();
        Assert.False(hint.activeSelf);
        // switchBtn toggles the hint back on.
        hint.GetComponent<switchVisivilityGameObject>().switchBtn();
        Assert.True(hint.activeSelf);

        Assert.False(S.ExitNotification.gameObject.activeSelf);
        // Escape only opens the confirmation; quitting is requested once its Exit button is
        // pressed.
        EngineHost.PressKey(KeyCode.Escape);
        Assert.True(S.ExitNotification.gameObject.activeSelf);
        Assert.Equal("Exit", S.ExitNotification.title.text);
        Assert.Equal("Do you want to exit?", S.ExitNotification.message.text);
        Assert.False(EngineHost.QuitRequested);
        Button("Canvas/ExitNotification/OkCancel/Exit").onClick.Invoke();
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void TheStartShowsTheVersionInThePaletteColoursAndHidesThePcOnlyControls()
    {
        var version = Label("Canvas/GeneralUI/Version");
        Assert.Equal("V. 1.0", version.text);
        // Colours are given as 0–255 channels divided by 255; the version label and the login
        // button use different palette entries.
        Assert.Equal(new Color(8 / 255f, 45 / 255f, 84 / 255f), version.color);
        Assert.Equal(new Color(16 / 255f, 80 / 255f, 126 / 255f), EngineHost.FindPath("Canvas/LoginPanel/LoginButton").GetComponent<Image>().color);
        Assert.False(EngineHost.FindPath("Canvas/GeneralUI/TouchControls").activeSelf);
    }

    [Fact]
    public void TheConsoleShowsTheNewestMessageFirstAndIsCutPast5000Characters()
    {
        var log = typeof(ConsoleToGUI).GetField("myLog", BindingFlags.NonPublic | BindingFlags.Static);
        // myLog is private and static, so it is reached by reflection and emptied first, since
        // earlier logging also lands in it.
        log.SetValue(null, "");
        Debug.Log("older");
        Debug.Log("newer");
        // Each message goes in front with its own newline.
        Assert.Equal("newer\nolder\n", log.GetValue(null));
        Debug.Log(new string('x', 4987));
        Assert.EndsWith("x\nnewer\nolder\n", (string)log.GetValue(null));
        Debug.Log("latest");
        var cut = (string)log.GetValue(null);
        Assert.Equal(4000, cut.Length);
        Assert.StartsWith("latest\nxxx", cut);
    }

    [Fact]
    public void TheMaterialPanelFitsItsWidthAndGridToTheScreenAndItsItems()
    {
        var panel = S.Main.menuMaterialPanel;
        var rect = (RectTransform)panel.transform;
        var grid = panel.GetComponentInChildren<GridLayoutGroup>(true);
        var content = grid.transform;
        panel.SetActive(true);
        EngineHost.Frame();
        // With no items the panel is 900 × 230 and the grid a single row.
        Assert.Equal(new Vector2(900, 230), rect.sizeDelta);
        Assert.Equal((GridLayoutGroup.Constraint.FixedRowCount, 1), (grid.constraint, grid.constraintCount));

        // Fifteen copies of the material button make the panel taller and the grid six columns
        // wide.
        var items = Enumerable.Range(0, 15).Select(_ => Object.Instantiate(S.Main.menuMaterialButton, content)).ToList();
        EngineHost.Frame();
        Assert.Equal(new Vector2(900, 400), rect.sizeDelta);
        Assert.Equal((GridLayoutGroup.Constraint.FixedColumnCount, 6), (grid.constraint, grid.constraintCount));

        // A portrait 720 × 1280 screen narrows the panel to 370 and the grid to two columns.
        Screen.SetResolution(720, 1280, false);
        EngineHost.Frame();
        Assert.Equal(new Vector2(370, 420), rect.sizeDelta);
        Assert.Equal((GridLayoutGroup.Constraint.FixedColumnCount, 2), (grid.constraint, grid.constraintCount));

        // With three items left the panel drops back to 230 high and one row.
        items.Skip(3).ToList().ForEach(Object.DestroyImmediate);
        EngineHost.Frame();
        Assert.Equal(new Vector2(370, 230), rect.sizeDelta);
        Assert.Equal((GridLayoutGroup.Constraint.FixedRowCount, 1), (grid.constraint, grid.constraintCount));
    }

    [Fact]
    public void OpeningThePanelRefreshesItsLayoutsChildrenFirstSkippingHiddenBranches()
    {
        var panel = S.Main.menuMaterialPanel;
        RecordingLayout.Passes.Clear();
        panel.AddComponent<RecordingLayout>();
        foreach (var (name, active) in new[] { ("Shown", true), ("Hidden", false) })
        {
            // Each child gets its own Inner layout; only the Shown branch stays active.
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(panel.transform, false);
            child.AddComponent<RecordingLayout>();
            new GameObject("Inner", typeof(RectTransform)).AddComponent<RecordingLayout>().transform.SetParent(child.transform, false);
            child.SetActive(active);
        }
        panel.SetActive(true);
        // Layouts run deepest first, each horizontal before vertical, and the whole inactive
        // branch, its Inner included, is skipped.
        Assert.Equal(new[] { "Inner H", "Inner V", "Shown H", "Shown V", "MaterialPanel H", "MaterialPanel V" }, RecordingLayout.Passes);
    }

    [Fact]
    public void PanelsOpenSlideAndScrollToTheTopAndSlidersShowTheirState()
    {
        Button("Canvas/GeneralUI/ProjectsButton").onClick.Invoke();
        Assert.True(EngineHost.FindPath("Canvas/ProjectsPanel").activeSelf);

        var options = (RectTransform)S.Main.optionsModel.transform;
        options.anchoredPosition = new Vector2(-470, 35);
        Button("Canvas/OptionsPanel/Hide").onClick.Invoke();
        // Hide toggles the options panel's x between -470 and 19, keeping y.
        Assert.Equal(new Vector2(19, 35), options.anchoredPosition);
        Button("Canvas/OptionsPanel/Hide").onClick.Invoke();
        Assert.Equal(new Vector2(-470, 35), options.anchoredPosition);

        var scroll = S.Main.menuCatalogue.GetComponent<ScrollRect>();
        // Run twice to show that the reset to the top happens on every reopen, not only the first.
        foreach (var _ in new[] { 1, 2 })
        {
            scroll.normalizedPosition = new Vector2(0, 0.25f);
            S.Main.menuCatalogue.SetActive(false);
            S.Main.menuCatalogue.SetActive(true);
            Assert.Equal(new Vector2(1, 1), scroll.normalizedPosition);
        }

        var slider = S.Main.optionsModel.itemOption.GetComponentInChildren<sliderColor>(true);
        slider.updateValue(1);
        // Exactly 1 gives one colour, and 0.99 already gives the other.
        Assert.Equal(new Color(0.015686275f, 0.93333334f, 0.56078434f), slider.background.color);
        slider.updateValue(0.99f);
        Assert.Equal(new Color(0.93333334f, 0.17254902f, 0.17254902f), slider.background.color);
    }

    [Fact]
    public void TheEditorRootsSurviveASceneLoadThatReplacesTheOthers()
    {
        // A second backend serves this folder: no users and one bundle file whose JSON describes a
        // scene Pavilion with a root Pavilion holding Floor.
        var folder = Path.Combine(DataPath, "backend");
        Directory.CreateDirectory(Path.Combine(folder, "files", "bundles"));
        File.WriteAllText(Path.Combine(folder, "users.json"), "[]");
        File.WriteAllText(Path.Combine(folder, "files", "bundles", "pavilion"),
            "{\"scenes\":[{\"path\":\"Assets/Scenes/Pavilion.unity\",\"roots\":[{\"name\":\"Pavilion\",\"children\":[{\"name\":\"Floor\"}]}]}]}");
        var loose = new GameObject("Loose");
        string[] loaded = null;
        // The using block disposes this server after the load and leaves the shared one untouched.
        using (var server = Backend.BackendServer.Start(folder))
        {
            var download = new WWW(server.BaseUrl + "/files/bundles/pavilion");
            Until(() => download.isDone, "bundle download");
            var bundle = download.assetBundle;
            // LoadSceneMode.Single replaces the other roots, which is why Loose is gone
            // afterwards.
            SceneManager.LoadScene(Path.GetFileNameWithoutExtension(bundle.GetAllScenePaths()[0]), LoadSceneMode.Single);
            EngineHost.RunOnMainThread(() => loaded = SceneManager.GetActiveScene().GetRootGameObjects().Select(r => r.name + "/" + r.transform.GetChild(0).name).ToArray());
            EngineHost.Frame();
            bundle.Unload(false);
        }
        Assert.Equal("Pavilion", SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { "Pavilion/Floor" }, loaded);
        // Unity's == reports a destroyed object as null.
        Assert.True(loose == null);
        // The editor's roots survive the load and keep their translated texts.
        Assert.All(new[] { "Canvas", "UIController", "Models", "TopCamera", "Browser" }, n => Assert.NotNull(EngineHost.FindPath(n)));
        Assert.Equal("Sign in", Label("Canvas/LoginPanel/LoginButton/Text").text);
    }

    [Fact]
    public void TheBrowserOpensThePageClearsItsCacheAndRunsTheScriptOnPing()
    {
        var browser = EngineHost.FindPath("Browser");
        // Calls is static, so entries left from earlier work are cleared first.
        InAppBrowser.Calls.Clear();
        browser.GetComponent<BrowserOpener>().OnButtonClicked();
        browser.GetComponent<BrowserOpener>().OnClearCacheClicked();
        var bridge = browser.GetComponent<InAppBrowserBridge>();
        // Only the exact "ping" runs the script; "Ping" and "ping!" add no call.
        foreach (var message in new[] { "Ping", "ping!", "ping" }) bridge.onJSCallback.Invoke(message);
        Assert.Equal(new[] { "OpenURL https://www.google.com title=InAppBrowser example", "ClearCache", "ExecuteJS alert('pong!')" }, InAppBrowser.Calls);
    }
}
