/*
 * Holds a fixed table of food entries and the type that describes them. Each entry in
 * FoodCatalog.All is a tier-1 FoodDefinition built with the six-argument constructor, so its Base
 * is itself and its generic, material and feast flags are false. WithTier derives tier 2 and 3
 * copies that keep the entry's Id, Source, Effect and Attribute but add a tier label to the name
 * and a "_T" suffix to the prefab. Smoked and the flag properties always read the tier-1 root. The
 * attribute text carries a "1%" that FoodRules.Attribute rewrites per tier.
 */
namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// Ids skip numbers (F10 to F12, F14 and others are absent), so an id is valid only if it
    /// appears here verbatim; FoodCommandRequest.Parse rejects any other token starting with F.
    /// </summary>
    internal static class FoodCatalog
    {
        /// <summary>
        /// Smoked-versus-dried is not stored per entry: it follows from the name, so "Smoked Wolf
        /// Jerky" and "Twice-Smoked Fish" count as smoked and "Dried Salad" as dried. The last
        /// argument is the tier-1 attribute text; for tier 2, FoodRules.Attribute turns "Run
        /// stamina cost −1%" into "Run stamina cost −2%".
        /// </summary>
        internal static readonly FoodDefinition[] All = new[]
        {
            new FoodDefinition("F01", Tr.N("Smoked Boar Jerky"), "BoarJerky", "RNR_F01_SmokedBoarJerky", "attack stamina", Tr.N("Attack stamina cost −1%")),
            new FoodDefinition("F02", Tr.N("Smoked Minced Meat Sauce"), "MinceMeatSauce", "RNR_F02_SmokedMincedMeatSauce", "attack stamina", Tr.N("Attack stamina cost −1%")),
            new FoodDefinition("F03", Tr.N("Dried Queen's Jam"), "QueensJam", "RNR_F03_DriedQueensJam", "run stamina", Tr.N("Run stamina cost −1%")),
            new FoodDefinition("F04", Tr.N("Dried Carrot Soup"), "CarrotSoup", "RNR_F04_DriedCarrotSoup", "jump stamina", Tr.N("Jump stamina cost −1%")),
            new FoodDefinition("F05", Tr.N("Smoked Deer Stew"), "DeerStew", "RNR_F05_SmokedDeerStew", "block stamina", Tr.N("Block stamina cost −1%")),
            new FoodDefinition("F06", Tr.N("Dried Muckshake"), "ShocklateSmoothie", "RNR_F06_DriedMuckshake", "jump stamina", Tr.N("Jump stamina cost −1%")),
            new FoodDefinition("F07", Tr.N("Smoked Turnip Stew"), "TurnipStew", "RNR_F07_SmokedTurnipStew", "block stamina", Tr.N("Block stamina cost −1%")),
            new FoodDefinition("F08", Tr.N("Smoked Sausages"), "Sausages", "RNR_F08_SmokedSausages", "attack stamina", Tr.N("Attack stamina cost −1%")),
            new FoodDefinition("F09", Tr.N("Smoked Black Soup"), "BlackSoup", "RNR_F09_SmokedBlackSoup", "block stamina", Tr.N("Block stamina cost −1%")),
            new FoodDefinition("F13", Tr.N("Smoked Serpent Stew"), "SerpentStew", "RNR_F13_SmokedSerpentStew", "block stamina", Tr.N("Block stamina cost −1%")),
            new FoodDefinition("F15", Tr.N("Smoked Wolf Jerky"), "WolfJerky", "RNR_F15_SmokedWolfJerky", "run stamina", Tr.N("Run stamina cost −1%")),
            new FoodDefinition("F16", Tr.N("Smoked Wolf Skewer"), "WolfMeatSkewer", "RNR_F16_SmokedWolfMeatSkewer", "attack stamina", Tr.N("Attack stamina cost −1%")),
            new FoodDefinition("F17", Tr.N("Smoked Eyescream"), "Eyescream", "RNR_F17_SmokedEyescream", "eitr cost", Tr.N("Eitr cost when casting −1%")),
            new FoodDefinition("F19", Tr.N("Smoked Fish Wraps"), "FishWraps", "RNR_F19_SmokedFishWraps", "run stamina", Tr.N("Run stamina cost −1%")),
            new FoodDefinition("F20", Tr.N("Smoked Lox Meat Pie"), "LoxPie", "RNR_F20_SmokedLoxPie", "block stamina", Tr.N("Block stamina cost −1%")),
            new FoodDefinition("F21", Tr.N("Smoked Blood Pudding"), "BloodPudding", "RNR_F21_SmokedBloodPudding", "jump stamina", Tr.N("Jump stamina cost −1%")),
            new FoodDefinition("F23", Tr.N("Smoked Meat Platter"), "MeatPlatter", "RNR_F23_SmokedMeatPlatter", "attack stamina", Tr.N("Attack stamina cost −1%")),
            new FoodDefinition("F24", Tr.N("Smoked Honey-Glazed Chicken"), "HoneyGlazedChicken", "RNR_F24_SmokedHoneyGlazedChicken", "dodge stamina", Tr.N("Dodge stamina cost −1%")),
            new FoodDefinition("F25", Tr.N("Smoked Misthare Supreme"), "MisthareSupreme", "RNR_F25_SmokedMisthareSupreme", "dodge stamina", Tr.N("Dodge stamina cost −1%")),
            new FoodDefinition("F26", Tr.N("Dried Salad"), "Salad", "RNR_F26_DriedSalad", "run stamina", Tr.N("Run stamina cost −1%")),
            new FoodDefinition("F27", Tr.N("Smoked Mushroom Omelette"), "MushroomOmelette", "RNR_F27_SmokedMushroomOmelette", "jump stamina", Tr.N("Jump stamina cost −1%")),
            new FoodDefinition("F28", Tr.N("Smoked Fish 'n' Bread"), "FishAndBread", "RNR_F28_SmokedFishAndBread", "run stamina", Tr.N("Run stamina cost −1%")),
            new FoodDefinition("F29", Tr.N("Smoked Stuffed Mushroom"), "MagicallyStuffedShroom", "RNR_F29_SmokedStuffedMushroom", "eitr cost", Tr.N("Eitr cost when casting −1%")),
            new FoodDefinition("F30", Tr.N("Dried Yggdrasil Porridge"), "YggdrasilPorridge", "RNR_F30_DriedYggdrasilPorridge", "eitr cost", Tr.N("Eitr cost when casting −1%")),
            new FoodDefinition("F31", Tr.N("Smoked Seeker Aspic"), "SeekerAspic", "RNR_F31_SmokedSeekerAspic", "eitr cost", Tr.N("Eitr cost when casting −1%")),
            new FoodDefinition("F33", Tr.N("Smoked Fiery Svinstew"), "FierySvinstew", "RNR_F33_SmokedFierySvinstew", "block stamina", Tr.N("Block stamina cost −1%")),
            new FoodDefinition("F34", Tr.N("Smoked Mashed Meat"), "MashedMeat", "RNR_F34_SmokedMashedMeat", "attack stamina", Tr.N("Attack stamina cost −1%")),
            new FoodDefinition("F35", Tr.N("Smoked Piquant Pie"), "PiquantPie", "RNR_F35_SmokedPiquantPie", "dodge stamina", Tr.N("Dodge stamina cost −1%")),
            new FoodDefinition("F36", Tr.N("Dried Spicy Marmalade"), "SpicyMarmalade", "RNR_F36_DriedSpicyMarmalade", "run stamina", Tr.N("Run stamina cost −1%")),
            new FoodDefinition("F37", Tr.N("Dried Scorching Medley"), "ScorchingMedley", "RNR_F37_DriedScorchingMedley", "jump stamina", Tr.N("Jump stamina cost −1%")),
            new FoodDefinition("F38", Tr.N("Smoked Roasted Crust Pie"), "RoastedCrustPie", "RNR_F38_SmokedRoastedCrustPie", "jump stamina", Tr.N("Jump stamina cost −1%")),
            new FoodDefinition("F39", Tr.N("Dried Sizzling Berry Broth"), "SizzlingBerryBroth", "RNR_F39_DriedSizzlingBerryBroth", "eitr cost", Tr.N("Eitr cost when casting −1%")),
            new FoodDefinition("F40", Tr.N("Dried Sparkling Shroomshake"), "SparklingShroomshake", "RNR_F40_DriedSparklingShroomshake", "eitr cost", Tr.N("Eitr cost when casting −1%")),
            new FoodDefinition("F41", Tr.N("Dried Marinated Greens"), "MarinatedGreens", "RNR_F41_DriedMarinatedGreens", "dodge stamina", Tr.N("Dodge stamina cost −1%")),
            new FoodDefinition("F43", Tr.N("Smoked Seal Blubber"), "CookedSealBlubber", "RNR_F43_SmokedCookedSealBlubber", "block stamina", Tr.N("Block stamina cost −1%")),
            new FoodDefinition("F44", Tr.N("Smoked Moose Meat"), "CookedMooseMeat", "RNR_F44_SmokedCookedMooseMeat", "attack stamina", Tr.N("Attack stamina cost −1%")),
            new FoodDefinition("F45", Tr.N("Dried Kale Chips"), "KaleChips", "RNR_F45_DriedKaleChips", "jump stamina", Tr.N("Jump stamina cost −1%")),
            new FoodDefinition("F46", Tr.N("Dried Baked Poteitr"), "BakedPoteitr", "RNR_F46_DriedBakedPoteitr", "stamina regeneration", "Stamina regeneration +1%"),
            new FoodDefinition("F47", Tr.N("Dried Oat Milk"), "OatMilk", "RNR_F47_DriedOatMilk", "stamina regeneration", "Stamina regeneration +1%"),
            new FoodDefinition("F48", Tr.N("Dried Lingonberry Juice"), "Lingondricka", "RNR_F48_DriedLingondricka", "run stamina", Tr.N("Run stamina cost −1%")),
            new FoodDefinition("F49", Tr.N("Twice-Smoked Moose Meat"), "SmokedMooseMeat", "RNR_F49_SmokedSmokedMooseMeat", "attack stamina", Tr.N("Attack stamina cost −1%")),
            new FoodDefinition("F50", Tr.N("Twice-Smoked Fish"), "SmokedFish", "RNR_F50_SmokedSmokedFish", "dodge stamina", Tr.N("Dodge stamina cost −1%")),
            new FoodDefinition("F51", Tr.N("Smoked Meatballs and Poteitr"), "MeatballsMashedPoteitr", "RNR_F51_SmokedMeatballsMashedPoteitr", "block stamina", Tr.N("Block stamina cost −1%")),
            new FoodDefinition("F52", Tr.N("Smoked Meat in Bread"), "MooseKebab", "RNR_F52_SmokedMooseKebab", "run stamina", Tr.N("Run stamina cost −1%")),
            new FoodDefinition("F53", Tr.N("Smoked Fish Soup"), "FishSoup", "RNR_F53_SmokedFishSoup", "dodge stamina", Tr.N("Dodge stamina cost −1%")),
            new FoodDefinition("F54", Tr.N("Smoked Seal Meat Soup"), "SealSoup", "RNR_F54_SmokedSealSoup", "block stamina", Tr.N("Block stamina cost −1%")),
            new FoodDefinition("F55", Tr.N("Dried Oatmeal"), "OatmealLingonberryJam", "RNR_F55_DriedOatmealLingonberryJam", "stamina regeneration", "Stamina regeneration +1%"),
            new FoodDefinition("F56", Tr.N("Smoked Pancakes"), "Pancakes", "RNR_F56_SmokedPancakes", "eitr cost", Tr.N("Eitr cost when casting −1%")),
            new FoodDefinition("F57", Tr.N("Smoked Oven Pancake"), "OvenPancake", "RNR_F57_SmokedOvenPancake", "jump stamina", Tr.N("Jump stamina cost −1%"))
        };
    }

    /// <summary>
    /// One food variant. A tier-1 entry is its own Base; tier copies are separate instances whose
    /// Base points to that root, and data shared across tiers is read through Base.
    /// </summary>
    internal sealed class FoodDefinition
    {
        /// <summary>
        /// Set once by a constructor. Id, Source, Effect and Attribute are copied unchanged into
        /// tier copies, while Name and Prefab gain tier suffixes.
        /// </summary>
        internal readonly string Id, Name, Source, Prefab, Effect, Attribute;
        /// <summary>
        /// Always 1 for instances built by the public constructors; only the private copy
        /// constructor sets another value.
        /// </summary>
        internal readonly int Tier;
        internal readonly FoodDefinition Base;
        /// <summary>
        /// These are the only writable fields and no constructor assigns them, so they start at 0
        /// and null on every instance, tier copies included.
        /// </summary>
        internal float BaseDuration;
        internal string BaseName, Display;

        /// <summary>
        /// Because a tier-1 entry's Base is itself, it reads its own private field here, and a copy
        /// made by WithTier reads the same root field, so the flags only need to be set on the
        /// root.
        /// </summary>
        internal bool Generic => Base.generic;       // inherited by tier copies
        internal bool Material => Base.material;
        internal bool Feast => Base.feast;
        /// <summary>
        /// These three become true only through the nine-argument constructor; on tier copies they
        /// stay false and are read only via Base.
        /// </summary>
        private bool generic;
        private bool material;
        private bool feast;
        private bool? smokeFlag;            // override; null = derive from the Smoked name prefix

        /// <summary>
        /// Basic constructor used by the catalog: tier 1, no smoke override, so Smoked falls back
        /// to the name prefix.
        /// </summary>
        internal FoodDefinition(string id, string name, string source, string prefab, string effect, string attribute)
        { Id = id; Name = name; Source = source; Prefab = prefab; Effect = effect; Attribute = attribute; Tier = 1; Base = this; }

        /// <summary>
        /// Marks the entry as generic and fixes the smoke flag explicitly, so Smoked no longer
        /// depends on the name. The chained this(...) call runs first and sets Base to this.
        /// </summary>
        internal FoodDefinition(string id, string name, string source, string prefab, string effect, string attribute,
            bool smoke, bool material, bool feast)
            : this(id, name, source, prefab, effect, attribute)
        { generic = true; smokeFlag = smoke; this.material = material; this.feast = feast; }

        /// <summary>
        /// Builds a tier copy from b, which WithTier always passes as the root. For F01 at tier 2
        /// this gives Name "Smoked Boar Jerky [Fine]" (label from FoodRules.TierLabel) and Prefab
        /// "RNR_F01_SmokedBoarJerky_T2", with the same Id as the root.
        /// </summary>
        private FoodDefinition(FoodDefinition b, int tier)
        {
            Id = b.Id; Name = b.Name + " [" + FoodRules.TierLabel(tier) + "]";
            Source = b.Source; Prefab = b.Prefab + "_T" + tier; Effect = b.Effect; Attribute = b.Attribute;
            Tier = tier; Base = b;
        }

        /// <summary>
        /// Tier 1 or below returns the root itself; higher tiers allocate a new copy on each call.
        /// Copies are built from Base, so calling WithTier on a copy never stacks suffixes. No
        /// upper bound is applied here: tier 4 would get the "Best" label and a "_T4" prefab.
        /// </summary>
        internal FoodDefinition WithTier(int tier) => tier > 1 ? new FoodDefinition(Base, tier) : Base;

        /// <summary>
        /// Checked on the tier-1 name, so a copy's bracketed suffix never affects it. Only a
        /// leading "Smoked" or "Twice-Smoked" counts.
        /// </summary>
        internal bool Smoked => Base.smokeFlag ?? (Base.Name.StartsWith("Smoked") || Base.Name.StartsWith("Twice-Smoked"));
    }
}
