/*
 * Tracks which players damaged a boss and credits each of them, if near enough, when it dies. A
 * postfix on damage appends the attacker's player ID to a comma-separated "rnr_dmg" string on the
 * boss's ZDO. A prefix on death reads that string and passes the prefab name, position and list to
 * QuestBossNet.Report. A server handles the report directly, while a client forwards it over the
 * RPC. The server then credits its own local player and sends the prefab name to each peer in
 * range whose ID is listed. Init must run first so the RPC exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using HarmonyLib;
using Jotunn.Configs;
using System.Linq;

namespace RootsAndRemedies.Foods.Quests
{
    // When a boss dies, report its prefab, position and the players recorded as having damaged it (read before its
    // death takes the boss's ZDO with it).
    [HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
    internal static class QuestBossDeathPatch
    {
        private static void Prefix(Character __instance)
        {
            // Exceptions are logged and swallowed, so a fault here does not interrupt the boss's
            // death.
            try
            {
                if (!__instance || !__instance.IsBoss())
                {
                    return;
                }

                ZNetView net = __instance.GetComponent<ZNetView>();
                // A missing or invalid view yields an empty list, which credits nobody in Handle.
                string who = net && net.IsValid() ? net.GetZDO().GetString("rnr_dmg", "") : "";
                QuestBossNet.Report(Utils.GetPrefabName(__instance.gameObject), __instance.transform.position, who);
            }
            catch (Exception ex)
            {
                Plugin.Instance.LogInfo("Quest boss patch: " + ex.Message);
            }
        }
    }

    // Record on the boss which players have damaged it.
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
    internal static class QuestBossDamagePatch
    {
        private static void Postfix(Character __instance, HitData hit)
        {
            try
            {
                if (!__instance || hit == null || !__instance.IsBoss())
                {
                    return;
                }

                Player attacker = hit.GetAttacker() as Player;
                if (!attacker)
                {
                    return;
                }

                ZNetView net = __instance.GetComponent<ZNetView>();
                // Only the instance owning the boss's ZDO records attackers; others return without
                // writing.
                if (net == null || !net.IsValid() || !net.IsOwner())
                {
                    return;
                }

                ZDO zdo = net.GetZDO();
                string id = attacker.GetPlayerID().ToString();
                string list = zdo.GetString("rnr_dmg", "");
                // Splitting "" gives one empty entry, which never matches a real ID. With list
                // "12,34", ID "34" returns here, and ID "56" produces "12,34,56".
                if (list.Split(',').Contains(id))
                {
                    return;
                }

                zdo.Set("rnr_dmg", list.Length == 0 ? id : list + "," + id);
            }
            catch (Exception) { }
        }
    }

    // One RPC: the server spreads a boss death to everyone within 100 m that
    // damaged it, whether the death was reported by a client or the server itself.
    internal static class QuestBossNet
    {
        private static CustomRPC rpc;
        private const float Radius = 100f;

        internal static void Init()
        {
            // Both handlers are registered under one name: OnServer runs when a package reaches
            // the server, OnClient when it reaches a client. Report and Handle use rpc, so calling
            // them before Init leaves it null.
            rpc = NetworkManager.Instance.AddRPC("RnR_BossDeath", OnServer, OnClient);
        }

        internal static void Report(string prefab, Vector3 at, string damagers)
        {
            if (ZNet.instance == null)
            {
                return;
            }

            if (ZNet.instance.IsServer())
            {
                Handle(prefab, at, damagers);
                return;
            }

            ZNetPeer server = ZNet.instance.GetServerPeer();
            if (server == null)
            {
                return;
            }

            ZPackage pkg = new ZPackage();
            pkg.Write(prefab);
            pkg.Write(at);
            // A null list becomes "", so the package always holds three strings in the order
            // OnServer reads them.
            pkg.Write(damagers ?? "");
            rpc.SendPackage(server.m_uid, pkg);
        }

        private static void Handle(string prefab, Vector3 at, string damagers)
        {
            // Empty entries are dropped, so "" gives an empty set and "12,,34" gives {12, 34}.
            HashSet<string> idsWhoHit = new HashSet<string>((damagers ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

            Player local = Player.m_localPlayer;
            // This credits the server's own player. A dedicated server has no local player and
            // skips this step.
            if (local && Vector3.Distance(local.transform.position, at) <= Radius && idsWhoHit.Contains(local.GetPlayerID().ToString()))
            {
                QuestSites.CreditBoss(prefab);
            }

            if (ZDOMan.instance == null)
            {
                return;
            }

            foreach (ZNetPeer peer in ZNet.instance.GetPeers())
            {
                if (peer == null || peer.m_characterID.IsNone())
                {
                    continue;
                }

                // Each peer's character ZDO supplies its position and its stored "playerID", which
                // is compared as a string against the list.
                ZDO player = ZDOMan.instance.GetZDO(peer.m_characterID);
                if (player == null || Vector3.Distance(player.GetPosition(), at) > Radius)
                {
                    continue;
                }

                if (idsWhoHit.Contains(player.GetLong("playerID", 0L).ToString()))
                {
                    ZPackage fwd = new ZPackage();
                    fwd.Write(prefab);
                    // The forwarded package carries only the prefab name, which is all OnClient
                    // reads.
                    rpc.SendPackage(peer.m_uid, fwd);
                }
            }
        }

        private static IEnumerator OnServer(long sender, ZPackage pkg)
        {
            // Packages that reach a non-server, or that come from a sender with no known peer, are
            // dropped.
            if (ZNet.instance == null || !ZNet.instance.IsServer() || ZNet.instance.GetPeer(sender) == null)
            {
                yield break;
            }

            string prefab = pkg.ReadString();
            Vector3 at = pkg.ReadVector3();
            string damagers = pkg.ReadString();
            Handle(prefab, at, damagers);
            yield break;
        }

        private static IEnumerator OnClient(long sender, ZPackage pkg)
        {
            // No distance or damage check is made here; the server already filtered the
            // recipients.
            QuestSites.CreditBoss(pkg.ReadString());
            yield break;
        }
    }
}
