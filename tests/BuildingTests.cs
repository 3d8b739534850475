/*
 * Tests drive a loaded scene with typed command lines (ui, point, click, key, wait) and check
 * placing, limits, moving and removal of buildings, bridges and inclines. They read results from
 * the island's map listing and from the message lines written to the given writer. Count tallies
 * map lines that begin with an exact name followed by " at ", so counting house does not also
 * count playerhouse.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BuildingTests
{
    static int Count(Island island, string name) => island.Map().Split('\n').Count(l => l.StartsWith(name + " at "));

    /// <summary>
    /// Trailing digits 0 to 7 are trimmed to get the menu name. For example, building0 types ui
    /// building then ui building0, and bridge1 types ui bridge then ui bridge1.
    /// </summary>
    static Island Tool(string sub, StringWriter output = null) => Scene.Load(output).Type("ui " + sub.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7') + "\nui " + sub);

    [Fact]
    public void ABuildingIsPlacedAtTheCursorAndListed()
    {
        Island island = Tool("building0");
        island.Type("point 30 30\nclick");
        Assert.Contains("house at 29.5 -0.313 29.5", island.Map());
    }

    [Fact]
    public void HousesStopAtTenAndAFreedSlotIsUsedAgain()
    {
        var output = new StringWriter();
        Island island = Tool("building0", output);
        // Eleven clicks at house spots are one more than the limit, so one is refused with the
        // limit message.
        island.ClickEach(11, Scene.HouseSpot);
        Assert.Equal(10, Count(island, "house"));
        Assert.Contains("message: you can only have 10 houses!", output.ToString());

        // A right click (click 1) at 24 24 frees a slot, so the house at 44 28 is accepted while
        // the count stays ten.
        island.Type("point 24 24\nclick 1\npoint 44 28\nclick");
        Assert.Equal(10, Count(island, "house"));
        Assert.Contains("house at 43.5 -0.313 27.5", island.Map());
    }

    [Fact]
    public void PlayerHousesStopAtEight()
    {
        var output = new StringWriter();
        Island island = Tool("building1", output);
        // Nine spots are laid out in rows of four, five units apart, e.g. i = 5 gives (29, 28) and
        // i = 8 gives (24, 32). The ninth spot is refused.
        island.ClickEach(9, i => (24 + 5 * (i % 4), 24 + 4 * (i / 4)));
        Assert.Equal(8, Count(island, "playerhouse"));
        Assert.Contains("message: you can only have 8 player houses!", output.ToString());
    }

    [Fact]
    public void AStructurePlacedAgainMovesOrComesBackWhenRefused()
    {
        var output = new StringWriter();
        Island island = Scene.Load(output).Type("key Alpha1\npoint 40 40\nclick\nui building\nui building3\npoint 30 30\nclick\npoint 36 30\nclick\nwait 2");
        // Placing structure3 again at 36 30 moves the one already placed rather than adding a
        // second.
        Assert.Equal(1, Count(island, "structure3"));
        Assert.Contains("structure3 at 35.5 -0.313 29.5", island.Map());

        island.Type("point 40 40\nclick\nwait 2");
        Assert.Contains("message: too close to water!", output.ToString());
        Assert.Equal(1, Count(island, "structure3"));
        Assert.Contains("structure3 at 35.5 -0.313 29.5", island.Map());
    }

    [Fact]
    public void PlacementIsRefusedNearAStructureOnACliffAndOnWater()
    {
        var output = new StringWriter();
        Island island = Scene.Load(output).Type("key Alpha2\npoint 33 40\nclick\nkey Alpha1\npoint 40 41\nclick\nui building\nui building0");
        // The clicks at 27 26, 32 40 and 39 40 are expected to be refused in that order: next to
        // the house at 26 26, by the cliff, and by the water set up by the keyed tools.
        island.Type("point 26 26\nclick\npoint 27 26\nclick\npoint 32 40\nclick\npoint 39 40\nclick");
        Assert.Equal(new[] { "too close to another structure!", "too close to a cliff!", "too close to water!" },
            output.ToString().Split('\n').Where(l => l.StartsWith("message: ")).Select(l => l.Substring(9).Trim()));
        Assert.Equal(1, Count(island, "house"));

        // Type 2 may have its first row over water, not its second.
        island.Type("ui building2\npoint 40 40\nclick\nwait 1");
        Assert.Equal(0, Count(island, "structure2"));
        island.Type("point 40 41\nclick");
        Assert.Contains("structure2 at 39.5 -0.313 40.5", island.Map());
    }

    [Fact]
    public void RemovalAndRefusalKeepTheCountsRight()
    {
        var output = new StringWriter();
        Island island = Scene.Load(output).Type("key Alpha1\npoint 46 46\nclick\nui building\nui building0\npoint 46 46\nclick");
        island.ClickEach(10, Scene.HouseSpot);
        island.Type("point 24 24\nclick 1\nui building7\npoint 28 24\nclick\nui building0");
        // The right click at 24 24 and the building7 click at 28 24 leave eight of the ten houses.
        Assert.Equal(8, Count(island, "house"));
        island.ClickEach(3, Scene.HouseSpot);
        Assert.Equal(10, Count(island, "house"));
        Assert.Single(output.ToString().Split('\n'), l => l.Contains("10 houses"));

        // A refused structure 3 is not an incline.
        island.Type("ui building3\npoint 46 46\nclick\nwait 2\nui bridge\nui bridge0");
        // Nine inclines are placed at x = 25, 28, ..., 49 on row 38, and the ninth is refused.
        island.ClickEach(9, i => (25 + 3 * i, 38));
        Assert.Equal(8, Count(island, "incline"));
        Assert.Contains("message: you can only have 8 inclines!", output.ToString());
    }

    [Fact]
    public void BridgesAndInclinesTurnWithThePreviewAndStopAtEight()
    {
        var output = new StringWriter();
        Island island = Tool("bridge0", output).Type("point 30 30\nkey E\nclick");
        // Expected turns are built from the preview's rotation: E turns the incline 90 degrees and
        // Q turns the bridge -45 degrees about the preview's own z axis.
        Quaternion preview = island.cursor.transform.rotation * Quaternion.Euler(new Vector3(180, 0, 180));
        GameObject incline = Object.FindObjectsOfType<BridgeInclineCollisionControl>().Single().gameObject;
        Assert.True(Turned(preview * Quaternion.Euler(new Vector3(0, 0, 90)), incline.transform.rotation));

        island.Type("ui bridge1\npoint 25 25\nkey Q\nclick");
        GameObject bridge = Object.FindObjectsOfType<BridgeInclineCollisionControl>().Last().gameObject;
        Assert.Equal("bridge1(Clone)", bridge.name);
        Assert.True(Turned(preview * Quaternion.Euler(new Vector3(0, 0, -45)), bridge.transform.rotation));

        // With the bridge at 25 25 already placed, eight more clicks go one over the limit.
        island.ClickEach(8, i => (25 + 3 * i, 40));
        Assert.Equal(8, Count(island, "bridge1"));
        Assert.Contains("message: you can only have 8 bridges!", output.ToString());
        // The right click and the bridge4 click leave room for exactly the two bridges placed
        // next. The count then returns to eight with no second limit message.
        island.Type("point 25 40\nclick 1\nui bridge4\npoint 28 40\nclick\nui bridge1\npoint 40 30\nclick\npoint 40 33\nclick");
        Assert.Equal(8, Count(island, "bridge1"));
        Assert.Single(output.ToString().Split('\n'), l => l.Contains("8 bridges"));
    }

    /// <summary>
    /// Equal forward and up vectors fix the whole rotation, so q and -q, which turn a vector alike,
    /// both pass.
    /// </summary>
    static bool Turned(Quaternion a, Quaternion b) => a * Vector3.forward == b * Vector3.forward && a * Vector3.up == b * Vector3.up;

    [Fact]
    public void CollidersFollowTheTool()
    {
        Island island = Tool("building0").Type("point 30 30\nclick\nui bridge\nui bridge1\npoint 40 30\nclick");

        // Tools 1-3: the footprint's colliders keep paint off its tiles.
        island.Type("key Alpha1\npoint 30 30\nclick\nkey Alpha3\nui path1\npoint 31 31\nclick");
        Assert.Equal(0, island.Tile(30, 30).GetState());
        Assert.Equal(0, island.Tile(31, 31).GetPathState());

        // Tool 4: the building takes the right click, the bridge does not.
        island.Type("key Alpha4\npoint 40 30\nclick 1\npoint 30 30\nclick 1");
        Assert.Equal(0, Count(island, "house"));
        Assert.Equal(1, Count(island, "bridge1"));
        island.Type("key Alpha5\npoint 40 30\nclick 1");
        Assert.Equal(0, Count(island, "bridge1"));
    }
}
