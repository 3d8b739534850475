/*
 * Builds a small game scene from code and then drives it with typed commands. Make creates every
 * object inactive and records it, Set fills component fields by reflection, and Build wakes the
 * recorded objects in creation order once everything is wired. Load resets static state, builds,
 * runs one frame and then indexes the grid tiles by position. Run turns each command line into
 * input or event-system changes followed by one or more engine frames. Map prints the grid and the
 * placed structures as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The engine's part of the game: builds the island scene as the engine loads it, runs frames and
/// turns typed commands into input.
/// </summary>
public class Island
{
    /// <summary>
    /// Maps the names of buttons made by Button, plus "save" and "load" from Prompt, to their
    /// objects so that the "ui" command can click them by name. A repeated name would overwrite the
    /// earlier entry.
    /// </summary>
    public readonly Dictionary<string, GameObject> ui = new Dictionary<string, GameObject>();
    public ControlManager control;
    public MakeGrid grid;
    public GameObject bob, center, rig, cursor, buildingPlacer, slopePlacer, messages, savePrompt, loadPrompt;
    public AudioSource[] sounds;
    public Material[] ground;
    public Texture2D pathtex;
    readonly TextWriter output;
    /// <summary>
    /// Every object Make created, with the active state it should end up in. Build's last loop
    /// replays this list in order.
    /// </summary>
    readonly List<(GameObject, bool)> loaded = new List<(GameObject, bool)>();
    /// <summary>
    /// Keyed by world x and z rounded to whole numbers. It is filled only by Load, after the first
    /// frame.
    /// </summary>
    readonly Dictionary<(int, int), CubeInfoHolder> tiles = new Dictionary<(int, int), CubeInfoHolder>();

    Island(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>A fresh scene, as a new run of the program has it, after its first frame.</summary>
    public static Island Load(TextWriter output)
    {
        // Static state outside this object is set before Build, so the objects woken at the end of
        // Build find it in place.
        Engine.Reset();
        SaveData.current = new SaveData();
        InfoHolder.SetState(1);
        InfoHolder.SetLoading(false);
        InfoHolder.SetClick(false);
        var island = new Island(output);
        island.Build();
        // Tiles are looked for only after this frame. FindObjectsOfType(true) also returns
        // inactive objects, so the prefab tile has to be dropped by its parent's name.
        Engine.Frame();
        foreach (CubeInfoHolder tile in UnityEngine.Object.FindObjectsOfType<CubeInfoHolder>(true).Where(t => t.transform.parent.name != "Prefabs"))
        {
            // A tile at x 3.0001, z 6.9999 goes under key (3, 7). Two tiles that round to the same
            // key leave only the later one found.
            island.tiles[((int)Math.Round(tile.transform.position.x), (int)Math.Round(tile.transform.position.z))] = tile;
        }
        // Subscribed after PlayerMessages, so its panel already shows the message.
        ControlManager.current.onSendPlayerMessage += m => output.WriteLine("message: " + island.messages.transform.GetChild(0).GetComponent<Text>().text);
        return island;
    }

    /// <summary>
    /// Coordinates with no tile throw KeyNotFoundException. Run catches that exception, for example
    /// while printing a map.
    /// </summary>
    public CubeInfoHolder Tile(int x, int z) => tiles[(x, z)];

    // Objects are built inactive, their serialized values set, then woken in the order made.
    GameObject Make(string name, GameObject parent, bool active, params Type[] types)
    {
        // Only a RectTransform is handed to the constructor, so the object starts with it as its
        // transform. Every other type is added below, once the object has been made inactive.
        var go = new GameObject(name, types.Where(t => t == typeof(RectTransform)).ToArray());
        go.SetActive(false);
        if (parent != null)
        {
            // The child is placed at its parent's origin, wherever the parent sits.
            go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
        }
        foreach (Type t in types.Where(t => t != typeof(RectTransform)))
        {
            go.AddComponent(t);
        }
        loaded.Add((go, active));
        return go;
    }

    /// <summary>
    /// Values come in name and value pairs, so Set(c, "rows", 70) sets the field rows to 70. An int
    /// given for an enum field goes through Enum.ToObject. Lookup uses the component's runtime type
    /// and finds public and non-public instance fields. A name that matches no field leaves f null,
    /// so SetValue throws.
    /// </summary>
    static T Set<T>(T component, params object[] values) where T : Component
    {
        for (int i = 0; i < values.Length; i += 2)
        {
            FieldInfo f = component.GetType().GetField((string)values[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            f.SetValue(component, f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, values[i + 1]) : values[i + 1]);
        }
        return component;
    }

    /// <summary>
    /// Calls make for 0 to count - 1 in that order, so Many(3, i =&gt; i * 2) gives [0, 2, 4]. The
    /// order matters when make calls Make, because creation order is also the waking order.
    /// </summary>
    static T[] Many<T>(int count, Func<int, T> make) => Enumerable.Range(0, count).Select(make).ToArray();

    void Build()
    {
        Make("EventSystem", null, true, typeof(EventSystem));
        GameObject manager = Make("ControlManager", null, true, typeof(ControlManager), typeof(UIMoveController), typeof(AudioSource), typeof(AudioSource));
        control = manager.GetComponent<ControlManager>();
        sounds = manager.GetComponents<AudioSource>();

        GameObject canvas = Make("Canvas", null, true, typeof(RectTransform));
        GameObject hover = UiObject("HoverButton", canvas, true);
        GameObject textbox = UiObject("TextBox", canvas, true);
        Make("Text", textbox, true, typeof(RectTransform), typeof(Text));
        GameObject menu = UiObject("Menu", canvas, false);
        // Button i gets state i - 1: "menu" has -1, "water" 0, and so on up to "fence" with 5. The
        // buttons sit 100 apart along x, which puts "fence" at 600.
        string[] tools = { "menu", "water", "ground", "path", "building", "bridge", "fence" };
        for (int i = 0; i < tools.Length; i++)
        {
            Button(tools[i], canvas, i - 1, 0, false, hover, textbox).transform.localPosition = new Vector3(100 * i, 0, 0);
        }
        // The menu button's UIHover is given the Menu panel, which starts hidden.
        Set(ui["menu"].GetComponent<UIHover>(), "menuopen", menu);
        // Six windows, with only Window1 active at the start.
        GameObject[] windows = Many(6, i => UiObject("Window" + (i + 1), canvas, i == 0));
        // Window w gets subs[w] sub-buttons named after tool w + 1 with an index. Window 2, for
        // example, gets path0 to path4 with state 2, the same state as the "path" tool button.
        // Windows 0, 1 and 5 get none.
        int[] subs = { 0, 0, 5, 8, 5, 0 };
        for (int w = 0; w < windows.Length; w++)
        {
            if (subs[w] > 0)
            {
                // Each window that has sub-buttons gets one highlight object shared by all its
                // buttons. The top-level buttons share hover instead.
                GameObject highlight = UiObject("HoverButton", windows[w], true);
                for (int s = 0; s < subs[w]; s++)
                {
                    Button(tools[w + 1] + s, windows[w], w, s, true, highlight, textbox).transform.localPosition = new Vector3(60 * s, -100, 0);
                }
            }
        }
        messages = UiObject("PlayerMessages", canvas, true);
        messages.AddComponent<PlayerMessages>();
        // Load's message handler reads child 0 of messages, which is Text as long as Text is the
        // first child made here.
        GameObject[] texts = { Make("Text", messages, true, typeof(RectTransform), typeof(Text)), Make("Text2", messages, true, typeof(RectTransform), typeof(Text)), UiObject("Image", messages, true) };
        Set(messages.GetComponent<PlayerMessages>(), "textchild", texts, "mycolor", new Color(0.2f, 0.2f, 0.2f, 0.8f), "soncolor", Color.white);
        // Both prompts start hidden. Their confirm buttons call the ControlManager's SaveSetup and
        // LoadSetup and are listed in ui as "save" and "load".
        savePrompt = Prompt("save", canvas, control.SaveSetup);
        loadPrompt = Prompt("load", canvas, control.LoadSetup);
        bob = Make("bob", null, false);

        GameObject prefabs = Make("Prefabs", null, false);
        // The grid is given all nine cube meshes. ground[0] is its ground material and ground[1]
        // its sand material.
        Mesh[] cubes = Many(9, i => new Mesh { name = "cube" + i });
        ground = Many(5, i => new Material("ground" + i));
        Material sand = ground[1];
        // The tile template lives under Prefabs, which stays inactive. Its collider is 1 by 1 by
        // 1.5.
        GameObject tile = Make("Tile", prefabs, true, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(CubeInfoHolder));
        tile.layer = 11;
        tile.GetComponent<MeshFilter>().sharedMesh = cubes[0];
        tile.GetComponent<MeshRenderer>().sharedMaterial = ground[0];
        tile.GetComponent<BoxCollider>().size = new Vector3(1, 1, 1.5f);

        string[] names = { "house", "playerhouse", "structure2", "structure3", "structure4", "structure5", "structure6" };
        // Entry i here belongs to names[i] and building value i. The same array becomes the
        // building placer's widthvalues, so the three arrays have to stay in the same order.
        Vector2[] footprints = { new Vector2(2, 2), new Vector2(3, 2), new Vector2(2, 3), new Vector2(3, 3), new Vector2(2, 2), new Vector2(3, 2), new Vector2(4, 3) };
        GameObject[] buildings = Many(7, i => Building(names[i], prefabs, i, footprints[i]));
        string[] structureNames = { "incline", "bridge1", "bridge2", "bridge3" };
        GameObject[] structures = Many(4, i => Make(structureNames[i], prefabs, true, typeof(BridgeInclineCollisionControl), typeof(MeshCollider), typeof(BoxCollider)));
        foreach (GameObject s in structures)
        {
            // The incline gets value 3 and each bridge gets 2.
            Set(s.GetComponent<BridgeInclineCollisionControl>(), "value", s.name == "incline" ? 3 : 2);
            s.GetComponent<BoxCollider>().size = new Vector3(2, 2, 1);
            s.GetComponent<BoxCollider>().center = new Vector3(0, 0, 0.5f);
        }

        center = Make("Center", null, true);
        GameObject gridObject = Make("Grid", null, true, typeof(MakeGrid));
        grid = Set(gridObject.GetComponent<MakeGrid>(), "cube", tile, "rows", 70, "columns", 70, "chunksize", 8, "centerobject", center,
            "cubes", cubes, "waterfall", new[] { new Mesh { name = "waterfall" } }, "groundMat", ground[0], "sandMat", sand,
            "waterfallMat", new Material("waterfall"), "stencilMat", Many(4, i => new Material("stencil" + i)), "bob", bob);
        rig = Make("Rig", center, true, typeof(CameraMove));
        // The rig starts at exactly the pos1 and rot1 given to CameraMove here.
        Set(rig.GetComponent<CameraMove>(), "pos1", new Vector3(0, 8, -8), "rot1", new Vector3(45, 0, 0), "pos2", new Vector3(0, 12, -4), "rot2", new Vector3(70, 0, 0));
        rig.transform.localPosition = new Vector3(0, 8, -8);
        rig.transform.localEulerAngles = new Vector3(45, 0, 0);
        Make("Camera", rig, true, typeof(Camera));

        // Turned so that the placers' offsets put a building's footprint on the tiles at the cursor.
        cursor = Make("Cursor", null, true, typeof(CursorMove));
        cursor.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
        buildingPlacer = Placer("BuildingPlacer", typeof(BuildingPlacer), "buildings", buildings, footprints);
        // Widths for the incline (1 by 2) and for bridge1 to bridge3 (3, 4 and 5 by 1), in the
        // same order as structures.
        slopePlacer = Placer("SlopeInclinePlacer", typeof(SlopeInclinePlacer), "structures", structures,
            new[] { new Vector2(1, 2), new Vector2(3, 1), new Vector2(4, 1), new Vector2(5, 1) });
        Set(cursor.GetComponent<CursorMove>(), "buildingplacer", buildingPlacer, "slopeinclineplacer", slopePlacer);

        // Curve 0 is the click's bump and back, 1 the highlight's move, 2 the camera's ease.
        AnimationCurve[] curves = { new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)),
            new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)), new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)) };
        // The new texture is stored in pathtex inside this call, so this object and the
        // ControlManager hold the same texture.
        Set(control, "ac", curves, "sounds", sounds, "ground", ground,
            "pathtex", pathtex = new Texture2D(70, 70), "saveprompt", savePrompt, "loadprompt", loadPrompt, "bob", bob);
        Set(manager.GetComponent<UIMoveController>(), "windows", windows);

        // Objects are woken here in creation order, with their fields already set.
        foreach ((GameObject go, bool active) in loaded)
        {
            go.SetActive(active);
        }
    }

    GameObject UiObject(string name, GameObject parent, bool active)
    {
        GameObject go = Make(name, parent, active, typeof(RectTransform), typeof(Image));
        ((RectTransform)go.transform).sizeDelta = new Vector2(50, 50);
        return go;
    }

    GameObject Button(string name, GameObject parent, int state, int statestate, bool subbutton, GameObject hover, GameObject textbox)
    {
        GameObject button = UiObject(name, parent, true);
        GameObject icon = UiObject("Icon", button, true);
        // The UIHover's name field is given the same name that keys the button in ui.
        Set(button.AddComponent<UIHover>(), "icon", icon, "state", state, "statestate", statestate, "subbutton", subbutton,
            "hoverbutton", hover, "textbutton", textbox, "name", name);
        return ui[name] = button;
    }

    GameObject Prompt(string name, GameObject parent, Action confirm)
    {
        GameObject prompt = UiObject(name + "prompt", parent, false);
        GameObject button = UiObject(name, prompt, true);
        // The Unity Button runs confirm on click, and OkButton on the same object is handed the
        // whole prompt.
        button.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(confirm);
        Set(button.AddComponent<OkButton>(), "gobject", prompt);
        ui[name] = button;
        return prompt;
    }

    GameObject Building(string name, GameObject prefabs, int value, Vector2 footprint)
    {
        GameObject building = Make(name, prefabs, true, typeof(BuildingCollisionControl), typeof(BoxCollider), typeof(MeshCollider));
        building.layer = 8;
        // Footprint boxes in the building's turned frame: x runs to -x, y to +z, z up.
        var center = new Vector3(-footprint.x / 2, footprint.y / 2, 0.5f);
        // Both footprint children are made inactive.
        GameObject[] children = Many(2, i => Make(i == 0 ? "TileCollision" : "WaterCollision", building, false, typeof(BoxCollider)));
        foreach (GameObject child in children)
        {
            child.GetComponent<BoxCollider>().size = new Vector3(footprint.x, footprint.y, 1);
            child.GetComponent<BoxCollider>().center = center;
        }
        BoxCollider box = building.GetComponent<BoxCollider>();
        // The building's own box is two wider than the footprint, and both of its colliders start
        // disabled.
        box.size = new Vector3(footprint.x + 2, footprint.y, 1);
        box.center = center;
        box.enabled = false;
        building.GetComponent<MeshCollider>().enabled = false;
        Set(building.GetComponent<BuildingCollisionControl>(), "value", value, "offset", -1, "tilecollision", children[0], "watercollision", children[1]);
        return building;
    }

    GameObject Placer(string name, Type type, string prefabField, GameObject[] prefabs, Vector2[] footprints)
    {
        // As children of the cursor, the placers move with it. CursorMove's state handler shows
        // and hides them.
        GameObject placer = Make(name, cursor, true, typeof(MeshFilter), typeof(MeshRenderer), type);
        GameObject selected = Make("Selected", placer, true, typeof(SpriteRenderer));
        // One blank mesh is made per prefab, named after that prefab.
        Set(placer.GetComponent(type), "meshes", Many(prefabs.Length, i => new Mesh { name = prefabs[i].name }), prefabField, prefabs,
            "selected", selected, "widthvalues", footprints);
        return placer;
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>Runs one typed command; each runs at least one frame.</summary>
    public void Run(string line)
    {
        // Repeated spaces are dropped, so "  wait   3" becomes ["wait", "3"], and a blank line
        // does nothing.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
        {
            return;
        }
        try
        {
            switch (w[0])
            {
                // "key" takes two frames: one held and one after release. "hold A 5" takes six.
                case "key": Hold(Enum.Parse<KeyCode>(w[1]), 1); break;
                case "hold": Hold(Enum.Parse<KeyCode>(w[1]), int.Parse(w[2])); break;
                case "point": Point(int.Parse(w[1]), int.Parse(w[2])); break;
                // With no second word, the click uses button 0 at the current pointer.
                case "click": Drag(Input.mousePosition, w.Length > 1 ? int.Parse(w[1]) : 0, false); break;
                case "drag": Drag(new Vector3(int.Parse(w[1]), int.Parse(w[2])), w.Length > 3 ? int.Parse(w[3]) : 0, true); break;
                // Parsed with the invariant culture, so "0.5" is read the same everywhere. The
                // scroll is cleared at the end of the next frame.
                case "wheel": Input.SetScroll(float.Parse(w[1], CultureInfo.InvariantCulture)); Frames(1); break;
                case "ui": Click(ui[w[1]]); break;
                case "wait": Frames(int.Parse(w[1])); break;
                // The map is printed before the frame runs.
                case "map": output.Write(Map()); Frames(1); break;
                default: output.WriteLine("unknown command: " + line); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is KeyNotFoundException)
        {
            output.WriteLine("could not read: " + line);
        }
    }

    void Hold(KeyCode key, int frames)
    {
        // GetKeyDown is true in the first held frame and GetKeyUp in the frame after release.
        Input.SetKey(key, true);
        Frames(frames);
        Input.SetKey(key, false);
        Frames(1);
    }

    public void Point(float x, float z)
    {
        // Pointing at no UI object makes IsPointerOverGameObject false, so the scene below
        // receives the pointer. x and z become the screen x and y.
        EventSystem.current.Point(null);
        Input.SetMousePosition(new Vector3(x, z));
        Frames(1);
    }

    // Presses at the pointer; a drag stays a frame on the first tile, then walks a tile a frame.
    void Drag(Vector3 to, int button, bool walk)
    {
        // A walk from (0, 0) to (2, 1) steps diagonally to (1, 1) and then straight to (2, 1), one
        // frame a step. Release is followed by a frame so that GetMouseButtonUp is seen.
        Input.SetMouseButton(button, true);
        Frames(walk ? 2 : 1);
        while (walk && Input.mousePosition != to)
        {
            Vector3 at = Input.mousePosition;
            Input.SetMousePosition(new Vector3(at.x + Math.Sign(to.x - at.x), at.y + Math.Sign(to.y - at.y)));
            Frames(1);
        }
        Input.SetMouseButton(button, false);
        Frames(1);
    }

    /// <summary>Points at a UI object, clicks it and moves off it again.</summary>
    public void Click(GameObject target)
    {
        // Points first, so the enter event fires in the press frame. The event system sends the
        // click on the release frame to the pointed object, and pointing at null afterwards sends
        // the exit in the last frame.
        EventSystem.current.Point(target);
        Drag(Input.mousePosition, 0, false);
        EventSystem.current.Point(null);
        Frames(1);
    }

    /// <summary>The rows from high z to low z, then a line a placed building, bridge or incline.</summary>
    public string Map()
    {
        var map = new StringBuilder();
        // The first printed row is the highest z.
        for (int z = grid.GetHeight() - 1; z >= 0; z--)
        {
            for (int x = 0; x < grid.GetWidth(); x++)
            {
                CubeInfoHolder t = Tile(x, z);
                // Checked in order: a path prints 'a' + type - 1 (type 1 gives 'a', 3 gives 'c'),
                // then tile state 1 prints '~', then sand prints '.', and otherwise the height
                // prints as a digit (2 gives '2').
                map.Append(t.GetPathState() != 0 ? (char)('a' + grid.GetPathType(x, z) - 1) : t.GetState() == 1 ? '~' : grid.GetSand(x, z) ? '.' : (char)('0' + t.GetHeight()));
            }
            map.AppendLine();
        }
        // FindObjectsOfType without includeInactive skips inactive objects, so the templates under
        // Prefabs are not listed.
        foreach (Component placed in UnityEngine.Object.FindObjectsOfType<Component>().Where(c => c is BuildingCollisionControl || c is BridgeInclineCollisionControl))
        {
            Vector3 p = placed.transform.position;
            // Prints a clone as, for example, "house at 3 0 5.5", with up to three decimals and no
            // trailing zeros.
            map.AppendLine(placed.name.Replace("(Clone)", "") + " at " + string.Join(" ", new[] { p.x, p.y, p.z }.Select(v => v.ToString("0.###", CultureInfo.InvariantCulture))));
        }
        return map.ToString();
    }
}
