/*
 * Makes a quest prop hoverable and usable, showing Title over a localized use-key hint and Prompt.
 * Using it runs Action for the player, whose fields must be set after the component is added.
 */
using System;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests
{
    // The E-to-talk behaviour for quest marker props.
    internal sealed class QuestInteract : MonoBehaviour, Hoverable, Interactable
    {
        internal string Title;
        internal string Prompt;
        internal Func<Player, bool> Action;

        public string GetHoverText() => Localization.instance.Localize(
            Title + "\n[<color=yellow><b>$KEY_Use</b></color>] " + Prompt);

        public string GetHoverName() => Title;

        public float GetHoverOffset() => 0.8f;

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Held presses, non-player users and a null Action all return false.
            return !hold && user is Player player && Action != null && Action(player);
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
    }
}
