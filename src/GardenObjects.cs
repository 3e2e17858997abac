/*
 * Registers the garden's custom items and buildable pieces through Jotunn. Items are cloned from
 * the Carrot prefab, and pieces from the beehive, oven or mortar-and-pestle prefabs. Register
 * creates every item before any piece, because the trap and planter pieces look up their produce
 * in the Items dictionary. The static counters Items and Pieces record what was registered, and
 * the console commands report them. Screw press recipes are added only after the press piece
 * itself is accepted. Items are keyed by their bare id, while prefabs carry an "RNR_" prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using static ItemDrop.ItemData;
namespace RootsAndRemedies.Foods; internal static class GardenObjects { internal static readonly Dictionary<string, GameObject> Items = new(); internal static readonly string[] Ids = {
    "MosquitoNet","RosemaryRoot","LiveFlytrap","OysterMushroom","OysterMycelium","Clay","Fly","RosemaryLeaves","Kaolin","FishBile","SunflowerOil","PressCrank" };
/// <summary>
/// Names and Descriptions are parallel to Ids. Index i picks the id, name and description in Item
/// and is also passed to GardenVisual.Item, so all three arrays must keep the same order.
/// </summary>
internal static readonly string[] Names = { Tr.N("Mosquito Net"), Tr.N("Rosemary Root"),
    Tr.N("Live Flytrap"),
    Tr.N("Oyster Mushroom"),
    Tr.N("Oyster Mushroom Mycelium"),
    Tr.N("Clay"),
    Tr.N("Fly"),
    Tr.N("Rosemary Sprigs"),
    Tr.N("Kaolin"),
    Tr.N("Fish Bile"),
    Tr.N("Sunflower Oil"),
    Tr.N("Press Crank") }; internal static readonly string[] Descriptions = {
        Tr.N("A knotted rope net, the heart of a mosquito trap. Carry it to a stand of fine wood."),
        Tr.N("A tangle of fragrant rosemary roots with soil still clinging to them. Plant three in a planter."),
        Tr.N("A carnivorous plant with a hungry grip. It even bites fingers!"),
        Tr.N("A pale, silvery oyster mushroom with a mild, earthy smell. A gentle remedy for weary bodies."),
        Tr.N("A mushroom with fine white threads at the base. Press it into a log to start a new colony."),
        Tr.N("Sticky grey clay. Shape it, fire it and it keeps its form for good."),
        Tr.N("A fat, buzzing fly caught in a flytrap. Its wings still twitch. Potion makers will pay for these."),
        Tr.N("Fresh sprigs of rosemary. Sharp, resinous and good for the lungs."),
        Tr.N("Soft, snow-white china clay boiled out of ordinary stone. Pure enough to fire into porcelain."),
        Tr.N("A bitter green bile scraped from fish. Brewers stir it into potions that fight poison."),
        Tr.N("Golden oil pressed from sunflower seeds. Smooth, mild and perfect for mellowing a potion."),
        Tr.N("A heavy wooden bar for turning the screw of a press. Without it a screw press is just a pile of timber."),
    }; internal static int Pieces;
/// <summary>
/// Each item and piece is created inside its own try block. A failure is passed to the error
/// callback and the loop moves on, so one missing icon or rejected prefab loses only that entry.
/// </summary>
internal static void Register(Action<string> error) { for (var i = 0; i < Ids.Length;
    i++) {
        try { Item(i); } catch (Exception exception) { error("Garden item " + Ids[i] + ": " + exception); } }
    // The bound of 8 matches Piece's indexes: 0–3 are beehive-based traps and planters, 4–5 are
    // ovens, 6 is the salt pan and 7 is the screw press.
    for (var i = 0; i < 8; i++) {
        try { Piece(i); } catch (Exception exception) { error("Garden piece " + i + ": " + exception); } }
    try { Potions.Register(error); } catch (Exception exception) { error("Improved potions: " + exception); }
    // The logged totals are the number of successful registrations out of the number attempted.
    Plugin.Instance.LogInfo("R&R garden pieces: " + Pieces + "/8; items " + Items.Count + "/" + Ids.Length); }

/// <summary>
/// Loads the embedded resource "RNR.Garden.&lt;name&gt;.png". A missing resource throws, which ends
/// the item or piece being built and is reported through Register's catch. The 2x2 texture is only
/// a starting size, because LoadImage replaces it with the PNG's real dimensions. Point filtering
/// keeps the pixel edges sharp.
/// </summary>
private static Sprite Icon(string name, Sprite fallback) { using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RNR.Garden." + name + ".png") ?? throw new Exception("Missing icon " + name);
    var bytes = new byte[stream.Length];
    stream.Read(bytes, 0, bytes.Length);
    var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false); texture.LoadImage(bytes);
    texture.filterMode = FilterMode.Point;
    return IconSizing.Fit(texture, fallback, .94f); }

/// <summary>
/// Builds one material item from the Carrot prefab, with index i choosing its id, name, description
/// and visual.
/// </summary>
private static void Item(int i) { var originalPrefab = PrefabManager.Instance.GetPrefab("Carrot");
    var item = PrefabManager.Instance.CreateClonedPrefab("RNR_" + Ids[i], originalPrefab);
    var data = new SharedData();
    // Copies every SharedData field, public and private, into a fresh instance. This lets the
    // edits below change the clone without touching Carrot's own shared data.
    foreach (var field in typeof(SharedData).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) field.SetValue(data, field.GetValue(originalPrefab.GetComponent<ItemDrop>().m_itemData.m_shared));
    // The new ItemData points its drop prefab back at the clone, so a dropped or spawned stack
    // recreates this item rather than a carrot.
    item.GetComponent<ItemDrop>().m_itemData = new ItemDrop.ItemData { m_shared = data, m_dropPrefab = item };
    // Zeroes the food values and makes the item a plain stackable material. data.m_icons[0] is
    // still the carrot icon when it is read, so it becomes the fallback passed to Icon.
    data.m_name = Names[i]; data.m_description = Descriptions[i]; data.m_itemType = ItemType.Material; data.m_food = 0; data.m_foodStamina = 0; data.m_foodEitr = 0; data.m_foodBurnTime = 0; data.m_buildPieces = null; data.m_appendToolTip = null; data.m_maxStackSize = 50; data.m_weight = .1f; data.m_icons = new[] { Icon(Ids[i], data.m_icons[0]) };
    // The crank uses a dedicated placed model. Every other item gets its visual by index.
    PlantModels.HideOriginal(item); if (Ids[i] == "PressCrank") GardenVisual.PlaceModel(item, "crank", 1, Vector3.zero, Vector3.zero); else GardenVisual.Item(item, i);
    // A rejected item throws here, before Items.Add, so it never appears in the dictionary or in
    // the spawn command.
    if (!ItemManager.Instance.AddItem(new CustomItem(item, false))) throw new Exception("Registration rejected");
    Items.Add(Ids[i], item); }

/// <summary>
/// Recover = true makes the material refundable when the built piece is deconstructed.
/// </summary>
private static RequirementConfig Req(string id, int amount) => new() { Item = id, Amount = amount, Recover = true };

/// <summary>
/// Clears the placement restrictions inherited from the cloned prefab, so the piece can go on wood,
/// floors, slopes or bare ground with no free-space check.
/// </summary>
private static void Free(Piece piece) { piece.m_groundOnly = false;
    piece.m_groundPiece = false;
    piece.m_notOnWood = false;
    piece.m_notOnFloor = false;
    piece.m_notOnTiltingSurface = false;
    piece.m_cultivatedGroundOnly = false;
    piece.m_spaceRequirement = 0;
    piece.m_noClipping = false; }

/// <summary>
/// Builds the salt pan from the oven prefab, using visual index 6 and processing set up through
/// Processing.Configure.
/// </summary>
private static void PiecePan()
{ var item = PrefabManager.Instance.CreateClonedPrefab("RNR_SaltPan", "piece_oven");
    Free(item.GetComponent<Piece>());
    GardenVisual.Piece(item, 6);
    Processing.Configure(item, false, "Clay Salt Pan", true);
    // An empty child tagged "snappoint" at the piece's origin gives it a single snap point.
    var snap = new GameObject("snap");
    snap.transform.SetParent(item.transform, false);
    snap.tag = "snappoint";
    var icon = Icon("SaltPan", PrefabManager.Instance.GetPrefab("Stone").GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0]);
    var requirements = new[] { Req("Stone", 20), Req("RNR_Clay", 1) };
    if (!PieceManager.Instance.AddPiece(new CustomPiece(item, true, new PieceConfig { Name = "Clay Salt Pan", CraftingStation = "piece_workbench", Description = Tr.T("Boils stone down to Kaolin. Put stones in from the top and burn any wood below. Four stones make one Kaolin, which drops in front of the pan."), PieceTable = "Hammer", Category = "R&R", Icon = icon, Requirements = requirements }))) throw new Exception("Piece registration rejected");
    Pieces++;
}

/// <summary>
/// Builds the screw press as a station extension cloned from the mortar and pestle.
/// </summary>
private static void PiecePress() {
    var item = PrefabManager.Instance.CreateClonedPrefab("RNR_ScrewPress", "cauldron_ext5_mortarandpestle");
    PlantModels.HideOriginal(item);
    GardenVisual.Piece(item, 7); var bench = PrefabManager.Instance.GetPrefab("piece_preptable").GetComponent<CraftingStation>();
    // The extension and the piece both point at the Food Preparation Table. The press therefore
    // attaches to that table and is built near it instead of the cauldron.
    item.GetComponent<StationExtension>().m_craftingStation = bench;
    item.GetComponent<Piece>().m_craftingStation = bench;
    var icon = Icon("ScrewPress", PrefabManager.Instance.GetPrefab("Stone").GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0]);
    var requirements = new[] { Req("FineWood", 10), Req("BronzeNails", 5), Req("Stone", 5), Req("RNR_PressCrank", 1) };
    if (!PieceManager.Instance.AddPiece(new CustomPiece(item, true, new PieceConfig { Name = "Screw Press", Description = Tr.T("An addition to the Food Preparation Table. Unlocks pressing Sunflower Oil from Sunflower Heads and Fish Bile from fish and serpent meat."), PieceTable = "Hammer", Category = "R&R", Icon = icon, Requirements = requirements })))
        throw new Exception("Piece registration rejected");
    // The press recipes are added only here. If registration throws above, no oil or bile recipes
    // exist.
    Pieces++; Recipes();
}

/// <summary>
/// Adds the oil recipe (one head gives one oil) and groups the fish by how much bile each yields.
/// Potions.BileYield is given the localized fish name. Fish whose prefab is absent are skipped.
/// </summary>
private static void Recipes() { AddPrepRecipe("RNR_Recipe_SunflowerOil", "RNR_SunflowerOil", 1, "RNR_SunflowerHead", 1);
    var fish = new SortedDictionary<int, List<string>>();
    foreach (var id in new[] { "Fish1", "Fish2", "Fish3", "Fish4_cave", "Fish5", "Fish6", "Fish7", "Fish8", "Fish9", "Fish10", "Fish11", "Fish12" }) { 
        var fishPrefab = PrefabManager.Instance.GetPrefab(id);
        if (fishPrefab) {
            var name = fishPrefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
            var loc = Localization.instance.Localize(name);
            var yield = Potions.BileYield(loc);
            Plugin.Instance.LogInfo("R&R fish bile: " + id + " (" + loc + ") -> " + yield);
            // Fish with the same yield share one list. For example, if Fish1 and Fish2 yield 2 and
            // Fish3 yields 3, the groups become {2: [Fish1, Fish2], 3: [Fish3]}.
            if (!fish.TryGetValue(yield, out var l)) fish[yield] = l = new();
            l.Add(id);
        } 
    }
    // Both serpent meats go into the yield-5 group, which is created if no fish produced it.
    foreach (var id in new[] { "SerpentMeat", "BoneMawSerpentMeat" }) { if (!fish.TryGetValue(5, out var l)) fish[5] = l = new(); l.Add(id); }
    // One recipe is added per yield. The yield is part of the recipe name, so every name is
    // unique, and one unit of any listed material makes that many bile. SortedDictionary adds the
    // recipes in ascending yield order.
    foreach (var pair in fish) AddPrepRecipe("RNR_Recipe_FishBile_x" + pair.Key, "RNR_FishBile", pair.Key, pair.Value.ToArray(), 1); }

/// <summary>
/// Builds the drying rack (4) or the smokehouse (5) from the oven prefab. The ids and names arrays
/// must stay index-aligned with the copies in Piece.
/// </summary>
private static void PieceOven(int i) {
    var smokehouse = i == 5;
    var ids = new[] { "MosquitoTrap", "RosemaryPlanter", "FlytrapPlanter", "OysterWall", "DryingRack", "Smokehouse" };
    var names = new[] { "Mosquito Trap", "Rosemary Planter", "Potted Flytrap", "Oyster Mushroom Wall Planter", "Wicker Drying Rack", "Clay Smokehouse" };
    var item = PrefabManager.Instance.CreateClonedPrefab("RNR_" + ids[i], "piece_oven");
    var piece = item.GetComponent<Piece>();
    piece.m_groundOnly = false;
    piece.m_groundPiece = false;
    piece.m_notOnWood = false;
    piece.m_notOnFloor = false;
    piece.m_notOnTiltingSurface = false;
    piece.m_cultivatedGroundOnly = false;
    piece.m_spaceRequirement = 0;
    piece.m_noClipping = false;
    GardenVisual.Piece(item, i);
    Processing.Configure(item, smokehouse, names[i], false);
    var snap = new GameObject("snap");
    snap.transform.SetParent(item.transform, false);
    snap.tag = "snappoint";
    // The smokehouse is mostly stone and the rack mostly wood. Both need one clay.
    var requirements = smokehouse ? new[] { Req("Stone", 20), Req("Wood", 5), Req("RoundLog", 10), Req("RNR_Clay", 1) } : new[] { Req("Wood", 20), Req("RoundLog", 5), Req("Stone", 5), Req("RNR_Clay", 1) };
    var icon = Icon(ids[i], PrefabManager.Instance.GetPrefab("Stone").GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0]);
    var info = smokehouse ? Tr.T("Smokes food over a wood fire. Load up to 12 foods; one is finished every game day and uses 4 wood. The wood you burn sets the quality of the food.") : Tr.T("Dries food over a wood fire. Load up to 12 foods; one is finished every game day and uses 4 wood. The wood you burn sets the quality of the food.");
    if (!PieceManager.Instance.AddPiece(new CustomPiece(item, true, new PieceConfig { Name = names[i], CraftingStation = "piece_workbench", Description = info, PieceTable = "Hammer", Category = "R&R", Icon = icon, Requirements = requirements })))
        throw new Exception("Piece registration rejected");
    Pieces++;
}

/// <summary>
/// Dispatches by index. Indexes 4–7 have their own builders, and 0–3 continue below as beehive
/// clones.
/// </summary>
private static void Piece(int i) {
    if (i == 4 || i == 5) {
        PieceOven(i);
        return;
    }
    if (i == 6) {
        PiecePan();
        return;
    }
    if (i == 7) {
        PiecePress();
        return;
    }
    var ids = new[] { "MosquitoTrap", "RosemaryPlanter", "FlytrapPlanter", "OysterWall", "DryingRack", "Smokehouse" };
    var names = new[] { "Mosquito Trap", "Rosemary Planter", "Potted Flytrap", "Oyster Mushroom Wall Planter", "Wicker Drying Rack", "Clay Smokehouse" };
    var item = PrefabManager.Instance.CreateClonedPrefab("RNR_" + ids[i], "piece_beehive");
    PlantModels.HideOriginal(item);
    // Planters 1 and 2 get stone hit and break effects, while the others get wood ones.
    StripHiveEffects(item, i == 1 || i == 2 || i == 5);
    var hive = item.GetComponent<Beehive>();
    var piece = item.GetComponent<Piece>();
    piece.m_groundOnly = false;
    piece.m_groundPiece = false;
    piece.m_notOnWood = false;
    piece.m_notOnFloor = false;
    piece.m_notOnTiltingSurface = false;
    piece.m_cultivatedGroundOnly = false;
    piece.m_spaceRequirement = 0;
    piece.m_noClipping = false;
    // Every inherited collider is disabled. Traps and planters (i < 4) then get one box collider
    // sized per index.
    foreach (var originalCollider in item.GetComponentsInChildren<Collider>(true))
        originalCollider.enabled = false;
    var size = i == 0 ? new Vector3(1, 2.5f, 1) : i == 1 ? new Vector3(2, .9f, 1) : i == 2 ? new Vector3(.9f, 1.25f, .9f) : i == 3 ? new Vector3(1.04f, 2, .86f) : i == 4 ? new Vector3(1.65f, 1.9f, 1.45f) : new Vector3(1.5f, 2, 1.7f);
    if (i < 4) {
        var collider = item.AddComponent<BoxCollider>();
        collider.size = size;
        // Centring the box at half its height puts its bottom on the ground. For example, the
        // rosemary planter (2, .9, 1) has its center at y .45 and spans y 0 to .9.
        collider.center = new Vector3(0, size.y / 2, 0);
    }
    // The returned variants are used by the pickable planters: element 0 is the trimmed model and
    // element 1 is the grown one.
    var variants = GardenVisual.Piece(item, i);
    var snap = new GameObject("snap");
    snap.transform.SetParent(item.transform, false);
    snap.tag = "snappoint";
    var requirements = i == 0 ? new[] { Req("RNR_MosquitoNet", 1), Req("FineWood", 4) }
        : i == 1 ? new[] { Req("Stone", 3), Req("RNR_RosemaryRoot", 1) }
        : i == 2 ? new[] { Req("Stone", 3), Req("RNR_LiveFlytrap", 1) }
        : i == 3 ? new[] { Req("RNR_OysterMycelium", 1) }
        : i == 4 ? new[] { Req("Wood", 30), Req("FineWood", 10), Req("Resin", 10) }
        : new[] { Req("Stone", 30), Req("RNR_Clay", 20), Req("Wood", 20) };
    // The mosquito trap and the flytrap keep the Beehive as a timed producer. They yield Needles
    // or the Fly item, with spacing read from config and clamped to at least 0.1.
    if (i == 0 || i == 2) {
        var producer = item.AddComponent<RnrInsectProducer>();
        producer.Flies = i == 2;
        producer.Radius = Math.Max(.1f, (i == 2 ? Plugin.Instance.FlytrapSpacing : Plugin.Instance.MosquitoSpacing).Value);
        var produced = i == 0 ? PrefabManager.Instance.GetPrefab("Needle") : Items["Fly"];
        hive.m_name = names[i];
        hive.m_honeyItem = produced.GetComponent<ItemDrop>();
        // 1200 seconds per unit is 20 minutes, and at most 4 units are held before collection.
        hive.m_secPerUnit = 1200;
        hive.m_maxHoney = 4;
        hive.m_effectOnlyInDaylight = false;
        hive.m_maxCover = 0;
        // Casting -1 sets every flag bit of the biome enum.
        hive.m_biome = (Heightmap.Biome)(-1);
        hive.m_extractText = "Collect";
        hive.m_checkText = "Check";
        hive.m_happyText = "";
        hive.m_sleepText = "";
        hive.m_areaText = "";
        hive.m_freespaceText = "";
        // The bee effect is swapped for an empty child object, so whatever the hive toggles shows
        // nothing.
        hive.m_beeEffect = new GameObject("Insects disabled");
        hive.m_beeEffect.transform.SetParent(item.transform, false);
        hive.m_spawnPoint = new GameObject("Output").transform;
        hive.m_spawnPoint.SetParent(item.transform, false);
        // Output appears 0.5 m up and 0.8 m in front of the piece.
        hive.m_spawnPoint.localPosition = new Vector3(0, .5f, .8f);
        hive.m_spawnEffect = new();
    } else {
        // The rosemary planter (1) and the oyster wall (3) drop the Beehive and become Pickables
        // giving 3 leaves or mushrooms per harvest. Their regrow time comes from config.
        UnityEngine.Object.DestroyImmediate(hive);
        var pickable = item.AddComponent<Pickable>();
        pickable.m_itemPrefab = Items[i == 1 ? "RosemaryLeaves" : "OysterMushroom"];
        pickable.m_amount = 3;
        pickable.m_overrideName = names[i];
        pickable.m_respawnTimeMinutes = i == 3 ? Plugin.Instance.OysterRegrowMinutes.Value : Plugin.Instance.RosemaryRegrowMinutes.Value;
        // Picking hides the grown model. Starting as picked, with zero initial respawn time, means
        // a new planter begins trimmed.
        pickable.m_hideWhenPicked = variants[1];
        pickable.m_defaultPicked = true;
        pickable.m_defaultEnabled = true;
        pickable.m_respawnTimeInitMin = 0;
        pickable.m_respawnTimeInitMax = 0;
        pickable.m_extraDrops = new();
        pickable.m_hoverOffset = .7f;
        item.AddComponent<RnrPickTuning>().Kind = i == 3 ? "oyster" : "rosemary";
        // RnrGardenStages shows the trimmed model whenever the grown one is hidden.
        var stages = item.AddComponent<RnrGardenStages>();
        stages.Trimmed = variants[0];
        stages.Grown = variants[1];
    }
    var icon = Icon(ids[i], PrefabManager.Instance.GetPrefab("Stone").GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0]);
    if (!PieceManager.Instance.AddPiece(new CustomPiece(item, true, new PieceConfig { Name = names[i], CraftingStation = "piece_workbench", Description = i == 0 ? Tr.T("Produces 1 Needle every 20 minutes, day and night. Mosquitoes do not fly in the rain. Keep traps at least 3 m apart.") : i == 1 ? Tr.T("Gives 3 rosemary leaves every 90 minutes.") : i == 2 ? Tr.T("Produces 1 Fly every 20 minutes, day and night. Flies do not fly in the rain. Keep planters at least 3 m apart.") : i == 4 ? Tr.T("Dries food over a wood fire. Load up to 12 foods; one is finished every game day. The wood you burn sets the quality.") : i == 5 ? Tr.T("Smokes food over a wood fire. Load up to 12 foods; one is finished every game day. The wood you burn sets the quality.") : Tr.T("Gives 3 oyster mushrooms every 45 minutes."), PieceTable = "Hammer", Category = "R&R", Icon = icon, Requirements = requirements })))
        throw new Exception("Piece registration rejected");
    Pieces++;
}

/// <summary>
/// Removes the beehive's audiovisual leftovers. These are any component that declares an
/// m_spawnOnDamage field, "BeeEffect" children, ZSFX objects, AudioSources, and particle systems
/// below the root.
/// </summary>
private static void StripHiveEffects(GameObject obj, bool stone) {
    foreach (var behaviour in obj.GetComponents<MonoBehaviour>()) { 
        if (behaviour && behaviour.GetType().GetField("m_spawnOnDamage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
            UnityEngine.Object.DestroyImmediate(behaviour);
    }
    // Comparing against obj.transform keeps the root object itself from being destroyed.
    foreach (var child in obj.GetComponentsInChildren<Transform>(true)) { 
        if (child && child != obj.transform && child.name == "BeeEffect") UnityEngine.Object.DestroyImmediate(child.gameObject);
    }
    foreach (var component in obj.GetComponentsInChildren<ZSFX>(true)) { 
        if (component) UnityEngine.Object.DestroyImmediate(component.gameObject);
    }
    // Types are matched by name string, so AudioSource and ParticleSystem are removed without
    // referencing their classes.
    foreach (var component in obj.GetComponentsInChildren<Component>(true)) { 
        if (component) { 
            var type = component.GetType().Name;
            if (type == "AudioSource")
                UnityEngine.Object.DestroyImmediate(component);
            else if (type == "ParticleSystem" && component.gameObject != obj)
                UnityEngine.Object.DestroyImmediate(component.gameObject);
        } 
    } 
    var hive = obj.GetComponent<Beehive>();
    if (hive) hive.m_spawnEffect = new();
    var wear = obj.GetComponent<WearNTear>();
    // Pieces without WearNTear keep their effects unchanged.
    if (!wear) {
        return;
    }
    // The hit, destroy and switch effects are borrowed from a stone wall or a wood beam. If that
    // prefab cannot be found, the effects are emptied instead.
    var pattern = PrefabManager.Instance.GetPrefab(stone ? "stone_wall_1x1" : "wood_beam");
    var patternWear = pattern ? pattern.GetComponent<WearNTear>() : null;
    if (patternWear) {
        wear.m_hitEffect = patternWear.m_hitEffect;
        wear.m_destroyedEffect = patternWear.m_destroyedEffect;
        wear.m_switchEffect = patternWear.m_switchEffect;
    } else {
        wear.m_hitEffect = new();
        wear.m_destroyedEffect = new();
        wear.m_switchEffect = new();
    }
}

/// <summary>
/// Prints registered pieces out of 8 and items out of Ids.Length.
/// </summary>
internal static void Status(Terminal terminal) => terminal.AddString("R&R garden: " + Pieces + "/8 pieces; " + Items.Count + "/" + Ids.Length + " items");
/// <summary>
/// Returns true when it handled the arguments, including usage and error messages, and false so
/// other handlers can try.
/// </summary>
internal static bool Command(string[] args, Terminal terminal) { 
    if (args.Length == 2 && args[0] == "garden" && args[1] == "nearby") { 
        RnrInsectProducer.Nearby(terminal);
        return true;
    }
    if (args.Length == 1 && args[0] == "garden") {
        Status(terminal);
        foreach (var pair in Items) terminal.AddString("RNR_" + pair.Key);
        return true;
    }
    if (args.Length < 2 || args[0] != "spawn" || args[1] != "garden") return false;
    var count = 1;
    // An optional third argument sets the stack size from 1 to 50. For example, "spawn garden 10"
    // spawns stacks of 10, while "spawn garden 0" or a fourth argument prints usage.
    if (args.Length > 3 || args.Length == 3 && (!int.TryParse(args[2], out count) || count < 1 || count > 50)) {
        terminal.AddString("rnr spawn garden [1–50]");
        return true;
    }
    var player = Player.m_localPlayer;
    if (!player || !ZNetScene.instance) {
        terminal.AddString("Enter a world first.");
        return true;
    }
    // Stacks are placed 2 m ahead and 1 m up, spread sideways by n * .4 - 1.4. The first lands at
    // -1.4 m, the second at -1.0 m, and so on. n advances only for prefabs actually found.
    var n = 0;
    foreach (var pair in Items) { 
        var prefab = ZNetScene.instance.GetPrefab("RNR_" + pair.Key);
        if (prefab)
            UnityEngine.Object.Instantiate(prefab, player.transform.position + player.transform.forward * 2 + player.transform.right * (n++ * .4f - 1.4f) + Vector3.up, Quaternion.identity).GetComponent<ItemDrop>().SetStack(count);
    }
    Status(terminal);
    return true;
}

/// <summary>
/// A single-material overload that wraps the material in a one-element array.
/// </summary>
internal static void AddPrepRecipe(string name, string item, int amount, string material, int count) => AddPrepRecipe(name, item, amount, new[] { material }, count);
/// <summary>
/// Recipes are made at a Food Preparation Table of level 2 or higher. With more than one material,
/// any single one is enough. A rejection or exception is only logged, so one bad recipe does not
/// stop the others.
/// </summary>
internal static void AddPrepRecipe(string name, string item, int amount, string[] materials, int count) { try { var recipe = new RecipeConfig { Name = name, Item = item, Amount = amount, CraftingStation = "piece_preptable", MinStationLevel = 2, RequireOnlyOneIngredient = materials.Length > 1, Requirements = materials.Select(m => new RequirementConfig { Item = m, Amount = count }).ToArray() }; if (!ItemManager.Instance.AddRecipe(new CustomRecipe(recipe))) Plugin.Instance.LogInfo("R&R recipe rejected: " + name); } catch (Exception exception) { Plugin.Instance.LogInfo("R&R recipe " + name + ": " + exception.Message); } }
}
/// <summary>
/// Mirrors the grown model every frame: the trimmed model is active exactly when the grown one is
/// not. It does nothing until both references are set.
/// </summary>
public sealed class RnrGardenStages : MonoBehaviour { public GameObject? Trimmed;
    public GameObject? Grown;

    private void Update() { if (Trimmed && Grown) Trimmed.SetActive(!Grown.activeSelf);
    } }
