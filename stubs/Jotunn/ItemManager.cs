// Stand-in for the Jotunn library's item registry (Jotunn.Managers.ItemManager: items, recipes, status effects).
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers;

public class ItemManager
{
    private static ItemManager instance;
    // Kept for every ObjectDB: the menu's and each world's.
    private readonly List<GameObject> items = new();
    private readonly List<Recipe> recipes = new();
    private readonly List<StatusEffect> effects = new();

    public static ItemManager Instance => instance ??= new ItemManager();

    public static event Action OnItemsRegisteredFejd;
    public static event Action OnItemsRegistered;

    internal static Action ItemsRegisteredFejd => OnItemsRegisteredFejd;
    internal static Action ItemsRegistered => OnItemsRegistered;

    public bool AddItem(CustomItem customItem)
    {
        var prefab = customItem?.ItemPrefab;
        if (!prefab || !prefab.GetComponent<ItemDrop>()) { Main.Log.LogError("AddItem: the prefab is missing or has no ItemDrop"); return false; }
        if (items.Exists(item => item && item.name == prefab.name)) { Main.Log.LogWarning($"AddItem: {prefab.name} was already added"); return false; }
        if (!PrefabManager.Instance.Register(prefab)) { return false; }
        RegisterItemInObjectDB(prefab);
        items.Add(prefab);
        return true;
    }

    // The game's ObjectDB woke: the kept items, recipes and status effects go into it.
    internal void RegisterInObjectDB()
    {
        foreach (var item in items) { RegisterItemInObjectDB(item); }
        ObjectDB.instance.m_recipes.AddRange(recipes.Where(recipe => !ObjectDB.instance.m_recipes.Contains(recipe)));
        ObjectDB.instance.m_StatusEffects.AddRange(effects.Where(effect => !ObjectDB.instance.m_StatusEffects.Contains(effect)));
    }

    // Into ObjectDB's item list and its name index, so GetItemPrefab(name) finds it.
    public void RegisterItemInObjectDB(GameObject prefab)
    {
        var database = ObjectDB.instance;
        if (!database || !prefab) { return; }
        var known = database.GetItemPrefab(prefab.name);
        if (known && known != prefab)
        {
            Main.Log.LogWarning($"{prefab.name} not put in ObjectDB: it already has an item of that name");
            return;
        }
        if (!database.m_items.Contains(prefab)) { database.m_items.Add(prefab); }
        database.UpdateRegisters();
    }

    public bool AddRecipe(CustomRecipe customRecipe)
    {
        var config = customRecipe?.Config;
        if (config == null) { Main.Log.LogWarning("AddRecipe: no recipe"); return false; }
        var name = config.Name;
        // Unlike Jotunn, which builds recipes with mock references and resolves them when ObjectDB
        // loads, this stub looks up the item, the crafting station and each requirement at once,
        // so a recipe that names an item added later fails here and returns false.
        var item = PrefabManager.Instance.Drop(config.Item);
        if (!item) { Main.Log.LogError($"Recipe {name}: no item {config.Item}"); return false; }
        if (recipes.Any(r => r && r.name == name)) { Main.Log.LogWarning($"Recipe {name} was already added"); return false; }
        if (!PrefabManager.Instance.Station(config.CraftingStation, out var station)) { Main.Log.LogError($"Recipe {name}: no crafting station {config.CraftingStation}"); return false; }
        var resources = Requirements(config.Requirements, "Recipe " + name);
        if (resources == null) { return false; }
        var recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = name;
        recipe.m_item = item;
        recipe.m_amount = config.Amount;
        recipe.m_craftingStation = station;
        recipe.m_minStationLevel = config.MinStationLevel;
        recipe.m_requireOnlyOneIngredient = config.RequireOnlyOneIngredient;
        recipe.m_resources = resources;
        recipes.Add(recipe);
        if (ObjectDB.instance) { ObjectDB.instance.m_recipes.Add(recipe); }
        return true;
    }

    public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
    {
        var effect = customStatusEffect?.StatusEffect;
        if (!effect) { Main.Log.LogWarning("AddStatusEffect: no effect"); return false; }
        if (effects.Any(e => e && e.name == effect.name)) { Main.Log.LogWarning($"Status effect {effect.name} was already added"); return false; }
        effects.Add(effect);
        if (ObjectDB.instance) { ObjectDB.instance.m_StatusEffects.Add(effect); }
        return true;
    }

    // Each requirement's item must exist; null (logged) when one does not.
    internal static Piece.Requirement[] Requirements(RequirementConfig[] configs, string owner)
    {
        var resources = new List<Piece.Requirement>();
        foreach (var config in configs ?? Array.Empty<RequirementConfig>())
        {
            var item = PrefabManager.Instance.Drop(config?.Item);
            if (!item) { Main.Log.LogError($"{owner}: no requirement item {config?.Item}"); return null; }
            resources.Add(new Piece.Requirement { m_resItem = item, m_amount = config.Amount, m_recover = config.Recover });
        }
        return resources.ToArray();
    }
}
