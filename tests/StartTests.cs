/*
 * Checks a freshly loaded island: a 70 by 70 grid of tiles linked to their four neighbours, the
 * sand border and its heights, hidden edge tiles, the chunks shown around the centre, a blank path
 * texture and the starting tool.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void LoadingLaysTheGridAndShowsTheChunksAroundTheCentre()
    {
        Island island = Scene.Load();

        // Inactive tiles are counted too, and there is one CubeInfoHolder more than the grid
        // holds.
        Assert.Equal(70 * 70, Object.FindObjectsOfType<CubeInfoHolder>(true).Length - 1);
        CubeInfoHolder middle = island.Tile(35, 35);
        // Neighbour slots 0 to 3 hold the tiles at x-1, z+1, x+1 and z-1; a tile on the x 0 edge
        // has nothing in slot 0.
        Assert.Same(island.Tile(34, 35).gameObject, middle.GetCube(0));
        Assert.Same(island.Tile(35, 36).gameObject, middle.GetCube(1));
        Assert.Same(island.Tile(36, 35).gameObject, middle.GetCube(2));
        Assert.Same(island.Tile(35, 34).gameObject, middle.GetCube(3));
        Assert.Null(island.Tile(0, 35).GetCube(0));

        Assert.True(island.grid.GetSand(9, 35) && island.grid.GetSand(60, 35) && island.grid.GetSand(35, 6));
        Assert.False(island.grid.GetSand(10, 35) || island.grid.GetSand(59, 7));
        Assert.Equal(-1f, island.Tile(9, 35).transform.position.y);
        Assert.Equal(-0.75f, middle.transform.position.y);
        Assert.False(island.Tile(5, 35).GetComponent<MeshRenderer>().enabled);
        Assert.False(island.Tile(30, 0).GetComponent<BoxCollider>().enabled);
        Assert.False(island.Tile(30, 69).GetComponent<MeshRenderer>().enabled);

        // Centre (35, 35) is chunk (4, 4): chunks 3..5 each way are shown, the rest hidden.
        for (int p = 0; p < 9; p++)
        {
            for (int q = 0; q < 9; q++)
            {
                bool near = p >= 3 && p <= 5 && q >= 3 && q <= 5;
                // Tile (p*8, q*8) is the first tile of chunk (p, q), since chunks are 8 tiles
                // wide, so one tile stands for each chunk.
                Assert.Equal(near, island.Tile(p * 8, q * 8).gameObject.activeInHierarchy);
            }
        }

        Assert.All(island.pathtex.GetPixels32(), c => Assert.Equal(new[] { 0, 0, 0 }, new int[] { c.r, c.g, c.b }));
        Assert.Equal(1, InfoHolder.GetState());
        Assert.False(island.buildingPlacer.activeSelf);
        Assert.False(island.slopePlacer.activeSelf);
    }
}
