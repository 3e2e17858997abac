/*
 * Draws the quest tracker as one rich-text label that is rebuilt from scratch on every Show call.
 * Bind registers the two position settings and must run before the first Show, because Ensure
 * reads them when it lazily creates the panel. The offsets are read only at that moment, so later
 * changes apply only if the panel is created again. For each quest passed in, AppendQuest asks
 * QuestProgress for the current step and QuestObjectives for each objective's visibility, text,
 * suffix and sub-lines. It adds a horizontal distance to the current objective when its location
 * is known.
 */
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace RootsAndRemedies.Foods.Quests
{
    /// <summary>The quest tracker in the top-right overlay: tracked quests with their revealed objectives,
    /// completed ones shown small in green, the current objective with a live distance. Position is
    /// configurable (Quests.HudOffsetX/Y).</summary>
    internal static class QuestHud
    {
        static GameObject root;
        static Text text;
        /// <summary>
        /// Read only by Ensure, so Bind has to have run first.
        /// </summary>
        static ConfigEntry<float> offsetX, offsetY;

        internal static void Bind(ConfigFile cfg)
        {
            offsetX = cfg.Bind("Quests", "HudOffsetX", -30f,
                "Horizontal offset of the quest objective tracker from the top-right corner of the screen.");
            offsetY = cfg.Bind("Quests", "HudOffsetY", -290f,
                "Vertical offset of the quest objective tracker from the top-right corner (negative is down). " +
                "The default sits below the minimap.");
        }

        static void Ensure()
        {
            // Returns at once when already built, or when the front canvas doesn't exist yet; in
            // that case Show draws nothing.
            if (root || GUIManager.CustomGUIFront == null) return;
            Vector2 tr = new Vector2(1f, 1f);
            RectTransform rt = QuestUi.Rect("RnR_QuestHud", GUIManager.CustomGUIFront.transform, tr, tr,
                new Vector2(offsetX.Value, offsetY.Value), new Vector2(340f, 260f));
            root = rt.gameObject;
            text = QuestUi.Label("Text", rt, new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero,
                       new Vector2(340f, 260f), 19, QuestUi.HudBeige, TextAnchor.UpperLeft, true, true);
            QuestUi.Stretch(text.rectTransform, 0f);
            // Overflow lets a long tracker list run past the 260 px box instead of being cut off.
            text.verticalOverflow = VerticalWrapMode.Overflow;
        }

        internal static void Hide()
        {
            if (root) root.SetActive(false);
        }

        internal static void Show(IList<QuestDef> quests, Vector3? playerPos)
        {
            Ensure();
            if (!root) return;
            // An empty quest list leaves the panel visible with empty text; Hide is what removes
            // it.
            root.SetActive(true);

            var sb = new StringBuilder();
            foreach (QuestDef q in quests)
            {
                // Each quest block already ends in a newline, so this extra one leaves a blank
                // line between quests.
                if (sb.Length > 0) sb.Append('\n');
                AppendQuest(sb, q, playerPos);
            }
            text.text = sb.ToString();
        }

        /// <summary>Appends the quest title and its revealed objectives up to the current step.</summary>
        static void AppendQuest(StringBuilder sb, QuestDef q, Vector3? playerPos)
        {
            int step = QuestProgress.Step(q);

            sb.Append("<size=23><b><color=#").Append(QuestUi.Hex(QuestUi.HudGold)).Append('>')
              .Append(q.Title).Append("</color></b></size>\n");

            // Walks objectives from 0 through the current step, capped at the objective count. For
            // example, step 2 of 5 objectives shows 0 and 1 as completed and 2 as current, and
            // skips any that aren't revealed yet.
            for (int j = 0; j <= step && j < q.Objectives.Count; j++)
            {
                var obj = q.Objectives[j];
                if (!QuestObjectives.Revealed(q, j)) continue;

                if (j < step)
                {
                    // completed objective - squeezed in green
                    sb.Append("<size=15><color=#").Append(QuestUi.Hex(QuestUi.HudGreen))
                      .Append(">- ").Append(QuestObjectives.TextOf(q, j)).Append("</color></size>\n");
                    continue;
                }

                sb.Append("- ").Append(QuestObjectives.TextOf(q, j)).Append(QuestObjectives.Suffix(q, j, playerPos));

                // distance to the current objective's point when we know where it is
                Vector3? target = QuestProgress.Zone(q, j);
                // Inside a dungeon interior, the zone point is swapped for the interior site when
                // Count is at most 1. For larger counts it is dropped, so those objectives show no
                // distance.
                if (obj.InDungeon && Player.m_localPlayer && Player.m_localPlayer.InInterior())
                    target = obj.Count <= 1 ? QuestSites.InteriorSite(Player.m_localPlayer, q, false) : null;
                // Encounter-type objectives never show a distance, and neither does any objective
                // when the player position is unknown.
                if (target.HasValue && playerPos.HasValue
                    && obj.Kind != ObjectiveKind.Encounter && obj.Kind != ObjectiveKind.EncounterWait
                    && obj.Kind != ObjectiveKind.EncounterKill)
                {
                    // The distance is horizontal only; for example, target (10, 5, 0) and player
                    // (4, 0, 8) flatten to (6, 0, -8), shown as 10 m.
                    Vector3 d = target.Value - playerPos.Value;
                    d.y = 0f;
                    sb.Append("  <color=#").Append(QuestUi.Hex(QuestUi.HudGrey)).Append(">(")
                      .Append(Mathf.RoundToInt(d.magnitude)).Append(" m)</color>");
                }
                sb.Append('\n');

                // companion rows for dynamic objectives (the kill list); green once cleared
                foreach ((string line, bool clear) in QuestObjectives.SubLines(q, j))
                    sb.Append(clear ? "<color=#" + QuestUi.Hex(QuestUi.HudGreen) + ">" : "")
                      .Append("    - ").Append(line).Append(clear ? "</color>" : "").Append('\n');
            }
        }
    }
}
