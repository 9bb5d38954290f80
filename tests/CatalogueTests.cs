using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CatalogueTests : SceneTest
{
    /// <summary>
    /// Labels of the content's active children only, in sibling order; each label is the first Text
    /// under the child, found even when that Text is inactive.
    /// </summary>
    string[] Buttons(GameObject content) =>
        content.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponentInChildren<Text>(true).text).ToArray();

    GameObject MenuContent => S.Main.menuItem.transform.parent.gameObject;
    GameObject PhotoContent => S.Main.menuPhotoItem.transform.parent.gameObject;

    [Fact]
    public void SignInKeepsTheSessionAndLoadsTheCatalogue()
    {
        SignIn();
        Assert.Equal(12, PlayerPrefs.GetInt("user_id"));
        Assert.Equal(1, PlayerPrefs.GetInt("id_empresa"));
        Assert.Equal(Server.ApiUrl, PlayerPrefs.GetString("URL"));
        Assert.Equal(48, PlayerPrefs.GetString("api_token").Length);
        Assert.Equal(21, S.Main.main_product_list.items.Count);
        Assert.Equal(11, S.Main.main_navigation_list.navegacion.Count);
        Assert.False(S.Login.loginPanel.activeSelf);
        Assert.False(S.Loading.loadingPanel.activeSelf);
        // The prefs file in the data folder shows that the session was written to disk, not only
        // kept in memory.
        Assert.True(File.Exists(Path.Combine(DataPath, "PlayerPrefs.json")));
    }

    [Fact]
    public void RefusedSignInKeepsNothingAndTellsTheUser()
    {
        S.Login.user.text = "demo";
        S.Login.password.text = "wrong";
        S.Login.login();
        // The refusal arrives over later frames, so the test waits for the notification before
        // checking that no session keys were stored.
        Until(() => S.Notification.gameObject.activeSelf, "notification");
        Assert.Equal("User error", S.Notification.title.text);
        Assert.Equal("Wrong user or password", S.Notification.message.text);
        Assert.False(PlayerPrefs.HasKey("api_token"));
        Assert.False(PlayerPrefs.HasKey("id_empresa"));
        Assert.True(S.Login.loginPanel.activeSelf);
        Assert.Empty(S.Main.main_product_list.items);
    }

    [Fact]
    public void TabMovesToTheNextFieldAndEnterSignsIn()
    {
        S.Login.user.text = "demo";
        S.Login.password.text = "demo123";
        // The focus is queued for the next frame; the first of PressKey's two frames applies
        // queued actions before Update, so the user field already has focus when Tab is read.
        S.Login.user.ActivateInputField();
        EngineHost.PressKey(KeyCode.Tab);
        Assert.True(S.Login.password.isFocused);
        EngineHost.PressKey(KeyCode.Return);
        Until(() => S.Main.main_product_list.items.Count > 0, "catalogue after Enter");
    }

    [Fact]
    public void TextMenuOpensSubMenusPhotoListsAndTheTentSizePanelAndGoesBack()
    {
        SignIn();
        S.Main.loadMenu(0);
        // Labels are read after one frame because the world removes objects handed to Destroy only
        // at the end of a frame.
        EngineHost.Frame();
        Assert.Equal(new[] { "MOBILIARIO", "DECORACIÓN", "PISOS", "CARPAS", "PAREDES", "ESTRUCTURAS", "ANOTACIONES" }, Buttons(MenuContent));

        // Buttons are found by their "btn_" names and their onClick is invoked directly rather
        // than clicked.
        MenuContent.transform.Find("btn_4").GetComponent<Button>().onClick.Invoke();
        EngineHost.Frame();
        Assert.Equal(new[] { "CARPA AURORA", "CARPA CAFÉ" }, Buttons(MenuContent));

        MenuContent.transform.Find("btn_41").GetComponent<Button>().onClick.Invoke();
        // Opening the size panel takes effect at once, with no frame in between.
        Assert.True(S.Main.sizePanel.activeSelf);
        Assert.Equal(new[] { "6", "9", "12" }, S.Main.widthSelect.options.Select(o => o.text));
        Assert.Equal(new[] { "3", "4" }, S.Main.heightSelect.options.Select(o => o.text));
        Assert.Equal("WIDTH:", S.Main.txt_width.text);

        // Each volverMenu call goes back one level: the first returns from the size panel to the
        // tent submenu, the second to the top menu.
        S.Main.volverMenu();
        EngineHost.Frame();
        Assert.Equal(new[] { "CARPA AURORA", "CARPA CAFÉ" }, Buttons(MenuContent));
        S.Main.volverMenu();
        EngineHost.Frame();
        Assert.Equal(new[] { "MOBILIARIO", "DECORACIÓN", "PISOS", "CARPAS", "PAREDES", "ESTRUCTURAS", "ANOTACIONES" }, Buttons(MenuContent));

        // The photo list fills over several frames, so the test waits for its three buttons before
        // checking which catalogue is shown.
        S.Main.accionMenuDinamico(S.Main.main_navigation_list.navegacion.First(n => n.id == 2));
        Until(() => Buttons(PhotoContent).Length == 3, "decoration photo list");
        Assert.True(S.Main.menuPhotoCatalogue.activeSelf);
        Assert.False(S.Main.menuCatalogue.activeSelf);
        Assert.Equal("DECORACIÓN", S.Main.menuPhotoCatalogue.GetComponentInChildren<Text>().text);
        S.Main.volverMenu();
        EngineHost.Frame();
        Assert.True(S.Main.menuCatalogue.activeSelf);
        Assert.False(S.Main.menuPhotoCatalogue.activeSelf);

        // After the camera switches to the "catalogue" state, the top menu no longer offers
        // ESTRUCTURAS.
        S.Cameras.switchCameraState("catalogue");
        S.Main.loadMenu(0);
        EngineHost.Frame();
        Assert.DoesNotContain("ESTRUCTURAS", Buttons(MenuContent));
    }

    [Fact]
    public void PhotoListSearchesAndCachesItsThumbnails()
    {
        SignIn();
        var chairs = S.Main.main_navigation_list.navegacion.First(n => n.nombre == "Sillas");
        S.Main.accionMenuDinamico(chairs);
        // Waiting until no request is pending as well keeps the thumbnail downloads of this list
        // from running into the search steps.
        Until(() => Buttons(PhotoContent).Length == 3 && EngineHost.PendingRequests == 0, "chair list");
        Assert.Equal(new[] { "SILLA CROSSBACK", "SILLA PLEGABLE", "SILLA TIFFANY" }, Buttons(PhotoContent));
        var cached = Path.Combine(DataPath, "producto101_silla_tiffany.png");
        Until(() => File.Exists(cached), "thumbnail cached");
        var thumb = PhotoContent.transform.Find("101").GetChild(3).GetComponent<Image>();
        Until(() => thumb.sprite != null && thumb.sprite.texture.width == 128, "thumbnail shown");

        S.Main.searchMenufoto("ti");
        Until(() => Buttons(PhotoContent).Length == 1, "search");
        Assert.Equal("SILLA TIFFANY", Buttons(PhotoContent)[0]);
        // A one-letter query does not filter: "ti" leaves one chair, while "t" brings back all
        // three.
        S.Main.searchMenufoto("t");
        Until(() => Buttons(PhotoContent).Length == 3, "short search shows all");

        // The download count is taken before the repeat search; an unchanged count afterwards
        // proves that the thumbnail came from the cached file.
        int downloads = Server.Requests.Count(r => r.Contains("silla_tiffany.png"));
        S.Main.searchMenufoto("tiffany");
        Until(() => Buttons(PhotoContent).Length == 1 && PhotoContent.transform.Find("101").GetChild(3).GetComponent<Image>().sprite != null, "from cache");
        Assert.Equal(downloads, Server.Requests.Count(r => r.Contains("silla_tiffany.png")));
        S.Main.stopLoadingCoroutineMenu();
    }

    [Fact]
    public void TheOtherThumbnailLoadersCacheTooAndAFailedDownloadShowsTheBlankSprite()
    {
        var image = new GameObject("img").AddComponent<Image>();
        // The file does not exist on the server, so the loader falls back to the blank sprite from
        // Resources.
        S.Main.StartCoroutine(S.Main.loadImageFromUrl(Server.BaseUrl + "/files/img/missing.png", image, "x"));
        Until(() => image.sprite != null, "fallback sprite");
        Assert.Equal(Resources.Load<Sprite>("lona/blanco"), image.sprite);

        var materials = EngineHost.FindPath("Canvas/MaterialsCatalogue").GetComponent<MaterialsController>();
        materials.gameObject.SetActive(true);
        // Activating the materials catalogue turns off camera control.
        Assert.False(materials.camControll.cameraEnabled);
        materials.items.Add(new Material_Item { id = "901", nombre = "Lona Blanca", miniatura_url = Server.BaseUrl + "/files/img/mat_lona_blanca.png" });
        // An empty filter lists every item; the label is upper-cased ("Lona Blanca" gives "LONA
        // BLANCA"), and the cache file name is "producto" plus the item id plus the image file
        // name.
        materials.cargarMenuFotos("");
        var button = materials.menuPhotoItem.transform.parent.Find("901");
        Assert.Equal("LONA BLANCA", button.GetComponentInChildren<Text>().text);
        Until(() => button.GetChild(3).GetComponent<Image>().sprite != null && File.Exists(Path.Combine(DataPath, "producto901_mat_lona_blanca.png")), "material thumbnail");

        var cacheLoaded = new GameObject("img2").AddComponent<Image>();
        // Here the cache name is the given prefix, an underscore and the file name: "p" and
        // planta.png give p_planta.png.
        S.Main.StartCoroutine(ImageCacheLoader.loadImageFromUrl(Server.BaseUrl + "/files/img/planta.png", cacheLoaded, "p"));
        Until(() => cacheLoaded.sprite != null && File.Exists(Path.Combine(DataPath, "p_planta.png")), "ImageCacheLoader download");
    }
}
