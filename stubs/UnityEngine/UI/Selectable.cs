// Stand-in for Unity UI's Selectable and Button: state only; a button is pressed by onClick.Invoke().
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite pressedSprite;
    }

    public class Selectable : EventSystems.UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public SpriteState spriteState;

        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }
    }

    /// <summary>
    /// Unlike Unity's Button, nothing here invokes onClick on a click or submit.
    /// </summary>
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
