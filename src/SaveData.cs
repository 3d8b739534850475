using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The island as it is saved: static current is what the listeners of the save and load events
/// fill and read. Arrays are as long as their users index them: one cube a cell of the 70x70 grid
/// (i * columns + j), 23 building slots, 8 bridges and 8 inclines.
/// </summary>
[System.Serializable]
public class SaveData
{
    public static SaveData current = new SaveData();

    public CubeData[] cubedata = new CubeData[70 * 70];
    public BuildingData[] buildingdata = new BuildingData[23];
    public BridgeData[] bridgedata = new BridgeData[8];
    public InclineData[] inclinedata = new InclineData[8];
}

[System.Serializable]
public class CubeData
{
    public int pathstate;
    public int pathtype;
    public int water;
    public bool watercorner;
    public int pathcorner;
    public int height;
    public bool cliffcorner;
}

/// <summary>
/// Serializable, so instances can be written by Unity serialization.
/// </summary>
[System.Serializable]
public class BuildingData
{
    public int x;
    public int y;
    public int z;
}

[System.Serializable]
public class BridgeData
{
    public int x;
    public int y;
    public int z;
    public int rotation;
    public int length;
    public int type;
}

[System.Serializable]
public class InclineData
{
    public int x;
    public int y;
    public int z;
    public int rotation;
    public int type;
}
