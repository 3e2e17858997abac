/*
 * Registers tiered copies of existing game foods as new consumable items once the vanilla prefabs
 * are loaded, then makes those foods change stamina, stamina regeneration and eitr costs. Awake
 * binds the admin-gated settings, applies every Harmony patch in the assembly, hooks Register to
 * the vanilla-prefab event and adds the rnr console command, unless a new enough ImmersiveTrader
 * is loaded, in which case it does none of that. Register fills two shared maps: Registered, keyed
 * by the clone's item name, and Tiers, keyed by the source prefab. The patches read Registered
 * through Percent, which sums active foods with a given effect, and Twin, which finds an eaten
 * food of the same family so that tiers of one dish share one food slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// The soft dependency makes BepInEx load ImmersiveTrader before this plugin when it is
    /// installed, without requiring it, so its version can be read in Awake.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency(TraderGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also the Harmony id, so UnpatchSelf in OnDestroy removes only the patches made under
        /// this id.
        /// </summary>
        internal const string ModGuid = "pl.rootsandremedies.foods";
        private const string ModName = "RootAndRemedies";
        private const string ModVersion = "1.2.2";
        private const string TraderGuid = "welbevik.immersivetrader";

        /// <summary>
        /// Keyed by the clone's m_name, which Register sets to the definition's Name. Percent,
        /// Family, Twin and the tooltip patch all look items up by m_name, so an item counts as one
        /// of these foods only if it has that exact name.
        /// </summary>
        internal static readonly Dictionary<string, FoodDefinition> Registered = new();
        /// <summary>
        /// Three slots per source prefab, indexed by tier minus one; a slot stays null when that
        /// tier failed to register.
        /// </summary>
        internal static readonly Dictionary<string, FoodDefinition[]> Tiers = new();
        internal static Plugin Instance;

        /// <summary>
        /// YieldsToTrader compares against this: for example, a trader at 1.4.6 is lower, so this
        /// mod runs; at 1.4.7 it stays off.
        /// </summary>
        private static readonly Version TraderHasItSince = new(1, 4, 7);

        // 1.1.0 was the first ImmersiveTrader with the quest rewards.
        private static readonly Version TraderQuestsSince = new(1, 1, 0);

        /// <summary>
        /// Bound in Awake only when the mod runs, so all these entries stay null while stayingOff
        /// is true.
        /// </summary>
        internal ConfigEntry<float> MosquitoSpacing, FlytrapSpacing;
        internal ConfigEntry<float> OysterRegrowMinutes, RosemaryRegrowMinutes, FlowerRegrowMinutes;
        internal ConfigEntry<int> FlowersPerPick;
        internal ConfigEntry<ItemSource> ItemSourceSetting;
        internal ConfigEntry<float> SmokehouseMinutes, DryingRackMinutes;

        /// <summary>
        /// Default 30 minutes, limited to 5–120 by the acceptable range and editable only by
        /// admins.
        /// </summary>
        private ConfigEntry<float> MachineMinutes(string key, string machine) => Config.Bind(
            "Garden", key, 30f, new ConfigDescription(
                $"Minutes {machine} needs for one food (30 = one game day). The wood one food uses stays the same.",
                new AcceptableValueRange<float>(5f, 120f),
                new ConfigurationManagerAttributes { IsAdminOnly = true }));
        /// <summary>
        /// Stays null when the mod yields to the trader, hence the null-conditional unpatch in
        /// OnDestroy.
        /// </summary>
        private Harmony harmony;
        /// <summary>
        /// Set in Awake so Start skips its trader check, which would otherwise read the unbound
        /// ItemSourceSetting.
        /// </summary>
        private bool stayingOff;

        internal static bool QuestRewardsEnabled() => ItemSources.QuestRewards;

        internal void LogInfo(string message) => Logger.LogInfo(message);

        // Admin-gated in the ConfigurationManager.
        private ConfigEntry<T> Synced<T>(string section, string key, T value, string description) =>
            Config.Bind(section, key, value, new ConfigDescription(description, null,
                new ConfigurationManagerAttributes { IsAdminOnly = true }));

        // ImmersiveTrader 1.4.7 and up delivers everything this mod adds: this mod then stays off.
        private bool YieldsToTrader()
        {
            // A missing trader or one without metadata means this mod runs as normal.
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(TraderGuid, out PluginInfo trader) || trader?.Metadata == null)
            {
                return false;
            }
            if (trader.Metadata.Version < TraderHasItSince)
            {
                return false;
            }
            Logger.LogInfo($"ImmersiveTrader {trader.Metadata.Version} has all of Roots & Remedies built in: this mod stays off (you can remove it).");
            return true;
        }

        private void Awake()
        {
            Instance = this;
            // The check comes before any config binding, patching or event hook, so a yielding mod
            // leaves no settings, patches or items behind; Instance is still set.
            if (YieldsToTrader())
            {
                stayingOff = true;
                return;
            }
            // Auto is the default; the setting only affects areas and chests explored after it
            // changes.
            ItemSourceSetting = Synced("Items", "ItemSource", ItemSource.Auto,
                "Where the items of this mod come from. Auto: from the quests of ImmersiveTrader when that mod is installed, "
                + "otherwise from the world (rare seeds in the open world, items in the chests of houses and ruins). "
                + "Quests: only quests. World: only the world. Both: quests and world. "
                + "Applies to newly explored areas and chests.");
            MosquitoSpacing = Synced("Garden", "MosquitoTrapSpacing", 3f,
                "Minimum spacing in metres between mosquito traps. Use the same value on server and clients.");
            FlowersPerPick = Synced("Plants", "FlowersPerPick", 1,
                "Flowers picked from a foxglove or lavender bush at once.");
            FlowerRegrowMinutes = Synced("Plants", "FlowerRegrowMinutes", 250f,
                "Minutes for the flowers of a bush to grow back after picking.");
            OysterRegrowMinutes = Synced("Garden", "OysterRegrowMinutes", 45f,
                "Minutes for the oyster mushroom wall planter to regrow after harvesting.");
            RosemaryRegrowMinutes = Synced("Garden", "RosemaryRegrowMinutes", 90f,
                "Minutes for the rosemary planter to regrow after harvesting.");
            FlytrapSpacing = Synced("Garden", "FlytrapSpacing", 3f,
                "Minimum spacing in metres between flytrap planters. Use the same value on server and clients.");
            SmokehouseMinutes = MachineMinutes("SmokehouseMinutes", "the smokehouse");
            DryingRackMinutes = MachineMinutes("DryingRackMinutes", "the drying rack");
            harmony = new Harmony(ModGuid);
            // PatchAll applies every [HarmonyPatch] class in this assembly, including the tooltip,
            // eating, stamina and eitr patches below.
            harmony.PatchAll();
            // Register unsubscribes itself on its first call, so it runs once even if the event
            // fires again.
            PrefabManager.OnVanillaPrefabsAvailable += Register;
            CommandManager.Instance.AddConsoleCommand(new FoodsCommand());
            AdminGate.Init();
            // Passes CountContent as a callback that reports how much content was registered.
            ObriNia.HubMod.Register(this, "Roots & Remedies", Logger, CountContent);
        }

        /// <summary>
        /// Each row gives what was registered against what is expected; foods expect three tiers
        /// per catalog entry, so a catalog of 10 foods expects 30.
        /// </summary>
        private static void CountContent(ObriNia.HubMod.Table table)
        {
            table.Count("Foods", Registered.Count, FoodCatalog.All.Length * 3);
            table.Count("Crops", Plants.Pieces, 6);
            table.Count("Plant items", Plants.Items.Count, 6);
            table.Count("Garden machines", GardenObjects.Pieces, 8);
        }

        /// <summary>
        /// Runs after every plugin's Awake and only logs; it changes no settings.
        /// </summary>
        private void Start()
        {
            if (stayingOff)
            {
                return;
            }
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(TraderGuid, out PluginInfo plugin) || plugin?.Metadata == null)
            {
                return;
            }
            var version = plugin.Metadata.Version;
            // A trader older than the quest version only produces a warning; the mod keeps running
            // with the configured item source.
            if (version < TraderQuestsSince)
            {
                Logger.LogWarning(
                    $"ImmersiveTrader {version} is too old for Roots & Remedies: the quests that give its items came in ImmersiveTrader {TraderQuestsSince}. "
                    + "Update ImmersiveTrader, or set [Items] ItemSource = World to find the items in the world.");
                return;
            }
            Logger.LogInfo($"Detected ImmersiveTrader {version}: the items of this mod come from its quests (ItemSource {ItemSourceSetting.Value}).");
        }

        private void OnDestroy()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= Register;
            harmony?.UnpatchSelf();
        }

        /// <summary>
        /// One failing tier is logged and skipped while the loop goes on, so a missing prefab or
        /// icon costs only that item. Foods register before plants, garden objects and world
        /// spawns.
        /// </summary>
        private void Register()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= Register;
            foreach (FoodDefinition food in FoodCatalog.All)
            {
                foreach (int tier in new[] { 1, 2, 3 })
                {
                    FoodDefinition definition = food.WithTier(tier);
                    try
                    {
                        GameObject original = PrefabManager.Instance.GetPrefab(definition.Source);
                        // Unity's overloaded bool test, which is also false for a destroyed
                        // object.
                        if (!original)
                        {
                            throw new Exception($"Missing prefab {definition.Source}");
                        }
                        ItemDrop originalItem = original.GetComponent<ItemDrop>();
                        // Feasts are switched off.
                        if (definition.Source.StartsWith("Feast"))
                        {
                            throw new Exception("Feasts are disabled");
                        }
                        // A positive burn time is what marks the source as edible; anything else
                        // is refused.
                        if (!originalItem || originalItem.m_itemData.m_shared.m_foodBurnTime <= 0f)
                        {
                            throw new Exception($"Missing food data {definition.Source}");
                        }

                        GameObject source = original;
                        GameObject clone = PrefabManager.Instance.CreateClonedPrefab(definition.Prefab, source);
                        // A fresh ItemData drops the stack, quality and other per-instance values
                        // inherited from the source, leaving only the shared data copied below.
                        ItemDrop itemDrop = clone.GetComponent<ItemDrop>() ?? clone.AddComponent<ItemDrop>();
                        itemDrop.m_itemData = new ItemDrop.ItemData();
                        ItemDrop.ItemData.SharedData shared = new();
                        // Copies the source's shared data field by field into a new object, so the
                        // name, burn time and regen changes below stay on the clone and do not
                        // alter the original food. Reference-type fields are shared until
                        // replaced, which is why m_icons gets a new array below.
                        foreach (FieldInfo field in typeof(ItemDrop.ItemData.SharedData).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        {
                            field.SetValue(shared, field.GetValue(originalItem.m_itemData.m_shared));
                        }
                        itemDrop.m_itemData.m_shared = shared;
                        itemDrop.m_itemData.m_dropPrefab = clone;
                        // Both are taken before the edits: BaseDuration is the unextended time
                        // shown by the tooltip patch, and BaseName becomes the family key in
                        // Family.
                        definition.BaseDuration = shared.m_foodBurnTime;
                        definition.BaseName = shared.m_name;
                        shared.m_name = definition.Name;
                        // The extra burn time and health regen grow with the tier, as FoodRules
                        // works them out.
                        shared.m_foodBurnTime += FoodRules.ExtraSeconds(definition.Tier);
                        shared.m_foodRegen += FoodRules.HealthTick(definition.Tier);
                        shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                        shared.m_buildPieces = null;
                        shared.m_appendToolTip = null;
                        // The resource name is built from the definition's Id, so all three tiers
                        // of a food load the same icon; a missing resource skips the tier.
                        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"RNR.Icons.{definition.Id}.png"))
                        {
                            if (stream == null)
                            {
                                throw new Exception($"Missing icon {definition.Id}");
                            }
                            byte[] data = new byte[stream.Length];
                            int read = 0;
                            // Stream.Read may return fewer bytes than asked, so reading repeats
                            // until the buffer is full; a zero return before that means the
                            // resource is truncated.
                            while (read < data.Length)
                            {
                                int count = stream.Read(data, read, data.Length - read);
                                if (count == 0)
                                {
                                    throw new Exception("Incomplete icon");
                                }
                                read += count;
                            }
                            // Unmipped: a generated bilinear mip turns the transparent rim into a dark halo.
                            Texture2D texture = new(2, 2, TextureFormat.RGBA32, false);
                            // LoadImage resizes the 2×2 placeholder to the decoded image size; a
                            // false return skips the tier.
                            if (!texture.LoadImage(data))
                            {
                                throw new Exception("Invalid icon");
                            }
                            texture.filterMode = FilterMode.Point;
                            // The source's first icon, or null when it has none, is passed to Fit.
                            // When the returned sprite is built on another texture, the decoded
                            // one is no longer needed and is destroyed.
                            Sprite sprite = IconSizing.Fit(texture, shared.m_icons.FirstOrDefault(), 0f);
                            shared.m_icons = new[] { sprite };
                            if (sprite.texture != texture)
                            {
                                UnityEngine.Object.Destroy(texture);
                            }
                        }

                        // Removes feast, build-piece and durability components, so the clone acts
                        // as a plain item and cannot be placed as a piece. DestroyImmediate takes
                        // effect at once, before the Rigidbody check and registration.
                        foreach (var component in clone.GetComponents<Component>())
                        {
                            if (component is Feast || component is Piece || component is WearNTear)
                            {
                                UnityEngine.Object.DestroyImmediate(component);
                            }
                        }
                        // Sources without a Rigidbody get one, so the dropped clone has physics
                        // like other items.
                        if (!clone.GetComponent<Rigidbody>())
                        {
                            clone.AddComponent<Rigidbody>();
                        }
                        // Only items that ItemManager accepts reach the maps below; a rejection is
                        // logged like any other failure.
                        if (!ItemManager.Instance.AddItem(new CustomItem(clone, false)))
                        {
                            throw new Exception("Registration rejected");
                        }
                        // Add throws on a duplicate name, which is caught and logged for that
                        // tier.
                        Registered.Add(definition.Name, definition);
                        if (!Tiers.TryGetValue(definition.Source, out FoodDefinition[] group))
                        {
                            group = new FoodDefinition[3];
                            Tiers[definition.Source] = group;
                        }
                        group[definition.Tier - 1] = definition;
                    }
                    catch (Exception error)
                    {
                        Logger.LogError($"{definition.Id} tier {tier}: {error}");
                    }
                }
            }

            Logger.LogInfo($"R&R foods: {Registered.Count}/{FoodCatalog.All.Length * 3} (3 tiers each)");
            Plants.Register(message => Logger.LogError(message));
            Logger.LogInfo($"R&R crops: {Plants.Pieces}/6; items {Plants.Items.Count}/6");
            GardenObjects.Register(message => Logger.LogError(message));
            WorldSpawn.Register(message => Logger.LogError(message));
        }

        /// <summary>
        /// Non-players get zero. Each active registered food whose Effect matches adds a (source,
        /// tier) pair; for example, one tier-2 food with "eitr cost" gives a single pair with tier
        /// 2. FoodRules.Percent turns the pairs into one percentage.
        /// </summary>
        internal static float Percent(Character character, string effect)
        {
            Player player = character as Player;
            if (!player)
            {
                return 0f;
            }
            List<KeyValuePair<string, int>> active = new();
            foreach (var food in player.GetFoods())
            {
                // Foods with no time left are ignored, so an expired food gives no bonus.
                if (food.m_time > 0f && food.m_item != null && Registered.TryGetValue(food.m_item.m_shared.m_name, out FoodDefinition definition) && definition.Effect == effect)
                {
                    active.Add(new KeyValuePair<string, int>(definition.Source, definition.Tier));
                }
            }
            return FoodRules.Percent(active);
        }

        /// <summary>
        /// Tiers of one dish share their BaseName, the source's item name, and the source food
        /// itself also uses that name, so the original and all three tiers fall in one family.
        /// </summary>
        internal static string Family(ItemDrop.ItemData item)
        {
            return Registered.TryGetValue(item.m_shared.m_name, out FoodDefinition definition) ? definition.BaseName : item.m_shared.m_name;
        }

        /// <summary>
        /// Searches the player's active foods for a different item of the same family, where at
        /// least one of the pair is a registered food; two plain game foods are left to the game's
        /// own rules. A twin that can be eaten again is returned at once; otherwise the first
        /// blocked twin is returned, or null when there is none. For example, eating tier 2 while
        /// tier 1 is active returns the tier-1 entry.
        /// </summary>
        internal static Player.Food Twin(Player player, ItemDrop.ItemData item)
        {
            Player.Food blocked = null;
            foreach (var food in player.GetFoods())
            {
                // An identical name is skipped because the game already handles eating the same
                // food twice.
                if (food.m_time <= 0f || food.m_item == null || food.m_item.m_shared.m_name == item.m_shared.m_name)
                {
                    continue;
                }
                if (!Registered.ContainsKey(item.m_shared.m_name) && !Registered.ContainsKey(food.m_item.m_shared.m_name))
                {
                    continue;
                }
                if (Family(food.m_item) != Family(item))
                {
                    continue;
                }
                if (food.CanEatAgain())
                {
                    return food;
                }
                blocked ??= food;
            }
            return blocked;
        }
    }

    internal sealed class FoodsCommand : ConsoleCommand
    {
        public override string Name => "rnr";
        public override string Help =>
            "rnr spawn food [Fxx] [1–20] [tier 1–3] | rnr spawn raw [1–20] | rnr spawn seeds|harvest|plants [1–50] | rnr plants | rnr garden [nearby] | rnr spawn garden [1–50] | rnr list | rnr status | rnr world refresh | rnr paste <name>|clear | rnr copyarea <name> <x> <y> <z> [radius] [filter] | rnr dumpnear [radius] [filter] | rnr dumploc <location> | rnr dumpsprites ui | status | items [filter] | sprites <filter> | questitems | screen [seconds]";

        /// <summary>
        /// Requires devcommands and the admin gate. Each handler returns true when it takes the
        /// arguments, and the first true ends the run, so the order decides who gets overlapping
        /// words.
        /// </summary>
        public override void Run(string[] args, Terminal context)
        {
            if (!Terminal.m_cheat)
            {
                context.AddString("Type devcommands first.");
                return;
            }
            if (!AdminGate.Allowed(context))
            {
                return;
            }
            if (WorldRefresh.Command(args, context))
            {
                return;
            }
            if (GardenObjects.Command(args, context))
            {
                return;
            }
            if (Plants.Command(args, context))
            {
                return;
            }
            if (DumpTools.Command(args, context))
            {
                return;
            }
            // Drops one stack of every catalog food's source prefab in rows of ten. For example,
            // the 14th item (spawned = 13) sits in column 3, giving (3 − 4.5) × 0.5 = −0.75 m to
            // the right, and in row 1, giving 2.5 + 0.5 = 3.0 m ahead.
            if (args.Length >= 2 && args[0] == "spawn" && args[1] == "raw")
            {
                Player player = Player.m_localPlayer;
                if (!player || !ZNetScene.instance)
                {
                    context.AddString("Enter a world first.");
                    return;
                }
                int amount = 1;
                if (args.Length > 2)
                {
                    // An amount outside 1–20 or a non-number prints the usage and spawns nothing.
                    if (!int.TryParse(args[2], out amount) || amount < 1 || amount > 20)
                    {
                        context.AddString("rnr spawn raw [1–20]");
                        return;
                    }
                }
                int spawned = 0;
                foreach (FoodDefinition food in FoodCatalog.All)
                {
                    GameObject prefab = ZNetScene.instance.GetPrefab(food.Source);
                    if (!prefab)
                    {
                        continue;
                    }
                    Vector3 position = player.transform.position + player.transform.forward * 2.5f
                        + player.transform.right * (((spawned % 10) - 4.5f) * 0.5f)
                        + player.transform.forward * ((spawned / 10) * 0.5f)
                        + Vector3.up * 0.5f;
                    ItemDrop item = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<ItemDrop>();
                    if (item)
                    {
                        // The stack is capped at the item's maximum, so 20 of a food that stacks
                        // to 10 gives 10.
                        item.m_itemData.m_stack = Math.Min(amount, item.m_itemData.m_shared.m_maxStackSize);
                        // Calls the non-public ItemDrop Save after the stack change, so the new
                        // count is stored with the spawned object.
                        AccessTools.Method(typeof(ItemDrop), "Save").Invoke(item, null);
                        spawned++;
                    }
                }
                context.AddString($"Spawned {spawned} raw foods.");
                return;
            }
            // Any arguments that none of the earlier handlers took end up here; an invalid request
            // prints the whole help text.
            FoodCommandRequest request = FoodCommandRequest.Parse(args);
            if (!request.Valid)
            {
                context.AddString(Help);
                return;
            }
            if (request.Action == "status")
            {
                context.AddString($"R&R foods: {Plugin.Registered.Count}/{FoodCatalog.All.Length * 3}");
                // A food is listed as missing when any one of its three tiers is not registered.
                foreach (FoodDefinition food in FoodCatalog.All.Where(d => Enumerable.Range(1, 3).Any(tier => !Plugin.Registered.ContainsKey(d.WithTier(tier).Name))))
                {
                    context.AddString($"Missing: {food.Id} — {food.Name} (original: {food.Source})");
                }
                Plants.Status(context);
                GardenObjects.Status(context);
                return;
            }
            if (request.Action == "list")
            {
                foreach (FoodDefinition food in FoodCatalog.All)
                {
                    context.AddString($"{food.Id} — {food.Name} — {food.Prefab}");
                }
                return;
            }
            Player textPlayer = Player.m_localPlayer;
            if (!textPlayer)
            {
                context.AddString("Enter a world first.");
                return;
            }
            // A request without an Id selects the whole catalog; an Id matches regardless of case.
            FoodDefinition[] selected = FoodCatalog.All.Where(d => request.Id == null || d.Id.Equals(request.Id, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (selected.Length == 0)
            {
                context.AddString("Unknown food ID.");
                return;
            }
            if (!ZNetScene.instance)
            {
                context.AddString("The world is not ready yet. Try again once it has loaded.");
                return;
            }

            int textSpawned = 0;
            foreach (FoodDefinition food in selected)
            {
                FoodDefinition definition = food.WithTier(request.Tier);
                // Tiers that failed in Register are reported and skipped rather than spawned.
                if (!Plugin.Registered.ContainsKey(definition.Name))
                {
                    context.AddString($"Skipped {definition.Id} — {definition.Name}; check rnr status.");
                    continue;
                }
                GameObject prefab = ZNetScene.instance.GetPrefab(definition.Prefab);
                if (!prefab)
                {
                    context.AddString($"Missing {definition.Prefab}");
                    continue;
                }
                // Rows of seven, 0.8 m apart. For example, textSpawned = 9 gives row 9 / 7 = 1, so
                // 2.8 m ahead, and column 9 % 7 = 2, so −0.8 m to the right.
                Vector3 position = textPlayer.transform.position
                    + textPlayer.transform.forward * (2f + textSpawned / 7 * 0.8f)
                    + textPlayer.transform.right * (((textSpawned % 7) - 3) * 0.8f)
                    + Vector3.up * 0.5f;
                // Each spawn has its own try, so one failing prefab is reported and the rest still
                // spawn.
                try
                {
                    ItemDrop item = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<ItemDrop>();
                    item.m_itemData.m_stack = Math.Min(request.Amount, item.m_itemData.m_shared.m_maxStackSize);
                    AccessTools.Method(typeof(ItemDrop), "Save").Invoke(item, null);
                    textSpawned++;
                }
                catch (Exception error)
                {
                    context.AddString($"Spawn error {definition.Id}: {error.Message}");
                    Debug.LogError($"[RootAndRemedies] Spawn {definition.Id}: {error}");
                }
            }
            // Counts kinds of food spawned, not single items.
            context.AddString($"Spawned {textSpawned} kinds of food in front of the player.");
        }
    }

    [HarmonyPatch]
    internal static class TooltipPatch
    {
        /// <summary>
        /// Targets the six-parameter GetTooltip overload by its exact parameter types, so Harmony
        /// patches that overload only.
        /// </summary>
        private static MethodBase TargetMethod() => AccessTools.Method(typeof(ItemDrop.ItemData), "GetTooltip",
            new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) });

        /// <summary>
        /// Only registered foods are changed; FoodRules.Tooltip rewrites the game's text using the
        /// unextended base duration, the food's attribute and its tier.
        /// </summary>
        private static void Postfix(ItemDrop.ItemData __0, ref string __result)
        {
            if (!Plugin.Registered.TryGetValue(__0.m_shared.m_name, out FoodDefinition definition))
            {
                return;
            }
            string duration = ItemDrop.ItemData.GetDurationString(definition.BaseDuration);
            __result = FoodRules.Tooltip(__result, duration, definition.Attribute, definition.Tier);
        }
    }

    [HarmonyPatch(typeof(Player), "CanEat")]
    internal static class CanEatPatch
    {
        /// <summary>
        /// Skipping the original (returning false) hands the decision to Twin's result: an edible
        /// twin allows eating, and a blocked one refuses it, with the "no more" message only when
        /// the game asked for messages. With no twin, the game's own CanEat runs.
        /// </summary>
        private static bool Prefix(Player __instance, ItemDrop.ItemData __0, bool __1, ref bool __result)
        {
            Player.Food blocked = Plugin.Twin(__instance, __0);
            if (blocked == null)
            {
                return true;
            }
            if (blocked.CanEatAgain())
            {
                __result = true;
                return false;
            }
            if (__1)
            {
                __instance.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_nomore", __0.m_shared.m_name));
            }
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), "EatFood")]
    internal static class EatFoodPatch
    {
        /// <summary>
        /// Removing an edible twin from the food list before the game eats means the new tier takes
        /// that slot instead of being added next to the older one.
        /// </summary>
        private static void Prefix(Player __instance, ItemDrop.ItemData __0)
        {
            Player.Food blocked = Plugin.Twin(__instance, __0);
            if (blocked != null && blocked.CanEatAgain())
            {
                __instance.GetFoods().Remove(blocked);
            }
        }
    }

    [HarmonyPatch]
    internal static class StaminaPatch
    {
        /// <summary>
        /// One Postfix serves all five stamina methods; the method name decides which effect
        /// applies.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (string name in new[] { "ModifyRunStaminaDrain", "ModifyBlockStaminaUsage", "ModifyAttackStaminaUsage", "ModifyJumpStaminaUsage", "ModifyDodgeStaminaUsage" })
            {
                yield return AccessTools.Method(typeof(SEMan), name);
            }
        }

        /// <summary>
        /// The second argument is the stamina value being modified, and it is only reduced when the
        /// player has a matching food active.
        /// </summary>
        private static void Postfix(MethodBase __originalMethod, Character ___m_character, float __0, ref float __1)
        {
            // Anything not matched by Run, Block, Attack or Jump falls through to dodge.
            string effect = __originalMethod.Name.Contains("Run") ? "run stamina"
                : __originalMethod.Name.Contains("Block") ? "block stamina"
                : __originalMethod.Name.Contains("Attack") ? "attack stamina"
                : __originalMethod.Name.Contains("Jump") ? "jump stamina" : "dodge stamina";
            float percent = Plugin.Percent(___m_character, effect);
            if (percent > 0f)
            {
                __1 = FoodRules.Reduce(__1, __0, percent);
            }
        }
    }

    [HarmonyPatch(typeof(SEMan), "ModifyStaminaRegen")]
    internal static class RegenPatch
    {
        private static void Postfix(Character ___m_character, ref float __0)
        {
            // Multiplies the regen value with the multiplier for the active regeneration foods;
            // the true flag picks the regeneration form of Multiplier.
            __0 *= FoodRules.Multiplier(Plugin.Percent(___m_character, "stamina regeneration"), true);
        }
    }

    [HarmonyPatch]
    internal static class EitrPatch
    {
        private static MethodBase TargetMethod() => AccessTools.Method(typeof(Attack), "GetAttackEitr", new[] { typeof(Character), typeof(ItemDrop.ItemData) });

        private static void Postfix(Character __0, ref float __result)
        {
            // Scales the returned eitr cost of an attack for the attacking character; non-players
            // get a percent of zero.
            __result *= FoodRules.Multiplier(Plugin.Percent(__0, "eitr cost"), false);
        }
    }

    [HarmonyPatch(typeof(Player), "UpdateAttackBowDraw")]
    internal static class DrawEitrPatch
    {
        /// <summary>
        /// After each call to GetDrawEitrDrain the drain is on the stack; the inserted ldarg.0
        /// pushes the player, and ReduceDraw consumes both and leaves the reduced drain. The
        /// argument order matches the stack: cost first, then player.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var getter = AccessTools.Method(typeof(ItemDrop.ItemData), "GetDrawEitrDrain");
            var helper = AccessTools.Method(typeof(DrawEitrPatch), nameof(ReduceDraw));
            foreach (CodeInstruction instruction in instructions)
            {
                yield return instruction;
                if (instruction.Calls(getter))
                {
                    yield return new CodeInstruction(OpCodes.Ldarg_0);
                    yield return new CodeInstruction(OpCodes.Call, helper);
                }
            }
        }

        /// <summary>
        /// Uses the same "eitr cost" multiplier as attacks, so bow-draw drain and attack eitr scale
        /// alike.
        /// </summary>
        private static float ReduceDraw(float cost, Player player)
        {
            return cost * FoodRules.Multiplier(Plugin.Percent(player, "eitr cost"), false);
        }
    }
}
