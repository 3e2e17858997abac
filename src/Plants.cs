/*
 * Registers plant items, growable crops and their mature pickables with the game through the
 * Jotunn managers, and animates plant meshes in the wind. Register first clones native carrot
 * items for each catalog entry into Items. It then calls RegisterCrop for each row, which needs
 * those items and fails if they are missing. Each crop gets an RnrPlantVisuals whose stage objects
 * PlantStagePatch writes into the Plant's private visual fields, once at registration and again on
 * every Plant.Start. Console commands list the registered items and spawn them near the local
 * player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RootsAndRemedies.Foods;

/// <summary>
/// Sways child meshes by rewriting their vertex positions, throttled to at most one update every
/// 0.05 seconds.
/// </summary>
public sealed class RnrPlantWind : MonoBehaviour {
  /// <summary>
  /// One entry per child MeshFilter; each entry owns its own mesh copy, which OnDestroy frees.
  /// </summary>
  private readonly List<MovingMesh> moving = [];
  /// <summary>
  /// Earliest Time.time at which Update may next rewrite vertices.
  /// </summary>
  private float next;
  /// <summary>
  /// Derived from world position so neighbouring plants sway out of step; a plant at x=10, z=0 gets
  /// phase 7.3.
  /// </summary>
  private float phase;
  void Start() {
    phase = transform.position.x * .73f + transform.position.z * .91f;
    foreach (MeshFilter filter in GetComponentsInChildren<MeshFilter>(true)) {
      // Vertices are edited on a private copy, so other objects using the same shared mesh are not
      // deformed.
      Mesh copy = Instantiate(filter.sharedMesh);
      copy.MarkDynamic();
      filter.sharedMesh = copy;
      // Top is the highest rest vertex, floored at 0.1 so the later division by Top never uses
      // zero or a tiny value.
      moving.Add(new MovingMesh { Mesh = copy, Rest = copy.vertices, Moving = new Vector3[copy.vertexCount], Flowers = filter.gameObject.name == "Flowers", Top = Mathf.Max(.1f, copy.bounds.max.y) });
      // Bounds are set to a fixed box centred at y=1.25 and sized 4 by 3.5 by 4, so displaced
      // vertices stay inside the culling bounds without recalculating them each update.
      copy.bounds = new(new(0, 1.25f, 0), new(4, 3.5f, 4));
    }
  }
  void Update() {
    if (Time.time < next) return;
    next = Time.time + .05f;
    // With no EnvMan instance, wind is zero and only the calm-air motion below applies.
    Vector3 wind = EnvMan.instance ? EnvMan.instance.GetWindForce() : Vector3.zero;
    Vector3 local = transform.InverseTransformDirection(wind);
    // Vertical wind is dropped so plants lean only sideways.
    local.y = 0;
    // Gust oscillates between 0.3 and 1.0, offset per plant by phase.
    float gust = .65f + .35f * Mathf.Sin(Time.time * 1.1f + phase);
    foreach (MovingMesh item in moving) {
      // Flower meshes and tall meshes (Top above 1.5) bend along the wind with a sideways wobble.
      // Other meshes only get a simple push.
      if (item.Flowers || item.Top > 1.5f) {
        // When wind is effectively zero (squared length 0.0001 or less), a fixed local x direction
        // keeps the sway going.
        Vector3 direction = local.sqrMagnitude > .0001f ? local.normalized : Vector3.right;
        Vector3 lateral = Vector3.Cross(Vector3.up, direction);
        // Speed is floored at 0.3, so these meshes still move in calm air.
        float speed = Mathf.Max(local.magnitude, .3f);
        float amount = item.Flowers ? .12f : .11f;
        float frequency = item.Flowers ? 2 : .6f;
        for (int index = 0; index < item.Rest.Length; index++) {
          Vector3 rest = item.Rest[index];
          // Height is normalised by Top and squared, so the base stays put. A vertex at half of
          // Top moves by a factor of 0.25.
          float height = Mathf.Clamp01(rest.y / item.Top);
          height *= height;
          float seed = phase + rest.x * frequency + rest.z * frequency;
          // The along-wind factor ranges from 0.1 to 1.0 times speed, and the lateral term ranges
          // over ±0.3. The seed varies both by vertex position.
          Vector3 motion = direction * (speed * (.55f + .45f * Mathf.Sin(Time.time * 1.7f + seed))) + lateral * (.3f * Mathf.Sin(Time.time * 1.1f + seed * 1.3f));
          // Scaling by Top makes taller meshes bend further in absolute units.
          item.Moving[index] = rest + motion * (amount * item.Top * height);
        }
        item.Mesh.vertices = item.Moving;
        continue;
      }
      for (int index = 0; index < item.Rest.Length; index++) {
        Vector3 rest = item.Rest[index];
        // Here the raw rest height is clamped to 0..1 rather than divided by Top, so every vertex
        // at or above y=1 gets the full push.
        float scale = Mathf.Clamp01(rest.y);
        scale *= scale;
        // Example: with local wind of length 2, rest.y of 1, gust 1 and a sine of 1, the offset is
        // 0.2 along the wind.
        Vector3 offset = local * (.1f * scale * gust * (.75f + .25f * Mathf.Sin(Time.time * 2.3f + phase + rest.y * 2)));
        item.Moving[index] = rest + offset;
      }
      item.Mesh.vertices = item.Moving;
    }
  }
  /// <summary>
  /// Frees the per-instance mesh copies made in Start.
  /// </summary>
  void OnDestroy() {
    foreach (MovingMesh item in moving)
      if (item.Mesh) Destroy(item.Mesh);
  }
  sealed class MovingMesh {
    public Mesh Mesh;
    public Vector3[] Rest;
    public Vector3[] Moving;
    public bool Flowers;
    public float Top;
  }
}

/// <summary>
/// Holds the four stage visuals built in RegisterCrop; PlantStagePatch.Bind copies them into the
/// Plant.
/// </summary>
public sealed class RnrPlantVisuals : MonoBehaviour {
  public GameObject Young, YoungUnhealthy, Middle, MiddleUnhealthy;
}

static class Plants {
  /// <summary>
  /// Keyed by prefab name. A duplicate name makes Add throw, and that entry is reported through the
  /// error callback.
  /// </summary>
  internal static readonly Dictionary<string, GameObject> Items = new();
  /// <summary>
  /// Counts crops added as Cultivator pieces; Status reports it against the catalog row count.
  /// </summary>
  internal static int Pieces;
  /// <summary>
  /// Failures are passed to the callback instead of thrown, and each entry is in its own try, so
  /// one bad entry does not stop the rest.
  /// </summary>
  internal static void Register(Action<string> error) {
    foreach (PlantItem item in PlantCatalog.Items) {
      try {
        GameObject source = PrefabManager.Instance.GetPrefab(item.Seed ? "CarrotSeeds" : "Carrot"); if (!source) throw new("Missing native crop item");
        GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(item.Prefab, source);
        ItemDrop drop = prefab.GetComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = new();
        // Copies every instance field of the native shared data into a fresh object, so the edits
        // below do not change the native carrot item. Reference-typed fields still point to the
        // same objects as the native item.
        foreach (FieldInfo field in typeof(ItemDrop.ItemData.SharedData).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) field.SetValue(shared, field.GetValue(source.GetComponent<ItemDrop>().m_itemData.m_shared));
        drop.m_itemData = new() { m_shared = shared, m_dropPrefab = prefab };
        shared.m_name = item.Name;
        // A seed describes its crop by removing the " Seeds" suffix from its name, so "X Seeds"
        // yields "X".
        shared.m_description = item.Seed ? Tr.F("Plant to grow {0}.", Tr.T(item.Name.Replace(" Seeds", ""))) : PlantCatalog.Description(item.Id);
        shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
        // Zeroing the food values leaves the item as a plain material.
        shared.m_food = 0; shared.m_foodStamina = 0; shared.m_foodEitr = 0; shared.m_foodBurnTime = 0;
        shared.m_maxStackSize = item.Seed ? 100 : 50; shared.m_weight = .1f; shared.m_buildPieces = null; shared.m_appendToolTip = null;
        // The first native icon is passed to PlantModels.Icon.
        shared.m_icons = [PlantModels.Icon(item.Model, shared.m_icons.FirstOrDefault())];
        PlantModels.HideOriginal(prefab);
        GameObject visual = PlantModels.Visual(prefab, item.Model, item.Seed ? .38f : .6f);
        visual.transform.localPosition = new(0,.02f,0);
        if (!ItemManager.Instance.AddItem(new CustomItem(prefab, false))) throw new("Item registration failed");
        Items.Add(item.Prefab, prefab);
      } catch (Exception exception) { error(item.Id + ": " + exception); }
    }
    // Catalog rows become Cultivator pieces.
    foreach (int row in PlantCatalog.Rows) { try { RegisterCrop(row, true); } catch (Exception exception) { error("Crop " + row + ": " + exception); } }
    // Rows 5 and 7 are registered again as prefabs only, with no build menu entry.
    foreach (int row in new[] { 5, 7 }) { try { RegisterCrop(row, false); } catch (Exception exception) { error("Legacy crop " + row + ": " + exception); } }
    // Each pair clones the second item under the first item's name. The clone reuses the target's
    // shared data and drops as the target prefab.
    foreach (string[] alias in new[] { new[] { "RNR_FoxgloveCutting", "RNR_FoxgloveFlowers" }, new[] { "RNR_LavenderCutting", "RNR_LavenderFlowers" } }) {
      try {
        GameObject source = Items[alias[1]];
        GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(alias[0], source);
        prefab.GetComponent<ItemDrop>().m_itemData = new() { m_shared = source.GetComponent<ItemDrop>().m_itemData.m_shared, m_dropPrefab = source };
        ItemManager.Instance.AddItem(new CustomItem(prefab, false));
      } catch (Exception exception) { error("Legacy cutting: " + exception); }
    }
  }
  /// <summary>
  /// Builds the mature pickable first, because the growing plant's m_grownPrefabs must reference
  /// it.
  /// </summary>
  static void RegisterCrop(int row, bool menu) {
    // Rows 7 and 5 reuse models 6 and 4. Each model owns four visual slots: model*4 is young, +1
    // is middle and +2 is mature.
    int model = row == 7 ? 6 : row == 5 ? 4 : row;
    PlantItem input = PlantCatalog.Items[PlantCatalog.Input(row)], output = PlantCatalog.Items[PlantCatalog.Output(row)];
    if (!Items.ContainsKey(input.Prefab) || !Items.ContainsKey(output.Prefab)) throw new("Missing planting/harvest item");
    // Bushes are cloned from BlueberryBush and other crops from Pickable_Carrot.
    GameObject pickable = PrefabManager.Instance.CreateClonedPrefab(PlantCatalog.CropPrefab(row) + "_Mature", PlantCatalog.Bush(row) ? "BlueberryBush" : "Pickable_Carrot");
    PlantModels.HideOriginal(pickable);
    GameObject visual = PlantModels.Visual(pickable, model * 4 + 2, 0, false);
    Pickable component = pickable.GetComponent<Pickable>();
    // Uses the catalog height for the capsule, with the radius capped inside ResizeColliders.
    ResizeColliders(pickable, PlantCatalog.Heights[row], PlantCatalog.ColliderRadius(row));
    if (PlantCatalog.Bush(row)) WalkThrough(pickable);
    // Bushes give the configured flower count per pick. Other crops give the catalog yield.
    component.m_itemPrefab = Items[output.Prefab]; component.m_amount = PlantCatalog.Bush(row) ? Plugin.Instance.FlowersPerPick.Value : PlantCatalog.Yield(row); component.m_overrideName = PlantCatalog.PlantNames[model];
    // Bushes respawn after the configured minutes and hide only their Flowers child while picked,
    // so the bush itself stays. Other crops have a respawn time of 0 and hide nothing.
    component.m_respawnTimeMinutes = PlantCatalog.Bush(row) ? Plugin.Instance.FlowerRegrowMinutes.Value : 0; component.m_hideWhenPicked = PlantCatalog.Bush(row) ? visual.transform.Find("Flowers").gameObject : null;
    if (PlantCatalog.Bush(row)) pickable.AddComponent<RnrPickTuning>().Kind = "flower";
    component.m_defaultPicked = false; component.m_defaultEnabled = true; component.m_respawnTimeInitMin = 0; component.m_respawnTimeInitMax = 0; component.m_extraDrops = new(); component.m_hoverOffset = PlantCatalog.Heights[row] * .65f;
    // Removes the native drops-on-destroy. Non-bush crops also lose their Destructible.
    foreach (DropOnDestroyed drop in pickable.GetComponents<DropOnDestroyed>()) UnityEngine.Object.DestroyImmediate(drop);
    if (!PlantCatalog.Bush(row)) foreach (Destructible destructible in pickable.GetComponents<Destructible>()) UnityEngine.Object.DestroyImmediate(destructible);
    PrefabManager.Instance.AddPrefab(new CustomPrefab(pickable, false));
    GameObject plant = PrefabManager.Instance.CreateClonedPrefab(PlantCatalog.CropPrefab(row), "sapling_carrot");
    PlantModels.HideOriginal(plant);
    // Setting the maximum equal to the minimum gives each crop a fixed grow time.
    Plant crop = plant.GetComponent<Plant>(); crop.m_name = PlantCatalog.PlantNames[model]; crop.m_growTime = PlantCatalog.GrowSeconds(row); crop.m_growTimeMax = crop.m_growTime;
    crop.m_grownPrefabs = [pickable]; crop.m_minScale = 1; crop.m_maxScale = 1; crop.m_growRadius = PlantCatalog.Radius(row); crop.m_needCultivatedGround = true; crop.m_biome = Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains; crop.m_destroyIfCantGrow = false;
    RnrPlantVisuals links = plant.AddComponent<RnrPlantVisuals>();
    links.Young = PlantModels.Visual(plant, model * 4, 0);
    links.Middle = PlantModels.Visual(plant, model * 4 + 1, 0);
    links.YoungUnhealthy = PlantModels.Visual(plant, model * 4, 0, true);
    links.MiddleUnhealthy = PlantModels.Visual(plant, model * 4 + 1, 0, true);
    // Only the healthy young visual starts active.
    links.Middle.SetActive(false); links.YoungUnhealthy.SetActive(false); links.MiddleUnhealthy.SetActive(false);
    // Binding on the prefab covers the template. The Plant.Start postfix binds again for each
    // spawned instance.
    PlantStagePatch.Bind(crop, links);
    if (PlantCatalog.Bush(row)) WalkThrough(plant);
    Sprite icon = PlantModels.Icon(model * 4 + 2, Items[output.Prefab].GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0]);
    Piece piece = plant.GetComponent<Piece>(); piece.m_spaceRequirement = PlantCatalog.Radius(row); piece.m_cultivatedGroundOnly = true;
    // Crops without a menu entry are registered only as prefabs, so they can still be spawned by
    // name.
    if (!menu) { PrefabManager.Instance.AddPrefab(new CustomPrefab(plant, false)); return; }
    // Regrow hours use the format "0.#", so 90 minutes shows as "1.5". Planting costs the catalog
    // amount of the input item, which is recovered when the piece is removed.
    PieceConfig config = new() { Name = PlantCatalog.PlantNames[model], Description = PlantCatalog.Bush(row) ? Tr.F("Permanent flowering bush. Plant with 3 flowers. First growth: 75 minutes. Pick {0} flowers; the bush stays and the flowers regrow in {1} hours.", Plugin.Instance.FlowersPerPick.Value, (Plugin.Instance.FlowerRegrowMinutes.Value / 60f).ToString("0.#")) : Tr.F("Three growth stages. Harvest: {0} {1}. Growth: 40 minutes.", PlantCatalog.Yield(row), Tr.T(output.Name)), PieceTable = "Cultivator", Category = "R&R", Icon = icon, Requirements = [new() { Item = input.Prefab, Amount = PlantCatalog.Cost(row), Recover = true }] };
    if (!PieceManager.Instance.AddPiece(new CustomPiece(plant, true, config))) throw new("Cultivator recipe registration failed");
    Pieces++;
  }
  /// <summary>
  /// Makes an object destructible with 20 health and no tool tier, borrows Bush01's hit and destroy
  /// effects when that prefab exists, and drops one stack of 1–2 Wood.
  /// </summary>
  static void DropWood(GameObject obj) {
    GameObject wood = PrefabManager.Instance.GetPrefab("Wood"); if (!wood) throw new("Missing Wood");
    Destructible destructible = obj.GetComponent<Destructible>(); if (!destructible) destructible = obj.AddComponent<Destructible>(); destructible.m_health = 20; destructible.m_minToolTier = 0; destructible.m_destructibleType = DestructibleType.Default;
    GameObject bush = PrefabManager.Instance.GetPrefab("Bush01"); Destructible source = bush ? bush.GetComponent<Destructible>() : null;
    if (source) { destructible.m_destroyedEffect = source.m_destroyedEffect; destructible.m_hitEffect = source.m_hitEffect; }
    DropOnDestroyed drop = obj.GetComponent<DropOnDestroyed>(); if (!drop) drop = obj.AddComponent<DropOnDestroyed>(); drop.m_dropWhenDestroyed = new() { m_dropMin = 1, m_dropMax = 1, m_dropChance = 1, m_oneOfEach = false, m_drops = [new() { m_item = wood, m_stackMin = 1, m_stackMax = 2, m_weight = 1 }] };
  }
  /// <summary>
  /// Returns without change if the layer is not defined; otherwise it moves the object and all its
  /// children onto the non-solid piece layer.
  /// </summary>
  static void WalkThrough(GameObject obj) {
    int layer = LayerMask.NameToLayer("piece_nonsolid"); if (layer < 0) return;
    foreach (Transform transform in obj.GetComponentsInChildren<Transform>(true)) transform.gameObject.layer = layer;
  }
  /// <summary>
  /// Disables every existing collider and adds one upright capsule (direction 1 is the Y axis) with
  /// its radius capped at 0.35.
  /// </summary>
  static void ResizeColliders(GameObject obj, float height, float radius) {
    foreach (Collider collider in obj.GetComponentsInChildren<Collider>(true)) collider.enabled = false;
    CapsuleCollider collision = obj.AddComponent<CapsuleCollider>(); collision.direction = 1; collision.center = new(0, height * .5f, 0); collision.height = height; collision.radius = Math.Min(radius, .35f);
  }
  /// <summary>
  /// Returns true when the arguments were handled, including usage errors, and false to leave them
  /// to other handlers.
  /// </summary>
  internal static bool Command(string[] args, Terminal terminal) {
    if (args.Length == 1 && args[0].Equals("plants", StringComparison.OrdinalIgnoreCase)) { Status(terminal); foreach (PlantItem item in PlantCatalog.Items) terminal.AddString(item.Prefab + " — " + item.Name); return true; }
    if (args.Length < 2 || !args[0].Equals("spawn", StringComparison.OrdinalIgnoreCase)) return false;
    string category = args[1].ToLowerInvariant();
    if (!new[] { "seeds", "seed", "harvest", "fruits", "fruit", "flowers", "plants" }.Contains(category)) return false;
    int stack = 1;
    // More than three arguments, a count that does not parse, or a count outside 1–50 prints the
    // usage line.
    if (args.Length > 3 || (args.Length == 3 && (!int.TryParse(args[2], out stack) || stack is < 1 or > 50))) { terminal.AddString("rnr spawn seeds|harvest|plants [1–50]"); return true; }
    Player player = Player.m_localPlayer; if (!player || !ZNetScene.instance) { terminal.AddString("Enter a world first."); return true; }
    // "plants" selects every item; "seeds" and "seed" select seed items; "harvest", "fruits",
    // "fruit" and "flowers" select non-seed items.
    IEnumerable<PlantItem> selected = PlantCatalog.Items.Where(item => category == "plants" || ((category == "seeds" || category == "seed") == item.Seed));
    int spawned = 0;
    foreach (PlantItem item in selected) {
      GameObject prefab = ZNetScene.instance.GetPrefab(item.Prefab); if (!prefab) { terminal.AddString("Missing: " + item.Prefab); continue; }
      // Items are spread 0.45 apart sideways, starting 1 unit to the player's left: the third
      // lands at -0.1.
      ItemDrop drop = UnityEngine.Object.Instantiate(prefab, player.transform.position + player.transform.forward * 2 + player.transform.right * (spawned * .45f - 1) + Vector3.up * .5f, Quaternion.identity).GetComponent<ItemDrop>();
      // The non-public Save is invoked by reflection so the changed stack count is stored with the
      // dropped item.
      drop.m_itemData.m_stack = stack; AccessTools.Method(typeof(ItemDrop), "Save").Invoke(drop, null); spawned++;
    }
    terminal.AddString("R&R plant items spawned: " + spawned); return true;
  }
  internal static void Status(Terminal terminal) => terminal.AddString("R&R plants: " + Pieces + "/" + PlantCatalog.Rows.Length + "; items: " + Items.Count + "/" + PlantCatalog.Items.Length);
}

[HarmonyPatch(typeof(Plant), "Start")]
static class PlantStagePatch {
  /// <summary>
  /// Runs after each Plant.Start. Plants without RnrPlantVisuals are left unchanged.
  /// </summary>
  static void Postfix(Plant __instance) {
    RnrPlantVisuals links = __instance.GetComponent<RnrPlantVisuals>(); if (!links) return;
    Bind(__instance, links);
  }
  /// <summary>
  /// Writes the four private visual fields through reflection: young visuals become the healthy and
  /// unhealthy forms, and middle visuals become the grown forms.
  /// </summary>
  internal static void Bind(Plant plant, RnrPlantVisuals links) {
    AccessTools.Field(typeof(Plant), "m_healthy").SetValue(plant, links.Young);
    AccessTools.Field(typeof(Plant), "m_unhealthy").SetValue(plant, links.YoungUnhealthy);
    AccessTools.Field(typeof(Plant), "m_healthyGrown").SetValue(plant, links.Middle);
    AccessTools.Field(typeof(Plant), "m_unhealthyGrown").SetValue(plant, links.MiddleUnhealthy);
  }
}
