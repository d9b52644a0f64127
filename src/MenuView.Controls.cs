/*
 * Builds the menu's uGUI controls in code, as labelled rows stacked by a vertical layout inside
 * the scrolling column that Scroll creates. The static helpers only set RectTransform anchors,
 * offsets and LayoutElement sizes. The row builders combine a wrapping caption (LabelColumn plus
 * FitWrappedRow) with a control placed in the space reserved on the right. Each control reads its
 * value through a getter, writes through a callback, and adds a closure to the shared refreshers
 * list that re-reads the getter without firing the callback. Every interaction clears the hover
 * tooltip, and Number and Integer turn typed text into bounded values or throw.
 */
using Localization = global::Localization;
using Object = global::UnityEngine.Object;

namespace ValheimAdminMenu
{
    /// <summary>
    /// The entire interface, constructed as a tree of real uGUI objects.
    ///
    /// There is no authored asset, prefab or drawn texture: every rectangle below
    /// is a plain `Image` and every glyph a `TMP_Text`. The game renders text
    /// through TextMeshPro with its own font asset, so this does the same — the
    /// hierarchy is kept the way Unity organises it (`Canvas` > panel > rows)
    /// rather than being reduced to calls that merely draw.
    /// </summary>
    internal sealed partial class MenuView : System.IDisposable
    {
        // --- geometry ------------------------------------------------------

        /// <summary>Fill the parent, optionally inset from each edge.</summary>
        static void Stretch(UnityEngine.RectTransform rect, float left = 0f, float top = 0f,
            float right = 0f, float bottom = 0f)
        {
            // Anchors span the whole parent, so the offsets are distances in from each edge.
            // offsetMax is negated because it measures from the top-right corner; Stretch(r, 10,
            // 4, 10, 4) leaves a 10-unit margin left and right and a 4-unit margin top and bottom.
            rect.anchorMin = UnityEngine.Vector2.zero;
            rect.anchorMax = UnityEngine.Vector2.one;
            rect.pivot = new UnityEngine.Vector2(0.5f, 0.5f);
            rect.offsetMin = new UnityEngine.Vector2(left, bottom);
            rect.offsetMax = new UnityEngine.Vector2(-right, -top);
        }

        /// <summary>Anchor to the parent's top-left, so children flow down the panel.</summary>
        static void At(UnityEngine.RectTransform rect, float x, float y, float width, float height)
        {
            // Anchor and pivot both sit at the top-left corner, so (x, y) is the node's own
            // top-left. The y is negated because uGUI's y axis points up, while callers count
            // downward.
            rect.anchorMin = rect.anchorMax = rect.pivot = new UnityEngine.Vector2(0f, 1f);
            rect.anchoredPosition = new UnityEngine.Vector2(x, -y);
            rect.sizeDelta = new UnityEngine.Vector2(width, height);
        }

        /// <summary>Pin a child inside a vertical layout group.</summary>
        static void Fixed(UnityEngine.RectTransform rect, float height, float width = -1f)
        {
            // An existing LayoutElement is reused, so calling this again or calling FitWrappedRow
            // afterwards edits the same component instead of stacking a second one.
            var layout = rect.gameObject.GetComponent<UnityEngine.UI.LayoutElement>()
                         ?? rect.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
            // Equal minimum and preferred heights with zero flexibility mean the vertical layout
            // group gives the row exactly this height and never stretches it.
            layout.minHeight = layout.preferredHeight = height;
            layout.flexibleHeight = 0f;
            // With the default width of -1, the width is left to the layout group; Scroll's group
            // forces children to full width.
            if (width >= 0f)
            {
                layout.minWidth = layout.preferredWidth = width;
                layout.flexibleWidth = 0f;
            }
        }

        /// <summary>A one-unit frame along the inside of <paramref name="parent"/>: four border
        /// rectangles, so no single edge can be missed.</summary>
        static void Border(UnityEngine.RectTransform parent, UnityEngine.Color color)
        {
            // Each edge is stretched over the parent first, and then one anchor is collapsed onto
            // a single side. The 1-unit sizeDelta becomes the thickness, and the pivot on that
            // side keeps the line inside the parent rather than centred on its edge.
            var top = Box(parent, "Top edge", color, false);
            Stretch(top, 0f, 0f, 0f, 0f);
            top.anchorMin = new UnityEngine.Vector2(0f, 1f);
            top.sizeDelta = new UnityEngine.Vector2(0f, 1f);
            top.pivot = new UnityEngine.Vector2(0.5f, 1f);

            var bottom = Box(parent, "Bottom edge", color, false);
            Stretch(bottom, 0f, 0f, 0f, 0f);
            bottom.anchorMax = new UnityEngine.Vector2(1f, 0f);
            bottom.sizeDelta = new UnityEngine.Vector2(0f, 1f);
            bottom.pivot = new UnityEngine.Vector2(0.5f, 0f);

            var left = Box(parent, "Left edge", color, false);
            Stretch(left, 0f, 0f, 0f, 0f);
            left.anchorMax = new UnityEngine.Vector2(0f, 1f);
            left.sizeDelta = new UnityEngine.Vector2(1f, 0f);
            left.pivot = new UnityEngine.Vector2(0f, 0.5f);

            var right = Box(parent, "Right edge", color, false);
            Stretch(right, 0f, 0f, 0f, 0f);
            right.anchorMin = new UnityEngine.Vector2(1f, 0f);
            right.sizeDelta = new UnityEngine.Vector2(1f, 0f);
            right.pivot = new UnityEngine.Vector2(1f, 0.5f);
        }

        // --- text ------------------------------------------------------

        TMPro.TextMeshProUGUI Label(UnityEngine.Transform parent, string text,
            float size = 17f, UnityEngine.Color? color = null, bool localize = true)
        {
            // The object is deactivated while the TextMeshPro component is added and configured,
            // so the component is not enabled until SetActive(true) below, by which time the font,
            // text and colours are final.
            var rect = Node(parent, "Text");
            rect.gameObject.SetActive(false);
            var content = rect.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            content.font = bodyFont;
            // When localize is false the text is shown as given. Section uses this for a caption
            // it has already translated and upper-cased.
            content.text = localize ? L.TValue(text) : text;
            content.fontSize = size;
            content.color = color ?? Ink;
            content.raycastTarget = false;       // never steal the click meant for the row
            // Rich text is off, so any tag-like characters in the captions display literally.
            content.richText = false;
            content.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
            content.textWrappingMode = TMPro.TextWrappingModes.Normal;
            content.overflowMode = TMPro.TextOverflowModes.Overflow;
            rect.gameObject.SetActive(true);
            return content;
        }

        /// <summary>Buttons are compact chrome: keep the caption on one
        /// line and end any overflow with an ellipsis instead of painting
        /// it across the cells beside it.</summary>
        static void ChromeCaption(TMPro.TextMeshProUGUI label)
        {
            if (label==null) return;
            label.textWrappingMode=TMPro.TextWrappingModes.NoWrap;
            label.overflowMode=TMPro.TextOverflowModes.Ellipsis;
        }

        /// <summary>Settings-row caption: a wrapping label docked to the
        /// left part of the row, beside its control. Pair it with
        /// FitWrappedRow so the row grows to as many lines as the
        /// caption needs.</summary>
        static void LabelColumn(TMPro.TextMeshProUGUI label, float rightFrac = 0.46f)
        {
            if (label==null) return;
            var r=label.rectTransform;
            r.anchorMin=new UnityEngine.Vector2(0f,0f);
            // The right edge is clamped to between 28% and 70% of the row's width. ToggleRow's
            // 0.78 and SliderRow's 0.72 therefore both end at 0.7, and the 0.46 and 0.55 used
            // elsewhere pass through unchanged.
            r.anchorMax=new UnityEngine.Vector2(UnityEngine.Mathf.Clamp(rightFrac,0.28f,0.7f),1f);
            r.pivot=new UnityEngine.Vector2(0f,0.5f);
            // The label is inset 2 units from the top and bottom, and 6 units short of its right
            // anchor, so the text never touches the control beside it.
            r.offsetMin=new UnityEngine.Vector2(0f,2f);
            r.offsetMax=new UnityEngine.Vector2(-6f,-2f);
            label.alignment=TMPro.TextAlignmentOptions.Left;
            label.textWrappingMode=TMPro.TextWrappingModes.Normal;
            label.overflowMode=TMPro.TextOverflowModes.Overflow;
        }

        /// <summary>Lets a row grow downward as many lines as its wrapped
        /// label needs, never below <paramref name="minHeight"/>, keeping
        /// <paramref name="reservedRight"/> pixels free for the row's
        /// control.</summary>
        static void FitWrappedRow(UnityEngine.RectTransform row,
            TMPro.TextMeshProUGUI label, float minHeight, float padY = 10f, float reservedRight = 0f)
        {
            if (row==null||label==null) return;
            // MenuWrapFit is reused when present, and it is handed the same LayoutElement that
            // Fixed or Row created, so the minimum height set earlier becomes the floor it works
            // from.
            var fit=row.gameObject.GetComponent<MenuWrapFit>()
                    ?? row.gameObject.AddComponent<MenuWrapFit>();
            fit.Row=row.gameObject.GetComponent<UnityEngine.UI.LayoutElement>()
                    ?? row.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
            fit.Label=label; fit.MinHeight=minHeight; fit.PadY=padY;
            fit.ReservedRight=reservedRight;
            // Apply runs once immediately, so the row has its fitted size as soon as it is built.
            fit.Apply();
        }

        TMPro.TextMeshProUGUI LabelAt(UnityEngine.Transform parent, string text,
            float x, float y, float w, float h, float size = 17f, UnityEngine.Color? color = null)
        {
            var node = Label(parent, text, size, color);
            At(node.rectTransform, x, y, w, h);
            return node;
        }

        /// <summary>Wire a panel's enter/exit into the shared hover tooltip.</summary>
        void Help(UnityEngine.RectTransform rect, string text)
        {
            // An empty or whitespace help string adds no hover component at all. Otherwise the
            // text is translated here, once, and the hover keeps a back-reference to this view.
            if (string.IsNullOrWhiteSpace(text)) return;
            var hover = rect.gameObject.AddComponent<MenuHover>();
            hover.Menu = this;
            hover.Text = L.TValue(text);
        }

        // --- rows and controls -----------------------------------------

        /// <summary>Drop a container's children synchronously, then destroy them.</summary>
        static void Clear(UnityEngine.RectTransform parent)
        {
            // Destroy only takes effect at the end of the frame. Deactivating each child first
            // removes it at once, because the layout group skips inactive children and an inactive
            // object no longer receives input.
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                var child = parent.GetChild(i).gameObject;
                child.SetActive(false);
                UnityEngine.Object.Destroy(child);
            }
        }

        /// <summary>An action button. Activating it closes the hover help
        /// first, since pointer-exit is not a reliable way to learn a
        /// button was used; a failing action is reported instead of
        /// thrown.</summary>
        UnityEngine.UI.Button ActionButton(UnityEngine.Transform parent, string text, System.Action action,
            string help = null, bool danger = false)
        {
            // The dark-red background marks danger buttons. The caption text doubles as the
            // object's name in the hierarchy.
            var box = Box(parent, text,
                danger ? new UnityEngine.Color(0.24f, 0.11f, 0.095f)
                       : new UnityEngine.Color(0.17f, 0.16f, 0.13f), true);
            var button = box.gameObject.AddComponent<UnityEngine.UI.Button>();
            button.targetGraphic = box.GetComponent<UnityEngine.UI.Image>();
            var colors = button.colors;
            // The tint colours multiply the Image's own colour. Components above 1 in
            // highlightedColor therefore brighten the background on hover, and white leaves it
            // unchanged.
            colors.normalColor = UnityEngine.Color.white;
            colors.highlightedColor = new UnityEngine.Color(1.35f, 1.28f, 1.12f);
            colors.pressedColor = new UnityEngine.Color(0.8f, 0.75f, 0.65f);
            colors.selectedColor = UnityEngine.Color.white;
            colors.disabledColor = new UnityEngine.Color(0.45f, 0.45f, 0.45f, 0.6f);
            colors.fadeDuration = 0.08f;
            button.colors = colors;
            // Navigation is switched off so keyboard or gamepad input cannot move focus between
            // menu controls.
            button.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };

            // Short captions get a narrower inset so they fit small buttons.
            float captionInset=string.IsNullOrEmpty(text)||text.Length>8 ? 12f
                              : text.Length<=2 ? 4f : 8f;
            var label = Label(box, text, 16f, danger ? new UnityEngine.Color(1f, 0.7f, 0.59f) : Ink);
            Stretch(label.rectTransform, captionInset, 0f, captionInset, 0f);
            label.alignment=TMPro.TextAlignmentOptions.Center;
            // ChromeCaption runs after Label, overriding Label's normal wrapping with single-line
            // ellipsis.
            ChromeCaption(label);

            button.onClick.AddListener(() =>
            {
                ClearHover();
                // GetBaseException unwraps nested exceptions, so the reported message is the
                // innermost cause; the click handler itself never throws.
                try { action(); }
                catch (System.Exception e) { app.Report(e.GetBaseException().Message); }
            });
            Help(box, help);
            return button;
        }

        UnityEngine.RectTransform Row(UnityEngine.Transform parent, float height)
        {
            var row = Node(parent, "Row");
            // Only the exact height 46, used by ActionRow and DangerRow, shrinks to 38 in dense
            // mode. Rows of 44 or 69 keep their size.
            if (SettingsDense&&height==46f) height=38f;
            Fixed(row, height);
            return row;
        }

        void Section(UnityEngine.Transform parent, string text)
        {
            var row = Row(parent, SettingsDense ? 32 : 42);
            // The text is translated first and then upper-cased with invariant rules, which is why
            // Label is told not to localize it again.
            var mark = L.TValue(text).ToUpperInvariant();
            var caption = Label(row, mark, 13f, Gold, false);
            Stretch(caption.rectTransform, left: 0f, top: SettingsDense ? 6 : 12, right: 0f, bottom: SettingsDense ? 6 : 8);
            caption.characterSpacing = 1.4f;

            var rule = Box(row, "Section rule", Line, false);
            // Both anchors sit on the row's bottom edge across its full width, and the 1-unit
            // height draws a rule under the heading.
            rule.anchorMin = new UnityEngine.Vector2(0f, 0f);
            rule.anchorMax = new UnityEngine.Vector2(1f, 0f);
            rule.pivot = new UnityEngine.Vector2(0.5f, 0f);
            rule.sizeDelta = new UnityEngine.Vector2(0f, 1f);
        }

        void Note(UnityEngine.Transform parent, string text)
        {
            var label = Label(parent, text, 15f, Muted);
            label.alignment = TMPro.TextAlignmentOptions.TopLeft;
            // The label itself is the layout child. Fixed gives it a 44-unit starting height, and
            // FitWrappedRow may then change it, with a floor of 36.
            Fixed(label.rectTransform, 44);
            FitWrappedRow(label.rectTransform, label, 36, 8, 0);
        }

        bool RequireCharacter(UnityEngine.Transform parent)
        {
            // Unity's bool conversion is false for a missing or destroyed player. The caller gets
            // false plus an explanatory note in place of the controls.
            if (Player.m_localPlayer) return true;
            Note(parent, "Enter a world to use these controls.");
            return false;
        }

        void ToggleRow(UnityEngine.Transform parent, string name, System.Func<bool> read, System.Action<bool> write, string help = null)
        {
            float rowHeight = SettingsDense ? 36 : 43;
            float controlRight = 16f;
            float controlSize = 22f;
            float controlReserve = 56f;
            // The Toggle is added to the row's own object. Because Label turns raycasting off,
            // clicks on the caption reach the row rather than the text.
            var row = Box(parent, name, UnityEngine.Color.clear, true);
            Fixed(row, rowHeight);
            var caption = Label(row, name);
            LabelColumn(caption, 0.78f);
            // The 56 units reserved on the right cover the 22-unit checkbox and its 16-unit gap
            // from the edge, with room to spare.
            FitWrappedRow(row, caption, rowHeight, 12f, controlReserve);

            var toggle = row.gameObject.AddComponent<UnityEngine.UI.Toggle>();
            var box = Box(row, "Checkbox", FieldColor, true);
            // Anchored at the right-middle with the default centre pivot, so the box's centre sits
            // 16 units in from the right edge.
            box.anchorMin = box.anchorMax = new UnityEngine.Vector2(1f, 0.5f);
            box.sizeDelta = new UnityEngine.Vector2(controlSize, controlSize);
            box.anchoredPosition = new UnityEngine.Vector2(-controlRight, 0f);
            Border(box, GoldDim);
            var mark = Box(box, "Check", Gold, false);
            // A 5-unit inset on each side turns the 22-unit box into a 12-unit check mark.
            Stretch(mark, 5, 5, 5, 5);
            toggle.targetGraphic = box.GetComponent<UnityEngine.UI.Image>();
            toggle.graphic = mark.GetComponent<UnityEngine.UI.Image>();
            toggle.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
            // Setting the value without notifying means building the row, or refreshing it later,
            // never calls write.
            toggle.SetIsOnWithoutNotify(read());
            toggle.onValueChanged.AddListener(v => { ClearHover(); write(v); });

            // The closure outlives the row. The toggle check skips it once the row has been
            // destroyed, for example by Clear.
            refreshers.Add(() => { if (toggle) toggle.SetIsOnWithoutNotify(read()); });
            Help(row, help);
        }

        UnityEngine.UI.Slider SliderRow(UnityEngine.Transform parent, string name, System.Func<float> read,
            System.Action<float> write, float min, float max, string help, bool whole = false)
        {
            float sliderHeight = 69f;
            // 69 is not 46, so Row leaves slider rows at full height in dense mode as well.
            var row = Row(parent, sliderHeight);
            var caption = Label(row, name);
            LabelColumn(caption, 0.72f);
            caption.alignment = TMPro.TextAlignmentOptions.TopLeft;
            float valueWidth = 80f;
            // The 38 units of padding leave room for the slider band under the caption, and the 90
            // units on the right keep the caption clear of the 80-unit value text.
            FitWrappedRow(row, caption, sliderHeight, 38f, valueWidth + 10f);

            var value = Label(row, "", 15, Gold);
            value.alignment = TMPro.TextAlignmentOptions.MidlineRight;
            value.rectTransform.anchorMin = value.rectTransform.anchorMax = new UnityEngine.Vector2(1f, 1f);
            value.rectTransform.pivot = new UnityEngine.Vector2(1f, 1f);
            value.rectTransform.sizeDelta = new UnityEngine.Vector2(valueWidth, 31f);

            var host = Box(row, "Slider", UnityEngine.Color.clear, true);
            // The slider band starts 32 units below the row's top, under the caption and the value
            // text, and stops 9 units above the bottom.
            Stretch(host, 0f, 32, 0f, 9);
            var slider = host.gameObject.AddComponent<UnityEngine.UI.Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = whole;
            slider.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };

            var track = Box(host, "Track", FieldColor, false);
            // The track and fill area share the same inset, so the fill the Slider scales lines up
            // with the track. The handle area is inset only horizontally, so it spans the band's
            // full height.
            Stretch(track, 6, 11, 6, 11);
            var fillArea = Node(host, "Fill area");
            Stretch(fillArea, 6, 11, 6, 11);
            var fill = Box(fillArea, "Fill", GoldDim, false);
            Stretch(fill, 0, 0, 0, 0);
            var handleArea = Node(host, "Handle area");
            Stretch(handleArea, 6, 0, 6, 0);
            var handle = Box(handleArea, "Handle", Gold, true);
            // Width is 12; the -8 height makes the handle 8 units shorter than the handle area it
            // is stretched across.
            handle.sizeDelta = new UnityEngine.Vector2(12f, -8f);
            slider.fillRect = fill;
            slider.handleRect = handle;
            slider.targetGraphic = handle.GetComponent<UnityEngine.UI.Image>();
            slider.direction = UnityEngine.UI.Slider.Direction.LeftToRight;

            slider.onValueChanged.AddListener(v =>
            {
                write(v);
                // "0.##" keeps at most two decimals, so 1.256 shows as "1.26" and 2.0 shows as
                // "2". The invariant culture always uses a dot.
                value.text = v.ToString(whole ? "0" : "0.##", System.Globalization.CultureInfo.InvariantCulture);
                ClearHover();
            });

            System.Action refresh = () =>
            {
                if (!slider) return;
                float current = read();
                // The slider is set without notifying, so a refresh updates the slider and its
                // readout but never calls write.
                slider.SetValueWithoutNotify(current);
                value.text = current.ToString(whole ? "0" : "0.##", System.Globalization.CultureInfo.InvariantCulture);
            };
            // Running the refresh once here shows the starting value without firing
            // onValueChanged.
            refresh();
            refreshers.Add(refresh);
            Help(host, help);
            return slider;
        }

        TMPro.TMP_InputField InputBox(UnityEngine.Transform parent, string value, System.Action<string> changed,
            string placeholder = "", int limit = 80)
        {
            var background = Box(parent, "Input", FieldColor, true);
            Border(background, Line);
            var input = background.gameObject.AddComponent<TMPro.TMP_InputField>();
            input.targetGraphic = background.GetComponent<UnityEngine.UI.Image>();

            // A viewport, so long text scrolls instead of painting across the panel.
            var viewport = Node(background, "Text viewport");
            // RectMask2D clips anything outside this inset rectangle, which is 10 units from the
            // left and right and 4 from the top and bottom.
            Stretch(viewport, 10, 4, 10, 4);
            viewport.gameObject.AddComponent<UnityEngine.UI.RectMask2D>();

            var content = Label(viewport, "", 17f, Ink);
            Stretch(content.rectTransform);
            content.overflowMode = TMPro.TextOverflowModes.Overflow;

            var hint = Label(viewport, placeholder, 17f, Muted);
            Stretch(hint.rectTransform);

            input.textViewport = viewport;
            input.textComponent = content;
            input.placeholder = hint;
            // Text beyond the limit, 80 characters by default, is not accepted by the field.
            input.characterLimit = limit;
            input.lineType = TMPro.TMP_InputField.LineType.SingleLine;
            input.richText = false;
            input.customCaretColor = true;
            input.caretColor = Gold;
            input.selectionColor = new UnityEngine.Color(0.55f, 0.43f, 0.24f, 0.55f);
            // The initial value is placed without notifying; after that, changed runs on every
            // edit, not only when editing ends.
            input.SetTextWithoutNotify(value);
            input.onValueChanged.AddListener(v => changed(v));
            input.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
            return input;
        }

        TMPro.TMP_InputField Field(UnityEngine.Transform parent, string name, string value,
            System.Action<string> changed, string help = null, int limit = 80)
        {
            var row = Row(parent, 44);
            var caption = Label(row, name);
            LabelColumn(caption, 0.46f);
            FitWrappedRow(row, caption, 44, 10);
            var input = InputBox(row, value, changed, "", limit);
            var r = (UnityEngine.RectTransform)input.transform;
            // The caption column ends at 46% of the width and the input begins at 48%, leaving a
            // small gap. The 5-unit offsets keep the box off the row's top and bottom.
            r.anchorMin = new UnityEngine.Vector2(0.48f, 0f);
            r.anchorMax = UnityEngine.Vector2.one;
            r.offsetMin = new UnityEngine.Vector2(0f, 5f);
            r.offsetMax = new UnityEngine.Vector2(0f, -5f);
            Help(r, help);
            return input;
        }

        void ActionRow(UnityEngine.Transform parent, string name, string caption, System.Action action,
            string help = null, bool danger = false)
        {
            // rw is the button width and rm the vertical padding for the wrapped caption. The
            // caption reserves rw plus 10 on the right so it never runs under the button.
            const float rw = 150f, rm = 12f;
            var row = Row(parent, 46);
            var label = Label(row, name);
            LabelColumn(label, 0.55f);
            FitWrappedRow(row, label, 46, rm, rw+10f);
            // The action passes through Run instead of being called directly.
            var button = ActionButton(row, caption, () => Run(action), help, danger);
            var r = (UnityEngine.RectTransform)button.transform;
            r.anchorMin = r.anchorMax = new UnityEngine.Vector2(1f, 0.5f);
            r.pivot = new UnityEngine.Vector2(1f, 0.5f);
            r.sizeDelta = new UnityEngine.Vector2(rw, 33);
            // Help is attached to the label as well, so hovering the caption shows the same text
            // as the button.
            Help(label.rectTransform, help);
        }

        void DangerRow(UnityEngine.Transform parent, string name, string caption, string warning, System.Action action)
        {
            const float rw = 150f, rm = 12f;
            var row = Row(parent, 46);
            var label = Label(row, name);
            LabelColumn(label, 0.55f);
            FitWrappedRow(row, label, 46, rm, rw+10f);
            // The button calls Confirm with the row's name and warning rather than running the
            // action itself. The warning also serves as its hover help.
            var button = ActionButton(row, caption, () => Confirm(name, warning, action), warning, true);
            var r = (UnityEngine.RectTransform)button.transform;
            r.anchorMin = r.anchorMax = new UnityEngine.Vector2(1f, 0.5f);
            r.pivot = new UnityEngine.Vector2(1f, 0.5f);
            r.sizeDelta = new UnityEngine.Vector2(rw, 33);
        }

        UnityEngine.UI.Button SelectRow(UnityEngine.Transform parent, string label,
            System.Func<string> selected, System.Func<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, System.Action>>> options)
        {
            var row = Row(parent, 44);
            var caption = Label(row, label);
            LabelColumn(caption, 0.46f);
            FitWrappedRow(row, caption, 44, 10);
            // The variable is declared before assignment so the click lambda can capture it; it is
            // assigned before any click can happen.
            UnityEngine.UI.Button button = null;
            // options is evaluated at click time, so the list reflects the current choices rather
            // than those available when the row was built.
            button = ActionButton(row, "", () => SelectFrom((UnityEngine.RectTransform)button.transform, options()));
            var r = (UnityEngine.RectTransform)button.transform;
            r.anchorMin = new UnityEngine.Vector2(0.48f, 0f);
            r.anchorMax = UnityEngine.Vector2.one;
            r.offsetMin = new UnityEngine.Vector2(0f, 5f);
            r.offsetMax = new UnityEngine.Vector2(0f, -5f);
            var title = button.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            title.alignment = TMPro.TextAlignmentOptions.Left;
            // These settings replace ChromeCaption's single-line setting with wrapping that still
            // ends in an ellipsis.
            title.textWrappingMode = TMPro.TextWrappingModes.Normal;
            title.overflowMode = TMPro.TextOverflowModes.Ellipsis;
            // The trailing "   v" marks the button as a drop-down. Each refresh re-reads
            // selected().
            System.Action refresh = () => { if (title) title.text = selected() + "   v"; };
            refresh();
            refreshers.Add(refresh);
            return button;
        }

        /// <summary>A scrolling column: region > masked viewport > content, with a dragging scrollbar.</summary>
        UnityEngine.UI.ScrollRect Scroll(UnityEngine.Transform parent, string name, out UnityEngine.RectTransform content)
        {
            var region = Box(parent, name, UnityEngine.Color.clear, true);
            var scroll = region.gameObject.AddComponent<UnityEngine.UI.ScrollRect>();

            var viewport = Box(region, "Viewport", UnityEngine.Color.clear, true);
            // The 13-unit right inset keeps the content clear of the 5-unit scrollbar drawn at the
            // region's right edge.
            Stretch(viewport, 0f, 0f, 13f, 0f);
            viewport.gameObject.AddComponent<UnityEngine.UI.RectMask2D>();

            content = Node(viewport, "Content");
            // Content is anchored to the top edge across the full width with a top pivot, so as
            // its height grows it extends downward.
            content.anchorMin = new UnityEngine.Vector2(0f, 1f);
            content.anchorMax = UnityEngine.Vector2.one;
            content.pivot = new UnityEngine.Vector2(0.5f, 1f);
            content.sizeDelta = UnityEngine.Vector2.zero;

            var layout = content.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            layout.spacing = 3f;
            // RectOffset takes left, right, top, bottom: 2 units on the right and 8 below the last
            // row.
            layout.padding = new UnityEngine.RectOffset(0, 2, 0, 8);
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            // Rows keep their LayoutElement heights instead of sharing spare space. The fitter
            // sets content height to their sum plus spacing and padding, so three 44-unit rows
            // give 3×44 + 2×3 + 8 = 146.
            layout.childForceExpandHeight = false;
            var fitter = content.gameObject.AddComponent<UnityEngine.UI.ContentSizeFitter>();
            fitter.horizontalFit = UnityEngine.UI.ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;

            scroll.content = content;
            scroll.viewport = viewport;
            scroll.horizontal = false;
            scroll.vertical = true;
            // Clamped movement with no inertia stops the content exactly at either end, with no
            // elastic overshoot.
            scroll.movementType = UnityEngine.UI.ScrollRect.MovementType.Clamped;
            scroll.inertia = false;
            scroll.scrollSensitivity = 30f;

            var trackHost = Box(region, "Scrollbar", FieldColor, true);
            trackHost.anchorMin = new UnityEngine.Vector2(1f, 0f);
            trackHost.anchorMax = UnityEngine.Vector2.one;
            trackHost.pivot = new UnityEngine.Vector2(1f, 0.5f);
            trackHost.sizeDelta = new UnityEngine.Vector2(5f, 0f);
            var scrollbar = trackHost.gameObject.AddComponent<UnityEngine.UI.Scrollbar>();
            var handle = Box(trackHost, "Handle", GoldDim, true);
            Stretch(handle);
            scrollbar.handleRect = handle;
            scrollbar.targetGraphic = handle.GetComponent<UnityEngine.UI.Image>();
            scrollbar.direction = UnityEngine.UI.Scrollbar.Direction.BottomToTop;
            scrollbar.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
            scroll.verticalScrollbar = scrollbar;
            // AutoHide hides the scrollbar whenever the content fits inside the viewport.
            scroll.verticalScrollbarVisibility = UnityEngine.UI.ScrollRect.ScrollbarVisibility.AutoHide;
            // Scrolling moves rows under a still pointer, so any open tooltip is cleared.
            scroll.onValueChanged.AddListener(_ => ClearHover());
            return scroll;
        }

        static float Number(string value, string name, float min, float max)
        {
            // Parsing uses the invariant culture without thousands separators, so "1,5" fails and
            // "1.5" succeeds. Both bounds are inclusive, and a parsed value that fails
            // Rules.Finite is also rejected.
            if (!float.TryParse(value, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out float parsed) || !Rules.Finite(parsed) || parsed < min || parsed > max)
                throw new System.ArgumentException(name + " must be between " + min + " and " + max + ".");
            return parsed;
        }

        static int Integer(string value, string name, int min, int max)
        {
            // Integer style permits a sign and surrounding whitespace but no decimal point, so
            // "2.0" is rejected. The bounds are inclusive.
            if (!int.TryParse(value, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out int parsed) || parsed < min || parsed > max)
                throw new System.ArgumentException(name + " must be a whole number between " + min + " and " + max + ".");
            return parsed;
        }

        // --- palette ---------------------------------------------------

        static readonly UnityEngine.Color Panel = new UnityEngine.Color(0.095f, 0.092f, 0.081f, 1f);
        /// <summary>
        /// Colours are opaque RGB in the 0–1 range. They are used as Image fills and text colours
        /// throughout the builders.
        /// </summary>
        static readonly UnityEngine.Color Ink = new UnityEngine.Color(0.93f, 0.91f, 0.85f, 1f);
        static readonly UnityEngine.Color Muted = new UnityEngine.Color(0.69f, 0.68f, 0.61f, 1f);
        static readonly UnityEngine.Color Gold = new UnityEngine.Color(0.88f, 0.72f, 0.42f, 1f);
        static readonly UnityEngine.Color GoldDim = new UnityEngine.Color(0.44f, 0.36f, 0.22f, 1f);
        static readonly UnityEngine.Color Line = new UnityEngine.Color(0.23f, 0.22f, 0.18f, 1f);
        static readonly UnityEngine.Color FieldColor = new UnityEngine.Color(0.055f, 0.055f, 0.05f, 1f);
        static readonly UnityEngine.Color Selected = new UnityEngine.Color(0.24f, 0.21f, 0.14f, 1f);

        // --- state -------------------------------------------------------

        /// <summary>Cosmetic equipment slot names, index-coupled with
        /// CosmeticSlotTypes.</summary>
        static readonly string[] CosmeticSlotNames = {
            "Head", "Utility" };
        /// <summary>
        /// Index i here pairs with CosmeticSlotNames[i], so both arrays must keep the same length
        /// and order.
        /// </summary>
        static readonly ItemDrop.ItemData.ItemType[] CosmeticSlotTypes = {
            ItemDrop.ItemData.ItemType.Helmet, ItemDrop.ItemData.ItemType.Utility };

        /// <summary>The tab bar's localization keys, in tab order.</summary>
        static readonly string[] TabKeys = {
            "tabs.character", "tabs.build", "tabs.items", "tabs.entities",
            "tabs.vfx", "tabs.equipment", "tabs.farming", "tabs.world",
            "tabs.teleport", "tabs.camera", "tabs.esp",
            "tabs.hotkeys", "tabs.settings", "tabs.events" };

        /// <summary>One catalog row — an item, a spawnable prefab or an
        /// effect. Lifted to a class so the picker's row-by-row loops
        /// can share it.</summary>
        sealed class Entry
        {
            /// <summary>
            /// The fields are plain and unvalidated; they keep their defaults (null, 0, false)
            /// until the code that fills the catalog assigns them.
            /// </summary>
            public string Id;
            public string Name;
            public UnityEngine.Sprite Icon;
            public int Quality;
            public bool IsCharacter;
        }

    }
}
