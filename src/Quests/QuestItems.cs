/*
 * The items the quests hand out and ask back, registered once the game's prefabs exist: each a
 * copy of a game item with its own shared data, name, description and tinted icon. Using Miki's
 * letter reads it instead of consuming it. Also the mesh copies the quest props are built from
 * and the serpent trophy of the sea fight.
 */
using System.Reflection;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests
{
    internal static class QuestItems
    {
        // Id, name, description, the game's item it is made from, and the icon's tint.
        private static readonly (string Id, string Name, string Description, string Source, Color Tint)[] Items =
        {
            ("RNR_MidkaSupplies", "Midka's Medical Supplies", "A sealed crate of bandages, herbs and salves, hidden away for a darker day.", "Wood", new Color(0.75f, 0.55f, 0.35f)),
            ("RNR_MikiLetter", "Miki Ninety's Letter", "A letter in Miki Ninety's crooked hand. Use it to read it.", "LeatherScraps", new Color(0.95f, 0.9f, 0.75f)),
            ("RNR_Satchel", "Hunter's Satchel", "A worn leather satchel.", "LeatherScraps", new Color(0.6f, 0.4f, 0.25f)),
            ("RNR_ClanSign", "Clan Sign", "A carved sign of Troldad's clan.", "Wood", new Color(0.55f, 0.45f, 0.35f)),
            ("RNR_TornHide", "Torn Hide", "A torn piece of hide.", "LeatherScraps", new Color(0.5f, 0.35f, 0.25f)),
            ("RNR_JackieToy", "Jackie's Toy", "A small wooden toy, chewed at the edges.", "Wood", new Color(0.8f, 0.65f, 0.4f)),
            ("RNR_Figurine", "Figurine", "A small carved figurine.", "Stone", new Color(0.7f, 0.7f, 0.65f)),
            ("RNR_BaitFly", "Bait Fly", "A fat fly, good as bait.", "LeatherScraps", new Color(0.4f, 0.5f, 0.3f)),
            ("RNR_EncekNotes", "Encek's Notes", "Notes in Encek's hand.", "LeatherScraps", new Color(0.9f, 0.85f, 0.7f)),
            ("RNR_WarBanner", "War Banner", "A stolen war banner.", "LeatherScraps", new Color(0.7f, 0.2f, 0.2f)),
            ("RNR_RottenLetter", "Rotten Letter", "A damp letter, half rotten.", "LeatherScraps", new Color(0.55f, 0.6f, 0.4f)),
            ("RNR_SmugglerLetters", "Smuggler's Letters", "A bundle of smugglers' letters.", "LeatherScraps", new Color(0.85f, 0.8f, 0.6f)),
            ("RNR_StinkAmulet", "Stinking Amulet", "An amulet that smells worse than the swamp.", "Stone", new Color(0.5f, 0.6f, 0.3f)),
            ("RNR_GossipDiary", "Gossip Diary", "A diary full of other people's secrets.", "LeatherScraps", new Color(0.6f, 0.3f, 0.45f)),
            ("RNR_FishermanBook", "Fisherman's Book", "An old fisherman's book of recipes.", "LeatherScraps", new Color(0.35f, 0.45f, 0.6f)),
            ("RNR_KelpBarrel", "Kelp Barrel", "A small barrel of pickled kelp.", "Wood", new Color(0.35f, 0.55f, 0.35f)),
        };

        internal const string Letter = "RNR_MikiLetter";

        internal static int Registered;

        internal static void Register()
        {
            // Runs once, however often the event fires.
            PrefabManager.OnVanillaPrefabsAvailable -= Register;
            foreach (var def in Items)
            {
                GameObject source = PrefabManager.Instance.GetPrefab(def.Source);
                ItemDrop baseDrop = source ? source.GetComponent<ItemDrop>() : null;
                if (!baseDrop)
                {
                    Plugin.Instance.LogProblem($"Quest item {def.Id}: missing prefab {def.Source}");
                    continue;
                }
                GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(def.Id, source);
                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                // The clone gets its own SharedData, so the game's item keeps its name and icon.
                var shared = new ItemDrop.ItemData.SharedData();
                foreach (FieldInfo field in typeof(ItemDrop.ItemData.SharedData).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    field.SetValue(shared, field.GetValue(baseDrop.m_itemData.m_shared));
                }
                drop.m_itemData = new ItemDrop.ItemData { m_shared = shared, m_dropPrefab = prefab };
                shared.m_name = def.Name;
                shared.m_description = def.Description;
                shared.m_maxStackSize = def.Id == "RNR_BaitFly" || def.Id == "RNR_KelpBarrel" ? 10 : 1;
                // The letter is used from the inventory to read it; the rest are plain quest items.
                shared.m_itemType = def.Id == Letter ? ItemDrop.ItemData.ItemType.Consumable : ItemDrop.ItemData.ItemType.Material;
                Sprite icon = baseDrop.m_itemData.m_shared.m_icons.Length > 0 ? baseDrop.m_itemData.m_shared.m_icons[0] : null;
                shared.m_icons = icon ? new[] { QuestVisuals.TintIcon(icon, def.Tint) } : new Sprite[0];
                if (ItemManager.Instance.AddItem(new CustomItem(prefab, false)))
                {
                    Registered++;
                }
            }
            Plugin.Instance.LogInfo($"R&R quest items: {Registered}/{Items.Length}");
        }

        // Reading the letter: its text in the text viewer, and the quest that waits for it moves on.
        internal static void Read(ItemDrop.ItemData item)
        {
            if (TextViewer.instance != null)
            {
                TextViewer.instance.ShowText(TextViewer.Style.Rune, item.m_shared.m_name, item.m_shared.m_description, false);
            }
            foreach (QuestDef q in QuestCatalog.All)
            {
                if (QuestProgress.GetState(q) == QuestState.Active && QuestProgress.Step(q) < q.Objectives.Count
                    && q.Objectives[QuestProgress.Step(q)].Kind == ObjectiveKind.ReadLetter)
                {
                    QuestProgress.SetVar(q, "read", "1");
                }
            }
        }

        // Copies the prefab's visible meshes under parent as plain mesh objects; false when none.
        internal static bool CopyMeshes(GameObject prefab, Transform parent, float scale)
        {
            int copied = 0;
            foreach (MeshRenderer renderer in prefab.GetComponentsInChildren<MeshRenderer>(true))
            {
                MeshFilter filter = renderer.GetComponent<MeshFilter>();
                if (!filter || filter.sharedMesh == null || renderer.GetComponent<ParticleSystem>())
                {
                    continue;
                }
                var part = new GameObject(renderer.name);
                part.transform.SetParent(parent, false);
                part.transform.localPosition = prefab.transform.InverseTransformPoint(renderer.transform.position) * scale;
                part.transform.localRotation = Quaternion.Inverse(prefab.transform.rotation) * renderer.transform.rotation;
                part.transform.localScale = renderer.transform.lossyScale * scale;
                part.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                part.AddComponent<MeshRenderer>().sharedMaterials = renderer.sharedMaterials;
                copied++;
            }
            return copied > 0;
        }

        // The game's bone pile, if the world has one.
        internal static GameObject FindRemainsPrefab()
        {
            foreach (string name in new[] { "BonePileSpawner", "Skull1", "Skull2" })
            {
                GameObject prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null;
                if (prefab)
                {
                    return prefab;
                }
            }
            return null;
        }

        // The serpent trophy, floating where the sea fight ended.
        internal static void DropTrophy(Vector3 at)
        {
            GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab("TrophySerpent") : null;
            if (!prefab)
            {
                Plugin.Instance.LogWarn("TrophySerpent not found: no trophy dropped.");
                return;
            }
            Object.Instantiate(prefab, at, Quaternion.identity);
        }
    }

    // Using Miki's letter reads it instead of consuming it.
    [HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem))]
    internal static class QuestLetterRead
    {
        private static bool Prefix(ItemDrop.ItemData item, ref bool __result)
        {
            if (item?.m_dropPrefab == null || item.m_dropPrefab.name != QuestItems.Letter)
            {
                return true;
            }
            QuestItems.Read(item);
            __result = true;
            return false;
        }
    }
}
