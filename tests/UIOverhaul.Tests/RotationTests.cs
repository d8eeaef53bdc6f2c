using UIOverhaul.Commands;
using UIOverhaul.Safezone;
using UIOverhaul.UI;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static UIOverhaul.Tests.TestApp;

namespace UIOverhaul.Tests;

public class RotationTests
{
    [Fact]
    public void PopupPreviewsConfirmsOneUndoableStepAndCancelRestores()
    {
        Start();
        var slide = Place("SL-200");
        var rider = Place("SP-300", z: 3);
        CommandManager.Instance.Execute(new SelectionCommand([], [slide]));
        var zones = SafezoneManager.Instance;

        Click(Find<Button>("Rotate"));
        Assert.DoesNotContain(Shown(), e => e.name == "selection-action-bar");
        Find<SliderInt>("rp-slider").value = 90;
        Assert.Equal(90, slide.transform.eulerAngles.y);
        Assert.True(zones.IsColliding(slide) && zones.IsColliding(rider));
        Click(Find<Button>("OK"));
        Assert.Contains(Shown(), e => e.name == "selection-action-bar");

        Host.Keys(KeyCode.LeftControl, KeyCode.Z);
        Assert.Equal(0, slide.transform.eulerAngles.y);
        Assert.False(zones.IsColliding(slide));

        // Escape dismisses the popup and reverts the preview.
        Click(Find<Button>("Rotate"));
        Find<SliderInt>("rp-slider").value = 90;
        Host.Keys(KeyCode.Escape);
        Assert.Equal(0, slide.transform.eulerAngles.y);
        Assert.False(zones.IsColliding(slide));

        Click(Find<Button>("Rotate"));
        Click(Find<Button>("<"));
        Assert.Equal(359, slide.transform.eulerAngles.y);
        Click(Find<Button>("rp-close-btn"));
        Assert.Equal(0, slide.transform.eulerAngles.y);
        // From the popup straight onto the scene: the click reaches it.
        var selection = UIOverhaul.Selection.SelectionManager.Instance;
        Click(null);
        Assert.Equal(0, selection.Count);
        // Cancel recorded nothing: two undos take back the clearing and then the selection.
        Host.Keys(KeyCode.LeftControl, KeyCode.Z);
        Assert.Equal([slide], selection.Selected);
        Host.Keys(KeyCode.LeftControl, KeyCode.Z);
        Assert.Equal(0, selection.Count);
    }

    [Fact]
    public void ZonesAreTurnedRectanglesGrownToTheirSafetyArea()
    {
        Start();
        var zones = SafezoneManager.Instance;

        // 1 x 0.5 m riders: apart side by side, touching once one is turned a quarter.
        var a = Place("SP-300");
        var b = Place("SP-300", z: 0.6f);
        Assert.False(zones.IsColliding(a));
        a.transform.eulerAngles = new Vector3(0, 90, 0);
        zones.RecheckCollisions();
        Assert.True(zones.IsColliding(a) && zones.IsColliding(b));

        // Turned 45 degrees, side by side along their width: their bounding boxes overlap, they don't.
        a.transform.eulerAngles = new Vector3(0, 45, 0);
        b.transform.position = new Vector3(0.62f, 0, 0.62f);
        b.transform.eulerAngles = new Vector3(0, 45, 0);
        zones.RecheckCollisions();
        Assert.False(zones.IsColliding(a));

        // 4.2 x 1.8 m swings grown to 38.5 m² reach 3.76 m from their centre along x.
        var near = Place("SW-100", x: 20);
        var far = Place("SW-100", x: 27.4f);
        Assert.True(zones.IsColliding(near) && zones.IsColliding(far));
        far.transform.position = new Vector3(27.6f, 0, 0);
        zones.RecheckCollisions();
        Assert.False(zones.IsColliding(near));

        // A decorative has no zone.
        Place("dec-bench", x: 20);
        Assert.False(zones.IsColliding(near));
    }
}
