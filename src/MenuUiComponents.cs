/*
 * UI plumbing for the menu, plus string rules that sort game prefab ids into catalog groups. The
 * input module and raw-input pair keep pointer handling while reporting no axis or button input.
 * The hover and drag behaviours relay pointer events to MenuView, and MenuWrapFit sizes a row to
 * its wrapped label. NaturalCatalogRules works only on id strings, using camel-case splitting,
 * token or prefix matching, and fixed maps to game localization tokens.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimAdminMenu
{
    public sealed class MenuInputModule : StandaloneInputModule
    {
        /// <summary>
        /// Activates whenever the component is enabled and its object is active, skipping the base
        /// class's checks for recent input.
        /// </summary>
        public override bool ShouldActivateModule()
        {
            return enabled && gameObject.activeInHierarchy;
        }
    }

    public sealed class MenuRawInput : BaseInput
    {
        /// <summary>
        /// Axis and button queries report nothing, so axis navigation and submit or cancel never
        /// fire through this input. Pointer members are inherited unchanged from BaseInput.
        /// </summary>
        public override float GetAxisRaw(string axisName) { return 0f; }
        public override bool GetButtonDown(string buttonName) { return false; }
    }

    public sealed class MenuHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        internal MenuView Menu;
        internal string Text;

        public void OnPointerEnter(PointerEventData e)
        {
            if (Menu != null) Menu.Hover(this, Text);
        }

        public void OnPointerExit(PointerEventData e) { if (Menu != null) Menu.ExitHover(this); }

        /// <summary>
        /// Pressing or disabling also ends the hover, so hover text does not linger after a click
        /// or when the element is hidden.
        /// </summary>
        public void OnPointerDown(PointerEventData e) { if (Menu != null) Menu.ExitHover(this); }

        private void OnDisable() { if (Menu != null) Menu.ExitHover(this); }
    }

    public sealed class MenuDrag : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        internal MenuView Menu;
        public void OnBeginDrag(PointerEventData e) { }
        public void OnDrag(PointerEventData e) { if (Menu != null) Menu.Drag(e.delta); }
    }

    internal sealed class MenuWrapFit : MonoBehaviour
    {
        internal LayoutElement Row;
        internal TextMeshProUGUI Label;
        internal float ReservedRight;
        internal float MinHeight = 36f;
        internal float PadY = 10f;
        internal const float MinLabelWidth = 140f;
        private float lastWidth = -1f;
        private string lastText;

        private void OnEnable() { Apply(); }
        private void OnRectTransformDimensionsChange() { Apply(); }

        /// <summary>
        /// Text changes do not resize the rect, so they are polled here. Apply recomputes only when
        /// the text or width actually changed.
        /// </summary>
        private void LateUpdate()
        {
            if (!Label) return;
            if (Label.text != lastText) Apply();
        }

        internal void Apply()
        {
            if (Row == null || Label == null) return;
            var rowWidth = ((RectTransform)transform).rect.width;
            // A row under 8 units wide is treated as not laid out yet.
            if (rowWidth < 8f) return;

            var labelWidth = Label.rectTransform.rect.width;
            var maxAllowed = Mathf.Max(MinLabelWidth, rowWidth - Mathf.Max(0f, ReservedRight) - 8f);
            // Example: a row 400 wide with ReservedRight 120 gives maxAllowed = max(140, 272) =
            // 272. A label narrower than 119 is replaced by 272 and clamped to [140, 396]. If the
            // text then measures 40 high, the row becomes max(36, 50) = 50.
            if (labelWidth < 119f) labelWidth = maxAllowed;
            labelWidth = Mathf.Clamp(labelWidth, MinLabelWidth, Mathf.Max(MinLabelWidth, rowWidth - 4f));
            // Ignoring width changes under half a unit while the text is unchanged keeps repeated
            // layout passes from rewriting the same height.
            if (Mathf.Abs(labelWidth - lastWidth) < 0.5f && Label.text == lastText) return;
            lastWidth = labelWidth;
            lastText = Label.text;

            var pref = Label.GetPreferredValues(Label.text ?? "", labelWidth, 0f).y + PadY;
            var h = Mathf.Max(MinHeight, pref);
            Row.minHeight = Row.preferredHeight = h;
            // Row height is derived from the label; a second flexible slot only skews layout.
            Row.flexibleHeight = 0f;
        }
    }

    internal static class NaturalCatalogRules
    {
        internal static string OreItemLabel(string id)
        {
            // Ids are normalised by dropping "(Clone)", underscores and spaces and lowercasing, so
            // "Copper_Ore(Clone)" becomes "copperore" and maps to "$item_copperore". Iron ore and
            // iron scrap share one label, and anything else returns null.
            switch ((id ?? "").Replace("(Clone)", "").Replace("_", "").Replace(" ", "").Trim().ToLowerInvariant())
            {
                case "copperore": return "$item_copperore";
                case "tinore": return "$item_tinore";
                case "silverore": return "$item_silverore";
                case "ironscrap":
                case "ironore": return "$item_ironscrap";
                case "flametalore": return "$item_flametalore";
                case "flametalorenew": return "$item_flametalore_new";
                case "obsidian": return "$item_obsidian";
                default: return null;
            }
        }

        internal static string OreNodeLabel(string id)
        {
            // CamelCase is split before tokenising, so "MineRock_Copper" gives the tokens mine,
            // rock and copper, and returns the copper label. A mineral must be a whole token, or
            // the mineral plus "ore", "vein" or "rock". Minerals are tried in list order and the
            // first hit wins. Flametal always yields "$item_flametalore", never the _new label.
            var tokens = Regex.Replace(id ?? "", "([a-z])([A-Z])", "$1_$2").ToLowerInvariant().Split(new[] { '_', '-', ' ', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            var minerals = new[] { "copper", "tin", "silver", "iron", "flametal", "obsidian" };
            for (var i = 0; i < minerals.Length; i++)
            {
                var mineral = minerals[i];
                if (tokens.Any(t => t == mineral || t == mineral + "ore" || t == mineral + "vein" || t == mineral + "rock"))
                    return OreItemLabel(mineral == "iron" ? "IronScrap" : mineral == "obsidian" ? "Obsidian" : mineral + "Ore");
            }
            return null;
        }

        internal static bool HarvestablePlant(string itemId)
        {
            // Matches by prefix only. Stems like "blueberr" cover "Blueberries", while
            // "Pickable_Mushroom" fails because it does not start with a listed stem.
            var id = (itemId ?? "").ToLowerInvariant();
            return new[]
            {
                "raspberry", "blueberr", "cloudberr", "blackberr", "vineberr", "pukeberr",
                "mushroom", "carrot", "turnip", "onion", "barley", "flax", "dandelion",
                "thistle", "jotunpuff", "magecap", "fiddlehead"
            }.Any(p => id.StartsWith(p, StringComparison.Ordinal));
        }

        internal static bool DecorativePlant(string prefabId)
        {
            var lower = Regex.Replace(prefabId ?? "", "([a-z])([A-Z])", "$1_$2").ToLowerInvariant();
            // Effect prefixes and names of stubs, logs, fallen, destroyed or debris parts are
            // rejected before any plant test.
            if (lower.StartsWith("vfx_", StringComparison.Ordinal) ||
                lower.StartsWith("sfx_", StringComparison.Ordinal) ||
                lower.StartsWith("fx_", StringComparison.Ordinal) ||
                lower.Contains("_stub") || lower.Contains("_log") || lower.Contains("_fallen") ||
                lower.Contains("_destroy") || lower.Contains("_debris"))
                return false;

            // Any underscore token that starts with a listed stem counts, so "Bush01" becomes the
            // token "bush01" and qualifies. The named small trees and shoots are matched by
            // whole-name prefix instead.
            var tokens = lower.Split('_');
            return new[] { "bush", "shrub", "fern", "heath", "vine", "grass", "reed", "sapling" }
                       .Any(p => tokens.Any(t => t.StartsWith(p, StringComparison.Ordinal)))
                   || lower.StartsWith("beech_small", StringComparison.Ordinal)
                   || lower.StartsWith("fir_tree_small", StringComparison.Ordinal)
                   || lower.StartsWith("firtree_small", StringComparison.Ordinal)
                   || lower.StartsWith("yggdrasil_shoot", StringComparison.Ordinal)
                   || lower.StartsWith("yggdrasilshoot", StringComparison.Ordinal);
        }

        internal static string PlantGroup(bool plant, bool growsTree, bool tree, bool harvestable, bool decorative)
        {
            // && binds tighter than ||, so tree alone, or plant together with growsTree, means
            // Trees. The remaining flags are checked in this order, and the first true one wins.
            if (tree || plant && growsTree) return "Trees";
            if (plant) return "Crops";
            if (harvestable) return "Harvestable plants";
            if (decorative) return "Decorative plants";
            return null;
        }

        internal static string FriendlyPrefabName(string id)
        {
            // "FirTree_small2" becomes "Fir Tree small2", then "Fir Tree small 2", then after
            // title casing "Fir Tree Small 2". ToTitleCase leaves words already in capitals as
            // they are.
            var spaced = Regex.Replace(id ?? "", "([a-z])([A-Z])", "$1 $2").Replace('_', ' ');
            spaced = Regex.Replace(spaced, "([A-Za-z])([0-9])", "$1 $2");
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(spaced.Trim());
        }
    }
}
