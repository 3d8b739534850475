using System.IO;
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;

public class SerializationManager
{
    [DllImport("__Internal")]
    private static extern void SyncFiles();
    [DllImport("__Internal")]
    private static extern void WindowAlert(string message);
    public static bool Save(string saveName, object saveData)
    {
        BinaryFormatter formatter = GetBinaryFormatter();

        string path = "";

        path = Application.persistentDataPath;

        if(!Directory.Exists(path + "/saves"))
        {
            Directory.CreateDirectory(path + "/saves");
        }

        FileStream file = File.Create(path + "/saves/"+saveName+".island");
        formatter.Serialize(file, saveData);
        file.Close();

        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            SyncFiles();
        }

        return true;
    }
    
    
    public static System.Object Load(string path)
    {
        if (!File.Exists(path))
        {
            ControlManager.current.SendPlayerMessage("could not find file at " + path);
            return null;
        }

        BinaryFormatter formatter = GetBinaryFormatter();

        FileStream file = File.Open(path, FileMode.Open);

        try
        {
            object save = formatter.Deserialize(file);
            file.Close();
            ControlManager.current.SendPlayerMessage("successfully loaded file at " + path);
            return save;
        }
        catch
        {
            ControlManager.current.SendPlayerMessage("could not open file at " + path);
            file.Close();
            return null;
        }
    }


    public static BinaryFormatter GetBinaryFormatter()
    {
        BinaryFormatter formatter = new BinaryFormatter();

        return formatter;
    }

    static void PlatformSafeMessage(string message)
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            WindowAlert(message);
        }
        else
        {
            Debug.Log(message);
        }
    }
}
