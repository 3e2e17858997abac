// Stand-in for the game's building side: Piece and its requirements, PieceTable, CraftingStation with its
// StationExtensions, Recipe, WearNTear, Feast and Container.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public int m_extraAmountOnlyOneIngredient;
        public bool m_recover = true;
        public bool m_upgraderResource;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public string m_category = "";
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public bool m_groundPiece;
    public bool m_groundOnly;
    public bool m_cultivatedGroundOnly;
    public bool m_notOnWood;
    public bool m_notOnFloor;
    public bool m_notOnTiltingSurface;
    public bool m_noClipping;
    public float m_spaceRequirement;
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour, Hoverable
{
    public string m_name = "";
    public float m_rangeBuild = 10f;
    public float m_discoverRange = 4f;

    private static readonly List<CraftingStation> s_allStations = new List<CraftingStation>();

    private void Awake() => s_allStations.Add(this);

    private void OnDestroy() => s_allStations.Remove(this);

    // The local player learns of a station by coming near it.
    private void Update()
    {
        var player = Player.m_localPlayer;
        if (player && Vector3.Distance(player.transform.position, transform.position) <= m_discoverRange)
            player.AddKnownStation(this);
    }

    /// <summary>1, plus one for each kind of extension placed within its reach.</summary>
    public int GetLevel()
    {
        var kinds = new HashSet<string>();
        foreach (var extension in StationExtension.s_all)
            if (extension && extension.Serves(this)) kinds.Add(Utils.GetPrefabName(extension.gameObject));
        return 1 + kinds.Count;
    }

    public string GetHoverText() => GameText.Localize(m_name + " ( level " + GetLevel() + " )");

    public string GetHoverName() => m_name;

    /// <summary>A placed station of that name whose build range covers the point, or null.</summary>
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (var station in s_allStations)
            if (station && station.m_name == name
                && Vector3.Distance(station.transform.position, point) <= station.m_rangeBuild)
                return station;
        return null;
    }
}

public class StationExtension : MonoBehaviour
{
    public CraftingStation m_craftingStation;
    public float m_maxStationDistance = 5f;

    internal static readonly List<StationExtension> s_all = new List<StationExtension>();

    private void Awake() => s_all.Add(this);

    private void OnDestroy() => s_all.Remove(this);

    // m_craftingStation names the kind of station (often the prefab's own); the placed one is matched by name.
    internal bool Serves(CraftingStation station) =>
        m_craftingStation && station.m_name == m_craftingStation.m_name
        && Vector3.Distance(transform.position, station.transform.position) <= m_maxStationDistance;
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public bool m_requireOnlyOneIngredient;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class WearNTear : MonoBehaviour
{
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_switchEffect = new EffectList();
}

public class Feast : MonoBehaviour
{
    public ItemDrop m_foodItem;
}

public class Container : MonoBehaviour
{
    public string m_name = "Chest";
    public int m_width = 4;
    public int m_height = 2;
    public DropTable m_defaultItems = new DropTable();

    private Inventory m_inventory;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // The inventory here lives only in this component and is never written to the ZDO, unlike
        // the game, where a container saves its items into its ZDO and loads them back.
        m_inventory = new Inventory(m_name, null, m_width, m_height);
        if (m_nview != null && m_nview.IsValid() && !m_nview.GetZDO().GetBool("addedDefaultItems", false))
            AddDefaultItems();
    }

    public Inventory GetInventory() => m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddDefaultItems()
    {
        foreach (var item in m_defaultItems.GetDropList()) m_inventory.AddItem(item, 1);
        m_nview.GetZDO().Set("addedDefaultItems", true);
    }
}
