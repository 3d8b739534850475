/*
 * Places buildings at this object's position on left click and keeps them in a fixed table of
 * slots that is copied to and from the save data. The sub-state chosen in state 4 selects the
 * preview mesh, the footprint sprite and the prefab to place. Houses fill slots 0 to 9 and player
 * houses fill slots 10 to 17, while every other kind gets the single slot 16 plus its index.
 * Removal events count the houses down, saving writes positions in quarter units, and loading
 * destroys every slot and rebuilds from the save data.
 */
using UnityEngine;

public class BuildingPlacer : MonoBehaviour
{
	[SerializeField] private Mesh[] meshes;
	[SerializeField] private GameObject[] buildings;
	private int laststatestate;
	private MeshFilter mesh;
	private GameObject[] buildingholder;
	[SerializeField] private GameObject selected;
	private SpriteRenderer spr;
	[SerializeField] private Vector2[] widthvalues;
	private int state;
	private int houses;
	private int yourhouses;
	private int rebuildslot;
	private bool doublecheck;
	private Vector3 holdvect;
	private int holdstate;

	// Start is called before the first frame update
	void Start()
	{
		ControlManager.current.onBuildingRemove += OnBuildingRemove;
		ControlManager.current.onSaveEvent += OnSaveEvent;
		ControlManager.current.onLoadEvent += OnLoadEvent;
		// Slot count must match the save data index range.
		buildingholder = new GameObject[23];
		mesh = GetComponent<MeshFilter>();
		state = 0;
		ControlManager.current.onStateStateChange += StateStateChange;
		spr = selected.GetComponent<SpriteRenderer>();
		if (state < widthvalues.Length)
		{
			// The preview is shifted left by half the footprint width, rounded down, to centre it
			// on the cursor cell; a width of 5 gives -0.5 - 2 = -2.5.
			transform.localPosition = new Vector3(-0.5f - Mathf.Floor(widthvalues[state].x / 2), -0.5f, -0.5f);
		}
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Ids other than 0 and 1 leave both counts unchanged.
	/// </summary>
	private void OnBuildingRemove(int id)
	{
		if (id == 0)
		{
			houses--;
		}
		if (id == 1)
		{
			yourhouses--;
		}
	}
	/// <summary>
	/// Disabling writes the positions of filled slots, scaled by 4 and truncated, and leaves empty
	/// slots untouched; OnSaveEvent instead rounds and also clears the empty slots.
	/// </summary>
	private void OnDisable()
	{
		for (int i = 0; i < buildingholder.Length; i++)
		{
			if (buildingholder[i] != null)
			{
				if (SaveData.current.buildingdata[i] == null)
				{
					SaveData.current.buildingdata[i] = new BuildingData();
				}
				SaveData.current.buildingdata[i].x = (int)(buildingholder[i].transform.position.x * 4);
				SaveData.current.buildingdata[i].y = (int)(buildingholder[i].transform.position.y * 4);
				SaveData.current.buildingdata[i].z = (int)(buildingholder[i].transform.position.z * 4);
			}
		}
		gameObject.SetActive(false);
	}

	private void OnSaveEvent()
	{
		for (int i = 0; i < buildingholder.Length; i++)
		{
			if (buildingholder[i] != null)
			{
				if (SaveData.current.buildingdata[i] == null)
				{
					SaveData.current.buildingdata[i] = new BuildingData();
				}
				SaveData.current.buildingdata[i].x = Mathf.RoundToInt(buildingholder[i].transform.position.x * 4);
				SaveData.current.buildingdata[i].y = Mathf.RoundToInt(buildingholder[i].transform.position.y * 4);
				SaveData.current.buildingdata[i].z = Mathf.RoundToInt(buildingholder[i].transform.position.z * 4);
			}
			else
			{
				// Clearing empty slots keeps a removed building from coming back on load.
				SaveData.current.buildingdata[i] = null;
			}
		}
	}

	private void OnLoadEvent()
	{
		houses = 0;
		yourhouses = 0;
		for (int i = 0; i < buildingholder.Length; i++)
		{
			Destroy(buildingholder[i]);
		}
		for (int i = 0; i < buildingholder.Length; i++)
		{
			if (SaveData.current.buildingdata[i] != null)
			{
				if (i < 10)
				{
					// Dividing by 4.0f undoes the quarter-unit encoding used when saving, and y takes
					// back the sixteenth that placing puts a building below the cursor.
					buildingholder[i] = Instantiate(buildings[0], new Vector3(SaveData.current.buildingdata[i].x / 4.0f, SaveData.current.buildingdata[i].y / 4.0f - 0.0625f, SaveData.current.buildingdata[i].z / 4.0f), ReturnRotation());
					houses++;
				}
				else if (i < 18)
				{
					buildingholder[i] = Instantiate(buildings[1], new Vector3(SaveData.current.buildingdata[i].x / 4.0f, SaveData.current.buildingdata[i].y / 4.0f - 0.0625f, SaveData.current.buildingdata[i].z / 4.0f), ReturnRotation());
					yourhouses++;
				}
				else
				{
					// Slots 18 and up map back to prefabs by i - 16, so slot 18 loads
					// buildings[2]; this reverses the 16 + state index used when placing.
					buildingholder[i] = Instantiate(buildings[i - 16], new Vector3(SaveData.current.buildingdata[i].x / 4.0f, SaveData.current.buildingdata[i].y / 4.0f - 0.0625f, SaveData.current.buildingdata[i].z / 4.0f), ReturnRotation());
				}
			}
		}
	}

	private Quaternion ReturnRotation()
	{
		return Quaternion.Euler(new Vector3(-90, 0, 180));
	}
	private void StateStateChange()
	{
		// Only sub-state changes made in state 4 are taken; a sub-state at or past
		// widthvalues.Length clears the preview and stops placing.
		if (InfoHolder.GetState() == 4)
		{
			state = InfoHolder.GetStateState();
			if (state < widthvalues.Length)
			{
				mesh.mesh = meshes[state];
				// The sprite is the footprint times 0.32 and is offset by that size divided back
				// by 0.32: a 4 by 3 footprint gives a 1.28 by 0.96 sprite moved 2 left and 1.5 up.
				spr.size = widthvalues[state] * 0.32f;
				selected.transform.localPosition = new Vector3(-(spr.size.x / 2 / 0.32f), -1 + spr.size.y / 2 / 0.32f + 1, 0);
				transform.localPosition = new Vector3(0.5f - Mathf.Floor(widthvalues[state].x / 2), -0.5f, -0.5f);
			}
			else
			{
				mesh.mesh = null;
				spr.size = Vector2.zero;
			}
		}
	}
	// Update is called once per frame
	void Update()
	{
		// Rebuilding takes two frames. The first places the current kind at the cursor, and the
		// next restores the old structure at holdvect only if the new one has been destroyed by
		// then.
		if (rebuildslot > 0 && !doublecheck)
		{
			buildingholder[rebuildslot] = Instantiate(buildings[state], new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), ReturnRotation());
			doublecheck = true;
		}
		else if (rebuildslot > 0 && doublecheck)
		{
			if (buildingholder[rebuildslot] == null)
			{
				buildingholder[rebuildslot] = Instantiate(buildings[holdstate], holdvect, ReturnRotation());
			}
			rebuildslot = 0;
			doublecheck = false;
		}
		// Clicks over UI elements do not place anything.
		if (Input.GetMouseButtonDown(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
		{
			int index = 0;
			if (state == 0)
			{
				index = houses;
			}
			else if (state == 1)
			{
				index = 10 + yourhouses;
			}
			else
			{
				index = 16 + state;
			}
			if (state < widthvalues.Length)
			{
				if (state == 0 && houses < 10)
				{
					for (int i = 0; i < 10; i++)
					{
						if (buildingholder[i] == null)
						{
							buildingholder[i] = Instantiate(buildings[state], new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), ReturnRotation());
							break;
						}
					}
					houses++;
				}
				else if (state == 0 && houses >= 10)
				{
					ControlManager.current.SendPlayerMessage("you can only have 10 houses!");
				}
				if (state == 1 && yourhouses < 8)
				{
					for (int i = 0; i < 8; i++)
					{
						if (buildingholder[i + 10] == null)
						{
							buildingholder[i + 10] = Instantiate(buildings[state], new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), ReturnRotation());
							break;
						}
					}
					yourhouses++;
				}
				else if (state == 1 && yourhouses >= 8)
				{
					ControlManager.current.SendPlayerMessage("you can only have 8 player houses!");
				}
				if (state > 1)
				{
					// Placing an already-present structure moves it: destroy now, rebuild next
					// frame through rebuildslot so the placement checks don't hit the old one.
					if (buildingholder[index] != null)
					{
						holdvect = buildingholder[index].transform.position;
						holdstate = state;
						Destroy(buildingholder[index]);
						rebuildslot = index;
					}
					else
						buildingholder[index] = Instantiate(buildings[state], new Vector3(transform.position.x, transform.position.y - 0.0625f, transform.position.z), ReturnRotation());
				}
			}
		}
	}
}
