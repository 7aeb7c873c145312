// Stand-in for the Unity engine's UI components: graphics (text, image), scroll views and layout
// elements as plain data on RectTransform objects.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;

        // UI components live on a RectTransform: one is made if the object has a plain transform.
        public RectTransform rectTransform
        {
            get
            {
                if (gameObject == null) return null;
                return transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
            }
        }
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public bool supportRichText { get; set; } = true;
    }

    public class LayoutElement : Behaviour
    {
        public float preferredHeight { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
    }

    public class ScrollRect : Behaviour
    {
        public float scrollSensitivity { get; set; } = 1f;
    }
}
