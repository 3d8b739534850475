/*
 * Manages one tile of an editable grid: it raises and lowers the tile's height, toggles it between
 * ground (state 0) and a state-1 tile with optional waterfall children, and paints path tiles into
 * a shared texture. OnMouseDown reads the global tool from InfoHolder.GetState() (1 tiles, 2
 * height, 3 path) and picks a click mode that says whether the drag adds or removes. OnMouseOver
 * then applies that mode once per tile per drag and recomputes this tile and its neighbours. Each
 * tile holds direct links to its four neighbours, and diagonals are reached through them, so
 * SetValues must wire every tile before any editing. Path data lives in the MakeGrid reference and
 * is read by grid coordinates taken from the tile's world x and z.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Neighbour links are followed without null checks, so any tile that is clicked or recomputed
/// needs all four neighbours, and their own neighbours on the diagonal routes, to be set.
/// </summary>
public class CubeInfoHolder : MonoBehaviour
{

	/// <summary>
	/// Neighbour objects and their cached CubeInfoHolder components; "up" is +z and "right" is +x
	/// in grid space, matching the x/y lookups into MakeGrid.
	/// </summary>
	private GameObject leftcube, upcube, rightcube, downcube;
	private CubeInfoHolder leftcubeinfo, upcubeinfo, rightcubeinfo, downcubeinfo;

	/// <summary>
	/// Tile kind: 0 is ground, 1 is a state-1 tile built from stencil meshes; CheckForCorner also
	/// treats a neighbour state of 2 as filled.
	/// </summary>
	private int state;
	/// <summary>
	/// Local path flag, 0 or 1; the connection index for the same cell is stored separately in
	/// MakeGrid through SetPathState.
	/// </summary>
	private int pathstate;
	private int cliffstate;
	/// <summary>
	/// Height level from 0 to 3; each level moves the tile 1.5 world units up or down.
	/// </summary>
	private int height;

	private MeshFilter mesh;
	private Renderer rend;

	/// <summary>
	/// One bit per orthogonal side, so two chosen sides can be tested as a pair.
	/// </summary>
	enum Sides
	{
		left = 1 << 0,
		up = 1 << 1,
		right = 1 << 2,
		down = 1 << 3
	}
	Sides currentstate;
	/// <summary>
	/// Set once a tile has applied an edit during the current press, and cleared by Update on mouse
	/// release, so a held drag edits each tile only once.
	/// </summary>
	private bool changed;
	private bool click;
	private bool corner;
	/// <summary>
	/// 0 when the path is not a corner, otherwise 1 left+up, 2 right+up, 3 left+down or 4
	/// right+down, as returned by CheckForPathCorner.
	/// </summary>
	private int pathcorner;
	private bool cliffcorner;
	private bool makingcliffcorner;

	/// <summary>
	/// Child object that carries the waterfall mesh; it exists only while waterfallstate is
	/// positive.
	/// </summary>
	private GameObject waterfall;
	private MakeGrid mg;

	private bool path;

	/// <summary>
	/// One bit per cell of the 3x3 neighbourhood; the combined mask is turned into a tile index by
	/// MakeGrid.GetDict.
	/// </summary>
	enum SidesExtended
	{
		nw = 1 << 0,
		n = 1 << 1,
		ne = 1 << 2,
		w = 1 << 3,
		e = 1 << 4,
		sw = 1 << 5,
		s = 1 << 6,
		se = 1 << 7,
		corner = 1 << 8
	}

	private BoxCollider bc;

	private Quaternion waterfallrotation;
	/// <summary>
	/// 0 for no waterfall, or 1 to 4 naming the single lower side (left, up, right, down);
	/// CalculateMesh counts that side as filled.
	/// </summary>
	private int waterfallstate;

	/// <summary>
	/// Caches components; CalculateMesh fetches them again if it runs on a tile before its Start.
	/// </summary>
	void Start()
	{
		mesh = GetComponent<MeshFilter> ();
		rend = GetComponent<Renderer> ();
		bc = GetComponent<BoxCollider> ();
	}

	/// <summary>
	/// On mouse release, re-arms the tile for the next press, and in the height tool resets the
	/// collider centre that the height edits shifted.
	/// </summary>
	void Update()
	{
		if (Input.GetMouseButtonUp (0) || Input.GetMouseButtonUp (1)) {
			if (changed) {
				changed = false;
				if (InfoHolder.GetState () == 2) {
					bc.center = Vector3.zero;
				}
			}
		}
	}

	public int GetHeight()
	{
		return height;
	}
	public void SetHeight(int h)
	{
		height = h;
	}

	public int GetPathState()
	{
		return pathstate;
	}
	public void SetPathState(int h)
	{
		pathstate = h;
	}

	public bool GetCorner()
	{
		return corner;
	}
	public void SetCorner(bool c)
	{
		corner = c;
	}

	public bool GetCliffCorner()
	{
		return cliffcorner;
	}
	public void SetCliffCorner(bool c)
	{
		cliffcorner = c;
	}

	public int GetPathCorner()
	{
		return pathcorner;
	}
	public void SetPathCorner(int c)
	{
		pathcorner = c;
	}

	/// <summary>
	/// Wires the neighbour links and the MakeGrid reference and sets the starting state. An info
	/// reference is left untouched when its object is null.
	/// </summary>
	public void SetValues(GameObject lc, GameObject uc, GameObject rc, GameObject dc, int st, MakeGrid m)
	{
		leftcube = lc;
		upcube = uc;
		rightcube = rc;
		downcube = dc;

		if (leftcube != null) {
			leftcubeinfo = lc.GetComponent<CubeInfoHolder> ();
		} 
		if (upcube != null) {
			upcubeinfo = uc.GetComponent<CubeInfoHolder> ();
		} 
		if (rightcube != null) {
			rightcubeinfo = rc.GetComponent<CubeInfoHolder> ();
		} 
		if (downcube != null) {
			downcubeinfo = dc.GetComponent<CubeInfoHolder> ();
		}

		state = st;

		mg = m;
	}

	/// <summary>
	/// Index 0 left, 1 up, 2 right, 3 down; any other value gives null. This differs from SideName,
	/// where 0 means the tile itself.
	/// </summary>
	public GameObject GetCube(int i)
	{
		switch (i) {
		case 0:
			return leftcube;
		case 1:
			return upcube;
		case 2:
			return rightcube;
		case 3:
			return downcube;
		default:
			return null;
		}
	}

	public CubeInfoHolder GetCubeInfo(int i)
	{
		switch (i) {
		case 0:
			return leftcubeinfo;
		case 1:
			return upcubeinfo;
		case 2:
			return rightcubeinfo;
		case 3:
			return downcubeinfo;
		default:
			return null;
		}
	}

	public int GetState()
	{
		return state;
	}
	public void SetState(int st)
	{
		state = st;
	}

	/// <summary>
	/// Returns 0 when the tile is flat with every neighbour, 1 to 4 when exactly one side is lower
	/// and a waterfall can face it, and -1 when the shape fits neither case. Height 0 always
	/// returns 0.
	/// </summary>
	private int CheckWaterfallPlacement()
	{
		if (height == 0) {
			return 0;
		}

		// Each flag is 1 when the neighbour is at least this tile's height and 0 when it is lower.
		// For height 2, a neighbour at 1 gives Clamp01(0) = 0, and a neighbour at 3 gives
		// Clamp01(2) = 1.
		int l = (int)Mathf.Clamp01(leftcubeinfo.GetHeight() - height+1);
		int lu = (int)Mathf.Clamp01(leftcubeinfo.upcubeinfo.GetHeight() - height+1);
		int u = (int)Mathf.Clamp01(upcubeinfo.GetHeight() - height+1);
		int ur = (int)Mathf.Clamp01(rightcubeinfo.upcubeinfo.GetHeight() - height+1);
		int r = (int)Mathf.Clamp01(rightcubeinfo.GetHeight() - height+1);
		int rd = (int)Mathf.Clamp01(rightcubeinfo.downcubeinfo.GetHeight() - height+1);
		int d = (int)Mathf.Clamp01(downcubeinfo.GetHeight() - height+1);
		int dl = (int)Mathf.Clamp01(leftcubeinfo.downcubeinfo.GetHeight() - height+1);
		// The left side is the only low side, because up, right and down and their shared corners
		// are level or higher; the left diagonals are not checked.
		if (u * ur * r * d * rd == 1 && l == 0) {
			// A waterfall is refused when the opposite neighbour already has one at the same
			// height; it is allowed again if that neighbour stands higher.
			if (rightcubeinfo.waterfallstate == 0 || rightcubeinfo.GetHeight() - height >= 1) {
				return 1;
			} else {
				return -1;
			}
		} else if (l * lu * u * ur * r == 1 && d == 0) {
			if (upcubeinfo.waterfallstate == 0 || upcubeinfo.GetHeight() - height >= 1) {
				return 4;
			} else {
				return -1;
			}
		} else if (u * lu * l * d * dl == 1 && r == 0) {
			if (leftcubeinfo.waterfallstate == 0 || leftcubeinfo.GetHeight() - height >= 1) {
				return 3;
			} else {
				return -1;
			}
		} else if (l * dl * d * rd * r == 1 && u == 0) {
			if (downcubeinfo.waterfallstate == 0 || downcubeinfo.GetHeight() - height >= 1) {
				return 2;
			} else {
				return -1;
			}
		} else if (l * lu * u * ur * r * rd * d * dl == 1) {
			return 0;
		} else {
			return -1;
		}

	}

	/// <summary>
	/// True only when exactly two orthogonal neighbours are filled and they are adjacent. Left+up
	/// gives true; left+right or three filled sides give false.
	/// </summary>
	private bool CheckForCorner()
	{
		Sides cs = 0;
		int corners = 0;

		if (leftcubeinfo.GetState() == 1 || leftcubeinfo.GetState() == 2) {
			cs |= Sides.left;
			corners ++;
		}
		if (upcubeinfo.GetState() == 1 || upcubeinfo.GetState() == 2) {
			cs |= Sides.up;
			corners ++;
		}
		if (rightcubeinfo.GetState() == 1 || rightcubeinfo.GetState() == 2) {
			cs |= Sides.right;
			corners ++;
		}
		if (downcubeinfo.GetState() == 1 || downcubeinfo.GetState() == 2) {
			cs |= Sides.down;
			corners ++;
		}

		if (corners == 2) {
			if (((cs & Sides.left) != 0 && (cs & Sides.right) != 0) || ((cs & Sides.up) != 0 && (cs & Sides.down) != 0)) {
				return false;
			} else {
				return true;
			}
		} else {
			return false;
		}
	}
		

	/// <summary>
	/// Same L-shape test as CheckForCorner, but a neighbour counts when its height is at least this
	/// tile's. Ground level never counts as a cliff corner.
	/// </summary>
	private bool CheckForCliffCorner()
	{
		Sides cs = 0;
		int corners = 0;

		if (height == 0) {
			return false;
		}
		if(leftcubeinfo.GetHeight() >= height)
		{
			cs |= Sides.left;
			corners ++;
		}
		if(upcubeinfo.GetHeight() >= height)
		{
			cs |= Sides.up;
			corners ++;
		}
		if(rightcubeinfo.GetHeight() >= height)
		{
			cs |= Sides.right;
			corners ++;
		}
		if(downcubeinfo.GetHeight() >= height)
		{
			cs |= Sides.down;
			corners ++;
		}

		if(corners == 2)
		{
			if(((cs & Sides.left) != 0 && (cs & Sides.right) != 0) || ((cs & Sides.up) != 0 && (cs & Sides.down) != 0))
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Finds an L-shaped pair of orthogonal neighbours whose path has the same actual type as this
	/// cell, and returns the pathcorner code for it. A straight pair, or any count other than two,
	/// gives 0.
	/// </summary>
	private int CheckForPathCorner()
	{
		Sides cs = 0;
		int corners = 0;

		// World x and z are truncated to grid indices, so tiles are expected to sit at whole-unit
		// positions.
		int x = (int)transform.position.x;
		int y = (int)transform.position.z;

		int pathtype = mg.GetPathTypeActual (x, y);

		if(mg.GetPathState (x, y + 1) != 0)
		{
			if (mg.GetPathTypeActual (x, y + 1) == pathtype) {
				cs |= Sides.up;
				corners++;
			}
		}
		if(mg.GetPathState (x + 1, y) != 0)
		{
			if (mg.GetPathTypeActual (x + 1, y) == pathtype) {
				cs |= Sides.right;
				corners++;
			}
		}
		if(mg.GetPathState (x, y - 1) != 0)
		{
			if (mg.GetPathTypeActual (x, y - 1) == pathtype) {
				cs |= Sides.down;
				corners++;
			}
		}
		if(mg.GetPathState (x - 1, y) != 0)
		{
			if (mg.GetPathTypeActual (x - 1, y) == pathtype) {
				cs |= Sides.left;
				corners++;
			}
		}

		if(corners == 2)
		{
			if(((cs & Sides.left) != 0 && (cs & Sides.right) != 0) || ((cs & Sides.up) != 0 && (cs & Sides.down) != 0))
			{
				return 0;
			}
			else if ((cs & Sides.left) != 0 && (cs & Sides.up) != 0) {
				return 1;
			}
			else if ((cs & Sides.right) != 0 && (cs & Sides.up) != 0) {
				return 2;
			}
			else if ((cs & Sides.left) != 0 && (cs & Sides.down) != 0) {
				return 3;
			}
			else if ((cs & Sides.right) != 0 && (cs & Sides.down) != 0) {
				return 4;
			}
		}

		return 0;
	}

	/// <summary>
	/// Setting 0 also destroys any waterfall child.
	/// </summary>
	public void SetWaterfallState(int i)
	{
		waterfallstate = i;
		if (i == 0 && waterfall != null) {
			Destroy(waterfall);
			waterfallstate = 0;
		}
	}

	/// <summary>
	/// True when all eight neighbours, the diagonals included, are at height i or above; it is
	/// checked before raising from i to i+1, so a raised tile never stands more than one level
	/// above its surroundings.
	/// </summary>
	private bool CheckHeight(int i)
	{
		if (leftcubeinfo.height >= i && upcubeinfo.height >= i && rightcubeinfo.height >= i && downcubeinfo.height >= i && leftcubeinfo.upcubeinfo.height >= i && upcubeinfo.rightcubeinfo.height >= i && rightcubeinfo.downcubeinfo.height >= i && downcubeinfo.leftcubeinfo.height >= i) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// True when no neighbour of the eight is above height i; it is checked before lowering from i
	/// to i-1, so lowering never leaves a neighbour two levels higher.
	/// </summary>
	private bool CheckHeightAbove(int i)
	{
		if (leftcubeinfo.height <= i && upcubeinfo.height <= i && rightcubeinfo.height <= i && downcubeinfo.height <= i && leftcubeinfo.upcubeinfo.height <= i && upcubeinfo.rightcubeinfo.height <= i && rightcubeinfo.downcubeinfo.height <= i && downcubeinfo.leftcubeinfo.height <= i) {
			return true;
		}
		return false;
	}
		
	/// <summary>
	/// Run after a height change, because a new height can create or remove waterfalls on this tile
	/// and next to it.
	/// </summary>
	private void WaterfallHeightHelper()
	{
		if (state == 1) {
			if (waterfall != null) {
				Destroy(waterfall);
				waterfallstate = 0;
			}
			// The neighbours are recalculated before this tile so their waterfall states are
			// current when this tile rechecks its own.
			leftcubeinfo.CalculateMesh (5);
			upcubeinfo.CalculateMesh (5);
			rightcubeinfo.CalculateMesh (5);
			downcubeinfo.CalculateMesh (5);
			CalculateMesh (5);
		}
		// Neighbours of the state-1 kind are recomputed again so they react to this tile's new
		// height, even when this tile is ground.
		if (leftcubeinfo.state != 0) {
			leftcubeinfo.CalculateMesh (5);
		}
		if (upcubeinfo.state != 0) {
			upcubeinfo.CalculateMesh (5);
		}
		if (rightcubeinfo.state != 0) {
			rightcubeinfo.CalculateMesh (5);
		}
		if (downcubeinfo.state != 0) {
			downcubeinfo.CalculateMesh (5);
		}
	}

	/// <summary>
	/// Sets the click mode for the whole drag from the first tile pressed: the tile's own state
	/// decides whether the drag adds or removes.
	/// </summary>
	void OnMouseDown()
	{
		// Presses over UI elements, or on sand cells, are ignored in every tool.
		if (!EventSystem.current.IsPointerOverGameObject () && !mg.GetSand ((int)transform.position.x, (int)transform.position.z)) {
			
			// Switch settings on what state to click
			if(InfoHolder.GetState() == 1)
			{
				// A state-1 tile in an L-corner that is not yet a corner and has no waterfall gets
				// an add press that turns it into a corner; a second press on it removes it.
				bool cor = CheckForCorner ();

				if(state == 0 || (cor && corner == false && state == 1 && waterfallstate == 0))
				{
					InfoHolder.SetClickMode (1);
					if(cor && state == 1)
					{
						corner = true;
					}

				} 
				else if(state == 1)
				{
					InfoHolder.SetClickMode (0);
				}

			}
			else if(InfoHolder.GetState() == 2)
			{
				// Height tool with sub-mode 0 only. A press normally selects the mode that raises
				// the current height by one; a corner candidate is first marked as a cliff corner
				// and only raised on a later press.
				bool cor = CheckForCliffCorner();
				if (InfoHolder.GetStateState() == 0) {
					// Example: a height-1 tile in an L of equal or higher neighbours gets mode 0,
					// which does not raise it but curves it in OnMouseOver.
					if (height == 0 || (cor && cliffcorner == false && height == 1)) {
						InfoHolder.SetClickMode (0);
						if (cor && height == 1) {
							cliffcorner = true;
						}
					} else if (height == 1 || (cor && cliffcorner == false && height == 2)) {
						InfoHolder.SetClickMode (1);
						if (cor && height == 2) {
							cliffcorner = true;
						} else if (cliffcorner == true) {
							cliffcorner = false;
							CalculateMesh (0);
						}
					} else if (height == 2 || (cor && cliffcorner == false && height == 3)) {
						InfoHolder.SetClickMode (2);
						if (cor && height == 3) {
							cliffcorner = true;
						} else if (cliffcorner == true) {
							cliffcorner = false;
							CalculateMesh (0);
						}
					} else if (height == 3) {
						// Height 3 is the top level, so mode 2 here raises nothing and only clears
						// a cliff corner.
						InfoHolder.SetClickMode (2);
						if (cliffcorner == true) {
							cliffcorner = false;
							CalculateMesh (0);
						}
					}
				}



			}
			else if(InfoHolder.GetState() == 3)
			{
				// Path tool; GetStateState() is the selected path type, and 0 means erase.
				int x = (int)transform.position.x;
				int y = (int)transform.position.z;
				int p = CheckForPathCorner ();
				int pt = mg.GetPathType (x, y);
				// Paint when the cell is empty, when it holds another type, or when it can newly
				// become a corner of the selected type; otherwise erase.
				if (pathstate == 0 || ((pt != InfoHolder.GetStateState () && InfoHolder.GetStateState () != 0) || (p != 0 && pathcorner == 0 && pt == InfoHolder.GetStateState ()))) {
					InfoHolder.SetClickMode (1);
					if(p != 0 && pt == InfoHolder.GetStateState())
					{
						pathcorner = p;
					}
				} 
				else if(pathstate == 1 || InfoHolder.GetStateState() == 0)
				{
					InfoHolder.SetClickMode (0);
				}

			}

		}
	}

	/// <summary>
	/// Runs every frame while hovered: it handles the pick shortcut, sets the lowering mode on
	/// right-press, and applies the current click mode.
	/// </summary>
	void OnMouseOver()
	{
		if (!mg.GetSand ((int)transform.position.x, (int)transform.position.z) && !EventSystem.current.IsPointerOverGameObject()) {
			
			// Set what state to click
			if ((Input.GetMouseButtonUp (2) || Input.GetKeyUp (KeyCode.I))) {
				if(state == 1)
				{
					InfoHolder.SetState (1);
					ControlManager.current.StateChange();
				}
				else if(pathstate == 1)
				{
					InfoHolder.SetState (3);
					InfoHolder.SetStateState (mg.GetPathType ((int)transform.position.x, (int)transform.position.z));
					ControlManager.current.StateChange ();
					ControlManager.current.StateStateChange ();
				}
			}

			if(Input.GetMouseButtonDown(1) && InfoHolder.GetState() == 2 && InfoHolder.GetStateState () == 0)
			{
				// Right-press chooses a lowering mode from the current height: 3 for height 3, 4
				// for 2, and 5 for 1 and 0. Height 0 gets mode 5 but no lowering branch accepts
				// it.
				if (height == 3) {
					InfoHolder.SetClickMode (3);
					if (cliffcorner == true) {
						cliffcorner = false;
						CalculateMesh (0);
					}
				} else if (height == 2) {
					InfoHolder.SetClickMode (4);
					if (cliffcorner == true) {
						cliffcorner = false;
						CalculateMesh (0);
					}
				} else if (height == 1) {
					InfoHolder.SetClickMode (5);
					if (cliffcorner == true) {
						cliffcorner = false;
						CalculateMesh (0);
					}
				} else if (height == 0) {
					InfoHolder.SetClickMode (5);
				}
			}

			// Checks to see whether to click by mouse or key
			if((InfoHolder.GetClick() && changed == false) || (Input.GetMouseButton(1) && InfoHolder.GetState() == 2 && changed == false))
				{

					// Clicking cubes
					if(InfoHolder.GetState() == 1)
					{
						// Make a cube or corner a cube
						if(state == 0 || corner == true)
						{
							// The placement check runs first, so a tile whose surroundings give -1
							// stays ground.
							if(InfoHolder.GetClickMode() == 1)
							{
							// Check if waterfall
								waterfallstate = CheckWaterfallPlacement();
								if(waterfallstate >= 0)
								{
									state = 1;
									if(waterfallstate != 0 && waterfall == null)
									{
										waterfall = new GameObject("waterfall");
										waterfall.transform.parent = gameObject.transform;
										waterfall.transform.localScale = Vector3.one;
										waterfall.transform.localPosition = Vector3.zero;
										// The waterfall turns by 90 degrees for each step of
										// waterfallstate; for example, 3 gives Euler(-90, 180, 0).
										waterfallrotation = Quaternion.Euler (Vector3.left * 90f + Vector3.up * 90f * (waterfallstate - 1));
										waterfall.transform.rotation = waterfallrotation;
										waterfall.AddComponent<MeshFilter> ();
										waterfall.AddComponent<MeshRenderer> ();
										waterfall.GetComponent<MeshFilter> ().mesh = mg.GetWaterfall(0);
										waterfall.GetComponent<Renderer>().material = mg.GetWaterfallMat();
									}
									else if(waterfall != null)
									{
										Destroy(waterfall);
										waterfallstate = 0;
									}


									// Neighbours are recomputed after this tile, because their
									// mesh depends on this tile's new state; CalculateMesh only
									// treats mode 5 specially, so modes 1 to 4 behave like 0.
									CalculateMesh (0);
									// Stop corners from appearing
									if(corner)
									{
										// Neighbour corner flags are cleared so a neighbour does
										// not keep a corner mesh beside the new corner.
										leftcubeinfo.corner = false;
										upcubeinfo.corner = false;
										downcubeinfo.corner = false;
										rightcubeinfo.corner = false;
									}
									// Calculate the surrounding cubes
									leftcubeinfo.CalculateMesh(1);
									upcubeinfo.CalculateMesh(2);
									rightcubeinfo.CalculateMesh(3);
									downcubeinfo.CalculateMesh(4);
								}
								else
								{
									// No placement, so waterfallstate is set back to 0.
									waterfallstate = 0;
								}
							}
						}
						if(state == 1)
						{
							// Removal follows the add block, but a tile set to state 1 in the same
							// pass holds mode 1, so it is not removed at once.
							if(InfoHolder.GetClickMode() == 0)
							{
							if (waterfall != null) {
								Destroy (waterfall);
								waterfallstate = 0;
							}
								// Turn off state for the cube and calculate the current cube
								// Then update the surround cubes for corners
								state = 0;
								CalculateMesh (0);
								leftcubeinfo.CalculateMesh(1);
								upcubeinfo.CalculateMesh(2);
								rightcubeinfo.CalculateMesh(3);
								downcubeinfo.CalculateMesh(4);
								corner = false;
							}
						}
					}
					else if(InfoHolder.GetState() == 2)
					{
					
					// Mode one below the height means a press on a marked cliff corner. It is
					// curved, and neighbouring corners are cleared so two adjacent curves do not
					// form.
					if (cliffcorner) {
						// 1 = 0, 2 = 1, 3 = 2
						if ((InfoHolder.GetClickMode () == 0 && height == 1) || (InfoHolder.GetClickMode () == 1 && height == 2) || (InfoHolder.GetClickMode () == 2 && height == 3)) {
							SetCliffCurves ();
							if(leftcubeinfo.cliffcorner)
							{
								leftcubeinfo.cliffcorner = false;
								leftcubeinfo.CalculateMesh (0);
							}
							if(upcubeinfo.cliffcorner)
							{
								upcubeinfo.cliffcorner = false;
								upcubeinfo.CalculateMesh (0);
							}
							if(rightcubeinfo.cliffcorner)
							{
								rightcubeinfo.cliffcorner = false;
								rightcubeinfo.CalculateMesh (0);
							}
							if(downcubeinfo.cliffcorner)
							{
								downcubeinfo.cliffcorner = false;
								downcubeinfo.CalculateMesh (0);
							}
						}
					}
					if (height == 0 && InfoHolder.GetClickMode () == 0) {
							transform.position += Vector3.up * 1.5f;
							height = 1;
							// The collider centre is shifted back while raising and forward while
							// lowering until mouse release; Update then resets it to zero.
							bc.center = Vector3.back;

						WaterfallHeightHelper();
						} else if (height == 1 && InfoHolder.GetClickMode () == 1) {
							// Raising is limited by CheckHeight, so a failed check leaves the tile
							// unchanged but still spends this tile's edit for the drag.
							if (CheckHeight (1)) {
								transform.position += Vector3.up * 1.5f;
								height = 2;
								bc.center = Vector3.back;

							WaterfallHeightHelper();
						}
						if(cliffcorner)
						{
							cliffcorner = false;
							CalculateMesh (0);
						}
						} else if (height == 2 && InfoHolder.GetClickMode () == 2) {
							if (CheckHeight (2)) {
								transform.position += Vector3.up * 1.5f;
								height = 3;
								bc.center = Vector3.back;

							WaterfallHeightHelper();
						}

					} else if (height == 3 && InfoHolder.GetClickMode () == -1) {
						if(cliffcorner)
						{
							cliffcorner = false;
							CalculateMesh (0);
						}
					} else if (height == 3 && InfoHolder.GetClickMode () == 3) {
							// Lowering from the top level has no neighbour check.
							transform.position -= Vector3.up * 1.5f;
							height = 2;
							bc.center = Vector3.forward;

						WaterfallHeightHelper();
						} else if (height == 2 && InfoHolder.GetClickMode () == 4) {
							// A height-2 tile is lowered only when no neighbour is at height 3.
							if (CheckHeightAbove (2)) {
								transform.position -= Vector3.up * 1.5f;
								height = 1;
								bc.center = Vector3.forward;

							WaterfallHeightHelper();
						}
					} else if (height == 1 && InfoHolder.GetClickMode () == 5) {
						if (CheckHeightAbove (1)) {
							transform.position -= Vector3.up * 1.5f;
							height = 0;
							bc.center = Vector3.forward;

							WaterfallHeightHelper();
						}
					}
					// After any height edit, a neighbour whose L-shape no longer holds loses its
					// cliff-corner mesh.
					if (leftcubeinfo.cliffcorner && leftcubeinfo.CheckForCliffCorner() == false) {

						leftcubeinfo.SetCliffCorner (false);
						leftcubeinfo.CalculateMesh (0);
					}
					if(upcubeinfo.cliffcorner && upcubeinfo.CheckForCliffCorner() == false)
					{
						upcubeinfo.SetCliffCorner(false);
						upcubeinfo.CalculateMesh(0);
					}
					if(rightcubeinfo.cliffcorner && rightcubeinfo.CheckForCliffCorner() == false)
					{
						rightcubeinfo.SetCliffCorner(false);
						rightcubeinfo.CalculateMesh(0);
					}
					if(downcubeinfo.cliffcorner && downcubeinfo.CheckForCliffCorner() == false)
					{
						downcubeinfo.SetCliffCorner(false);
						downcubeinfo.CalculateMesh(0);
					}
				}
				else if(InfoHolder.GetState() == 3)
				{
					int x = (int)transform.position.x;
					int y = (int)transform.position.z;
					// Paint needs a nonzero selected type and add mode; it also repaints a corner
					// or a cell of a different type.
					if ((pathstate == 0 || pathcorner != 0 || (mg.GetPathType (x, y) != InfoHolder.GetStateState ())) && InfoHolder.GetStateState () != 0 && InfoHolder.GetClickMode () == 1)
					{
						pathstate = 1;
						// The stored type packs the height in steps of 16; for example, type 3 at
						// height 2 stores 3 + 32 = 35.
						mg.SetPathType(x, y, InfoHolder.GetStateState () + 16 * height);
					} 
					else if((pathstate != 0 && mg.GetPathType (x, y) != InfoHolder.GetStateState ()) || (InfoHolder.GetClickMode () == 0))
					{
						// Erase resets the path flag, the stored type and the corner code
						// together.
						pathstate = 0;
						mg.SetPathType(x, y, 0);
						pathcorner = 0;
					}

					// This cell is rebuilt first so its new state is in MakeGrid before the
					// neighbours read it.
					CalculatePath (true);

					// A diagonal neighbour is rebuilt only when it and both orthogonal cells
					// between them hold paths; the product is nonzero only then. Here the diagonal
					// is the up-left cell, reached as the left neighbour's up.
					if(mg.GetPathState(x-1,y+1) * mg.GetPathState(x,y+1) * mg.GetPathState(x-1,y) != 0)
					{
						leftcubeinfo.GetCubeInfo(1).CalculatePath(false);
					}

					if(mg.GetPathState(x, y+1) != 0)
					{
						upcubeinfo.CalculatePath (false);
					}

					if(mg.GetPathState(x+1,y+1) * mg.GetPathState(x,y+1) * mg.GetPathState(x+1,y) != 0)
					{
						upcubeinfo.GetCubeInfo (2).CalculatePath (false);
					}

					if(mg.GetPathState(x+1, y) != 0)
					{
						rightcubeinfo.CalculatePath (false);
					}

					if(mg.GetPathState(x+1,y-1) * mg.GetPathState(x,y-1) * mg.GetPathState(x+1,y) != 0)
					{
						rightcubeinfo.GetCubeInfo (3).CalculatePath (false);
					}

					if(mg.GetPathState(x, y-1) != 0)
					{
						downcubeinfo.CalculatePath (false);
					}

					if(mg.GetPathState(x-1,y-1) * mg.GetPathState(x,y-1) * mg.GetPathState(x-1,y) != 0)
					{
						downcubeinfo.GetCubeInfo(0).CalculatePath (false);
					}

					if(mg.GetPathState(x-1, y) != 0)
					{
						leftcubeinfo.CalculatePath (false);
					}

					// SetPixel calls only change the CPU copy of the texture; one Apply here
					// uploads all of this edit's pixels.
					InfoHolder.GetTexture().Apply();
				}

				// Marks the tile as edited for this press so hovering again does nothing until
				// release.
				changed = true;
			}

		}
	}

	/// <summary>
	/// Swaps in the curved mesh 8 and turns it toward the two neighbours that sit exactly at this
	/// height; when no adjacent pair matches exactly, the rotation is left unchanged.
	/// </summary>
	public void SetCliffCurves()
	{
		if (cliffcorner) {
			int l = leftcubeinfo.GetHeight();
			int u = upcubeinfo.GetHeight ();
			int r = rightcubeinfo.GetHeight ();
			int d = downcubeinfo.GetHeight ();

			mesh.sharedMesh = mg.GetCube (8);



			if (l == height && u == height) {
				transform.rotation = Quaternion.Euler (Vector3.left * 90);
			} else if (u == height && r == height) {
				transform.rotation = Quaternion.Euler (Vector3.left * 90 + Vector3.up * 90);
			} else if (r == height && d == height) {
				transform.rotation = Quaternion.Euler (Vector3.left * 90 + Vector3.up * 180);
			} else if (d == height && l == height) {
				transform.rotation = Quaternion.Euler (Vector3.left * 90 + Vector3.up * 270);
			}
		}
	}
		
	/// <summary>
	/// Rebuilds the 3x3 connection mask for this path cell from MakeGrid, writes the encoded pixel
	/// and stores the mask's index as the cell's path state.
	/// </summary>
	public void CalculatePath(bool yes)
	{
		int i = 0;

		SidesExtended cs = 0;

		int x = (int)transform.position.x;
		int y = (int)transform.position.z;

		int pt = mg.GetPathTypeActual (x, y);

		int u = mg.GetPathState (x, y+1);
		int r = mg.GetPathState (x+1, y);
		int d = mg.GetPathState (x, y-1);
		int l = mg.GetPathState (x-1, y);

		int ut = mg.GetPathTypeActual(x, y+1);
		int rt = mg.GetPathTypeActual(x+1, y);
		int dt = mg.GetPathTypeActual(x, y-1);
		int lt = mg.GetPathTypeActual(x-1, y);

		if (pathstate != 0) {
			// A diagonal counts only when the diagonal and both orthogonal cells between them are
			// paths of this cell's type.
			if (mg.GetPathState (x - 1, y + 1) * u * l != 0) {
				if (mg.GetPathTypeActual (x - 1, y + 1) == pt && ut == pt && lt == pt) {
					cs |= SidesExtended.nw;
				}
			}
			if (mg.GetPathState (x, y + 1) != 0) {
				if (mg.GetPathTypeActual (x, y + 1) == pt) {
					cs |= SidesExtended.n;
					// A same-type neighbour on a side that the stored corner lacks cancels the
					// corner; codes 3 and 4 have no up side.
					if (pathcorner == 3 || pathcorner == 4) {
						pathcorner = 0;
					}
				}
			}
			if (mg.GetPathState (x + 1, y + 1) * u * r != 0) {
				if (mg.GetPathTypeActual (x + 1, y + 1) == pt && ut == pt && rt == pt) {
					cs |= SidesExtended.ne;
				}
			}
			if (mg.GetPathState (x + 1, y) != 0) {
				if (mg.GetPathTypeActual (x + 1, y) == pt) {
					cs |= SidesExtended.e;
					if (pathcorner == 1 || pathcorner == 3) {
						pathcorner = 0;
					}
				}
			}
			if (mg.GetPathState (x + 1, y - 1) * d * r != 0) {
				if (mg.GetPathTypeActual (x + 1, y - 1) == pt && dt == pt && rt == pt) {
					cs |= SidesExtended.se;
				}
			}
			if (mg.GetPathState (x, y - 1) != 0) {
				if (mg.GetPathTypeActual (x, y - 1) == pt) {
					cs |= SidesExtended.s;
					if (pathcorner == 1 || pathcorner == 2) {
						pathcorner = 0;
					}
				}
			}
			if (mg.GetPathState (x - 1, y - 1) * d * l != 0) {
				if (mg.GetPathTypeActual (x - 1, y - 1) == pt && dt == pt && lt == pt) {
					cs |= SidesExtended.sw;
				}
			}
			if (mg.GetPathState (x - 1, y) != 0) {
				if (mg.GetPathTypeActual (x - 1, y) == pt) {
					cs |= SidesExtended.w;
					if (pathcorner == 2 || pathcorner == 4) {
						pathcorner = 0;
					}
				}
			}

			// The mask is turned into a tile index through MakeGrid's table; that index becomes
			// the stored path state that neighbours test against zero.
			i = mg.GetDict ((int)cs);
			path = true;
			if (pathcorner != 0) {
				// Channels encode red = index*2, green = type*2 and blue = 55+corner, all over
				// 255. For example, index 5, type 3 and corner 2 give 10, 6 and 57 out of 255.
				InfoHolder.GetTexture ().SetPixel (x, y, Color.blue * (55 + pathcorner) / 255f + Color.green * mg.GetPathTypeActual(x, y) * 2f / 255f + Color.red * (i * 2 / 255f));
			} else if (pathcorner == 0) {
				InfoHolder.GetTexture ().SetPixel (x, y, Color.green * mg.GetPathTypeActual(x, y) * 2f / 255f + Color.red * (i * 2 / 255f));
			}

			mg.SetPathState (x, y, i);
		} else {
			// Cells with no path are written black, with path state 0.
			InfoHolder.GetTexture ().SetPixel (x, y, Color.black);
			mg.SetPathState (x, y, 0);
		}
	}

	public void RefreshWaterfallMesh()
	{
		CalculateMesh (5);
	}

	/// <summary>
	/// Picks the mesh, rotation and materials for the current state; mode 5 first re-checks the
	/// waterfall, and all other modes skip that step.
	/// </summary>
	public void CalculateMesh(int mode)
	{
		// A neighbour can be recomputed before its own Start has run, so the components are
		// fetched here if they are missing.
		if (mesh == null) {
			mesh = GetComponent<MeshFilter> ();
			rend = GetComponent<Renderer> ();
		}

		// Mode 5 re-evaluates the waterfall. An invalid spot (-1) turns the tile back into ground,
		// and a new waterfall object replaces the old one on each positive result.
		if (mode == 5 && state == 1) {
			//cheacks for waterfall
			waterfallstate = CheckWaterfallPlacement();
			// Any positive result rebuilds the waterfall child with the rotation for its side.
			if(waterfallstate > 0)
			{
				if(waterfall != null)
				{
					Destroy(waterfall);
				}
				waterfall = new GameObject("waterfall");
				waterfall.transform.parent = gameObject.transform;
				waterfall.transform.localScale = Vector3.one;
				waterfall.transform.localPosition = Vector3.zero;
				waterfallrotation = Quaternion.Euler (Vector3.left * 90f + Vector3.up * 90f * (waterfallstate - 1));
				waterfall.transform.rotation = waterfallrotation;
				waterfall.AddComponent<MeshFilter> ();
				waterfall.AddComponent<MeshRenderer> ();
				waterfall.GetComponent<MeshFilter> ().mesh = mg.GetWaterfall(0);
				waterfall.GetComponent<Renderer>().material = mg.GetWaterfallMat();
			}
			else if(waterfallstate == -1)
			{
				// A state-1 tile whose surroundings no longer fit becomes ground, and the state-0
				// branch below remeshes it.
				state = 0;
				if(waterfall != null)
				{
					Destroy(waterfall);
					waterfallstate = 0;
				}
			}
			else if(waterfallstate == 0 && waterfall != null)
			{
				Destroy(waterfall);
				waterfallstate = 0;
			}

		}

		// Ground uses mesh 0 at a fixed rotation, or the cliff curve when marked, and picks the
		// sand or ground material per cell.
		if (state == 0) {


			if (cliffcorner == false) {
				transform.rotation = Quaternion.Euler (new Vector3 (-90, 0, 180));
				mesh.sharedMesh = mg.GetCube (0);
			} else {
				SetCliffCurves ();
			}

			if(!mg.GetSand ((int)transform.position.x, (int)transform.position.z)){
				rend.sharedMaterials = new Material[1] {mg.GetGroundMat()};
			}
			else{
				rend.sharedMaterials = new Material[1] {mg.GetSandMat()};
			}
			corner = false;


		} else if (state == 1) {
			
			// Counts filled sides; unlike CheckForCorner, only state 1 counts, and the waterfall's
			// low side counts as filled.
			Sides cs = 0;
			int i = 0;

			if(leftcubeinfo.GetState() == 1 || waterfallstate == 1)
			{
				cs |= Sides.left;
				i++;
			}
			if(upcubeinfo.GetState() == 1 || waterfallstate == 2)
			{
				cs |= Sides.up;
				i++;
			}
			if(rightcubeinfo.GetState() == 1 || waterfallstate == 3)
			{
				cs |= Sides.right;
				i++;
			}
			if(downcubeinfo.GetState() == 1 || waterfallstate == 4)
			{
				cs |= Sides.down;
				i++;
			}

			// Two materials, ground plus the stencil for this height; only the fully surrounded
			// case below uses the stencil alone.
			rend.sharedMaterials = new Material[2] {mg.GetGroundMat(), mg.GetStencilMat(height)};

			// Mesh by count: 0 sides uses mesh 1, 1 uses mesh 2, a straight pair uses 4, an L pair
			// uses 3 (or 7 when marked as a corner), 3 sides uses 5, and 4 sides uses 6.
			if(i == 0)
			{
				mesh.sharedMesh = mg.GetCube(1);
			}
			if(i == 1)
			{
				mesh.sharedMesh = mg.GetCube(2);

				// The single-side mesh is turned 90 degrees per side, clockwise from left.
				if((cs & Sides.up) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,90,180));
				} else if((cs & Sides.right) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,180,180));
				}else if((cs & Sides.down) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,270,180));
				} else
				{
					transform.rotation = Quaternion.Euler (new Vector3 (-90, 0, 180));
				}
				corner = false;
			}
			if(i == 2)
			{
				// An opposite pair is a straight piece and can never be a corner.
				if((cs & Sides.left) != 0 && (cs & Sides.right) != 0)
				{
					mesh.sharedMesh = mg.GetCube (4);
					corner = false;
				}
				else if((cs & Sides.up) != 0 && (cs & Sides.down) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,90,180));
					mesh.sharedMesh = mg.GetCube(4);
					corner = false;
				}
				else if(corner == false)
				{
					// An L pair keeps the corner mesh only while the corner flag, set on click, is
					// still true.
					mesh.sharedMesh = mg.GetCube (3);
				}
				else if(corner == true)
				{
					mesh.sharedMesh = mg.GetCube (7);
				}
				// Rotation for an L pair follows the filled pair, from left+up at 0 to down+left
				// at 270.
				if((cs & Sides.left) != 0 && (cs & Sides.up) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,0,180));
				}
				else if((cs & Sides.up) != 0 && (cs & Sides.right) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,90,180));
				}
				else if((cs & Sides.right) != 0 && (cs & Sides.down) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,180,180));
				}
				else if((cs & Sides.down) != 0 && (cs & Sides.left) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,270,180));
				}
			}
			if(i == 3)
			{
				// The three-side mesh is rotated by the missing side: left missing gives 90, up
				// missing 180, right missing 270, and down missing 0.
				mesh.sharedMesh = mg.GetCube(5);

				if((cs & Sides.up) != 0 && (cs & Sides.right) != 0 && (cs & Sides.down) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,90,180));
				}else if((cs & Sides.left) != 0 && (cs & Sides.right) != 0 && (cs & Sides.down) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,180,180));
				}else if((cs & Sides.up) != 0 && (cs & Sides.down) != 0 && (cs & Sides.left) != 0)
				{
					transform.rotation = Quaternion.Euler(new Vector3(-90,270,180));
				} else{
					transform.rotation = Quaternion.Euler (new Vector3 (-90, 0, 180));
				}
				corner = false;
			}
			if(i == 4)
			{
				rend.sharedMaterials = new Material[1] {mg.GetStencilMat(height)};
				mesh.sharedMesh = mg.GetCube (6);
				corner = false;
			}

		}

		// Rotating the tile also turns its children, so the waterfall's stored world rotation is
		// applied again to keep it facing its side.
		if (waterfall != null) {
			waterfall.transform.rotation = waterfallrotation;
		}

	}

	/// <summary>
	/// Names a target for the modes 0 to 4 that are passed to CalculateMesh: 0 is the tile itself
	/// and 1 to 4 are left, up, right and down. Any other value gives "down".
	/// </summary>
	internal static string SideName(int i)
	{
		if (i == 0) {
			return "this";
		}
		if (i == 1) {
			return "left";
		}
		if (i == 2) {
			return "up";
		}
		if (i == 3) {
			return "right";
		}
		return "down";
	}

}
