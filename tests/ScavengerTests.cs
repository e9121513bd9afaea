/*
 * Plays Scavenger games through the scripted host and checks the printed screens: the starter
 * shop, coin pickups, the round-over summary, the regular shop, upgrade discounts and resuming a
 * saved game. Each test joins reusable command arrays into one script. Shows runs that script and
 * cuts the output into one screen dump per show, which Number and Lines then parse. One test
 * instead builds a World in memory and calls the upgrade generator directly. The last test runs
 * the host twice on the same data folder to check that a game is kept between runs.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class ScavengerTests
{
    // A fresh player: name, tutorial skipped (that starts an Endless game), back to the menu, new Scavenger game.
    static readonly string[] NewScavenger = {
        "set nameField Sam", "set nameShareToggle true", "click ButtonName",
        "click ButtonPlay", "wait 1", "back", "click ButtonAccept", "wait 1",
        "back", "click ButtonMainMenu", "wait 1",
        "click ButtonPlay", "click ButtonNewGame", "click ButtonScavenger", "wait 1",
    };

    // With seed 1, after the first starter card: a shot at 10 s hits the coin falling at x 0.9.
    static readonly string[] CoinShot = { "wait 10", "hold 0.8", "wait 1" };

    // The rest of round 1, the round-over screen, then the shop once it has slid in.
    static readonly string[] ToShop = { "wait 4", "show", "click ButtonContinue", "wait 0.2", "show" };

    // Runs the host; returns what each `show` printed (with the messages before it), in order.
    internal static string[] Shows(string data, string scoreboard, params string[][] commands)
    {
        // Each show is followed by endshow, a command the host does not know. The host's "Unknown
        // command endshow" reply then serves as the end marker of that screen dump.
        var all = commands.SelectMany(c => c).SelectMany(c => c == "show" ? new[] { "show", "endshow" } : new[] { c });
        var output = HostRun.RunWith(data, scoreboard, all.ToArray());
        Assert.DoesNotContain("Error:", output);
        // Splitting on the marker gives one piece per show, plus whatever was printed after the
        // last one, which [..^1] drops.
        return output.Split("Unknown command endshow\n")[..^1];
    }

    static string[] Play(params string[][] commands) => Shows(HostRun.NewDataFolder(), null, commands);

    internal static int Number(string screen, string pattern)
    {
        // Only the first match counts, and group 1 must be a plain integer.
        var match = Regex.Match(screen, pattern);
        Assert.True(match.Success, $"No {pattern} in:\n{screen}");
        return int.Parse(match.Groups[1].Value);
    }

    static string[] Lines(string screen, string prefix) => screen.Split('\n').Where(l => l.StartsWith(prefix)).ToArray();

    [Fact]
    public void StarterShopGivesOneFreeCardAndStartsRoundOne()
    {
        var s = Play(NewScavenger, new[] { "show", "click ButtonPurchase1", "wait 1", "show", "back", "click ButtonUpgrades", "show" });
        Assert.Contains("text title: Choose One!", s[0]);
        // All three starter cards are free, and no coin counter is shown in the starter shop.
        Assert.Equal(3, Lines(s[0], "text price: Free!").Length);
        Assert.DoesNotContain("ShopCoins", s[0]);
        var chosen = Lines(s[0], "text title:")[1];

        Assert.Contains("text Round: Round 1", s[1]);
        // The free card costs nothing, so round 1 starts with $0.
        Assert.Contains("text Coins: $0", s[1]);
        Assert.DoesNotContain("ButtonPurchase", s[1]);
        Assert.Contains(chosen, s[2]);
        Assert.Contains("text pageNumber: 1/1", s[2]);
    }

    [Fact]
    public void HittingACoinCountsItsCoins()
    {
        var s = Play(NewScavenger, new[] { "click ButtonPurchase0", "wait 10", "show", "hold 0.8", "wait 1", "show" });
        Assert.Contains("powerup Coin", s[0]);
        Assert.Contains("text Coins: $0", s[0]);
        // The coin counter still reads $0 before the shot, so any positive value here comes from
        // the hit.
        Assert.True(Number(s[1], @"text Coins: \$(\d+)") > 0);
    }

    [Fact]
    public void RoundOverShowsCoinsAndOpensTheShop()
    {
        var s = Play(NewScavenger, new[] { "click ButtonPurchase0", "show" }, CoinShot, new[] { "show" }, ToShop);
        int collected = Number(s[1], @"text Coins: \$(\d+)");
        // The timer's percentage falls as the round runs, and no Continue button appears while the
        // round is still on.
        Assert.True(Number(s[1], @"RoundTimer: (\d+)%") < Number(s[0], @"RoundTimer: (\d+)%"));
        Assert.DoesNotContain("ButtonContinue", s[1]);

        Assert.Contains("text title: Round 1", s[2]);
        Assert.Contains($"text collectedText: ${collected}", s[2]);
        Assert.Contains("text bonusText: $3", s[2]);
        // The round-over screen adds a $3 bonus to the coins collected, and the shop opens with
        // that total.
        Assert.Contains($"text totalText: ${collected + 3}", s[2]);
        Assert.Contains("button ButtonContinue", s[2]);

        Assert.Contains($"text ShopCoins: {collected + 3}", s[3]);
        Assert.Contains("text ShopLives: 3", s[3]);
        // The first reroll costs $2.
        Assert.Contains("text Reroll: Reroll | $<size=43>2</size>", s[3]);
        Assert.Equal(3, Lines(s[3], "button ButtonPurchase").Length);
        Assert.DoesNotContain("(disabled)", string.Join("\n", Lines(s[3], "button ButtonPurchase")));
    }

    [Fact]
    public void ShopSellsRefusesRerollsAndCloses()
    {
        // With seed 1 the shop holds Loose Change $5, Rosary $7, Ball Cap $8, and 7 coins.
        var s = Play(NewScavenger, new[] { "click ButtonPurchase0" }, CoinShot, ToShop, new[] {
            "click ButtonPurchase0", "show",
            "click ButtonPurchase1", "show",
            "click ButtonReroll", "show",
            "click ButtonReroll", "show",
            "click ButtonClose", "show" });
        Assert.Contains("text ShopCoins: 7", s[1]);
        Assert.Contains("text title: Loose Change", s[1]);

        // Buying Loose Change for $5 takes 7 coins down to 2 and removes its button.
        Assert.DoesNotContain("button ButtonPurchase0", s[2]);
        Assert.Contains("text ShopCoins: 2", s[2]);

        Assert.Contains("button ButtonPurchase1", s[3]);
        Assert.Contains("text title: Rosary", s[3]);
        // Rosary costs $7 against 2 coins, so the purchase is refused: the card stays and the
        // coins are unchanged.
        Assert.Contains("text ShopCoins: 2", s[3]);

        Assert.Equal(3, Lines(s[4], "button ButtonPurchase").Length);
        Assert.NotEqual(Lines(s[1], "text title:"), Lines(s[4], "text title:"));
        // The $2 reroll spends the last coins, replaces all three cards and raises the next reroll
        // to $3.
        Assert.Contains("text ShopCoins: 0", s[4]);
        Assert.Contains("text Reroll: Reroll | $<size=43>3</size>", s[4]);

        // $3 is more than the coins left: nothing changes.
        Assert.Equal(Lines(s[4], "text "), Lines(s[5], "text "));

        Assert.Contains("text Round: Round 2", s[6]);
        // Closing the shop starts round 2 with the shop's coin balance, which is 0 here.
        Assert.Contains("text Coins: $0", s[6]);
        Assert.DoesNotContain("ButtonPurchase", s[6]);
    }

    [Fact]
    public void CreditCardLowersPricesAndUpgradesViewCountsCategories()
    {
        // With seed 1 the 19th restart's starter shop offers Credit Card as its second card.
        var restarts = Enumerable.Repeat(new[] { "back", "click ButtonRestart" }, 19).SelectMany(c => c).ToArray();
        // Waiting 15.5 s runs round 1 to its end without a shot, and Continue then opens the
        // regular shop.
        var s = Play(NewScavenger, restarts, new[] { "show", "click ButtonPurchase1", "wait 15.5", "click ButtonContinue", "wait 0.2", "show",
            "click ButtonPurchase1", "back", "click ButtonUpgrades", "show" });
        Assert.Equal("text title: Credit Card", Lines(s[0], "text title:")[1]);

        var upgrades = GameData.Load().upgrades;
        // The first 12 characters, "text title: ", are cut off. Titles starting with "Round" come
        // from the round-over screen and are left out, leaving the three cards.
        var titles = Lines(s[1], "text title:").Select(l => l.Substring(12)).Where(t => !t.StartsWith("Round")).ToArray();
        var prices = Lines(s[1], "text price: $").Select(l => int.Parse(l.Substring(13))).ToArray();
        Assert.Equal(3, prices.Length);
        for (int i = 0; i < 3; i++) {
            // Each shown price is the listed coin price times 0.8, truncated: for example, $8
            // becomes 6.4 and is shown as $6.
            Assert.Equal((int)(upgrades.Single(u => u.name == titles[i]).price.coins * 0.8f), prices[i]);
        }

        Assert.Contains("text title: Credit Card", s[2]);
        Assert.Contains("text title: " + titles[1], s[2]);
        Assert.Contains("text pageNumber: 2/2", s[2]);
        var counts = new int[9];
        foreach (var name in new[] { "Credit Card", titles[1] }) {
            foreach (var category in upgrades.Single(u => u.name == name).categories) counts[(int)category]++;
        }
        // The Count0 to Count8 lines must match, category by category, the sum over the two owned
        // upgrades.
        for (int i = 0; i < 9; i++) Assert.Contains($"text Count{i}: {counts[i]}", s[2]);
    }

    [Fact]
    public void RegularShopWithNoUniqueUpgradesLeftComesUpEmpty()
    {
        // Every common unique upgrade owned: only the commons sold in the starter shop are left.
        var world = new GameObject("World").AddComponent<World>();
        // The World is built in memory with the full upgrade list and a slingshot with no
        // upgrades, so Upgrades can be configured without the host.
        world.type = WorldType.Tutorial;
        world.upgrades = GameData.Load().upgrades;
        world.slingshot = new GameObject("Slingshot").AddComponent<Slingshot>();
        world.slingshot.upgrades = new SlingshotUpgrade[0];
        var upgrades = new Upgrades();
        upgrades.Configure(world);
        upgrades.Reset();
        foreach (var upgrade in world.upgrades.Where(u => u.unique && u.rarity == UpgradeRarity.Common)) {
            // After adding every common unique upgrade, the regular shop has no common unique
            // upgrade left to offer.
            upgrades.AddUpgrade(upgrade, -1);
        }
        // Generate runs on a task with a 10 s limit, so if it never returns the test fails instead
        // of hanging.
        var shop = Task.Run(() => upgrades.Generate(ShopType.Regular, new[] { 1f, 1f, 1f }));
        Assert.True(shop.Wait(10000), "the shop was never made");
        // Every shop slot comes back as Invalid, so the shop is empty.
        Assert.All(upgrades.ShopUpgrades, type => Assert.Equal(UpgradeType.Invalid, type));
    }

    [Fact]
    public void GameLeftInTheShopResumesThere()
    {
        var data = HostRun.NewDataFolder();
        // No shot is taken, so the shop opens with only the $3 bonus, and the $2 reroll leaves 1
        // coin when the game is left.
        var left = Shows(data, null, NewScavenger, new[] { "click ButtonPurchase0", "wait 15.5", "click ButtonContinue", "wait 0.2",
            "click ButtonReroll", "show", "back", "click ButtonMainMenu", "wait 1" })[0];
        // The second run uses the same data folder, so the menu sees the game that was left.
        var s = Shows(data, null, new[] { "click ButtonPlay", "show", "click ButtonResume", "wait 1", "show", "click ButtonClose", "show" });

        Assert.Contains("text Mode: Scavenger", s[0]);
        Assert.Contains("text Coins: 1", s[0]);
        var shop = left.Split('\n').Where(l => l.StartsWith("text ") || l.StartsWith("button ")).ToArray();
        Assert.Contains("text Reroll: Reroll | $<size=43>3</size>", shop);
        // Every text and button line of the left shop, including the $3 reroll price, must appear
        // again after the game is resumed.
        foreach (var line in shop) Assert.Contains(line + "\n", s[1]);
        Assert.Contains("text Round: Round 2", s[2]);
        Assert.Contains("text Coins: $1", s[2]);
    }
}
