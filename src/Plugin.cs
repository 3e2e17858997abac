/*
 * Unless a recent enough ImmersiveTrader is installed, this plugin binds its settings, applies its
 * Harmony patches and, once vanilla prefabs exist, clones each catalogue food into three tiers.
 * Each tier is recorded in Registered by display name and in Tiers by source prefab. The patches
 * below look up a player's active foods by shared name in Registered. The per-effect percentages
 * they get scale stamina costs, stamina regeneration and eitr costs. Twin lets a tiered food take
 * the slot of a food of the same family instead of sitting beside it. The "rnr" console command
 * spawns foods and hands other words to other modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace RootsAndRemedies.Foods;

[BepInPlugin("pl.rootsandremedies.foods", "RootAndRemedies", "1.3.0")]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
[BepInDependency(Jotunn.Main.ModGuid)]
[BepInDependency("welbevik.immersivetrader", BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Set in Awake before the ImmersiveTrader check, so it is set even when the mod stays off.
    /// </summary>
    internal static Plugin Instance;
    /// <summary>
    /// ImmersiveTrader version from which Awake turns this mod off.
    /// </summary>
    private static readonly Version TraderHasItSince = new("1.4.7");
    /// <summary>
    /// Lowest ImmersiveTrader version that Start accepts without a warning.
    /// </summary>
    private static readonly Version TraderQuestsSince = new("1.1.0");
    /// <summary>
    /// Keyed by the renamed shared m_name, so any ItemData can be matched through m_shared.m_name.
    /// A later definition with the same display name replaces the earlier one.
    /// </summary>
    internal static readonly Dictionary<string, FoodDefinition> Registered = new();
    /// <summary>
    /// Keyed by source prefab name; the array holds tiers 1–3 at indexes 0–2, and a slot stays null
    /// when that tier failed to register.
    /// </summary>
    internal static readonly Dictionary<string, FoodDefinition[]> Tiers = new();
    /// <summary>
    /// Accessor for ObjectDB's non-public hash-to-prefab index, which RegisterTier writes into
    /// directly.
    /// </summary>
    private static readonly AccessTools.FieldRef<ObjectDB, Dictionary<int, GameObject>> ItemIndex =
        AccessTools.FieldRefAccess<ObjectDB, Dictionary<int, GameObject>>("m_itemByHash");
    /// <summary>
    /// Names of every cloned prefab that RegisterTier finished.
    /// </summary>
    internal static readonly HashSet<string> OutputPrefabs = new();
    internal ConfigEntry<float> MosquitoSpacing = null!;
    internal ConfigEntry<float> FlytrapSpacing = null!;
    internal ConfigEntry<float> OysterRegrowMinutes = null!;
    internal ConfigEntry<float> RosemaryRegrowMinutes = null!;
    internal ConfigEntry<float> FlowerRegrowMinutes = null!;
    internal ConfigEntry<int> FlowersPerPick = null!;
    internal ConfigEntry<ItemSource> ItemSourceSetting = null!;
    internal ConfigEntry<float> SmokehouseMinutes = null!;
    internal ConfigEntry<float> DryingRackMinutes = null!;
    internal ConfigEntry<float> ShoalSize = null!;
    internal ConfigEntry<float> WyrmHealth = null!;
    internal ConfigEntry<float> WyrmWaterScale = null!;
    internal ConfigEntry<float> WyrmAirScale = null!;
    internal ConfigEntry<float> WyrmSpitInterval = null!;
    /// <summary>
    /// Binds a Garden entry with a default of 30, limited to 5–120 and editable only by admins.
    /// </summary>
    private ConfigEntry<float> MachineMinutes(string key, string machine) =>
        Config.Bind("Garden", key, 30f, new ConfigDescription(
            $"Minutes {machine} needs for one food (30 = one game day). The wood one food uses stays the same.",
            new AcceptableValueRange<float>(5f, 120f),
            new ConfigurationManagerAttributes { IsAdminOnly = true }));
    /// <summary>
    /// Stays null when the mod stays off, which is why OnDestroy uses ?. on it.
    /// </summary>
    private Harmony harmony;
    private bool stayingOff;

    /// <summary>
    /// Delegates to ItemSources, which decides from the ItemSource setting whether quests hand out
    /// this mod's items.
    /// </summary>
    internal static bool QuestRewardsEnabled() => ItemSources.QuestRewards;

    internal void LogInfo(string message) => Logger.LogInfo(message);
    internal void LogWarn(string message) => Logger.LogWarning(message);
    internal void LogProblem(string message) => Logger.LogError(message);

    // An entry only admins may change in the configuration manager.
    private ConfigEntry<T> Synced<T>(string section, string key, T value, string description) =>
        Config.Bind(section, key, value, new ConfigDescription(description, null, new ConfigurationManagerAttributes { IsAdminOnly = true }));

    // From this version on ImmersiveTrader holds everything of this mod: this mod stays off then.
    private bool YieldsToTrader()
    {
        // Returns false when ImmersiveTrader is absent or has no metadata, so the mod stays on.
        if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("welbevik.immersivetrader", out var other) || other?.Metadata is null) { return false; }
        if (other.Metadata.Version < TraderHasItSince) { return false; }
        Logger.LogInfo($"ImmersiveTrader {other.Metadata.Version} has all of Roots & Remedies built in: this mod stays off (you can remove it).");
        return true;
    }

    /// <summary>
    /// Awake takes an early return when ImmersiveTrader is new enough. In that case no setting is
    /// bound, no patch is applied and Register is never subscribed, so every ConfigEntry field
    /// stays null.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        if (YieldsToTrader()) { stayingOff = true; return; }
        ItemSourceSetting = Synced("Items", "ItemSource", ItemSource.Auto,
            "Where the items of this mod come from. Auto: from the quests of ImmersiveTrader when that mod is installed, otherwise from " +
            "the world (rare seeds in the open world, items in the chests of houses and ruins). Quests: only quests. World: only the world. " +
            "Both: quests and world. Applies to newly explored areas and chests.");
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
        // Uses a plain Config.Bind, so unlike the Synced entries it has no admin-only flag and no
        // range.
        ShoalSize = Config.Bind("Quests", "ShoalSize", 30f, "Fish in the shoal of the sea encounter (at least 30).");
        WyrmHealth = Synced("Brinewyrm", "WyrmHealth", 1000f, "Health of the Brinewyrm; at half of it the water form dives and the air form rises.");
        WyrmWaterScale = Synced("Brinewyrm", "WyrmWaterScale", 0.6f, "Size of the Brinewyrm's water form.");
        WyrmAirScale = Synced("Brinewyrm", "WyrmAirScale", 2.2f, "Size of the Brinewyrm's air form.");
        WyrmSpitInterval = Synced("Brinewyrm", "WyrmSpitInterval", 2f, "Seconds between the spits of the Brinewyrm's air form.");
        // The stone-beast code gets the logger before the patches and registration can reach it.
        StoneBeasts.StoneKit.Log = Logger;
        harmony = new Harmony("pl.rootsandremedies.foods");
        // Applies every [HarmonyPatch] class in this assembly, including the eating, stamina and
        // eitr patches below.
        harmony.PatchAll();
        // Register unsubscribes itself, so it runs once.
        PrefabManager.OnVanillaPrefabsAvailable += Register;
        CommandManager.Instance.AddConsoleCommand(new FoodsCommand());
        AdminGate.Init();
        // The quests always start; the trader's panel and rnr quest offer them while the [Items]
        // ItemSource setting in force (a client's comes from its server) says so.
        Quests.QuestModule.Init(this);
        Quests.QuestBossNet.Init();
        ObriNia.HubMod.Register(this, "Roots & Remedies", Logger, CountContent);
    }

    /// <summary>
    /// Reports content counts against expected totals. Foods leave out Generic definitions and
    /// expect three tiers per catalogue entry.
    /// </summary>
    private static void CountContent(ObriNia.HubMod.Table table)
    {
        table.Count("Foods", Registered.Values.Count(d => !d.Generic), FoodCatalog.All.Length * 3);
        table.Count("Crops", Plants.Pieces, 6);
        table.Count("Plant items", Plants.Items.Count, 6);
        table.Count("Garden machines", GardenObjects.Pieces, 8);
    }

    /// <summary>
    /// Only logs. It does nothing when the mod stays off or ImmersiveTrader is absent, and it warns
    /// when ImmersiveTrader is older than TraderQuestsSince.
    /// </summary>
    private void Start()
    {
        if (stayingOff) { return; }
        if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("welbevik.immersivetrader", out var other) || other?.Metadata is null) { return; }
        var version = other.Metadata.Version;
        if (version < TraderQuestsSince)
        {
            Logger.LogWarning($"ImmersiveTrader {version} is too old for Roots & Remedies: the quests that give its items came in ImmersiveTrader {TraderQuestsSince}. Update ImmersiveTrader, or set [Items] ItemSource = World to find the items in the world.");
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
    /// Unsubscribes first so a repeated event cannot register everything twice. The food words are
    /// added before any tier because RegisterTier builds names with FoodWords.Name.
    /// </summary>
    private void Register()
    {
        PrefabManager.OnVanillaPrefabsAvailable -= Register;
        FoodWords.AddWords(Localization.instance);
        foreach (var food in FoodCatalog.All)
        {
            foreach (var tier in new[] { 1, 2, 3 })
            {
                var definition = food.WithTier(tier);
                // Each tier has its own try, so a failed tier is logged and skipped while the
                // others still register. Its Tiers slot stays null, and "rnr status" and the spawn
                // command report it.
                try { RegisterTier(definition); }
                catch (Exception exception) { Logger.LogError($"{definition.Id} tier {tier}: {exception}"); }
            }
        }

        // With 10 catalogue foods, a full run logs 30/30.
        Logger.LogInfo($"R&R foods: {Registered.Count}/{FoodCatalog.All.Length * 3} (3 tiers each)");
        Plants.Register(message => Logger.LogError(message));
        Logger.LogInfo($"R&R crops: {Plants.Pieces}/6; items {Plants.Items.Count}/6");
        GardenObjects.Register(message => Logger.LogError(message));
        WorldSpawn.Register(message => Logger.LogError(message));
        Wyrm.WyrmCreatures.Register(message => Logger.LogError(message));
        // The scan starts only after foods, plants, garden objects, world spawns and wyrm
        // creatures have registered.
        FoodScan.Start();
    }

    /// <summary>
    /// Throws on any problem, so the caller logs it and nothing gets recorded. It clones the source
    /// prefab and gives the clone its own ItemData.
    /// </summary>
    internal static ItemDrop RegisterTier(FoodDefinition def)
    {
        var source = PrefabManager.Instance.GetPrefab(def.Source);
        if (!source) { throw new Exception("Missing prefab " + def.Source); }
        var drop = source.GetComponent<ItemDrop>();
        // Sources whose name starts with "Feast" are refused unless the definition is Generic.
        if (def.Source.StartsWith("Feast") && !def.Generic) { throw new Exception("Feasts are disabled"); }
        // Non-material foods need a source with a positive burn time.
        if (drop == null || (!def.Material && drop.m_itemData.m_shared.m_foodBurnTime <= 0)) { throw new Exception("Missing food data " + def.Source); }

        var prefab = PrefabManager.Instance.CreateClonedPrefab(def.Prefab, source);
        var itemDrop = prefab.GetComponent<ItemDrop>() ?? prefab.AddComponent<ItemDrop>();
        itemDrop.m_itemData = new ItemDrop.ItemData();
        var shared = new ItemDrop.ItemData.SharedData();
        // Copies every SharedData field one by one, so renaming and retuning the clone does not
        // touch the source item's shared data. Reference fields such as arrays are shared, which
        // is why m_icons below gets a new array rather than being edited.
        foreach (var field in typeof(ItemDrop.ItemData.SharedData).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) { field.SetValue(shared, field.GetValue(drop.m_itemData.m_shared)); }
        itemDrop.m_itemData.m_shared = shared;
        itemDrop.m_itemData.m_dropPrefab = prefab;

        // The source's burn time, stored before the tier's extra seconds are added; the tooltip
        // patch shows this base value.
        def.BaseDuration = shared.m_foodBurnTime;
        def.BaseName = shared.m_name;
        // This display name is also the key under which the definition lands in Registered.
        shared.m_name = def.Display = FoodWords.Name(def.Smoked, def.Tier, def.BaseName);
        if (!def.Material)
        {
            shared.m_foodBurnTime += FoodRules.ExtraSeconds(def.Tier);
            shared.m_foodRegen += FoodRules.HealthTick(def.Tier);
            shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
        }
        shared.m_buildPieces = null;
        shared.m_appendToolTip = null;
        if (!def.Generic)
        {
            // The icon resource name is built from the Id; a non-Generic food without an icon
            // fails here.
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RNR.Icons." + def.Id + ".png") ?? throw new Exception("Missing icon " + def.Id);
            var bytes = new byte[stream.Length];
            var read = 0;
            // Stream.Read may return fewer bytes than asked, so it loops; a return of 0 before the
            // buffer is full means the resource is cut short.
            while (read < bytes.Length) { var count = stream.Read(bytes, read, bytes.Length - read); if (count == 0) { throw new Exception("Incomplete icon"); } read += count; }
            // The 2×2 size is only a starting size; LoadImage resizes the texture to the PNG.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!texture.LoadImage(bytes)) { throw new Exception("Invalid icon"); }
            texture.filterMode = FilterMode.Point;
            // The source's first icon is handed to IconSizing.Fit as the reference; if Fit returns
            // a sprite on another texture, the loaded one is destroyed.
            var sprite = IconSizing.Fit(texture, source.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons.FirstOrDefault());
            shared.m_icons = new[] { sprite };
            if (sprite.texture != texture) { UnityEngine.Object.Destroy(texture); }
        }
        // Non-feast clones lose Feast, Piece and WearNTear so they behave as plain items.
        // DestroyImmediate removes them before the item is added.
        if (!def.Feast) { foreach (var component in prefab.GetComponents<Component>()) { if (component is Feast or Piece or WearNTear) { UnityEngine.Object.DestroyImmediate(component); } } }
        if (!prefab.GetComponent<Rigidbody>()) { prefab.AddComponent<Rigidbody>(); }
        // A rejection throws, so the definition is not recorded in OutputPrefabs, Registered or
        // Tiers.
        if (!ItemManager.Instance.AddItem(new CustomItem(prefab, false))) { throw new Exception("Registration rejected"); }
        // When ObjectDB lists the prefab but cannot find it by name, fill in its hash index; otherwise register it there.
        if (ObjectDB.instance is var database && database && database.GetItemPrefab(def.Prefab) == null)
        {
            // The prefab is already in m_items but missing from the name lookup, so only the hash
            // entry is written; adding it again would list it twice.
            if (database.m_items.Contains(prefab)) { ItemIndex(database)[def.Prefab.GetStableHashCode()] = prefab; }
            else { ItemManager.Instance.RegisterItemInObjectDB(prefab); }
        }
        OutputPrefabs.Add(def.Prefab);
        Registered[def.Display] = def;
        // The tier array for a source is created on its first registered tier.
        if (!Tiers.TryGetValue(def.Source, out var set)) { set = new FoodDefinition[3]; Tiers[def.Source] = set; }
        // Tier 1 goes to index 0, tier 3 to index 2.
        set[def.Tier - 1] = def;
        return itemDrop;
    }

    /// <summary>
    /// Collects the (source, tier) pair of each active registered food whose Effect matches, and
    /// FoodRules.Percent combines them. Non-players and destroyed players get 0.
    /// </summary>
    internal static float Percent(Character character, string effect)
    {
        if (character is not Player player || !player) { return 0; }
        var foods = new List<KeyValuePair<string, int>>();
        foreach (var food in player.GetFoods())
        {
            // m_time > 0 skips foods that have run out.
            if (food.m_time > 0 && food.m_item != null && Registered.TryGetValue(food.m_item.m_shared.m_name, out var definition) && definition.Effect == effect) { foods.Add(new KeyValuePair<string, int>(definition.Source, definition.Tier)); }
        }
        return FoodRules.Percent(foods);
    }

    /// <summary>
    /// Registered items return their BaseName, which is the source item's own shared name. The
    /// source item and its three tiers therefore share one family, while unrelated items fall back
    /// to their own name.
    /// </summary>
    internal static string Family(ItemDrop.ItemData item) => Registered.TryGetValue(item.m_shared.m_name, out var definition) ? definition.BaseName : item.m_shared.m_name;
    /// <summary>
    /// Finds an active food of the same family but with a different name, where at least one of the
    /// two is registered. A food that CanEatAgain is returned at once; otherwise the first active
    /// match is returned, or null.
    /// </summary>
    internal static Player.Food Twin(Player player, ItemDrop.ItemData item)
    {
        Player.Food expired = null;
        foreach (var food in player.GetFoods())
        {
            if (food.m_time <= 0 || food.m_item == null || food.m_item.m_shared.m_name == item.m_shared.m_name || (!Registered.ContainsKey(item.m_shared.m_name) && !Registered.ContainsKey(food.m_item.m_shared.m_name)) || Family(food.m_item) != Family(item)) { continue; }
            if (food.CanEatAgain()) { return food; }
            expired ??= food;
        }
        return expired;
    }
}

internal sealed class FoodsCommand : ConsoleCommand
{
    public override string Name => "rnr";
    public override string Help => "rnr spawn food [Fxx] [1–20] [tier 1–3] | rnr spawn raw [1–20] | rnr spawn seeds|harvest|plants [1–50] | rnr plants | rnr garden [nearby] | rnr spawn garden [1–50] | rnr spawn stag|greyling [1-10] | rnr list | rnr status | rnr world refresh | " + Quests.QuestCommand.Help + " | rnr spawn wyrm [air] | rnr encounter | rnr paste <name>|clear | rnr copyarea <name> <x> <y> <z> [radius] [filter] | rnr dumpnear [radius] [filter] | rnr dumploc <location> | rnr dumpsprites ui | status | items [filter] | sprites <filter> | questitems | screen [seconds]";
    public override void Run(string[] args, Terminal context)
    {
        // Needs devcommands and then AdminGate before any subcommand runs.
        if (!Terminal.m_cheat) { context.AddString("Type devcommands first."); return; }
        if (!AdminGate.Allowed(context)) { return; }
        // The quest commands get the words after "quest" while the quests give this mod's items.
        if (args.Length > 0 && args[0] == "quest" && Plugin.QuestRewardsEnabled()) { Quests.QuestCommand.Run(args.Skip(1).ToArray(), context); return; }
        // Each handler returns true when it took the words; the || order decides which module wins
        // when two accept the same words.
        if (WorldRefresh.Command(args, context) || GardenObjects.Command(args, context) || Plants.Command(args, context) || DumpTools.Command(args, context)) { return; }
        if (Wyrm.WyrmCreatures.Command(args, context)) { return; }
        if (args.Length >= 2 && args[0] == "spawn" && args[1] == "raw")
        {
            var player = Player.m_localPlayer;
            if (!player || !ZNetScene.instance) { context.AddString("Enter a world first."); return; }
            var amount = 1;
            // Without a count it spawns 1 of each; a count that is not a number or lies outside
            // 1–20 prints the usage.
            if (args.Length > 2 && (!int.TryParse(args[2], out amount) || amount is < 1 or > 20)) { context.AddString("rnr spawn raw [1–20]"); return; }
            var index = 0;
            foreach (var def in FoodCatalog.All)
            {
                var prefab = ZNetScene.instance.GetPrefab(def.Source);
                if (!prefab) { continue; }
                // Rows of 10, 0.5 m apart: index 0 lands 2.25 m left and index 9 lands 2.25 m
                // right. Index 10 starts a new row 0.5 m further ahead.
                var position = player.transform.position + player.transform.forward * 2.5f + player.transform.right * ((index % 10 - 4.5f) * 0.5f) + player.transform.forward * (index / 10 * 0.5f) + Vector3.up * 0.5f;
                var drop = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<ItemDrop>();
                if (drop)
                {
                    // The stack is capped at the item's maximum stack size.
                    drop.m_itemData.m_stack = Math.Min(amount, drop.m_itemData.m_shared.m_maxStackSize);
                    // Calls ItemDrop's non-public Save so the new stack size is stored with the
                    // spawned drop.
                    AccessTools.Method(typeof(ItemDrop), "Save").Invoke(drop, null);
                    // Only drops that have an ItemDrop advance the layout index and the count.
                    index++;
                }
            }
            context.AddString("Spawned " + index + " raw foods.");
            return;
        }
        if (StoneBeasts.StoneCommand.Run(args, context)) { return; }
        // Everything no earlier handler took is parsed as status, list or a food spawn; an invalid
        // request prints Help.
        var request = FoodCommandRequest.Parse(args);
        if (!request.Valid) { context.AddString(Help); return; }
        if (request.Action == "status")
        {
            context.AddString("R&R foods: " + Plugin.Registered.Values.Count(d => !d.Generic) + "/" + FoodCatalog.All.Length * 3);
            foreach (var food in FoodCatalog.All.Where(d => !Plugin.Tiers.ContainsKey(d.Source))) { context.AddString("Missing: " + food.Id + " — " + food.Name + " (original: " + food.Source + ")"); }
            Plants.Status(context);
            GardenObjects.Status(context);
            return;
        }
        if (request.Action == "list") { foreach (var food in FoodCatalog.All) { context.AddString(food.Id + " — " + food.Name + " — " + food.Prefab); } return; }

        var character = Player.m_localPlayer;
        if (!character) { context.AddString("Enter a world first."); return; }
        // A null Id selects every catalogue food; a given Id is matched ignoring case.
        var definitions = FoodCatalog.All.Where(d => request.Id == null || d.Id.Equals(request.Id, StringComparison.OrdinalIgnoreCase)).ToArray();
        if (definitions.Length == 0) { context.AddString("Unknown food ID."); return; }
        if (!ZNetScene.instance) { context.AddString("The world is not ready yet. Try again once it has loaded."); return; }
        var spawned = 0;
        foreach (var food in definitions)
        {
            // Spawns use the registered tier from Tiers, not a fresh WithTier, so only tiers that
            // registered can appear.
            var definition = Plugin.Tiers.TryGetValue(food.Source, out var tiers) ? tiers[request.Tier - 1] : null;
            if (definition == null)
            {
                // Built only to name the skipped tier in the message.
                definition = food.WithTier(request.Tier);
                context.AddString("Skipped " + definition.Id + " — " + definition.Name + "; check rnr status.");
                continue;
            }
            var prefab = ZNetScene.instance.GetPrefab(definition.Prefab);
            if (!prefab) { context.AddString("Missing " + definition.Prefab); continue; }
            // Rows of 7, 0.8 m apart: spawn 0 lands 2.4 m left and spawn 6 lands 2.4 m right.
            // Spawn 7 starts a row 0.8 m further ahead, and failed spawns do not move the slot.
            var position = character.transform.position + character.transform.forward * (2f + spawned / 7 * 0.8f) + character.transform.right * ((spawned % 7 - 3) * 0.8f) + Vector3.up * 0.5f;
            try
            {
                var drop = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<ItemDrop>();
                drop.m_itemData.m_stack = Math.Min(request.Amount, drop.m_itemData.m_shared.m_maxStackSize);
                AccessTools.Method(typeof(ItemDrop), "Save").Invoke(drop, null);
                spawned++;
            }
            catch (Exception exception) { context.AddString("Spawn error " + definition.Id + ": " + exception.Message); Debug.LogError("[RootAndRemedies] Spawn " + definition.Id + ": " + exception); }
        }
        context.AddString("Spawned " + spawned + " kinds of food in front of the player.");
    }
}

[HarmonyPatch]
internal static class TooltipPatch
{
    /// <summary>
    /// Picks the GetTooltip overload that takes an ItemData plus five more arguments, so the other
    /// overloads are left alone.
    /// </summary>
    private static System.Reflection.MethodBase TargetMethod() => AccessTools.Method(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) });
    /// <summary>
    /// Leaves other items' tooltips as they are. For registered foods, FoodRules.Tooltip gets the
    /// untiered base duration, the attribute and the tier.
    /// </summary>
    private static void Postfix(ItemDrop.ItemData __0, ref string __result)
    {
        if (!Plugin.Registered.TryGetValue(__0.m_shared.m_name, out var definition)) { return; }
        var duration = ItemDrop.ItemData.GetDurationString(definition.BaseDuration);
        __result = FoodRules.Tooltip(__result, duration, definition.Attribute, definition.Tier);
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.CanEat))]
internal static class CanEatPatch
{
    /// <summary>
    /// With no twin, the game's own check runs. A twin that can be eaten again lets the eat go
    /// ahead and skips the original. Otherwise eating is refused, and the "no more" message appears
    /// only when the second argument asks for messages.
    /// </summary>
    private static bool Prefix(Player __instance, ItemDrop.ItemData __0, bool __1, ref bool __result)
    {
        var twin = Plugin.Twin(__instance, __0); if (twin == null) { return true; }
        if (twin.CanEatAgain()) { __result = true; return false; }
        if (__1) { __instance.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_nomore", __0.m_shared.m_name)); }
        __result = false;
        return false;
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.EatFood))]
internal static class EatFoodPatch
{
    /// <summary>
    /// Removes the twin before eating so the new food takes its slot rather than filling another
    /// one.
    /// </summary>
    private static void Prefix(Player __instance, ItemDrop.ItemData __0)
    {
        var twin = Plugin.Twin(__instance, __0);
        if (twin != null && twin.CanEatAgain()) { __instance.GetFoods().Remove(twin); }
    }
}

[HarmonyPatch]
internal static class StaminaPatch
{
    /// <summary>
    /// Five SEMan stamina methods share this one postfix.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        foreach (var method in new[] { "ModifyRunStaminaDrain", "ModifyBlockStaminaUsage", "ModifyAttackStaminaUsage", "ModifyJumpStaminaUsage", "ModifyDodgeStaminaUsage" }) { yield return AccessTools.Method(typeof(SEMan), method); }
    }
    /// <summary>
    /// The effect is picked from the patched method's name, tested in the order Run, Block, Attack,
    /// Jump; anything else counts as dodge. The ref second argument is reduced from the first only
    /// when the percent is positive.
    /// </summary>
    private static void Postfix(System.Reflection.MethodBase __originalMethod, Character ___m_character, float __0, ref float __1)
    {
        var effect = __originalMethod.Name.Contains("Run") ? "run stamina" : __originalMethod.Name.Contains("Block") ? "block stamina" : __originalMethod.Name.Contains("Attack") ? "attack stamina" : __originalMethod.Name.Contains("Jump") ? "jump stamina" : "dodge stamina";
        var percent = Plugin.Percent(___m_character, effect);
        if (percent > 0) { __1 = FoodRules.Reduce(__1, __0, percent); }
    }
}

[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyStaminaRegen))]
internal static class RegenPatch
{
    /// <summary>
    /// The true flag passed to Multiplier separates regeneration from the cost effects, which pass
    /// false.
    /// </summary>
    private static void Postfix(Character ___m_character, ref float __0) => __0 *= FoodRules.Multiplier(Plugin.Percent(___m_character, "stamina regeneration"), true);
}

[HarmonyPatch]
internal static class EitrPatch
{
    /// <summary>
    /// Targets the GetAttackEitr overload taking a Character and an ItemData.
    /// </summary>
    private static System.Reflection.MethodBase TargetMethod() => AccessTools.Method(typeof(Attack), nameof(Attack.GetAttackEitr), new[] { typeof(Character), typeof(ItemDrop.ItemData) });
    private static void Postfix(Character __0, ref float __result) => __result *= FoodRules.Multiplier(Plugin.Percent(__0, "eitr cost"), false);
}

[HarmonyPatch(typeof(Player), nameof(Player.UpdateAttackBowDraw))]
internal static class DrawEitrPatch
{
    /// <summary>
    /// After each call to GetDrawEitrDrain, the drain is on the stack. Ldarg_0 then pushes the
    /// player, and ReduceDraw consumes both and leaves the scaled drain in its place. The pushes
    /// follow ReduceDraw's parameter order.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<HarmonyLib.CodeInstruction> Transpiler(System.Collections.Generic.IEnumerable<HarmonyLib.CodeInstruction> instructions)
    {
        var getter = AccessTools.Method(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDrawEitrDrain));
        var helper = AccessTools.Method(typeof(DrawEitrPatch), nameof(ReduceDraw));
        foreach (var instruction in instructions)
        {
            yield return instruction;
            if (!instruction.Calls(getter)) { continue; }
            yield return new HarmonyLib.CodeInstruction(System.Reflection.Emit.OpCodes.Ldarg_0);
            yield return new HarmonyLib.CodeInstruction(System.Reflection.Emit.OpCodes.Call, helper);
        }
    }
    /// <summary>
    /// Uses the same "eitr cost" effect as EitrPatch, so one food lowers both attack and draw eitr.
    /// </summary>
    private static float ReduceDraw(float cost, Player player) => cost * FoodRules.Multiplier(Plugin.Percent(player, "eitr cost"), false);
}
