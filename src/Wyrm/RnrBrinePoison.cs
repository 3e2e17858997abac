/*
 * A poison status effect that calls AddDamage with 50 on setup.
 */
using Jotunn.Configs;

namespace RootsAndRemedies.Foods.Wyrm;

internal sealed class RnrBrinePoison : SE_Poison
{
    public override void Setup(Character character)
    {
        base.Setup(character);
        AddDamage(50f);
    }
}
