/*
 * Tests editing of placed products in a full scene. It covers the materials a loaded model gets,
 * switching between outline and 3D looks, and locks through nesting and tent parts. It also covers
 * label text kept in the parameters JSON, gizmo selection showing the edit buttons, the resize
 * panel in both measure systems, seat counting, a picked background image, and queries on size,
 * tags and materials. Materials are compared by identity against Resources assets, so a shared
 * asset can be told from a per-renderer instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SFB;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Editing placed products: outline and 3D mode, locks, labels, selection, resize, seats, background images, model queries.</summary>
public class EditingTests : SceneTest
{
    /// <summary>
    /// Resources.Load returns the loaded asset itself, so Assert.Same shows a renderer uses the
    /// shared asset, not an instance named "(Instance)".
    /// </summary>
    static Material Asset(string name) => Resources.Load<Material>(name);
    /// <summary>
    /// A missing path makes Find return null, so the test fails right here.
    /// </summary>
    static Renderer Part(GameObject model, string path) => model.transform.Find(path).GetComponent<Renderer>();
    static ModelController Model(GameObject model) => model.GetComponent<ModelController>();
    /// <summary>
    /// Finds the button by its scene path and runs its listeners without a click.
    /// </summary>
    static void Press(string path) => EngineHost.FindPath(path).GetComponent<Button>().onClick.Invoke();

    /// <summary>Picks a model with the view's gizmo, as the start's select does.</summary>
    static void Select(GameObject model)
    {
        var gizmo = Camera.main.GetComponent<RuntimeGizmos.TransformGizmo>();
        // Clearing first leaves the model as the gizmo's single target.
        gizmo.ClearTargets();
        gizmo.AddTarget(model.transform);
    }

    /// <summary>A label product (a FollowCameraUI showing "Texto") placed as the loader places prefabs.</summary>
    GameObject PlaceLabel(string parameters)
    {
        // The prefab is instantiated directly and handed to processNewModel with an element whose
        // link names the same prefab.
        var label = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Anchor/label"));
        S.Main.processNewModel(label, new Elemento3d("900") { link_assets = "prefab://Anchor/label", config = "", categoria = "Labels", parameters = parameters });
        // One frame lets the label's start code read the parameters and set its text.
        EngineHost.Frame();
        return label;
    }

    [Fact]
    public void OutlineModeSwapsTheMaterialsOfEveryModelAndThreeDModeRestoresThem()
    {
        SignIn();
        // The imported scene goes through clearModel: aluminio and lona become the Resources materials
        // with a convex trigger collider, 9mix "transparente", "sombra" goes and madera stays.
        var table = Load(Item("203"));
        Assert.Equal("madera", Part(table, "tablero").sharedMaterial.name);
        Assert.Same(Asset("aluminio"), Part(table, "patas").sharedMaterial);
        Assert.Same(Asset("lona"), Part(table, "mantel").sharedMaterial);
        Assert.Same(Asset("transparente"), Part(table, "centro").sharedMaterial);
        // Both replaced parts carry a MeshCollider that is convex and a trigger.
        Assert.All(new[] { "patas", "mantel" }, p => Assert.True(table.transform.Find(p).GetComponent<MeshCollider>() is { convex: true, isTrigger: true }));
        EngineHost.Frame();
        // sombra is gone only after a frame.
        Assert.Null(table.transform.Find("sombra"));
        // Slots that match no name keep their material.
        var top = Part(table, "tablero");
        top.materials = new[] { top.sharedMaterial, Asset("aluminio") };
        Model(table).clearModel();
        Assert.Equal(("madera", Asset("aluminio")), (top.sharedMaterials[0].name, top.sharedMaterials[1]));

        var tent = Load(Item("501"));
        var roof = Part(tent, "carpa/techo");
        var frame = Part(tent, "carpa/estructura");
        // The tent's roof carries a per-renderer lona instance, unlike the table's shared assets.
        Assert.Equal("lona (Instance)", roof.sharedMaterial.name);
        // A second slot shows outline mode changes the first slot only.
        roof.materials = new[] { roof.sharedMaterial, top.sharedMaterial };
        // In outline mode lona parts and cables take the outline asset, aluminio parts take white
        // with a convex trigger collider, sombra_piso goes and transparente stays.
        S.Main.switch3dMode(false);
        Until(() => !S.Loading.loadingPanel.activeSelf, "outlines");
        Assert.Same(Asset("outline"), roof.sharedMaterial);
        Assert.Same(top.sharedMaterial, roof.sharedMaterials[1]);
        Assert.Same(Asset("outline"), Part(tent, "carpa/tensores/cable").sharedMaterial);
        Assert.Same(Asset("white"), frame.sharedMaterial);
        Assert.True(frame.GetComponent<MeshCollider>().convex && frame.GetComponent<MeshCollider>().isTrigger);
        Assert.Null(tent.transform.Find("carpa/sombra_piso"));
        Assert.Same(Asset("transparente"), Part(table, "centro").sharedMaterial);
        Assert.True(Model(tent).isOutlined && Model(table).isOutlined);
        Assert.Equal((false, true), (S.Main.enable3dbtn.activeSelf, S.Main.disable3dbtn.activeSelf));

        // A model loaded while outline mode is on is outlined at once.
        var second = Load(Item("501"));
        Assert.True(Model(second).isOutlined);
        Assert.Same(Asset("outline"), Part(second, "carpa/techo").sharedMaterial);

        // 3D mode restores the roof and frame instances, also on the model loaded in outline mode,
        // and leaves the table's assets.
        S.Main.switch3dMode(true);
        Until(() => !S.Loading.loadingPanel.activeSelf, "3D");
        Assert.Equal("lona (Instance)", roof.sharedMaterial.name);
        Assert.Equal("aluminio (Instance)", frame.sharedMaterial.name);
        Assert.Equal("lona (Instance)", Part(second, "carpa/techo").sharedMaterial.name);
        Assert.Same(Asset("aluminio"), Part(table, "patas").sharedMaterial);
        Assert.False(Model(tent).isOutlined || Model(second).isOutlined);
        Assert.Equal((true, false), (S.Main.enable3dbtn.activeSelf, S.Main.disable3dbtn.activeSelf));

        // With MODE3D_ENABLED off, asking for outlines changes neither the materials nor the flag.
        Config.MODE3D_ENABLED = false;
        S.Main.switch3dMode(false);
        Until(() => !S.Loading.loadingPanel.activeSelf, "outlines switched off");
        Assert.Equal("lona (Instance)", roof.sharedMaterial.name);
        Assert.False(Model(tent).isOutlined);
    }

    [Fact]
    public void TwoDModeInAnEmptyRoomOutlinesTheProductsPlacedAfterwards()
    {
        SignIn();
        // Switching with nothing placed still sets the mode, so a chair placed afterwards is
        // outlined.
        S.Main.switch3dMode(false);
        Until(() => !S.Loading.loadingPanel.activeSelf, "outline mode");
        Assert.Equal((false, true), (S.Main.enable3dbtn.activeSelf, S.Main.disable3dbtn.activeSelf));
        Assert.True(Place("101").isOutlined);
    }

    [Fact]
    public void LocksFollowNestedModelsAndUnlockAllLeavesTentPartsOut()
    {
        SignIn();
        var table = Load(Item("201"));
        var chair = Load(Item("101"));
        chair.transform.parent = table.transform;
        // Locking the table tags it Untagged and marks both elements locked, while the nested
        // chair keeps its Player tag.
        Model(table).lockModel();
        Assert.Equal(("Untagged", "Player"), (table.tag, chair.tag));
        Assert.True(Model(table).elemento.isLocked && Model(chair).elemento.isLocked);
        // Unlocking the child leaves the parent locked.
        Model(chair).unlockModel();
        Assert.False(Model(chair).elemento.isLocked);
        Assert.True(Model(table).elemento.isLocked);

        var tent = Load(Item("501"));
        // The model marked as a tent holds a part so unlockAll can be seen to pass over it.
        Model(tent).isTent = true;
        var part = Load(Item("102"));
        part.transform.parent = tent.transform;
        Model(part).lockModel();
        Model(chair).lockModel();
        EngineHost.FindPath("Canvas/GeneralUI/LockButton").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(("Player", "Player", "Player"), (table.tag, chair.tag, tent.tag));
        Assert.False(Model(table).elemento.isLocked || Model(chair).elemento.isLocked);
        // The tent part keeps its lock tag; only the tent's own unlock cleared its flag.
        Assert.Equal("Untagged", part.tag);
        Assert.False(Model(part).elemento.isLocked);
    }

    [Fact]
    public void LabelTextIsEditedKeptInTheParametersAndRestoredAtStart()
    {
        // The text comes from the "label" key of the parameters; without it the prefab's "Texto"
        // stays.
        var label = PlaceLabel("{\"label\":\"Entrada\"}");
        var text = label.GetComponentInChildren<Text>();
        Assert.Equal("Entrada", text.text);
        Assert.Equal("Texto", PlaceLabel("{}").GetComponentInChildren<Text>().text);

        // Selecting a label shows the text button and copies its current text into the edit field.
        Select(label);
        Assert.True(S.Main.btnText.activeSelf);
        Assert.Equal("Entrada", S.Main.labelText.text);
        S.Main.labelText.text = "Salida";
        // setLabelText sets the shown text and writes it into parameters, which a new label then
        // restores.
        S.Main.setLabelText();
        Assert.Equal("Salida", text.text);
        var saved = Model(label).elemento.parameters;
        Assert.Equal("Salida", (string)JSON.Parse(saved)["label"]);
        Assert.Equal("Salida", PlaceLabel(saved).GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void SelectingAModelWithTheGizmoShowsItsButtonsAndTheyOpenItsPanels()
    {
        SignIn();
        var chair = Load(Item("101"));
        var folding = Load(Item("102"));
        var lamp = Load(Item("301"));
        Select(chair);
        Assert.Same(Model(chair), S.Main.lastModelOpened);
        // Chair 101 shows options and materials but no text button.
        Assert.Equal((true, true, false), (S.Main.bntOptions.activeSelf, S.Main.btnMaterials.activeSelf, S.Main.btnText.activeSelf));
        Press("Canvas/GeneralUI/OptionsButton");
        Assert.Equal("Silla Tiffany", S.Main.optionsModel.titulo.text);
        Press("Canvas/GeneralUI/MaterialsButton");
        Assert.Equal(new[] { "908", "909" }, S.Main.menuMaterialPanel.transform.Find("Content").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));

        // The lamp shows neither and the folding chair only materials. Once the folding chair is
        // nested under the lamp, the lamp gets a materials button, and a group shows neither.
        Select(lamp);
        Assert.False(S.Main.bntOptions.activeSelf || S.Main.btnMaterials.activeSelf);
        Select(folding);
        Assert.Equal((false, true), (S.Main.bntOptions.activeSelf, S.Main.btnMaterials.activeSelf));
        folding.transform.parent = lamp.transform;
        Select(lamp);
        Assert.True(S.Main.btnMaterials.activeSelf);
        Model(chair).elemento.isGroup = true;
        Select(chair);
        Assert.False(S.Main.bntOptions.activeSelf || S.Main.btnMaterials.activeSelf);
    }

    [Fact]
    public void ResizeOfTheSelectedModelShowsBothSystemsScalesEachAxisAndTheQuoteShowsTheNewSize()
    {
        SignIn();
        var chair = Load(Item("101"));
        Load(Item("201"));
        var size = S.ModelSize;
        Select(chair);
        Press("Canvas/GeneralUI/ResizeButton");
        Assert.True(size.sizePanel.activeSelf);
        // 0.45 m is 17.72 in, shown as 1 ft 5.72 in; 0.9 m is 35.43 in, shown as 2 ft 11.43 in.
        Assert.Equal(new[] { "0.45", "0.9", "0.45" }, new[] { size.width.text, size.height.text, size.depth.text });
        Assert.Equal(new[] { "1", "5.72", "2", "11.43" }, new[] { size.widthFeet.text, size.widthInch.text, size.heightFeet.text, size.heightInch.text });
        // The shipped system is feet-inches, so those fields show.
        Assert.True(size.widthFeet.gameObject.activeSelf && size.heightInch.gameObject.activeSelf);
        Assert.False(size.width.gameObject.activeSelf);

        // kind 0 shows the metric fields and hides the feet-inch ones.
        size.kind.value = 0;
        Assert.True(size.width.gameObject.activeSelf);
        Assert.False(size.widthFeet.gameObject.activeSelf || size.depthInch.gameObject.activeSelf);
        // A comma decimal is accepted: 0.9 from 0.45 doubles x, 1.8 from 0.9 doubles y, and depth
        // stays at 1.
        size.width.text = "0,9";
        size.height.text = "1.8";
        Press("Canvas/DimensionsPanel/Accept");
        Assert.False(size.sizePanel.activeSelf);
        Assert.Equal(new Vector3(2, 2, 1), chair.transform.localScale);
        var element = Model(chair).elemento;
        Assert.Equal((0.9f, 1.8f, 0.45f), (element.ancho, element.alto, element.largo));

        Press("Canvas/GeneralUI/ResizeButton");
        // Text that is not a number keeps the panel open with an error and leaves the scale as it
        // was.
        size.width.text = "abc";
        size.scale();
        Assert.Equal("Invalid dimensions, please try again", size.error.text);
        Assert.True(size.sizePanel.activeSelf);
        Assert.Equal(new Vector3(2, 2, 1), chair.transform.localScale);

        // 3 ft and no inches: 0.914 m of the 0.9 shown, the others as filled in.
        size.kind.value = 1;
        size.widthFeet.text = "3";
        size.widthInch.text = "";
        size.scale();
        // The empty inch field is filled with 0. 0.9144 / 0.45 ≈ 2.03 on x, and the element keeps
        // 0.91.
        Assert.Equal("0", size.widthInch.text);
        Assert.Equal(new Vector3(2.03f, 2, 1), chair.transform.localScale);
        Assert.Equal((0.91f, 1.8f, 0.45f), (element.ancho, element.alto, element.largo));
        // The quote lists width, depth and height with inches truncated: 0.91 m is 35.8 in, shown
        // as 2' 11". 0.45 m gives 1' 5", and 1.8 m is 70.9 in, shown as 5' 10".
        S.Main.sendQuote();
        Until(() => EngineHost.OpenedUrls.Count == 1, "quote sent");
        var quote = JArray.Parse(Server.Proposals.Last().Body).Single(l => (string)l["id"] == "101");
        Assert.Equal("Dimensions: ( 2' 11\"  x 1' 5\"  x 5' 10\"  )", (string)quote["info"]);

        // 1.6 m is 62.99 in, shown as 5' 2"; under MEASURE_SYSTEM 0 the metric form shows 1.63 to
        // one decimal.
        Assert.Equal("5' 2\" ", ModelSizeController.convertToFeetInch(1.6f));
        Config.MEASURE_SYSTEM = 0;
        Assert.Equal("1.6 m", ModelSizeController.convertToFeetInch(1.63f));
    }

    [Fact]
    public void SeatsCountTheChairsInViewAndParkedModelsComeBack()
    {
        SignIn();
        Load(Item("201"));
        Load(Item("101"));
        var folding = Load(Item("102"));
        EngineHost.Frame();
        // The two chairs count as two seats; the table adds none.
        Assert.Equal(2, S.Info.seats);

        // deleteModel parks the model under deletedModels instead of destroying it, and it stops
        // counting.
        Model(folding).deleteModel();
        EngineHost.Frame();
        Assert.Equal(1, S.Info.seats);
        Assert.Equal(S.Info.deletedModels.transform, folding.transform.parent);
        // Moving a parked model back into view makes countChairs return it to ModelsGroup; it
        // counts only on the next call.
        folding.transform.position = Vector3.zero;
        S.Info.countChairs();
        Assert.Equal(S.ModelsGroup.transform, folding.transform.parent);
        S.Info.countChairs();
        Assert.Equal(2, S.Info.seats);

        // setText shortens a long text with "...", keeps one that names seats, and turns "seats"
        // or an empty text into the current count.
        S.Info.setText("Mesa redonda con doce sillas alrededor");
        Assert.Equal("Mesa redonda con doce sillas ...", S.Info.text.text);
        S.Info.setText("8 seats at the table");
        Assert.Equal("8 seats at the table", S.Info.text.text);
        S.Info.setText("seats");
        Assert.Equal("2 seats", S.Info.text.text);
        S.Info.setText("");
        Assert.Equal("2 seats", S.Info.text.text);
        Assert.True(S.Info.gameObject.activeSelf);

        // Under another APP_NAME an empty text clears the label and hides the panel.
        Config.APP_NAME = "Otro";
        S.Info.setText("");
        Assert.Equal("", S.Info.text.text);
        Assert.False(S.Info.gameObject.activeSelf);
    }

    [Fact]
    public void BackgroundImageAsksForAFileGivesControlBackAndKeepsTheImageRatioACancelLeavesItAsItIs()
    {
        SignIn();
        S.Main.boundaries.transform.localScale = new Vector3(20, 1, 30);
        var panZoom = S.Cameras.top.GetComponent<PanZoom>();
        var errors = new List<string>();
        // Exceptions logged by the engine are collected to show that a cancelled pick raises none.
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message); };
        Application.logMessageReceived += log;
        try
        {
            // With no file chosen, pan and zoom come back, and there is no texture, applied
            // material or notification.
            var cancelled = Load(Item("303"));
            EngineHost.Frames(2);
            Assert.Empty(errors);
            Assert.True(panZoom.panZoomEnabled);
            Assert.Null(cancelled.GetComponent<Renderer>().sharedMaterial.mainTexture);
            Assert.Empty(Model(cancelled).elemento.appliedmateriales);
            Assert.False(S.Notification.gameObject.activeSelf);
            // The image is flat: resizing keeps its scale on the axis it has no size on.
            var flat = cancelled.transform.localScale;
            Select(cancelled);
            Press("Canvas/GeneralUI/ResizeButton");
            Press("Canvas/DimensionsPanel/Accept");
            Assert.Equal(flat.z, cancelled.transform.localScale.z);
        }
        finally { Application.logMessageReceived -= log; }

        var file = Path.Combine(DataPath, "foto.png");
        File.WriteAllBytes(file, new Texture2D(64, 48).EncodeToPNG());
        // HostChoice makes the file browser return this file.
        StandaloneFileBrowser.HostChoice = new[] { file };
        var background = Load(Item("303"));
        var renderer = background.GetComponent<Renderer>();
        Until(() => renderer.sharedMaterial.mainTexture != null, "image shown");
        Assert.True(panZoom.panZoomEnabled);
        Assert.Equal((64, 48), (renderer.sharedMaterial.mainTexture.width, renderer.sharedMaterial.mainTexture.height));
        // KeepRationImage: the depth is a tenth of the boundaries', the width follows the image's 4:3.
        EngineHost.Frame();
        // The boundaries are 20 × 30. Depth 30 / 10 = 3 on z, width 3 × 64 / 48 = 4 on x, and y
        // stays 1.
        Pointer.Near(new Vector3(4, 1, 3), background.transform.localScale);
        // The image is the single applied material under BACKGROUND_IMAGE, with the file path as
        // its address.
        var applied = Model(background).elemento.appliedmateriales.Single();
        Assert.Equal(("BACKGROUND_IMAGE", file, "BACKGROUND_IMAGE"), (applied.Key, applied.Value.image_url, applied.Value.referencia));
        Assert.Contains("foto.png", Model(background).elemento.appliedmaterialsjson);
    }

    [Fact]
    public void ModelQueriesReadSizeTaggedPartsAndMaterials()
    {
        SignIn();
        var chair = Load(Item("101"));
        var folding = Load(Item("102"));
        var box = chair.GetComponent<BoxCollider>();
        // modelSize uses the BoxCollider's size; without one it uses the renderers' extent, which
        // does not change with the model's position.
        box.size = Vector3.one;
        Assert.Equal(Vector3.one, Model(chair).modelSize());
        Object.DestroyImmediate(box);
        Assert.Equal(new Vector3(0.45f, 0.9f, 0.45f), Model(chair).modelSize());
        chair.transform.position = new Vector3(4, 0, 4);
        Pointer.Near(new Vector3(0.45f, 0.9f, 0.45f), Model(chair).modelSize());

        // Tags match case-sensitively: "Tela" changes nothing, while "tela" swaps both tela parts
        // to the white asset.
        Model(chair).updateMaterial("Tela", "white");
        Assert.Equal("tela (Instance)", Part(chair, "asiento").sharedMaterial.name);
        Model(chair).updateMaterial("tela", "white");
        Assert.Same(Asset("white"), Part(chair, "asiento").sharedMaterial);
        Assert.Same(Asset("white"), Part(chair, "respaldo/tela").sharedMaterial);
        Assert.StartsWith("madera", Part(chair, "patas").sharedMaterial.name);
        // On a renderer with several slots only the matching one changes.
        var legs = Part(chair, "patas");
        legs.materials = new[] { legs.sharedMaterial, Asset("lona") };
        Model(chair).updateMaterial("lona", "white");
        // S.Main.updateMaterial swaps the madera slot on the chair and also works on the folding
        // chair.
        S.Main.updateMaterial(chair, "madera", "aluminio");
        Assert.Equal(new[] { Asset("aluminio"), Asset("white") }, legs.sharedMaterials);
        S.Main.updateMaterial(folding, "madera", "aluminio");
        Assert.Same(Asset("aluminio"), Part(folding, "patas").sharedMaterial);

        var seat = Part(folding, "asiento");
        seat.materials = new[] { seat.sharedMaterial, new Material(Shader.Find("Standard")) { name = "Custom/Outline" } };
        // cleanObjectMaterials removes the extra slot named Custom/Outline and keeps the seat's
        // own material.
        Model(folding).cleanObjectMaterials();
        Assert.Equal(new[] { "tela (Instance)" }, seat.sharedMaterials.Select(m => m.name));

        // The search covers direct children only: patas is found from the chair, but respaldo/tela
        // only from respaldo.
        Assert.Same(Part(chair, "patas"), chair.FindComponentInChildWithTag<Renderer>("madera"));
        chair.transform.Find("respaldo/tela").tag = "lona";
        Assert.Null(chair.FindComponentInChildWithTag<Renderer>("lona"));
        Assert.Same(Part(chair, "respaldo/tela"), chair.transform.Find("respaldo").gameObject.FindComponentInChildWithTag<Renderer>("lona"));
    }
}
