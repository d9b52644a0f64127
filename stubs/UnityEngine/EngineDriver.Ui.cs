// The stand-in driver's UI part (not a Unity name), used only by the host and the tests: clicks and hovers on
// uGUI objects through the current EventSystem's active input module, and the IMGUI draws of the last OnGUI phase.
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>One IMGUI draw: Kind is "Label" or "Texture" (Text is then the texture name);
    /// Color is the colour it was drawn with (GUI.color and the style's text colour).</summary>
    public sealed record GuiDraw(string Kind, Rect Rect, string Text, Color Color);

    public static partial class EngineDriver
    {
        /// <summary>What GUI.Label and GUI.DrawTexture drew during the last OnGUI phase.</summary>
        public static IReadOnlyList<GuiDraw> GuiDraws => GUI.Draws.ToArray();

        /// <summary>The font TMP text takes when none is set (TMP_Settings.defaultFontAsset).</summary>
        public static void SetDefaultFontAsset(TMP_FontAsset font) => TMP_Settings.defaultFontAsset = font;

        /// <summary>Moves the pointer onto target and clicks it: pointer-down to the nearest handler up the
        /// hierarchy (pressing outside the selected object deselects it), pointer-up, and pointer-click when
        /// the pressed object is also the nearest click handler. Returns whether an enabled receiver took the
        /// press (false for a non-interactable control).</summary>
        public static bool Click(GameObject target)
        {
            if (!Reachable(target, out var system, out var module)) return false;
            EventDispatch.MovePointer(module, target);
            var data = new PointerEventData(system);
            if (EventDispatch.GetHandler<ISelectHandler>(target) != system.currentSelectedGameObject) system.SetSelectedGameObject(null, data);
            var pressed = EventDispatch.GetHandler<IPointerDownHandler>(target);
            if (pressed) EventDispatch.Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
            else pressed = EventDispatch.GetHandler<IPointerClickHandler>(target);
            if (!pressed) return false;
            bool taken = Reacts(pressed);
            EventDispatch.Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (pressed == EventDispatch.GetHandler<IPointerClickHandler>(target))
                EventDispatch.Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
            return taken;
        }

        /// <summary>Moves the pointer onto target; false when the pointer cannot reach it.</summary>
        public static bool Hover(GameObject target)
        {
            if (!Reachable(target, out _, out var module)) return false;
            EventDispatch.MovePointer(module, target);
            return true;
        }

        /// <summary>Presses on target and drags it by delta (screen pixels): begin-drag and drag go to the
        /// nearest drag handler up the hierarchy. Returns whether a handler took the drag.</summary>
        public static bool Drag(GameObject target, Vector2 delta)
        {
            if (!Reachable(target, out var system, out var module)) return false;
            EventDispatch.MovePointer(module, target);
            var dragged = EventDispatch.GetHandler<IDragHandler>(target);
            if (!dragged) return false;
            var data = new PointerEventData(system);
            EventDispatch.Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
            data.delta = delta;
            EventDispatch.Execute<IDragHandler>(dragged, h => h.OnDrag(data));
            return true;
        }

        /// <summary>The current event system, its active module and an active target.</summary>
        static bool Reachable(GameObject target, out EventSystem system, out BaseInputModule module)
        {
            system = EventSystem.current;
            module = null;
            if (!system || !system.isActiveAndEnabled) return false;
            module = system.ActiveModule();
            if (!module) return false;
            return target && target.activeInHierarchy;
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
