/*
 * Writes an object to a file under the app's persistent data folder with BinaryFormatter, and
 * reads one back from a full path. Both directions use a formatter whose binder resolves only the
 * listed save data types. If a file names any other type, Load catches the failure, reports it to
 * the player through ControlManager and returns null. On WebGL builds, Save also calls the native
 * SyncFiles import once the file is written.
 */
using System.IO;
using UnityEngine;
using System;
using System.Runtime.Serialization;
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

        string path = Application.persistentDataPath;

        if(!Directory.Exists(path + "/saves"))
        {
            Directory.CreateDirectory(path + "/saves");
        }

        // File.Create replaces any earlier save of the same name. The using block closes the
        // stream before the WebGL sync below runs.
        using (FileStream file = File.Create(path + "/saves/"+saveName+".island"))
        {
            formatter.Serialize(file, saveData);
        }

        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            SyncFiles();
        }

        return true;
    }
    
    
    /// <summary>
    /// Takes a full file path, unlike Save, which takes only a name. Callers must cast the result
    /// and handle null.
    /// </summary>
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
            // Any deserialization failure lands here, including the binder rejecting an unlisted
            // type. The stream is closed on both the success and failure paths.
            ControlManager.current.SendPlayerMessage("could not open file at " + path);
            file.Close();
            return null;
        }
    }


    public static BinaryFormatter GetBinaryFormatter()
    {
        BinaryFormatter formatter = new BinaryFormatter();
        // A file read back may only hold the save's own types.
        formatter.Binder = new SaveDataBinder();

        return formatter;
    }

    class SaveDataBinder : SerializationBinder
    {
        /// <summary>
        /// Each data type is listed with its array type. A type name outside this list ends
        /// deserialization with an exception.
        /// </summary>
        static readonly Type[] saveTypes = { typeof(SaveData), typeof(CubeData[]), typeof(CubeData), typeof(BuildingData[]), typeof(BuildingData), typeof(BridgeData[]), typeof(BridgeData), typeof(InclineData[]), typeof(InclineData) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Matches on the full type name alone and ignores the assembly name.
            Type type = Array.Find(saveTypes, t => t.FullName == typeName);
            if (type == null)
            {
                throw new SerializationException("not a save: " + typeName);
            }
            return type;
        }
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
