// Stand-in for the engine's UI graphics (UnityEngine.UI Graphic, Image, RawImage, LayoutRebuilder) and
// the UnityEngine Canvas and CanvasGroup: colour, sprite, fill amount, texture, group alpha,
// interactable and raycast blocking, plus CanvasGroup.IsVisible, the check the console uses.
using System;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }

        // True when the object is active in the hierarchy and no enabled CanvasGroup on it or on one of
        // its parents has alpha 0: what the screen would show.
        public static bool IsVisible(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            return AllGroups(go.transform, g => g.alpha > 0f);
        }

        // True when every enabled CanvasGroup on t and its parents passes the test.
        internal static bool AllGroups(Transform t, Func<CanvasGroup, bool> test)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !test(g)) return false;
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class LayoutRebuilder
    {
        // The engine recomputes the sizes that layout groups and size fitters give under the root. This
        // stand-in has no layout components, so sizes are only what was set, and there is nothing to redo.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) throw new ArgumentNullException(nameof(layoutRoot));
        }
    }
}
