/*
 * Chooses, per quest id, how a quest's world positions are created when it starts. Building quests
 * go through QuestFind, so on a client their targets arrive later with the RPC reply. Water quests
 * call FindWater and store their targets and circle centres at once, and one quest copies a
 * trader's position. All other ids go to QuestSites. Positions are stored as named vectors on
 * quest progress: "t" for the target and "c" plus an index for circle centres.
 */
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests;

/// <summary>
///     Places the world targets of a quest when it starts: buildings through the server search,
///     open water locally, and the rest through the quest sites.
/// </summary>
internal static class QuestWorld
{
    internal static void Begin(QuestDef q, Vector3 origin)
    {
        var flatOrigin = new Vector2(origin.x, origin.z);
        switch (q.Id)
        {
            case "grimvald_q1_recipe":
            case "midka_q5_ectoplasm":
            case "midka_q1_supplies":
            case "midka_q2_miki":
            case "encek_04_name_on_stone":
                QuestFind.RequestBuilding(q, origin);
                // Both searches run; the extra one is looked up as id + "#boss" and stored under
                // "boss", falling back to SpecOf's default when that id has no case of its own.
                QuestFind.RequestExtra(q, origin, "boss");
                break;
            case "mokra_03_who_slept":
            case "mokra_02_juicy_rumor":
            case "mokra_04_beautiful_smell":
            case "encek_02_stolen_standard":
            case "mokra_05_gossip_of_the_dead":
            case "encek_01_man_who_came_back":
            case "encek_05_proof_of_worth":
            case "troldad_03_clan_remains":
            case "rudy_05_hunted":
            case "troldad_04_lost_toy":
                QuestFind.RequestBuilding(q, origin);
                break;
            case "midka_q3_rudy":
                // The target and both circles are Rudy's camp.
                if (!ItBridge.TryTraderPosition("rudy_warg", out var rudy))
                {
                    Warn("Rudy Warg's camp is not known yet.");
                    // Returning here leaves the quest with no target at all.
                    return;
                }

                var rp = new Vector2(rudy.x, rudy.z);
                QuestProgress.SetVec(q, "t", rp);
                QuestProgress.SetVec(q, "c0", rp);
                QuestProgress.SetVec(q, "c1", rp);
                break;
            case "grimvald_q2_barrels":
                // Three barrels in open water, each one placed from the previous.
                var from = flatOrigin;
                // Only the first barrel uses this 300..1200 ring around the origin; later barrels
                // are 300..650 from the previous one, each with a shore 80..400 away.
                var mind = 300f;
                var maxd = 1200f;
                var ok = true;
                var placed = 0;
                for (; placed < 3; placed++)
                {
                    var wp = QuestFind.FindWater(
                        from,
                        placed == 0 ? mind : 300f,
                        placed == 0 ? maxd : 650f,
                        80f,
                        400f);
                    if (wp == null)
                    {
                        ok = false;
                        // Barrels placed before the failure stay stored, but c0 is not set.
                        break;
                    }

                    // Barrel i gets target "bt"+i and circle "bc"+i, the circle offset with the
                    // second objective's radius.
                    QuestProgress.SetVec(q, "bt" + placed, wp.Value);
                    QuestProgress.SetVec(q, "bc" + placed, QuestFind.Offset(wp.Value, q.Objectives[1].Radius));
                    from = wp.Value;
                }

                if (ok)
                {
                    // The first circle starts at the first barrel; Vec cannot be null here because
                    // bc0 was written in the loop.
                    QuestProgress.SetVec(q, "c0", QuestProgress.Vec(q, "bc0").Value);
                }
                else
                {
                    Warn("No open water found for the barrels.");
                }

                break;
            case "grimvald_q3_shoal":
                // A spot in the open sea, 300–500 m from the coast.
                var sp = QuestFind.FindWater(flatOrigin, 300f, 2000f, 300f, 500f);
                if (sp == null)
                {
                    Warn("No open sea found for the shoal.");
                    return;
                }

                QuestProgress.SetVec(q, "t", sp.Value);
                // Both objectives share one offset circle around the shoal.
                var sc = QuestFind.Offset(sp.Value, q.Objectives[0].Radius);
                QuestProgress.SetVec(q, "c0", sc);
                QuestProgress.SetVec(q, "c1", sc);
                break;
            case "grimvald_q4_brinewyrm":
                // Reuses the shoal (target + circle) of the previous quest; a new one is found if it is missing.
                var shoalQuest = QuestCatalog.Get("grimvald_q3_shoal");
                var shoalTarget = shoalQuest != null ? QuestProgress.Vec(shoalQuest, "t") : null;
                var shoalCircle = shoalQuest != null ? QuestProgress.Vec(shoalQuest, "c0") : null;
                // If either value is missing, a fresh search replaces both, so the target and
                // circle always come from the same spot.
                if (shoalTarget == null || shoalCircle == null)
                {
                    var freshShoal = QuestFind.FindWater(flatOrigin, 300f, 2000f, 300f, 500f);
                    if (freshShoal == null)
                    {
                        Warn("No open sea found for the shoal.");
                        return;
                    }

                    shoalTarget = freshShoal.Value;
                    shoalCircle = QuestFind.Offset(freshShoal.Value, q.Objectives[0].Radius);
                }

                QuestProgress.SetVec(q, "t", shoalTarget.Value);
                QuestProgress.SetVec(q, "c0", shoalCircle.Value);
                break;
            default:
                QuestSites.Begin(q, origin);
                break;
        }
    }

    private static void Warn(string text)
    {
        // Logs the text, and shows it in the centre of the screen when there is a local player.
        Plugin.Instance.LogInfo("Quest: " + text);
        if (Player.m_localPlayer)
        {
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, text);
        }
    }
}
