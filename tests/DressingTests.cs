/*
 * Drives a full scene through SceneTest to dress placed products. It covers the material panel's
 * list and search, textures on tagged renderers with their download cache in DataPath, and the
 * options panel's sliders and locator slots. It also covers assembling a tent group part by part,
 * the wall builder around it and the room walls. Request counts taken before and after an action
 * show whether a texture was downloaded or read from the cache. Visible button labels, read
 * through Texts, show what each panel lists.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Pointer;

/// <summary>Dressing placed products: materials, optional parts and locator slots, walls around a tent, tent groups.</summary>
public class DressingTests : SceneTest
{
    /// <summary>
    /// Counts every logged server request whose text contains the file, so the difference around an
    /// action gives the number of downloads it caused.
    /// </summary>
    int Requests(string file) => Server.Requests.Count(r => r.Contains(file));

    /// <summary>
    /// Turns each active child of a list into one string: its non-empty Text labels joined by '|',
    /// e.g. a name and a tag give "TELA GRIS|TELA". Inactive children are skipped, so entries
    /// hidden by a search do not count.
    /// </summary>
    static string[] Texts(Transform content) => content.Cast<Transform>().Where(t => t.gameObject.activeSelf)
        .Select(t => string.Join("|", t.GetComponentsInChildren<Text>().Select(x => x.text).Where(x => x != ""))).ToArray();

    /// <summary>
    /// The material buttons are siblings of the template button, so its parent is the list the
    /// panel fills.
    /// </summary>
    Transform MaterialContent => S.Main.menuMaterialButton.transform.parent;

    /// <summary>
    /// Runs the button's onClick listeners directly instead of simulating a pointer click.
    /// </summary>
    static void Press(Transform button) => button.GetComponent<Button>().onClick.Invoke();

    void OpenMaterials() => Press(S.Main.btnMaterials.transform);

    /// <summary>
    /// Reads the shared material, so checking a texture does not create a per-renderer material
    /// copy as Renderer.material would.
    /// </summary>
    static Texture Texture(Renderer r) => r.sharedMaterial.mainTexture;

    /// <summary>Opens the size panel of the "Carpa Aurora" menu, accepts width 6 and waits for the group's materials.</summary>
    ModelController StartTent()
    {
        // Single fails the test at once if the navigation list does not hold exactly one entry
        // with id 41.
        S.Main.accionMenuDinamico(S.Main.main_navigation_list.navegacion.Single(n => n.id == 41));
        Press(S.Main.sizePanel.transform.Find("Accept"));
        var group = S.Main.tentGroup.GetComponent<ModelController>();
        // The tests that follow read the group's materials, so the loading panel must have closed
        // first.
        Until(() => !S.Loading.loadingPanel.activeSelf, "tent materials");
        return group;
    }

    /// <summary>Presses the part's button and waits until the group holds the given number of parts (or is closed).</summary>
    void AddPart(GameObject group, string name, int parts)
    {
        Press(S.Main.tentButton.transform.parent.Find(name));
        // Both conditions matter: the child count shows the part arrived, and the closed loading
        // panel shows its loading finished.
        Until(() => group.transform.childCount == parts && !S.Loading.loadingPanel.activeSelf, name + " added");
    }

    [Fact]
    public void MaterialPanelListsTheMaterialsAndAChoiceDressesTheTaggedParts()
    {
        SignIn();
        var chair = Place("101");
        OpenMaterials();
        Assert.True(S.Main.menuMaterialPanel.activeSelf);
        // Product 101 offers two materials, each listed as name and tag.
        Assert.Equal(new[] { "TELA GRIS|TELA", "MADERA NATURAL|MADERA" }, Texts(MaterialContent));
        var thumb = MaterialContent.Find("908").GetChild(3).GetComponent<Image>();
        // The thumbnail arrives later; a width of 128 marks the downloaded image, which is also
        // written to DataPath.
        Until(() => thumb.sprite != null && thumb.sprite.texture.width == 128, "thumbnail");
        Assert.True(File.Exists(Path.Combine(DataPath, "producto908_mat_tela_gris.png")));

        // Counting from here separates the texture downloads caused by the choice from the
        // thumbnail fetch.
        int before = Requests("/tex/tela_gris.png");
        // The chair is put into outline mode first to show that choosing a material takes it out
        // again.
        chair.modelToOutlines();
        Press(MaterialContent.Find("908"));
        Assert.False(chair.isOutlined);
        var tela = chair.GetComponentsInChildren<Renderer>().Where(r => r.CompareTag("tela")).ToArray();
        // Renderers tagged tela are renamed to name:mat:id, which records the material each part
        // carries; the untagged patas keeps its name.
        Assert.Equal(new[] { "asiento:mat:908", "tela:mat:908" }, tela.Select(r => r.name));
        Until(() => tela.All(r => Texture(r)?.width == 256), "texture on the tela parts");
        Assert.Equal("patas", chair.transform.GetChild(1).name);
        Assert.True(File.Exists(Path.Combine(DataPath, "908_tela_gris.png")));
        // The choice is kept both in the dictionary keyed by tag and in the element's JSON text.
        Assert.Equal("908", chair.elemento.appliedmateriales["tela"].id);
        Assert.Contains("\"tela\":{\"id\":\"908\"", chair.elemento.appliedmaterialsjson);
        // At least one download happened; the exact count is kept to compare after a repeat
        // choice.
        int downloads = Requests("/tex/tela_gris.png") - before;
        Assert.True(downloads > 0);

        Press(MaterialContent.Find("909"));
        // Material 909 dresses patas, child 1, whose texture is 256 wide once loaded.
        Until(() => Texture(chair.transform.GetChild(1).GetComponent<Renderer>())?.width == 256, "madera");
        S.Main.setProductDescription(chair);
        // The description has one line per applied tag, TAG:Name with a space before each newline.
        Assert.Equal("TELA:Tela Gris \nMADERA:Madera Natural \n", S.Main.productDescText.text);
        // Choosing 908 again must be served from the image cached in DataPath: after five frames
        // the tela_gris count is unchanged.
        Press(MaterialContent.Find("908"));
        EngineHost.Frames(5);
        Assert.Equal(downloads, Requests("/tex/tela_gris.png") - before);

        var search = S.Main.menuMaterialPanel.transform.Find("Search").GetComponent<InputField>();
        // The search hides entries that do not match: "MAD" leaves only madera, and a single "M"
        // still lists both.
        search.text = "MAD";
        EngineHost.Frame();
        Assert.Equal(new[] { "MADERA NATURAL|MADERA" }, Texts(MaterialContent));
        search.text = "M";
        EngineHost.Frame();
        Assert.Equal(2, Texts(MaterialContent).Length);
        S.Main.materialPanelSetEnabled(false);
        Assert.False(S.Main.menuMaterialPanel.activeSelf);
    }

    [Fact]
    public void MissingMaterialsAreFetchedFirstAndNestedElementsGetTheirOwnButtons()
    {
        SignIn();
        var chair = Place("102");
        // With materiales cleared, opening the panel has to fetch them from the product's app_data
        // address before it can list anything.
        chair.elemento.materiales = null;
        // The trailing space keeps longer paths such as /app_data/1/1020 from matching.
        int before = Requests("/app_data/1/102 ");
        OpenMaterials();
        Until(() => Texts(MaterialContent).Length == 1, "materials fetched");
        Assert.Equal(1, Requests("/app_data/1/102 ") - before);
        Assert.Equal("908", chair.elemento.materiales.Single().id);

        var table = Place("201");
        // With the chair nested under the table, the panel lists the table's materials and then
        // the chair's, whose tag gains ":SILLA PLEGABLE".
        chair.transform.SetParent(table.transform);
        OpenMaterials();
        EngineHost.Frame();
        Assert.Equal(new[] { "MANTEL BLANCO|MANTEL", "MANTEL AZUL|MANTEL", "TELA GRIS|TELA:SILLA PLEGABLE" }, Texts(MaterialContent));
        var tableCloth = table.transform.Find("mantel/tela");
        // Child 3 of the content is the nested chair's entry here, so the choice renames the
        // chair's seat while the table's own tela part keeps its name.
        Press(MaterialContent.GetChild(3));
        Assert.Equal("asiento:mat:908", chair.transform.GetChild(0).name);
        Assert.Equal("tela", tableCloth.name);
    }

    [Fact]
    public void GlbMaterialsMatchByMaterialNameWithTheTensoresRuleAndTheCacheRules()
    {
        SignIn();
        var tent = Place("501");
        // Keys are the base names taken before any choice, so each lookup still reaches its
        // renderer after a rename.
        var rends = tent.GetComponentsInChildren<Renderer>().ToDictionary(r => r.name.Split(':')[0]);
        // A small image is planted as the 902 cache file; it is fetched again, giving one request
        // and a texture 256 wide.
        File.WriteAllBytes(Path.Combine(DataPath, "902_lona_roja.png"), File.ReadAllBytes(Path.Combine(Server.DataDir, "files/img/small.png")));
        int before = Requests("/tex/lona_roja.png");
        tent.changeTextureTag(Item("501").materiales.Single(m => m.id == "902"));
        Assert.Equal("techo:mat:902", rends["techo"].name);
        // Only renderers matching the material's tag change, so the cable keeps its plain name.
        Assert.Equal("cable", rends["cable"].name);
        Until(() => Texture(rends["techo"])?.width == 256, "small cached image fetched again");
        Assert.Equal(1, Requests("/tex/lona_roja.png") - before);
        // The second choice of 902 uses the now full-size cache file, so the count stays at 1.
        tent.changeTextureTag(Item("501").materiales.Single(m => m.id == "902"));
        EngineHost.Frames(3);
        Assert.Equal(1, Requests("/tex/lona_roja.png") - before);

        // Material 904 belongs to product 801 and carries the tensores key. It still dresses this
        // tent's cable, while estructura is left alone.
        tent.changeTextureTag(Item("801").materiales.Single(m => m.id == "904"));
        Assert.Equal("cable:mat:904", rends["cable"].name);
        Assert.Equal("estructura", rends["estructura"].name);

        // A transparent material needs no download: the roof gets the "sinfondo" texture and an
        // alpha of 0, with no request for transparente.png.
        before = Requests("/tex/transparente.png");
        tent.changeTextureTag(Item("501").materiales.Single(m => m.referencia == "TRANSPARENTE"));
        Until(() => Texture(rends["techo"])?.name == "sinfondo", "transparent");
        Assert.Equal(0f, rends["techo"].sharedMaterial.color.a);
        Assert.Equal(0, Requests("/tex/transparente.png") - before);
        // An image address pointing at an empty file also leaves the aluminio part with the
        // sinfondo texture.
        tent.changeTextureTag(new Material_Item { id = "7", tag = "aluminio", image_url = Server.BaseUrl + "/files/tex/empty.png" });
        Until(() => Texture(rends["estructura"])?.name == "sinfondo", "empty.png");
        // The transparent choice, 905, replaced 902 under the lona key. The keys appear in the
        // order their tags were first applied: lona, tensores, aluminio.
        Assert.Equal("905", tent.elemento.appliedmateriales["lona"].id);
        Assert.Equal(new[] { "lona", "tensores", "aluminio" }, tent.elemento.appliedmateriales.Keys);
    }

    [Fact]
    public void MainLoadTextureFromUrlUsesTheSameCacheAndSizeRules()
    {
        SignIn();
        var legs = Place("101").transform.Find("patas").gameObject;
        var wood = Item("101").materiales.Single(m => m.id == "909");
        // With prefix "x" the cache file is x_madera.png; the small image planted there is
        // replaced by a download of full size.
        var cached = Path.Combine(DataPath, "x_madera.png");
        File.WriteAllBytes(cached, File.ReadAllBytes(Path.Combine(Server.DataDir, "files/img/small.png")));
        int before = Requests("/tex/madera.png");
        S.Main.StartCoroutine(S.Main.loadTextureFromUrl(wood, legs, "x"));
        Until(() => Texture(legs.GetComponent<Renderer>())?.width == 256, "fetched again");
        Assert.Equal(1, Requests("/tex/madera.png") - before);

        // Clearing the texture forces a second load, which the full-size cache file now serves
        // with no new request.
        legs.GetComponent<Renderer>().material.mainTexture = null;
        S.Main.StartCoroutine(S.Main.loadTextureFromUrl(wood, legs, "x"));
        Until(() => Texture(legs.GetComponent<Renderer>()) != null, "from the cache");
        Assert.Equal(1, Requests("/tex/madera.png") - before);
    }

    [Fact]
    public void OptionsPanelTogglesOptionalPartsAndFillsALocatorFromItsPhotoList()
    {
        SignIn();
        var table = Place("201");
        var options = S.Main.optionsModel;
        Press(S.Main.bntOptions.transform);
        Assert.True(options.gameObject.activeSelf);
        Assert.Equal("Mesa Redonda 1.5m", options.titulo.text);
        Assert.True(options.buttonMaterials.activeSelf);
        // The table offers materials but no walls; its two locator slots get Set buttons with
        // their labels, and the third stays hidden.
        Assert.False(options.buttonWalls.activeSelf);
        Assert.Equal(("Set Chairs", "Set Centerpieces"), (options.buttonLocate.GetComponentInChildren<Text>().text, options.buttonLocate2.GetComponentInChildren<Text>().text));
        Assert.True(options.buttonLocate.activeSelf && options.buttonLocate2.activeSelf);
        Assert.False(options.buttonLocate3.activeSelf);
        var slider = options.transform.Find("Runner").GetComponentInChildren<Slider>();
        // Runner is the only optional part with an active slider, and 1 means the part is shown.
        Assert.Equal(new[] { "Runner" }, options.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.GetComponentInChildren<Slider>() != null).Select(t => t.name));
        Assert.Equal(1f, slider.value);

        // The slider's handler runs at once: camino is scaled to zero and the Runner config's
        // status becomes false.
        slider.value = 0;
        Assert.Equal(Vector3.zero, table.transform.Find("camino").localScale);
        Assert.False(table.modelConfigs.Single(c => c.key == "Runner").status);
        // Reopening the options rebuilds the slider from the stored status, so it must be looked
        // up again and reads 0.
        S.Main.openModelOptions(table);
        EngineHost.Frame();
        slider = options.transform.Find("Runner").GetComponentInChildren<Slider>();
        Assert.Equal(0f, slider.value);
        slider.value = 1;
        // Back at 1, the runner's bounds are 1.4 × 0.01 × 0.3 again within Near's tolerance.
        Near(new Vector3(1.4f, 0.01f, 0.3f), table.transform.Find("camino").GetComponentInChildren<Renderer>().bounds.size);
        Assert.True(table.optionalIsEnabled("Runner"));

        Press(options.buttonMaterials.transform);
        Assert.Equal(new[] { "MANTEL BLANCO|MANTEL", "MANTEL AZUL|MANTEL" }, Texts(MaterialContent));

        // The second Set button closes the options and lists three decorations for the
        // Centerpieces slot.
        Press(options.buttonLocate2.transform);
        Assert.False(options.gameObject.activeSelf);
        var photos = S.Main.menuPhotoItem.transform.parent;
        Until(() => Texts(photos).Length == 3, "decoration list for the slot");
        Press(photos.Find("302"));
        var slot = table.transform.Find("centerpice");
        // The slot holds one child once loading ends, and one more frame settles its position.
        Until(() => slot.childCount == 1 && !S.Loading.loadingPanel.activeSelf, "centerpiece placed");
        EngineHost.Frame();
        Assert.Equal("302(Clone)", slot.GetChild(0).name);
        // The item sits at the slot as its child, not under ModelsGroup. The slot's config points
        // at its controller.
        Near(slot.position, slot.GetChild(0).position);
        Assert.Null(S.ModelsGroup.transform.Find("302"));
        Assert.Same(slot.GetChild(0).GetComponent<ModelController>(), table.modelConfigs.Single(c => c.name == "Centerpieces").elemento);
    }

    [Fact]
    public void OptionsAfterAProductWithoutLocatorsShowTheNextOnesOwnSlidersAndSetButtons()
    {
        SignIn();
        // The chair has no locators, and its options must leave nothing behind: the table still
        // shows its own two Set labels and its Runner slider.
        S.Main.openModelOptions(Place("101"));
        S.Main.openModelOptions(Place("201"));
        EngineHost.Frame();
        var options = S.Main.optionsModel;
        Assert.Equal(("Set Chairs", "Set Centerpieces"), (options.buttonLocate.GetComponentInChildren<Text>().text, options.buttonLocate2.GetComponentInChildren<Text>().text));
        Assert.Equal(new[] { "Runner" }, options.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.GetComponentInChildren<Slider>() != null).Select(t => t.name));
    }

    [Fact]
    public void DeleteLastOnATentGroupWithoutPartsKeepsTheGroup()
    {
        SignIn();
        var group = StartTent();
        // Deleting with no parts must keep the group, so adding the start part afterwards still
        // gives one child.
        S.Main.deleteLastModelControllerInGroup();
        EngineHost.Frame();
        AddPart(group.gameObject, "Aurora Inicio 6m", 1);
    }

    [Fact]
    public void TentIsAssembledPartByPartAndTheEndClosesItAndOpensItsOptions()
    {
        SignIn();
        var group = StartTent();
        Assert.Equal(("Carpa Aurora", "Player", "801"), (group.name, group.tag, group.elemento.id));
        Assert.True(group.isTent);
        Assert.Equal(6f, group.elemento.ancho);
        // The group carries product 801's materials in this order; its width of 6 comes from the
        // accepted size panel.
        Assert.Equal(new[] { "901", "902", "903", "904", "910", "905" }, group.elemento.materiales.Select(m => m.id));
        Assert.Equal(new[] { "AURORA END 6M", "AURORA INICIO 6M", "AURORA MODULO 6M" }, Texts(S.Main.tentButton.transform.parent));

        AddPart(group.gameObject, "Aurora Inicio 6m", 1);
        AddPart(group.gameObject, "Aurora Modulo 6m", 2);
        // Adding the end closes the group. Its parts are 811, 812 and 813, untagged and spaced 3
        // along z.
        AddPart(group.gameObject, "Aurora end 6m", 3);
        var parts = group.transform.Cast<Transform>().ToArray();
        Assert.Equal(new[] { "811", "812", "813" }, parts.Select(p => p.name));
        Assert.All(parts, p => Assert.Equal("Untagged", p.tag));
        Near(new Vector3(0, 0, 3), parts[1].position);
        Near(new Vector3(0, 0, 6), parts[2].position);
        // The flag checks run after one frame: the end has none, and the start keeps its own.
        EngineHost.Frame();
        Assert.Null(parts[2].Find("bandera"));
        Assert.NotNull(parts[0].Find("bandera"));
        // Closing clears tentGroup, hides the part buttons and opens the options panel titled with
        // the group's name.
        Assert.Null(S.Main.tentGroup);
        Assert.False(S.Main.tentButton.transform.parent.gameObject.activeSelf);
        Assert.True(S.Main.optionsModel.gameObject.activeSelf);
        Assert.Equal("Carpa Aurora", S.Main.optionsModel.titulo.text);

        // Setting lastModelOpened makes the material panel target the whole group.
        S.Main.lastModelOpened = group;
        OpenMaterials();
        var flag = parts[0].Find("bandera/tela");
        var roof = parts[0].Find("techo");
        var cables = parts.Select(p => p.Find("tensores/cable")).ToArray();
        // 910 renames the flag's tela but not the roof, and 904 then reaches the cable in every
        // part's tensores.
        Press(MaterialContent.Find("910"));
        Assert.Equal(("tela:mat:910", "techo"), (flag.name, roof.name));
        Press(MaterialContent.Find("904"));
        Assert.All(cables, c => Assert.Equal("cable:mat:904", c.name));
    }

    [Fact]
    public void AReopenedAuroraTentHasAFlagOnItsStartOnly()
    {
        SignIn();
        var group = StartTent();
        AddPart(group.gameObject, "Aurora Inicio 6m", 1);
        AddPart(group.gameObject, "Aurora Modulo 6m", 2);
        AddPart(group.gameObject, "Aurora end 6m", 3);
        Save();
        // The order of the reopened parts is not asserted; only that the flag is rebuilt on 811
        // alone.
        var parts = Reopen().ModelsGroup.transform.Find("Carpa Aurora").Cast<Transform>().ToArray();
        Assert.Equal(new[] { "811", "812", "813" }, parts.Select(p => p.name).OrderBy(n => n));
        Assert.Equal(new[] { "811" }, parts.Where(p => p.Find("bandera") != null).Select(p => p.name));
    }

    [Fact]
    public void EndFirstTurnsAroundAndAnotherCategoryClosesTheGroupWhoseLockedPartsStayLocked()
    {
        SignIn();
        var group = StartTent();
        // An end placed first is turned 180° about y while its localizador keeps identity
        // rotation, and the module added next sits at the origin.
        AddPart(group.gameObject, "Aurora end 6m", 1);
        var end = group.transform.GetChild(0);
        Assert.Equal(180f, end.eulerAngles.y, 3);
        Assert.True(Quaternion.Angle(Quaternion.identity, end.Find("localizador").rotation) < 0.01f);
        AddPart(group.gameObject, "Aurora Modulo 6m", 2);
        Near(Vector3.zero, group.transform.GetChild(1).position);
        Assert.NotNull(end.Find("bandera"));

        // Deleting the last part removes the module and leaves the end, 813.
        S.Main.deleteLastModelControllerInGroup();
        EngineHost.Frame();
        Assert.Equal(new[] { "813" }, group.transform.Cast<Transform>().Select(t => t.name));

        // Placing a product of another category closes the group without a notification. The group
        // stays a tent, and its options stay shown.
        var chair = Place("101");
        Assert.Null(S.Main.tentGroup);
        Assert.True(group.isTent);
        Assert.Equal("Carpa Aurora", S.Main.optionsModel.titulo.text);
        Assert.False(S.Notification.gameObject.activeSelf);
        // unlockAll gives the chair and the group their Player tag back, but the end part stays
        // Untagged.
        chair.lockModel();
        group.lockModel();
        S.Main.unlockAll();
        Assert.Equal(("Player", "Player", "Untagged"), (chair.tag, group.tag, end.tag));
    }

    [Fact]
    public void WallBuilderOffersTheWallsOfEachAnchorAndLoadsTheChoiceIntoItsSlot()
    {
        SignIn();
        var group = StartTent();
        AddPart(group.gameObject, "Aurora Inicio 6m", 1);
        AddPart(group.gameObject, "Aurora end 6m", 2);
        var options = S.Main.optionsModel;
        // With a start and an end in place, walls are offered. The builder lists the wall products
        // and the anchors 10, 8 and 7, and the group gets one WALL config per anchor.
        Assert.True(options.buttonWalls.activeSelf);
        var builder = S.Main.wallOptions;
        Assert.Equal(new[] { "Pared Lona 10m", "Pared Lona 7m", "Pared Lona 8m" }, builder.walls.Select(w => w.nombre));
        Assert.Equal(new[] { "10", "8", "7" }, builder.locations.Select(t => t.name));
        Assert.Equal(new[] { "WALL0", "WALL1", "WALL2" }, group.modelConfigs.Select(c => c.key));

        Press(options.buttonWalls.transform);
        Assert.True(builder.gameObject.activeSelf);
        builder.originalCamera();
        var buttons = builder.buttonWall.transform.parent;
        // searchNextPosition moves by an offset from the current anchor: 0 stays on 10 (index 0),
        // and +1 goes to 8. From there -2 gives index -1, which wraps to 7, the last.
        builder.searchNextPosition(0);
        Assert.Equal(new[] { "PARED LONA 10M" }, Texts(buttons));
        builder.searchNextPosition(1);
        EngineHost.Frame();
        Assert.Equal(new[] { "PARED LONA 8M" }, Texts(buttons));
        builder.searchNextPosition(-2);
        EngineHost.Frame();
        var anchor = group.transform.GetChild(0).Find("7");
        Assert.Equal(new[] { "PARED LONA 7M" }, Texts(buttons));
        // At anchor 7 the arrow sits on it, the 3D camera looks at it, and the camera's own
        // control is off.
        Near(anchor.position, builder.arrow.transform.position);
        Assert.Same(anchor.gameObject, S.Cameras.Cam3d.GetComponent<NavigateToPoint>().lookAtObject);
        Assert.False(S.Cameras.Cam3d.GetComponent<Camera3DController>().cameraEnabled);

        // The chosen wall, product 755, loads as the anchor's single child and gets its config
        // texture.
        Press(buttons.Find("Pared Lona 7m"));
        Until(() => anchor.childCount == 1 && !S.Loading.loadingPanel.activeSelf, "wall in its slot");
        Until(() => anchor.GetChild(0).GetComponentsInChildren<Renderer>().All(r => Texture(r)?.width == 256), "config texture on the slot wall");
        Assert.Equal("755(Clone)", anchor.GetChild(0).name);
        // Index 2 is the third anchor's config, WALL2.
        Assert.Same(anchor.GetChild(0).GetComponent<ModelController>(), group.modelConfigs[2].elemento);

        var arrow = builder.arrow;
        // Leaving destroys the arrow, turns the 3D camera control back on, returns to the top
        // camera and clears the location list.
        builder.exitWallBuilder();
        EngineHost.Frame();
        Assert.True(arrow == null);
        Assert.False(builder.gameObject.activeSelf);
        Assert.True(S.Cameras.Cam3d.GetComponent<Camera3DController>().cameraEnabled);
        Assert.Equal("top", S.Cameras.activeCamera);
        Assert.Null(S.Main.locations.objects);

        // reloadWalls keeps the wall already in the config and creates a new arrow.
        S.Main.reloadWalls(group);
        Assert.Same(anchor.GetChild(0).GetComponent<ModelController>(), group.modelConfigs[2].elemento);
        Assert.NotNull(builder.arrow);
    }

    [Fact]
    public void ConfigWallsDressesTheRoomWallsAndTheirMaterialsCanBeChosen()
    {
        SignIn();
        // A stored wall height of 3 becomes a y scale of 0.75 on the walls object.
        PlayerPrefs.SetFloat("wallheight", 3);
        // An empty id gives wall product 755, whose four renderers load the config texture, cached
        // with an empty prefix as _lona_blanca.png.
        S.Main.configWalls("");
        var model = S.Main.walls.GetComponent<ModelController>();
        Assert.Equal("755", model.elemento.id);
        Assert.Equal(0.75f, S.Main.walls.transform.localScale.y, 4);
        var rends = S.Main.walls.GetComponentsInChildren<Renderer>();
        Assert.Equal(4, rends.Length);
        Until(() => rends.All(r => Texture(r)?.width == 256), "config material on the walls");
        Assert.True(File.Exists(Path.Combine(DataPath, "_lona_blanca.png")));

        // The wall materials button lists 755's three lona materials; choosing 902 renames every
        // wall renderer and records it under lona.
        Press(EngineHost.FindPath("Canvas/BoundariesPanel/WallMaterials").transform);
        Assert.Equal(new[] { "LONA BLANCA|LONA", "LONA ROJA|LONA", "LONA TRANSPARENTE|LONA" }, Texts(MaterialContent));
        Press(MaterialContent.Find("902"));
        Assert.All(rends, r => Assert.EndsWith(":mat:902", r.name));
        Assert.Equal("902", model.elemento.appliedmateriales["lona"].id);

        // Another wall type and a reopened project use the walls' one controller.
        Save();
        // Switching to type 756 replaces the controller instead of adding a second one.
        S.Main.configWalls("756");
        Assert.Equal("756", Assert.Single(S.Main.walls.GetComponents<ModelController>()).elemento.id);
        // A restarted scene opens the saved Gala.3dl with a longer wait limit, and the lona choice
        // comes back on the single controller.
        var scene = Restart();
        SignIn(scene: scene);
        scene.LoadSave.loadProject("Gala.3dl");
        Until(() => !scene.LoadSave.loadingPanelFiles.activeSelf, "project opened", 600);
        Assert.Equal("902", Assert.Single(scene.Main.walls.GetComponents<ModelController>()).elemento.appliedmateriales["lona"].id);
    }
}
