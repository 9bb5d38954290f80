/*
 * Drives the editor through quotes, screenshots and project ids, then checks what reached the
 * shared backend server: proposals posted as JSON lines, uploads with their form fields, opened
 * URLs and notification texts. Each test acts on a fresh scene, signing in where it needs the
 * catalogue. It then triggers the action, runs frames with Until until an observable effect
 * appears, and only then asserts, so nothing is read before the asynchronous request has finished.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StbImageSharp;
using UnityEngine;
using Xunit;

public class QuoteTests : SceneTest
{
    /// <summary>
    /// Reads only the PNG header through StbImageSharp's ImageInfo, so the size is checked without
    /// decoding pixels; Value throws when the bytes are not a recognised image.
    /// </summary>
    static (int width, int height) PngSize(byte[] png)
    {
        var info = ImageInfo.FromStream(new MemoryStream(png)).Value;
        return (info.Width, info.Height);
    }

    [Fact]
    public void SendQuoteMergesEqualLinesPostsThemAndUploadsTheScreenshot()
    {
        SignIn();
        // The proposal's ProposalId is later compared with whatever id this call leaves in place.
        S.Main.setProjectId(true);
        // Two copies of 101 with nothing changed must end up as one quote line with cant 2.
        Place("101");
        Place("101");
        var table = Place("201");
        // The edited description and the material 906 applied to 201 must reach that line's info
        // and its appliedMaterials under "mantel".
        table.elemento.descripcion = "Mesa central";
        table.changeTextureTag(table.elemento.materiales.First(m => m.id == "906"));
        // A model placed and then deleted before sending leaves no line, so only 101 and 201 are
        // expected.
        Place("102").deleteModel();
        S.Main.sendQuote();
        Until(() => EngineHost.OpenedUrls.Count == 1, "proposal page opened");

        // The id is the last path segment of the opened URL; the next assertion rebuilds the whole
        // URL from Config.MAIN_URL to pin its form.
        int id = int.Parse(EngineHost.OpenedUrls[0].Split('/').Last());
        Assert.Equal(Config.MAIN_URL + "/api/proposal/" + id, EngineHost.OpenedUrls[0]);
        var proposal = Server.Proposals.Single(p => p.Id == id);
        Assert.Equal(S.Main.getProjectId(), proposal.ProposalId);
        var lines = JArray.Parse(proposal.Body);
        // Here the lines come out in first-placement order, 101 before 201.
        Assert.Equal(new[] { "101:2", "201:1" }, lines.Select(l => l["id"] + ":" + l["cant"]));
        Assert.Equal("Dimensions: ( 4' 11\"  x 4' 11\"  x 2' 5\"  ) \nMesa central", (string)lines[1]["info"]);
        Assert.Equal("906", (string)lines[1]["appliedMaterials"]["mantel"]["id"]);
        // A line with no applied material sends a JSON null rather than an empty object, and its
        // parameters go as the string "{}".
        Assert.Equal(JTokenType.Null, lines[0]["appliedMaterials"].Type);
        Assert.Equal("{}", (string)lines[0]["parameters"]);
        // The loader must already be hidden by the time the page opens.
        Assert.False(S.Loading.loadingPanel.activeSelf);

        // The upload can finish after the page opens, so it is awaited on its own and matched by
        // its entity_id form field.
        Until(() => Server.Uploads.Any(u => u.Fields["entity_id"] == id.ToString()), "screenshot uploaded");
        var upload = Server.Uploads.Single(u => u.Fields["entity_id"] == id.ToString());
        Assert.Equal("proposal", upload.Fields["entity"]);
        Assert.StartsWith(id.ToString(), upload.FileName);
        // The uploaded capture is 1024×768, unlike the 1280×720 desktop capture checked further
        // down.
        Assert.Equal((1024, 768), PngSize(upload.FileBytes));
    }

    [Fact]
    public void TwoChairsFromOnePhotoButtonKeepTheirOwnRecordsSoOnlyTheDressedOneIsDressed()
    {
        SignIn();
        // Opens the navigation entry with id 11; the wait below then looks for the sibling of
        // menuPhotoItem named after product 101.
        S.Main.accionMenuDinamico(S.Main.main_navigation_list.navegacion.Single(n => n.id == 11));
        Transform button = null;
        // The assignment inside the condition keeps the found button for the loop.
        Until(() => (button = S.Main.menuPhotoItem.transform.parent.Find("101")) != null, "photo list");
        for (int i = 1; i <= 2; i++)
        {
            button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // Each click must finish placing its copy and hide the loader before the next click,
            // so the i-th wait expects exactly i copies.
            Until(() => Placed("101").Length == i && !S.Loading.loadingPanel.activeSelf, "chair " + i);
        }
        // Only the second copy gets material 908; the first keeps none.
        Placed("101")[1].GetComponent<ModelController>().changeTextureTag(Item("101").materiales.First(m => m.id == "908"));
        S.Main.sendQuote();
        Until(() => EngineHost.OpenedUrls.Count == 1, "proposal page opened");
        // Two lines with cant 1 instead of one with cant 2, because the dressed copy differs;
        // SelectToken gives nothing for the undressed one, so its pair reads "1:".
        Assert.Equal(new[] { "1:", "1:908" }, JArray.Parse(Server.Proposals.Last().Body).Select(l => l["cant"] + ":" + l["appliedMaterials"].SelectToken("tela.id")));
    }

    [Fact]
    public void AQuoteTheBackendRefusesOrCannotReachShowsItsError()
    {
        SignIn();
        // An empty scene's quote is refused, which must show the error and hide the loader again.
        S.Main.sendQuote();
        Until(() => S.Notification.gameObject.activeSelf, "refused quote notified");
        Assert.Equal(" 1 The quote could not be created, please try again", S.Notification.message.text);
        Assert.False(S.Loading.loadingPanel.activeSelf);

        S.Notification.gameObject.SetActive(false);
        Place("101");
        // Points the API at a loopback port, so the second quote cannot reach a backend at all.
        Config.API_URL = "http://127.0.0.1:9/api";
        S.Main.sendQuote();
        Until(() => S.Notification.gameObject.activeSelf, "unreachable backend notified");
        // The second failure's text differs from the first only in its leading number.
        Assert.Equal(" 2 The quote could not be created, please try again", S.Notification.message.text);
        // A failed quote opens no page.
        Assert.Empty(EngineHost.OpenedUrls);
    }

    [Fact]
    public void AScreenshotIsAPngOfTheScreenOnTheDesktopAndAFailedUploadIsTold()
    {
        // The capture lands on the next frame in the Desktop folder that the base class creates
        // under DataPath, where HOME points.
        S.Cameras.takeCameraScreenshot(0, false, true);
        EngineHost.Frame();
        var shot = Directory.GetFiles(Path.Combine(DataPath, "Desktop"), "*.png").Single();
        Assert.Equal((1280, 720), PngSize(File.ReadAllBytes(shot)));
        Assert.Equal("Screenshot saved", S.Notification.title.text);
        Assert.False(EngineHost.FindPath("Canvas/Logo").activeSelf);

        S.Notification.gameObject.SetActive(false);
        Config.API_URL = "http://127.0.0.1:9/api";
        // This capture goes against the unreachable API URL set above, and its failure surfaces as
        // the user-error notification.
        S.Cameras.takeCameraScreenshot(7, true);
        Until(() => S.Notification.gameObject.activeSelf, "failed upload notified");
        Assert.Equal(("User error", "Try opening the app again"), (S.Notification.title.text, S.Notification.message.text));
    }

    [Fact]
    public void ProjectIdsAreTheUserAndTheTimeAndAStructureProjectLoadsItsProduct()
    {
        SignIn();
        // Counting requests for product 1388 before and after isolates the one this test triggers
        // from any made during sign-in.
        int structureRequests() => Server.Requests.Count(r => r.Contains("GET /api/app_data/1/1388"));
        int earlier = structureRequests();
        // Taken before the id is made; the 14 digits after "12" must not sort before it, and
        // fixed-width digit strings compare ordinally in numeric order.
        var before = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
        S.Main.setProjectId(false);
        var id = S.Main.getProjectId();
        Assert.Matches("^12[0-9]{14}$", id);
        Assert.InRange(string.CompareOrdinal(id.Substring(2), before), 0, int.MaxValue);
        // A second call with false keeps the existing id.
        S.Main.setProjectId(false);
        Assert.Equal(id, S.Main.getProjectId());
        Config.APP_NAME = "Structure";
        // In Structure mode, setProjectId(true) requests product 1388 exactly once.
        S.Main.setProjectId(true);
        Until(() => structureRequests() == earlier + 1, "structure product requested");

        // DestroyImmediate removes the component at once, so the very next call finds it gone and
        // returns "AAAAA".
        UnityEngine.Object.DestroyImmediate(S.ModelsGroup.GetComponent<proyectData>());
        Assert.Equal("AAAAA", S.Main.getProjectId());
    }
}
