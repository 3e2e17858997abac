// Stand-in for the ImmersiveTrader mod: a loadable plug-in that other mods find in the loader's plug-in table,
// and that places its traders in the world when it starts.
using BepInEx;

namespace ImmersiveTrader;

[BepInPlugin("welbevik.immersivetrader", "ImmersiveTrader", "1.2.0")]
public class Plugin : BaseUnityPlugin
{
    private void Awake() => Trader.PlaceAll();
}
