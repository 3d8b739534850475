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
}
