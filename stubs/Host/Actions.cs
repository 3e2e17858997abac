// The host's actions: what the player or the clock does, each a short call into the game stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host;

public static class Actions
{
    private static GameObject faced;

    private static Player Player => Player.m_localPlayer;

    private static Inventory Inventory => Player.GetInventory();

    private static void Say(string text) => System.Console.WriteLine(Localization.instance.Localize(text));

    private static int Number(string[] words, int index, int fallback) => words.Length > index && int.TryParse(words[index], out var n) ? n : fallback;

    public static void Run(string[] words)
    {
        var rest = string.Join(" ", words.Skip(1));
        // The screen is seen while the player is dead too.
        if ((!Player || Player.IsDead()) && words.FirstOrDefault() != "screen") { Say("The player is dead."); return; }
        switch (words.FirstOrDefault())
        {
            case "wait":
                // The world runs frame by frame, ten frames a second.
                var seconds = words.Length > 1 && float.TryParse(words[1], out var s) ? s : 1;
                for (var frame = 1; frame <= Math.Ceiling(seconds * 10 - .01); frame++) EngineLoop.Frame(.1f);
                break;
            case "give": Give(words.ElementAtOrDefault(1), Number(words, 2, 1), words.Skip(2).Where(w => w.Contains('=')).Select(w => w.Split('=', 2))); break;
            case "inventory":
                foreach (var item in Inventory.GetAllItems()) Say(item.m_dropPrefab.name + " x" + item.m_stack + " (" + item.m_shared.m_name + ")");
                if (Inventory.GetAllItems().Count == 0) Say("The inventory is empty.");
                break;
            case "pickup":
                foreach (var drop in UnityEngine.Object.FindObjectsOfType<ItemDrop>().Where(d => Vector3.Distance(d.transform.position, Player.transform.position) < 3).ToList()) Player.Pickup(drop.gameObject);
                break;
            case "near": Near(words.Length > 1 && float.TryParse(words[1], out var r) ? r : 10); break;
            case "eat": Use(rest, item => Player.ConsumeItem(Inventory, item)); break;
            case "drop": Use(rest, item => Inventory.RemoveOneItem(item) && UnityEngine.Object.Instantiate(item.m_dropPrefab, Player.transform.position + Player.transform.forward, Quaternion.identity)); break;
            case "foods":
                Say("Health: " + Player.GetHealth().ToString("0") + "/" + Player.GetMaxHealth().ToString("0"));
                foreach (var food in Player.GetFoods()) Say(food.m_item.m_shared.m_name + ": " + Math.Ceiling(food.m_time) + " s left");
                if (Player.GetFoods().Count == 0) Say("No foods.");
                foreach (var se in Player.GetSEMan().GetStatusEffects()) Say("Effect " + se.name + ": " + Math.Ceiling(se.GetRemaningTime()) + " s left");
                foreach (var (effect, left) in Player.GetSEMan().GetCooldowns()) Say("Cooldown " + effect + ": " + Math.Ceiling(left) + " s left");
                break;
            case "tooltip":
                var tip = Inventory.GetAllItems().FirstOrDefault(i => i.m_dropPrefab.name == rest) ?? ObjectDB.instance.GetItemPrefab(rest)?.GetComponent<ItemDrop>().m_itemData;
                if (tip == null) { Say("No such item: " + rest); break; }
                Say(tip.m_shared.m_name);
                Say(ItemDrop.ItemData.GetTooltip(tip, 1, false, 0, -1, false));
                // The pointer rests on the item's slot (the grid's elements go row by row), which opens the tooltip window.
                var slot = Inventory.GetAllItems().Contains(tip) ? InventoryGui.instance.m_playerGrid.transform.Find("Element " + (tip.m_gridPos.y * Inventory.GetWidth() + tip.m_gridPos.x)) : null;
                if (slot) slot.GetComponent<UITooltip>()?.OnHoverStart(slot.gameObject);
                break;
            case "stamina": Stamina(words.ElementAtOrDefault(1)); break;
            case "eitr": Eitr(rest); break;
            case "language":
                // The player picks a language in the settings: the game sets it up again.
                Localization.SetLanguage(rest);
                Say("Language: " + rest + ".");
                break;
            case "build": Build(rest); break;
            case "look": Look(rest); break;
            case "hover":
                if (!faced) { Say("Nothing faced."); break; }
                foreach (var hoverable in faced.GetComponentsInChildren<Hoverable>()) Say(hoverable.GetHoverText());
                // What the player sees of it: the models shown, by their place in the object.
                var shown = faced.GetComponentsInChildren<Renderer>().Where(r => r.enabled).Select(r => Path(r.transform)).ToList();
                if (shown.Count > 0) Say("It shows: " + string.Join(", ", shown) + ".");
                break;
            case "interact":
                if (!faced) { Say("Nothing faced."); break; }
                Input.Hold(KeyCode.LeftShift, rest == "shift");
                Player.Interact(Target(null), false, rest == "alt");
                Input.Hold(KeyCode.LeftShift, false);
                break;
            case "use": Use(rest, item => faced && Target(item).GetComponent<Interactable>().UseItem(Player, item)); break;
            case "craft": Craft(rest); break;
            case "click": Click(rest); break;
            case "key":
                if (!Enum.TryParse<KeyCode>(words.ElementAtOrDefault(1), out var key)) { Say("No such key: " + words.ElementAtOrDefault(1)); break; }
                Input.Press(key);
                Input.Hold(KeyCode.LeftShift, words.ElementAtOrDefault(2) == "shift");
                EngineLoop.Frame(.02f);
                Input.Hold(KeyCode.LeftShift, false);
                break;
            case "goto":
                // On the ground, or swimming on the water; in a dungeon, on the floor of its rooms there.
                var to = (rest == "pin" ? Minimap.instance.m_pins.FirstOrDefault()?.m_pos : float.TryParse(words.ElementAtOrDefault(1), out _) ? null : Nearest(rest)?.transform.position)
                    ?? new Vector3(Number(words, 1, 0), 0, Number(words, 2, 0));
                if (Player.InInterior() && Physics.Raycast(new Vector3(to.x, Player.transform.position.y + 3, to.z), Vector3.down, out var floor, 12, 0)) Player.transform.position = floor.point;
                else if (Player.InInterior()) { Say("No floor there."); break; }
                else Player.transform.position = new Vector3(to.x, Math.Max(ZoneSystem.instance.GetGroundHeight(to), Floating.GetLiquidLevel(to)), to.z);
                Say("The player is at " + Player.transform.position.x + ", " + Player.transform.position.z + ".");
                break;
            case "screen": Screen(); break;
            case "kill": Kill(rest); break;
            case "sail": Sail(rest); break;
            case "hit": Hit(words.ElementAtOrDefault(1), Number(words, 2, 10)); break;
            case "effects": Effects(words.Length > 1 && float.TryParse(words[1], out var e) ? e : 50); break;
            default: Say("Unknown action: /" + string.Join(" ", words)); break;
        }
    }

    /// <summary>Gives the item; key=value words after the count go into the stack's custom data (as another mod writes it).</summary>
    private static void Give(string name, int amount, IEnumerable<string[]> data)
    {
        var prefab = name == null ? null : ObjectDB.instance.GetItemPrefab(name);
        if (!prefab) { Say("No such prefab: " + name); return; }
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        foreach (var pair in data) item.m_customData[pair[0]] = pair[1];
        if (item.m_customData.Count == 0) Inventory.AddItem(prefab, amount);
        else Inventory.AddItem(item);
        Say("Gave " + amount + " " + name + ".");
    }

    private static void Use(string name, Func<ItemDrop.ItemData, bool> use)
    {
        var item = Inventory.GetAllItems().FirstOrDefault(i => i.m_dropPrefab.name == name);
        if (item == null) { Say("No " + name + " in the inventory."); return; }
        if (!use(item)) Say("Nothing happened.");
    }

    /// <summary>The part of the faced object the player aims at: for a machine, the switch that takes the item.</summary>
    private static GameObject Target(ItemDrop.ItemData item)
    {
        var smelter = faced.GetComponent<Smelter>();
        if (item != null && smelter)
            foreach (var sw in faced.GetComponentsInChildren<Switch>())
                if (smelter.TryGetItems(Player, sw, out var names) && names.Contains(item.m_shared.m_name)) return sw.gameObject;
        return ((Component)faced.GetComponentsInChildren<Interactable>().FirstOrDefault())?.gameObject ?? faced;
    }

    private static string Path(Transform part) => part.parent && part.parent.gameObject != faced ? Path(part.parent) + "/" + part.name : part.name;

    private static void Look(string prefab)
    {
        var here = Player.transform.position;
        faced = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .Where(go => go.activeInHierarchy && go != Player.gameObject && Utils.GetPrefabName(go) == prefab)
            .OrderBy(go => Vector3.Distance(go.transform.position, here)).FirstOrDefault();
        Player.m_hovering = faced;
        if (!faced) { Say("No " + prefab + " in sight."); return; }
        var direction = faced.transform.position - here;
        direction.y = 0;
        if (direction.sqrMagnitude > 0) Player.transform.rotation = Quaternion.LookRotation(direction);
        Say("Facing " + faced.name + " at " + Vector3.Distance(faced.transform.position, here).ToString("0.0") + " m.");
    }

    /// <summary>Places a piece of the hammer or cultivator 2 m in front of the player, as the game does.</summary>
    private static void Build(string name)
    {
        var tables = ObjectDB.instance.m_items.Select(i => i.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces).Where(t => t).ToList();
        var prefab = tables.SelectMany(t => t.m_pieces).FirstOrDefault(p => p.name == name);
        if (!prefab) { Say("No piece " + name + " on the hammer or the cultivator."); return; }
        var piece = prefab.GetComponent<Piece>();
        // The build menu holds only the pieces the player knows.
        if (!Player.HaveRequirements(piece, Player.RequirementMode.IsKnown)) { Say(piece.m_name + " is not in the build menu: not known yet."); return; }
        var position = Player.transform.position + Player.transform.forward * 2;
        if (!Player.HaveRequirements(piece, Player.RequirementMode.CanBuild)) { Say("$msg_missingrequirement " + piece.m_name); return; }
        if (piece.m_cultivatedGroundOnly && !Heightmap.IsCultivated(position)) { Say("$msg_needcultivated"); return; }
        foreach (var requirement in piece.m_resources ?? new Piece.Requirement[0])
        {
            var item = requirement.m_resItem ? Inventory.GetItem(requirement.m_resItem.m_itemData.m_shared.m_name) : null;
            if (item != null) Inventory.RemoveItem(item, requirement.m_amount);
        }
        faced = UnityEngine.Object.Instantiate(prefab, position, Player.transform.rotation);
        // Cultivating changes the ground and leaves no object behind.
        if (name == "cultivate") { Heightmap.AddCultivated(position, 2); UnityEngine.Object.Destroy(faced); }
        Say("Built " + piece.m_name + " at " + position.x.ToString("0.#") + ", " + position.z.ToString("0.#") + ".");
    }

    /// <summary>Crafts one of the item at a station in reach, with the first recipe whose materials the player has.</summary>
    private static void Craft(string name)
    {
        var recipes = ObjectDB.instance.m_recipes.Where(r => r.m_item && r.m_item.name == name).ToList();
        if (recipes.Count == 0) { Say("No recipe for " + name + "."); return; }
        // The crafting window lists only the recipes the player knows.
        recipes = recipes.Where(r => Player.HaveRequirements(r, true, 1, 1)).ToList();
        if (recipes.Count == 0) { Say("No known recipe for " + name + ": not known yet."); return; }
        foreach (var recipe in recipes)
        {
            var station = recipe.m_craftingStation ? CraftingStation.HaveBuildStationInRange(recipe.m_craftingStation.m_name, Player.transform.position) : null;
            if (recipe.m_craftingStation && (!station || station.GetLevel() < recipe.m_minStationLevel)) continue;
            if (!Player.HaveRequirements(recipe, false, 1, 1)) continue;
            foreach (var requirement in recipe.m_resources)
            {
                var item = Inventory.GetItem(requirement.m_resItem.m_itemData.m_shared.m_name);
                if (item == null) continue;
                Inventory.RemoveItem(item, requirement.m_amount);
                if (recipe.m_requireOnlyOneIngredient) break;
            }
            Inventory.AddItem(recipe.m_item.gameObject, recipe.m_amount);
            Say("Crafted " + recipe.m_amount + " " + recipe.m_item.m_itemData.m_shared.m_name + ".");
            return;
        }
        Say("Cannot craft " + name + " here: a station in reach at its level and the materials are needed.");
    }

    /// <summary>Clicks the active button or toggle that shows this text.</summary>
    private static void Click(string label)
    {
        foreach (var text in Active<Text>().Where(t => t.text.Trim().Equals(label, StringComparison.OrdinalIgnoreCase)))
        {
            var button = text.GetComponentInParent<Button>();
            if (button && !button.interactable) { Say("The button " + label + " is disabled."); return; }
            if (button) { button.onClick.Invoke(); return; }
            var toggle = ToggleOf(text);
            if (toggle) { toggle.isOn = !toggle.isOn; return; }
        }
        Say("No button shows " + label + ".");
    }

    private static GameObject Nearest(string prefab)
    {
        var here = Player.transform.position;
        return UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .Where(go => go.activeInHierarchy && Utils.GetPrefabName(go) == prefab)
            .OrderBy(go => Vector3.Distance(go.transform.position, here)).FirstOrDefault();
    }

    /// <summary>Kills the nearest such character (a creature by a hit far above its health), or destroys the nearest such object.</summary>
    private static void Kill(string prefab)
    {
        var target = Nearest(prefab);
        if (!target) { Say("No " + prefab + " in sight."); return; }
        var character = target.GetComponent<Character>();
        if (character)
        {
            // The player, with no networked view here, takes no hits: it just loses all health.
            if (target.GetComponent<ZNetView>()) character.Damage(new HitData { m_damage = 1e10f });
            else character.SetHealth(0);
            Say(target.name + " died.");
            return;
        }
        var view = target.GetComponent<ZNetView>();
        if (target.GetComponent<Destructible>()) target.GetComponent<Destructible>().Destroy();
        else if (view && view.IsValid()) view.Destroy();
        else UnityEngine.Object.Destroy(target);
        Say("Destroyed " + target.name + ".");
    }

    /// <summary>The boat the player stands on sails with the player, 10 m a second, to the point, to the nearest object or
    /// effect of that name, or to the first pin on the map; it stops where the sea ends.</summary>
    private static void Sail(string where)
    {
        var ship = Player.GetStandingOnShip();
        if (!ship) { Say("The player is on no boat."); return; }
        var words = where.Split(' ');
        var here = Player.transform.position;
        Vector3? goal = words.Length == 2 && float.TryParse(words[0], out var x) && float.TryParse(words[1], out var z) ? new Vector3(x, 0, z)
            : where == "pin" ? Minimap.instance.m_pins.FirstOrDefault()?.m_pos
            : Nearest(where)?.transform.position;
        if (goal == null) { Say("No " + where + " in sight."); return; }
        var flat = new Vector3(goal.Value.x, 0, goal.Value.z);
        while (Vector3.Distance(new Vector3(here.x, 0, here.z), flat) > .01f)
        {
            var course = flat - new Vector3(here.x, 0, here.z);
            var next = new Vector3(here.x, 0, here.z) + course * Math.Min(1, 1 / course.magnitude);
            next.y = Floating.GetLiquidLevel(next);
            if (ZoneSystem.instance.GetGroundHeight(next) >= next.y) { Say("The boat runs aground."); break; }
            ship.transform.position = Player.transform.position = here = next;
            EngineLoop.Frame(.1f);
        }
        Say("Sailed to " + here.x.ToString("0") + ", " + here.z.ToString("0") + ".");
    }

    /// <summary>The player hits the nearest such creature, or else the nearest such destructible, with that much damage.</summary>
    private static void Hit(string prefab, int damage)
    {
        var here = Player.transform.position;
        var target = UnityEngine.Object.FindObjectsOfType<Character>().Where(c => c != Player && Utils.GetPrefabName(c.gameObject) == prefab && !c.IsDead())
            .OrderBy(c => Vector3.Distance(c.transform.position, here)).FirstOrDefault();
        var hit = new HitData { m_damage = damage, m_attacker = Player.GetComponent<ZNetView>().GetZDO().m_uid };
        var thing = Nearest(prefab)?.GetComponent<Destructible>();
        if (!target && thing) { thing.Damage(hit); Say(thing.name + " takes " + damage + " damage" + (thing.m_health > 0 ? "." : ": destroyed.")); return; }
        if (!target) { Say("No " + prefab + " in sight."); return; }
        target.Damage(hit);
        Say(target.name + " takes " + damage + " damage: health " + target.GetHealth().ToString("0") + "/" + target.GetMaxHealth().ToString("0") + (target.IsDead() ? ", dead." : "."));
    }

    /// <summary>The effects around the player that are no network objects (shoals, boils), watched for two tenths of a
    /// second: the models they show and how fast those move in the second tenth, and their particle systems that emit.</summary>
    private static void Effects(float radius)
    {
        var here = Player.transform.position;
        var found = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .Where(go => go.activeInHierarchy && !go.GetComponent<ZNetView>() && Vector3.Distance(go.transform.position, here) <= radius)
            .Select(go => (go, Models: go.GetComponentsInChildren<Renderer>().Where(r => r.enabled && r is not ParticleSystemRenderer).ToList(), Systems: go.GetComponentsInChildren<ParticleSystem>()))
            .Where(f => f.Models.Count + f.Systems.Length > 0).ToList();
        EngineLoop.Frame(.1f);
        var before = found.Select(f => f.Models.Select(r => r.transform.position).ToList()).ToList();
        EngineLoop.Frame(.1f);
        for (var i = 0; i < found.Count; i++)
        {
            var (go, models, systems) = found[i];
            var speed = models.Count > 0 ? models.Select((r, m) => r ? Vector3.Distance(r.transform.position, before[i][m]) : 0).Average() / .1f : 0;
            Say(go.name + " at " + Vector3.Distance(go.transform.position, here).ToString("0.0") + " m: " + models.Count + " models moving " + speed.ToString("0.0") + " m/s, "
                + systems.Count(p => p.emission.enabled) + " of " + systems.Length + " particle systems emitting");
        }
        if (found.Count == 0) Say("No effects within " + radius + " m.");
    }

    /// <summary>The toggle a text names: the one it sits in, or one beside it in the same row.</summary>
    private static Toggle ToggleOf(Text text) => text.GetComponentInParent<Toggle>()
        ?? text.transform.parent?.Cast<Transform>().Select(t => t.GetComponent<Toggle>()).FirstOrDefault(t => t);

    private static IEnumerable<T> Active<T>() where T : Component =>
        UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponentsInChildren<T>());

    /// <summary>The stand-in for a screenshot: the texts of every active window and HUD, and the messages.</summary>
    private static void Screen()
    {
        foreach (var text in Active<Text>().Where(t => t.text.Length > 0))
        {
            var toggle = ToggleOf(text);
            Say((toggle ? (toggle.isOn ? "[x] " : "[ ] ") : "") + text.text);
        }
        foreach (var text in Active<TMPro.TMP_Text>().Where(t => t.text.Length > 0)) Say(text.text);
        // Pictures have no text: the marks put on slots and titles show by their name.
        foreach (var image in Active<Image>().Where(i => i.name.EndsWith(" mark"))) Say("[badge " + image.name + "] on " + image.transform.parent.name);
        foreach (var message in MessageHud.instance.m_lastMessages) Say("[Message] " + message);
        // The map's pins: an area pin draws a circle of its size.
        foreach (var pin in Minimap.instance.m_pins) Say("[Map] " + pin.m_type + " pin " + pin.m_name + " at " + pin.m_pos.x.ToString("0") + ", " + pin.m_pos.z.ToString("0") + (pin.m_worldSize > 0 ? ", circle " + pin.m_worldSize.ToString("0") + " m across" : ""));
    }

    /// <summary>What one use of stamina costs now (running: per second), as the game works it out, or the regeneration per second.</summary>
    private static void Stamina(string use)
    {
        var seman = Player.GetSEMan();
        float value;
        switch (use)
        {
            case "run": value = Player.m_runStaminaDrain; seman.ModifyRunStaminaDrain(value, ref value); break;
            case "jump": value = Player.m_jumpStaminaUsage; seman.ModifyJumpStaminaUsage(value, ref value); break;
            case "dodge": value = Player.m_dodgeStaminaUsage; seman.ModifyDodgeStaminaUsage(value, ref value); break;
            case "block": value = Player.m_blockStaminaDrain; seman.ModifyBlockStaminaUsage(value, ref value); break;
            case "attack": value = Player.GetCurrentWeapon().m_shared.m_attack.m_attackStamina; seman.ModifyAttackStaminaUsage(value, ref value); break;
            case "regen":
                var multiplier = 1f;
                seman.ModifyStaminaRegen(ref multiplier);
                value = Player.m_staminaRegen * multiplier;
                break;
            default: Say("/stamina run|jump|attack|block|dodge|regen"); return;
        }
        Say("Stamina " + use + ": " + value.ToString("0.###") + (use is "run" or "regen" ? " per second" : ""));
    }

    /// <summary>What a weapon costs in eitr now: an attack's cast cost, and the drain per second while it is drawn.</summary>
    private static void Eitr(string name)
    {
        var item = Inventory.GetAllItems().FirstOrDefault(i => i.m_dropPrefab.name == name) ?? ObjectDB.instance.GetItemPrefab(name)?.GetComponent<ItemDrop>().m_itemData;
        if (item == null) { Say("No such item: " + name); return; }
        var cast = item.m_shared.m_attack.GetAttackEitr(Player, item);
        var eitr = Player.GetEitr();
        Player.UpdateAttackBowDraw(item, 1);
        var draw = eitr - Player.GetEitr();
        if (cast > 0) Say("Eitr cast: " + cast.ToString("0.###"));
        if (draw > 0) Say("Eitr draw: " + draw.ToString("0.###") + " per second");
        if (cast <= 0 && draw <= 0) Say("No eitr cost.");
    }

    /// <summary>Lists the world's objects within the radius, nearest first: roots with a ZNetView, and
    /// the copies of networked prefabs that a root without one holds (a local preview).</summary>
    private static void Near(float radius)
    {
        var here = Player.transform.position;
        var found = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .SelectMany(go => go.GetComponent<ZNetView>() ? new[] { go }
                : go.transform.Cast<Transform>().Select(t => t.gameObject).Where(c => ZNetScene.instance.GetPrefab(Utils.GetPrefabName(c))))
            .Where(go => go.activeInHierarchy && go != Player.gameObject && Vector3.Distance(go.transform.position, here) <= radius)
            .OrderBy(go => Vector3.Distance(go.transform.position, here)).ToList();
        foreach (var go in found)
        {
            var drop = go.GetComponent<ItemDrop>();
            var data = drop ? string.Join(", ", drop.m_itemData.m_customData.Select(p => p.Key + "=" + p.Value)) : "";
            // A chest shows what it holds.
            if (go.GetComponent<Container>() is var chest && chest) data = string.Join(", ", chest.GetInventory().GetAllItems().Select(i => i.m_dropPrefab.name + " x" + i.m_stack));
            // A creature shows its health, its size and its height over the water; after its place, the weapon in its hand
            // and whether it faces the player.
            var stance = "";
            if (go.GetComponent<Character>() is var creature && creature)
            {
                data = "health " + creature.GetHealth().ToString("0") + "/" + creature.GetMaxHealth().ToString("0") + ", size " + go.transform.localScale.x.ToString("0.0#")
                    + ", " + (go.transform.position.y - Floating.GetLiquidLevel(go.transform.position)).ToString("0.0") + " m over the water";
                var toPlayer = here - go.transform.position;
                toPlayer.y = 0;
                stance = (go.GetComponent<Humanoid>()?.GetCurrentWeapon() is { m_dropPrefab: var weapon } && weapon ? ", holds " + weapon.name : "")
                    + (Vector3.Dot(go.transform.forward, toPlayer.normalized) > .7f ? ", faces the player" : "");
            }
            Say(go.name + (drop ? " x" + drop.m_itemData.m_stack : "") + (data.Length > 0 ? " {" + data + "}" : "") + " at " + Vector3.Distance(go.transform.position, here).ToString("0.0") + " m" + (!go.GetComponent<ZNetView>() || go.GetComponent<ZNetView>().GetZDO() == null ? " (no ZDO)" : "") + stance);
        }
        if (found.Count == 0) Say("Nothing within " + radius + " m.");
    }
}
