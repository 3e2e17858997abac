// Stand-in for the game's dungeon doors: a location's entrance leads the player into its rooms far above the world,
// and the door inside leads back out.
using UnityEngine;

public class Teleport : MonoBehaviour, Hoverable, Interactable
{
    public string m_hoverText = "$location_enter";
    /// <summary>Where the door leads, from the door.</summary>
    public Vector3 m_offset;

    public string GetHoverText() => Localization.instance.Localize("[<color=yellow><b>$KEY_Use</b></color>] " + m_hoverText);

    public string GetHoverName() => "";

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || user != Player.m_localPlayer) return false;
        return Player.m_localPlayer.TeleportTo(transform.position + m_offset + transform.forward * 2f, transform.rotation, false);
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}
