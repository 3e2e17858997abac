using HarmonyLib;
using UnityEngine;

namespace RootsAndRemedies.Foods;

/// <summary>
/// Carries the made-food stamp from the input stack into the fuel queue and out onto the
/// cooked stack. The Smelter moves items as bare prefab names, so without this the stamp
/// would be lost in the oven.
/// </summary>
internal static class OvenStamp
{
  /// <summary>
  /// Slot positions in the stamp string follow this order, so reordering would misread stamps
  /// already queued.
  /// </summary>
  private static readonly string[] Keys =
  {
    "pt.food", "pt.fooddur", "pt.foodfresh"
  };

  internal static string Read(ItemDrop.ItemData item)
  {
    if (item?.m_customData == null) return "";
    var values = new string[Keys.Length];
    var any = false;
    for (var i = 0; i < Keys.Length; i++)
    {
      // A non-empty value in any one key counts as a stamp; missing slots stay empty.
      if (item.m_customData.TryGetValue(Keys[i], out var value) && !string.IsNullOrEmpty(value))
      {
        values[i] = value;
        any = true;
      }
      else values[i] = "";
    }
    // Example: only "pt.fooddur" set to 5 gives "|5|"; no stamp at all gives an empty string.
    return any ? string.Join("|", values) : "";
  }

  internal static void Write(ItemDrop.ItemData item, string stamp)
  {
    // Write every non-empty slot from the delimited form and skip missing ones.
    if (item?.m_customData == null || string.IsNullOrEmpty(stamp)) return;
    var parts = stamp.Split('|');
    // Extra parts are ignored, and keys with no part left or an empty part keep their current
    // value.
    for (var i = 0; i < Keys.Length && i < parts.Length; i++)
      if (parts[i].Length > 0) item.m_customData[Keys[i]] = parts[i];
  }

  /// <summary>
  /// The item the oven is given when none was passed: the first stack in the user's
  /// inventory that matches one of the oven's conversions.
  /// </summary>
  internal static ItemDrop.ItemData Given(Smelter smelter, Humanoid user,
    ItemDrop.ItemData item)
  {
    // A passed item is used as given; with no user, nothing can be looked up.
    if (item != null || user == null) return item;
    // Conversions are tried in the smelter's order and the first match wins.
    foreach (var conversion in smelter.m_conversion)
      if (conversion.m_from != null)
      {
        var given = user.GetInventory()
          .GetItem(conversion.m_from.m_itemData.m_shared.m_name);
        if (given != null) return given;
      }
    return null;
  }
}

[HarmonyPatch(typeof(Smelter), "OnAddOre")]
internal static class OvenAddOreStampPatch
{
  /// <summary>
  /// __1 and __2 bind the second and third arguments of OnAddOre by position.
  /// </summary>
  private static void Prefix(Smelter __instance, Humanoid __1, ItemDrop.ItemData __2)
  {
    var machine = OvenMachine.Of(__instance);
    if (!machine) return;
    var stamp = OvenStamp.Read(OvenStamp.Given(__instance, __1, __2));
    if (stamp.Length > 0) machine.SetIncoming(stamp);
  }

  private static void Postfix(Smelter __instance, bool __result)
  {
    // A failed add clears the incoming stamp, so it can't attach to a later add.
    if (__result) return;
    var machine = OvenMachine.Of(__instance);
    if (machine) machine.ClearIncoming();
  }
}

[HarmonyPatch(typeof(Smelter), "RPC_AddOre")]
internal static class OvenQueueStampPatch
{
  /// <summary>
  /// __state carries the queue length from this Prefix to the Postfix of the same call.
  /// </summary>
  private static void Prefix(Smelter __instance, out int __state)
  {
    // Remember how many stamps were queued before the add.
    var machine = OvenMachine.Of(__instance);
    __state = machine != null ? machine.QueueLength() : 0;
  }

  private static void Postfix(Smelter __instance, int __state)
  {
    var machine = OvenMachine.Of(__instance);
    if (machine == null) return;
    machine.StampQueued(__state);
  }
}

[HarmonyPatch(typeof(Smelter), "RemoveOneOre")]
internal static class OvenRemoveStampPatch
{
  // Stamp the cooked item before the finished entry leaves the queue.
  private static void Prefix(Smelter __instance)
  {
    var machine = OvenMachine.Of(__instance);
    if (machine) machine.StampFinished();
  }
}
