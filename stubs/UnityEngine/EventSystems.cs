// Stand-in for Unity's event system (UnityEngine.EventSystems): UIBehaviour, EventSystem with its input modules and
// selection, the handler interfaces, and the hierarchy dispatch the driver's Click/Hover use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;

        /// <summary>A plain Transform is swapped for a RectTransform the first time it is needed.</summary>
        internal RectTransform UiRect => transform as RectTransform ?? (RectTransform)gameObject.AddComponent(typeof(RectTransform));
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The event system argument is dropped. Unity's BaseEventData keeps it and exposes the
        /// current input module and the selected object through it; this stub has neither.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 delta { get; set; }
    }

    public class BaseRaycaster : UIBehaviour { }

    public class BaseInput : UIBehaviour
    {
        /// <summary>
        /// Every axis reads 0 and no button is ever down. Unity's BaseInput forwards these calls to
        /// the Input class, so real keys and axes count there.
        /// </summary>
        public virtual float GetAxisRaw(string axisName) => 0f;
        public virtual bool GetButtonDown(string buttonName) => false;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        /// <summary>The object the pointer is over, as this module last saw it.</summary>
        internal GameObject pointerOver;

        public BaseInput inputOverride { get; set; }

        public abstract void Process();
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void ActivateModule() { }

        /// <summary>The pointer leaves whatever it was over.</summary>
        public virtual void DeactivateModule()
        {
            if (pointerOver) EventDispatch.MovePointer(this, null);
            pointerOver = null;
        }

        public virtual bool IsModuleSupported() => true;
    }

    /// <summary>Pointer input comes from the driver; no button ever reports submit or cancel.</summary>
    public class StandaloneInputModule : BaseInputModule
    {
        public override void Process() { }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        GameObject selected;
        BaseInputModule module;
        bool selecting;

        /// <summary>The most recently enabled event system.</summary>
        public static EventSystem current => systems.Count > 0 ? systems[systems.Count - 1] : null;

        public GameObject currentSelectedGameObject => selected;
        public BaseInputModule currentInputModule => module;
        public bool alreadySelecting => selecting;

        protected override void OnEnable()
        {
            systems.Remove(this);
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            if (module) module.DeactivateModule();
            module = null;
            systems.Remove(this);
        }

        protected virtual void Update()
        {
            if (current != this) return;
            var active = ActiveModule();
            if (active) active.Process();
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>OnDeselect to the old object, OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            if (ReferenceEquals(selected, this.selected) && (selected == null || this.selected)) return;
            selecting = true;
            try
            {
                var old = this.selected;
                if (old) EventDispatch.Execute<IDeselectHandler>(old, h => h.OnDeselect(pointer));
                this.selected = selected;
                if (selected) EventDispatch.Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            finally
            {
                selecting = false;
            }
        }

        /// <summary>The first enabled module here whose ShouldActivateModule is true becomes the current one.</summary>
        internal BaseInputModule ActiveModule()
        {
            if (!isActiveAndEnabled) return null;
            var first = GetComponents<BaseInputModule>().FirstOrDefault(m => m && m.enabled && m.IsModuleSupported() && m.ShouldActivateModule());
            if (first && first != module) ChangeEventModule(first);
            return first;
        }

        void ChangeEventModule(BaseInputModule module)
        {
            if (this.module == module) return;
            if (this.module) this.module.DeactivateModule();
            if (module) module.ActivateModule();
            this.module = module;
        }
    }

    /// <summary>Sends an event to the live handlers on one object, or on the nearest object up the hierarchy
    /// that has one; a handler's exception is logged, not thrown.</summary>
    internal static class EventDispatch
    {
        static bool Live(Component c) => c && (!(c is Behaviour b) || b.isActiveAndEnabled);

        internal static void Execute<T>(GameObject target, Action<T> send) where T : IEventSystemHandler
        {
            if (!target || !target.activeInHierarchy) return;
            foreach (var h in target.GetComponents<T>().Where(h => Live(h as Component)).ToList())
            {
                if (h is Component c && !Live(c)) continue;
                try { send(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static GameObject GetHandler<T>(GameObject start) where T : IEventSystemHandler
        {
            for (var t = start ? start.transform : null; t != null; t = t.parent)
                if (t.gameObject.GetComponents<T>().Any(h => Live(h as Component))) return t.gameObject;
            return null;
        }

        /// <summary>Pointer-exit to the objects left (from the old object up to the shared parent), then
        /// pointer-enter to the objects entered, outermost first.</summary>
        internal static void MovePointer(BaseInputModule module, GameObject target)
        {
            var old = module.pointerOver;
            if (old && old == target) return;
            var data = new PointerEventData(null);
            var newChain = Chain(target);
            if (old)
            {
                foreach (var go in Chain(old))
                {
                    if (newChain.Contains(go)) break;
                    Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
                }
            }
            module.pointerOver = target ? target : null;
            var oldChain = Chain(old);
            for (int i = newChain.Count - 1; i >= 0; i--)
            {
                var go = newChain[i];
                if (!oldChain.Contains(go)) Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
            }
        }

        static List<GameObject> Chain(GameObject go)
        {
            var list = new List<GameObject>();
            for (var t = go ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
            return list;
        }
    }
}
