/*
 * Holds every quest of six givers in one static list of QuestDef objects, filled by a collection
 * initializer the first time the class is touched, plus two lookups over it. The quests form one
 * chain per giver. The first quest of each chain has no PreReqId, and each later quest names the
 * Id of the quest before it. Inside a quest the objectives are listed in play order, and an item
 * id handed out by one objective or by GiveOnAccept reappears in a later Needs, NeedItem or TurnIn
 * entry. ForTrader filters the list by TraderId and Get finds one quest by Id; neither checks that
 * ids, links or counts agree.
 */
using System.Collections.Generic;
using System.Linq;

namespace RootsAndRemedies.Foods.Quests
{
    // All quests in the game.
    internal static class QuestCatalog
    {
        private const string Long =
            "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do " +
            "eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut " +
            "enim ad minim veniam, quis nostrud exercitation ullamco laboris " +
            "nisi ut aliquip ex ea commodo consequat. ";

        /// <summary>
        /// Thirty entries, five per giver, grouped by giver in chain order. readonly fixes only the
        /// field reference: the List itself can still be changed by any code in the assembly, and
        /// both lookups read it as it is at that moment. ForTrader uses a deferred Where, so a
        /// changed list shows up at enumeration time, not at call time. Every cross-reference here
        /// is a plain string: PreReqId, TargetTrader, item ids, Group and SiteKey values. A typo
        /// compiles and simply never matches, so when renaming an id, search the whole list for
        /// every use of it.
        /// </summary>
        internal static readonly List<QuestDef> All = new List<QuestDef>
        {
            // Midka's Apothecary. Progression chain:
            // midka_q1_supplies -> midka_q2_miki -> midka_q3_rudy
            // -> midka_q4_matcha -> midka_q5_ectoplasm
            new QuestDef
            {
                // Head of the midka chain: it sets no PreReqId, and midka_q2_miki names this Id as
                // its prerequisite. Requirements holds display lines only, and nothing in this
                // file compares them with the Rewards or Needs lists, so they have to be kept in
                // step by hand. RNR_MidkaSupplies, picked up here, is named again by this quest's
                // TurnIn, by the TurnIn of midka_q2_miki and by both the Gather and the Deliver of
                // midka_q3_rudy. Changing that item id therefore means editing four later places.
                Id = "midka_q1_supplies",
                TraderId = "midka",
                Title = "For a Darker Day",
                Description =
                    "Friend, I need a favor. A serious one this time.\n\n" +
                    "Years ago, during the war, I hid a crate of medical supplies " +
                    "in the Black Forest. Bandages, herbs, salves... enough to keep a " +
                    "few stubborn warriors alive when common sense had already failed them. " +
                    "I buried it away for a darker day.\n\n" +
                    "Well, that darker day has come.\n\n" +
                    "My old friend Miki Ninety is fighting trolls again and he needs those supplies. " +
                    "Why Miki Ninety, you ask? Ah! That's a story! They say he once killed ninety warriors with a single arrow. " +
                    "Ninety! One arrow! And the man has been cross-eyed since birth! " +
                    "Nobody knows which of the ninety he was actually aiming at.\n\n" +
                    "He went off to continue his war against the trolls, " +
                    "and knowing Miki, he'll need every bandage in that crate.\n\n" +
                    "I marked the old hiding place on your map. " +
                    "Look for a ruined stone house in the Black Forest. " +
                    "The supplies should still be there... unless the Greydwarfs have learned medicine.",
                ProgressText =
                    "The crate should be somewhere around that old stone house in the Black Forest. " +
                    "I hid it well. War teaches you that much.",
                CompleteText =
                    "You found it! Still sealed too. Good. Very good.\n\n" +
                    "Keep hold of it for now. " +
                    "Miki will need it more than I do. " +
                    "And knowing him, probably sooner rather than later.",
                Requirements =
                {
                    "Find the ruined stone house",
                    "Search it for the crate"
                },
                Rewards =
                {
                    new RewardDef("Coins", 100, false),
                    new RewardDef("LeatherScraps", 10, false),
                    new RewardDef("MeadHealthMinor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // The four objectives run in this order: a Marker, a ReachNear with
                        // Observe 30, a Pickup of the crate and a TurnIn. The first three all use
                        // Radius 50, so changing the search area means changing them together. The
                        // Pickup Item and the TurnIn Needs entry must name the same id,
                        // RNR_MidkaSupplies, or the crate that was picked up can never match the
                        // hand-in. That Needs entry passes true as the third RewardDef argument,
                        // as does midka_q2_miki's entry for the same crate. The entries for it in
                        // midka_q3_rudy pass false, and so does every other RewardDef in the
                        // catalog.
                        Text = "Search for Midka's old hiding place",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Find the ruined stone house",
                        Kind = ObjectiveKind.ReachNear, Radius = 50, Observe = 30
                    },
                    new ObjectiveDef
                    {
                        Text = "Search the building for Midka's medical supplies",
                        Kind = ObjectiveKind.Pickup, Item = "RNR_MidkaSupplies", Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Return to Midka with the crate",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("RNR_MidkaSupplies", 1, true) }
                    }
                }
            },
            new QuestDef
            {
                Id = "midka_q2_miki",
                TraderId = "midka",
                Title = "Ninety to One",
                PreReqId = "midka_q1_supplies",
                Description =
                    "Now about Miki.\n\n" +
                    "He left early this morning. Said he had found the troll responsible for what happened to his friend Troldad and that he was going to settle the matter personally.\n\n" +
                    "You know Troldad, yes? Miki always had a soft spot for him. When he heard how the trolls treated the poor bastard, he decided the entire species had offended him personally.\n\n" +
                    "Take the medical supplies and find Miki. He was tracking a troll toward one of their caves in the Black Forest.\n\n" +
                    "And don't worry too much. This is Miki Ninety we're talking about! Ninety warriors with one arrow! Cross-eyed!\n\n" +
                    "What could possibly go wrong?",
                ProgressText =
                    "Find Miki and give him the supplies. Look for the troll cave I marked. " +
                    "If you hear shouting, arrows, or someone loudly explaining how good an archer he is, you're probably close.",
                CompleteText =
                    "...He's dead?\n" +
                    "The troll ate him?\n" +
                    "And this is his letter?\n" +
                    "...\n" +
                    "Typical Miki. Even dying wasn't enough to stop him from boasting about his aim.\n\n" +
                    "Give me the letter. And the crate too. " +
                    "He certainly won't be needing the bandages anymore.\n\n" +
                    "Rest well, you cross-eyed lunatic.",
                Requirements =
                {
                    "Midka's medical supplies",
                    "A way to kill a 2-star Troll"
                },
                Rewards =
                {
                    new RewardDef("Coins", 100, false),
                    new RewardDef("RNR_Clay", 1, false),
                    new RewardDef("Upgrader0Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // The KillTracked step uses the single track key troll. It is the only
                        // objective in the catalog that sets NeedInterior, and it sets it
                        // explicitly to false. The letter comes from the Pickup of RNR_MikiLetter,
                        // followed by a ReadLetter step that sets no other field. The TurnIn needs
                        // both the letter and the crate. None of this quest's steps hands the
                        // crate out again, so the crate named in that TurnIn is the one from the
                        // Pickup in midka_q1_supplies. Every radius in this quest is 60, ten more
                        // than in the first quest.
                        Text = "Go find Miki Ninety",
                        Kind = ObjectiveKind.Marker, Radius = 60
                    },
                    new ObjectiveDef
                    {
                        Text = "Look for the Troll Cave",
                        Kind = ObjectiveKind.ReachNear, Radius = 60, Observe = 25
                    },
                    new ObjectiveDef
                    {
                        Text = "Kill the Troll at the cave entrance",
                        Kind = ObjectiveKind.KillTracked,
                        TrackKeys = { "troll" },
                        NeedInterior = false, Radius = 60
                    },
                    new ObjectiveDef
                    {
                        Text = "Go inside and look for Miki",
                        Kind = ObjectiveKind.Pickup,
                        Item = "RNR_MikiLetter", Radius = 60
                    },
                    new ObjectiveDef
                    {
                        Text = "Read Miki Ninety's letter",
                        Kind = ObjectiveKind.ReadLetter
                    },
                    new ObjectiveDef
                    {
                        Text = "Return to Midka with the letter and medical supplies",
                        Kind = ObjectiveKind.TurnIn,
                        Needs =
                        {
                            new RewardDef("RNR_MikiLetter", 1, false),
                            new RewardDef("RNR_MidkaSupplies", 1, true)
                        }
                    }
                }
            },
            new QuestDef
            {
                Id = "midka_q3_rudy",
                TraderId = "midka",
                Title = "Someone Who Can Still Use Them",
                PreReqId = "midka_q2_miki",
                Description =
                    "I've been looking at that crate since you left.\n\n" +
                    "Bandages, salves, herbs... " +
                    "I packed all of it for a man who is now bones in a troll cave.\n\n" +
                    "No point letting good medicine gather dust because I feel sentimental.\n\n" +
                    "Take the crate to Rudy Warg. " +
                    "He hunts trolls too, though unlike Miki he usually remembers that trolls can hit back.\n\n" +
                    "And while you're at it, take him ten raspberries, ten mushrooms and two thistle from me. " +
                    "He says they come in handy against the greedy trolls. " +
                    "Nothing lures a glutton like a snack.\n\n" +
                    "Rudy will put these supplies to better use than either of us. " +
                    "Give them to him, then come back and tell me they arrived safely.",
                ProgressText =
                    "Take the medical supplies to Rudy Warg, along with ten raspberries, ten mushrooms and two thistle. He spends enough time hunting trolls that I'm sure he'll eventually need every last bandage.",
                CompleteText =
                    "Good. Rudy has them? Then Miki's preparations weren't entirely wasted after all.\n\n" +
                    "Medicine belongs with the living. The dead have very little use for bandages.",
                Requirements =
                {
                    "Midka's medical supplies",
                    "10 Raspberries",
                    "10 Mushrooms",
                    "2 Thistle"
                },
                Rewards =
                {
                    new RewardDef("Coins", 125, false),
                    new RewardDef("RNR_SunflowerSeeds", 3, false),
                    new RewardDef("MeadHealthMinor", 1, false),
                    new RewardDef("Upgrader0Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // The Gather and the Deliver carry identical Needs: one crate, 10
                        // Raspberry, 10 Mushroom and 2 Thistle, matching the counts in
                        // Requirements and in the quest text. A count changed in one place has to
                        // change in all four: both Needs lists, the Requirements lines and the
                        // Description and ProgressText strings. GoToTrader and Deliver both target
                        // rudy_warg, which is the TraderId of the Rudy chain further down, and the
                        // Deliver's Dialogue is that trader's reply. The closing TurnIn has no
                        // Needs, so the items of this quest are named only up to the Deliver step.
                        Text = "Gather supplies and a crate for Rudy",
                        Kind = ObjectiveKind.Gather,
                        Needs =
                        {
                            new RewardDef("RNR_MidkaSupplies", 1, false),
                            new RewardDef("Raspberry", 10, false),
                            new RewardDef("Mushroom", 10, false),
                            new RewardDef("Thistle", 2, false)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Take the supplies and gifts to Rudy Warg",
                        Kind = ObjectiveKind.GoToTrader,
                        TargetTrader = "rudy_warg", Radius = 25
                    },
                    new ObjectiveDef
                    {
                        Text = "Give them to Rudy Warg",
                        Kind = ObjectiveKind.Deliver,
                        TargetTrader = "rudy_warg",
                        Needs =
                        {
                            new RewardDef("RNR_MidkaSupplies", 1, false),
                            new RewardDef("Raspberry", 10, false),
                            new RewardDef("Mushroom", 10, false),
                            new RewardDef("Thistle", 2, false)
                        },
                        Dialogue =
                            "Midka sent this?\n" +
                            "Hmph. Miki's supplies. Heard what happened.\n" +
                            "Man talked too much, shot too much and apparently stood too close to trolls.\n\n" +
                            "Berries, mushrooms and thistle too? Good bait for the greedy ones. I'll put them to use.\n\n" +
                            "I'll use the rest as well. Tell Midka they won't go to waste."
                    },
                    new ObjectiveDef
                    {
                        Text = "Return to Midka",
                        Kind = ObjectiveKind.TurnIn
                    }
                }
            },
            new QuestDef
            {
                Id = "midka_q4_matcha",
                TraderId = "midka",
                Title = "Midka's Matcha",
                PreReqId = "midka_q3_rudy",
                Description =
                    "Enough war stories. " +
                    "All this talk of trolls, dead archers and old supplies has made me thirsty.\n\n" +
                    "I want my tea.\n\n" +
                    "Not just any tea. Matcha. My way.\n\n" +
                    "People tell me that what I make technically isn't matcha. " +
                    "Those people are welcome to make their own tea.\n\n" +
                    "Bring me ten raspberries, ten mushrooms, five dandelions and three leather scraps.\n\n" +
                    "Yes, leather scraps.\n\n" +
                    "No, you may not ask why.\n\n" +
                    "A healer is entitled to some professional secrets.",
                ProgressText =
                    "Ten raspberries, ten mushrooms, five dandelions and three leather scraps.\n" +
                    "And before you ask again: yes, the leather is necessary.",
                CompleteText =
                    "Perfect. Berries, mushrooms, dandelions... and the leather.\n\n" +
                    "You see? A balanced recipe.\n\n" +
                    "One day I'll explain what the leather is for.\n\n" +
                    "Today is not that day.",
                Requirements =
                {
                    "10 Raspberries",
                    "10 Mushrooms",
                    "5 Dandelions",
                    "3 Leather Scraps"
                },
                Rewards =
                {
                    new RewardDef("Coins", 125, false),
                    new RewardDef("RNR_MugwortSeeds", 3, false),
                    new RewardDef("Upgrader0Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // A Gather followed by a TurnIn with the same four Needs: 10 Raspberry, 10
                        // Mushroom, 5 Dandelion and 3 LeatherScraps. The same pair shape recurs in
                        // troldad_01, encek_03, mokra_01 and grimvald_q5. In each case the two
                        // lists are separate copies, not one shared object, so an edit to a count
                        // has to be repeated in the other list. LeatherScraps is also a reward of
                        // midka_q1_supplies, with count 10.
                        Text = "Collect the ingredients for Midka",
                        Kind = ObjectiveKind.Gather,
                        Needs =
                        {
                            new RewardDef("Raspberry", 10, false),
                            new RewardDef("Mushroom", 10, false),
                            new RewardDef("Dandelion", 5, false),
                            new RewardDef("LeatherScraps", 3, false)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Bring the ingredients to Midka",
                        Kind = ObjectiveKind.TurnIn,
                        Needs =
                        {
                            new RewardDef("Raspberry", 10, false),
                            new RewardDef("Mushroom", 10, false),
                            new RewardDef("Dandelion", 5, false),
                            new RewardDef("LeatherScraps", 3, false)
                        }
                    }
                }
            },
            new QuestDef
            {
                Id = "midka_q5_ectoplasm",
                TraderId = "midka",
                Title = "Medicine for the Dead",
                PreReqId = "midka_q4_matcha",
                Description =
                    "I've been thinking about something. " +
                    "Dangerous habit, I know.\n\n" +
                    "Ghosts.\n\n" +
                    "They appear in old burial chambers and ruins, they pass through walls, they glow, they scream, and somehow they continue existing despite the fairly serious medical condition of being dead.\n\n" +
                    "There must be something holding them together. " +
                    "Ectoplasm, spirit residue, whatever you want to call it.\n\n" +
                    "And if something can keep a corpse moving long after the body has failed... " +
                    "perhaps, in very small doses, it could teach us something about keeping living people alive.\n\n" +
                    "Or it could make my patients glow and scream.\n\n" +
                    "Science requires sacrifice. " +
                    "Preferably someone else's.\n\n" +
                    "I've heard of strange activity in an old Black Forest dungeon. " +
                    "Go there, find the source and bring me three samples of ectoplasm.",
                ProgressText =
                    "Three samples of ectoplasm. " +
                    "Look inside the dungeon I marked.\n" +
                    "And try not to become one of the specimens.",
                CompleteText =
                    "By the gods... look at this. It moves even when the bottle is still.\n" +
                    "Cold too. Very cold.\n\n" +
                    "I have absolutely no idea whether this will revolutionize medicine or kill the first person I test it on.\n\n" +
                    "Which means we're making progress.\n\n" +
                    "You did well. " +
                    "Keep your distance while I experiment.",
                Requirements =
                {
                    "3 Ectoplasm"
                },
                Rewards =
                {
                    new RewardDef("Coins", 150, false),
                    new RewardDef("DeerHide", 15, false),
                    new RewardDef("MeadHealthMinor", 1, false),
                    new RewardDef("Upgrader0Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // midka_q5_ectoplasm ends the midka chain; no quest names it as PreReqId.
                        // The steps run Marker, ReachNear (Radius 60, Observe 25), EnterDungeon,
                        // KillTracked, a Gather of 3 Ectoplasm and a TurnIn of the same 3. This
                        // KillTracked step lists three track keys, g0, g1 and g2, where
                        // midka_q2_miki lists one, and it sets neither Radius nor NeedInterior. No
                        // objective in this quest gives Ectoplasm; the Gather step only names it
                        // with a count.
                        Text = "Search for the haunted dungeon",
                        Kind = ObjectiveKind.Marker, Radius = 60
                    },
                    new ObjectiveDef
                    {
                        Text = "Find the Black Forest dungeon",
                        Kind = ObjectiveKind.ReachNear, Radius = 60, Observe = 25
                    },
                    new ObjectiveDef
                    {
                        Text = "Enter the dungeon",
                        Kind = ObjectiveKind.EnterDungeon
                    },
                    new ObjectiveDef
                    {
                        Text = "Kill the paranormal entities",
                        Kind = ObjectiveKind.KillTracked,
                        TrackKeys = { "g0", "g1", "g2" }
                    },
                    new ObjectiveDef
                    {
                        Text = "Collect ectoplasm",
                        Kind = ObjectiveKind.Gather,
                        Needs = { new RewardDef("Ectoplasm", 3, false) }
                    },
                    new ObjectiveDef
                    {
                        Text = "Return to Midka with the ectoplasm",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("Ectoplasm", 3, false) }
                    }
                }
            },

            // Bearded Troldad. Chain: ...1 Jackie's Supper -> 2 The Dog Knows
            // -> 3 What Remains of the Clan -> 4 Jackie's Lost Toy
            // -> 5 Where Troldad Once Lived
            new QuestDef
            {
                Id = "troldad_01_jackies_supper",
                TraderId = "troldad",
                Title = "Jackie's Supper",
                Description =
                    "Sit down, friend. Mind the dog. That is Jackie, and he is not happy.\n\n" +
                    "Jackie only eats boar. Not deer, not fish, not the nice stew I make. Boar. " +
                    "He has been sitting by that empty bowl since dawn, staring at me. I don't like " +
                    "the way he is staring. He has a very good nose, that dog, and he is not shy about " +
                    "telling me I am useless.\n\n" +
                    "I wasn't always like this, you know. I was a big troll once, with a clan and a name " +
                    "people feared. Then came the stroke, and now I am small, and half of what I knew is fog. " +
                    "But Jackie never forgot me. So I will not let him go hungry.\n\n" +
                    "Bring me fresh boar meat. Enough for a proper supper. Before he decides I am the supper.",
                ProgressText =
                    "Still staring. Still waiting. Boar meat, friend. Fresh.",
                CompleteText =
                    "Ha! Look at him eat. That is the first time today he has looked at me like a friend.",
                Requirements = { "6 Raw Meat" },
                Rewards =
                {
                    new RewardDef("Coins", 100, false),
                    new RewardDef("Wood", 20, false),
                    new RewardDef("MeadStaminaMinor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        Text = "Gather fresh boar meat for Jackie",
                        Kind = ObjectiveKind.Gather,
                        Needs = { new RewardDef("RawMeat", 6, false) }
                    },
                    new ObjectiveDef
                    {
                        Text = "Bring the meat to Troldad before Jackie loses patience",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("RawMeat", 6, false) }
                    }
                }
            },
            new QuestDef
            {
                Id = "troldad_02_dog_knows",
                TraderId = "troldad",
                Title = "The Dog Knows",
                PreReqId = "troldad_01_jackies_supper",
                Description =
                    "After supper Jackie ran off, sniffed, dug, came back. Ran off again. Again and again. " +
                    "I think I know what he smells. My old satchel.\n\n" +
                    "I hid it somewhere in the Meadows when I was young. A boy's treasure box, you could say, though I was never much of a boy. But since the stroke, that place is only fog in my head. I can see a rock, a tree, a feeling. Nothing I could walk to.\n\n" +
                    "Jackie remembers better than I do. He remembers everything that smells of me. So I want you to follow him. Find the spot where he first dug, then follow the scent from there. Dogs are honest that way. They don't forget what matters.\n\n" +
                    "And when you find the satchel, dig it up gently. There are things in there I'd like to see again.",
                ProgressText = "Trust the dog's nose. Mine forgot long ago.",
                CompleteText =
                    "My satchel... I can smell my childhood on it. Good dog. Good friend.",
                Rewards =
                {
                    new RewardDef("Coins", 100, false),
                    new RewardDef("RoundLog", 10, false),
                    new RewardDef("RNR_SunflowerSeeds", 3, false),
                    new RewardDef("Upgrader0Weapon", 1, false)
                },
                Objectives =
                {
                    // progress 0: the start mound.
                    new ObjectiveDef
                    {
                        // The two Trail entries split one run of points by TrailFrom and Count.
                        // The first starts at 0 with Count 1, so it covers point 0. The second
                        // starts at 1, which is 0 + 1, and with Count 5 reaches 1 + 5 - 1 = 5.
                        // Together they cover points 0 through 5, six mounds, with no gap and no
                        // overlap. Adding a mound means raising the second Count while keeping its
                        // TrailFrom equal to the first entry's TrailFrom plus Count. Both entries
                        // use Look dug and Radius 12. The Inspect after them sets no SiteKey and
                        // gives RNR_Satchel, which the TurnIn needs.
                        Text = "Find where Jackie started digging",
                        Kind = ObjectiveKind.Trail, Count = 1, TrailFrom = 0,
                        Radius = 12, Look = "dug"
                    },
                    // progress 1..5: the mounds along the scent
                    new ObjectiveDef
                    {
                        Text = "Follow the scent Jackie picked up",
                        Kind = ObjectiveKind.Trail, Count = 5, TrailFrom = 1,
                        Radius = 12, Look = "dug"
                    },
                    new ObjectiveDef
                    {
                        Text = "Dig up Troldad's old satchel",
                        Kind = ObjectiveKind.Inspect, Look = "satchel",
                        Prompt = "Dig up the satchel", GiveItem = "RNR_Satchel"
                    },
                    new ObjectiveDef
                    {
                        Text = "Bring the satchel back to Troldad",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("RNR_Satchel", 1, false) }
                    }
                }
            },
            new QuestDef
            {
                Id = "troldad_03_clan_remains",
                TraderId = "troldad",
                Title = "What Remains of the Clan",
                PreReqId = "troldad_02_dog_knows",
                Description =
                    "These things in the satchel... they remind me where my clan lived.\n\n" +
                    "After the stroke they called me weak. Broken. A troll who couldn't lift a tree is no troll at all, they said. Then they threw me out. I walked a long way before I stopped being angry, and a longer way before I stopped being sad.\n\n" +
                    "There was an old stone house in the Black Forest, about five hundred paces from here. We kept watch from it, once. Maybe something of them is still there. A sign. A scrap. Anything.\n\n" +
                    "But the greydwarfs love old stone, friend. They will have made it theirs. Clear them out, and then look around the camp. I want to know what is left of the people who called me weak.",
                ProgressText =
                    "The stone house. Greydwarfs love old stone. Be careful.",
                CompleteText =
                    "The clan sign... and the hide. So this is all that is left of them. And they called me the weak one.",
                Rewards =
                {
                    new RewardDef("Coins", 125, false),
                    new RewardDef("RNR_Clay", 1, false),
                    new RewardDef("RNR_MugwortSeeds", 3, false),
                    new RewardDef("LeatherScraps", 10, false),
                    new RewardDef("MeadStaminaMinor", 1, false),
                    new RewardDef("Upgrader0Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // A Marker, then a KillGroup at SiteKey t with Radius 40 and nine SpawnDef
                        // entries. Greydwarf, Greydwarf_Shaman and Greydwarf_Elite each appear
                        // three times, the three copies differing only in the third argument: 1, 2
                        // and 3. Greydwarf alone passes 2 as the second argument; the others pass
                        // 1. The two Inspect steps use different site keys, site2 and site3, where
                        // most quests bind every site step to one key. They give RNR_ClanSign and
                        // RNR_TornHide, and the TurnIn needs exactly those two, so a changed
                        // GiveItem has to be mirrored in the Needs list.
                        Text = "Search the Black Forest for the stone house Troldad remembers",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Drive the Greydwarfs out of the ruins",
                        Kind = ObjectiveKind.KillGroup, SiteKey = "t", Radius = 40,
                        Spawns =
                        {
                            new SpawnDef("Greydwarf", 2, 1), new SpawnDef("Greydwarf", 2, 2),
                            new SpawnDef("Greydwarf", 2, 3), new SpawnDef("Greydwarf_Shaman", 1, 1),
                            new SpawnDef("Greydwarf_Shaman", 1, 2), new SpawnDef("Greydwarf_Shaman", 1, 3),
                            new SpawnDef("Greydwarf_Elite", 1, 1), new SpawnDef("Greydwarf_Elite", 1, 2),
                            new SpawnDef("Greydwarf_Elite", 1, 3)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Find the clan sign",
                        Kind = ObjectiveKind.Inspect, SiteKey = "site2", Look = "sign",
                        Prompt = "Take the clan sign", GiveItem = "RNR_ClanSign"
                    },
                    new ObjectiveDef
                    {
                        Text = "Find the torn hide",
                        Kind = ObjectiveKind.Inspect, SiteKey = "site3", Look = "hide",
                        Prompt = "Take the torn hide", GiveItem = "RNR_TornHide"
                    },
                    new ObjectiveDef
                    {
                        Text = "Tell Troldad what remains of his clan",
                        Kind = ObjectiveKind.TurnIn,
                        Needs =
                        {
                            new RewardDef("RNR_ClanSign", 1, false),
                            new RewardDef("RNR_TornHide", 1, false)
                        }
                    }
                }
            },
            new QuestDef
            {
                Id = "troldad_04_lost_toy",
                TraderId = "troldad",
                Title = "Jackie's Lost Toy",
                PreReqId = "troldad_03_clan_remains",
                Description =
                    "Jackie lost his toy.\n\n" +
                    "He carried it everywhere, slept next to it, growled at anyone who touched it. " +
                    "Me included. It is an ugly little thing. I don't even remember where it came from. " +
                    "But he loved it.\n\n" +
                    "Last time he still had it, we were walking past the abandoned houses in the Meadows. " +
                    "He sat down in one of them for a long while, and I thought he was only tired. " +
                    "Now he whines at the door every night and won't sleep.\n\n" +
                    "A dog who cannot sleep is a dog who cannot eat, and a dog who cannot eat... well, you know how that ends. " +
                    "Check the old houses. Find his toy and bring it back.",
                ProgressText = "He hasn't slept. Just whines at the door. Check the old houses.",
                CompleteText = "There it is! Look at him. Don't reach for it now, he will take your hand.",
                Rewards =
                {
                    new RewardDef("Coins", 125, false),
                    new RewardDef("FineWood", 10, false),
                    new RewardDef("RNR_FoxgloveFlowers", 3, false),
                    new RewardDef("Upgrader0Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // A Marker, one Inspect and a TurnIn. The Inspect sets no SiteKey and no
                        // Radius, and its GiveItem RNR_JackieToy is the item the TurnIn needs. Its
                        // Look value, toy, is a plain string like every other Look here, so a new
                        // value carries the same typo risk as any id. RNR_FoxgloveFlowers in the
                        // rewards also appears in the rewards of rudy_02 and mokra_03, each time
                        // with count 3.
                        Text = "Search the abandoned houses where Jackie wandered",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Find Jackie's lost toy",
                        Kind = ObjectiveKind.Inspect, Look = "toy",
                        Prompt = "Pick up the toy", GiveItem = "RNR_JackieToy"
                    },
                    new ObjectiveDef
                    {
                        Text = "Return the toy before Jackie growls at someone else",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("RNR_JackieToy", 1, false) }
                    }
                }
            },
            new QuestDef
            {
                Id = "troldad_05_former_home",
                TraderId = "troldad",
                Title = "Where Troldad Once Lived",
                PreReqId = "troldad_04_lost_toy",
                Description =
                    "One more thing, friend, and then I will stop asking.\n\n" +
                    "I don't remember where I lived before they exiled me. Only that it was near the clan ruins. " +
                    "A house, or a cave, I cannot even tell you which. A place that was mine.\n\n" +
                    "Find it. And leave this figurine there. A small thing, but then something of who I was " +
                    "will stay where I was. Even if nobody remembers it. Even if I never do.",
                ProgressText = "Near the ruins. Somewhere. My memory stops there.",
                CompleteText =
                    "So that is what is left. Thank you. Now that place remembers me, even if I don't remember it.",
                GiveOnAccept = { new RewardDef("RNR_Figurine", 1, false) },
                Rewards =
                {
                    new RewardDef("Coins", 150, false),
                    new RewardDef("RoundLog", 20, false),
                    new RewardDef("MeadStaminaMinor", 1, false),
                    new RewardDef("Upgrader0Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // troldad_05 ends the chain. RNR_Figurine appears only in this quest's
                        // GiveOnAccept list and as a NeedItem; no objective in the catalog gives
                        // it. The Trail has Count 3 from 0 with Spacing 25, the only Trail that
                        // sets Spacing. Both Inspect steps use SiteKey site. The first sets
                        // KeepObject and gives nothing. The second names the figurine through
                        // NeedItem and sets Persist, the only objective in the catalog with
                        // Persist. The TurnIn has no Needs, so the figurine is named only as that
                        // NeedItem.
                        Text = "Return to the grounds of Troldad's old clan",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Search the area for signs of Troldad's old life",
                        Kind = ObjectiveKind.Trail, Count = 3, TrailFrom = 0,
                        Radius = 12, Look = "camp", Spacing = 25
                    },
                    new ObjectiveDef
                    {
                        Text = "Find the remains of Troldad's old home",
                        Kind = ObjectiveKind.Inspect, SiteKey = "site", Look = "home",
                        Prompt = "Look through the remains", KeepObject = true
                    },
                    new ObjectiveDef
                    {
                        Text = "Leave the figurine where Troldad once lived",
                        Kind = ObjectiveKind.Inspect, SiteKey = "site", Look = "figurine",
                        Prompt = "Place the figurine", NeedItem = "RNR_Figurine", Persist = true
                    },
                    new ObjectiveDef
                    {
                        Text = "Tell Troldad what is left of his home",
                        Kind = ObjectiveKind.TurnIn
                    }
                }
            },

            // Rudy Warg. Chain of 5.
            new QuestDef
            {
                Id = "rudy_01_hunters_stock",
                TraderId = "rudy_warg",
                Title = "Cutting the Nests",
                Description =
                    "Sit. Not there, that is where the dog sleeps... no. Never mind. Listen.\n\n" +
                    "A good hunter starts the hunt before he leaves camp, and mine is going badly. " +
                    "Every game trail within a day's walk smells of greydwarf. The pines are crawling " +
                    "with them, and they keep coming because something keeps feeding them. Nests. " +
                    "Rotten piles of sticks and mud where the little beasts breed like rats.\n\n" +
                    "You cannot stalk a stag with a pack of greydwarfs chewing your boots. So we thin the " +
                    "pack where it starts. Find three nests in the Black Forest and tear them down.\n\n" +
                    "I won't mark them for you. A hunter finds his own prey. Look where the trees crowd " +
                    "close, listen for the chatter, follow the mess they leave. Three nests. Then come and " +
                    "tell me the woods are quieter.",
                ProgressText =
                    "Three nests, friend. Look where the trees crowd together and the ground is trampled. " +
                    "A hunter reads the forest, he doesn't wait for it to introduce itself.",
                CompleteText =
                    "Quiet. Hear that? Nothing chattering. That is the sound of a forest ready to be hunted. Well done.",
                Rewards =
                {
                    new RewardDef("Coins", 150, false),
                    new RewardDef("RNR_MugwortSeeds", 3, false),
                    new RewardDef("TrollHide", 3, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // Head of the rudy_warg chain. It has no Marker and no Trail; its only
                        // working step is DestroyNests with Count 3 and Biome BlackForest, and the
                        // count matches the three nests in the text. BlackForest is written as one
                        // word, the same spelling as the second BirdKill in rudy_04, which uses
                        // Meadows for its first. The TurnIn has no Needs. TrollHide with count 3
                        // is in the rewards of all five Rudy quests.
                        Text = "Tear down the greydwarf nests in the Black Forest",
                        Kind = ObjectiveKind.DestroyNests, Count = 3, Biome = "BlackForest"
                    },
                    new ObjectiveDef
                    {
                        Text = "Tell Rudy the woods are quieter",
                        Kind = ObjectiveKind.TurnIn
                    }
                }
            },
            new QuestDef
            {
                Id = "rudy_02_broken_trail",
                TraderId = "rudy_warg",
                Title = "The Broken Trail",
                PreReqId = "rudy_01_hunters_stock",
                Description =
                    "For three days I followed a big stag. Handsome beast, wide antlers, not a worry in " +
                    "the world. An easy trail, the kind you could follow blindfolded. And then it just " +
                    "stopped.\n\n" +
                    "Animals don't vanish. Something scared it, or got it. I won't walk in circles with " +
                    "my pride in my hands, so I'll tell you where I lost it and you read the rest yourself.\n\n" +
                    "Look for the signs. Broken branches, scuffed ground, blood on the leaves. Each one " +
                    "points to the next. The forest tells you everything, if you bother to look.\n\n" +
                    "Whatever scared that stag is still there at the end of the trail. Be ready for a fight when you find it.",
                ProgressText =
                    "Blood, broken branches, antlers. The forest tells you everything if you look.",
                CompleteText =
                    "Greydwarfs. Of course. Shame. That stag deserved a better end. And a better hunter.",
                Rewards =
                {
                    new RewardDef("Coins", 150, false),
                    new RewardDef("RNR_FoxgloveFlowers", 3, false),
                    new RewardDef("RNR_OysterMycelium", 1, false),
                    new RewardDef("TrollHide", 3, false),
                    new RewardDef("Upgrader1Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // A Marker, then a five-point Trail starting at 0 with Look stag, which by
                        // the counting of troldad_02 covers points 0 through 4. The KillGroup and
                        // the Inspect that follows share SiteKey site, so the fight and the stag
                        // to examine are bound to one key. The KillGroup lists Greydwarf_Elite,
                        // Greydwarf_Shaman and Greydwarf with second arguments 1, 1 and 5 and a
                        // third argument of 2 in each. The Inspect keeps its object and gives no
                        // item, and the TurnIn needs nothing. Upgrader1Weapon here is the first
                        // Upgrader1 item in list order.
                        Text = "Find where Rudy lost the stag's trail",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Read the signs the stag left behind",
                        Kind = ObjectiveKind.Trail, Count = 5, TrailFrom = 0,
                        Radius = 12, Look = "stag"
                    },
                    new ObjectiveDef
                    {
                        Text = "Clear the Greydwarfs from the clearing",
                        Kind = ObjectiveKind.KillGroup, SiteKey = "site", Radius = 35,
                        Spawns =
                        {
                            new SpawnDef("Greydwarf_Elite", 1, 2),
                            new SpawnDef("Greydwarf_Shaman", 1, 2),
                            new SpawnDef("Greydwarf", 5, 2)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Examine the fallen stag",
                        Kind = ObjectiveKind.Inspect, SiteKey = "site", Look = "deer",
                        Prompt = "Inspect the stag", KeepObject = true
                    },
                    new ObjectiveDef
                    {
                        Text = "Tell Rudy what became of his quarry",
                        Kind = ObjectiveKind.TurnIn
                    }
                }
            },
            new QuestDef
            {
                Id = "rudy_03_bait",
                TraderId = "rudy_warg",
                Title = "The Bait",
                PreReqId = "rudy_02_broken_trail",
                Description =
                    "There is a huge Brute that walks the same stretch of forest every night, with a " +
                    "whole pack trailing it like children. I won't chase it around the trees. A good " +
                    "hunter doesn't chase the prey. He makes the prey come to him.\n\n" +
                    "Take this bait. It is a fly, but not one of the ordinary ones, and greydwarfs find " +
                    "it hard to resist. I have chosen a spot where the pack passes and driven a stake " +
                    "into the ground there, with a red banner on top so you cannot miss it, if you look " +
                    "like a hunter and not like a man looking for a market. At night there is a warm " +
                    "light on it.\n\n" +
                    "Hang the bait on the stake. Then step back, crouch low and keep quiet, hold Ctrl " +
                    "and don't move. Count five breaths. They will come.\n\n" +
                    "And when they do, remember that a hunter who runs is only a different kind of prey.",
                ProgressText =
                    "Set it, step back, wait. Crouch and keep still. Patience kills more beasts than arrows.",
                CompleteText = "Came right to you, didn't it? That is hunting.",
                GiveOnAccept = { new RewardDef("RNR_BaitFly", 1, false) },
                Rewards =
                {
                    new RewardDef("Coins", 175, false),
                    new RewardDef("RNR_LavenderFlowers", 3, false),
                    new RewardDef("TrollHide", 3, false),
                    new RewardDef("Upgrader1Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // RNR_BaitFly comes from GiveOnAccept and is named again as the NeedItem
                        // of the PlaceBait step, the same pattern as the figurine in troldad_05.
                        // The HideNear step holds the spawn list, has Seconds 5 to match the five
                        // breaths in the text, and sets Group bait. The KillGroup after it has no
                        // Spawns of its own. It shares SiteKey site and Group bait with HideNear,
                        // and that shared Group value is the only link in this data between the
                        // spawned pack and the kill. Its Radius of 80 is larger than HideNear's
                        // 25. The spawns are Greydwarf_Elite 3, Greydwarf_Shaman 2, then Greydwarf
                        // 5 and 6; the last passes 1 as its third argument and the others pass 2.
                        Text = "Search the forest for Rudy's hunting stake (a red banner on a post)",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Hang the bait on the stake",
                        Kind = ObjectiveKind.PlaceBait, SiteKey = "site",
                        Prompt = "Hang the bait", NeedItem = "RNR_BaitFly"
                    },
                    new ObjectiveDef
                    {
                        Text = "Hide and keep still: crouch (hold Ctrl)",
                        Kind = ObjectiveKind.HideNear, SiteKey = "site", Radius = 25,
                        Seconds = 5, Group = "bait",
                        Spawns =
                        {
                            new SpawnDef("Greydwarf_Elite", 3, 2),
                            new SpawnDef("Greydwarf_Shaman", 2, 2),
                            new SpawnDef("Greydwarf", 5, 2),
                            new SpawnDef("Greydwarf", 6, 1)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Bring down the Brute and its pack",
                        Kind = ObjectiveKind.KillGroup, SiteKey = "site", Group = "bait",
                        Radius = 80
                    },
                    new ObjectiveDef
                    {
                        Text = "Report the kill to Rudy Warg",
                        Kind = ObjectiveKind.TurnIn
                    }
                }
            },
            new QuestDef
            {
                Id = "rudy_04_no_arrow_wasted",
                TraderId = "rudy_warg",
                Title = "No Arrow Wasted",
                PreReqId = "rudy_03_bait",
                Description =
                    "A stag, a troll, a Brute. They fill half your view, and a child could hit them. " +
                    "A bird is another matter. Small, fast, gone at your first mistake.\n\n" +
                    "I don't trust a man's bow until I've seen him hit something that doesn't want to be " +
                    "hit. So show me. Birds over the open Meadows first, where there is nothing to hide " +
                    "behind and nothing to blame. Then in the Black Forest, between the trees, where " +
                    "every branch is a reason to miss.\n\n" +
                    "One arrow, one bird. That is the rule. If you need two, you are practising, not " +
                    "hunting. Bring me the proof of your eye.",
                ProgressText =
                    "A good archer doesn't need many arrows. He needs the right one.",
                CompleteText =
                    "Clean shots. You have the eye. Don't let it go to your head.",
                Rewards =
                {
                    new RewardDef("Coins", 200, false),
                    new RewardDef("RNR_Clay", 1, false),
                    new RewardDef("TrollHide", 3, false),
                    new RewardDef("Upgrader1Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // Two BirdKill steps of 3 each, Meadows first and BlackForest second, for
                        // six birds in all, followed by a TurnIn with no Needs. Each biome is its
                        // own objective, so the list order matches the order the text describes:
                        // the open Meadows before the forest. Neither step sets a Radius or a site
                        // key.
                        Text = "Bring down birds over the open Meadows",
                        Kind = ObjectiveKind.BirdKill, Count = 3, Biome = "Meadows"
                    },
                    new ObjectiveDef
                    {
                        Text = "Bring down birds among the Black Forest trees",
                        Kind = ObjectiveKind.BirdKill, Count = 3, Biome = "BlackForest"
                    },
                    new ObjectiveDef
                    {
                        Text = "Show Rudy that every arrow counted",
                        Kind = ObjectiveKind.TurnIn
                    }
                }
            },
            new QuestDef
            {
                Id = "rudy_05_hunted",
                TraderId = "rudy_warg",
                Title = "The Hunter Becomes the Hunted",
                PreReqId = "rudy_04_no_arrow_wasted",
                Description =
                    "For days now there have been tracks near my routes. Not from something running away. " +
                    "From something following me. Believe me, I know the difference.\n\n" +
                    "I laid false trails through the forest. Some end in the old burial chambers, in the " +
                    "dark among the skeletons, where nothing that is alive should want to sleep. You will " +
                    "walk the trails, and then you will go in. Stay inside a while, and listen. If I'm " +
                    "right, whatever is hunting me will show itself.\n\n" +
                    "I don't like being hunted. I like even less not knowing what is doing it. Go. Be slow, " +
                    "be quiet, and don't believe everything you hear in the dark.",
                ProgressText =
                    "Walk my route. Don't hurry. Let it think you are easy prey.",
                CompleteText =
                    "Stone? Walking stone? In my forest? I have tracked every animal under these trees, and you tell me the thing on my heels is a rock? ...Keep your eyes open. Where there is one, the forest makes another.",
                Rewards =
                {
                    new RewardDef("Coins", 200, false),
                    new RewardDef("RNR_PressCrank", 1, false),
                    new RewardDef("TrollHide", 3, false),
                    new RewardDef("Upgrader1Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // rudy_05 ends the chain. The steps run Marker, a four-point Trail from 0
                        // with Look carcass, EnterDungeon with Radius 50, WaitInside for Seconds
                        // 30, LeaveDungeon, KillGroup and TurnIn. The KillGroup's Radius of 300 is
                        // the largest in the catalog, six times the Marker's 50. Its two SpawnDef
                        // entries name RNR_StoneStag and RNR_StoneGreyling, each with 1 and 1.
                        // RNR_PressCrank in the rewards is also a reward of grimvald_q3_shoal,
                        // with count 1 in both.
                        Text = "Find the first false trail Rudy laid",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Walk the hunter's route as bait",
                        Kind = ObjectiveKind.Trail, Count = 4, TrailFrom = 0,
                        Radius = 12, Look = "carcass"
                    },
                    new ObjectiveDef
                    {
                        Text = "Follow the trail into the burial chamber",
                        Kind = ObjectiveKind.EnterDungeon, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Listen for what stirs in the crypt",
                        Kind = ObjectiveKind.WaitInside, Seconds = 30
                    },
                    new ObjectiveDef
                    {
                        Text = "Get out: something is moving outside",
                        Kind = ObjectiveKind.LeaveDungeon
                    },
                    new ObjectiveDef
                    {
                        Text = "Defeat the strange monsters!",
                        Kind = ObjectiveKind.KillGroup, SiteKey = "site", Radius = 300,
                        Spawns =
                        {
                            new SpawnDef("RNR_StoneStag", 1, 1),
                            new SpawnDef("RNR_StoneGreyling", 1, 1)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Tell Rudy what you heard",
                        Kind = ObjectiveKind.TurnIn
                    }
                }
            },

            // Encek the Draugr. Chain of 5, all Swamp.
            // 1 The Man Who Came Back -> 2 The Stolen Standard
            // -> 3 Arm the Living -> 4 The Name on the Stone
            // -> 5 Proof of Worth
            new QuestDef
            {
                Id = "encek_01_man_who_came_back",
                TraderId = "encek",
                Title = "The Man Who Came Back",
                Description =
                    "Sit down, newcomer. You look like someone who dies a lot. Good. So do I.\n\n" +
                    "I went down into one of the Sunken Crypts in the swamp. My usual run: a few torches, " +
                    "a bad plan and a great deal of confidence. The draugr disagreed with all three. " +
                    "Dying is not the problem. I have died in that place more times than I have fingers, " +
                    "and I always get up again. The problem is that I never went back for what I left behind.\n\n" +
                    "Somebody has to go and fetch it. Find the crypt I explored. At the bottom of it stands " +
                    "my death totem, the same kind of marker the swamp leaves for every warrior it beats. " +
                    "I wrote notes on that expedition and kept them close, the way a man keeps his last " +
                    "good idea. Every trap, every ambush, every room that bites is in them.\n\n" +
                    "Don't bother with my old gear. It is scrap by now. The notes are what matter. " +
                    "Bring them back, and mind the draugr. They remember me.",
                ProgressText =
                    "The notes, newcomer. Down in the Sunken Crypt, in my death totem. Mind the draugr. They remember me.",
                CompleteText =
                    "There they are. Every smear of swamp water, every curse I scribbled in the margins. " +
                    "You have no idea what a good set of notes is worth. Welcome to the army, " +
                    "in the loosest sense of the word.",
                Rewards =
                {
                    new RewardDef("Coins", 200, false),
                    new RewardDef("RNR_LiveFlytrap", 1, false),
                    new RewardDef("Entrails", 2, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // Head of the encek chain. The Inspect is marked InDungeon and comes after
                        // EnterDungeon, with Look tombstone and Radius 30. It sets no SiteKey and
                        // gives RNR_EncekNotes, the one item the TurnIn needs. This EnterDungeon
                        // sets Radius 50, as do the ones in encek_04, mokra_03 and rudy_05;
                        // midka_q5 leaves it unset.
                        Text = "Search the swamps for the Sunken Crypt Encek explored",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Go down into the crypt",
                        Kind = ObjectiveKind.EnterDungeon, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Search the crypt for Encek's death totem",
                        Kind = ObjectiveKind.Inspect, InDungeon = true, Look = "tombstone",
                        Prompt = "Search the death totem", GiveItem = "RNR_EncekNotes",
                        Radius = 30
                    },
                    new ObjectiveDef
                    {
                        Text = "Return to Encek with his expedition notes",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("RNR_EncekNotes", 1, false) }
                    }
                }
            },
            new QuestDef
            {
                Id = "encek_02_stolen_standard",
                TraderId = "encek",
                Title = "The Stolen Standard",
                PreReqId = "encek_01_man_who_came_back",
                Description =
                    "While I was busy respawning, somebody went through the place where I died. Looted it " +
                    "to the last nail. Among the things that vanished was my war banner. Red cloth, black " +
                    "pole, carried through more battles than you have had warm meals.\n\n" +
                    "I have since heard that it was dragged deeper into the swamps and planted at one of " +
                    "the old stone shrines, a small chapel nobody has prayed in for a thousand years. I " +
                    "don't know which one. It may be on this stretch of swamp, or on another, across the " +
                    "water. Swamps are like that. They keep repeating themselves.\n\n" +
                    "Find that shrine and take my banner back. An army without a standard is just a crowd " +
                    "with weapons, and I will not lead a crowd.",
                ProgressText =
                    "Red cloth, black pole, planted at an old stone shrine. It may be farther than you think. Swamps repeat themselves.",
                CompleteText =
                    "My banner. Look at it, still red. Whoever took it didn't dare wash it. Good. Now it flies again, and so do I.",
                Rewards =
                {
                    new RewardDef("Coins", 225, false),
                    new RewardDef("RNR_Clay", 1, false),
                    new RewardDef("Bloodbag", 2, false),
                    new RewardDef("Upgrader2Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // A Marker with Radius 60, then an Inspect at SiteKey t with Look banner,
                        // Radius 30 and GiveItem RNR_WarBanner, then a TurnIn that needs the
                        // banner. t is the same key string that the KillGroup in troldad_03 uses,
                        // and nothing in this file keeps keys apart between quests.
                        // Upgrader2Weapon appears here for the first time in list order; Upgrader2
                        // items recur in the later encek quests and in mokra_02 to mokra_05.
                        Text = "Search the swamps for the old stone shrine",
                        Kind = ObjectiveKind.Marker, Radius = 60
                    },
                    new ObjectiveDef
                    {
                        Text = "Recover Encek's stolen war banner",
                        Kind = ObjectiveKind.Inspect, SiteKey = "t", Look = "banner",
                        Prompt = "Take the war banner", GiveItem = "RNR_WarBanner", Radius = 30
                    },
                    new ObjectiveDef
                    {
                        Text = "Return the banner to Encek",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("RNR_WarBanner", 1, false) }
                    }
                }
            },
            new QuestDef
            {
                Id = "encek_03_arm_the_living",
                TraderId = "encek",
                Title = "Arm the Living",
                PreReqId = "encek_02_stolen_standard",
                Description =
                    "I am preparing for war, and I will tell you something about wars. I can afford to make " +
                    "mistakes. If I fall, I get up. Sooner or later I come back, grumbling.\n\n" +
                    "My men cannot. When they fall, they stay fallen. So before we march I want them " +
                    "wearing something better than hope.\n\n" +
                    "Nothing fancy. Simple, honest bronze: three maces, three shields, and one full set " +
                    "of armor for the man who will stand in front. Helmet, armor, legs. Bring them to me " +
                    "and I will arm them myself.\n\n" +
                    "Don't look at me like that. Somebody has to care about the people who only get one life.",
                ProgressText =
                    "Three maces, three shields, a helmet, armor and legs, all bronze. My men only get one life. Be quick.",
                CompleteText =
                    "Solid work. Honest weight, honest edge. They will stand a little taller now. That is half of every battle.",
                Requirements =
                {
                    "3 Bronze Maces", "3 Bronze Shields",
                    "Bronze Helmet", "Bronze Armor", "Bronze Legs"
                },
                Rewards =
                {
                    new RewardDef("Coins", 250, false),
                    new RewardDef("RNR_RosemaryRoot", 1, false),
                    new RewardDef("Ooze", 2, false),
                    new RewardDef("Upgrader2Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // Gather and TurnIn carry the same five Needs. The Requirements lines use
                        // display names such as Bronze Shields and Bronze Helmet, while the Needs
                        // use item ids such as ShieldBronzeBuckler and ArmorBronzeChest; neither
                        // list is built from the other. The five entries total 3 + 3 + 1 + 1 + 1 =
                        // 9 pieces, and each count has to stay equal in both copies.
                        Text = "Deliver arms for Encek's warriors",
                        Kind = ObjectiveKind.Gather, Needs =
                        {
                            new RewardDef("MaceBronze", 3, false),
                            new RewardDef("ShieldBronzeBuckler", 3, false),
                            new RewardDef("HelmetBronze", 1, false),
                            new RewardDef("ArmorBronzeChest", 1, false),
                            new RewardDef("ArmorBronzeLegs", 1, false)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Hand the arms over to Encek",
                        Kind = ObjectiveKind.TurnIn, Needs =
                        {
                            new RewardDef("MaceBronze", 3, false),
                            new RewardDef("ShieldBronzeBuckler", 3, false),
                            new RewardDef("HelmetBronze", 1, false),
                            new RewardDef("ArmorBronzeChest", 1, false),
                            new RewardDef("ArmorBronzeLegs", 1, false)
                        }
                    }
                }
            },
            new QuestDef
            {
                Id = "encek_04_name_on_stone",
                TraderId = "encek",
                Title = "The Name on the Stone",
                PreReqId = "encek_03_arm_the_living",
                Description =
                    "Somewhere in the swamps there is an old crypt that belongs to something far bigger " +
                    "than a draugr. I know it by reputation. I have never seen the inside, and I do not " +
                    "want to see it before I have to.\n\n" +
                    "I don't need a warrior yet. I need a scout. Someone who walks in quietly, looks " +
                    "around, and walks out with a name.\n\n" +
                    "Deep in that crypt stands a stone tablet. It carries the name or the sign of the " +
                    "thing that sleeps here. You do not have to fight anything. Find the tablet, read " +
                    "what it says, and come back and tell me where to point my army.\n\n" +
                    "Think of it as reading the enemy's save file before the run.",
                ProgressText =
                    "The tablet is deep in the crypt. Read it, remember it, and come back. Don't pick fights you don't need.",
                CompleteText =
                    "So that is its name. And that is where it sleeps. Now I know where to point the army. " +
                    "You did what a scout does: you came back with the truth.",
                Rewards =
                {
                    new RewardDef("Coins", 275, false),
                    new RewardDef("RNR_LavenderFlowers", 3, false),
                    new RewardDef("Guck", 2, false),
                    new RewardDef("Upgrader2Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // After the Marker and EnterDungeon, a NearSite step marked InDungeon,
                        // with Look tablet, Observe 7 and Radius 30, comes before the Inspect that
                        // reads the tablet. The Inspect sets NoModel and no Look, so within this
                        // quest the tablet is named only on the NearSite step. The Inspect keeps
                        // its object and carries ReadTitle and ReadText but no GiveItem, and the
                        // TurnIn has no Needs. An Observe of 7 is far shorter than the 25 and 30
                        // used by the ReachNear and EnterByBoat steps elsewhere.
                        Text = "Search the swamps for the old crypt Encek speaks of",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Go down into the crypt",
                        Kind = ObjectiveKind.EnterDungeon, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Search the crypt for the stone tablet",
                        Kind = ObjectiveKind.NearSite, InDungeon = true, Look = "tablet",
                        Observe = 7, Radius = 30
                    },
                    new ObjectiveDef
                    {
                        Text = "Read the inscription",
                        Kind = ObjectiveKind.Inspect, InDungeon = true, NoModel = true,
                        Prompt = "Read the inscription", KeepObject = true, Radius = 30,
                        ReadTitle = "The Stone Tablet",
                        ReadText =
                            "Here sleeps the Mass of Bones.\n" +
                            "Where the swamp drowns the living, it is fed.\n" +
                            "Bring fire, and bring many.\n" +
                            "The stone above the marsh will wake it.\n\n" +
                            "(The tablet shows where the creature sleeps. The place is marked on your map.)"
                    },
                    new ObjectiveDef
                    {
                        Text = "Return to Encek with the boss's location",
                        Kind = ObjectiveKind.TurnIn
                    }
                }
            },
            new QuestDef
            {
                Id = "encek_05_proof_of_worth",
                TraderId = "encek",
                Title = "Proof of Worth",
                PreReqId = "encek_04_name_on_stone",
                Description =
                    "I have everything now. Weapons. Shields. Men. A banner. The name of the enemy and the " +
                    "place where it sleeps. The war can begin.\n\n" +
                    "But if you mean to fight beside us, I need to know whether you are worth the place. " +
                    "I don't care for words. I don't care how many draugr you have cut down. They die " +
                    "easily and there are always more.\n\n" +
                    "I want one proof. Bonemass.\n\n" +
                    "Find the thing in the swamp that sleeps under the stone, kill it, and bring me its " +
                    "trophy. Do that, and I will know you for a warrior who belongs in my army. Fail, and " +
                    "well, I know a lot about failing. It is not the end.",
                ProgressText =
                    "Bonemass. Its trophy in my hands. Words don't count, kills do. And the swamp has more room for graves.",
                CompleteText =
                    "You really did it. Look at that thing. Cold, heavy, still smelling of rot. " +
                    "You are no longer a stranger in my army. Welcome. And prepare, there is more where " +
                    "that came from.",
                Rewards =
                {
                    new RewardDef("Coins", 300, false),
                    new RewardDef("Entrails", 3, false),
                    new RewardDef("Bloodbag", 3, false),
                    new RewardDef("Upgrader2Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // encek_05 ends the chain. KillBoss names Bonemass through Creature, the
                        // only objective that uses that field. The Pickup then takes
                        // TrophyBonemass with Radius 60, the same radius as the Marker, and the
                        // TurnIn needs the trophy by the same id. The KillBoss step sets no Radius
                        // and no site key. Its rewards, Entrails 3 and Bloodbag 3, are ids the
                        // mokra_01 Gather asks for at counts 10 and 5.
                        Text = "Search the swamp for Bonemass",
                        Kind = ObjectiveKind.Marker, Radius = 60
                    },
                    new ObjectiveDef
                    {
                        Text = "Bring Bonemass down",
                        Kind = ObjectiveKind.KillBoss, Creature = "Bonemass"
                    },
                    new ObjectiveDef
                    {
                        Text = "Take the Bonemass Trophy",
                        Kind = ObjectiveKind.Pickup, Item = "TrophyBonemass", Radius = 60
                    },
                    new ObjectiveDef
                    {
                        Text = "Bring the trophy to Encek",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("TrophyBonemass", 1, false) }
                    }
                }
            },

            // Mokra Dzika. Chain of 5.
            // 01 Something That Stinks -> 02 A Very Juicy Rumor -> 03 Who Was Sleeping With Whom?
            // -> 04 The Beautiful Smell -> 05 The Gossip of the Dead
            new QuestDef
            {
                Id = "mokra_01_something_that_stinks",
                TraderId = "mokra_dzika",
                Title = "Something That Stinks",
                Description =
                    "Come in, come in, mind the puddle. That is not a puddle. Hehe, khh-khh-khh-HA!\n\n" +
                    "You know what I always say? The best things stink a little. A rose that does not smell of rot is just a weed " +
                    "with ambitions. Cheese is only good when it can walk by itself. And a proper soup should make a dog leave the room.\n\n" +
                    "So I need things, dearie. The sort of things a normal person would never keep in the house. Entrails, nice and ripe, ten of them. " +
                    "Ooze, five, still wobbling. Bloodbags, five, the fat ones. And Guck, five lumps. Do not ask what kind, just bring it.\n\n" +
                    "Some of it goes into my 'medicines'. Some goes into the pot. The rest is my own private business. " +
                    "Hehehe. KHHH-HA-HA-HA! Don't look at me like that. The neighbours never complained. Not twice, anyway.",
                ProgressText =
                    "Ten Entrails, five Ooze, five Bloodbags, five Guck. Don't wrap them, they like the air. Hehe.",
                CompleteText =
                    "Ooooh, listen to it squelch! Smell that. SMELL it. Nobody ever believes me, but that is the smell of money. " +
                    "Hehehe, khh. You are a good one, you are. Come back soon, I will have more gossip than I can carry.",
                Requirements = { "10 Entrails", "5 Ooze", "5 Bloodbags", "5 Guck" },
                Rewards =
                {
                    new RewardDef("Coins", 200, false),
                    new RewardDef("RNR_OysterMycelium", 1, false),
                    new RewardDef("Amber", 3, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // Head of the mokra_dzika chain. Gather and TurnIn each list Entrails 10,
                        // Ooze 5, Bloodbag 5 and Guck 5, as separate copies. Requirements spell
                        // them for display, with Bloodbags in the plural, while the item id is
                        // Bloodbag. All four ids are also rewards in the encek chain, and across
                        // it they sum to Entrails 2 + 3 = 5, Bloodbag 2 + 3 = 5, Ooze 2 and Guck
                        // 2.
                        Text = "Collect the foul supplies",
                        Kind = ObjectiveKind.Gather,
                        Needs =
                        {
                            new RewardDef("Entrails", 10, false),
                            new RewardDef("Ooze", 5, false),
                            new RewardDef("Bloodbag", 5, false),
                            new RewardDef("Guck", 5, false)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Bring the foul supplies to Mokra Dzika",
                        Kind = ObjectiveKind.TurnIn,
                        Needs =
                        {
                            new RewardDef("Entrails", 10, false),
                            new RewardDef("Ooze", 5, false),
                            new RewardDef("Bloodbag", 5, false),
                            new RewardDef("Guck", 5, false)
                        }
                    }
                }
            },
            new QuestDef
            {
                Id = "mokra_02_juicy_rumor",
                TraderId = "mokra_dzika",
                Title = "A Very Juicy Rumor",
                PreReqId = "mokra_01_something_that_stinks",
                Description =
                    "Psst. Closer. Closer! I don't bite. Much. Hehehe.\n\n" +
                    "I heard a rumour, dearie. A juicy one. A Draugr, one of the old rotters out in the bog, hid his valuables from the rest of the dead and buried them near an abandoned hut. " +
                    "Imagine that. Hiding things from your own kind. That is a man with secrets.\n\n" +
                    "Coins? Pah. Coins don't even smell. I want whatever mattered so much that even a dead man would not share it. There is a stash, dearie. " +
                    "Poke around the hut and you will find it. And inside, a letter. A rotten old letter, half eaten by damp and worms. I want that letter more than the whole treasure.\n\n" +
                    "Bring it to me, and don't read it on the way. Well. Read it a little. I won't know. " +
                    "KHHH-HA-HA-HA!",
                ProgressText =
                    "An abandoned hut in the swamp, a hidden stash nearby and a rotten letter inside. Don't dawdle, gossip goes off faster than fish.",
                CompleteText =
                    "Look at it! Look at the stains! Is that mould or is that tears? Hehehe, both, I think. " +
                    "Oh, this is going to be delicious. You wait here while I... no, don't wait here. Come back later. Shoo!",
                Rewards =
                {
                    new RewardDef("Coins", 225, false),
                    new RewardDef("RNR_LiveFlytrap", 1, false),
                    new RewardDef("AmberPearl", 2, false),
                    new RewardDef("Upgrader2Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // The NearSite step has Look stash, Observe 9 and Radius 30, and unlike
                        // the one in encek_04 it is not InDungeon. The Inspect after it sets
                        // NoModel and KeepObject, so here too the model is named only by the
                        // NearSite Look. The Inspect has ReadTitle Hidden stash but no ReadText,
                        // and it gives RNR_RottenLetter, which the TurnIn needs.
                        Text = "Find the abandoned swamp hut",
                        Kind = ObjectiveKind.Marker, Radius = 60
                    },
                    new ObjectiveDef
                    {
                        Text = "Search the area for the Draugr's hidden stash",
                        Kind = ObjectiveKind.NearSite, Look = "stash", Observe = 9, Radius = 30
                    },
                    new ObjectiveDef
                    {
                        Text = "Find the rotten letter",
                        Kind = ObjectiveKind.Inspect, NoModel = true, KeepObject = true,
                        ReadTitle = "Hidden stash", Prompt = "Open the stash",
                        GiveItem = "RNR_RottenLetter", Radius = 30
                    },
                    new ObjectiveDef
                    {
                        Text = "Return the letter to Mokra Dzika",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("RNR_RottenLetter", 1, false) }
                    }
                }
            },
            new QuestDef
            {
                Id = "mokra_03_who_slept",
                TraderId = "mokra_dzika",
                Title = "Who Was Sleeping With Whom?",
                PreReqId = "mokra_02_juicy_rumor",
                Description =
                    "Dearie, dearie, DEARIE. I read the letter. Twice. By candlelight. Twice more.\n\n" +
                    "Two old swamp folk, writing to each other in secret, in the dead of night, signing with little marks instead of names. And do you know what that means? " +
                    "Hehehe. A ROMANCE. A forbidden one, I'd bet my last tooth. Not that I have any proof. I don't need proof. Proof is for people who don't enjoy themselves.\n\n" +
                    "The letter mentions a Sunken Crypt, where the rest of the correspondence should be lying about. Go down, find it, and read it for me. Every word. " +
                    "I want every juicy word.\n\n" +
                    "And mind the Draugr. They hate it when somebody else reads their mail.",
                ProgressText =
                    "A letter lying somewhere in a Sunken Crypt. Find it, read it and bring it to me. I want every juicy word. Hehe.",
                CompleteText =
                    "Smuggling. SMUGGLING. Food and ale. Barrels of it. Hmph. All that sighing, all that secret signing, for a few sacks of salted fish... Tsk. " +
                    "Well. I will keep it anyway. A letter is a letter. Maybe the fish was a metaphor. Hehehe, khh... no? No. Pity. Go on, you have earned a rest.",
                Rewards =
                {
                    new RewardDef("Coins", 250, false),
                    new RewardDef("RNR_FoxgloveFlowers", 3, false),
                    new RewardDef("Amber", 3, false),
                    new RewardDef("Upgrader2Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // A Marker, EnterDungeon with Radius 50, an InDungeon Inspect and a
                        // TurnIn. This Inspect is the only one in the catalog that sets both
                        // ReadText and GiveItem: the letter text comes together with the item
                        // RNR_SmugglerLetters, and the TurnIn needs that item. Its Look value,
                        // note, and its Radius of 30 match the pattern of the other crypt
                        // Inspects.
                        Text = "Find the crypt mentioned in the letter",
                        Kind = ObjectiveKind.Marker, Radius = 60
                    },
                    new ObjectiveDef
                    {
                        Text = "Go down into the crypt",
                        Kind = ObjectiveKind.EnterDungeon, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Search the crypt for the missing letter",
                        Kind = ObjectiveKind.Inspect, InDungeon = true, Look = "note",
                        Prompt = "Read the old letter",
                        ReadTitle = "The Smugglers' Letter",
                        ReadText =
                            "T. and M.,\n\n" +
                            "The goods came in on the cold tide: eleven barrels of salted fish and six of the black ale. The Draugr at the door think they are for the dead. They are not. " +
                            "The barrels are in the east wall, behind the bones. Nobody ever looks behind the bones.\n\n" +
                            "Do not write dearest again, someone will get ideas. But dearest is the safest word we have: anyone who reads this will take it for a love letter and look away. " +
                            "That is the whole plan. Keep the ale cold.\n\n" +
                            "The trade is done. The last cargo leaves with the thaw, and the crypt can go back to being a crypt. All the longing and the secret marks were only so that nobody " +
                            "would ask what was in the barrels. It was the best joke we ever played.\n\n" +
                            "If somebody has read this far, I hope they are disappointed.\n\n" +
                            "- M.",
                        GiveItem = "RNR_SmugglerLetters", Radius = 30
                    },
                    new ObjectiveDef
                    {
                        Text = "Return the letter to Mokra Dzika",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("RNR_SmugglerLetters", 1, false) }
                    }
                }
            },
            new QuestDef
            {
                Id = "mokra_04_beautiful_smell",
                TraderId = "mokra_dzika",
                Title = "The Beautiful Smell",
                PreReqId = "mokra_03_who_slept",
                Description =
                    "Sniff. SNIFF. Dearie, can you smell that? No? Don't worry, the wind will turn.\n\n" +
                    "Something lovely has been drifting through my window these last few days. Like death, and bog, and something... expensive. " +
                    "I can't say what. I only know I want it, the way you want a second helping.\n\n" +
                    "The smell comes from out in the swamp, from where somebody saw a gathering of Blobs and Oozers. Fat, slimy things, all sitting around a heap of rubbish and bones " +
                    "like a family round a stew. Cute, aren't they? Hehehe.\n\n" +
                    "Get rid of them. Then dig through the heap, as deep as you can bear, and bring me whatever is making that gorgeous stink. And don't breathe through your mouth. That is cheating.",
                ProgressText =
                    "Follow the smell out into the swamp. Blobs and Oozers around a heap of refuse. Clear them out, dig through, and bring me the prize.",
                CompleteText =
                    "Ohhh... oh my... Look at it. LOOK at it! Green, and sticky, and it SMELLS. Do you know what this is? A necklace. A real necklace. " +
                    "Somebody died wearing this, I just know it. Beautiful. Hehehe, KHHH-HA-HA-HA-HA! Don't touch it, dearie. Mine. Mine, mine, mine.",
                Rewards =
                {
                    new RewardDef("Coins", 275, false),
                    new RewardDef("RNR_RosemaryRoot", 1, false),
                    new RewardDef("AmberPearl", 2, false),
                    new RewardDef("Upgrader2Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // The KillGroup uses Group stench, SiteKey site and Radius 35, and it is
                        // the only KillGroup that sets Look, here refuse. The Inspect after it
                        // shares SiteKey site but sets NoModel and no Look, so the refuse pile is
                        // named on the fight step instead. The spawns are Blob with 3 and
                        // BlobElite with 2, both with a third argument of 1. The Inspect keeps its
                        // object and gives RNR_StinkAmulet, which the TurnIn needs.
                        Text = "Find the source of the smell",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Defeat the Blobs and Oozers",
                        Kind = ObjectiveKind.KillGroup, SiteKey = "site", Radius = 35,
                        Group = "stench", Look = "refuse",
                        Spawns =
                        {
                            new SpawnDef("Blob", 3, 1), new SpawnDef("BlobElite", 2, 1)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Search the pile of refuse",
                        Kind = ObjectiveKind.Inspect, SiteKey = "site", NoModel = true, KeepObject = true,
                        ReadTitle = "Pile of refuse", Prompt = "Search the pile of refuse",
                        GiveItem = "RNR_StinkAmulet", Radius = 30
                    },
                    new ObjectiveDef
                    {
                        Text = "Bring it to Mokra Dzika",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("RNR_StinkAmulet", 1, false) }
                    }
                }
            },
            new QuestDef
            {
                Id = "mokra_05_gossip_of_the_dead",
                TraderId = "mokra_dzika",
                Title = "The Gossip of the Dead",
                PreReqId = "mokra_04_beautiful_smell",
                Description =
                    "The dead know more than the living, dearie. It is a known fact. People say things at graveside that they would never say to a living face. " +
                    "And the dead keep all of it. Every juicy word. Hehehe.\n\n" +
                    "There is an old stone memorial out in the swamp, a lonely place with graves all round it. They say Wraiths come there at night, and I wonder what they guard so jealously. " +
                    "Gossip, if you ask me.\n\n" +
                    "Go after dark. Stand there and listen to what they are guarding. They won't like it, mind. When they have stopped objecting, look under the stone. A diary, they say. " +
                    "Old and damp. I want it. Don't ask me why. I just do.",
                ProgressText =
                    "The old stone memorial in the swamp. Go after dark, silence the Wraiths and look under the stone for a diary. Don't read it all. Well. Not before me.",
                CompleteText =
                    "No great secret in it. No treasure map, no curse, nothing. Hehehe. Just names. People. People I used to know. Funny. They never told me how it ended. " +
                    "Well. Never mind. It is mine now. Off with you. Not a word to anyone, or I will tell everyone what you did in the swamp. " +
                    "Hehehe. KHHH.",
                Rewards =
                {
                    new RewardDef("Coins", 300, false),
                    new RewardDef("Ruby", 2, false),
                    new RewardDef("Amber", 3, false),
                    new RewardDef("Upgrader2Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // mokra_05 ends the chain. ReachAtNight with Radius 50 follows the Marker,
                        // the same pairing used in grimvald_q1_recipe. The KillGroup uses Group
                        // wraiths with two Wraith entries whose third arguments are 2 and 3; the
                        // Group values bait, stench and wraiths are all distinct. The Inspect at
                        // the same SiteKey site uses Look diarystone and gives RNR_GossipDiary,
                        // which the TurnIn needs. Ruby appears as a reward only in this quest.
                        Text = "Find the old stone memorial in the swamp",
                        Kind = ObjectiveKind.Marker, Radius = 60
                    },
                    new ObjectiveDef
                    {
                        Text = "Return there at night",
                        Kind = ObjectiveKind.ReachAtNight, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Defeat the Wraiths",
                        Kind = ObjectiveKind.KillGroup, SiteKey = "site", Radius = 40,
                        Group = "wraiths",
                        Spawns =
                        {
                            new SpawnDef("Wraith", 1, 2), new SpawnDef("Wraith", 1, 3)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Find the old diary",
                        Kind = ObjectiveKind.Inspect, SiteKey = "site", Look = "diarystone",
                        Prompt = "Look under the stone", GiveItem = "RNR_GossipDiary", Radius = 30
                    },
                    new ObjectiveDef
                    {
                        Text = "Bring the gossip to Mokra Dzika",
                        Kind = ObjectiveKind.TurnIn,
                        Needs = { new RewardDef("RNR_GossipDiary", 1, false) }
                    }
                }
            },

            // Old Grimvald (Grimvald). Chain: ...1 recipe -> 2 barrels -> 3 shoal
            // -> 4 the Boss & the trophy -> 5 the cook's errand.
            new QuestDef
            {
                Id = "grimvald_q1_recipe",
                TraderId = "grimvald",
                Title = "A Recipe Worth Stealing",
                Description =
                    "Ah, traveler, come closer. Have you ever tasted the feasts of the old Fisherman? No? Then you haven't truly eaten. That man works miracles with a pot and a fire.\n\n" +
                    "But the old miser keeps his recipes locked away. He'd sooner take them to his grave than share a single pinch of salt. And between you and me, he's so old he's probably already in that grave. Nobody has seen him in ages.\n\n" +
                    "His house stands on this very island, an old stone building. Go there at night. If he still lives, he'll be asleep, and if he doesn't... well, he won't mind.\n\n" +
                    "Find his recipe book and bring it to me. And don't call it stealing! Think of it as... raising the culinary standards of the entire continent.",
                ProgressText =
                    "Still no book? Remember: night time. The old man's house won't give up its secrets in daylight.",
                CompleteText =
                    "By the gods... it's real! Look at these pages. Every stain, every note in the margins... Well done, friend. Here, you've earned this.",
                Requirements = { "Visit the house at night", "Find the recipe book" },
                Rewards =
                {
                    new RewardDef("Coins", 150, false),
                    new RewardDef("FineWood", 10, false),
                    new RewardDef("Fish1", 2, false),
                    new RewardDef("FishingBait", 5, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // Head of the grimvald chain. Its TurnIn names RNR_FishermanBook through
                        // Item and Count 1 rather than a Needs list. The grimvald TurnIns of q1,
                        // q2 and q4 use that form, while every other TurnIn in the catalog that
                        // asks for items uses Needs. The Pickup Item and the TurnIn Item must
                        // match. Every grimvald quest rewards FishingBait 5 and two of Fish1 or
                        // Fish2.
                        Text = "Search for the Old Fisherman's house",
                        Kind = ObjectiveKind.Marker, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Find the Old Fisherman's house at night",
                        Kind = ObjectiveKind.ReachAtNight, Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Go inside and search for the recipe book",
                        Kind = ObjectiveKind.Pickup, Item = "RNR_FishermanBook", Radius = 50
                    },
                    new ObjectiveDef
                    {
                        Text = "Return to Grimvald with the recipe book",
                        Kind = ObjectiveKind.TurnIn, Item = "RNR_FishermanBook", Count = 1
                    }
                }
            },
            new QuestDef
            {
                Id = "grimvald_q2_barrels",
                TraderId = "grimvald",
                Title = "Barrels of the Deep",
                PreReqId = "grimvald_q1_recipe",
                Description =
                    "So the old man is dead, and his hut abandoned? May his soul rest... and may his kitchen live on through us.\n\n" +
                    "I've been studying his recipes all night. Do you know the secret of that rich, aromatic fat in his feasts? Fish Troll. Who would have thought!\n\n" +
                    "But that's not all. Half of his dishes are built on deep-sea kelp. The clever old fox kept it in wooden barrels floating on the water so it would never dry out, and he marked every one of them on his map.\n\n" +
                    "Take a boat and bring me three of those barrels. The sea won't wait forever, and neither will my stomach.",
                ProgressText =
                    "The barrels are out there on the water. Follow the old man's markings and bring me all three.",
                CompleteText =
                    "Ha! Still fresh, still glistening! The old man knew his craft. With this, the real cooking can begin. Take your reward, friend. And come back soon, I'll have more work for you.",
                Requirements = { "A boat" },
                Rewards =
                {
                    new RewardDef("Coins", 150, false),
                    new RewardDef("RNR_Clay", 1, false),
                    new RewardDef("Fish2", 2, false),
                    new RewardDef("FishingBait", 5, false),
                    new RewardDef("Upgrader1Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // The Marker and the Collect both use Radius 175, the second-largest
                        // radius in the catalog after the 300 in rudy_05. Collect is used only
                        // here; it names RNR_KelpBarrel with Count 3, and the TurnIn repeats the
                        // same Item with Count 3, so the two counts have to move together. The
                        // Requirements line A boat is display text only.
                        Text = "Sail to the place of the barrels",
                        Kind = ObjectiveKind.Marker, Radius = 175
                    },
                    new ObjectiveDef
                    {
                        Text = "Find the barrels:",
                        Kind = ObjectiveKind.Collect, Item = "RNR_KelpBarrel",
                        Count = 3, Radius = 175
                    },
                    new ObjectiveDef
                    {
                        Text = "Return to Grimvald with the barrels",
                        Kind = ObjectiveKind.TurnIn, Item = "RNR_KelpBarrel", Count = 3
                    }
                }
            },
            new QuestDef
            {
                Id = "grimvald_q3_shoal",
                TraderId = "grimvald",
                Title = "The Ink-Stained Shoal",
                PreReqId = "grimvald_q2_barrels",
                Description =
                    "Friend, look at this. The old man marked a Fish Troll shoal on his map, right here, out in the open sea. That's where his precious fat came from!\n\n" +
                    "But see this note beside it? Either it says 'sail there'... or 'DON'T sail there'. The old fool must have had a pen as ancient as himself, because he left a big fat ink blot right over the most important word.\n\n" +
                    "I'm a trader, not a sailor. Take your boat, find that shoal and come back to tell me what's out there. Just... look before you leap, yes?",
                ProgressText =
                    "Any news about the shoal? Sail, look, and come back to me. That's all I ask.",
                CompleteText = "Well? What did you find out there?",
                CompleteVariants =
                {
                    ["killed"] =
                        "You fought what? Three Serpents?! And you're standing here alive? By Njord's beard... So the blot said 'DON'T sail there'. The old man knew. Well, there are no Fish Trolls for us there, but there's a story worth more than gold. Take this, you've earned it twice over.",
                    ["fled"] =
                        "Fled? Good! A dead hero sells nothing and buys nothing. Three Serpents... So that's what the blot was hiding: 'DON'T sail there'. The old man wasn't greedy after all, he was protecting fools like us. Here, take this for your trouble. And thank you for coming back alive."
                },
                Requirements = { "A boat", "Be ready to fight or run" },
                Rewards =
                {
                    new RewardDef("Coins", 175, false),
                    new RewardDef("RNR_PressCrank", 1, false),
                    new RewardDef("Fish1", 2, false),
                    new RewardDef("FishingBait", 5, false),
                    new RewardDef("Upgrader1Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // The steps are Near with Radius 50 and NearBuffer 200, EnterByBoat with
                        // Radius 50 and Observe 25, then Encounter with Radius 30 and FleeDistance
                        // 180. The TurnIn text comes from TextByOutcome with the keys killed and
                        // fled, the same two keys as this quest's CompleteVariants, so each
                        // outcome has both a report line and a completion speech. A new outcome
                        // key therefore needs an entry in both dictionaries, spelled identically,
                        // since dictionary lookups by string match exactly.
                        Text = "Sail to the shoal of Trollfish",
                        Kind = ObjectiveKind.Near, Radius = 50, NearBuffer = 200
                    },
                    new ObjectiveDef
                    {
                        Text = "Sail in and observe the shoal",
                        Kind = ObjectiveKind.EnterByBoat, Radius = 50, Observe = 25
                    },
                    new ObjectiveDef
                    {
                        Text = "RUUUUUUUNNNN or fight!",
                        Kind = ObjectiveKind.Encounter, Radius = 30, FleeDistance = 180
                    },
                    new ObjectiveDef
                    {
                        Text = "Report to Grimvald",
                        Kind = ObjectiveKind.TurnIn,
                        TextByOutcome =
                        {
                            ["killed"] = "Tell Grimvald what you killed out there",
                            ["fled"] = "Tell Grimvald what you saw out there"
                        }
                    }
                }
            },
            new QuestDef
            {
                Id = "grimvald_q4_brinewyrm",
                TraderId = "grimvald",
                Title = "A Tale Come True",
                PreReqId = "grimvald_q3_shoal",
                Description =
                    "Serpents... three of them. I still can't believe it. Do you know, my great-grandfather used to tell me about those beasts when I was a boy? Whenever I refused to get off his boat, he'd say: 'Stay out there then, and the Serpents will come for you.' I never slept a wink after that. I thought it was just an old man's tale...\n\n" +
                    "I think I understand now. Those monsters must have nested in the shoal after the old Fisherman passed. There's no one left to scare them away. And trust me, the old man looked so dreadful that even the monsters were probably afraid of him.\n\n" +
                    "(sighs) And without that shoal... I'll never cook like the old fart did. All those recipes, and I can't make half of them.\n\n" +
                    "Unless... tell me, friend. Are you brave enough to go back out there and face those beasts?\n\n" +
                    "No, no, don't answer yet. I won't let you go unprepared. Here, take this healing mead. You'll need it more than I will.\n\n" +
                    "And if you do kill them, bring me a trophy from one. I want to see it with my own eyes. Maybe I'll show it off to my friends and tell them I slew it! (laughs) I'm joking, I'm joking! ...Mostly.",
                IntroVariant =
                    "...Wait. You already killed them back then, didn't you? Don't tell me you kept something from it! Show me, show me!",
                ProgressText =
                    "The beasts are still out there? Be careful, friend. And remember, drink that mead before you're half-dead, not after.",
                CompleteText =
                    "By all the gods of the sea... so it's real. Look at the size of it! My great-grandfather wasn't lying after all. You have my deepest respect, friend. Here, your reward. " +
                    "And don't worry, I'll tell everyone you killed it. ...Probably.",
                Requirements =
                {
                    "A boat", "Kill the Serpents and bring a Serpent Trophy"
                },
                GiveOnAccept = { new RewardDef("MeadHealthMedium", 1, false) },
                Rewards =
                {
                    new RewardDef("Coins", 200, false),
                    new RewardDef("RNR_LavenderFlowers", 3, false),
                    new RewardDef("RoundLog", 10, false),
                    new RewardDef("Fish2", 2, false),
                    new RewardDef("FishingBait", 5, false),
                    new RewardDef("Upgrader1Weapon", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // The quest returns to the same shoal. It has no Marker or Near step and
                        // opens with EnterByBoat, using the same Radius 50 and Observe 25 as
                        // grimvald_q3. EncounterWait and EncounterKill both set FleeDistance 180,
                        // as q3's Encounter does, and FleeResetsTo 0; position 0 in this list is
                        // the EnterByBoat step, so inserting a step before it would shift what
                        // that index names. The quest also sets IntroVariant and gives
                        // MeadHealthMedium through GiveOnAccept. The TurnIn asks for TrophySerpent
                        // by Item with Count 1.
                        Text = "Sail back to the shoal of Trollfish",
                        Kind = ObjectiveKind.EnterByBoat, Radius = 50, Observe = 25
                    },
                    new ObjectiveDef
                    {
                        Text = "Wait for the Serpents",
                        Kind = ObjectiveKind.EncounterWait, Radius = 30,
                        FleeDistance = 180, FleeResetsTo = 0
                    },
                    new ObjectiveDef
                    {
                        Text = "Kill the Serpents",
                        Kind = ObjectiveKind.EncounterKill, Radius = 30,
                        FleeDistance = 180, FleeResetsTo = 0
                    },
                    new ObjectiveDef
                    {
                        Text = "Return to Grimvald with the Serpent Trophy",
                        Kind = ObjectiveKind.TurnIn, Item = "TrophySerpent", Count = 1
                    }
                }
            },
            new QuestDef
            {
                Id = "grimvald_q5_ingredients",
                TraderId = "grimvald",
                Title = "A Smaller Favor",
                PreReqId = "grimvald_q4_brinewyrm",
                Description =
                    "Listen, friend... I know I've asked a lot of you. Too much, maybe. You've done more for me than anyone on this whole island. " +
                    "So this time, just a small favor, I promise. Something simple and easy.\n\n" +
                    "I want to hold a feast. A real one, like the old Fisherman used to make. Will you help me prepare it?\n\n" +
                    "There's a new recipe in the old man's book I'm dying to try. All I need are a few ingredients: three Ancient Seeds, fifteen Blueberries and three Carrot Seeds. " +
                    "No sea, no monsters. Just a bit of gathering.",
                ProgressText =
                    "How's the gathering going? Ancient Seeds, Blueberries, Carrot Seeds. Bring them when you have them all, I'll keep the fire warm.",
                CompleteText =
                    "Everything I asked for! Ah, the forest smells on these seeds... The old man's recipe calls for exactly this. Now the feast can truly begin. Thank you, friend. " +
                    "Here, a reward for your patience with a greedy old trader.",
                Requirements =
                {
                    "3 Ancient Seeds", "15 Blueberries", "3 Carrot Seeds"
                },
                Rewards =
                {
                    new RewardDef("Coins", 200, false),
                    new RewardDef("FineWood", 10, false),
                    new RewardDef("Fish1", 2, false),
                    new RewardDef("FishingBait", 5, false),
                    new RewardDef("Upgrader1Armor", 1, false)
                },
                Objectives =
                {
                    new ObjectiveDef
                    {
                        // grimvald_q5 ends the chain and returns to the Gather and TurnIn pair
                        // with matching Needs: AncientSeed 3, Blueberries 15 and CarrotSeeds 3, 21
                        // items in all. Unlike the earlier grimvald TurnIns it uses a Needs list,
                        // which can hold three ids where Item and Count hold one.
                        Text = "Collect ingredients for Grimvald",
                        Kind = ObjectiveKind.Gather,
                        Needs =
                        {
                            new RewardDef("AncientSeed", 3, false),
                            new RewardDef("Blueberries", 15, false),
                            new RewardDef("CarrotSeeds", 3, false)
                        }
                    },
                    new ObjectiveDef
                    {
                        Text = "Return to Grimvald and hand over the ingredients",
                        Kind = ObjectiveKind.TurnIn,
                        Needs =
                        {
                            new RewardDef("AncientSeed", 3, false),
                            new RewardDef("Blueberries", 15, false),
                            new RewardDef("CarrotSeeds", 3, false)
                        }
                    }
                }
            }
        };

        // All quests given by this trader.
        internal static IEnumerable<QuestDef> ForTrader(string traderId) =>
            All.Where(q => q.TraderId == traderId);

        /// <summary>
        /// Linear scan of All that returns the first quest whose Id equals the argument, using
        /// ordinal, case-sensitive string equality. If no quest matches, including for a null id,
        /// since no entry has a null Id, it returns default(QuestDef). If two entries ever share an
        /// Id, the one earlier in the list always wins and the later one is never returned. With
        /// thirty entries, each call compares at most thirty ids.
        /// </summary>
        internal static QuestDef Get(string id) =>
            All.FirstOrDefault(q => q.Id == id);
    }
}
