/*
 * Animates a menu button on hover and click, and turns clicks into state changes through
 * InfoHolder and ControlManager. A main button sets the state to its enum value plus one, so menu
 * maps to 0 and bridgeincline to 5. It also sets its sub-state, then fires StateChange and
 * StateStateChange. A sub button sets only the sub-state. Each button slides a shared highlight to
 * itself, and sub buttons also move a text label. The event handlers replay this animation when
 * the state changes elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    enum States { menu = -1 , water, ground, path, building, bridgeincline, fence}
    [SerializeField]GameObject icon;
    Material mat;
    Image img;
    bool hover;
    bool clicked;
    float timer;
    RectTransform rt;
    RectTransform childrt;
    Image childimg;
    Vector2 homePos;
    Vector2 largePos;
    Quaternion largeRot;
    bool click;
    float clicktimer;
    Color homecolor;
    Color nothomecolor;
    Vector3 homeScale;

    /// <summary>
    /// Sub buttons listen for sub-state changes only while enabled. Main buttons listen for state
    /// changes from Start onward.
    /// </summary>
    [SerializeField] bool subbutton;
    [SerializeField] int statestate;
    UIMoveController umc;

    [SerializeField] GameObject menuopen;
    [SerializeField] States state;

    [SerializeField]GameObject hoverbutton;
    [SerializeField]GameObject textbutton;
    [SerializeField]string name;
    Text txt;
    RectTransform hoverbuttonrt;
    Vector2 lasthoverpos;
    int oldstate;
    RectTransform textboxrt;
    Vector3 lasttextboxpos;
    // Start is called before the first frame update
    void Start()
    {
        if (!subbutton)
        {
            ControlManager.current.onStateChange += OnStateChange;
        }
        rt = GetComponent<RectTransform>();

        childrt = icon.GetComponent<RectTransform>();
        childimg = icon.GetComponent<Image>();

        img = GetComponent<Image>();
        // The material is copied, so toggling its keyword on hover affects only this button.
        mat = Instantiate(img.material);
        img.material = mat;

        homePos = rt.sizeDelta;
        // The hovered size is 4% larger. With timer rising by 8 per second, growing and shrinking
        // each take an eighth of a second.
        largePos = rt.sizeDelta * 1.04f;

        timer = 1f;
        largeRot = Quaternion.Euler(new Vector3(0, 0, -10));

        homecolor = img.color;
        homeScale = rt.localScale;

        nothomecolor = new Color(247f / 255f, 245f / 255f, 231f / 255f);

        hoverbuttonrt = hoverbutton.GetComponent<RectTransform>();
        txt = textbutton.GetComponentInChildren<Text>();
        textboxrt = textbutton.GetComponent<RectTransform>();
        lasttextboxpos = textboxrt.anchoredPosition;
    }

    private void Update()
    {
        if (hover && timer <= 1f)
        {

            timer += Time.deltaTime * 8;

            rt.sizeDelta = Vector2.Lerp(homePos, largePos, timer);
            childrt.rotation = Quaternion.Lerp(Quaternion.identity, largeRot, timer);
            if (subbutton)
            {
                // The label moves at double rate and reaches 208 units above the button after a
                // sixteenth of a second.
                textboxrt.anchoredPosition = Vector2.Lerp(lasttextboxpos, rt.anchoredPosition + Vector2.up * 208, timer*2f);
            }
        }
        else if (!hover && timer <= 1f)
        {

            timer += Time.deltaTime * 8;

            rt.sizeDelta = Vector2.Lerp(largePos, homePos, timer);
            childrt.rotation = Quaternion.Lerp(largeRot, Quaternion.identity, timer);
        }
        else if(timer >= 1 && subbutton)
        {
            // Stores where the label rests, so the next slide starts from there.
            lasttextboxpos = textboxrt.anchoredPosition;
        }
        // The click animation lasts a quarter second. Along the curve from InfoHolder.GetAC(0),
        // the scale shrinks toward two thirds, the colour shifts toward the cream tone and the
        // icon fades toward 30% alpha. The highlight follows curve 1.
        if (click && clicktimer < 1)
        {
            clicktimer = clicktimer + Time.deltaTime*4;
            mat.DisableKeyword("USE_TEXTURE_ON"); //just in case
            float f = InfoHolder.GetAC(0).Evaluate(clicktimer);
            rt.localScale = Vector3.Lerp(homeScale, homeScale/1.5f, f);
            img.color = Color.Lerp(homecolor, nothomecolor, f);
            childimg.color = Color.Lerp(Color.white, new Color(1, 1, 1, 0.3f), f);
            if (state != States.menu)
            {
                hoverbuttonrt.localPosition = Vector3.Lerp(lasthoverpos, rt.localPosition, InfoHolder.GetAC(1).Evaluate(clicktimer));
            }
        }
        else if (click)
        {
            click = false;
        }
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.I))
        {
            oldstate = InfoHolder.GetState();
        }
    }
    /// <summary>
    /// Replays the selection for the sub button that matches the current state and sub-state.
    /// Components are fetched here if Start has not yet set them.
    /// </summary>
    void OnStateStateChange()
    {
        if(InfoHolder.GetState() == (int)state+1 && InfoHolder.GetStateState() == statestate && subbutton)
        {
            if(txt == null)
            {
                txt = textbutton.GetComponentInChildren<Text>();
                textboxrt = textbutton.GetComponent<RectTransform>();
                hoverbuttonrt = hoverbutton.GetComponent<RectTransform>();
                rt = GetComponent<RectTransform>();
                img = GetComponent<Image>();
            }
            txt.text = name;
            textboxrt.anchoredPosition = rt.anchoredPosition + Vector2.up * 208;


            InfoHolder.GetSound(1).Play();
            click = true;
            clicktimer = 0f;
            lasthoverpos = hoverbuttonrt.localPosition;
            hoverbutton.GetComponent<Image>().color = img.color; //sets color
        }
    }
    /// <summary>
    /// Runs for the main button whose state is now current. A move is requested only if the state
    /// differs from oldstate.
    /// </summary>
    void OnStateChange()
    {
        if (InfoHolder.GetState() == (int)state+1 && !subbutton)
        {
            int newstate = InfoHolder.GetState();

            if (umc == null)
            {
                umc = InfoHolder.GetControlManager().GetComponent<UIMoveController>();
            }

            if (newstate != oldstate)
            {
                umc.StartMove(oldstate, newstate);
            }


            click = true;
            clicktimer = 0f;
            lasthoverpos = hoverbuttonrt.localPosition;
            hoverbutton.GetComponent<Image>().color = img.color; //sets color
            InfoHolder.GetSound(1).Play();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        timer = 0f;
        mat.EnableKeyword("USE_TEXTURE_ON");
        hover = true;
        txt.text = name;
        InfoHolder.GetSound(0).Play();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hover = false;
        timer = 0f;
        mat.DisableKeyword("USE_TEXTURE_ON");
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        HandleClick();
    }

    /// <summary>
    /// A sub button that is already the current selection when it wakes puts the highlight and
    /// label on itself at once, without animation. It fetches its own components because Start has
    /// not yet run.
    /// </summary>
    private void Awake()
    {
        if (subbutton && InfoHolder.GetState() == (int)state+1 && InfoHolder.GetStateState() == statestate)
        {
            txt = textbutton.GetComponentInChildren<Text>();
            textboxrt = textbutton.GetComponent<RectTransform>();
            hoverbuttonrt = hoverbutton.GetComponent<RectTransform>();
            rt = GetComponent<RectTransform>();
            img = GetComponent<Image>();
            hoverbuttonrt.localPosition = rt.localPosition; //skips animation
            hoverbutton.GetComponent<Image>().color = img.color; //sets color
            txt.text = name;
            textboxrt.anchoredPosition = rt.anchoredPosition + Vector2.up * 208;
        }
    }

    /// <summary>
    /// Subscribing here and leaving in OnDisable means hidden sub buttons ignore sub-state changes.
    /// </summary>
    private void OnEnable()
    {
        if (subbutton)
        {
            ControlManager.current.onStateStateChange += OnStateStateChange;
        }
    }

    private void OnDisable()
    {
        if (subbutton)
        {
            ControlManager.current.onStateStateChange -= OnStateStateChange;
        }
    }
    /// <summary>
    /// StateChange fires before StateStateChange, so sub-state handlers such as the placer's see
    /// the new state. The menu button changes no state and only shows menuopen.
    /// </summary>
    void HandleClick()
    {
        if (state != States.menu)
        {
            if (!subbutton)
            {
                oldstate = InfoHolder.GetState();
                InfoHolder.SetState((int)state + 1);
                InfoHolder.SetStateState(statestate);
                int newstate = (int)state+1;


                if (umc == null)
                {
                    umc = InfoHolder.GetControlManager().GetComponent<UIMoveController>();
                }

                if (newstate != oldstate)
                {
                    umc.StartMove(oldstate, newstate);
                }

                ControlManager.current.StateChange();
                ControlManager.current.StateStateChange();
            }
            else
            {
                InfoHolder.SetStateState(statestate);
                ControlManager.current.StateStateChange();
            }
        }
        click = true;
        clicktimer = 0f;
        if (state != States.menu)
        {
            lasthoverpos = hoverbuttonrt.localPosition;
            hoverbutton.GetComponent<Image>().color = img.color; //sets color

        }
        else
        {
            menuopen.SetActive(true);
        }
        InfoHolder.GetSound(1).Play();
    }
}
