// A plain stand-in for TextMesh Pro: TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField holding their state
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Left = 513, Center = 514 }

    public class TMP_TextInfo
    {
        internal string text = "";
        /// <summary>Without layout, one line a line break.</summary>
        public int lineCount => text.Length == 0 ? 0 : text.Split('\n').Length;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public bool enableWordWrapping { get; set; } = true;
        public bool isTextOverflowing => false;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TMP_TextInfo textInfo => new TMP_TextInfo { text = value };
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        string value = "";
        public string text { get => value; set { this.value = value ?? ""; onValueChanged.Invoke(this.value); } }
        TMP_Text shown;
        /// <summary>The text that shows the value; one on the field's object when the scene names none.</summary>
        public TMP_Text textComponent { get => shown != null ? shown : shown = gameObject.AddComponent<TextMeshProUGUI>(); set => shown = value; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public bool isFocused { get; set; }
    }
}
