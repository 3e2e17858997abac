using System.Reflection;
using HarmonyLib;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// Discovery rules for the mod's pieces and recipes. A piece becomes known once its key
    /// material is known and its crafting station has been seen; the screw press once the
    /// prep table has been seen. A mod recipe the game had not yet discovered becomes known
    /// once any of its own mod materials is known — nothing the game had already allowed
    /// is taken away from a recipe.
    /// </summary>
    internal static class Unlocks
    {
        private const string Press = "RNR_ScrewPress";
        private const string PrepTable = "piece_preptable";

        /// <summary>
        /// Piece prefab name mapped to the item prefab of its key material.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> PieceKey = new System.Collections.Generic.Dictionary<string, string>
        {
            { "RNR_Smokehouse", "RNR_Clay" },
            { "RNR_DryingRack", "RNR_Clay" },
            { "RNR_SaltPan", "RNR_Clay" },
            { "RNR_MosquitoTrap", "RNR_MosquitoNet" },
            { "RNR_RosemaryPlanter", "RNR_RosemaryRoot" },
            { "RNR_FlytrapPlanter", "RNR_LiveFlytrap" },
            { "RNR_OysterWall", "RNR_OysterMycelium" },
        };

        private static bool Knows(Player player, string prefab)
        {
            var obj = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            var item = obj ? obj.GetComponent<ItemDrop>() : null;
            // Knowledge is tracked by the item's shared display name. An item prefab that is not
            // found never counts as known.
            return item && player.IsMaterialKnown(item.m_itemData.m_shared.m_name);
        }

        /// <summary>
        /// Whether the player has seen the crafting station of the given piece prefab.
        /// </summary>
        private static bool KnowsStation(Player player, string prefab)
        {
            var obj = ZNetScene.instance ? ZNetScene.instance.GetPrefab(prefab) : null;
            var station = obj ? obj.GetComponent<CraftingStation>() : null;
            // Known stations are keyed by the station's m_name. If the reflected field is absent,
            // no station counts as known.
            return station && Stations != null && Stations.GetValue(player) is System.Collections.Generic.Dictionary<string, int> d
                ? d.ContainsKey(station.m_name) : false;
        }

        /// <summary>
        /// A piece with a crafting station needs that station to be known; one without
        /// needs nothing.
        /// </summary>
        private static bool KnowsStationOf(Player player, Piece piece)
        {
            if (piece.m_craftingStation)
                return Stations != null && Stations.GetValue(player) is System.Collections.Generic.Dictionary<string, int> d
                    && d.ContainsKey(piece.m_craftingStation.m_name);
            return true;
        }

        private static readonly System.Reflection.FieldInfo Stations =
            HarmonyLib.AccessTools.Field(typeof(Player), "m_knownStations");

        [HarmonyPatch(typeof(Player), "HaveRequirements", new System.Type[] { typeof(Piece), typeof(Player.RequirementMode) })]
        private static class PiecePatch
        {
            private static void Postfix(Player __instance, Piece piece, Player.RequirementMode mode, ref bool __result)
            {
                // Only the IsKnown check is changed; resource checks stay vanilla.
                if (mode != Player.RequirementMode.IsKnown || !piece) return;
                string name = Utils.GetPrefabName(piece.gameObject);
                if (name == Press)
                {
                    // The press depends only on having seen the prep table; its own station and
                    // materials are not consulted.
                    __result = KnowsStation(__instance, PrepTable);
                    return;
                }
                // Listed pieces get their result replaced in either direction; unlisted pieces
                // keep the vanilla answer.
                if (PieceKey.TryGetValue(name, out var key))
                    __result = Knows(__instance, key) && KnowsStationOf(__instance, piece);
            }
        }

        [HarmonyPatch(typeof(Player), "HaveRequirements", new System.Type[] { typeof(Recipe), typeof(bool), typeof(int), typeof(int) })]
        private static class RecipePatch
        {
            private static void Postfix(Player __instance, Recipe recipe, bool discover, ref bool __result)
            {
                // This acts only when discovering and only where vanilla said no, so a true result
                // is never turned to false.
                if (!discover || __result || !recipe
                    || !recipe.name.StartsWith("RNR_", System.StringComparison.Ordinal) || recipe.m_resources == null)
                    return;
                // Only resources whose prefab name starts with RNR_ can unlock a recipe; vanilla
                // materials never do.
                foreach (var req in System.Linq.Enumerable.Where(recipe.m_resources,
                    r => r != null && r.m_resItem
                         && r.m_resItem.name.StartsWith("RNR_", System.StringComparison.Ordinal)))
                    if (__instance.IsMaterialKnown(req.m_resItem.m_itemData.m_shared.m_name))
                    {
                        __result = true;
                        return;
                    }
            }
        }
    }
}
