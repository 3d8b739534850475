/*
 * Drives the view and interface through typed keys, mouse wheel, pointer hovering and clicks, then
 * checks positions, colours, fog and active objects. It covers panning and the chunks it reveals,
 * the camera views and zoom, tool selection by key and button, overlay toggles, and how buttons
 * react to hovering and clicks. Frames and wait advance time, and 60 frames make one second.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class ViewTests
{
    [Fact]
    public void PanningMovesTenUnitsASecondWithinBoundsAndMovesTheShownChunks()
    {
        // Sixty frames of D move the centre from x 35 to 45, and 45 / 8 puts it in chunk column 5.
        // Tile x 24 (column 3) is hidden, while x 32 (column 4) and x 48 (column 6) are shown.
        Island island = Scene.Load().Type("hold D 60");
        Assert.Equal(45f, island.center.transform.position.x, 3);
        // Chunk column 5 is the centre now: 4..6 shown, 3 hidden.
        Assert.False(island.Tile(24, 35).gameObject.activeInHierarchy);
        Assert.True(island.Tile(32, 35).gameObject.activeInHierarchy);
        Assert.True(island.Tile(48, 40).gameObject.activeInHierarchy);

        island.Type("hold A 600\nhold DownArrow 600");
        // Long holds of A and the down arrow stop at x 2, z -1, which is the panning bound. Chunk
        // column and row 0 become the centre, so tile (2, 0) is shown and (32, 35) is hidden.
        Assert.Equal(new Vector3(2, 0, -1), island.center.transform.position);
        Assert.True(island.Tile(2, 0).gameObject.activeInHierarchy);
        Assert.False(island.Tile(32, 35).gameObject.activeInHierarchy);
    }

    [Fact]
    public void TheCameraStepsBetweenThreeViewsAndZooms()
    {
        // Each R moves the rig to the next view and each F steps back. Seventy frames of waiting
        // let each move finish before the position, angle and fog are read.
        Island island = Scene.Load().Type("key R\nwait 70");
        Assert.Equal(new Vector3(0, 12, -4), island.rig.transform.localPosition);
        Assert.Equal(new Vector3(70, 0, 0), island.rig.transform.localEulerAngles);
        island.Type("key R\nwait 70");
        Assert.Equal(new Vector3(0, 22, -4), island.rig.transform.localPosition);
        Assert.Equal(31f, RenderSettings.fogStartDistance, 3);
        island.Type("key F\nwait 70");
        Assert.Equal(16.7f, RenderSettings.fogStartDistance, 3);
        island.Type("key F\nwait 70");
        Assert.Equal(new Vector3(0, 8, -8), island.rig.transform.localPosition);
        Assert.Equal(new Vector3(45, 0, 0), island.rig.transform.localEulerAngles);

        Transform camera = island.rig.transform.GetChild(0);
        island.Type("wheel -1");
        // One wheel step moves the camera back 20/3 units, and the fog start moves out by the same
        // amount from 16.7.
        Assert.Equal(new Vector3(0, 0, -20f / 3), camera.localPosition);
        Assert.Equal(16.7f + 20f / 3, RenderSettings.fogStartDistance, 3);
        island.Type("hold Minus 30");
        Assert.Equal(new Vector3(0, 0, -10), camera.localPosition);
        island.Type("hold Equals 60");
        // Holding Equals brings the camera back to the rig, and the fog start returns to its base
        // value.
        Assert.Equal(Vector3.zero, camera.localPosition);
        Assert.Equal(16.7f, RenderSettings.fogStartDistance, 3);
    }

    [Fact]
    public void KeysAndButtonsChooseTheToolAndItsWindow()
    {
        Island island = Scene.Load().Type("key Alpha3");
        Assert.Equal(3, InfoHolder.GetState());
        Assert.True(island.ui["path1"].activeInHierarchy);
        Assert.False(island.ui["building0"].activeInHierarchy);

        // Before the building window is open, the first building3 click does not set sub-state 3;
        // the second click does. After 20 frames the hover highlight sits on that button, and the
        // text box shows its name.
        island.Type("ui building3\nui building\nui building3\nwait 20");
        Assert.Equal(4, InfoHolder.GetState());
        Assert.Equal(3, InfoHolder.GetStateState());
        Assert.False(island.ui["path1"].activeInHierarchy);
        Transform highlight = island.ui["building3"].transform.parent.Find("HoverButton");
        Assert.Equal(island.ui["building3"].transform.localPosition, highlight.localPosition);
        Assert.Equal("building3", island.ui["building3"].transform.parent.parent.Find("TextBox").GetChild(0).GetComponent<UnityEngine.UI.Text>().text);

        // Key 6 opens Window6 and hides the building buttons.
        island.Type("key Alpha6");
        Assert.True(island.ui["building3"].transform.parent.parent.Find("Window6").gameObject.activeSelf);
        Assert.False(island.ui["building3"].activeInHierarchy);
        island.Type("ui menu");
        Assert.True(island.ui["building3"].transform.parent.parent.Find("Menu").gameObject.activeSelf);
    }

    [Fact]
    public void OverlaysToggleTheGridTheSecondGrassColourAndBob()
    {
        // Pressing G, H and B once shows the grid lines on each ground material, sets the second
        // grass colour and shows bob. Pressing them again hides all three.
        Island island = Scene.Load().Type("key G\nkey H\nkey B");
        Assert.All(island.ground, m => Assert.Equal(Color.white, m.GetColor("_GridColor")));
        Assert.Equal(new Color(0.27450982f, 0.25490198f, 0.8117647f), island.ground[0].GetColor("_GrassColor2"));
        Assert.True(island.bob.activeSelf);

        island.Type("key G\nkey H\nkey B");
        Assert.All(island.ground, m => Assert.Equal(new Color(1, 1, 1, 0), m.GetColor("_GridColor")));
        Assert.Equal(0f, island.ground[0].GetColor("_GrassColor2").a);
        Assert.False(island.bob.activeSelf);
    }

    [Fact]
    public void ButtonsGrowWhileHoveredAndSoundAndAnimateOnClick()
    {
        Island island = Scene.Load();
        RectTransform water = (RectTransform)island.ui["water"].transform;
        // While hovered, the water button grows from 50 to 52 and starts sound 0. The save button,
        // shown once key O is pressed, grows to 55 instead.
        EventSystem.current.Point(water.gameObject);
        island.Frames(10);
        Assert.Equal(new Vector2(52, 52), water.sizeDelta);
        Assert.True(island.sounds[0].isPlaying);
        EventSystem.current.Point(null);
        island.Frames(10);
        Assert.Equal(new Vector2(50, 50), water.sizeDelta);

        island.Type("key O");
        RectTransform ok = (RectTransform)island.ui["save"].transform;
        EventSystem.current.Point(ok.gameObject);
        island.Frames(10);
        Assert.Equal(new Vector2(55, 55), ok.sizeDelta);
        EventSystem.current.Point(null);
        island.Frames(10);
        Assert.Equal(new Vector2(50, 50), ok.sizeDelta);

        // Sound 1 is stopped first, so isPlaying shows that the click started it.
        island.sounds[1].Stop();
        island.Click(water.gameObject);
        Assert.True(island.sounds[1].isPlaying);
        // The click briefly shrinks the button's scale, and after 20 frames the scale is back to
        // 1.
        Assert.True(water.localScale.x < 1);
        island.Frames(20);
        Assert.Equal(new Vector2(1, 1), (Vector2)water.localScale);
    }
}
