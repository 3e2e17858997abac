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
    private readonly HashSet<string> items = new();

    public static ItemManager Instance => instance ??= new ItemManager();

    public static event Action OnItemsRegisteredFejd;
    public static event Action OnItemsRegistered;

    internal static Action ItemsRegisteredFejd => OnItemsRegisteredFejd;
    internal static Action ItemsRegistered => OnItemsRegistered;

    public bool AddItem(CustomItem customItem)
    {
        var prefab = customItem?.ItemPrefab;
        if (!prefab || !prefab.GetComponent<ItemDrop>()) { Main.Log.LogError("AddItem: the prefab is missing or has no ItemDrop"); return false; }
        if (items.Contains(prefab.name)) { Main.Log.LogWarning($"AddItem: {prefab.name} was already added"); return false; }
        if (!ObjectDB.instance) { Main.Log.LogWarning($"{prefab.name} not registered: ObjectDB is not there yet"); return false; }
        if (!PrefabManager.Instance.Register(prefab)) { return false; }
        RegisterItemInObjectDB(prefab);
        items.Add(prefab.name);
        return true;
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
        var database = ObjectDB.instance;
        if (config == null || !database) { Main.Log.LogWarning("AddRecipe: no recipe or no ObjectDB"); return false; }
        var name = config.Name;
        var item = PrefabManager.Instance.Drop(config.Item);
        if (!item) { Main.Log.LogError($"Recipe {name}: no item {config.Item}"); return false; }
        if (database.m_recipes.Any(r => r && r.name == name)) { Main.Log.LogWarning($"Recipe {name} was already added"); return false; }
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
        database.m_recipes.Add(recipe);
        return true;
    }

    public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
    {
        var effect = customStatusEffect?.StatusEffect;
        var database = ObjectDB.instance;
        if (!effect || !database) { Main.Log.LogWarning("AddStatusEffect: no effect or no ObjectDB"); return false; }
        if (database.m_StatusEffects.Any(e => e && e.name == effect.name)) { Main.Log.LogWarning($"Status effect {effect.name} was already added"); return false; }
        database.m_StatusEffects.Add(effect);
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
