// Stand-in for the game's characters (Character, Humanoid, the local Player with foods and knowledge, SEMan, Hoverable/Interactable).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public partial class Character : MonoBehaviour
{
    public float m_jumpStaminaUsage = 10f;

    protected ZNetView m_nview;
    protected SEMan m_seman;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan(this, m_nview);
        // A new character starts at full health.
        m_healthNow = GetMaxHealth();
        if (m_nview) m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
    }

    public SEMan GetSEMan() => m_seman;

    private float m_healthNow = 25f;

    public float GetHealth() => m_healthNow;

    /// <summary>Health down to 0 is death (the host's /kill).</summary>
    public void SetHealth(float health) => m_healthNow = Math.Max(0f, health);

    public virtual bool IsDead() => m_healthNow <= 0f;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }
}

public partial class Humanoid : Character
{
    public float m_blockStaminaDrain = 10f;
    public ItemDrop m_unarmedWeapon;

    protected Inventory m_inventory;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
    }

    public Inventory GetInventory() => m_inventory;

    protected ItemDrop.ItemData m_rightItem;

    /// <summary>The weapon in hand, or the bare hands.</summary>
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem ?? (m_unarmedWeapon ? m_unarmedWeapon.m_itemData : null);

    /// <summary>Takes a lying item into the inventory and removes it from the world.</summary>
    public bool Pickup(GameObject go)
    {
        var drop = go ? go.GetComponent<ItemDrop>() : null;
        if (drop == null) return false;
        var item = drop.m_itemData.Clone();
        if (!item.m_dropPrefab && ObjectDB.instance) item.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(go));
        int stack = item.m_stack;
        if (!m_inventory.AddItem(item))
        {
            Message(MessageHud.MessageType.Center, "$msg_noroom");
            return false;
        }
        Message(MessageHud.MessageType.TopLeft, "$msg_added " + item.m_shared.m_name, stack, item.GetIcon());
        var view = go.GetComponent<ZNetView>();
        if (view && view.IsValid()) view.Destroy();
        else UnityEngine.Object.Destroy(go);
        return true;
    }
}

public partial class Player : Humanoid
{
    public static Player m_localPlayer;

    public const int MaxFoods = 3;

    public float m_runStaminaDrain = 10f;
    public float m_dodgeStaminaUsage = 10f;
    public float m_staminaRegen = 5f;

    public Dictionary<string, string> m_customData = new();
    public HashSet<string> m_knownMaterial = new();

    private Dictionary<string, int> m_knownStations = new();
    private readonly List<Food> m_foods = new();
    private float m_foodRegenTimer;
    private float m_eitr;

    public enum RequirementMode
    {
        CanBuild = 0,
        IsKnown = 1,
        CanAlmostBuild = 2,
    }

    public class Food
    {
        public string m_name;
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;

        /// <summary>A food can be eaten again once less than half of its time is left.</summary>
        public bool CanEatAgain() => m_time < m_item.m_shared.m_foodBurnTime / 2f;
    }

    protected override void Awake()
    {
        base.Awake();
        m_localPlayer = this;
        m_inventory.m_onChanged += OnInventoryChanged;
    }

    private void OnDestroy()
    {
        if (m_localPlayer == this) m_localPlayer = null;
    }

    /// <summary>The player dies: its death effects are made and those listening hear of it, but it stays in the world,
    /// dead, until the game respawns it (the host does not).</summary>
    public override void OnDeath()
    {
        m_deathEffects.Create(transform.position, transform.rotation, transform);
        m_onDeath?.Invoke();
    }

    private void Update()
    {
        // The crouch key crouches or stands up again, as in the game.
        if (this == m_localPlayer && Input.GetKeyDown(KeyCode.LeftControl)) m_crouchToggled = !m_crouchToggled;
        UpdateFood(Time.deltaTime);
        m_seman.Update(Time.deltaTime);
    }

    // Foods burn down and are gone when their time is out; every ten seconds they heal by their regeneration.
    private void UpdateFood(float dt)
    {
        for (int i = m_foods.Count - 1; i >= 0; i--)
        {
            m_foods[i].m_time -= dt;
            if (m_foods[i].m_time <= 0f) m_foods.RemoveAt(i);
        }
        if ((m_foodRegenTimer += dt) < 10f) return;
        m_foodRegenTimer = 0f;
        float regen = 0f;
        foreach (var food in m_foods) regen += food.m_item.m_shared.m_foodRegen;
        if (!IsDead()) SetHealth(Math.Min(GetMaxHealth(), GetHealth() + regen));
    }

    /// <summary>The base health and the health of the foods eaten.</summary>
    public override float GetMaxHealth()
    {
        float health = m_health;
        foreach (var food in m_foods) health += food.m_health;
        return health;
    }

    // Whatever the player has held once is a known material.
    private void OnInventoryChanged()
    {
        foreach (var item in m_inventory.GetAllItems()) m_knownMaterial.Add(item.m_shared.m_name);
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this != m_localPlayer) return;
        var text = Localization.instance != null ? Localization.instance.Localize(msg) : msg;
        if (amount > 1) text += " x" + amount;
        Console.Out.WriteLine("[Message] " + text);
        if (MessageHud.instance) MessageHud.instance.ShowMessage(type, text, 0, icon);
    }

    public List<Food> GetFoods() => m_foods;

    public float GetEitr() => m_eitr;

    public void UseEitr(float v) => m_eitr -= v;

    public bool IsMaterialKnown(string name) => m_knownMaterial.Contains(name);

    /// <summary>Remembers a station (by name) at the highest level seen.</summary>
    public void AddKnownStation(CraftingStation station)
    {
        int level = station.GetLevel();
        if (!m_knownStations.TryGetValue(station.m_name, out var known) || known < level) m_knownStations[station.m_name] = level;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        foreach (var food in m_foods)
        {
            if (food.m_item.m_shared.m_name != item.m_shared.m_name) continue;
            if (food.CanEatAgain()) return true;
            if (showMessages) Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_nomore", item.m_shared.m_name));
            return false;
        }
        foreach (var food in m_foods)
            if (food.CanEatAgain()) return true;
        if (m_foods.Count >= MaxFoods)
        {
            if (showMessages) Message(MessageHud.MessageType.Center, "$msg_isfull");
            return false;
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(ItemDrop.ItemData item)
    {
        if (!CanEat(item, false)) return false;
        var shared = item.m_shared;
        foreach (var food in m_foods)
        {
            if (food.m_item.m_shared.m_name != shared.m_name) continue;
            if (!food.CanEatAgain()) return false;
            food.m_item = item;
            food.m_time = shared.m_foodBurnTime;
            food.m_health = shared.m_food;
            food.m_stamina = shared.m_foodStamina;
            food.m_eitr = shared.m_foodEitr;
            return true;
        }
        if (m_foods.Count >= MaxFoods)
        {
            // A full stomach makes room by dropping the food closest to running out.
            Food oldest = null;
            foreach (var food in m_foods)
                if (food.CanEatAgain() && (oldest == null || food.m_time < oldest.m_time)) oldest = food;
            if (oldest == null) return false;
            m_foods.Remove(oldest);
        }
        m_foods.Add(new Food
        {
            m_name = item.m_dropPrefab ? item.m_dropPrefab.name : shared.m_name,
            m_item = item,
            m_time = shared.m_foodBurnTime,
            m_health = shared.m_food,
            m_stamina = shared.m_foodStamina,
            m_eitr = shared.m_foodEitr,
        });
        return true;
    }

    /// <summary>Eats (or drinks) one item of a stack in the inventory.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
    {
        var shared = item.m_shared;
        bool food = shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f;
        if (food && (!CanEat(item, true) || !EatFood(item))) return false;
        if (!food && !shared.m_consumeStatusEffect) return false;
        if (shared.m_consumeStatusEffect && !m_seman.AddStatusEffect(shared.m_consumeStatusEffect))
        {
            Message(MessageHud.MessageType.Center, "$msg_cantconsume");
            return false;
        }
        inventory.RemoveOneItem(item);
        return true;
    }

    /// <summary>IsKnown: its station seen and every material known; CanAlmostBuild: some of each
    /// material at hand; CanBuild: a station in range and every amount in the inventory.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (piece.m_craftingStation)
        {
            var station = piece.m_craftingStation.m_name;
            if (mode == RequirementMode.CanBuild ? !CraftingStation.HaveBuildStationInRange(station, transform.position) : !m_knownStations.ContainsKey(station)) return false;
        }
        if (piece.m_resources == null) return true;
        foreach (var requirement in piece.m_resources)
        {
            if (requirement == null || !requirement.m_resItem || requirement.m_amount <= 0) continue;
            var name = requirement.m_resItem.m_itemData.m_shared.m_name;
            switch (mode)
            {
                case RequirementMode.IsKnown:
                    if (!m_knownMaterial.Contains(name)) return false;
                    break;
                case RequirementMode.CanAlmostBuild:
                    if (!m_inventory.HaveItem(name)) return false;
                    break;
                default:
                    if (m_inventory.CountItems(name) < requirement.m_amount) return false;
                    break;
            }
        }
        return true;
    }

    /// <summary>discover: the station seen at its level and the materials known; otherwise the
    /// amounts for this quality in the inventory. A recipe that needs only one ingredient is
    /// satisfied by any one of them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount)
    {
        if (discover && recipe.m_craftingStation
            && (!m_knownStations.TryGetValue(recipe.m_craftingStation.m_name, out var level) || level < recipe.m_minStationLevel)) return false;
        if (recipe.m_resources == null) return true;
        bool any = false, all = true;
        foreach (var requirement in recipe.m_resources)
        {
            if (requirement == null || !requirement.m_resItem) continue;
            int need = qualityLevel <= 1 ? requirement.m_amount : (qualityLevel - 1) * requirement.m_amountPerLevel;
            if (need <= 0) continue;
            var name = requirement.m_resItem.m_itemData.m_shared.m_name;
            bool have = discover ? m_knownMaterial.Contains(name) : m_inventory.CountItems(name) >= need * Math.Max(1, amount);
            any |= have;
            all &= have;
        }
        return recipe.m_requireOnlyOneIngredient ? any || all : all;
    }

    /// <summary>Uses the object (or its nearest parent) that can be interacted with.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(GameObject go, bool hold, bool alt)
    {
        if (!go) return false;
        var interactable = go.GetComponentInParent<Interactable>();
        return interactable != null && interactable.Interact(this, hold, alt);
    }

    /// <summary>A drawn weapon drains eitr every frame while it is held drawn.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAttackBowDraw(ItemDrop.ItemData weapon, float dt)
    {
        float drain = weapon.GetDrawEitrDrain();
        if (drain > 0f) UseEitr(drain * dt);
    }
}

/// <summary>The active status effects of a character, asked for each stamina/eitr modifier, and the
/// cooldowns of the effects it had (by category, or by name without one).</summary>
public class SEMan
{
    private readonly List<StatusEffect> m_statusEffects = new();
    private readonly Dictionary<string, float> m_cooldowns = new();
    private Character m_character;
    private ZNetView m_nview;

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    // Effects of one category share their time and cooldown; one without a category stands alone.
    private static string Group(StatusEffect se) => se.m_category.Length > 0 ? se.m_category : se.name;

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public Dictionary<string, float> GetCooldowns() => m_cooldowns;

    /// <summary>Starts a copy of the effect; false while the same effect, or one of its category, is
    /// active or cooling down.</summary>
    public bool AddStatusEffect(StatusEffect statusEffect)
    {
        var key = Group(statusEffect);
        if (m_cooldowns.ContainsKey(key) || m_statusEffects.Exists(se => Group(se) == key)) return false;
        var copy = statusEffect.Clone();
        copy.m_time = 0f;
        copy.Setup(m_character);
        m_statusEffects.Add(copy);
        if (copy.m_cooldown > 0f) m_cooldowns[key] = copy.m_cooldown;
        return true;
    }

    /// <summary>Starts the status effect of that name from ObjectDB.</summary>
    public bool AddStatusEffect(string name)
    {
        var effect = ObjectDB.instance.m_StatusEffects.Find(se => se.name == name);
        return effect && AddStatusEffect(effect);
    }

    public void Update(float dt)
    {
        foreach (var se in m_statusEffects.ToArray()) se.UpdateStatusEffect(dt);
        m_statusEffects.RemoveAll(se => se.IsDone());
        foreach (var key in new List<string>(m_cooldowns.Keys))
            if ((m_cooldowns[key] -= dt) <= 0f) m_cooldowns.Remove(key);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyRunStaminaDrain(float baseDrain, ref float drain)
    {
        foreach (var se in m_statusEffects) se.ModifyRunStaminaDrain(baseDrain, ref drain);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (var se in m_statusEffects) se.ModifyBlockStaminaUsage(baseStaminaUse, ref staminaUse);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (var se in m_statusEffects) se.ModifyAttackStaminaUsage(baseStaminaUse, ref staminaUse);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (var se in m_statusEffects) se.ModifyJumpStaminaUsage(baseStaminaUse, ref staminaUse);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (var se in m_statusEffects) se.ModifyDodgeStaminaUsage(baseStaminaUse, ref staminaUse);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyStaminaRegen(ref float staminaMultiplier)
    {
        foreach (var se in m_statusEffects) se.ModifyStaminaRegen(ref staminaMultiplier);
    }
}
