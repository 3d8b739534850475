/*
 * Shows a message sent through ControlManager's onSendPlayerMessage. The text goes into the first
 * Text only, and both Text and Image pairs take the set colors. They stay for 0.025 s per
 * character, then fade to transparent over one second.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlayerMessages : MonoBehaviour {

    [SerializeField]
    private GameObject[] textchild;

    Text txt;
    Image img;

    Text txt2;
    Image img2;

    [SerializeField]
    private Color mycolor;
    [SerializeField]
    private Color soncolor;

    Color mycolora;
    Color soncolora;

    float timer=0;
    bool display;

    void Start(){
        ControlManager.current.onSendPlayerMessage += SendPlayerMessage;
        txt = textchild[0].GetComponent<Text>();
        txt2 = textchild[1].GetComponent<Text>();
        img = GetComponent<Image>();
        img2 = textchild[2].GetComponent<Image>();
        
        // Transparent copies of the two colors, used as fade targets.
        mycolora = new Color(mycolor.r,mycolor.g,mycolor.b,0);
        soncolora = new Color(soncolor.r,soncolor.g,soncolor.b,0);
    }

    private void SendPlayerMessage(string id){
        display=true;
        txt.text=id;
        img.color=mycolor;
        txt.color=soncolor;
        img2.color=mycolor;
        txt2.color=soncolor;
        timer=0;
    }

    void Update(){
        if (display){
            timer+=Time.deltaTime;
            // A 40-character message holds for 1 s, fades from 1 s to 2 s, and display turns off
            // after 2 s; Color.Lerp clamps its t, so the colors stop at transparent.
            float holdtime = 0.025f*txt.text.Length;
            if (timer>holdtime){
                img.color = Color.Lerp(mycolor,mycolora,timer-holdtime);
                txt.color = Color.Lerp(soncolor,soncolora,timer-holdtime);
                img2.color = img.color;
                txt2.color = txt.color;
            }
            if (timer>(holdtime+1f)){
                display=false;
            }
        }
    }

}
