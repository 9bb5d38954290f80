/*
 * Checks that a clone group rebuilds copies of its main model from a row or column count, spacing
 * them two units apart. It also checks that copies being replaced stay until the next frame runs.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;


public class CloneGroupTests
{
    [Fact]
    public void AddRowsRebuildsTheCopiesAlongXAndTheOldOnesAreGoneAfterTheFrame()
    {
        EngineHost.Reset(Path.Combine(Path.GetTempPath(), "planner-tests", "clonegroup"));
        var group = new GameObject("group").AddComponent<CloneGroupController>();
        var model = new GameObject("silla");
        model.AddComponent<BoxCollider>();
        model.transform.SetParent(group.transform);
        model.transform.position = new Vector3(1, 0, 5);
        group.mainModel = model;
        EngineHost.Frame();

        // The model sits at x = 1, so three rows toward negative x put copies at -1, -3 and -5,
        // each 2 units further.
        group.addRows(-3);
        EngineHost.Frame();
        var copies = group.transform.Cast<Transform>().Where(t => t.gameObject != model).ToList();
        Assert.Equal(new[] { -1f, -3f, -5f }, copies.Select(t => t.position.x));
        Assert.All(copies, t => Assert.Equal("silla", t.name));
        Assert.All(copies, t => Assert.NotNull(t.GetComponent<BoxCollider>()));

        group.addRows(3);
        // The model and the three old copies are all still children here; the old copies are gone
        // only after the frame.
        Assert.Equal(4, group.transform.childCount);
        EngineHost.Frame();
        Assert.Equal(new[] { model.transform }, group.transform.Cast<Transform>());
        Assert.All(copies, t => Assert.True(t == null));

        group.addRows(-1);
        group.addCols(2);
        EngineHost.Frame();
        // One row back gives x = -1, and two columns forward along z give 7 and 9 from the model's
        // 5. That yields five copies besides the model's own cell at (1, 5).
        Assert.Equal(new[] { (1f, 7f), (1f, 9f), (-1f, 5f), (-1f, 7f), (-1f, 9f) },
            group.transform.Cast<Transform>().Skip(1).Select(t => (t.position.x, t.position.z)));
    }
}
