/*
 * Stand-in for Unity's UI modules (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems)
 * and TextMeshPro (TMPro), which no package registry serves. Components only hold their values;
 * nothing is drawn. A button's onClick runs its listeners when invoked, as the event system does
 * on a click, and TMP_Settings holds a default font asset as a project with TextMeshPro does.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Button : UIBehaviour
    {
        public Graphic targetGraphic { get; set; }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent : Events.UnityEvent
        {
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }

        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        private void Awake()
        {
            if (current == null) current = this;
        }
    }

    public class StandaloneInputModule : UIBehaviour
    {
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Center = 514 }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; } = new TMP_FontAsset { name = "LiberationSans SDF" };
    }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; }
        public string text { get; set; }
        public TextAlignmentOptions alignment { get; set; }
    }
}
