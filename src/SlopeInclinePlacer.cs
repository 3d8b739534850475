/*
 * Drives a placement preview for inclines and bridges, turns it with Q and E, and on left click
 * spawns the chosen structure at the preview's pose. It keeps up to eight of each kind in fixed
 * slots. StateStateChange runs when ControlManager reports a sub-selection change; it picks the
 * preview mesh, the footprint and the positions each turn step uses, and Update reads keys and
 * clicks against those values. Each slot's turn and bridge length sit in parallel arrays. The save
 * and load handlers convert between the slots and SaveData.current's bridge and incline arrays,
 * storing coordinates as integers in quarter units.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SlopeInclinePlacer : MonoBehaviour
{
    [SerializeField]
    Mesh[] meshes;
    [SerializeField]
    GameObject[] structures;

    int laststatestate;
    MeshFilter mesh;
    /// <summary>
    /// Each holder has eight slots, and a null entry is a free slot. The slot index is also the
    /// index into SaveData.current's matching array.
    /// </summary>
    GameObject[] inclineholder;
    GameObject[] bridgeholder;
    [SerializeField]private GameObject selected;
    SpriteRenderer spr;
    /// <summary>
    /// Footprint per sub-state. The parity of its x decides the half-unit offset of the preview. A
    /// state equal to its length shows no preview and places nothing.
    /// </summary>
    [SerializeField]Vector2[] widthvalues;
    /// <summary>
    /// Sub-state 0 is an incline. States 1 to 3 are bridges whose prefab is structures[state] and
    /// whose saved length is state - 1.
    /// </summary>
    int state;
    int bridges;
    int inclines;
    /// <summary>
    /// Turn in 45-degree steps, kept in 0..7. Inclines only ever hold even values.
    /// </summary>
    int rotation;
    /// <summary>
    /// Indices 0-7 hold each bridge slot's turn, and 8-15 hold each incline slot's turn.
    /// </summary>
    int[] rotations;
    int[] lengths;
    /// <summary>
    /// moveforward is the preview position for turns 0 and 4, and moveback for turns 2 and 6. The
    /// four diag fields serve turns 1, 3, 5 and 7.
    /// </summary>
    Vector3 moveforward;
    Vector3 moveback;
    Vector3 movediag1;
    Vector3 movediag2;
    Vector3 movediag3;
    Vector3 movediag4;
    /// <summary>
    /// How much narrower along x the preview is on a diagonal turn.
    /// </summary>
    float diagscale;
    bool load;
    // Start is called before the first frame update
    void Start()
    {
        // Delegates still reach this component while its object is inactive. Loads, saves and
        // sub-state changes are therefore handled even when the preview is hidden.
        ControlManager.current.onBuildingRemove += OnBuildingRemove;
        ControlManager.current.onSaveEvent += OnSaveEvent;
        ControlManager.current.onLoadEvent += OnLoadEvent;

        // These arrays must exist before the SetActive(false) below, because deactivating runs
        // OnDisable, which reads the holders.
        inclineholder = new GameObject[8];
        bridgeholder = new GameObject[8];
        rotations = new int[16];
        lengths = new int[8];
        mesh = GetComponent<MeshFilter>();
        state = 0;
        ControlManager.current.onStateStateChange += StateStateChange;
        spr = selected.GetComponent<SpriteRenderer>();
        if (state < widthvalues.Length)
        {
            // (x % 2) / 2 is 0.5 for odd widths and 0 for even ones. A width of 3 puts the preview
            // at x = 0, and a width of 2 at x = 0.5.
            transform.localPosition = new Vector3(0.5f - widthvalues[state].x % 2 / 2, 0.5f, -0.5f);
            selected.transform.localPosition = new Vector3(0, 0, 0);
        }
        rotation = 0;
        gameObject.SetActive(false); //preload
    }

    /// <summary>
    /// Id 2 lowers the bridge count and id 3 the incline count, so placing is allowed again. The
    /// slot frees itself once its object is destroyed, because Unity compares destroyed objects
    /// equal to null.
    /// </summary>
    private void OnBuildingRemove(int id)
    {
        if (id == 2)
        {
            bridges--;
        }
        else if (id == 3)
        {
            inclines--;
        }
    }

    /// <summary>
    /// Writes each filled slot into SaveData.current, creating the entry if needed. Bridges get
    /// type 1 and inclines type 0. Unlike OnSaveEvent, it truncates the scaled coordinates with a
    /// cast and leaves entries for empty slots unchanged.
    /// </summary>
    void OnDisable()
    {
        //save when state changes
        for (int x = 0; x < 8; x++)
        {
            if (bridgeholder[x] != null)
            {
                if(SaveData.current.bridgedata[x] == null)
                {
                    SaveData.current.bridgedata[x] = new BridgeData();
                }


                SaveData.current.bridgedata[x].x = (int)(bridgeholder[x].transform.position.x * 4f);
                SaveData.current.bridgedata[x].y = (int)(bridgeholder[x].transform.position.y * 4f);
                SaveData.current.bridgedata[x].z = (int)(bridgeholder[x].transform.position.z * 4f);
                SaveData.current.bridgedata[x].rotation = rotations[x];
                SaveData.current.bridgedata[x].type = 1;
                SaveData.current.bridgedata[x].length = lengths[x];
            }
            if (inclineholder[x] != null)
            {
                if (SaveData.current.inclinedata[x] == null)
                {
                    SaveData.current.inclinedata[x] = new InclineData();
                }

                SaveData.current.inclinedata[x].x = (int)(inclineholder[x].transform.position.x * 4f);
                SaveData.current.inclinedata[x].y = (int)(inclineholder[x].transform.position.y * 4f);
                SaveData.current.inclinedata[x].z = (int)(inclineholder[x].transform.position.z * 4f);
                SaveData.current.inclinedata[x].rotation = rotations[x + 8];
                SaveData.current.inclinedata[x].type = 0;
            }
        }
    }
    /// <summary>
    /// Mirrors the slots into SaveData.current exactly, clearing the entries of empty slots.
    /// Positions are stored times four and rounded. For example, a structure placed with the
    /// preview at y = 0.5 sits at 0.4375 and is saved as RoundToInt(1.75) = 2.
    /// </summary>
    void OnSaveEvent()
    {
        for (int x = 0; x < 8; x++)
        {
            if (bridgeholder[x] != null)
            {
                if (SaveData.current.bridgedata[x] == null)
                {
                    SaveData.current.bridgedata[x] = new BridgeData();
                }


                SaveData.current.bridgedata[x].x = Mathf.RoundToInt(bridgeholder[x].transform.position.x * 4f);
                SaveData.current.bridgedata[x].y = Mathf.RoundToInt(bridgeholder[x].transform.position.y * 4f);
                SaveData.current.bridgedata[x].z = Mathf.RoundToInt(bridgeholder[x].transform.position.z * 4f);
                SaveData.current.bridgedata[x].rotation = rotations[x];
                SaveData.current.bridgedata[x].type = 1;
                SaveData.current.bridgedata[x].length = lengths[x];
            }
            else
            {
                SaveData.current.bridgedata[x] = null;
            }
            if (inclineholder[x] != null)
            {
                if (SaveData.current.inclinedata[x] == null)
                {
                    SaveData.current.inclinedata[x] = new InclineData();
                }

                SaveData.current.inclinedata[x].x = Mathf.RoundToInt(inclineholder[x].transform.position.x * 4f);
                SaveData.current.inclinedata[x].y = Mathf.RoundToInt(inclineholder[x].transform.position.y * 4f);
                SaveData.current.inclinedata[x].z = Mathf.RoundToInt(inclineholder[x].transform.position.z * 4f);
                SaveData.current.inclinedata[x].rotation = rotations[x + 8];
                SaveData.current.inclinedata[x].type = 0;
            }
            else
            {
                SaveData.current.inclinedata[x] = null;
            }
        }
    }

    /// <summary>
    /// Destroys every placed structure, then rebuilds the slots, turns, lengths and both counters
    /// from SaveData.current. Afterwards each counter equals the number of its filled slots. A
    /// saved y of 2 gives 2 * 0.25 - 0.0625 = 0.4375, the same height the structure had when
    /// placed.
    /// </summary>
    void OnLoadEvent()
    {
        bridges = 0;
        inclines = 0;
        for (int x = 0; x < 8; x++)
        {
            Destroy(bridgeholder[x]);
            Destroy(inclineholder[x]);
        }
       
        load = true;
        // y takes back the sixteenth that placing puts a structure below the cursor.
        for (int x = 0; x < 8; x++)
        {
            rotations[x] = 0;
            rotations[x + 8] = 0;
            lengths[x] = 0;
            if (SaveData.current.bridgedata[x] != null)
            {

                // structures[length + 1] is the same prefab that placing used, since placing
                // stores length as state - 1 and spawns structures[state].
                bridgeholder[x] = Instantiate(structures[SaveData.current.bridgedata[x].length + 1], new Vector3(SaveData.current.bridgedata[x].x * 0.25f, SaveData.current.bridgedata[x].y * 0.25f - 0.0625f, SaveData.current.bridgedata[x].z * 0.25f), ReturnRotation(SaveData.current.bridgedata[x].rotation));
                // Each structure starts from the base orientation from ReturnRotation. It then
                // turns 45 degrees about its local forward axis per saved step.
                bridgeholder[x].transform.Rotate(Vector3.forward * 45f * (SaveData.current.bridgedata[x].rotation));
                // The placer's scale for that turn and length, as Update sets it: 0.13 narrower when
                // straight, and on a diagonal 0.1 narrower for the longest bridge only.
                bridgeholder[x].transform.localScale = Vector3.one - Vector3.forward / 3f - Vector3.right * (SaveData.current.bridgedata[x].rotation % 2 == 0 ? 0.13f : (SaveData.current.bridgedata[x].length == 2 ? 0.1f : 0f));
                bridges++;
                rotations[x] = SaveData.current.bridgedata[x].rotation;
                lengths[x] = SaveData.current.bridgedata[x].length;

            }

            if (SaveData.current.inclinedata[x] != null)
            {
                // Inclines always use structures[0], store no length and keep the prefab's scale.
                inclineholder[x] = Instantiate(structures[0], new Vector3(SaveData.current.inclinedata[x].x * 0.25f, SaveData.current.inclinedata[x].y * 0.25f - 0.0625f, SaveData.current.inclinedata[x].z * 0.25f), ReturnRotation(SaveData.current.inclinedata[x].rotation));
                inclineholder[x].transform.Rotate(Vector3.forward * 45f * (SaveData.current.inclinedata[x].rotation));
                inclines++;
                rotations[x + 8] = SaveData.current.inclinedata[x].rotation;
            }
        }
    }
    Quaternion ReturnRotation(int i)
    {
        return Quaternion.Euler(new Vector3(-90f, 0f, 180f));
    }
    /// <summary>
    /// Acts only while the main state is 5, the value UIHover's bridgeincline button sets. Each
    /// change resets the turn to 0 and the transform to its unturned pose, keeping the counter and
    /// the transform in step.
    /// </summary>
    void StateStateChange()
    {
        if (InfoHolder.GetState() == 5)
        {
            state = InfoHolder.GetStateState();
            if (state < widthvalues.Length)
            {
                transform.localRotation = Quaternion.Euler(new Vector3(180f, 0f, 180f));
                mesh.mesh = meshes[state];
                spr.size = widthvalues[state] * 0.32f;
                selected.transform.localPosition = new Vector3(0, 0, 0);
                transform.localPosition = new Vector3(0.5f - widthvalues[state].x % 2 / 2, 0.5f, -0.5f);
                rotation = 0;
                if (state == 0)
                {
                    // Inclines keep full width. Bridges below are 0.13 narrower along x while
                    // straight.
                    transform.localScale = Vector3.one - Vector3.forward/3f;
                    moveforward = transform.localPosition;
                    moveback = transform.localPosition + Vector3.up;
                    
                }
                else
                {
                    transform.localScale = Vector3.one - Vector3.forward / 3f - Vector3.right * 0.13f;
                    moveforward = transform.localPosition;
                    // For odd widths, moveback adds half a unit along x and y. With a width of 3,
                    // moveforward has x = 0 and moveback is offset by (0.5, 0.5, 0). For even
                    // widths, moveback equals moveforward.
                    moveback = transform.localPosition + (Vector3.up + Vector3.right) * (widthvalues[state].x % 2) / 2;
                    if (state == 1)
                    {
                        movediag1 = Vector3.zero + Vector3.right * 0.75f + Vector3.up * 0.25f + Vector3.back * 0.5f;
                        movediag2 = Vector3.zero + Vector3.right * 0.75f + Vector3.up * 0.75f + Vector3.back * 0.5f;
                        movediag3 = Vector3.zero + Vector3.right * 0.25f + Vector3.up * 0.75f + Vector3.back * 0.5f;
                        movediag4 = Vector3.zero + Vector3.right * 0.25f + Vector3.up * 0.25f + Vector3.back * 0.5f;
                        diagscale = 0f;
                    }
                    else if(state == 2)
                    {
                        movediag1 = Vector3.zero + Vector3.right * 0.5f + Vector3.up * 0.5f + Vector3.back * 0.5f;
                        movediag2 = Vector3.zero + Vector3.right * 0.5f + Vector3.up * 0.5f + Vector3.back * 0.5f;
                        movediag3 = Vector3.zero + Vector3.right * 0.5f + Vector3.up * 0.5f + Vector3.back * 0.5f;
                        movediag4 = Vector3.zero + Vector3.right * 0.5f + Vector3.up * 0.5f + Vector3.back * 0.5f;
                        diagscale = 0f;
                    }
                    else if (state == 3)
                    {
                        movediag1 = Vector3.zero + Vector3.right * 0.75f + Vector3.up * 0.25f + Vector3.back * 0.5f;
                        movediag2 = Vector3.zero + Vector3.right * 0.75f + Vector3.up * 0.75f + Vector3.back * 0.5f;
                        movediag3 = Vector3.zero + Vector3.right * 0.25f + Vector3.up * 0.75f + Vector3.back * 0.5f;
                        movediag4 = Vector3.zero + Vector3.right * 0.25f + Vector3.up * 0.25f + Vector3.back * 0.5f;
                        diagscale = 0.1f;
                    }
                }
            }
            else
            {
                // A sub-state past the footprint table hides the preview by clearing the mesh and
                // the sprite.
                mesh.mesh = null;
                spr.size = Vector2.zero;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // E turns the preview forward, 90 degrees (two steps) for inclines and 45 degrees (one
        // step) for bridges.
        if (Input.GetKeyDown(KeyCode.E))
        {
            if (state == 0)
            {
                transform.Rotate(Vector3.forward * 90f);
                rotation += 2;
                // rotation / 2 % 2 is 0 for turns 0 and 4 and 1 for turns 2 and 6, which selects
                // between the two straight positions.
                if (rotation / 2 % 2 == 0)
                {
                    transform.localPosition = moveforward;
                }
                else
                {
                    transform.localPosition = moveback;
                }

            }
            else
            {
                transform.Rotate(Vector3.forward * 45f);
                rotation += 1;
                if (rotation % 2 == 0)
                {
                    transform.localScale = Vector3.one - Vector3.forward / 3f - Vector3.right * 0.13f;
                    transform.localPosition = moveback;
                    if (rotation/2 % 2 == 0)
                    {
                        transform.localPosition = moveforward;
                    }
                }
                else
                {

                    // Odd turns 1, 3, 5 and 7 map to movediag1 through movediag4.
                    if (rotation == 1)
                    {
                        transform.localPosition = movediag1;
                    }
                    else if (rotation == 3)
                    {
                        transform.localPosition = movediag2;
                    }
                    else if (rotation == 5)
                    {
                        transform.localPosition = movediag3;
                    }
                    else
                    {
                        transform.localPosition = movediag4;
                    }
                    transform.localScale = Vector3.one - Vector3.forward / 3f - Vector3.right * diagscale;
                }
            }
            // The wrap happens after the pose is chosen. For a bridge at 7, E gives 8, which is
            // even and has 8 / 2 % 2 == 0, so moveforward is used, just as for 0.
            if (rotation > 7)
            {
                rotation -= 8;
            }
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            if (state == 0)
            {
                transform.Rotate(Vector3.back * 90f);
                rotation += -2;
                if (rotation / 2 % 2 == 0)
                {
                    transform.localPosition = moveforward;
                }
                else
                {
                    transform.localPosition = moveback;
                }

            }
            else
            {
                transform.Rotate(Vector3.back * 45f);
                rotation += -1;
                if (rotation % 2 == 0)
                {
                    transform.localScale = Vector3.one - Vector3.forward / 3f - Vector3.right * 0.13f;
                    transform.localPosition = moveback;
                    if (rotation / 2 % 2 == 0)
                    {
                        transform.localPosition = moveforward;
                    }
                }
                else
                {
                    if (rotation == 1)
                    {
                        transform.localPosition = movediag1;
                    }
                    else if (rotation == 3)
                    {
                        transform.localPosition = movediag2;
                    }
                    else if (rotation == 5)
                    {
                        transform.localPosition = movediag3;
                    }
                    else
                    {
                        transform.localPosition = movediag4;
                    }
                    transform.localScale = Vector3.one - Vector3.forward / 3f - Vector3.right * diagscale;
                }
            }
            // Q can briefly reach -1 or -2 before this wrap. C# remainders keep the sign, so -1 %
            // 2 is -1 and falls to movediag4, like turn 7. Likewise -2 / 2 % 2 is -1, which
            // selects moveback, like turn 6.
            if (rotation < 0)
            {
                rotation += 8;
            }
        }
        // Clicks over UI are ignored. Otherwise the structure goes into the first free slot at the
        // preview's position, lowered by a sixteenth, and the matching counter rises.
        if (Input.GetMouseButtonDown(0))
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                if (state == 0 && inclines < 8)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        if (inclineholder[x] == null)
                        {
                            inclineholder[x] = Instantiate(structures[state], new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), transform.rotation);
                            rotations[x + 8] = rotation;
                            break;
                        }
                    }
                    inclines++;
                }
                else if (state != widthvalues.Length && state != 0 && bridges < 8)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        if (bridgeholder[x] == null)
                        {
                            lengths[x] = state - 1;
                            rotations[x] = rotation;
                            bridgeholder[x] = Instantiate(structures[state], new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), transform.rotation);
                            // A bridge copies the preview's current scale, which carries the
                            // straight or diagonal width.
                            bridgeholder[x].transform.localScale = transform.localScale;

                            break;
                        }
                    }
                    bridges++;
                }
                else if (state == 0 && inclines >= 8)
                {
                    ControlManager.current.SendPlayerMessage("you can only have 8 inclines!");
                }
                else if (state > 0 && state != widthvalues.Length && bridges >= 8)
                {
                    ControlManager.current.SendPlayerMessage("you can only have 8 bridges!");
                }
            }
        }
    }


}
