// Stand-in for Unity's event system (UnityEngine.EventSystems): UIBehaviour, EventSystem with its
// input modules and selection, BaseInput, pointer event data and the handler interfaces, plus the
// hierarchy dispatch the driver's Click/Hover/Drag use. Pointer input comes from the driver only.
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
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => destroyed;

        /// <summary>UI components live on a RectTransform; a plain Transform is swapped for one
        /// the first time it is needed.</summary>
        internal RectTransform UiRect => transform as RectTransform ?? (RectTransform)gameObject.AddComponent(typeof(RectTransform));
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() => m_Used = true;
        public virtual void Reset() => m_Used = false;
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem system;
        public BaseEventData(EventSystem eventSystem) { system = eventSystem; }
        public BaseInputModule currentInputModule => system ? system.currentInputModule : null;
        public GameObject selectedObject
        {
            get => system ? system.currentSelectedGameObject : null;
            set { if (system) system.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; } = -1;
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public List<GameObject> hovered { get; } = new List<GameObject>();
    }

    public class BaseRaycaster : UIBehaviour { }

    /// <summary>Reads input for a module; a module's inputOverride replaces it.</summary>
    public class BaseInput : UIBehaviour
    {
        public virtual float GetAxisRaw(string axisName) => Input.GetAxisRaw(axisName);
        public virtual bool GetButtonDown(string buttonName) => Input.GetButtonDown(buttonName);
        public virtual bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
        public virtual bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
        public virtual bool GetMouseButton(int button) => Input.GetMouseButton(button);
        public virtual Vector2 mousePosition => Input.mousePosition;
        public virtual Vector2 mouseScrollDelta => Input.mouseScrollDelta;
        public virtual bool mousePresent => Input.mousePresent;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        BaseInput defaultInput;
        BaseInput overrideInput;
        /// <summary>The object the pointer is over, as this module last saw it.</summary>
        internal GameObject pointerOver;

        /// <summary>Replaces the module's input; null goes back to the default BaseInput.</summary>
        public BaseInput inputOverride { get => overrideInput; set => overrideInput = value; }

        public BaseInput input
        {
            get
            {
                if (inputOverride) return inputOverride;
                if (!defaultInput)
                {
                    defaultInput = GetComponents<BaseInput>().FirstOrDefault(b => b.GetType() == typeof(BaseInput))
                                   ?? gameObject.AddComponent<BaseInput>();
                }
                return defaultInput;
            }
        }

        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void ActivateModule() { }

        /// <summary>The pointer leaves whatever it was over.</summary>
        public virtual void DeactivateModule()
        {
            var system = eventSystem;
            if (pointerOver) EventDispatch.MovePointer(this, system, null);
            pointerOver = null;
        }

        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() => true;
    }

    public class StandaloneInputModule : BaseInputModule
    {
        [SerializeField] string m_HorizontalAxis = "Horizontal";
        [SerializeField] string m_VerticalAxis = "Vertical";
        [SerializeField] string m_SubmitButton = "Submit";
        [SerializeField] string m_CancelButton = "Cancel";
        [SerializeField] float m_InputActionsPerSecond = 10f;
        [SerializeField] float m_RepeatDelay = 0.5f;

        public string horizontalAxis { get => m_HorizontalAxis; set => m_HorizontalAxis = value; }
        public string verticalAxis { get => m_VerticalAxis; set => m_VerticalAxis = value; }
        public string submitButton { get => m_SubmitButton; set => m_SubmitButton = value; }
        public string cancelButton { get => m_CancelButton; set => m_CancelButton = value; }
        public float inputActionsPerSecond { get => m_InputActionsPerSecond; set => m_InputActionsPerSecond = value; }
        public float repeatDelay { get => m_RepeatDelay; set => m_RepeatDelay = value; }

        /// <summary>Submit and cancel go to the selected object when the input reports the
        /// buttons; pointer input comes from the driver.</summary>
        public override void Process()
        {
            var system = eventSystem;
            if (!system || !system.sendNavigationEvents) return;
            var selected = system.currentSelectedGameObject;
            if (!selected) return;
            var data = new BaseEventData(system);
            if (input.GetButtonDown(m_SubmitButton)) EventDispatch.Execute<ISubmitHandler>(selected, h => h.OnSubmit(data));
            if (input.GetButtonDown(m_CancelButton)) EventDispatch.Execute<ICancelHandler>(selected, h => h.OnCancel(data));
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        [SerializeField] int m_DragThreshold = 10;
        GameObject selected;
        BaseInputModule module;
        bool selecting;

        /// <summary>The most recently enabled event system.</summary>
        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[systems.Count - 1] : null;
            set
            {
                if (value == null) return;
                systems.Remove(value);
                systems.Add(value);
            }
        }

        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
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

        protected virtual void Start()
        {
            if (m_FirstSelected && !selected) SetSelectedGameObject(m_FirstSelected);
        }

        protected virtual void Update()
        {
            if (current != this) return;
            var active = ActiveModule();
            if (active) active.Process();
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Deselects the old object and selects the new one, sending OnDeselect and
        /// OnSelect to their components.</summary>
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

        public bool IsPointerOverGameObject() => module && module.pointerOver;

        /// <summary>The first enabled module on this object whose ShouldActivateModule is true;
        /// it becomes the current module when it is not already.</summary>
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

    /// <summary>Sends an event to the components of one object, or to the nearest object up the
    /// hierarchy that handles it; a handler's exception is logged, not thrown.</summary>
    internal static class EventDispatch
    {
        static bool Live(Component c) => c && (!(c is Behaviour b) || b.isActiveAndEnabled);

        internal static bool Execute<T>(GameObject target, Action<T> send) where T : IEventSystemHandler
        {
            if (!target || !target.activeInHierarchy) return false;
            var handlers = target.GetComponents<T>().Where(h => Live(h as Component)).ToList();
            foreach (var h in handlers)
            {
                if (h is Component c && !Live(c)) continue;
                try { send(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        internal static GameObject GetHandler<T>(GameObject start) where T : IEventSystemHandler
        {
            for (var t = start ? start.transform : null; t != null; t = t.parent)
                if (t.gameObject.GetComponents<T>().Any(h => Live(h as Component))) return t.gameObject;
            return null;
        }

        internal static GameObject ExecuteHierarchy<T>(GameObject start, Action<T> send) where T : IEventSystemHandler
        {
            var handler = GetHandler<T>(start);
            if (handler) Execute(handler, send);
            return handler;
        }

        /// <summary>Moves the module's pointer onto target (null: off everything): pointer-exit goes
        /// to the objects left, from the old object up to the shared parent, pointer-enter to the
        /// objects entered.</summary>
        internal static void MovePointer(BaseInputModule module, EventSystem system, GameObject target)
        {
            var old = module.pointerOver;
            if (old && old == target) return;
            var data = new PointerEventData(system) { position = Input.mousePosition };
            var newChain = Chain(target);
            if (old)
            {
                foreach (var go in Chain(old))
                {
                    if (newChain.Contains(go)) break;
                    data.pointerEnter = go;
                    Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
                }
            }
            module.pointerOver = target ? target : null;
            var oldChain = Chain(old);
            for (int i = newChain.Count - 1; i >= 0; i--)
            {
                var go = newChain[i];
                if (oldChain.Contains(go)) continue;
                data.pointerEnter = go;
                Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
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
