/*
 * Turns a bridge or incline's mesh and box colliders on only in state 5, so it can be clicked and
 * removed only then. It follows the global state through ControlManager events. A left click
 * removes it when the sub-state is 4, and a right click removes it at any time in state 5. Each
 * removal reports value through BuildingRemove and then destroys the object.
 */
using UnityEngine;

public class BridgeInclineCollisionControl : MonoBehaviour
{
	private MeshCollider mc;
	private BoxCollider bc;
	private int statestate;
	private int state;
	[SerializeField] private int value;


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
		// Awake runs before Start subscribes, so this call sets the colliders from the current
		// state straight away.
		StateChange();
	}
	private void StateStateChange()
	{
		if (state == 5)
		{
			statestate = InfoHolder.GetStateState();
		}
	}

	private void StateChange()
	{
		state = InfoHolder.GetState();
		Debug.Log(state);
		if (state == 1 || state == 2)
		{
			mc.enabled = false;
			bc.enabled = false;
		}
		else if (state == 3 || state == 4)
		{
			mc.enabled = false;
			bc.enabled = false;
		}
		else if (state == 5)
		{
			bc.enabled = true;
			mc.enabled = true;
		}
	}

	private void OnMouseDown()
	{
		if (statestate == 4 && state == 5)
		{
			ControlManager.current.BuildingRemove(value);
			Destroy(gameObject);
		}
	}

	private void OnMouseOver()
	{
		if (Input.GetMouseButtonDown(1) && InfoHolder.GetState() == 5)
		{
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
