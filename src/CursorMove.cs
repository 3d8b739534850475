using UnityEngine;

/// <summary>
/// Moves the cursor onto the tile under the pointer each frame, and on a state change shows the
/// building placer in state 4 and the slope and incline placer in state 5, hiding each otherwise.
/// </summary>
public class CursorMove : MonoBehaviour
{
    [SerializeField] private GameObject buildingplacer;
    [SerializeField] private GameObject slopeinclineplacer;

    // Start is called before the first frame update
    void Start()
    {
        ControlManager.current.onStateChange += StateChange;
    }

    // Update is called once per frame
    void Update()
    {
        RaycastHit hit;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit) && hit.collider.GetComponent<CubeInfoHolder>() != null)
        {
            transform.position = hit.collider.transform.position;
        }
    }

    private void StateChange()
    {
        // SetActive does nothing when the placer is already shown or hidden.
        buildingplacer.SetActive(InfoHolder.GetState() == 4);
        slopeinclineplacer.SetActive(InfoHolder.GetState() == 5);
    }
}
