// Stand-in for the game at start: the game's own prefabs that the plug-in names and the main menu
// (built before the plug-ins load), then the world: its managers, the ground and the local player.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ItemDrop.ItemData;

namespace Host;

public static partial class World
{
    // The game's dishes that the catalog takes as sources.
    private const string Dishes = "BoarJerky MinceMeatSauce QueensJam CarrotSoup DeerStew ShocklateSmoothie TurnipStew Sausages BlackSoup SerpentStew WolfJerky WolfMeatSkewer Eyescream FishWraps LoxPie BloodPudding MeatPlatter HoneyGlazedChicken MisthareSupreme Salad MushroomOmelette FishAndBread MagicallyStuffedShroom YggdrasilPorridge SeekerAspic FierySvinstew MashedMeat PiquantPie SpicyMarmalade ScorchingMedley RoastedCrustPie SizzlingBerryBroth SparklingShroomshake MarinatedGreens CookedSealBlubber CookedMooseMeat KaleChips BakedPoteitr OatMilk Lingondricka SmokedMooseMeat SmokedFish MeatballsMashedPoteitr MooseKebab FishSoup SealSoup OatmealLingonberryJam Pancakes OvenPancake";
    private const string Materials = "Stone Wood FineWood RoundLog ElderBark YggdrasilWood Resin BronzeNails Needle Carrot CarrotSeeds RawMeat Raspberry Honey Fish1 Fish2 Fish3 Fish4_cave Fish5 Fish6 Fish7 Fish8 Fish9 Fish10 Fish11 Fish12 SerpentMeat BoneMawSerpentMeat";
    // The fish under the game's names.
    private static readonly (string Prefab, string Name)[] Fish =
    {
        ("Fish1", "Perch"), ("Fish2", "Pike"), ("Fish3", "Tuna"), ("Fish4_cave", "Tetra"), ("Fish5", "Trollfish"), ("Fish6", "Giant herring"),
        ("Fish7", "Grouper"), ("Fish8", "Coral cod"), ("Fish9", "Anglerfish"), ("Fish10", "Northern salmon"), ("Fish11", "Magmafish"), ("Fish12", "Pufferfish"),
    };
    // The game's names of its items where they are not the prefab's words.
    private static readonly Dictionary<string, string> Names = new()
    {
        ["TrollHide"] = "Troll hide", ["DeerHide"] = "Deer hide", ["AmberPearl"] = "Amber pearl", ["FishingBait"] = "Fishing bait", ["AncientSeed"] = "Ancient seed",
        ["MaceBronze"] = "Bronze mace", ["ShieldBronzeBuckler"] = "Bronze buckler", ["HelmetBronze"] = "Bronze helmet", ["ArmorBronzeChest"] = "Bronze plate cuirass",
        ["ArmorBronzeLegs"] = "Bronze plate leggings", ["MeadHealthMinor"] = "Minor healing mead", ["MeadHealthMedium"] = "Medium healing mead",
        ["MeadStaminaMinor"] = "Minor stamina mead", ["TrophySerpent"] = "Serpent trophy", ["TrophyBonemass"] = "Bonemass trophy", ["RoundLog"] = "Core wood",
        ["RawMeat"] = "Boar meat", ["FineWood"] = "Fine wood", ["LeatherScraps"] = "Leather scraps", ["CarrotSeeds"] = "Carrot seeds", ["Raspberry"] = "Raspberries",
    };
    // Each mead's status effect, named as the game names it; a mead that restores health, stamina or eitr at once
    // keeps its effect as long as its cooldown.
    private static readonly (string Mead, string Effect, float Ttl, float Cooldown)[] Meads =
    {
        ("MeadHealthMinor", "Potion_health_minor", 120, 120), ("MeadStaminaMinor", "Potion_stamina_minor", 120, 120),
        ("MeadPoisonResist", "Potion_poisonresist", 600, 0), ("MeadTasty", "Potion_tasty", 600, 0),
        ("MeadSwimmer", "Potion_swimmer", 600, 0), ("MeadFrostResist", "Potion_frostresist", 600, 0),
        ("MeadTrollPheromones", "Potion_TrollPheromones", 600, 0), ("MeadStrength", "Potion_strength", 600, 0),
        ("MeadHealthMedium", "Potion_health_medium", 120, 120), ("MeadHasty", "Potion_hasty", 600, 0),
        ("MeadBzerker", "Potion_bzerker", 20, 120), ("MeadTamer", "Potion_tamer", 600, 0),
        ("MeadBugRepellent", "Potion_BugRepellent", 600, 0), ("BarleyWine", "Potion_barleywine", 600, 0),
        ("MeadStaminaMedium", "Potion_stamina_medium", 120, 120), ("MeadLightfoot", "Potion_LightFoot", 600, 0),
        ("MeadStaminaLingering", "Potion_stamina_lingering", 300, 120), ("MeadHealthMajor", "Potion_health_major", 120, 120),
        ("MeadEitrMinor", "Potion_eitr_minor", 120, 120), ("MeadEitrLingering", "Potion_eitr_lingering", 300, 120),
        ("MeadHealthLingering", "Potion_health_lingering", 300, 120),
    };

    private static GameObject prefabs;
    private static GameObject menu;
    private static readonly List<GameObject> items = new();
    private static readonly List<GameObject> scene = new();
    private static readonly List<Recipe> recipes = new();
    // The game's own words: its language file, read again each time a language is set up.
    private static readonly Dictionary<string, string> Words = Localization.LanguageFile;
    public static Sprite Blank;
    public static Terminal Terminal;

    /// <summary>The game's prefabs in memory and the main menu, with the menu's copy of ObjectDB.</summary>
    public static void Menu(string language)
    {
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var blank = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        Blank = Sprite.Create(blank, new Rect(0, 0, 4, 4), new Vector2(.5f, .5f));

        foreach (var name in Dishes.Split(' ')) Food(name, name.Contains("Shroom") || name.Contains("Yggdrasil") || name.Contains("Seeker") || name.Contains("Eyescream") || name.Contains("Pancake") || name.Contains("Sizzling"));
        Food("CookedMeat", false);
        // Dishes that only the stone oven or only a recipe makes.
        Food("Bread", false);
        Food("OnionSoup", false);
        Item("BreadDough", ItemType.Material, 20);
        foreach (var name in Materials.Split(' ')) Item(name, ItemType.Material, 50);
        foreach (var (fish, english) in Fish) Word("$item_" + fish.ToLowerInvariant(), english);
        foreach (var (mead, effect, ttl, cooldown) in Meads)
        {
            var se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = effect;
            se.m_name = Word("$se_" + effect.ToLowerInvariant(), Split(mead));
            se.m_ttl = ttl;
            se.m_cooldown = cooldown;
            se.m_category = "";
            Item(mead, ItemType.Consumable, 10).m_consumeStatusEffect = se;
        }
        var staff = Item("StaffFireball", ItemType.TwoHandedWeapon, 1);
        staff.m_attack = new Attack { m_attackEitr = 30 };
        var bow = Item("BowAshlands", ItemType.Bow, 1);
        bow.m_attack = new Attack { m_drawEitrDrain = 10 };
        Item("PlayerUnarmed", ItemType.None, 1);
        // The game's refusal of a food that cannot be eaten again yet.
        Word("$msg_nomore", "You can't eat more {0}");
        Word("$msg_cantconsume", "You can't consume this yet");

        var hammer = Item("Hammer", ItemType.Tool, 1);
        hammer.m_buildPieces = Table("_HammerPieceTable");
        var cultivator = Item("Cultivator", ItemType.Tool, 1);
        cultivator.m_buildPieces = Table("_CultivatorPieceTable");

        Station("piece_workbench", "$piece_workbench", "Workbench");
        var prep = Station("piece_preptable", "$piece_preptable", "Food preparation table");
        var mortar = Piece("cauldron_ext5_mortarandpestle", "Mortar and pestle", hammer.m_buildPieces);
        mortar.AddComponent<StationExtension>().m_craftingStation = prep.GetComponent<CraftingStation>();
        Oven();
        Hive();
        Cooking();
        Feast();
        Crops();
        foreach (var name in new[] { "stone_wall_1x1", "wood_beam" }) Piece(name, Split(name), hammer.m_buildPieces).AddComponent<WearNTear>();
        var bush = Prefab("Bush01");
        bush.AddComponent<Destructible>();
        Chest();
        Creatures();
        QuestItems();
        QuestWorld();
        Sea();

        recipes.Add(Recipe("Recipe_Sausages", "Sausages", "piece_cauldron"));
        recipes.Add(Recipe("Recipe_OnionSoup", "OnionSoup", "piece_cauldron"));
        Localization.SetLanguage(language);
        menu = new GameObject("_Menu");
        menu.SetActive(false);
        Database(menu);
        menu.SetActive(true);
    }

    private static void Database(GameObject owner)
    {
        var database = owner.AddComponent<ObjectDB>();
        database.m_items.AddRange(items);
        database.m_recipes.AddRange(recipes);
    }

    /// <summary>Enters the world: its managers wake (Jotunn registers into them), then the player and the HUD.
    /// A client's world is served by another process (its settings in the run folder's server/), which says whether the
    /// player is an admin.</summary>
    public static void Enter(string client)
    {
        UnityEngine.Object.DestroyImmediate(menu);
        ZNet.m_isServer = client == null;
        var main = new GameObject("_GameMain");
        main.SetActive(false);
        main.AddComponent<ZNet>();
        main.AddComponent<ZDOMan>();
        main.AddComponent<ZNetScene>().m_prefabs.AddRange(items.Concat(scene));
        Database(main);
        main.AddComponent<ZoneSystem>();
        main.AddComponent<EnvMan>();
        Terminal = main.AddComponent<Terminal>();
        main.AddComponent<MessageHud>();
        main.SetActive(true);
        // A client is connected to its server.
        if (client != null) ZNet.instance.GetPeers().Add(new ZNetPeer { m_uid = ZDOMan.GetSessionID() + 1 });
        // A house chest that the world held before any plug-in was loaded.
        UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("TreasureChest_meadows"), new Vector3(20, 0, 20), Quaternion.identity);
        Jotunn.Main.RaiseGameEvents();
        if (client != null) Jotunn.Managers.SynchronizationManager.Instance.Connect("server", client == "admin");

        // The player is a networked object, as in the game: its hits name it as the attacker.
        var player = new GameObject("Player", typeof(ZNetView)).AddComponent<Player>();
        player.transform.position = Vector3.zero;
        player.m_unarmedWeapon = Drop("PlayerUnarmed");
        Gui();
        QuestParts();
        QuestWorldParts();
    }

    /// <summary>The HUD's hotkey bar, and the inventory window whose slots open the tooltip window.</summary>
    private static void Gui()
    {
        var tooltip = new GameObject("InventoryTooltip", typeof(RectTransform));
        tooltip.transform.SetParent(prefabs.transform, false);
        foreach (var part in new[] { "Topic", "Text" }) new GameObject(part, typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).transform.SetParent(tooltip.transform, false);
        var element = new GameObject("Element", typeof(RectTransform), typeof(UITooltip));
        element.transform.SetParent(prefabs.transform, false);
        element.GetComponent<UITooltip>().m_tooltipPrefab = tooltip;
        var window = new GameObject("InventoryGui", typeof(RectTransform));
        var grid = new GameObject("PlayerGrid", typeof(RectTransform)).AddComponent<InventoryGrid>();
        grid.transform.SetParent(window.transform, false);
        grid.m_elementPrefab = element;
        window.AddComponent<InventoryGui>().m_playerGrid = grid;
        new GameObject("HotKeyBar", typeof(RectTransform)).AddComponent<HotkeyBar>().transform.SetParent(new GameObject("Hud", typeof(RectTransform)).transform, false);
    }

    private static string Split(string prefab) => string.Concat(prefab.Select((c, i) => i > 0 && char.IsUpper(c) && !char.IsUpper(prefab[i - 1]) ? " " + c : c.ToString())).Replace("_", " ");

    private static string Word(string key, string english)
    {
        Words[key.TrimStart('$')] = english;
        return key;
    }

    private static GameObject Prefab(string name, bool item = false)
    {
        var go = new GameObject(name);
        go.transform.SetParent(prefabs.transform, false);
        go.AddComponent<ZNetView>();
        (item ? items : scene).Add(go);
        return go;
    }

    private static SharedData Item(string name, ItemType type, int stack)
    {
        var go = Prefab(name, true);
        var shared = new SharedData { m_name = Word("$item_" + name.ToLowerInvariant(), Names.GetValueOrDefault(name, Split(name))), m_itemType = type, m_maxStackSize = stack, m_weight = 1, m_icons = new[] { Blank } };
        go.AddComponent<ItemDrop>().m_itemData = new ItemDrop.ItemData { m_shared = shared, m_dropPrefab = go };
        go.AddComponent<Rigidbody>();
        return shared;
    }

    private static SharedData Food(string name, bool eitr)
    {
        var shared = Item(name, ItemType.Consumable, 10);
        shared.m_food = 30;
        shared.m_foodStamina = 20;
        shared.m_foodEitr = eitr ? 40 : 0;
        shared.m_foodBurnTime = 1800;
        shared.m_foodRegen = 2;
        return shared;
    }

    private static PieceTable Table(string name)
    {
        var go = Prefab(name);
        return go.AddComponent<PieceTable>();
    }

    private static GameObject Piece(string name, string english, PieceTable table, params (string Item, int Amount)[] resources)
    {
        var go = Prefab(name);
        var piece = go.AddComponent<Piece>();
        piece.m_name = Word("$piece_" + name.ToLowerInvariant(), english);
        piece.m_icon = Blank;
        piece.m_resources = resources.Select(r => new Piece.Requirement { m_resItem = items.First(i => i.name == r.Item).GetComponent<ItemDrop>(), m_amount = r.Amount, m_recover = true }).ToArray();
        table?.m_pieces.Add(go);
        return go;
    }

    private static GameObject Station(string name, string key, string english)
    {
        var go = Piece(name, english, ObjectDBTable("Hammer"), ("Wood", 10));
        go.AddComponent<CraftingStation>().m_name = Word(key, english);
        return go;
    }

    private static PieceTable ObjectDBTable(string tool) => items.First(i => i.name == tool).GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;

    private static Switch Switch(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<Switch>();
    }

    private static void Oven()
    {
        var go = Piece("piece_oven", "Stone oven", ObjectDBTable("Hammer"), ("Stone", 15));
        go.AddComponent<WearNTear>();
        var smelter = go.AddComponent<Smelter>();
        smelter.m_name = Word("$piece_oven", "Stone oven");
        smelter.m_addOreSwitch = Switch(go, "add_ore");
        smelter.m_addWoodSwitch = Switch(go, "add_wood");
        smelter.m_emptyOreSwitch = Switch(go, "empty");
        var output = new GameObject("output");
        output.transform.SetParent(go.transform, false);
        output.transform.localPosition = new Vector3(0, .5f, 1);
        smelter.m_outputPoint = output.transform;
        smelter.m_fuelItem = items.First(i => i.name == "Wood").GetComponent<ItemDrop>();
        // The stone oven bakes bread from its dough.
        smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = Drop("BreadDough"), m_to = Drop("Bread") });
        smelter.m_maxOre = 9;
        smelter.m_maxFuel = 10;
        smelter.m_fuelPerProduct = 1;
        smelter.m_secPerProduct = 60;
        // What the game's machines say: the use key, the switch line and the messages.
        foreach (var (key, english) in new[] { ("$KEY_Use", "E"), ("$piece_smelter_add", "Add"), ("$msg_added", "Added"), ("$msg_wrongitem", "Wrong item"),
                     ("$msg_itsfull", "It's full"), ("$msg_donthaveany", "You don't have any"), ("$msg_noprocessableitems", "You don't have anything to process") })
            Word(key, english);
    }

    private static void Hive()
    {
        var go = Piece("piece_beehive", "Beehive", ObjectDBTable("Hammer"), ("FineWood", 10));
        go.AddComponent<WearNTear>();
        var hive = go.AddComponent<Beehive>();
        hive.m_name = Word("$piece_beehive", "Beehive");
        hive.m_honeyItem = items.First(i => i.name == "Honey").GetComponent<ItemDrop>();
        hive.m_maxHoney = 4;
        hive.m_secPerUnit = 1200;
        var effect = new GameObject("BeeEffect");
        effect.transform.SetParent(go.transform, false);
    }

    private static void Cooking()
    {
        var go = Piece("piece_cookingstation", "Cooking station", ObjectDBTable("Hammer"), ("Wood", 2));
        var station = go.AddComponent<CookingStation>();
        station.m_conversion.Add(new CookingStation.ItemConversion { m_to = Drop("CookedMeat") });
        Piece("piece_cauldron", "Cauldron", ObjectDBTable("Hammer"), ("Stone", 10)).AddComponent<CraftingStation>().m_name = Word("$piece_cauldron", "Cauldron");
    }

    private static ItemDrop Drop(string name) => items.First(i => i.name == name).GetComponent<ItemDrop>();

    private static void Feast()
    {
        var shared = Food("FeastMeadows", false);
        shared.m_maxStackSize = 1;
        var go = items.First(i => i.name == "FeastMeadows");
        go.AddComponent<Feast>();
        var piece = go.AddComponent<Piece>();
        piece.m_name = shared.m_name;
        piece.m_resources = new[] { new Piece.Requirement { m_resItem = Drop("Raspberry"), m_amount = 5, m_recover = true } };
        // The feast is set down from its own build table.
        shared.m_buildPieces = Table("_FeastPieceTable");
        shared.m_buildPieces.m_pieces.Add(go);
    }

    private static void Crops()
    {
        var cultivator = ObjectDBTable("Cultivator");
        var pickable = Prefab("Pickable_Carrot").AddComponent<Pickable>();
        pickable.m_itemPrefab = items.First(i => i.name == "Carrot");
        pickable.m_amount = 1;
        var bush = Prefab("BlueberryBush");
        bush.AddComponent<Pickable>().m_itemPrefab = items.First(i => i.name == "Raspberry");
        bush.AddComponent<Destructible>();
        var sapling = Piece("sapling_carrot", "Carrot", cultivator, ("CarrotSeeds", 1));
        var plant = sapling.AddComponent<Plant>();
        plant.m_name = Word("$prop_carrot", "Carrot");
        plant.m_growTime = plant.m_growTimeMax = 3000;
        plant.m_grownPrefabs = new[] { pickable.gameObject };
        plant.m_needCultivatedGround = true;
        // The carrot's models carry the game's vegetation material.
        var vegetation = new Material(Shader.Find("Custom/Vegetation")) { name = "carrot" };
        vegetation.SetTexture("_MainTex", Blank.texture);
        foreach (var crop in new[] { pickable.gameObject, sapling })
        {
            var model = new GameObject("model");
            model.transform.SetParent(crop.transform, false);
            model.AddComponent<MeshRenderer>().sharedMaterial = vegetation;
        }
        // Tilling the ground: /build cultivate makes the ground around it cultivated.
        Piece("cultivate", "Cultivate", cultivator);
        Word("$msg_needcultivated", "Needs cultivated ground");
        Word("$msg_missingrequirement", "Missing requirements:");
    }

    private static void Chest()
    {
        var go = Prefab("TreasureChest_meadows");
        var chest = go.AddComponent<Container>();
        chest.m_name = Word("$piece_chest", "Chest");
        chest.m_defaultItems = new DropTable { m_dropMin = 2, m_dropMax = 3, m_dropChance = 1, m_drops = new List<DropTable.DropData> { new() { m_item = items.First(i => i.name == "Resin"), m_stackMin = 2, m_stackMax = 5, m_weight = 1 } } };
    }

    private static Recipe Recipe(string name, string item, string station)
    {
        var recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = name;
        recipe.m_item = Drop(item);
        recipe.m_amount = 1;
        recipe.m_craftingStation = scene.First(p => p.name == station).GetComponent<CraftingStation>();
        recipe.m_resources = new[] { new Piece.Requirement { m_resItem = Drop("RawMeat"), m_amount = 1 } };
        return recipe;
    }
}
