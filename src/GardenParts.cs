using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RootsAndRemedies.Foods;

/// <summary>
/// Sits next to the Beehive of a mosquito trap (Flies false) or a potted flytrap (Flies true). The
/// Beehive is switched off, so its stock stops rising, while another producer of the same kind
/// stands closer than Radius or while it rains. Collecting still works when it is off.
/// </summary>
public sealed class RnrInsectProducer : MonoBehaviour {
    public bool Flies;
    public float Radius;
    // How far from the player `rnr garden nearby` looks: a garden, not a whole base.
    private const float NearbyRange = 20;
    // Only placed producers: prefabs never run Awake.
    private static readonly List<RnrInsectProducer> Placed = new();
    private Beehive hive;

    private string Kind => Flies ? "flytrap planter" : "mosquito trap";

    private void Awake() {
        hive = GetComponent<Beehive>();
        Placed.Add(this);
    }

    private void OnDestroy() => Placed.Remove(this);

    private void Update() {
        if (hive) hive.enabled = !Crowded() && !Raining();
    }

    private bool Crowded() => Nearest(out var gap) && gap < Radius;

    private static bool Raining() => EnvMan.instance && EnvMan.instance.IsWet();

    /// <summary>
    /// The closest other placed producer of the same kind, or null when there is none.
    /// </summary>
    private RnrInsectProducer Nearest(out float gap) {
        RnrInsectProducer nearest = null;
        gap = float.MaxValue;
        foreach (var other in Placed) {
            if (other == this || !other || other.Flies != Flies) continue;
            var distance = Vector3.Distance(other.transform.position, transform.position);
            if (distance < gap) {
                gap = distance;
                nearest = other;
            }
        }
        return nearest;
    }

    /// <summary>
    /// `rnr garden nearby`: every trap and flytrap planter within NearbyRange of the player, nearest
    /// first, with the gap to its closest neighbour of the same kind and the spacing it needs.
    /// </summary>
    internal static void Nearby(Terminal terminal) {
        var player = Player.m_localPlayer;
        if (!player) {
            terminal.AddString("Enter a world first.");
            return;
        }
        var origin = player.transform.position;
        var found = Placed.Where(p => p && Vector3.Distance(p.transform.position, origin) <= NearbyRange)
            .OrderBy(p => Vector3.Distance(p.transform.position, origin)).ToList();
        terminal.AddString("Traps and planters within " + NearbyRange + " m: " + found.Count);
        if (found.Count > 0 && Raining()) terminal.AddString("It is raining: none of them produce.");
        foreach (var p in found) {
            var near = p.Nearest(out var gap);
            terminal.AddString("  " + p.Kind + " " + Vector3.Distance(p.transform.position, origin).ToString("0.0") + " m away, spacing " + p.Radius.ToString("0.#") + " m: "
                + (near ? "nearest " + p.Kind + " " + gap.ToString("0.0") + " m" + (gap < p.Radius ? ", too close, not producing" : "") : "no other " + p.Kind));
        }
    }
}

/// <summary>
/// Puts the current settings on a placed Pickable: the regrow time of its Kind ("flower",
/// "oyster", "rosemary") and, for flower bushes, the flowers per pick. The prefab keeps the values
/// read when it was registered.
/// </summary>
public sealed class RnrPickTuning : MonoBehaviour {
    public string Kind;

    private void Awake() {
        var pickable = GetComponent<Pickable>();
        var plugin = Plugin.Instance;
        switch (Kind) {
            case "flower":
                pickable.m_respawnTimeMinutes = plugin.FlowerRegrowMinutes.Value;
                pickable.m_amount = plugin.FlowersPerPick.Value;
                break;
            case "oyster":
                pickable.m_respawnTimeMinutes = plugin.OysterRegrowMinutes.Value;
                break;
            case "rosemary":
                pickable.m_respawnTimeMinutes = plugin.RosemaryRegrowMinutes.Value;
                break;
        }
    }
}
