// Stand-in for Unity's Canvas, CanvasGroup and RenderMode (UnityEngine) and CanvasScaler and GraphicRaycaster
// (UnityEngine.UI): a root canvas sizes its RectTransform to the screen (scale factor 1); nothing is rendered.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get => RenderMode.ScreenSpaceOverlay; set => Fit(); }
        public float scaleFactor => 1f;
        public int sortingOrder { get; set; }

        public bool isRootCanvas
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c && c.enabled) return false;
                return true;
            }
        }

        internal override void Send(string message)
        {
            if (message == "Awake" && !(transform is RectTransform)) gameObject.AddComponent(typeof(RectTransform));
            if (message == "OnEnable") Fit();
        }

        /// <summary>A root canvas covers the screen.</summary>
        internal void Fit()
        {
            if (owner == null || !isRootCanvas || !(transform is RectTransform rt)) return;
            var size = new Vector2(Screen.width, Screen.height);
            var centre = size / 2f;
            if (rt.anchorMin == Vector2.zero && rt.anchorMax == Vector2.zero && rt.sizeDelta == size && rt.anchoredPosition == centre && rt.localScale == Vector3.one) return;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = centre;
            rt.localScale = Vector3.one;
        }
    }

    /// <summary>Nothing here sets a group's settings, so groups never block interaction or raycasts.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.UI
{
    /// <summary>Constant pixel size: keeps the root canvas fitted to the screen.</summary>
    public class CanvasScaler : UIBehaviour
    {
        protected override void OnEnable() => Handle();
        protected virtual void Update() => Handle();

        void Handle()
        {
            if (owner == null || !isActiveAndEnabled) return;
            var canvas = GetComponent<Canvas>();
            if (canvas != null && canvas.isRootCanvas) canvas.Fit();
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
