using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimAdminMenu
{
    /// <summary>
    /// The menu's core: building blocks, hover and dialog state, the shell and page dispatch,
    /// and the column layout the character, build and ESP pages use.
    /// </summary>
    internal sealed partial class MenuView : IDisposable
    {
        /// <summary>The page the column layout adds to, and the groups the open sub-tab shows (null: all).</summary>
        RectTransform rectPage;
        string[] rectGroups;

        // --- building blocks ------------------------------------------------

        /// <summary>An empty UI object under parent.</summary>
        static RectTransform Node(Transform parent, string name)
        {
            var node = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)node.transform;
            rect.SetParent(parent, false);
            return rect;
        }

        /// <summary>A Node with a plain Image of the colour; raycast decides whether it takes clicks.</summary>
        static RectTransform Box(Transform parent, string name, Color color, bool raycast)
        {
            var rect = Node(parent, name);
            var image = rect.gameObject.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = raycast;
            return rect;
        }

        static void Stretch(Transform rect, float left = 0f, float top = 0f, float right = 0f, float bottom = 0f)
            => Stretch((RectTransform)rect, left, top, right, bottom);

        static void At(Transform rect, float x, float y, float width, float height)
            => At((RectTransform)rect, x, y, width, height);

        static void Fixed(Transform rect, float height, float width = -1f)
            => Fixed((RectTransform)rect, height, width);

        /// <summary>A labelled text row in the catalog's details panel.</summary>
        TMP_InputField Field(string name, string value, Action<string> changed, string placeholder, int limit)
        {
            var input = Field(details, name, value, changed, null, limit);
            if (input.placeholder is TextMeshProUGUI hint) hint.text = placeholder ?? "";
            return input;
        }

        /// <summary>
        /// A number row in the details panel. -1 means unset and shows blank; a blank or negative
        /// entry gives -1, and values are capped at 1e6 as ItemEdits allows. Text that is not a
        /// number leaves the value alone.
        /// </summary>
        void FloatField(string label, float value, Action<float> changed)
        {
            string text = value < 0f ? "" : value.ToString("0.##", CultureInfo.InvariantCulture);
            Field(label, text, v =>
            {
                if (string.IsNullOrWhiteSpace(v)) { changed(-1f); return; }
                if (!float.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed) || !Rules.Finite(parsed)) return;
                changed(parsed < 0f ? -1f : Math.Min(parsed, 1e6f));
            }, "-1", 16);
        }

        /// <summary>Runs a control's action; a failure is reported instead of thrown.</summary>
        void Run(System.Action action)
        {
            try { action(); }
            catch (Exception e) { app.Report(e.GetBaseException().Message); }
        }

        // --- hover, dialogs and popups ----------------------------------------

        /// <summary>
        /// Arms the tooltip for source; it shows after a short delay while tooltips are on.
        /// </summary>
        internal void Hover(MenuHover source, string text)
        {
            if (!app.Settings.Data.tooltips || string.IsNullOrWhiteSpace(text))
            {
                ClearHover();
                return;
            }
            hovered = source;
            hoverText = text;
            hoverAt = Time.unscaledTime + 0.45f;
        }

        internal void ExitHover(MenuHover source)
        {
            if (hovered == source) ClearHover();
        }

        void ClearHover()
        {
            hovered = null;
            hoverText = null;
            if (tooltip) tooltip.gameObject.SetActive(false);
        }

        void CancelConfirmation()
        {
            if (dialog) UnityEngine.Object.Destroy(dialog.gameObject);
            dialog = null;
        }

        void ClosePopup()
        {
            if (popup) UnityEngine.Object.Destroy(popup.gameObject);
            popup = null;
        }

        /// <summary>Moves the window by a pointer drag, kept on screen; the place is remembered.</summary>
        internal void Drag(Vector2 screenDelta)
        {
            if (!window) return;
            float scale = canvas && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
            Vector2 at = new Vector2(window.anchoredPosition.x, -window.anchoredPosition.y);
            position = at + new Vector2(screenDelta.x, -screenDelta.y) / scale;
            FitWindow();
        }

        /// <summary>A modal question; the action runs only on Confirm.</summary>
        void Confirm(string title, string message, System.Action onConfirm)
        {
            if (!root) return;
            CancelConfirmation();
            ClosePopup();
            ClearHover();
            dialog = Layer("Dialog", new Color(0f, 0f, 0f, 0.55f));
            var panel = Box(dialog, "Dialog panel", Panel, true);
            panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0.5f);
            panel.sizeDelta = new Vector2(500f, 230f);
            panel.localScale = window.localScale;
            Border(panel, GoldDim);
            var heading = Label(panel, title, 20f, Gold);
            heading.font = displayFont;
            At(heading.rectTransform, 20f, 14f, 460f, 34f);
            var text = Label(panel, message, 16f, Ink);
            text.alignment = TextAlignmentOptions.TopLeft;
            At(text.rectTransform, 20f, 54f, 460f, 110f);
            At(ActionButton(panel, L.T("chrome.cancel"), CancelConfirmation).transform, 200f, 178f, 130f, 36f);
            At(ActionButton(panel, L.T("chrome.confirm"), () =>
            {
                CancelConfirmation();
                onConfirm?.Invoke();
                RunRefreshers();
            }, null, true).transform, 350f, 178f, 130f, 36f);
        }

        /// <summary>
        /// A drop-down list under anchor. Choosing runs the option and refreshes the page; a click
        /// beside the list closes it.
        /// </summary>
        void SelectFrom(RectTransform anchor, IEnumerable<KeyValuePair<string, System.Action>> options)
        {
            if (!root) return;
            ClosePopup();
            ClearHover();
            var list = options?.ToList() ?? new List<KeyValuePair<string, System.Action>>();
            popup = Layer("Popup", Color.clear);
            var outside = Box(popup, "Outside", Color.clear, true);
            Stretch(outside);
            outside.gameObject.AddComponent<Button>().onClick.AddListener(ClosePopup);
            float scale = window.localScale.x;
            float width = Mathf.Max(anchor.rect.width, 260f), height = Mathf.Min(Mathf.Max(list.Count, 1), 10) * 35f + 10f;
            var corners = new Vector3[4];
            anchor.GetWorldCorners(corners);
            Vector3 local = canvasRect.InverseTransformPoint(corners[0]);
            Rect area = canvasRect.rect;
            var panel = Box(popup, "Choices", FieldColor, true);
            At(panel, Mathf.Clamp(local.x - area.xMin, 0f, Mathf.Max(0f, area.width - width * scale)),
                Mathf.Clamp(area.yMax - local.y, 0f, Mathf.Max(0f, area.height - height * scale)), width, height);
            panel.localScale = window.localScale;
            Border(panel, GoldDim);
            Stretch(Scroll(panel, "Choices", out var content).transform, 5f, 5f, 5f, 5f);
            foreach (var choice in list)
            {
                var button = ActionButton(content, choice.Key, () =>
                {
                    ClosePopup();
                    choice.Value?.Invoke();
                    RunRefreshers();
                });
                Fixed(button.transform, 32f);
                button.GetComponentInChildren<TextMeshProUGUI>().alignment = TextAlignmentOptions.MidlineLeft;
            }
            if (list.Count == 0) Note(content, L.T("chrome.no_choices"));
        }

        /// <summary>A layer over the whole canvas that takes every click under it.</summary>
        RectTransform Layer(string name, Color shade)
        {
            var layer = Box(root.transform, name, shade, true);
            Stretch(layer);
            layer.SetAsLastSibling();
            return layer;
        }

        // --- shell and pages --------------------------------------------------

        /// <summary>
        /// The canvas and window: title bar (drag handle, menu search, close), tab column,
        /// page title, sub-tab bar, page body, status line and the shared tooltip. Fonts come
        /// first, so a missing font leaves nothing half built.
        /// </summary>
        void BuildShell()
        {
            var fonts = MenuFonts.Resolve(MenuLanguage.EffectiveCode);
            bodyFont = fonts.Body;
            displayFont = fonts.Display;
            root = new GameObject("Admin menu", typeof(RectTransform));
            UnityEngine.Object.DontDestroyOnLoad(root);
            canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 5000;
            root.AddComponent<CanvasScaler>();
            root.AddComponent<GraphicRaycaster>();
            canvasRect = (RectTransform)root.transform;

            window = Box(root.transform, "Window", Panel, true);
            Border(window, Line);
            var bar = Box(window, "Title bar", FieldColor, true);
            At(bar, 0f, 0f, Width, 48f);
            bar.gameObject.AddComponent<MenuDrag>().Menu = this;
            var title = Label(bar, L.T("chrome.title"), 22f, Gold, false);
            title.font = displayFont;
            At(title.rectTransform, 16f, 0f, 420f, 48f);
            menuSearchField = InputBox(bar, menuSearch, v => { menuSearch = v ?? ""; BuildPage(); }, L.T("chrome.search"), 60);
            At(menuSearchField.transform, 560f, 8f, 330f, 32f);
            At(ActionButton(bar, L.T("chrome.close"), () => app.SetOpen(false)).transform, Width - 112f, 8f, 96f, 32f);

            var nav = Node(window, "Tabs");
            At(nav, 10f, 58f, 160f, Height - 100f);
            navImages.Clear();
            for (int i = 0; i < TabKeys.Length; i++)
            {
                int index = i;
                var button = ActionButton(nav, TabLabel(i), () => OpenTab(index));
                At(button.transform, 0f, i * 42f, 160f, 38f);
                button.GetComponentInChildren<TextMeshProUGUI>().font = displayFont;
                navImages.Add((Image)button.targetGraphic);
            }
            pageTitle = Label(window, "", 20f, Gold, false);
            pageTitle.font = displayFont;
            At(pageTitle.rectTransform, 184f, 54f, Width - 200f, 34f);
            subNav = Node(window, "Sub tabs");
            At(subNav, 184f, 92f, Width - 200f, 34f);
            body = Node(window, "Page");
            statusText = Label(window, "", 14f, Muted, false);
            At(statusText.rectTransform, 16f, Height - 36f, 640f, 30f);
            keyText = Label(window, L.Tf("chrome.key_hint", app.Hotkey), 14f, GoldDim, false);
            keyText.alignment = TextAlignmentOptions.MidlineRight;
            At(keyText.rectTransform, Width - 336f, Height - 36f, 320f, 30f);

            tooltip = Box(root.transform, "Tooltip", new Color(0.04f, 0.04f, 0.035f, 0.97f), false);
            Border(tooltip, GoldDim);
            tooltipText = Label(tooltip, "", 15f, Ink, false);
            Stretch(tooltipText.rectTransform, 10f, 6f, 10f, 6f);
            tooltip.gameObject.SetActive(false);
        }

        /// <summary>
        /// Takes pointer input for the menu: the game's modules on the EventSystem (one is made
        /// when the scene has none) are switched off, and a MenuInputModule reading through a
        /// MenuRawInput becomes current. RestoreInput undoes it.
        /// </summary>
        void AttachInput()
        {
            if (InputModule) return;
            inputSystem = EventSystem.current;
            if (!inputSystem)
            {
                if (!ownedSystem)
                {
                    ownedSystem = new GameObject("Menu EventSystem");
                    UnityEngine.Object.DontDestroyOnLoad(ownedSystem);
                    ownedSystem.AddComponent<EventSystem>();
                }
                ownedSystem.SetActive(true);
                inputSystem = ownedSystem.GetComponent<EventSystem>();
            }
            previousModule = inputSystem.currentInputModule;
            foreach (BaseInputModule module in inputSystem.GetComponents<BaseInputModule>())
                if (module) module.enabled = false;
            rawInput = inputSystem.gameObject.AddComponent<MenuRawInput>();
            InputModule = inputSystem.gameObject.AddComponent<MenuInputModule>();
            InputModule.inputOverride = rawInput;
            Reflection.Method(typeof(EventSystem), "ChangeEventModule", typeof(BaseInputModule))
                .Invoke(inputSystem, new object[] { InputModule });
        }

        static readonly string[][] CharacterGroups =
        {
            new[] { "character.stats" }, new[] { "character.status" }, new[] { "character.food" },
            new[] { "character.movement", "character.mounted_movement" }, new[] { "character.power" }
        };

        static readonly string[][] BuildGroups =
        {
            new[] { "build.building" }, new[] { "build.crafting" }, new[] { "build.structures" },
            new[] { "build.stations" }, new[] { "build.loot", "build.inventory" }
        };

        /// <summary>
        /// Builds the open tab and sub-tab (or the search results) into the body. Each page
        /// keeps its own scroll position (scrollMemory, by tab and sub-tab).
        /// </summary>
        void BuildPage()
        {
            if (!body) return;
            ClearHover();
            ClosePopup();
            if (pageScroll && builtScrollKey >= 0) scrollMemory[builtScrollKey] = pageScroll.verticalNormalizedPosition;
            Clear(body);
            refreshers.Clear();
            pageScroll = null;
            catalogList = null;
            rectGroups = null;
            bool searching = !string.IsNullOrWhiteSpace(menuSearch);
            string[] subs = searching ? null : SubTabKeys(tab);
            if (subs != null) subTabs[tab] = Mathf.Clamp(subTabs[tab], 0, subs.Length - 1);
            int sub = subs == null ? -1 : subTabs[tab];
            for (int i = 0; i < navImages.Count; i++)
                if (navImages[i]) navImages[i].color = i == tab ? Selected : new Color(0.17f, 0.16f, 0.13f);
            BuildSubNav(subs, sub);
            pageTitle.text = searching ? L.T("chrome.search_results") : TabLabel(tab) + (sub >= 0 ? "  ·  " + L.TValue(subs[sub]) : "");
            float top = subs == null ? 96f : 134f;
            At(body, 184f, top, Width - 200f, Height - top - 44f);
            builtScrollKey = searching ? -1 : tab * 16 + sub + 1;
            needsLayout = true;
            if (!searching && (tab == ItemsTab || tab == EntitiesTab))
            {
                Run(() => BuildCatalog(tab == ItemsTab));
                return;
            }
            if (!searching && tab == VfxTab)
            {
                Run(BuildVfxCatalog);
                return;
            }
            pageScroll = Scroll(body, "Page", out var page);
            Stretch(pageScroll.transform);
            rectPage = page;
            var rect = new Rect(0f, 0f, Width - 200f, Height - top - 44f);
            if (searching) SearchPage(page);
            // A page that fails part way keeps what it built; the message goes to the status line.
            else Run(() =>
            {
                switch (tab)
                {
                    case 0:
                        rectGroups = CharacterGroups[sub];
                        PlayerPage(rect);
                        CharacterPage(sub);
                        break;
                    case 1:
                        if (sub == 5) BuildToolsPage(page);
                        else
                        {
                            rectGroups = BuildGroups[sub];
                            Build(rect);
                        }
                        break;
                    case 5: EquipmentPage(page); break;
                    case FarmingTab: FarmingPage(page); break;
                    case 7:
                        if (sub == 0) EnvironmentPage(page);
                        else if (sub == 1) CreaturesPage(page);
                        else TerrainPage(page);
                        break;
                    case 8: TeleportPage(page); break;
                    case 9: CameraPage(page); break;
                    case 10:
                        if (sub == 1) EspFiltersPage(page);
                        else OverlayPage(page);
                        break;
                    case HotkeysTab: HotkeysPage(page); break;
                    case SettingsTab: SettingsPage(page); break;
                    case 13: EventsPage(page); break;
                }
            });
            restoreScrollValue = builtScrollKey >= 0 && scrollMemory.TryGetValue(builtScrollKey, out float kept) ? kept : 1f;
            restoreScroll = true;
        }

        void BuildSubNav(string[] subs, int sub)
        {
            Clear(subNav);
            subNavImages.Clear();
            subNav.gameObject.SetActive(subs != null);
            if (subs == null) return;
            float width = Mathf.Min(150f, (Width - 200f) / subs.Length);
            for (int i = 0; i < subs.Length; i++)
            {
                int index = i;
                var button = ActionButton(subNav, L.TValue(subs[i]), () => { subTabs[tab] = index; rebuild = true; });
                At(button.transform, i * width, 0f, width - 4f, 34f);
                var image = (Image)button.targetGraphic;
                if (i == sub) image.color = Selected;
                subNavImages.Add(image);
            }
        }

        void OpenTab(int index)
        {
            tab = Mathf.Clamp(index, 0, TabKeys.Length - 1);
            EndSearch();
            BuildPage();
        }

        /// <summary>
        /// Opens a search hit's tab and sub-tab (Sub -1 keeps the tab's own) and ends the search.
        /// The page is built at the next Tick, as the clicked button goes with the old page.
        /// </summary>
        void OpenHit(MenuSearchHit hit)
        {
            tab = Mathf.Clamp(hit.Tab, 0, TabKeys.Length - 1);
            string[] subs = SubTabKeys(tab);
            if (hit.Sub >= 0 && subs != null) subTabs[tab] = Mathf.Clamp(hit.Sub, 0, subs.Length - 1);
            EndSearch();
            rebuild = true;
        }

        void EndSearch()
        {
            menuSearch = "";
            if (menuSearchField) menuSearchField.SetTextWithoutNotify("");
            if (inputSystem) inputSystem.SetSelectedGameObject(null);
        }

        /// <summary>Every MenuSearchIndex entry whose label or keywords hold the text, any case.</summary>
        void SearchPage(RectTransform page)
        {
            string query = menuSearch.Trim();
            int shown = 0;
            foreach (MenuSearchHit hit in MenuSearchIndex.All)
            {
                if (!CatalogRules.Contains(hit.ResolvedLabel, query) && !CatalogRules.Contains(hit.ResolvedKeywords, query)) continue;
                var button = ActionButton(page, hit.ResolvedLabel, () => OpenHit(hit));
                Fixed(button.transform, 42f);
                button.GetComponentInChildren<TextMeshProUGUI>().alignment = TextAlignmentOptions.MidlineLeft;
                string[] subs = SubTabKeys(hit.Tab);
                string where = TabLabel(hit.Tab) + (subs != null && hit.Sub >= 0 && hit.Sub < subs.Length ? " › " + L.TValue(subs[hit.Sub]) : "");
                var place = Label(button.transform, where, 13f, Muted, false);
                place.alignment = TextAlignmentOptions.MidlineRight;
                Stretch(place.rectTransform, 12f, 0f, 12f, 0f);
                shown++;
            }
            if (shown == 0) Note(page, L.T("chrome.search_none"));
        }

        /// <summary>
        /// Scales the window by app.UiScale and keeps it on screen; position is its top-left in
        /// canvas units, (-1, -1) meaning centred.
        /// </summary>
        void FitWindow()
        {
            if (!window || !canvasRect) return;
            appliedScale = app.UiScale;
            window.localScale = new Vector3(appliedScale, appliedScale, 1f);
            Vector2 room = canvasRect.rect.size - new Vector2(Width, Height) * appliedScale;
            bool centred = position == new Vector2(-1f, -1f);
            Vector2 at = centred ? room / 2f : position;
            at = new Vector2(Mathf.Clamp(at.x, 0f, Mathf.Max(0f, room.x)), Mathf.Clamp(at.y, 0f, Mathf.Max(0f, room.y)));
            if (!centred) position = at;
            At(window, at.x, at.y, Width, Height);
        }

        /// <summary>
        /// The open page again, where it was scrolled. In the item catalog only the selection
        /// is redrawn, so the selected item stays.
        /// </summary>
        void Rebuild()
        {
            if ((tab == ItemsTab || tab == EntitiesTab) && catalogList && details)
            {
                ShowEntry(selectedEntry);
                return;
            }
            rebuild = true;
        }

        /// <summary>Per frame while the menu is open (Plugin.Update).</summary>
        internal void Tick()
        {
            if (!root || !root.activeSelf) return;
            if (rebuild)
            {
                rebuild = false;
                BuildPage();
            }
            FitWindow();
            if (needsLayout) needsLayout = false;
            else if (restoreScroll)
            {
                restoreScroll = false;
                if (pageScroll) pageScroll.verticalNormalizedPosition = restoreScrollValue;
            }
            if (Time.unscaledTime >= refreshAt)
            {
                refreshAt = Time.unscaledTime + 0.25f;
                RunRefreshers();
                keyText.text = L.Tf("chrome.key_hint", app.Hotkey);
            }
            if (!hovered)
            {
                if (hoverText != null) ClearHover();
            }
            else if (!tooltip.gameObject.activeSelf && Time.unscaledTime >= hoverAt) ShowTooltip();
        }

        /// <summary>A refresher that fails is reported once and dropped.</summary>
        void RunRefreshers()
        {
            foreach (System.Action refresh in refreshers.ToArray())
            {
                try { refresh(); }
                catch (Exception e)
                {
                    refreshers.Remove(refresh);
                    app.Report(e.GetBaseException().Message);
                }
            }
        }

        /// <summary>The tooltip beside the pointer, inside the canvas.</summary>
        void ShowTooltip()
        {
            float scale = window.localScale.x, width = 340f;
            tooltipText.text = hoverText;
            float height = tooltipText.GetPreferredValues(hoverText, width - 20f, 0f).y + 14f;
            float pixels = canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
            Vector2 size = canvasRect.rect.size;
            Vector3 mouse = Input.mousePosition / pixels;
            At(tooltip, Mathf.Clamp(mouse.x + 16f, 0f, Mathf.Max(0f, size.x - width * scale)),
                Mathf.Clamp(size.y - mouse.y + 20f, 0f, Mathf.Max(0f, size.y - height * scale)), width, height);
            tooltip.localScale = window.localScale;
            tooltip.SetAsLastSibling();
            tooltip.gameObject.SetActive(true);
        }

        /// <summary>Shows a reported message on the status line.</summary>
        internal void Status(string message)
        {
            if (statusText) statusText.text = message ?? "";
        }

        /// <summary>
        /// Builds the shell again in the new language (fonts, tab and sub-tab labels, the page);
        /// a hidden menu is rebuilt when it next opens.
        /// </summary>
        void OnLanguageChanged()
        {
            if (!root) return;
            bool open = root.activeSelf;
            ClearHover();
            ClosePopup();
            CancelConfirmation();
            UnityEngine.Object.Destroy(root);
            root = null;
            if (!open) return;
            BuildShell();
            BuildPage();
            FitWindow();
        }

        /// <summary>
        /// Gives input back to the game and destroys everything the view created.
        /// </summary>
        public void Dispose()
        {
            MenuLanguage.Changed -= OnLanguageChanged;
            ClearHover();
            ClosePopup();
            CancelConfirmation();
            DetachMenuInput();
            RestoreInput();
            if (root) UnityEngine.Object.Destroy(root);
            if (ownedSystem) UnityEngine.Object.Destroy(ownedSystem);
            root = null;
            ownedSystem = null;
            inputSystem = null;
        }

        // --- column layout (character, build and ESP pages) -------------------
        // No layout engine places columns here: the groups stack in the scrolling page, and
        // the Rect values only keep count of where they would stand.

        /// <summary>The page rect kept within the body's width.</summary>
        Rect FitRect(Rect r)
        {
            float width = body && body.rect.width > 0f ? Mathf.Min(r.width, body.rect.width) : r.width;
            return new Rect(Mathf.Max(r.x, 0f), Mathf.Max(r.y, 0f), Mathf.Max(width, 0f), Mathf.Max(r.height, 0f));
        }

        /// <summary>One of two columns; index counts the groups already placed with this counter.</summary>
        Rect Col(Rect r, float margin, float gap, ref int index)
        {
            float width = Mathf.Max((r.width - 2f * margin - gap) / 2f, 0f);
            var column = new Rect(r.x + margin + (index % 2) * (width + gap), r.y, width, r.height);
            index++;
            return column;
        }

        /// <summary>
        /// A titled group of rows in the page; a sub-tab that shows only some groups skips the
        /// others (rectGroups).
        /// </summary>
        void Group(Rect column, string titleKey, ref float top, Rect page, System.Action body, int span = 1, int rows = 0)
        {
            if (!rectPage || rectGroups != null && Array.IndexOf(rectGroups, titleKey) < 0) return;
            int before = rectPage.childCount;
            Section(rectPage, L.T(titleKey));
            body();
            top += (rectPage.childCount - before) * 46f;
        }

        void Toggle(string key, Func<bool> read, Action<bool> write) => ToggleRow(rectPage, L.T(key), read, write);

        void Slider(string key, Func<float> read, float min, float max, Action<float> write)
            => SliderRow(rectPage, L.T(key), read, write, min, max, null);

        void Dropdown(string key, Func<string> selected, Func<IEnumerable<KeyValuePair<string, System.Action>>> options)
            => SelectRow(rectPage, L.T(key), selected, options);

        void TextField(string key, string value, Action<string> changed) => Field(rectPage, L.T(key), value, changed);

        /// <summary>A full-width button named by the key; a failure is reported.</summary>
        void Action(string key, System.Action run)
            => Fixed(ActionButton(rectPage, L.T(key), run).transform, 38f);

        /// <summary>A switch with a help text in the current group.</summary>
        void Toggle(string key, string help, Func<bool> read, Action<bool> write) => ToggleRow(rectPage, L.T(key), read, write, help);

        /// <summary>A line of text the caller keeps up to date.</summary>
        TextMeshProUGUI Label(string text)
        {
            var label = Label(rectPage, text, 15f, Muted, false);
            Fixed(label.rectTransform, 30f);
            return label;
        }

        /// <summary>Runs refresh now and with every refresh of the page.</summary>
        void Repeat(System.Action refresh)
        {
            refreshers.Add(refresh);
            refresh();
        }

        /// <summary>Every single skill (not None or All); choosing one selects it.</summary>
        IEnumerable<KeyValuePair<string, System.Action>> SkillChoices()
        {
            return Enum.GetValues(typeof(Skills.SkillType)).Cast<Skills.SkillType>()
                .Where(s => s != Skills.SkillType.None && s != Skills.SkillType.All)
                .Select(s => Choice(s.ToString(), () => selectedSkill = s));
        }
    }
}
