using System.Linq;
using UnityEngine;
using Xunit;

public class TerrainTests
{
    static string Row(Island island, int z) => island.Map().Split('\n')[69 - z];

    static Island RaisedBlock()
    {
        // Tiles x 30..32, z 30..32 at height 1.
        return Scene.Load().Type("key Alpha2\npoint 30 30\ndrag 32 30\npoint 30 31\ndrag 32 31\npoint 30 32\ndrag 32 32");
    }

    static bool SameTurn(Quaternion a, Quaternion b) => a * Vector3.forward == b * Vector3.forward && a * Vector3.up == b * Vector3.up;

    [Fact]
    public void WaterIsDraggedOnAndADragFromWaterTakesItOff()
    {
        Island island = Scene.Load().Type("key Alpha1\npoint 30 30\ndrag 33 30");
        Assert.Equal("~~~~", Row(island, 30).Substring(30, 4));
        Assert.Same(island.grid.GetCube(4), island.Tile(31, 30).GetComponent<MeshFilter>().sharedMesh);

        island.Type("point 31 30\ndrag 32 30");
        Assert.Equal("~00~", Row(island, 30).Substring(30, 4));

        // A click over a UI button reaches no tile.
        island.Type("point 36 30\nui water");
        Assert.Equal(0, island.Tile(36, 30).GetState());
    }

    [Fact]
    public void SandTakesNoWater()
    {
        Island island = Scene.Load().Type("hold S 180\nkey Alpha1\npoint 30 3\nclick");
        Assert.True(island.Tile(30, 3).gameObject.activeInHierarchy);
        Assert.Equal(0, island.Tile(30, 3).GetState());
    }

    [Fact]
    public void WaterfallsFaceTheLowerSideAndACornerRefusesWater()
    {
        Island island = RaisedBlock().Type("key Alpha1\npoint 30 31\nclick\npoint 31 30\nclick\npoint 32 31\nclick\npoint 31 32\nclick\npoint 30 30\nclick");

        // Left 1, down 4, right 3, up 2: turned 90 degrees a step about y.
        (int x, int z, int direction)[] edges = { (30, 31, 1), (31, 30, 4), (32, 31, 3), (31, 32, 2) };
        foreach ((int x, int z, int direction) in edges)
        {
            Transform waterfall = island.Tile(x, z).transform.Find("waterfall");
            Assert.Equal(1, island.Tile(x, z).GetState());
            Assert.True(SameTurn(Quaternion.Euler(new Vector3(-90, 90 * (direction - 1), 0)), waterfall.rotation));
        }
        // Two sides open: CheckWaterfallPlacement gives -1 and the tile stays ground.
        Assert.Equal(0, island.Tile(30, 30).GetState());
        Assert.Null(island.Tile(30, 30).transform.Find("waterfall"));
    }

    [Fact]
    public void ChangingAHeightRechecksTheWaterBeside()
    {
        Island island = RaisedBlock().Type("key Alpha1\npoint 30 31\nclick");
        Assert.NotNull(island.Tile(30, 31).transform.Find("waterfall"));

        // A recheck from beside replaces the waterfall: one stays.
        island.Type("key Alpha2\npoint 31 31\nclick\nwait 1");
        Transform tile = island.Tile(30, 31).transform;
        Assert.Equal(1, Enumerable.Range(0, tile.childCount).Count(i => tile.GetChild(i).name == "waterfall"));

        // Raising the open side leaves two lower diagonals: -1, and the water goes back to ground.
        island.Type("point 29 31\nclick\nwait 1");
        Assert.Equal(0, island.Tile(30, 31).GetState());
        Assert.Null(island.Tile(30, 31).transform.Find("waterfall"));

        // Water raised above its whole ring rechecks itself and goes back to ground too.
        island.Type("key Alpha1\npoint 40 40\nclick\nkey Alpha2\nclick");
        Assert.Equal(0, island.Tile(40, 40).GetState());
        Assert.Equal(1, island.Tile(40, 40).GetHeight());
    }

    [Fact]
    public void RaisingAndLoweringFollowTheRing()
    {
        Island island = RaisedBlock();
        Assert.Equal("111", Row(island, 31).Substring(30, 3));

        // 1 to 2 only where all eight around are at least 1.
        island.Type("point 31 31\nclick\npoint 30 31\nclick");
        Assert.Equal(2, island.Tile(31, 31).GetHeight());
        Assert.Equal(1, island.Tile(30, 31).GetHeight());

        // Lowering 1 to 0 only where none around is higher.
        island.Type("point 30 31\nclick 1");
        Assert.Equal(1, island.Tile(30, 31).GetHeight());
        island.Type("point 31 31\nclick 1\npoint 30 31\nclick 1");
        Assert.Equal(1, island.Tile(31, 31).GetHeight());
        Assert.Equal(0, island.Tile(30, 31).GetHeight());
        Assert.Equal(-0.75f, island.Tile(30, 31).transform.position.y);
    }

    [Fact]
    public void ARightAngleOfHigherNeighboursClaimsACliffCorner()
    {
        Island island = RaisedBlock().Type("point 30 30\nclick");
        CubeInfoHolder corner = island.Tile(30, 30);
        Assert.True(corner.GetCliffCorner());
        Assert.Equal(1, corner.GetHeight());
        Assert.Same(island.grid.GetCube(8), corner.GetComponent<MeshFilter>().sharedMesh);

        // Lowering the middle breaks the right angle.
        island.Type("point 31 30\nclick 1");
        Assert.False(corner.GetCliffCorner());
    }

    [Fact]
    public void PathsArePaintedInTheirTypeAndErased()
    {
        Island island = Scene.Load().Type("ui path\nui path2\npoint 30 30\ndrag 33 30");
        Assert.Equal("bbbb", Row(island, 30).Substring(30, 4));
        // Two sides (w and e, mask 24) are table index 8; type 2 at height 0.
        Color32 pixel = island.pathtex.GetPixels32()[30 * 70 + 31];
        Assert.Equal(new[] { 16, 4, 0 }, new int[] { pixel.r, pixel.g, pixel.b });

        // A drag that starts on its own type erases; so does sub-state 0.
        island.Type("point 30 30\ndrag 31 30\nui path0\npoint 32 30\nclick");
        Assert.Equal("000b", Row(island, 30).Substring(30, 4));
        Assert.Equal(0, island.pathtex.GetPixels32()[30 * 70 + 31].r);

        island.Type("ui path4\npoint 32 30\nclick");
        Assert.Equal('d', Row(island, 30)[32]);
    }

    [Fact]
    public void TheNeighbourTableAndPathCornersSetThePixels()
    {
        Island island = Scene.Load().Type("ui path\nui path1\npoint 40 40\nclick\npoint 30 30\ndrag 32 30\npoint 32 31\ndrag 32 32\npoint 32 30\nclick");
        Color32[] pixels = island.pathtex.GetPixels32();
        // A lone path is mask 0, index 47.
        Assert.Equal(94, pixels[40 * 70 + 40].r);
        // The corner: w and n (mask 10, index 3), corner 1 (left and up) in blue.
        Assert.Equal(new[] { 6, 2, 56 }, new int[] { pixels[30 * 70 + 32].r, pixels[30 * 70 + 32].g, pixels[30 * 70 + 32].b });
        Assert.Equal(1, island.Tile(32, 30).GetPathCorner());

        // Inside the corner, s, se and e make mask 208, index 34.
        island.Type("point 31 31\nclick");
        Assert.Equal(68, island.pathtex.GetPixels32()[31 * 70 + 31].r);
    }

    [Fact]
    public void TheEyedropperPicksWaterOrThePathUnderThePointer()
    {
        Island island = Scene.Load().Type("key Alpha1\npoint 30 30\nclick\nui path\nui path3\npoint 33 30\nclick\nkey Alpha2");
        island.Type("point 30 30\nclick 2");
        Assert.Equal(1, InfoHolder.GetState());
        island.Type("point 33 30\nkey I");
        Assert.Equal(3, InfoHolder.GetState());
        Assert.Equal(3, InfoHolder.GetStateState());
        Assert.True(island.ui["path3"].activeInHierarchy);
    }
}
