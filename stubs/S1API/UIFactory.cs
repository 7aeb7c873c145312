// Stands in for S1API's UI helpers: a small working replacement of S1API, written from the
// mod's calls. Each call makes a named UI object under the parent.
using UnityEngine;
using UnityEngine.UI;

namespace S1API.UI
{
    public static class UIFactory
    {
        public static GameObject Panel(string name, Transform parent, Color bgColor)
        {
            var go = Make(name, parent);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            go.AddComponent<Image>().color = bgColor;
            return go;
        }

        public static UnityEngine.UI.Text Text(string name, string content, Transform parent, int fontSize, TextAnchor anchor, FontStyle style)
        {
            var t = Make(name, parent).AddComponent<UnityEngine.UI.Text>();
            t.text = content;
            return t;
        }

        // The list's content: a child "Content" of the scrolling object.
        public static RectTransform ScrollableVerticalList(string name, Transform parent, out ScrollRect scrollRect)
        {
            var go = Make(name, parent);
            scrollRect = go.AddComponent<ScrollRect>();
            var content = Make("Content", go.transform).GetComponent<RectTransform>();
            return content;
        }

        private static GameObject Make(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
