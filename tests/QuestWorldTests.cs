using System.Linq;
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The quests' objectives in the world: targets found and marked, steps advanced by what the player does,
/// the props, creatures and items the quests place, the dungeon stage and the counters.</summary>
public class QuestWorldTests
{
    private const string Trader = "--mods ImmersiveTrader=1.2.0";

    /// <summary>Finishes the quests named (to unlock a chain's later one) and accepts the next one at the trader.</summary>
    private static string[] AcceptAt(string trader, params string[] done) => done.Select(q => "rnr quest complete " + q)
        .Concat(new[] { "/goto " + trader, "/look " + trader, "/interact shift", "/click Accept", "/key Escape", "/wait 1" }).ToArray();

    private static string[] Lines(params string[][] parts) => new[] { "devcommands", "god" }.Concat(parts.SelectMany(p => p)).ToArray();

    [Fact]
    public void BuildingQuestFromAcceptToTurnIn()
    {
        var output = HostRun.Run(Lines(AcceptAt("midka"), new[]
        {
            "/wait 1", "/screen", "/goto 598 280", "/wait 1", "/near 10", "/goto 600 240", "/wait 1", "/screen", "/goto 600 200", "/wait 1", "/near 6", "/pickup", "/wait 1", "/screen",
            "/goto 0 2", "/look midka", "/interact shift", "/inventory",
            "rnr quest complete mokra_01_something_that_stinks", "rnr quest complete mokra_02_juicy_rumor", "rnr quest complete mokra_03_who_slept",
            "/goto 1400 -3500", "rnr quest open mokra_dzika", "/click Accept", "/key Escape", "/wait 1", "rnr quest goto mokra_04_beautiful_smell",
        }), Trader);
        // The stone house in the black forest is found and circled on the map.
        Assert.Contains("Quest midka_q1_supplies: 1 matching locations in the world (StoneHouse), 1 usable.", output);
        var parts = output.Split("The player is at ");
        Assert.Contains("[Map] EventArea pin  at ", parts[1]);
        // Far from it nothing is there; near it the marker step is done, at it the house stands and the crate lies in it.
        Assert.Contains("Nothing within 10 m.", parts[2]);
        Assert.Contains("<color=#59D959>- Search for Midka's old hiding place</color>", parts[3]);
        Assert.Contains("- Find the ruined stone house  <color=#999999>", parts[3]);
        Assert.Contains("RNR_MidkaSupplies(Clone) x1", parts[4]);
        Assert.Equal(4, parts[4].Split("stone_wall_1x1(Clone) at 4.0 m").Length - 1);
        Assert.Contains("<color=#59D959>- Search the building for Midka's medical supplies</color>", parts[4]);
        Assert.Contains("- Return to Midka with the crate", parts[4]);
        // Shift+E at Midka with the crate completes the quest and pays; the crate is kept for the next one.
        Assert.Contains("Quest completed: For a Darker Day", parts[5]);
        Assert.Contains("Coins x100 (Coins)", parts[5]);
        Assert.Contains("RNR_MidkaSupplies x1", parts[5]);
        // Far out on the plains both swamp places lie beyond the quest's 2500 m: the nearer one, the hut, is the target.
        Assert.Contains("Teleporting to the target of mokra_04_beautiful_smell (1400, -900).", parts[6]);
    }

    [Fact]
    public void ClientAsksItsServerForTheBuilding()
    {
        // On a client the search runs on the server over the RPC, and its reply marks the stone house.
        var output = HostRun.Run(Lines(AcceptAt("midka"), new[] { "/screen" }), Trader + " --client player");
        Assert.Contains("Quest midka_q1_supplies: 1 matching locations in the world (StoneHouse), 1 usable.", output);
        Assert.Contains("- Search for Midka's old hiding place  <color=#999999>", output);
        Assert.Contains("[Map] EventArea pin  at ", output);
    }

    [Fact]
    public void TrollAtTheCaveAndMikisLetterInside()
    {
        var output = HostRun.Run(Lines(AcceptAt("midka", "midka_q1_supplies"), new[]
        {
            "/goto -500 560", "/wait 1", "/near 100", "/goto -500 630", "/wait 1", "/near 50", "/screen", "/kill Troll", "/wait 1", "/screen",
            "/look dungeon_entrance", "/hover", "/interact", "/wait 7", "/screen",
            "/kill RNR_MikiLetter", "/look dungeon_exit", "/interact", "/wait 1", "/look dungeon_entrance", "/interact", "/wait 6", "/near 40", "/goto RNR_MikiLetter", "/pickup", "/wait 1", "/screen",
            "/eat RNR_MikiLetter", "/wait 1", "/screen", "/look dungeon_exit", "/interact", "/goto 0 2", "/look midka", "/interact shift",
        }), Trader);
        var parts = output.Replace("\r", "").Split("The player is at ");
        // No troll far from the cave; near its mouth a two-star troll stands, and its death advances the kill step.
        Assert.Contains("Nothing within 100 m.", parts[2]);
        Assert.Contains("quest troll (2 stars) spawned at the cave entrance", parts[3]);
        Assert.Contains("Troll(Clone) {health 600/600", parts[3]);
        var killed = parts[3].Split("Troll(Clone) died.");
        Assert.Contains("- Kill the Troll at the cave entrance  <color=#999999>", killed[0]);
        Assert.Contains("<color=#59D959>- Kill the Troll at the cave entrance</color>", killed[1]);
        // Through the entrance into the cave: after a while Miki's remains and letter lie on a floor of its rooms.
        Assert.Contains("[<color=yellow><b>E</b></color>] Enter", killed[1]);
        Assert.Contains("Miki's remains and letter placed inside at", killed[1]);
        // Once gone, the unread letter is put back by its remains when the player is in the cave again.
        Assert.Contains("RNR_MikiLetter(Clone) x1", killed[1].Split("Destroyed RNR_MikiLetter(Clone).")[1]);
        Assert.Contains("Added Miki Ninety's Letter", parts[4]);
        // Reading it advances the step; with the letter and the crate the quest is turned in.
        Assert.Contains("- Read Miki Ninety's letter\n", parts[4]);
        Assert.Contains("Miki Ninety's Letter\nA letter in Miki Ninety's crooked hand.", parts[4]);
        Assert.Contains("<color=#59D959>- Read Miki Ninety's letter</color>", parts[4]);
        Assert.Contains("Quest completed: Ninety to One", parts[5]);
    }

    [Fact]
    public void TrailLeadsToTheInspectSpot()
    {
        var output = HostRun.Run(Lines(AcceptAt("troldad", "troldad_01_jackies_supper"),
            new[] { "/goto pin", "/wait 1", "/goto pin", "/wait 1", "/goto pin", "/wait 1", "/screen", "/goto pin", "/wait 1", "/goto pin", "/wait 1", "/goto pin", "/wait 1",
                "/look RNR quest scenery satchel", "/hover", "/interact", "/wait 1", "/screen", "/inventory",
                "/goto troldad", "/effects 400", "/look troldad", "/interact shift", "/key Escape", "/wait 1", "/effects 400" }), Trader);
        var parts = output.Replace("\r", "").Split("Facing RNR quest scenery satchel");
        // Each track reached counts on the HUD, the next one's circle on the map.
        Assert.Contains("- Follow the scent Jackie picked up 2/5  <color=#999999>", parts[0]);
        // At the end the satchel shows its prompt; digging it up gives it and moves the quest on.
        Assert.Contains("Buried satchel\n[<color=yellow><b>E</b></color>] Dig up the satchel", parts[1]);
        Assert.Contains("<color=#59D959>- Dig up Troldad's old satchel</color>", parts[1]);
        Assert.Contains("RNR_Satchel x1 (Hunter's Satchel)", parts[1]);
        // The tracks stay while the quest lasts; the finished quest's props are cleared.
        var done = parts[1].Split("Quest completed: The Dog Knows");
        Assert.Contains("RNR quest scenery dug at ", done[0]);
        Assert.DoesNotContain("RNR quest scenery", done[1]);
    }

    [Fact]
    public void KillGroupSpawnsAtTheSiteAndEndsWhenAllAreDead()
    {
        var lines = Lines(AcceptAt("troldad", "troldad_01_jackies_supper", "troldad_02_dog_knows"),
            new[] { "/goto 600 290", "/wait 1", "/near 60", "/goto 600 200", "/wait 1", "/screen" },
            Enumerable.Repeat("/kill Greydwarf", 6).Concat(Enumerable.Repeat("/kill Greydwarf_Shaman", 3)).Concat(Enumerable.Repeat("/kill Greydwarf_Elite", 2)).ToArray(),
            new[] { "/wait 1", "/screen", "/kill Greydwarf_Elite", "/wait 1", "/screen" });
        var parts = HostRun.Run(lines, Trader).Replace("\r", "").Split("The player is at ");
        // Away from the site nothing; at it the twelve of the group stand 8-18 m around it.
        Assert.Contains("Nothing within 60 m.", parts[2]);
        Assert.Contains("group kg1 spawned (12 creatures)", parts[3]);
        Assert.Contains("- Drive the Greydwarfs out of the ruins 0/12", parts[3]);
        var kills = parts[3].Split("Greydwarf_Elite(Clone) died.");
        Assert.Contains("- Drive the Greydwarfs out of the ruins 11/12", kills[2]);
        Assert.Contains("<color=#59D959>- Drive the Greydwarfs out of the ruins</color>", kills[3]);
    }

    [Fact]
    public void GatherQuestsTakeAndPayTheGamesItems()
    {
        string[] Hand(string trader, params string[] items) => items.Select(i => "/give " + i)
            .Concat(new[] { "/wait 1", "/goto " + trader, "/look " + trader, "/interact shift", "/screen", "/key Escape", "/wait 1" }).ToArray();
        var output = HostRun.Run(Lines(AcceptAt("mokra_dzika"), Hand("mokra_dzika", "Entrails 10", "Ooze 5", "Bloodbag 5", "Guck 5"),
            AcceptAt("encek", "encek_01_man_who_came_back", "encek_02_stolen_standard"),
            Hand("encek", "MaceBronze 3", "ShieldBronzeBuckler 3", "HelmetBronze 1", "ArmorBronzeChest 1", "ArmorBronzeLegs 1"),
            AcceptAt("midka", "midka_q1_supplies", "midka_q2_miki", "midka_q3_rudy"), Hand("midka", "Raspberry 10", "Mushroom 10", "Dandelion 5", "LeatherScraps 3"),
            AcceptAt("grimvald", "grimvald_q1_recipe", "grimvald_q2_barrels", "grimvald_q3_shoal", "grimvald_q4_brinewyrm"),
            Hand("grimvald", "AncientSeed 3", "Blueberries 15", "CarrotSeeds 3"), new[] { "/inventory" }), Trader).Replace("\r", "");
        // Each quest takes the game's items it asks for and pays its own, the game's items among them.
        foreach (var title in new[] { "Something That Stinks", "Arm the Living", "Midka's Matcha", "A Smaller Favor" }) Assert.Contains("Quest completed: " + title, output);
        var inventory = output.Split("The player is at ").Last();
        foreach (var item in new[] { "Amber x3", "Ooze x2", "RNR_MugwortSeeds x3", "FishingBait x25" }) Assert.Contains(item, inventory);
        // The quest window names a reward by the game's name for it.
        Assert.Contains("5\nFishing bait\n", output);
    }

    [Fact]
    public void BaitPlacedAndHidingBringsTheGroup()
    {
        var output = HostRun.Run(Lines(AcceptAt("rudy_warg", "rudy_01_hunters_stock", "rudy_02_broken_trail"),
            new[] { "/goto pin", "/wait 1", "/goto RNR quest scenery bait spot", "/drop RNR_BaitFly", "/look RNR quest scenery bait spot", "/interact", "/wait 1", "rnr quest list",
                "/pickup", "/look RNR quest scenery bait spot", "/hover", "/interact", "/wait 1", "/inventory",
                "/wait 10", "/near 40", "/key LeftControl", "/wait 4", "/near 22", "/wait 2", "/near 40", "/screen" }), Trader);
        var parts = output.Replace("\r", "").Split("Facing RNR quest scenery bait spot");
        // Without the bait the stake says so and the step stays; with it the bait is hung.
        Assert.Contains("[Message] You have nothing to leave here.", parts[1]);
        Assert.Contains("rudy_03_bait [rudy_warg] Active step 1", parts[1]);
        Assert.Contains("[<color=yellow><b>E</b></color>] Hang the bait", parts[2]);
        Assert.DoesNotContain("RNR_BaitFly", parts[2]);
        parts = new[] { parts[0], parts[2] };
        // Standing does not count; five seconds crouched at the bait bring the group 24-32 m away.
        var waits = parts[1].Split("group bait spawned (16 creatures)");
        Assert.Equal(2, waits.Length);
        Assert.DoesNotContain("Greydwarf", waits[0]);
        Assert.Contains("Nothing within 22 m.", waits[0]);
        Assert.Contains("Greydwarf_Elite(Clone)", waits[1]);
        Assert.Contains("- Bring down the Brute and its pack 0/16", waits[1]);
    }

    [Fact]
    public void BirdsAndNestsAreCounted()
    {
        var birds = HostRun.Run(Lines(AcceptAt("rudy_warg", "rudy_01_hunters_stock", "rudy_02_broken_trail", "rudy_03_bait"), new[] { "/goto 0 -100", "/hit Crow", "/wait 1", "/screen",
                "/goto 240 -240", "/hit Crow", "/hit Crow", "/wait 1", "/screen", "/goto -600 -300", "/hit Crow", "/wait 1", "/screen" }), Trader).Replace("\r", "");
        // A bird shot more than 120 m away does not count; near ones count for the step of the biome they fell in.
        var parts = birds.Split("The player is at ");
        Assert.Contains("Crow(Clone) takes 10 damage: destroyed.", parts[2]);
        Assert.Contains("- Bring down birds over the open Meadows 0/3", parts[2]);
        Assert.Contains("- Bring down birds over the open Meadows 2/3", parts[3]);
        Assert.DoesNotContain("bird killed in BlackForest", birds);
        Assert.Contains("- Bring down birds over the open Meadows 2/3", parts[4]);
        var nests = HostRun.Run(Lines(AcceptAt("rudy_warg"), new[] { "/goto -450 -350",
            "/kill Spawner_GreydwarfNest", "/wait 1", "/screen", "/hit Spawner_GreydwarfNest 60", "/wait 1", "/screen", "/hit Spawner_GreydwarfNest 60", "/wait 1", "/screen" }), Trader);
        // A nest that falls to something else does not count; one the player breaks counts once it is broken.
        var screens = nests.Replace("\r", "").Split("<color=#FFD140>Cutting the Nests</color>");
        Assert.Contains("- Tear down the greydwarf nests in the Black Forest 0/3", screens[^3]);
        Assert.Contains("Spawner_GreydwarfNest(Clone) takes 60 damage.", screens[^3]);
        Assert.Contains("- Tear down the greydwarf nests in the Black Forest 0/3", screens[^2]);
        Assert.Contains("- Tear down the greydwarf nests in the Black Forest 1/3", screens[^1]);
    }

    [Fact]
    public void GhostsInTheCryptDropEctoplasmAndAreReplenished()
    {
        var output = HostRun.Run(Lines(AcceptAt("midka", "midka_q1_supplies", "midka_q2_miki", "midka_q3_rudy", "midka_q4_matcha"), new[] { "/wait 1", "/goto 700 -550", "/wait 1", "/look dungeon_entrance", "/interact", "/wait 7", "/near 40", "/kill Ghost", "/kill Ghost", "/wait 1", "/near 40",
                "/goto 700 -548", "/wait 5", "/near 40", "/kill Ghost", "/kill Ghost", "/kill Ghost", "/kill Ghost", "/wait 1", "/screen",
                "/goto Ectoplasm", "/pickup", "/goto Ectoplasm", "/pickup", "/goto Ectoplasm", "/pickup", "/wait 1", "/screen" }), Trader).Replace("\r", "");
        // Inside the crypt three one-star ghosts and a two-star one, each dropping Ectoplasm.
        Assert.Equal(3, output.Split(" (1 star, drops Ectoplasm) spawned at ").Length - 1);
        Assert.Single(output.Split(" (2 stars, drops Ectoplasm) spawned at ").Skip(1));
        var near = output.Split("Ghost(Clone) died.");
        Assert.Equal(4, near[0].Split("Ghost(Clone) {health 60/60").Length - 1);
        // Two killed: two drops lie there, and a ghost comes back while fewer than three are up or in hand.
        var killed = near[2].Split("The player is at ");
        Assert.Equal(2, killed[0].Split("Ectoplasm(Clone) x1").Length - 1);
        Assert.Equal(2, killed[0].Split("Ghost(Clone) {health").Length - 1);
        Assert.Equal(3, killed[1].Split("Ghost(Clone) {health").Length - 1);
        Assert.Contains("<color=#59D959>- Kill the paranormal entities</color>", near[^1]);
        Assert.Contains("<color=#59D959>- Collect ectoplasm</color>", near[^1]);
    }

    [Fact]
    public void BossKilledByThePlayerCreditsItsTrophy()
    {
        string[] Quest(params string[] then) => Lines(AcceptAt("encek", "encek_01_man_who_came_back", "encek_02_stolen_standard", "encek_03_arm_the_living",
            "encek_04_name_on_stone"), new[] { "/goto 2000 1000", "/wait 1" }, then);
        // Hit by the player within 100 m: it falls, the trophy is given and the kill step and the trophy step are done.
        var output = HostRun.Run(Quest("/hit Bonemass 100", "/hit Bonemass 5000", "/wait 1", "/screen", "/inventory"), Trader).Replace("\r", "");
        Assert.Contains("[Message] The Bonemass falls.", output);
        Assert.Contains("<color=#59D959>- Take the Bonemass Trophy</color>", output);
        Assert.Contains("TrophyBonemass x1", output);
        // Killed without the player's hit it gives nothing; the trophy it drops, once taken, still does the kill step.
        var other = HostRun.Run(Quest("/kill Bonemass", "/wait 1", "/screen", "/goto 2000 1012", "/pickup", "/wait 1", "/screen"), Trader).Replace("\r", "");
        Assert.DoesNotContain("The Bonemass falls.", other);
        var screens = other.Split("<color=#FFD140>Proof of Worth</color>");
        Assert.Contains("- Bring Bonemass down  <color=#999999>", screens[^2]);
        Assert.Contains("<color=#59D959>- Bring Bonemass down</color>", screens[^1]);
        // Hit by the player, but killed while the player is more than 100 m away: no credit either.
        var far = HostRun.Run(Quest("/hit Bonemass 100", "/goto 2000 880", "/hit Bonemass 5000", "/wait 1", "/screen"), Trader).Replace("\r", "");
        Assert.Contains("Bonemass(Clone) takes 5000 damage: health 0/5000, dead.", far);
        Assert.DoesNotContain("The Bonemass falls.", far);
    }

    [Fact]
    public void FishermansBookAtNightAndBarrelsByBoat()
    {
        var book = HostRun.Run(Lines(AcceptAt("grimvald"), new[] {
            "/goto 600 200", "/wait 1", "/near 5", "/screen", "/wait 820", "/near 5", "/goto RNR_FishermanBook", "/pickup", "/wait 1", "/screen" }), Trader).Replace("\r", "");
        // By day the house is empty and the HUD says to wait; at night the book lies there and taking it moves the quest on.
        var night = book.Substring(book.IndexOf("The player is at 600, 200.")).Split("RNR_FishermanBook(Clone) x1");
        Assert.DoesNotContain("RNR_FishermanBook", night[0]);
        Assert.Contains("- Find the Old Fisherman's house at night (wait for nightfall)", night[0]);
        Assert.Contains("<color=#59D959>- Go inside and search for the recipe book</color>", night[1]);
        var barrels = HostRun.Run(Lines(AcceptAt("grimvald", "grimvald_q1_recipe"), new[] {
            "/wait 1", "/goto 0 1134", "/give FineWood 30", "/give Resin 20", "/build Karve", "/goto Karve", "/sail pin", "/wait 1", "/near 100", "/sail RNR_KelpBarrel", "/pickup",
            "/wait 1", "/near 300", "/screen" }), Trader).Replace("\r", "");
        // Sailing to the place, one barrel floats there; taken from the boat, the next one is circled elsewhere.
        var sailed = barrels.Split("Sailed to ");
        Assert.Single(sailed[1].Split("RNR_KelpBarrel(Clone) x1").Skip(1));
        Assert.Contains("Added Kelp Barrel", sailed[2]);
        Assert.DoesNotContain("RNR_KelpBarrel(Clone)", sailed[2]);
        Assert.Contains("- Find the barrels: 1/3", sailed[2]);
    }

    [Fact]
    public void CryptRunestoneReadsAndPinsTheAltar()
    {
        var output = HostRun.Run(Lines(AcceptAt("encek", "encek_01_man_who_came_back", "encek_02_stolen_standard", "encek_03_arm_the_living"), new[] { "/goto 1600 300", "/wait 1",
            "/look dungeon_entrance", "/interact", "/wait 8", "/goto Runestone", "/wait 1", "/look RNR quest spot", "/hover", "/interact", "/wait 1", "/screen" }), Trader).Replace("\r", "");
        // Inside the sunken crypt its own runestone is the tablet; reading it marks the boss's altar on the map.
        Assert.Contains("using the runestone that is already in the dungeon.", output);
        Assert.Contains("The Stone Tablet\n[<color=yellow><b>E</b></color>] Read the inscription", output);
        Assert.Contains("The Stone Tablet\nHere sleeps the Mass of Bones.", output);
        Assert.Contains("[Map] Boss pin Bonemass at 2000, 1000", output);
    }

    [Fact]
    public void PlacedFigurineIsRestored()
    {
        var output = HostRun.Run(Lines(AcceptAt("troldad", "troldad_01_jackies_supper", "troldad_02_dog_knows", "troldad_03_clan_remains", "troldad_04_lost_toy"),
            new[] { "/goto pin", "/wait 1", "/goto pin", "/wait 1", "/goto pin", "/wait 1", "/goto pin", "/wait 1", "/look RNR quest scenery home", "/interact", "/wait 1",
                "/look RNR quest scenery figurine", "/hover", "/interact", "/wait 1", "/goto troldad", "/look troldad", "/interact shift", "/key Escape", "/wait 1",
                "/goto RNR quest scenery figurine", "/wait 1", "/effects 60" }), Trader).Replace("\r", "");
        // Back there once the quest is finished, the placed figurine stands where it was left.
        Assert.Contains("Old clan grounds\n[<color=yellow><b>E</b></color>] Place the figurine", output);
        Assert.Contains("Quest completed: Where Troldad Once Lived", output);
        var back = output.Split("The player is at ").Last();
        Assert.Contains("RNR quest scenery figurine at 0.0 m", back);
    }
}
