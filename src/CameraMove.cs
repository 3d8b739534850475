/*
 * Moves the camera rig between three views with R and F and lets the player zoom. R steps up from
 * view 0 to 1 to 2 and F steps back down. Each step restarts a one-second blend from the rig's
 * current pose, shaped by InfoHolder's animation curve 2, and the top view also pushes the fog
 * out. Zoom slides the main camera back along its local z and adds the same amount to the fog
 * start distance.
 */
using UnityEngine;

public class CameraMove : MonoBehaviour
{
	[SerializeField] private Vector3 pos1;
	[SerializeField] private Vector3 rot1;
	[SerializeField] private Vector3 pos2;
	[SerializeField] private Vector3 rot2;
	private int state;
	private float timer;
	private bool movingup;
	private bool movingdown;
	private Vector3 homePos;
	private Vector3 homeRot;
	private float zoom;
	private float fogdist;

	// Start is called before the first frame update
	void Start()
	{
		state = 0;
		homePos = transform.localPosition;
		homeRot = transform.localEulerAngles;
		fogdist = 16.7f;
	}

	// Update is called once per frame
	void Update()
	{
		if (Input.GetAxis("Mouse ScrollWheel") != 0 || Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.Equals))
		{
			// The scroll wheel and the minus and equals keys all change zoom, which stays within 0
			// to 10; at 5 the camera sits 5 units back and fog starts 5 units farther out.
			zoom = Mathf.Clamp(zoom - Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * 400, 0, 10);
			if (Input.GetKey(KeyCode.Minus))
			{
				zoom += Time.deltaTime * 20;
			}
			if (Input.GetKey(KeyCode.Equals))
			{
				zoom -= Time.deltaTime * 20;
			}
			zoom = Mathf.Clamp(zoom, 0, 10);
			Camera.main.transform.localPosition = Vector3.Lerp(Vector3.zero, Vector3.back * 10, zoom / 10);
			RenderSettings.fogStartDistance = fogdist + zoom;
		}
		if (Input.GetKeyDown(KeyCode.R) && state == 0)
		{
			state = 1;
			timer = 0;
			movingup = true;
			movingdown = false;
			// The current pose becomes the blend's start, so a key pressed partway through a blend
			// carries on from where the rig is.
			homePos = transform.localPosition;
			homeRot = transform.localEulerAngles;
		}
		else if (Input.GetKeyDown(KeyCode.R) && state == 1)
		{
			state = 2;
			timer = 0;
			movingup = true;
			movingdown = false;
			homePos = transform.localPosition;
			homeRot = transform.localEulerAngles;
		}
		else if (Input.GetKeyDown(KeyCode.F) && state == 1)
		{
			state = 0;
			timer = 0;
			movingup = false;
			movingdown = true;
			homePos = transform.localPosition;
			homeRot = transform.localEulerAngles;
		}
		else if (Input.GetKeyDown(KeyCode.F) && state == 2)
		{
			state = 1;
			timer = 0;
			movingup = false;
			movingdown = true;
			homePos = transform.localPosition;
			homeRot = transform.localEulerAngles;
		}
		// The curve is sampled at timer, so its shape over 0 to 1 sets the easing; past 1 the
		// blend stops and the last pose stays.
		if (movingup && timer <= 1)
		{
			timer += Time.deltaTime;
			float value = InfoHolder.GetAC(2).Evaluate(timer);
			if (state == 1)
			{
				transform.localPosition = Vector3.Lerp(homePos, pos2, value);
				transform.localEulerAngles = Vector3.Lerp(rot1, rot2, value);
			}
			else if (state == 2)
			{
				transform.localPosition = Vector3.Lerp(homePos, pos2 + Vector3.up * 10, value);
				transform.localEulerAngles = rot2;
				// Rising to view 2 lifts the rig 10 units above pos2 and moves the fog start from
				// 16.7 to 31.
				fogdist = Mathf.Lerp(16.7f, 31, value);
				RenderSettings.fogStartDistance = fogdist + zoom;
			}
		}
		else if (movingup && timer > 1)
		{
			movingup = false;
			timer = 0;
		}
		if (movingdown && timer <= 1)
		{
			timer += Time.deltaTime;
			float value = InfoHolder.GetAC(2).Evaluate(timer);
			if (state == 1)
			{
				transform.localPosition = Vector3.Lerp(homePos, pos2, value);
				transform.localEulerAngles = rot2;
				fogdist = Mathf.Lerp(31, 16.7f, value);
				RenderSettings.fogStartDistance = fogdist + zoom;
			}
			else if (state == 0)
			{
				transform.localPosition = Vector3.Lerp(homePos, pos1, value);
				transform.localEulerAngles = Vector3.Lerp(rot2, rot1, value);
				fogdist = 16.7f;
				RenderSettings.fogStartDistance = fogdist + zoom;
			}
		}
		else if (movingdown && timer > 1)
		{
			movingdown = false;
			timer = 0;
		}
	}
}
