/*
 * A UI button that hides gobject and plays sound 1 on click. On hover it enables a texture keyword
 * on its own material, plays sound 0 and grows to 110% size over an eighth of a second, shrinking
 * back on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OkButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

    [SerializeField]
    private GameObject gobject;

    public void OnPointerClick (PointerEventData eventData){
        gobject.SetActive(false);
        InfoHolder.GetSound(1).Play();
    }

    void Start(){
        img=GetComponent<Image>();
        // A copy, so the keyword toggle changes only this button and not others sharing the
        // material.
        mat = Instantiate(img.material);
        img.material = mat;
        // Starting above 1 keeps Update idle until the first enter or exit resets it.
        timer=2f;
        rt=GetComponent<RectTransform>();
        homePos = rt.sizeDelta;
        largePos = rt.sizeDelta * 1.1f;
    }


    public void OnPointerEnter (PointerEventData eventData)
    {
        mat.EnableKeyword("USE_TEXTURE_ON");
        InfoHolder.GetSound(0).Play();
        timer=0;
        hover=true;
    }

    public void OnPointerExit (PointerEventData eventData)
    {
        mat.DisableKeyword("USE_TEXTURE_ON");
        timer=0;
        hover=false;
    }

    void Update(){
        if (hover){
            if (timer<=1f){
                // At 8 per second the lerp goes from 0 to 1 in 0.125 s.
                timer+=Time.deltaTime*8f;
                rt.sizeDelta = Vector2.Lerp(homePos,largePos,timer);
            }
        }else{
            if (timer<=1f){
                timer+=Time.deltaTime*8f;
                rt.sizeDelta = Vector2.Lerp(largePos,homePos,timer);
            }
        }
    }

private Image img;
private Material mat;
private float timer;
private bool hover;

private Vector2 homePos;
private Vector2 largePos;
private RectTransform rt;
}
