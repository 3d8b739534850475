/*
 * Builds a rows by columns field of cube objects, groups them under holder objects of chunksize by
 * chunksize cells, links each cube to its four neighbours and lowers a border band as sand. Each
 * frame LateUpdate moves the center object from input, turns its position into a chunk index and
 * keeps the 3 by 3 holders around it active by switching a row or column of holders on and off as
 * it crosses chunks. It also keeps per-cell path arrays that cubes read and write, and copies the
 * grid to and from SaveData.current when ControlManager raises save or load.
 */
using UnityEngine;
using System.Collections.Generic;


public class MakeGrid : MonoBehaviour
{
    [SerializeField]
    private GameObject cube;

    [SerializeField]
    private int rows;

    [SerializeField]
    private int columns;

    [SerializeField]
    private GameObject centerobject;

    [SerializeField]
    private int chunksize=8;

    Transform centerTransform;
    Vector2 offset;

    int currentPosx=0;
    int currentPosy=0;
    
    int cubeholdsizex;
    int cubeholdsizey;

    int savePosx;
    int savePosy;

    Vector3 dragmove;
    Vector3 dragpos;
    Vector3 dragOrigin;
    [SerializeField]
    private float dragSpeed = 0.4f;

    /// <summary>
    /// cubeArray is indexed [x, z] by world cell; cubeHolderArray by chunk index, the cell index
    /// divided by chunksize and rounded down.
    /// </summary>
    GameObject[,] cubeArray;
    GameObject[,] cubeHolderArray;

    /// <summary>
    /// Per-cell path values kept here rather than on the cubes; OnSaveEvent saves these arrays, not
    /// the cubes' own path state.
    /// </summary>
    private int[,] pathstate;
    private int[,] pathtype;

    private bool[,] sand;

    [SerializeField]
    private Mesh[] cubes;
    [SerializeField]
    private Mesh[] waterfall;
    [SerializeField]
    private Material groundMat;
    [SerializeField]
    private Material sandMat;
    [SerializeField]
    private Material waterfallMat;
    [SerializeField]
    private Material[] stencilMat;

    [SerializeField]
    private GameObject bob;

    /// <summary>
    /// Set in Awake, which Unity runs before any Start, so other scripts can reach this grid from
    /// their Start methods.
    /// </summary>
    public static MakeGrid current;

    void Start()
    {
        centerTransform = centerobject.transform;
        cubeArray = new GameObject[rows, columns];
        // Holder counts round up so a partial last chunk still gets a holder: 70 rows in chunks of
        // 8 give 8.75, so 9 holders, the last holding 6 rows.
        cubeholdsizex = Mathf.CeilToInt((float)rows/ chunksize);
        cubeholdsizey = Mathf.CeilToInt((float)columns / chunksize);
        pathstate = new int[rows, columns];
        pathtype = new int[rows, columns];
        sand = new bool[rows, columns];
        // ControlManager.current must already exist when this Start runs.
        ControlManager.current.onLoadEvent += OnLoadEvent;
        ControlManager.current.onSaveEvent += OnSaveEvent;
        //Go through the 2D matrix: make a new gameObject for every 8x8 chunk of objects, with the same position they'd have if they we're in that grid
        //then, set each cube object's parent to that gameObject
        cubeHolderArray = new GameObject[cubeholdsizex, cubeholdsizey];
        for (int i = 0; i < rows; i++){
            for (int j = 0; j < columns; j++)
            {
                pathstate[i, j] = 0;
                pathtype[i, j] = 0;

                // Chunk index of the cell: i = 17 with chunks of 8 gives p = 2.
                int p = Mathf.FloorToInt((float)i / chunksize);
                int q = Mathf.FloorToInt((float)j / chunksize);
                // Because i runs in the outer loop and j in the inner, a chunk's corner cell
                // (p*chunksize, q*chunksize) is the first of its cells visited, so the holder
                // exists before any of its cubes is parented to it.
                if ((i % chunksize==0)&&(j%chunksize==0))
                {
                    cubeHolderArray[p, q] = new GameObject(p + "," + q);
                    // Holder heights alternate 0 and 0.25 in a checkerboard, since (p+q)%2 is 0 or
                    // 1 and is divided by 4.
                    cubeHolderArray[p,q].transform.position=new Vector3(p*chunksize, ((p+q)%2)/4f ,q*chunksize);
                }

                // Cell (i, j) sits at world x = i, z = j, so a world position maps straight back
                // to array indexes.
                cubeArray[i, j] = Instantiate(cube, new Vector3(i, -0.75f, j),Quaternion.Euler(new Vector3(-90,0,180)));
                cubeArray[i, j].transform.parent = cubeHolderArray[p, q].transform;

                // The first and last columns lose their colliders; the last is also hidden.
                if ((j == 0) || (j == (columns - 1)))
                {
                    cubeArray[i, j].GetComponent<BoxCollider>().enabled = false;
                    if (j == columns - 1)
                    {
                        cubeArray[i, j].GetComponent<MeshRenderer>().enabled=false;
                    }
                }
                
                // Sand band: the first 10 and last 10 rows and the first 7 columns; with 70 rows
                // that is i below 10 or above 59. OnLoadEvent repeats this test to keep the 0.25
                // drop after it resets heights.
                if ((i < 10) || (i > rows - 11) || (j < 7))
                {
                    sand[i,j]=true;
                    cubeArray[i,j].GetComponent<Renderer>().sharedMaterial=sandMat;
                    cubeArray[i,j].transform.position+=Vector3.down*0.25f;
                }
                // The outermost 6 rows at each end, i below 6 or from rows - 6 up, are hidden and
                // lose their colliders, inside the sand band.
                if ((i < 6) || (i > rows - 7))
                {
                    //Make the cubeArrays at the ends of the field inert
                    cubeArray[i, j].GetComponent<BoxCollider>().enabled = false;
                    cubeArray[i, j].GetComponent<MeshRenderer>().enabled = false;
                }
                
            }
        }
        
        // x starts at the middle row and z at the middle column.
        centerTransform.position = new Vector3(Mathf.FloorToInt(rows/2), 0, Mathf.FloorToInt(columns / 2));
        //Each cube needs to know its neighbours; assign them their neighbours
        for (int i = 0; i < rows;i++){
            for (int j = 0; j < columns;j++){
                // Neighbours beyond the grid stay null: left and right step in i, below and above
                // in j; SetValues takes them in the order left, above, right, below.
                CubeInfoHolder cih=cubeArray[i,j].GetComponent<CubeInfoHolder>();
                GameObject left=null;
                GameObject right = null;
                GameObject above = null;
                GameObject below = null;
                if (i > 0)
                {
                    left = cubeArray[i - 1, j];
                }
                if (j > 0)
                {
                    below = cubeArray[i, j - 1];
                }
                if (i < rows - 1)
                {
                    right = cubeArray[i + 1, j];
                }
                if (j < columns - 1)
                {
                    above = cubeArray[i, j + 1];
                }

                cih.SetValues(left,above ,right ,below, 0, this);
            }
        }

        //Start the game off by giving the player 3x3 grids of cubes around him.
        for (int p=0;p<cubeholdsizex;p++){
            for (int q=0;q<cubeholdsizey;q++){
                // Every holder starts inactive; only the nine around the center are then turned
                // on.
                cubeHolderArray[p,q].SetActive(false);
            }
        }
        
        // Chunk index of the center: ceil(x / chunksize - 0.95) matches floor except that a
        // position less than 0.4 below a boundary, with chunks of 8, counts as the next chunk. x =
        // 35 gives ceil(3.425) = 4; x = 31.9 gives ceil(3.04) = 4 as well.
        currentPosx=Mathf.CeilToInt(centerTransform.position.x/chunksize- 0.95f);
        currentPosy=Mathf.CeilToInt(centerTransform.position.z/chunksize- 0.95f);
        // savePos holds the last handled chunk, so LateUpdate swaps holders only when the index
        // changes.
        savePosx = currentPosx;
        savePosy=currentPosy;
        Debug.Log(currentPosx+" "+currentPosy);
        //Make the cubes around the player visible
        cubeHolderArray[currentPosx,currentPosy ].SetActive(true);
        cubeHolderArray[currentPosx+1,currentPosy+1 ].SetActive(true);
        cubeHolderArray[currentPosx-1,currentPosy+1 ].SetActive(true);
        cubeHolderArray[currentPosx+1,currentPosy-1 ].SetActive(true);
        cubeHolderArray[currentPosx-1,currentPosy-1 ].SetActive(true);
        cubeHolderArray[currentPosx+1,currentPosy ].SetActive(true);
        cubeHolderArray[currentPosx-1,currentPosy ].SetActive(true);
        cubeHolderArray[currentPosx,currentPosy+1 ].SetActive(true);
        cubeHolderArray[currentPosx,currentPosy-1 ].SetActive(true);
        
    }
    void Awake()
    {
        current = this;
    }

    public bool GetSand(int x , int y){
        return sand[x,y];
    }

    void OnLoadEvent()
    {
        //When load event: make the info from the received Scriptable object
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                
                // A cell's save slot is i * columns + j, so rows * columns must not exceed the
                // 4900 slots of SaveData.cubedata; a null slot leaves that cube as Start built it.
                if (SaveData.current.cubedata[i * columns + j] != null)
                {
                    pathstate[i, j] = SaveData.current.cubedata[i * columns + j].pathstate;
                    pathtype[i, j] = SaveData.current.cubedata[i * columns + j].pathtype;
                    // Waterfall state is cleared first, then the saved values are pushed to the
                    // cube in this order.
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetWaterfallState(0);
                    // The tile keeps 1 for a path, as painting sets it, and 0 for none.
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetPathState(Mathf.Min(SaveData.current.cubedata[i * columns + j].pathtype, 1));
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetCorner(SaveData.current.cubedata[i * columns + j].watercorner);
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetPathCorner(SaveData.current.cubedata[i * columns + j].pathcorner);
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetState(SaveData.current.cubedata[i * columns + j].water);
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetHeight(SaveData.current.cubedata[i * columns + j].height);
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().SetCliffCorner(SaveData.current.cubedata[i * columns + j].cliffcorner);
                    // Records the full saved path type here, which GetPathType later reduces mod
                    // 16.
                    SetPathType(i, j, SaveData.current.cubedata[i * columns + j].pathtype);
                    // Saved height sets y in steps of 1.5 from -0.75: height 2 gives 2.25, or 2.0
                    // after the sand drop below.
                    cubeArray[i, j].transform.position=new Vector3(cubeArray[i, j].transform.position.x, -0.75f + 1.5f*SaveData.current.cubedata[i * columns + j].height, cubeArray[i, j].transform.position.z);
                    if ((i < 10) || (i > rows - 11) || (j < 7))
                    {
                    cubeArray[i,j].transform.position+=Vector3.down*0.25f;
                    }
                    
                }
            }
        }
        // Meshes and paths are rebuilt in a second pass, after every cube holds its loaded values,
        // and only off the outer ring, as i and j run from 1 to size - 2.
        for (int i = 1; i < rows - 1; i++)
        {
            for (int j = 1; j < columns - 1; j++)
            {
                if (SaveData.current.cubedata[i * columns + j] != null)
                {
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().CalculateMesh(5);
                    cubeArray[i, j].GetComponent<CubeInfoHolder>().CalculatePath(true);
                    // Uploads pixel changes in the shared terrain texture to the GPU; this runs
                    // once for each rebuilt cell.
                    InfoHolder.GetTexture().Apply();
                }
            }
            
        }
    }

    void OnSaveEvent()
    {
        //When saving event, use the boolean matrices (that all objects use as a reference) to save pathstates and pathtypes, and ask every object for his state, corner, path corner
        //You don't ask for paths to know their pathstate and type: objects whose states changed during loading (to correspond with loaded data) change it back.
        //Example: corner objects need to be smooth for determining the water corners of the object they're on to determine from across different objects, but they also have to be a path.
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                // Missing slots are created, so after a save each slot up to rows * columns holds
                // data.
                if (SaveData.current.cubedata[i * columns + j] == null)
                {
                    SaveData.current.cubedata[i * columns + j] = new CubeData();
                }
                // Path state and type come from this class's arrays, the rest from each cube's
                // CubeInfoHolder.
                SaveData.current.cubedata[i * columns + j].pathstate = pathstate[i, j];
                SaveData.current.cubedata[i * columns + j].pathtype = pathtype[i, j];
                SaveData.current.cubedata[i * columns + j].water = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetState();
                SaveData.current.cubedata[i * columns + j].watercorner = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetCorner();
                SaveData.current.cubedata[i * columns + j].pathcorner = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetPathCorner();
                SaveData.current.cubedata[i * columns + j].height = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetHeight();
                SaveData.current.cubedata[i * columns + j].cliffcorner = cubeArray[i, j].GetComponent<CubeInfoHolder>().GetCliffCorner();
            }
        }
    }

    /// <summary>
    /// Width is rows, along world x; height is columns, along world z.
    /// </summary>
    public int GetWidth()
    {
        return rows;
    }
    public int GetHeight()
    {
        return columns;
    }

    public Mesh GetCube(int i)
    {
        return cubes[i];
    }

    public Mesh GetWaterfall(int i)
    {
        return waterfall[i];
    }
    
    public Material GetGroundMat()
    {
        return groundMat;
    }

    public Material GetSandMat(){
        return sandMat;
    }

    public Material GetWaterfallMat()
    {
        return waterfallMat;
    }

    public Material GetStencilMat(int i){
        return stencilMat[i];
    }
    /// <summary>
    /// Lookup from 47 key values to the indexes 1 to 47, read through GetDict.
    /// </summary>
    Dictionary<int, int> directdict = new Dictionary<int, int>{
        {2,1},
        {8,2},
        {10,3},
        {11,4},
        {16,5},
        {18,6},
        {22,7},
        {24,8},
        {26,9},
        {27,10},
        {30,11},
        {31,12},
        {64,13},
        {66,14},
        {72,15},
        {74,16},
        {75,17},
        {80,18},
        {82,19},
        {86,20},
        {88,21},
        {90,22},
        {91,23},
        {94,24},
        {95,25},
        {104,26},
        {106,27},
        {107,28},
        {120,29},
        {122,30},
        {123,31},
        {126,32},
        {127,33},
        {208,34},
        {210,35},
        {214,36},
        {216,37},
        {218,38},
        {219,39},
        {222,40},
        {223,41},
        {248,42},
        {250,43},
        {251,44},
        {254,45},
        {255,46},
        {0,47}
    };

    void Update()
    {
        
    }

    //Functions used by CubeInfoHolders to determine whether they are a path objects handle their corners way differently than normal objects
    public void SetPathState(int i, int j, int val)
    {
        pathstate[i, j] = val;
    }
    public void SetPathType(int i, int j, int val)
    {
        pathtype[i, j] = val;
    }

    /// <summary>
    /// TryGetValue leaves p at 0 when the key is absent, so a missing key returns 0, while key 0
    /// itself returns 47.
    /// </summary>
    public int GetDict(int i){
        int p=0;
        directdict.TryGetValue(i, out p);
        return p;
    }

    public int GetPathState(int i, int j)
    {
        return pathstate[i, j];
    }
    public int GetPathType(int i, int j)
    {
        // Only the remainder mod 16 is returned: a stored 18 reads as 2 here and as 18 from
        // GetPathTypeActual.
        return pathtype[i, j]%16;
    }

    public int GetPathTypeActual(int i, int j){
        return pathtype[i,j];
    }


    void LateUpdate()
    {
        // Axis input moves the center 10 units a second in its own local space, since Translate
        // defaults to Space.Self.
        var x = Input.GetAxis("Horizontal");
        var y = Input.GetAxis("Vertical");
        centerTransform.Translate(new Vector3(x * 10 * Time.deltaTime, 0, y * 10 * Time.deltaTime));
        // The center is held within x 2 to width - 2 and z -1 to height + 1, so on z it may sit
        // one unit past the grid.
        if (centerTransform.position.x<2){
            centerTransform.position=new Vector3(2,centerTransform.position.y,centerTransform.position.z);
        }
        if (centerTransform.position.x>GetWidth()-2){
            centerTransform.position=new Vector3(GetWidth()-2,centerTransform.position.y,centerTransform.position.z);
        }
        if (centerTransform.position.z<-1){
            centerTransform.position=new Vector3(centerTransform.position.x,centerTransform.position.y,-1);
        }
        if (centerTransform.position.z>GetHeight()+1){
            centerTransform.position=new Vector3(centerTransform.position.x,centerTransform.position.y,GetHeight()+1);
        }
        //Enable cubes around the player's camera center. You only make parent gameobjects active, but their state is saved seperately (cubeHolderArray[currentposx, currentposy] != cube.activeSelf)
        if ((x != 0) || (y != 0) || (Input.GetMouseButtonDown(1))||(dragmove.magnitude>0.1f))
        {
            // Clamped to the last holder, so the indexes not wrapped in Min below stay in range.
            currentPosx = Mathf.Clamp(Mathf.CeilToInt(centerTransform.position.x / chunksize-0.95f),0, cubeholdsizex-1);
            // The clamped index never leaves 0 to cubeholdsizey - 1, however far the center goes
            // past the grid on z.
            currentPosy = Mathf.Clamp(Mathf.CeilToInt(centerTransform.position.z / chunksize - 0.95f),0, cubeholdsizey-1);
            // Moving to lower x: the column of three holders at currentPosx - 1 comes on and the
            // column at currentPosx + 2, two behind, goes off.
            if (currentPosx < savePosx)
            {
                cubeHolderArray[Mathf.Max(currentPosx - 1, 0), Mathf.Min(currentPosy + 1, cubeholdsizey-1)].SetActive(true);
                cubeHolderArray[Mathf.Max(currentPosx - 1, 0), currentPosy].SetActive(true);
                cubeHolderArray[Mathf.Max(currentPosx - 1, 0), Mathf.Max(currentPosy - 1, 0)].SetActive(true);
                // Skipped near the far edge, where currentPosx + 2 would be past the last holder:
                // with 9 holders, index 7 would need holder 9.
                if (currentPosx < cubeholdsizex-2)
                {
                    cubeHolderArray[Mathf.Min(currentPosx + 2, cubeholdsizex-1), Mathf.Min(currentPosy + 1, cubeholdsizey-1)].SetActive(false);
                    cubeHolderArray[Mathf.Min(currentPosx + 2, cubeholdsizex-1), currentPosy].SetActive(false);
                    cubeHolderArray[Mathf.Min(currentPosx + 2, cubeholdsizex-1), Mathf.Max(currentPosy - 1, 0)].SetActive(false);
                }
                savePosx = currentPosx;
                // bob is hidden on reaching chunk column 9 going down in x and may appear on
                // reaching 10 going up.
                if (currentPosx == 9)
                {
                    bob.SetActive(false);
                }
            }
            else if (currentPosx > savePosx)
            {
                // From index 2 up, currentPosx - 2 is a real holder behind the move.
                if (currentPosx > 1)
                {
                    cubeHolderArray[Mathf.Max(currentPosx - 2, 0), Mathf.Min(currentPosy + 1, cubeholdsizey-1)].SetActive(false);
                    cubeHolderArray[Mathf.Max(currentPosx - 2, 0), currentPosy].SetActive(false);
                    cubeHolderArray[Mathf.Max(currentPosx - 2, 0), Mathf.Max(currentPosy - 1, 0)].SetActive(false);
                    // Random.Range with ints excludes the maximum, so this is a 2 in 1000 chance
                    // per such crossing.
                    if (currentPosx == 10 && Random.Range(0, 1000) < 2)
                    {
                        bob.SetActive(true);
                    }
                }
                cubeHolderArray[Mathf.Min(currentPosx + 1, cubeholdsizex-1), Mathf.Min(currentPosy + 1,cubeholdsizey-1)].SetActive(true);
                cubeHolderArray[Mathf.Min(currentPosx + 1, cubeholdsizex-1), currentPosy].SetActive(true);
                cubeHolderArray[Mathf.Min(currentPosx + 1, cubeholdsizex-1), Mathf.Max(currentPosy - 1, 0)].SetActive(true);

                savePosx = currentPosx;
            }

            

            // The z axis is handled the same way after x, using the x index just updated, so a
            // diagonal step swaps a column and a row in one frame.
            if (currentPosy < savePosy)
            {
                cubeHolderArray[Mathf.Min(currentPosx + 1,cubeholdsizex-1), Mathf.Max(currentPosy - 1, 0)].SetActive(true);
                cubeHolderArray[(currentPosx), Mathf.Max(currentPosy - 1, 0)].SetActive(true);
                cubeHolderArray[Mathf.Max(currentPosx - 1, 0), Mathf.Max(currentPosy - 1, 0)].SetActive(true);
                if (currentPosy < cubeholdsizey-2)
                {
                    cubeHolderArray[Mathf.Min(currentPosx + 1, cubeholdsizex-1), Mathf.Min(currentPosy + 2, cubeholdsizey-1)].SetActive(false);
                    cubeHolderArray[(currentPosx), Mathf.Min(currentPosy + 2, cubeholdsizey-1)].SetActive(false);
                    cubeHolderArray[Mathf.Max(currentPosx - 1, 0), Mathf.Min(currentPosy + 2, cubeholdsizey-1)].SetActive(false);
                }
                savePosy = currentPosy;
            }
            else if (currentPosy > savePosy)
            {
                // From index 2 up, currentPosy - 2 is a real holder behind the move.
                if (currentPosy > 1)
                {
                    cubeHolderArray[Mathf.Min(currentPosx + 1, cubeholdsizex-1), Mathf.Max(currentPosy - 2, 0)].SetActive(false);
                    cubeHolderArray[(currentPosx), Mathf.Max(currentPosy - 2, 0)].SetActive(false);
                    cubeHolderArray[Mathf.Max(currentPosx - 1, 0), Mathf.Max(currentPosy - 2, 0)].SetActive(false);
                }
                cubeHolderArray[Mathf.Min(currentPosx + 1, cubeholdsizex-1), Mathf.Min(currentPosy + 1, cubeholdsizey-1)].SetActive(true);
                cubeHolderArray[(currentPosx), Mathf.Min(currentPosy + 1, cubeholdsizey-1)].SetActive(true);
                cubeHolderArray[Mathf.Max(currentPosx - 1, 0), Mathf.Min(currentPosy + 1, cubeholdsizey-1)].SetActive(true);

                savePosy = currentPosy;
            }
        }
    }
}
