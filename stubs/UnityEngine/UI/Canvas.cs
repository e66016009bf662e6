// Stand-in for Unity's Canvas, CanvasGroup and CanvasRenderer: nothing is drawn, they hold what is set. A
// CanvasGroup that is not interactable makes the Selectables below it not interactable, as in the engine.
namespace UnityEngine
{
    public enum RenderMode
    {
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        private RenderMode _renderMode;
        private int _sortingOrder;
        private Camera _worldCamera;

        public RenderMode renderMode
        {
            get => _renderMode;
            set => _renderMode = value;
        }

        public int sortingOrder
        {
            get => _sortingOrder;
            set => _sortingOrder = value;
        }

        public Camera worldCamera
        {
            get => _worldCamera;
            set => _worldCamera = value;
        }

        /// <summary>Layout is not computed here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;
        private bool _interactable = true;

        public float alpha
        {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => _interactable;
            set => _interactable = value;
        }
    }
}
