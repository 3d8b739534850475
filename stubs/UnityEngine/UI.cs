// Stand-in for the Unity engine (not Unity itself): the few UI components the game uses; draws nothing.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        Material assigned;
        public Material material { get => assigned ?? (assigned = new Material("Default UI Material")); set => assigned = value; }
    }

    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.black;
    }

    /// <summary>Calls its onClick listeners when clicked.</summary>
    public class Button : Behaviour, IPointerClickHandler
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();

        public class ButtonClickedEvent
        {
            event Action listeners;
            public void AddListener(Action listener) => listeners += listener;
            public void Invoke() => listeners?.Invoke();
        }
    }
}
