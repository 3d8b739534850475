/*
 * Builds an island through typed input, saves it, then loads it into a fresh island and checks
 * that terrain, path texture, placed objects and tool state match. A save is made with key O
 * followed by the save button, and a load with key L followed by the load button. Both read and
 * write the saves folder under Application.persistentDataPath, which Scene.Load points at a new
 * temporary folder. A loaded island is made with Island.Load rather than Scene.Load, so it keeps
 * that folder and finds the file. The last two tests cover failed loads and the fade timing of the
 * message panel.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveLoadTests
{
    /// <summary>
    /// Keeps only the map lines that contain " at ", which are the placed objects, and sorts them
    /// so their order in the map does not affect comparisons.
    /// </summary>
    static string[] Placed(Island island) => island.Map().Split('\n').Where(l => l.Contains(" at ")).OrderBy(l => l).ToArray();

    /// <summary>
    /// Records the name and position of each building and bridge collision object, sorted by name,
    /// so the scene before the save can be compared with the scene after the load.
    /// </summary>
    static (string, Vector3)[] Where() => Object.FindObjectsOfType<Component>().Where(c => c is BuildingCollisionControl || c is BridgeInclineCollisionControl).OrderBy(c => c.name).Select(c => (c.name, c.transform.position)).ToArray();

    static Vector3[] BridgeScales() => Object.FindObjectsOfType<BridgeInclineCollisionControl>().Where(b => b.name.StartsWith("bridge")).OrderBy(b => b.name).Select(b => b.transform.localScale).ToArray();

    [Fact]
    public void ASavedIslandLoadsAsItStood()
    {
        var output = new StringWriter();
        // Raises a 3x3 block and lifts 31 31 to height 2, puts water with a waterfall at 30 31,
        // and drags a type 2 path with a corner at 38 30. It then places two buildings and three
        // bridges, pressing key E before two of the bridge clicks.
        Island saved = Scene.Load(output).Type(@"key Alpha2
            point 30 30
            drag 32 30
            point 30 31
            drag 32 31
            point 30 32
            drag 32 32
            point 31 31
            click
            key Alpha1
            point 30 31
            click
            ui path
            ui path2
            point 36 30
            drag 38 30
            point 38 31
            drag 38 32
            point 38 30
            click
            ui building
            ui building0
            point 26 40
            click
            ui building4
            point 40 44
            click
            ui bridge
            ui bridge0
            point 44 26
            key E
            click
            ui bridge2
            point 31 31
            click
            ui bridge3
            point 44 34
            key E
            click
            key O
            ui save");
        // The file sits in the temporary folder that Scene.Load created, so each run writes its
        // own save.
        string path = Application.persistentDataPath + "/saves/islandmanager.island";
        Assert.Contains("message: file saved to " + path, output.ToString());
        Assert.False(saved.savePrompt.activeSelf);
        string map = saved.Map();
        Color32[] pixels = saved.pathtex.GetPixels32();
        Quaternion incline = Object.FindObjectsOfType<BridgeInclineCollisionControl>().First().transform.rotation;
        Vector3[] scales = BridgeScales();
        (string, Vector3)[] placed = Where();

        output = new StringWriter();
        // Island.Load leaves persistentDataPath unchanged, so this load reads the file saved
        // above.
        Island loaded = Island.Load(output).Type("key L\nui load");
        Assert.Contains("message: successfully loaded file at " + path, output.ToString());
        // Only the first 70 map lines are compared, which are the grid rows; placed objects are
        // compared by name and position below.
        Assert.Equal(map.Split('\n').Take(70), loaded.Map().Split('\n').Take(70));
        Assert.Equal(pixels, loaded.pathtex.GetPixels32());
        Assert.Equal(2, loaded.Tile(31, 31).GetHeight());
        Assert.Equal(0.75f, loaded.Tile(30, 30).transform.position.y);
        Assert.NotNull(loaded.Tile(30, 31).transform.Find("waterfall"));
        Assert.Equal(1, loaded.Tile(38, 30).GetPathCorner());
        Assert.Equal(placed, Where());
        Assert.Equal(scales, BridgeScales());
        Quaternion turned = Object.FindObjectsOfType<BridgeInclineCollisionControl>().Single(b => b.name == "incline(Clone)").transform.rotation;
        // Comparing the forward and up axes tests the orientation itself, whatever the sign of the
        // quaternion.
        Assert.True(incline * Vector3.forward == turned * Vector3.forward && incline * Vector3.up == turned * Vector3.up);
        Assert.False(InfoHolder.GetLoading());
        Assert.Equal(1, InfoHolder.GetState());

        // A loaded path is picked and erased as a painted one.
        loaded.Type("point 36 30\nclick 2\npoint 36 30\nclick");
        // Sub-state 2 is the path type painted at 36 30 before the save, so a loaded path is
        // picked like a painted one.
        Assert.Equal(2, InfoHolder.GetStateState());
        Assert.Equal(0, loaded.Tile(36, 30).GetPathState());

        // What is removed before a save stays removed when it loads.
        loaded.Type("ui building\npoint 26 40\nclick 1\nui bridge\npoint 44 34\nclick 1\npoint 44 27\nclick 1\nkey O\nui save\nkey L\nui load");
        // The building at 26 40 and the bridges reached at 44 34 and 44 27 are removed, leaving
        // only bridge2 and structure4 after the new save and load.
        Assert.Equal(new[] { "bridge2", "structure4" }, Placed(loaded).Select(l => l.Split(' ')[0]));
    }

    [Fact]
    public void LoadedHousesCountTowardsTheLimit()
    {
        // HouseSpot puts the ten houses at x 24 to 44 on row z 24 and x 24 to 36 on row z 28,
        // which fills the house limit before the save.
        Scene.Load().Type("ui building\nui building0").ClickEach(10, Scene.HouseSpot).Type("key O\nui save");

        var output = new StringWriter();
        // The eleventh house goes on a free tile at 44 28 and is refused, because the ten loaded
        // houses count.
        Island loaded = Island.Load(output).Type("key L\nui load\nui building\nui building0\npoint 44 28\nclick");
        Assert.Equal(10, Placed(loaded).Length);
        Assert.Contains("message: you can only have 10 houses!", output.ToString());
    }

    [Fact]
    public void AFailedLoadSaysWhyAndLeavesTheIslandWorking()
    {
        var output = new StringWriter();
        // Scene.Load gave a new, empty folder, so the first load finds no file.
        Island island = Scene.Load(output).Type("key Alpha1\npoint 30 30\nclick\nkey L\nui load");
        string path = Application.persistentDataPath + "/saves/islandmanager.island";
        Assert.Contains("message: could not find file at " + path, output.ToString());

        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "not an island");
        island.Type("key L\nui load");
        Assert.Contains("message: could not open file at " + path, output.ToString());
        // A file of another type is not read at all.
        SerializationManager.Save("islandmanager", new System.Collections.Generic.List<int> { 1 });
        island.Type("key L\nui load");
        Assert.DoesNotContain("successfully loaded", output.ToString());

        // The water at 30 30 survives all three failed loads, and the loading flag is off again.
        Assert.Equal(1, island.Tile(30, 30).GetState());
        Assert.False(InfoHolder.GetLoading());
        // The house at 29 30 is refused for being beside that water, while saving and raising
        // terrain still work after the failures.
        island.Type("ui building\nui building0\npoint 29 30\nclick\nkey O\nui save\nkey Alpha2\npoint 40 40\nclick");
        Assert.Contains("message: too close to water!", output.ToString());
        Assert.Contains("message: file saved to " + path, output.ToString());
        Assert.Equal(1, island.Tile(40, 40).GetHeight());
    }

    [Fact]
    public void AMessageHoldsAFortiethOfASecondACharacterThenFades()
    {
        var output = new StringWriter();
        Island island = Scene.Load(output).Type("key L\nui load");
        Image panel = island.messages.GetComponent<Image>();
        Text text = island.messages.transform.GetChild(0).GetComponent<Text>();
        Assert.StartsWith("could not find file at ", text.text);
        Assert.Equal(new Color(0.2f, 0.2f, 0.2f, 0.8f), panel.color);
        Assert.Equal(Color.white, text.color);

        // The command ran two frames after the message; the hold ends at 1.5 frames a character.
        int hold = (int)(text.text.Length * 1.5f);
        // The message appeared two frames before this point, so after hold minus 3 more frames the
        // hold has one frame left and the panel is still at 0.8.
        island.Frames(hold - 3);
        Assert.Equal(0.8f, panel.color.a);
        // Thirty-three frames later the fade is about half done: the panel is between 0.3 and 0.5
        // from 0.8, and the text is between 0.4 and 0.6 from 1.
        island.Frames(33);
        Assert.InRange(panel.color.a, 0.3f, 0.5f);
        Assert.InRange(text.color.a, 0.4f, 0.6f);
        island.Frames(30);
        Assert.Equal(0f, panel.color.a);
        // The panel's second text child fades to zero along with the panel.
        Assert.Equal(0f, island.messages.transform.GetChild(1).GetComponent<Text>().color.a);
    }
}
