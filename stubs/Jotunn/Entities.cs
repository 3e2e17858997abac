// Stand-in for the Jotunn library's entities (Jotunn.Entities: console commands and custom items, pieces, prefabs, recipes, effects).
using Jotunn.Configs;
using UnityEngine;

namespace Jotunn.Entities;

public abstract class ConsoleCommand
{
    public abstract string Name { get; }
    public abstract string Help { get; }
    public abstract void Run(string[] args, Terminal context);
}

public class CustomItem
{
    /// <summary>
    /// In this stub, fixReference is ignored; Jotunn uses it to swap mock references for vanilla
    /// prefabs.
    /// </summary>
    public CustomItem(GameObject itemPrefab, bool fixReference) => ItemPrefab = itemPrefab;

    internal GameObject ItemPrefab { get; }
}

public class CustomPiece
{
    public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
    {
        PiecePrefab = piecePrefab;
        Config = pieceConfig;
    }

    internal GameObject PiecePrefab { get; }
    internal PieceConfig Config { get; }
}

public class CustomPrefab
{
    public CustomPrefab(GameObject prefab, bool fixReference) => Prefab = prefab;

    internal GameObject Prefab { get; }
}

public class CustomRecipe
{
    public CustomRecipe(RecipeConfig recipeConfig) => Config = recipeConfig;

    internal RecipeConfig Config { get; }
}

public class CustomStatusEffect
{
    public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) => StatusEffect = statusEffect;

    internal StatusEffect StatusEffect { get; }
}
