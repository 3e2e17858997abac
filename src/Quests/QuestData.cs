/*
 * What the catalog describes: quests, their objectives, rewards and spawns, and the states a quest
 * and the kinds an objective can have. The collections are created here, since the catalog's
 * initializers add to them.
 */
using System.Collections.Generic;

namespace RootsAndRemedies.Foods.Quests
{
    /// <summary>
    /// The states in declaration order; an unset QuestState field reads as Locked, the first
    /// member.
    /// </summary>
    internal enum QuestState
    {
        Locked,
        Available,
        Active,
        Done
    }

    /// <summary>
    /// What an objective asks of the player. ObjectiveDef carries the fields of every kind
    /// together, so one objective may leave many of them at their defaults.
    /// </summary>
    internal enum ObjectiveKind
    {
        Marker,
        ReachNear,
        Pickup,
        TurnIn,
        KillTracked,
        ReadLetter,
        Gather,
        GoToTrader,
        Deliver,
        EnterDungeon,
        Trail,
        Inspect,
        KillGroup,
        DestroyNests,
        PlaceBait,
        HideNear,
        WaitInside,
        LeaveDungeon,
        BirdKill,
        NearSite,
        KillBoss,
        ReachAtNight,
        Collect,
        Near,
        EnterByBoat,
        Encounter,
        EncounterWait,
        EncounterKill,
        GoToZone,
        PatrolHops
    }

    /// <summary>
    /// An item prefab name with an amount, fixed by the constructor; the same shape serves a
    /// quest's Rewards and GiveOnAccept and an objective's Needs.
    /// </summary>
    internal sealed class RewardDef
    {
        internal readonly string Prefab;
        internal readonly int Amount;

        // A kept item is checked for but not taken.
        internal readonly bool Keep;

        internal RewardDef(string prefab, int amount, bool keep)
        {
            Prefab = prefab;
            Amount = amount;
            Keep = keep;
        }
    }

    /// <summary>
    /// A prefab to spawn, how many and at which level, as listed in an objective's Spawns; fixed
    /// once built.
    /// </summary>
    internal sealed class SpawnDef
    {
        internal readonly string Prefab;
        internal readonly int Count;
        internal readonly int Level;

        internal SpawnDef(string prefab, int count, int level)
        {
            Prefab = prefab;
            Count = count;
            Level = level;
        }
    }

    /// <summary>
    /// Objectives run by index: QuestProgress.Step points into this list, and a step at or past its
    /// count has no current objective, which is why QuestItems.Read checks the bound before
    /// indexing.
    /// </summary>
    internal sealed class QuestDef
    {
        internal string Id;
        internal string TraderId;
        internal string Title;
        internal string PreReqId;
        internal string Description;
        internal string ProgressText;
        internal string CompleteText;
        internal string IntroVariant;
        internal readonly Dictionary<string, string> CompleteVariants = new Dictionary<string, string>();
        internal readonly List<string> Requirements = new List<string>();
        internal readonly List<RewardDef> Rewards = new List<RewardDef>();
        internal readonly List<RewardDef> GiveOnAccept = new List<RewardDef>();
        internal readonly List<ObjectiveDef> Objectives = new List<ObjectiveDef>();
    }

    /// <summary>
    /// One step of a quest, with plain fields set by the catalog's initializers; Radius, Seconds
    /// and the other floats stay 0 unless set.
    /// </summary>
    internal sealed class ObjectiveDef
    {
        internal string Text;
        internal ObjectiveKind Kind;
        internal float Radius;
        internal float Observe;
        internal float NearBuffer;
        internal float Seconds;
        internal float FleeDistance;
        /// <summary>
        /// Starts at 1, so an objective that sets no count asks for a single one.
        /// </summary>
        internal int Count = 1;
        internal string Item;
        internal string Look;
        internal string Prompt;
        internal string GiveItem;
        internal string NeedItem;
        internal string Group;
        internal string Biome;
        internal string Creature;
        internal string TargetTrader;
        internal string Dialogue;
        internal string ReadTitle;
        internal string ReadText;

        // Where the objective's spot is stored in the quest's variables.
        internal string SiteKey = "site";
        internal int TrailFrom;

        // The step a flight sends the quest back to; negative: none.
        internal int FleeResetsTo = -1;
        /// <summary>
        /// These two start true, unlike the other flags, so an objective turns them off by setting
        /// them false.
        /// </summary>
        internal bool NeedInterior = true;
        internal bool Circle = true;
        internal bool KeepObject;
        internal bool Persist;
        internal bool InDungeon;
        internal bool NoModel;
        /// <summary>
        /// Null unless the catalog sets it, while the lists below always exist.
        /// </summary>
        internal string[] Pages;
        internal float OffsetX;
        internal float OffsetZ;
        internal float Spacing;
        internal readonly List<RewardDef> Needs = new List<RewardDef>();
        internal readonly List<string> TrackKeys = new List<string>();
        internal readonly List<SpawnDef> Spawns = new List<SpawnDef>();
        internal readonly Dictionary<string, string> TextByOutcome = new Dictionary<string, string>();
    }
}
