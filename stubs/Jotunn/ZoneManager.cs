// Stand-in for the Jotunn library's zone registry (Jotunn.Managers.ZoneManager): its event for a world's ZoneSystem.
using System;

namespace Jotunn.Managers;

public class ZoneManager
{
    // Raised each time a world's ZoneSystem is set up, with ZNetScene there.
    public static event Action OnVanillaLocationsAvailable;

    internal static Action VanillaLocationsAvailable => OnVanillaLocationsAvailable;
}
