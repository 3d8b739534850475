using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game keeps static state (InfoHolder, ControlManager.current, SaveData.current, the engine's
// scene): tests run one at a time, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Scene
{
    /// <summary>A fresh island whose save folder is a new temporary one.</summary>
    public static Island Load(StringWriter output = null)
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "island-tests", Guid.NewGuid().ToString("N"));
        return Island.Load(output ?? new StringWriter());
    }

    /// <summary>Runs the typed commands, one a line.</summary>
    public static Island Type(this Island island, string commands)
    {
        foreach (string line in commands.Split('\n'))
        {
            island.Run(line.Trim());
        }
        return island;
    }

    /// <summary>Points at count tiles in turn, placing with a click on each.</summary>
    public static Island ClickEach(this Island island, int count, Func<int, (int x, int z)> tile)
    {
        for (int i = 0; i < count; i++)
        {
            (int x, int z) = tile(i);
            island.Type($"point {x} {z}\nclick");
        }
        return island;
    }

    /// <summary>Houses (2x2 with a tile of margin either side in x) fit every 4 tiles in x and 2 in z.</summary>
    public static (int, int) HouseSpot(int i) => (24 + 4 * (i % 6), 24 + 4 * (i / 6));
}
