/*
 * Keeps global game state in static fields: the current state index, a sub-state per state,
 * whether clicks act and in which mode, a loading flag, and shared references that other scripts
 * store once and read back through getters. These are animation curves, sounds, the terrain
 * texture and the control manager object. Init must run before the sub-state accessors, because
 * statestates is null until Init allocates it.
 */
using UnityEngine;

public static class InfoHolder {

    static int state = 1; //0 = startscreen, 1 = main

    static bool click = false; //Wheter clicking events do something or not
    static int clickmode = 0; //0 = adjust terrain


    static int[] statestates; //Which part of which state we're on

    static bool loading;

    static AnimationCurve[] ac;
    static AudioSource[] sounds;

    static Texture2D tex; //The terrain texture ingame

    static GameObject controlmanager;

    public static void Init(){
        // Seven slots, so state must stay in 0 to 6 for SetStateState and GetStateState; the
        // initial state of 1 fits.
        statestates = new int[7];
        statestates[0] = 0;
        statestates[1] = 0;
        statestates[2] = 0;
        statestates[3] = 0;
        statestates[4] = 0;
        statestates[5] = 0;
        statestates[6] = 0;
    }

    public static void SetLoading(bool i){
        loading = i;
    }

    public static bool GetLoading(){
        return loading;
    }

    public static void SetState(int i){
        state = i;
    }

    public static int GetState(){
        return state;
    }

    public static void SetStateState(int i){
        // Writes the slot of whichever state is current, so switch with SetState first.
        statestates[state] = i;
        Debug.Log(state+", "+i);
    }

    public static int GetStateState(){
        return statestates[state];
    }

    public static void SetClick(bool i){
        click = i;
    }

    public static bool GetClick(){
        return click;
    }

    public static void SetClickMode(int i){
        clickmode = i;
    }

    public static int GetClickMode(){
        return clickmode;
    }

    public static void SetAC(AnimationCurve[] a){
        ac = a;
    }

    public static AnimationCurve GetAC(int i){
        // The index is not range-checked here; it must fall inside the array stored by SetAC.
        return ac[i];
    }

    public static void SetSounds(AudioSource[] s){
        sounds = s;
    }

    public static AudioSource GetSound(int i){
        return sounds[i];
    }

    public static void SetTexture(Texture2D t){
        tex = t;
    }

    public static Texture2D GetTexture(){
        return tex;
    }

    public static void SetControlManager(GameObject cm){
        controlmanager = cm;
    }

    public static GameObject GetControlManager(){
        return controlmanager;
    }


    
}
