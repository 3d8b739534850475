using System;
using UnityEngine;
using UnityEngine.UI;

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
