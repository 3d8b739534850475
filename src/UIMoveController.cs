/*
 * Shows the window for the current state and hides the previous one each time ControlManager
 * raises its state change event.
 */
using UnityEngine;

public class UIMoveController : MonoBehaviour
{

    [SerializeField]GameObject[] windows;
    Transform[] hovers;
    int olds;
    int news;
    // Start is called before the first frame update
    void Start()
    {
        olds = 1;
        hovers = new Transform[windows.Length];
        for(int x = 0; x < windows.Length; x++)
        {
            if (windows[x].transform.childCount > 0)
            {
                hovers[x] = windows[x].transform.Find("HoverButton");
            }
        }

        ControlManager.current.onStateChange += StateChange;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Windows are indexed by state - 1, so the state must be at least 1. olds starts at 1, which
    /// treats the first window as open at start.
    /// </summary>
    void StateChange()
    {
        news = InfoHolder.GetState();

        windows[olds - 1].SetActive(false);
        windows[news - 1].SetActive(true);


        olds = news;
    }

    public void StartMove(int oldstate, int newstate)
    {
    }
}
