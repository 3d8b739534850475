/*
 * Holds the single shared instance that other scripts reach through current and relays game-wide
 * events: state and sub-state changes, save, pre-load, load, building removal and player messages.
 * Start hands the curves, the sounds, this object and a blackened path texture to InfoHolder
 * before calling InfoHolder.Init. Update turns number keys 1 to 6 into state changes and other
 * keys into prompt, grid and colour toggles. SaveSetup and LoadSetup tie the save file to these
 * events.
 */
using UnityEngine;

public class ControlManager : MonoBehaviour
{
    [SerializeField] private AnimationCurve[] ac;
    [SerializeField] private AudioSource[] sounds;
    [SerializeField] private Material[] ground;
    [SerializeField] private Texture2D pathtex;
    [SerializeField] private GameObject saveprompt;
    [SerializeField] private GameObject loadprompt;
    [SerializeField] private GameObject bob;
    private bool gridon;
    private bool solidon;
    public event System.Action onStateChange;
    public void StateChange()
    {
        if (onStateChange != null)
        {
            // An event with no subscribers is null, so this check keeps a raise without listeners
            // from throwing.
            onStateChange();
        }
    }
    public event System.Action onStateStateChange;
    public void StateStateChange()
    {
        if (onStateStateChange != null)
        {
            onStateStateChange();
        }
    }
    public event System.Action onLoadEvent;
    public void LoadEvent()
    {
        if (onLoadEvent != null)
        {
            onLoadEvent();
        }
    }
    public event System.Action onPreLoadEvent;
    public void PreLoadEvent()
    {
        if (onPreLoadEvent != null)
        {
            onPreLoadEvent();
        }
    }
    public event System.Action onSaveEvent;
    public void SaveEvent()
    {
        if (onSaveEvent != null)
        {
            onSaveEvent();
        }
    }
    public event System.Action<int> onBuildingRemove;
    public void BuildingRemove(int id)
    {
        if (onBuildingRemove != null)
        {
            onBuildingRemove(id);
        }
    }
    public event System.Action<string> onSendPlayerMessage;
    public void SendPlayerMessage(string id)
    {
        if (onSendPlayerMessage != null)
        {
            onSendPlayerMessage(id);
        }
    }
    public static ControlManager current;
    private void Awake()
    {
        // Set in Awake so that scripts subscribing in their own Start find it already assigned.
        current = this;
    }
    // Start is called before the first frame update

    void Start()
    {
        InfoHolder.SetAC(ac);
        InfoHolder.SetSounds(sounds);
        InfoHolder.SetControlManager(this.gameObject);
        // Every pixel is set to black and applied before InfoHolder receives the texture, so each
        // run starts from an all-black path texture.
        Color32[] cilist = pathtex.GetPixels32();
        for (int i = 0; i < cilist.Length; i++)
        {
            cilist[i] = Color.black;
        }
        pathtex.SetPixels32(cilist);
        pathtex.Apply();
        InfoHolder.SetTexture(pathtex);
        InfoHolder.Init();
        gridon = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            // The state is stored before the event is raised because listeners read it back from
            // InfoHolder.
            InfoHolder.SetState(1);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            InfoHolder.SetState(2);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            InfoHolder.SetState(3);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            InfoHolder.SetState(4);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            InfoHolder.SetState(5);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            InfoHolder.SetState(6);
            current.StateChange();
        }
        if (Input.GetKeyDown(KeyCode.O))
        {
            saveprompt.SetActive(true);
            loadprompt.SetActive(false);
        }
        if (Input.GetKeyDown(KeyCode.L))
        {
            saveprompt.SetActive(false);
            loadprompt.SetActive(true);
        }
        if (Input.GetKeyDown(KeyCode.B))
        {
            bob.SetActive(!bob.activeSelf);
        }
        if (Input.GetMouseButtonDown(0))
        {
            InfoHolder.SetClick(true);
        }
        if (Input.GetMouseButtonUp(0))
        {
            InfoHolder.SetClick(false);
        }
        if (Input.GetKeyDown(KeyCode.G))
        {
            if (!gridon)
            {
                gridon = true;
                // The grid toggle changes the first five ground materials, so ground needs at
                // least five entries; off means white with zero alpha.
                for (int i = 0; i < 5; i++)
                {
                    ground[i].SetColor("_GridColor", Color.white);
                }
            }
            else
            {
                gridon = false;
                for (int i = 0; i < 5; i++)
                {
                    ground[i].SetColor("_GridColor", new Color(1, 1, 1, 0));
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.H))
        {
            if (!solidon)
            {
                solidon = true;
                ground[0].SetColor("_GrassColor2", new Color(0.27450982f, 0.25490198f, 0.8117647f));
            }
            else
            {
                solidon = false;
                ground[0].SetColor("_GrassColor2", new Color(1f, 1f, 1f, 0));
            }
        }
    }

    public void SaveSetup()
    {
        // Raising SaveEvent first lets listeners such as the building placer write their positions
        // into SaveData.current before it is serialized.
        current.SaveEvent();
        string path = Application.persistentDataPath;
        if (SerializationManager.Save("islandmanager", SaveData.current))
        {
            current.SendPlayerMessage("file saved to " + path + "/saves/islandmanager.island");
        }
        else
        {
            current.SendPlayerMessage("could not save file to " + path + "/saves/islandmanager.island");
        }
    }
    public void LoadSetup()
    {
        string path = Application.persistentDataPath;
        // PreLoadEvent is raised before the file is read, so its listeners run even when the load
        // then stops.
        current.PreLoadEvent();
        // A file that is missing or not a save leaves the island and its save data as they are.
        SaveData loaded = SerializationManager.Load(path + "/saves/islandmanager.island") as SaveData;
        if (loaded == null)
        {
            return;
        }
        SaveData.current = loaded;
        // Loading stays set during LoadEvent and the switch to state 1, so buildings spawned in
        // that span skip their placement check in Awake.
        InfoHolder.SetLoading(true);
        current.LoadEvent();
        InfoHolder.SetState(1);
        current.StateChange();
        InfoHolder.SetLoading(false);
    }
}
