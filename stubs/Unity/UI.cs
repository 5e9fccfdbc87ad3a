// A plain stand-in for the Unity engine: UnityEngine.UI (Graphic, Image, Text, Button, InputField, CanvasScaler holding their state)
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
        public bool preserveAspect { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class TextGenerator
    {
        internal string text = "";
        /// <summary>Without layout, one line a line break.</summary>
        public int lineCount => text.Split('\n').Length;
    }

    public class Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public TextGenerator cachedTextGenerator => new TextGenerator { text = value };
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Every state color starts white here; Unity's default block tints the highlighted,
        /// pressed and disabled states.
        /// </summary>
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.white };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// Setting text raises no change event here, unlike Unity's InputField, which invokes
        /// onValueChanged.
        /// </summary>
        public string text { get; set; } = "";
        public bool isFocused { get; set; }
    }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }
}
