// Stand-in for the Jotunn library's piece registry (Jotunn.Managers.PieceManager).
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers;

public class PieceManager
{
    private static PieceManager instance;

    public static PieceManager Instance => instance ??= new PieceManager();

    // Applies the config to the prefab's Piece, puts the prefab into the build table of the named tool
    // ("Hammer", "Cultivator": its item's m_buildPieces) and registers it in ZNetScene.
    public bool AddPiece(CustomPiece customPiece)
    {
        // Config, build table and ZNetScene entry are applied at once, so the tool item and
        // station must already be loaded; Jotunn's own PieceManager keeps the piece and applies it
        // once the game's items are registered.
        var prefab = customPiece?.PiecePrefab;
        var config = customPiece?.Config;
        var piece = prefab ? prefab.GetComponent<Piece>() : null;
        if (!piece || config == null) { Main.Log.LogError("AddPiece: the prefab is missing, has no Piece or no config"); return false; }
        var tool = PrefabManager.Instance.Drop(config.PieceTable);
        var table = tool && tool.m_itemData?.m_shared != null ? tool.m_itemData.m_shared.m_buildPieces : null;
        if (!table) { Main.Log.LogError($"Piece {prefab.name}: no piece table {config.PieceTable}"); return false; }
        if (!PrefabManager.Instance.Station(config.CraftingStation, out var station)) { Main.Log.LogError($"Piece {prefab.name}: no crafting station {config.CraftingStation}"); return false; }
        var resources = config.Requirements == null ? piece.m_resources : ItemManager.Requirements(config.Requirements, "Piece " + prefab.name);
        if (resources == null && config.Requirements != null) { return false; }
        if (!PrefabManager.Instance.Register(prefab)) { return false; }
        if (!string.IsNullOrEmpty(config.Name)) { piece.m_name = config.Name; }
        if (!string.IsNullOrEmpty(config.Description)) { piece.m_description = config.Description; }
        if (config.Icon) { piece.m_icon = config.Icon; }
        if (!string.IsNullOrEmpty(config.Category)) { piece.m_category = config.Category; }
        if (station) { piece.m_craftingStation = station; }
        piece.m_resources = resources;
        if (!table.m_pieces.Contains(prefab)) { table.m_pieces.Add(prefab); }
        return true;
    }
}
