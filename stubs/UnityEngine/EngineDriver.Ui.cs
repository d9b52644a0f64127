// The stand-in driver's UI part (not a Unity name), used only by the host and the tests: clicks,
// hovers and drags on uGUI objects through the current EventSystem's active input module, and
// the IMGUI draws of the last OnGUI phase.
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>One IMGUI draw: Kind is "Label", "Box" or "Texture" (Text is then the texture
    /// name); Color is the colour it was drawn with (GUI.color and the style's text colour).</summary>
    public sealed record GuiDraw(string Kind, Rect Rect, string Text, Color Color);

    public static partial class EngineDriver
    {
        /// <summary>What GUI.Label, GUI.Box and GUI.DrawTexture drew during the last OnGUI phase.</summary>
        public static IReadOnlyList<GuiDraw> GuiDraws => GUI.Draws.ToArray();

        /// <summary>The font TMP text takes when none is set (TMP_Settings.defaultFontAsset).</summary>
        public static void SetDefaultFontAsset(TMP_FontAsset font) => TMP_Settings.defaultFontAsset = font;

        /// <summary>Moves the pointer onto target and clicks it: pointer-exit/enter, then
        /// pointer-down to the nearest handler up the hierarchy (pressing elsewhere deselects the
        /// selected object), pointer-up, and pointer-click when the pressed object is also the
        /// nearest click handler. Needs an EventSystem with an active input module, as nothing is
        /// clickable without one. Returns whether an enabled receiver took the press (false for a
        /// non-interactable control or one under a non-interactable canvas group).</summary>
        public static bool Click(GameObject target)
        {
            if (!Reachable(target, out var system, out var module)) return false;
            EventDispatch.MovePointer(module, system, target);
            var data = Pointer(system, target);

            var pressed = Press(system, target, data);
            if (!pressed) return false;
            bool taken = Reacts(pressed) && CanvasGroup.Allows(pressed, false);
            EventDispatch.Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (pressed == EventDispatch.GetHandler<IPointerClickHandler>(target))
            {
                data.clickCount = 1;
                data.clickTime = Time.unscaledTime;
                EventDispatch.Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
            }
            data.pointerPress = null;
            return taken;
        }

        /// <summary>Moves the pointer onto target: pointer-exit to what it leaves, pointer-enter to
        /// what it enters. Returns whether the pointer could reach the object.</summary>
        public static bool Hover(GameObject target)
        {
            if (!Reachable(target, out var system, out var module)) return false;
            EventDispatch.MovePointer(module, system, target);
            return true;
        }

        /// <summary>Presses on target and drags by delta (screen pixels) in one step:
        /// initialize-potential-drag, begin-drag, drag and end-drag go to the nearest drag handler
        /// up the hierarchy, then the pointer is released (no click after a drag).</summary>
        public static void Drag(GameObject target, Vector2 delta)
        {
            if (!Reachable(target, out var system, out var module)) return;
            EventDispatch.MovePointer(module, system, target);
            var data = Pointer(system, target);
            var pressed = Press(system, target, data);
            var dragged = EventDispatch.GetHandler<IDragHandler>(target);
            if (dragged)
            {
                data.pointerDrag = dragged;
                data.eligibleForClick = false;
                EventDispatch.Execute<IInitializePotentialDragHandler>(dragged, h => h.OnInitializePotentialDrag(data));
                data.dragging = true;
                EventDispatch.Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
                data.delta = delta;
                data.position += delta;
                EventDispatch.Execute<IDragHandler>(dragged, h => h.OnDrag(data));
                data.delta = Vector2.zero;
                EventDispatch.Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
                data.dragging = false;
                data.pointerDrag = null;
            }
            if (pressed) EventDispatch.Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
        }

        /// <summary>The current event system, its active module and a target the pointer can hit
        /// (active, and not under a canvas group that lets raycasts through).</summary>
        static bool Reachable(GameObject target, out EventSystem system, out BaseInputModule module)
        {
            system = EventSystem.current;
            module = null;
            if (!system || !system.isActiveAndEnabled) return false;
            module = system.ActiveModule();
            if (!module) return false;
            return target && target.activeInHierarchy && CanvasGroup.Allows(target, true);
        }

        static PointerEventData Pointer(EventSystem system, GameObject target)
        {
            Vector2 at = Input.mousePosition;
            return new PointerEventData(system)
            {
                pointerId = -1,
                button = PointerEventData.InputButton.Left,
                position = at,
                pressPosition = at,
                eligibleForClick = true,
                pointerEnter = target,
                rawPointerPress = target,
            };
        }

        /// <summary>A press: the selection is dropped when the press lands outside it, then
        /// pointer-down goes to the nearest handler; the pressed object is that handler, else the
        /// nearest click handler.</summary>
        static GameObject Press(EventSystem system, GameObject target, PointerEventData data)
        {
            var selectable = EventDispatch.GetHandler<ISelectHandler>(target);
            if (selectable != system.currentSelectedGameObject) system.SetSelectedGameObject(null, data);
            var pressed = EventDispatch.ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data))
                          ?? EventDispatch.GetHandler<IPointerClickHandler>(target);
            data.pointerPress = pressed;
            return pressed;
        }

        /// <summary>An object reacts unless all its controls are non-interactable.</summary>
        static bool Reacts(GameObject pressed)
        {
            var controls = pressed.GetComponents<Selectable>();
            if (controls.Length == 0) return true;
            foreach (var c in controls) if (c.isActiveAndEnabled && c.IsInteractable()) return true;
            return false;
        }
    }
}
