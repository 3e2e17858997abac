/*
 * Builds and drives the trader quest dialog as a single panel under Jotunn's front GUI canvas,
 * built lazily the first time it is needed. Open records the trader and an optional preselected
 * quest, builds the panel on first use, blocks game input and frees the cursor, then calls
 * Refresh. Refresh rebuilds the list rows and the detail pane from QuestCatalog and QuestProgress.
 * Every button handler and row click changes progress or selection and then calls Refresh again,
 * so the static fields are the window's whole state and the UI is always redrawn from them rather
 * than patched. Close undoes the input and cursor changes made by Open.
 */
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RootsAndRemedies.Foods.Quests
{
    /// <summary>The quest window: the trader's quest list on the left, quest details and reward slots on the
    /// right, and the Accept / Abort / Track buttons at the bottom.</summary>
    internal static class QuestWindow
    {
        /// <summary>
        /// Caps how many rewards AddRewards draws; any further entries in a quest's reward list are
        /// not shown.
        /// </summary>
        private const int RewardSlots = 7;

        /// <summary>
        /// Created once by Build and reused on every later Open; its active flag is what IsOpen
        /// reports.
        /// </summary>
        static GameObject root;
        static Text header, titleText, descText;
        static RectTransform list, content, rewardRow;
        static ScrollRect descScroll;
        static Button acceptButton, abortButton, trackButton;
        static Text acceptLabel, abortLabel, trackLabel;
        /// <summary>
        /// Set by Open and read on every Refresh.
        /// </summary>
        static string traderId, traderName;
        /// <summary>
        /// Refresh replaces this when it is null or not among the trader's visible quests, so it
        /// always ends up pointing at a listed quest or null.
        /// </summary>
        static QuestDef selected;

        /// <summary>
        /// The position quests accepted here are tied to; OnAccept falls back to the player's
        /// position when this is null or destroyed.
        /// </summary>
        internal static Transform Anchor;

        /// <summary>
        /// The bool cast uses Unity's destroyed-object check, so a destroyed root reads as closed
        /// instead of throwing.
        /// </summary>
        internal static bool IsOpen => (bool)root && root.activeSelf;

        internal static void Open(string id, string name, Transform anchor, string select = null)
        {
            // Does nothing without a local player, without a front canvas, or on a headless
            // instance.
            if (!Player.m_localPlayer || GUIManager.CustomGUIFront == null || GUIManager.IsHeadless()) return;
            traderId = id;
            traderName = name;
            Anchor = anchor;
            // A preselected quest that this trader doesn't currently list is replaced by Refresh's
            // fallback choice.
            selected = select == null ? null : QuestCatalog.Get(select);
            // The panel is built only on the first Open and reused afterwards.
            if (!root) Build();
            root.SetActive(true);
            // Input stays blocked until Close releases it, so every Open must be paired with a
            // Close.
            GUIManager.BlockInput(true);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Refresh();
        }

        internal static void Close()
        {
            // Stops a second Close from unblocking input or relocking the cursor while the window
            // isn't showing.
            if (!IsOpen) return;
            root.SetActive(false);
            GUIManager.BlockInput(false);
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        // ---- construction ----

        static void Build()
        {
            // Runs before any QuestSkin panel, button or slot helper below is used.
            QuestSkin.Discover();
            // Top-left and top-centre anchors; offsets with negative y below measure downward from
            // the panel's top edge.
            Vector2 TL = new Vector2(0f, 1f), CT = new Vector2(0.5f, 1f);

            root = QuestSkin.Panel(GUIManager.CustomGUIFront.transform, new Vector2(860f, 560f));
            Transform p = root.transform;

            QuestUi.Label("Title", p, CT, CT, new Vector2(0f, -14f), new Vector2(400f, 44f),
                34, QuestUi.Orange, TextAnchor.MiddleCenter, true, true).font = GUIManager.Instance.NorseBold;
            header = QuestUi.Label("Header", p, CT, CT, new Vector2(0f, -58f), new Vector2(500f, 26f),
                19, QuestUi.Body, TextAnchor.MiddleCenter, true, true);

            // left column: the quest list
            QuestUi.Rect("List", p, TL, TL, new Vector2(28f, -96f), new Vector2(260f, 420f));
            // The list column is fetched back by its child name under the panel.
            list = (RectTransform)p.Find("List");
            // Rows are stacked 4 px apart and stretched to the column width, while each row's own
            // LayoutElement fixes its 44 px height.
            var vlg = list.gameObject.AddComponent<VerticalLayoutGroup>();
            vlg.spacing = 4f;
            vlg.childControlWidth = true;
            vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;

            // right column: quest details, with the button row pinned under it
            titleText = QuestUi.Label("QuestTitle", p, TL, TL, new Vector2(310f, -96f), new Vector2(520f, 36f),
                27, QuestUi.Title, TextAnchor.MiddleLeft, false, true);
            // content receives the scroll view's content transform; the story text is parented to
            // it so a long story scrolls inside the 236 px box.
            descScroll = QuestUi.Scroll("Story", p, new Vector2(310f, -138f), new Vector2(520f, 236f),
                out content, 0f);
            descText = QuestUi.Label("Text", content, TL, TL, Vector2.zero, Vector2.zero,
                19, QuestUi.Body, TextAnchor.UpperLeft, false, false);
            rewardRow = QuestUi.Rect("Rewards", p, TL, TL, new Vector2(310f, -392f), new Vector2(520f, 70f));

            abortButton = QuestSkin.Button("Abort", p, new Vector2(310f, 22f), new Vector2(160f, 52f), out abortLabel);
            trackButton = QuestSkin.Button("Track", p, new Vector2(486f, 22f), new Vector2(160f, 52f), out trackLabel);
            acceptButton = QuestSkin.Button("Accept", p, new Vector2(662f, 22f), new Vector2(168f, 52f), out acceptLabel);

            // Listeners are attached only here, so each button gets exactly one handler for the
            // panel's lifetime.
            acceptButton.onClick.AddListener(OnAccept);
            abortButton.onClick.AddListener(OnAbort);
            trackButton.onClick.AddListener(OnTrack);
        }

        // ---- buttons ----

        static void OnAccept()
        {
            if (selected == null) return;
            // A null or destroyed Anchor ties the quest to the player's current position instead.
            Vector3 pos = Anchor ? Anchor.position : Player.m_localPlayer.transform.position;
            // The window is redrawn only when QuestProgress.Accept reports success; on refusal
            // nothing changes.
            if (QuestProgress.Accept(selected, pos)) Refresh();
        }

        static void OnAbort()
        {
            // Repeats the check behind the Abort button's interactable flag, so the handler only
            // ever aborts an active quest.
            if (selected == null || QuestProgress.GetState(selected) != QuestState.Active) return;
            QuestProgress.Abort(selected);
            Refresh();
        }

        static void OnTrack()
        {
            if (selected == null || QuestProgress.GetState(selected) != QuestState.Active) return;
            // Toggles tracking for the selected quest; the Track label flips on the following
            // Refresh.
            if (QuestProgress.IsTracked(selected)) QuestProgress.Untrack(selected);
            else QuestProgress.Track(selected);
            Refresh();
        }

        // ---- refresh ----

        static void Refresh()
        {
            header.text = traderName;

            // Rows are rebuilt from scratch on every refresh rather than updated in place.
            foreach (Transform child in list) Object.Destroy(child.gameObject);
            // Locked quests are hidden entirely; every other state is listed.
            List<QuestDef> mine = QuestCatalog.ForTrader(traderId)
                .Where(q => QuestProgress.GetState(q) != QuestState.Locked).ToList();

            // Fallback picks the first quest not yet done, else the first listed, else null; for
            // example, with [A Done, B Active] the selection becomes B.
            if (selected == null || !mine.Contains(selected))
                selected = mine.FirstOrDefault(q => QuestProgress.GetState(q) != QuestState.Done) ?? mine.FirstOrDefault();

            foreach (QuestDef q in mine)
                AddRow(q);

            // An empty list makes ShowDetails clear the pane and disable all three buttons.
            ShowDetails(mine.Count == 0);

            // Layouts are rebuilt immediately so sizes are right in the same frame, then the story
            // scrolls back to its top.
            LayoutRebuilder.ForceRebuildLayoutImmediate(list);
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            descScroll.verticalNormalizedPosition = 1f;
        }

        static void AddRow(QuestDef q)
        {
            bool done = QuestProgress.GetState(q) == QuestState.Done;
            bool isSel = q == selected;

            RectTransform rowRt = QuestUi.Rect("Row", list, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, new Vector2(0f, 44f));
            Image bg = rowRt.gameObject.AddComponent<Image>();
            bg.color = Color.white;
            Button button = rowRt.gameObject.AddComponent<Button>();
            button.targetGraphic = bg;
            ColorBlock cb = button.colors;
            // The selected row is tinted orange at 55% alpha and 75% on hover; other rows are
            // transparent with a faint white hover at 14%.
            Color normal = isSel ? new Color(QuestUi.Orange.r, QuestUi.Orange.g, QuestUi.Orange.b, 0.55f)
                                 : new Color(1f, 1f, 1f, 0f);
            cb.normalColor = normal;
            cb.selectedColor = normal;
            cb.highlightedColor = isSel ? new Color(QuestUi.Orange.r, QuestUi.Orange.g, QuestUi.Orange.b, 0.75f)
                                        : new Color(1f, 1f, 1f, 0.14f);
            cb.pressedColor = new Color(1f, 1f, 1f, 0.3f);
            cb.colorMultiplier = 1f;
            button.colors = cb;

            LayoutElement le = rowRt.gameObject.AddComponent<LayoutElement>();
            le.preferredHeight = 44f;
            le.minHeight = 44f;

            Text label = QuestUi.Label("Text", rowRt, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, Vector2.zero, 19, done ? QuestUi.Green : QuestUi.Body, TextAnchor.MiddleLeft, true, true);
            QuestUi.Stretch(label.rectTransform, 0f);
            label.rectTransform.offsetMin = new Vector2(12f, 0f);
            // Done rows stop 36 px short of the right edge to leave room for the tick that
            // QuestUi.Tick places at -20 px.
            label.rectTransform.offsetMax = new Vector2(done ? -36f : -8f, 0f);
            label.text = q.Title;

            if (done)
            {
                TMP_FontAsset averia = GUIManager.Instance.TMP_AveriaSansLibre;
                if (averia != null)
                {
                    // With the TextMeshPro Averia font present, the legacy label is hidden and
                    // replaced by a TextMeshPro copy prefixed with a check mark. Its raycastTarget
                    // is off so clicks still reach the row's button image.
                    label.gameObject.SetActive(false);
                    RectTransform r = QuestUi.Rect("DoneText", rowRt, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                        Vector2.zero, Vector2.zero);
                    QuestUi.Stretch(r, 0f);
                    r.offsetMin = new Vector2(12f, 0f);
                    r.offsetMax = new Vector2(-8f, 0f);
                    TextMeshProUGUI tmp = r.gameObject.AddComponent<TextMeshProUGUI>();
                    tmp.font = averia;
                    tmp.fontSize = 21f;
                    tmp.color = QuestUi.Green;
                    tmp.alignment = TextAlignmentOptions.Left;
                    tmp.raycastTarget = false;
                    tmp.text = "✓ " + q.Title;
                }
                else
                {
                    // Without that font, the label stays visible and a separate tick graphic is
                    // added beside it.
                    QuestUi.Tick(rowRt, new Vector2(-20f, 0f));
                }
            }

            QuestDef captured = q;
            // A row click only changes the selection, then redraws the whole window including this
            // list.
            button.onClick.AddListener(() => { selected = captured; Refresh(); });
        }

        static void ShowDetails(bool empty)
        {
            // Reward slots from the previously shown quest are removed before anything is redrawn.
            foreach (Transform child in rewardRow) Object.Destroy(child.gameObject);

            if (empty || selected == null)
            {
                titleText.text = "";
                descText.text = "No quests right now.";
                SetButton(acceptButton, acceptLabel, "Accept", false);
                SetButton(abortButton, abortLabel, "Abort", false);
                SetButton(trackButton, trackLabel, "Track", false);
                return;
            }

            QuestDef q = selected;
            QuestState state = QuestProgress.GetState(q);
            titleText.text = q.Title;

            // A completed quest shows IntroVariant instead of Description only when it recorded a
            // shortcut variable and defines IntroVariant; if either is missing, Description is
            // used.
            bool fastTracked = state == QuestState.Done && QuestProgress.Var(q, "shortcut") != null
                               && q.IntroVariant != null;
            var story = new System.Text.StringBuilder(fastTracked ? q.IntroVariant : q.Description);
            string statusTitle = null, statusText = null;
            // Active quests without ProgressText, and Available quests, get no status block.
            if (state == QuestState.Active && !string.IsNullOrEmpty(q.ProgressText))
            {
                statusTitle = q.ProgressText;
                statusText = "In progress";
            }
            else if (state == QuestState.Done)
            {
                string outcome = QuestProgress.Var(q, "outcome");
                // An outcome with a matching CompleteVariants entry picks that text; no outcome,
                // or one with no entry, falls back to CompleteText.
                statusTitle = outcome != null && q.CompleteVariants.TryGetValue(outcome, out string variant)
                    ? variant : q.CompleteText;
                statusText = "Completed";
            }
            // The status heading is written in orange bold rich-text tags, followed by the status
            // text on its own line.
            if (!string.IsNullOrEmpty(statusTitle))
                story.Append("\n\n<color=#").Append(QuestUi.Hex(QuestUi.Orange)).Append("><b>").Append(statusText)
                     .Append("</b></color>\n").Append(statusTitle);

            if (q.Requirements.Count > 0)
            {
                story.Append("\n\n<color=#").Append(QuestUi.Hex(QuestUi.Orange)).Append("><b>Requirements</b></color>\n");
                foreach (string r in q.Requirements)
                    story.Append("• ").Append(r).Append('\n');
            }
            // TrimEnd removes the newline left after the last requirement bullet.
            descText.text = story.ToString().TrimEnd();

            AddRewards(q);

            // Accept is clickable only when Available, and its label reports Completed or Accepted
            // otherwise. Abort and Track need an Active quest, and Track reads Untrack while the
            // quest is tracked.
            SetButton(acceptButton, acceptLabel,
                state == QuestState.Done ? "Completed" : state == QuestState.Active ? "Accepted" : "Accept",
                state == QuestState.Available);
            SetButton(abortButton, abortLabel, "Abort", state == QuestState.Active);
            SetButton(trackButton, trackLabel, QuestProgress.IsTracked(q) ? "Untrack" : "Track",
                state == QuestState.Active);
        }

        static void SetButton(Button b, Text label, string s, bool enabled)
        {
            label.text = s;
            b.interactable = enabled;
            // Disabled buttons also grey out their label, so state shows even without hover
            // feedback.
            label.color = enabled ? QuestSkin.ButtonColor : QuestUi.Grey;
        }

        /// <summary>Up to 7 reward slots in a row, each with the item's icon, localized name and amount.</summary>
        static void AddRewards(QuestDef q)
        {
            float x = 0f;
            foreach (RewardDef d in q.Rewards.Take(RewardSlots))
            {
                // With no ObjectDB, or an unknown prefab, the slot gets no icon and shows the raw
                // prefab name as its label.
                ItemDrop item = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(d.Prefab)?.GetComponent<ItemDrop>() : null;
                Sprite icon = item ? item.m_itemData.GetIcon() : null;
                string label = item ? Localization.instance.Localize(item.m_itemData.m_shared.m_name) : d.Prefab;
                QuestSkin.Slot(rewardRow, new Vector2(x, 0f), icon, label, d.Amount, out Vector2 size);
                // Slots run left to right, each starting 8 px after the previous slot's reported
                // width; for example, two 64 px slots sit at x 0 and 72.
                x += size.x + 8f;
            }
        }
    }
}
