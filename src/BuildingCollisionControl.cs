/*
 * Checks a newly placed building's footprint and, if the spot fails, tells the player and destroys
 * it. Afterwards it switches its own colliders and helper collision objects with the global state.
 * Unless a load is under way, Awake casts rays straight down over a grid of cells. A house-layer
 * hit, a tile at a different height from the first cell, or a tile whose state is not 0 refuses
 * the spot. In state 4 the building is removed by a left click under sub-state 7 or by any right
 * click.
 */
using UnityEngine;

public class BuildingCollisionControl : MonoBehaviour
{
	[SerializeField] private GameObject tilecollision;
	[SerializeField] private GameObject watercollision;
	private MeshCollider mc;
	private BoxCollider bc;
	private int statestate;
	private int state;
	[SerializeField] private int value;
	private int width;
	private int height;
	[SerializeField] private int offset;

	// Start is called before the first frame update
	void Start()
	{
		ControlManager.current.onStateChange += StateChange;
		ControlManager.current.onStateStateChange += StateStateChange;
	}
	private void Awake()
	{
		mc = GetComponent<MeshCollider>();
		bc = GetComponent<BoxCollider>();
		// The footprint comes from the box collider, truncated: a box 6 by 3 checks 4 columns and
		// 3 rows, or 2 rows when value is 2.
		width = (int)bc.size.x - 2;
		height = (int)bc.size.y;
		if (value == 2)
			height--;
		if (!InfoHolder.GetLoading())
		{
			float newvectx = transform.position.x;
			float newvecty = transform.position.y;
			float newvectz = transform.position.z;
			RaycastHit hit;
			int refusal = 0;
			int firstheight = 0;
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					// Each ray starts 2 units above the building at a cell centre, shifted back by
					// offset along z, and reaches 100 units down; a miss is only logged.
					if (Physics.Raycast(Vector3.right * (newvectx + i + 0.5f) + Vector3.forward * (newvectz + j - 0.5f - offset) + Vector3.up * (2 + newvecty), Vector3.down, out hit, 100))
					{
						if (hit.collider.gameObject.layer == 8) //house layer 8
						{
							refusal = 1;
							break;
						}
						else if (hit.collider.gameObject.layer == 11) //tile layer 11
						{
							CubeInfoHolder cib = hit.collider.gameObject.GetComponent<CubeInfoHolder>();

							if (i == 0 && j == 0)
							{
								firstheight = cib.GetHeight();
							}
							else
							{
								if (firstheight != cib.GetHeight())
								{
									refusal = 2;
									break;
								}
							}
							// For value 2 the first row may lie on a tile with a non-zero state.
							if (cib.GetState() != 0 && !(value == 2 && j == 0))
							{
								refusal = 3;
								break;
							}
						}
					}
					else
					{
						Debug.Log("not hit");
					}
				}
				// The inner break leaves only the row loop, so this one ends the column loop too.
				if (refusal != 0)
				{
					break;
				}
			}
			// Codes: 1 structure, 2 cliff, 3 water. BuildingRemove keeps the placer's counts in
			// step with the destroyed object; only houses (0) and player houses (1) are counted,
			// and ids 2 and 3 would count down the bridges and inclines.
			if (refusal != 0)
			{
				if (refusal == 1)
				{
					ControlManager.current.SendPlayerMessage("too close to another structure!");
				}
				if (refusal == 2)
				{
					ControlManager.current.SendPlayerMessage("too close to a cliff!");
				}
				if (refusal == 3)
				{
					ControlManager.current.SendPlayerMessage("too close to water!");
				}
				if (value < 2)
					ControlManager.current.BuildingRemove(value);
				Destroy(gameObject);
			}
		}
		StateChange();
	}

	private void StateStateChange()
	{
		if (state == 4)
		{
			statestate = InfoHolder.GetStateState();
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		Debug.Log(collision.gameObject.layer);
	}
	private void Update()
	{

	}
	private void StateChange()
	{
		state = InfoHolder.GetState();
		// State 4 hides both helper objects and enables the colliders so clicks reach the
		// building; the earlier states keep the colliders off.
		if (state == 1 || state == 2)
		{
			watercollision.SetActive(true);
			mc.enabled = false;
			tilecollision.SetActive(true);
			bc.enabled = false;
		}
		else if (state == 3)
		{
			watercollision.SetActive(false);
			tilecollision.SetActive(true);
			mc.enabled = false;
			bc.enabled = false;
		}
		else if (state == 4)
		{
			watercollision.SetActive(false);
			tilecollision.SetActive(false);
			mc.enabled = true;
			bc.enabled = true;
		}
	}

	private void OnMouseDown()
	{
		if (statestate == 7 && state == 4)
		{
			if (value < 2)
				ControlManager.current.BuildingRemove(value);
			Destroy(gameObject);
		}
	}

	private void OnMouseOver()
	{
		if (Input.GetMouseButtonDown(1) && state == 4)
		{
			if (value < 2)
				ControlManager.current.BuildingRemove(value);
			Destroy(gameObject);
		}
	}
	private void OnDestroy()
	{
		ControlManager.current.onStateChange -= StateChange;
		ControlManager.current.onStateStateChange -= StateStateChange;
	}
}
