/*
 * Checks the rules underneath the jobs: job requirements, crime outcomes, store space, item use,
 * business income, bank parsing, save fallback, lifetime cash, the boost timer and achievements.
 * Each test drives a Game through Run and also sets fields such as stats, credits, multipliers or
 * stock prices directly, so that exact numbers can be asserted. Where an outcome is random, seeds
 * are varied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LifeSim;
using SystemExtensions;
using Xunit;

/// <summary>
/// The rules, branches and error paths the jobs rest on.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Reads the major at its index, sets its credits and writes it back to the same slot of the
    /// majors list.
    /// </summary>
    static void SetCredits(Master master, string majorName, int credits)
    {
        int index = master.GetMajorIndex(majorName);
        Major major = master.majors[index];
        major.credits = credits;
        master.majors[index] = major;
    }

    [Fact]
    public void JobRequirementsCheckExperienceStatsDegreeAndCrime()
    {
        // All missing requirements are listed at once, one per line. Applying again for the
        // current job is refused. 100 Business credits give the Associate's but not the
        // Bachelor's, so Accountant succeeds while Marketing Director still lists three needs.
        using var game = new Game();
        game.Run("Master.ApplyForJob Cook");
        Assert.Equal("Need 50 total exp.\nNeed 1 vitality.\nNeed 1 stamina.", game.message);
        game.master.totalExp = 50;
        game.master.vitality = 1;
        game.master.stamina = 1;
        game.Run("Master.ApplyForJob Cook");
        Assert.Equal("You get the job!", game.message);
        game.Run("Master.ApplyForJob Cook");
        Assert.Equal("You already have that\njob!", game.message);

        SetCredits(game.master, "Business", 100);
        game.Run("Master.ApplyForJob Marketing Director");
        Assert.Equal("Need Bachelor's in Business.\nNeed 100 total exp.\nNeed 3 charisma.", game.message);
        game.Run("Master.ApplyForJob Accountant");
        Assert.Equal("Accountant", game.master.currentJob);

        game.master.crimeExp = 25;
        game.Run("Master.ApplyForJob Robber");
        Assert.Equal("Robber", game.master.currentJob);
    }

    [Fact]
    public void CrimePaysWithinThirtyPercentAndCanStabShootOrArrest()
    {
        var seen = new HashSet<string>();
        double lowest = double.MaxValue, highest = 0;
        // Twenty seeds of one Pickpocket shift. If arrested, the pay plus $100 is halved, so pay
        // equals cash times 2 less 100, and crime and job experience reset while the $20 rate
        // stays. Otherwise the shift pays in full, and each seed has to be either stabbed, leaving
        // 5 health, or shot, leaving 1.
        for (int seed = 0; seed < 20; seed++)
        {
            using var game = new Game(seed: seed).WithCash(100);
            int index = game.master.GetJobIndex("Pickpocket");
            Job job = game.master.jobs[index];
            job.data.schoolReq.credits = 1000;
            game.master.jobs[index] = job;
            game.Run("Master.ApplyForJob Pickpocket", "Master.Work", "wait 2");
            if (game.ui.warningTitle.text == "Arrested!")
            {
                seen.Add("arrested");
                Assert.InRange(game.master.cash, 57, 63);
                lowest = Math.Min(lowest, game.master.cash * 2 - 100);
                highest = Math.Max(highest, game.master.cash * 2 - 100);
                Assert.Equal(0, game.master.crimeExp);
                Assert.Equal(0, game.master.GetJob("Pickpocket").experience);
                Assert.Equal(20, game.master.GetJob("Pickpocket").hourlyRate);
                continue;
            }
            Assert.InRange(game.master.cash, 114, 126);
            lowest = Math.Min(lowest, game.master.cash - 100);
            highest = Math.Max(highest, game.master.cash - 100);
            Assert.Equal(1, game.master.crimeExp);
            seen.Add(game.message);
            Assert.Equal(game.message == "You've been stabbed!" ? 5 : 1, game.master.hp.currentValue);
        }
        // Over the twenty seeds, all three outcomes occur, and the pay ranges from about $14 to
        // $26, that is, $20 give or take 30%.
        Assert.Equal(new HashSet<string> { "arrested", "You've been stabbed!", "You've been shot!" }, seen);
        // $20 an hour, give or take 30%
        Assert.InRange(lowest, 14, 15);
        Assert.InRange(highest, 25, 26);
    }

    [Fact]
    public void StoreRoomComesFromFurnitureAndMaxBuysWhatFits()
    {
        // The bookshelf and two textbooks leave $62 and a shelf with room for two. At Max, the
        // apple price covers only the five that fit the fridge, $25, which leaves $37.
        using var game = new Game().WithCash(362);
        game.Run("Master.UpgradeFurniture Bookshelf", "Master.BuyItem Textbook", "Master.BuyItem Textbook", "Master.BuyItem Textbook");
        Assert.Equal("Not enough space!", game.message);
        Assert.Equal(2, game.master.AmountOwned("Textbook", "Book"));
        game.Run("UIHandler.StoreMultButton", "UIHandler.StoreMultButton");
        // $62 would buy twelve apples, the fridge holds five
        Assert.Equal(25, game.master.GetItemPrice(game.master.GetItem("Apple")));
        game.Run("Master.BuyItem Apple");
        Assert.Equal(5, game.master.AmountOwned("Apple", "Food"));
        Assert.Equal(37, game.master.cash);
        game.ui.messageText.text = string.Empty;
        // With the fridge full, Max is refused for space before cash is checked. The watch is then
        // refused for cash.
        game.Run("Master.BuyItem Apple");
        Assert.Equal("Not enough space!", game.message);
        game.Run("Master.BuyItem Watch");
        Assert.Equal("Not enough cash!", game.message);
    }

    [Fact]
    public void EatingTakesNoMoreThanHungerNeedsAndReadingNeedsEnergy()
    {
        // Five apples are bought at Max and eaten at 10x. A 12-point hunger gap takes three
        // 5-point apples, and hunger stops at its maximum of 50.
        using var game = new Game().WithCash(100);
        game.Run("UIHandler.StoreMultButton", "UIHandler.StoreMultButton", "Master.BuyItem Apple", "UIHandler.FoodMultButton");
        Assert.Equal("10x", game.ui.foodMultText.text);
        game.master.AddHunger(-12);
        game.Run("Master.UseItem Apple, Food", "wait 2");
        // 12 missing: three apples of 5, not ten
        Assert.Equal(2, game.master.AmountOwned("Apple", "Food"));
        Assert.Equal(50, game.master.hunger.currentValue);

        // With no energy left, using an item as a book is refused as too tired.
        game.master.AddEnergy(-10);
        game.Run("Master.UseItem Apple, Book");
        Assert.Equal("Too tired!", game.message);
    }

    [Fact]
    public void BusinessCostsCapsAndCashPerSecond()
    {
        // Buying the business costs $10,000. Upgrading with no points is refused. Income doubles
        // with 10 intelligence and 10 charisma, and doubles again and then gains half with
        // multiplier 1 and the boost: 0.2, then 0.4, then 1.2.
        using var game = new Game().WithCash(100000);
        game.Run("Business.BuyBusiness", "Business.BusinessUpgrade");
        Assert.Equal("Not enough BP!", game.message);
        Assert.Equal(90000, game.master.cash);
        Assert.Equal(0.2, game.business.GetCashPerSec(), 6);
        game.master.intelligence = 10;
        game.master.charisma = 10;
        Assert.Equal(0.4, game.business.GetCashPerSec(), 6);
        game.master.multiplier = 1;
        game.master.boosting = true;
        Assert.Equal(1.2, game.business.GetCashPerSec(), 6);

        // Ten employees of effectiveness 1 scale the income by 1.8 / 0.8. The combined value is
        // stored by hand, since the list was filled directly, and an eleventh hire is refused.
        for (int i = 0; i < 10; i++)
            game.master.business.employees.Add(new Employee { employeeName = "E" + i, effectiveness = 1 });
        game.business.combinedEmployeeEffectiveness = game.business.GetCombinedEffectiveness();
        Assert.Equal(1.2 * 1.8 / 0.8, game.business.GetCashPerSec(), 6);
        game.Run("wait 40", "Business.HireEmployee 0");
        Assert.Equal("Maximum is 10 employees!", game.message);
    }

    [Fact]
    public void BankAmountsParseAsTheyAreShown()
    {
        // Inputs are read in the same form the balance is shown, with a dollar sign, thousands
        // commas and word scales such as Million. Empty, negative and trailing-letter inputs are
        // rejected, and a withdrawal above the balance is refused.
        using var game = new Game().WithCash(2000000);
        game.Run("type bankInput 1.5 Million", "Master.Deposit");
        Assert.Equal("$1.50 Million", game.ui.bankBalanceText.text);
        game.Run("type bankInput $1.50 Million", "Master.Withdraw", "type bankInput $1,234.56", "Master.Deposit");
        Assert.Equal("$1,234.56", game.ui.bankBalanceText.text);
        Assert.Equal(2000000 - 1234.56, game.master.cash, 6);
        game.Run("type bankInput 3.00 Decillion", "Master.Deposit");
        Assert.Equal("Not enough cash!", game.message);
        foreach (string input in new[] { "", "-5", "12abc" })
        {
            game.ui.messageText.text = string.Empty;
            game.Run("type bankInput " + input, "Master.Withdraw");
            Assert.Equal("Invalid input.", game.message);
        }
        game.Run("type bankInput 2 Million", "Master.Withdraw");
        Assert.Equal("Not enough in account.", game.message);
    }

    [Fact]
    public void ForceLoadKeepsTheOnlySaveAndBuildsTheListingsOnce()
    {
        // With only a broken main save and no backup, confirming the warning leaves the file as it
        // was.
        using var game = new Game();
        string path = Path.Combine(game.folder, "playerdata.xml");
        File.WriteAllText(path, "broken");
        using var broken = new Game(game.folder);
        broken.Run("click warningButton");
        Assert.Equal("broken", File.ReadAllText(path));

        File.Delete(path);
        using var saved = new Game(game.folder).WithCash(10);
        saved.Run("Master.SaveButton");
        saved.master.AddCash(5);
        saved.Run("Master.SaveButton");
        // An unknown job name in the main save also counts as a data error. The backup from the
        // first save, holding $10, is loaded, and the job list is built only once, with four
        // entries.
        File.WriteAllText(path, File.ReadAllText(path).Replace("<currentJob />", "<currentJob>Astronaut</currentJob>"));
        using var again = new Game(game.folder);
        Assert.Equal("Data Error", again.ui.warningTitle.text);
        again.Run("click warningButton");
        Assert.Equal(10, again.master.cash);
        Assert.Equal(4, again.ui.jobList.childCount);
    }

    [Fact]
    public void LoadFallsBackToTheBackupAndPaysTheBusinessForTimeAway()
    {
        // $10,010 less the $10,000 business leaves $10. With only a backup that is an hour old,
        // loading pays 15% of 3,600 seconds at $0.20, which is $108, giving about $118.
        using var game = new Game().WithCash(10010);
        game.Run("Business.BuyBusiness", "Master.SaveButton");
        game.SavedAnHourAgo();
        File.Move(Path.Combine(game.folder, "playerdata.xml"), Path.Combine(game.folder, "playerdatabackup.xml"));
        using var again = new Game(game.folder);
        // an hour of $0.20/sec, 15% of it
        Assert.Equal("Welcome!", again.ui.warningTitle.text);
        Assert.StartsWith("You earned $108.0", again.ui.warningBody.text);
        Assert.InRange(again.master.cash, 118, 118.1);
    }

    [Fact]
    public void PlayerDataWithEverythingLoadsBackEqual()
    {
        // A save holding book progress, inventory, an employee and shares loads back with each of
        // them, and converts to the same bytes as the live player data.
        using var game = new Game().WithCash(100000);
        game.Run("Master.UpgradeFurniture Bookshelf", "Master.BuyItem Textbook", "Master.BuyItem Apple", "Master.UseItem Textbook, Book",
            "wait 2", "Business.BuyBusiness", "wait 30", "Business.HireEmployee 0", "StockMarket.BuyStock 2", "Master.SaveButton");
        SaveManager save = game.scene.Get<SaveManager>();
        PlayerData loaded = save.LoadPlayer();
        Assert.Equal(1, loaded.bookProgress["Textbook"]);
        Assert.Equal(1, loaded.inventory["Food"]["Apple"]);
        Assert.Single(loaded.business.employees);
        Assert.Equal(1, loaded.currentStocks[2].shares);
        Assert.Equal(game.master.jobs.Count, loaded.jobs.Count);
        Assert.Equal(save.GetPlayerBytes(game.master.playerData), save.GetPlayerBytes(loaded));
    }

    [Fact]
    public void LifetimeCashCountsEachEarningOnceAndOnlyAStockSalesProfit()
    {
        // Two shares bought at $100 and sold at $150 return $300, so SellStock sells every share.
        // Lifetime cash gains only the $100 profit.
        using var game = new Game().WithCash(1000);
        Stock stock = game.stocks.GetCurrentStockList()[0];
        stock.price = 100;
        game.Run("StockMarket.BuyStock 0", "StockMarket.BuyStock 0");
        stock.price = 150;
        game.Run("StockMarket.SellStock 0");
        Assert.Equal(1100, game.master.cash);
        Assert.Equal(1100, game.master.lifetimeCash);
        game.Run("StockMarket.BuyStock 0", "StockMarket.BuyStock 0");
        stock.price = 200;
        // with direct deposit: the $10 shift, and the $100 profit of a $400 sale
        game.Run("UIHandler.ToggleDD", "Master.ApplyForJob Dishwasher", "Master.Work", "wait 2", "StockMarket.SellStock 0");
        Assert.Equal(410, game.master.bankBalance);
        Assert.Equal(1210, game.master.lifetimeCash);
        game.Run("StockMarket.BuyStock 0");
        // A sale at a loss adds nothing to lifetime cash, and selling with no shares is refused.
        stock.price = 50;
        game.Run("StockMarket.SellStock 0", "StockMarket.SellStock 0");
        Assert.Equal(1210, game.master.lifetimeCash);
        Assert.StartsWith("You don't own any", game.message);
        // Thirty moves keep the stock's history at its limit of 20 entries.
        for (int i = 0; i < 30; i++)
            game.stocks.MoveAllStocks();
        Assert.Equal(20, stock.history.Count);

        game.Run("Master.SaveButton");
        // After an hour offline, the bank holds $460 plus interest, and lifetime cash grows by
        // that interest within a cent.
        using var again = new Game(game.SavedAnHourAgo());
        double interest = again.master.bankBalance - 460;
        Assert.True(interest > 10);
        Assert.InRange(again.master.lifetimeCash - 1210 - interest, 0, 0.01);
    }

    [Fact]
    public void AnotherAdRestartsTheBoostsFiveMinutes()
    {
        // The second ad at 200 s restarts the 300-second timer, so the boost still runs at 400 s
        // and has ended by 501 s.
        using var game = new Game();
        game.Run("Master.ShowRewardAd", "wait 200", "Master.ShowRewardAd", "wait 200");
        Assert.True(game.master.boosting);
        game.Run("wait 101");
        Assert.False(game.master.boosting);
    }

    [Fact]
    public void AchievementsUnlockOneAtATimeAndAreCounted()
    {
        using var game = new Game();
        // The first job gives one achievement and $20,000 of cash a second. The business adds one
        // more plus the one for three achievements, making four.
        game.Run("Master.ApplyForJob Dishwasher");
        Assert.Equal(1, game.master.CountAchievements());
        game.master.AddCash(20000);
        Assert.Equal(2, game.master.CountAchievements());
        game.master.AddCash(1);
        game.Run("Business.BuyBusiness");
        Assert.Equal(4, game.master.CountAchievements());
        Assert.Contains("Three Achievements Unlocked", game.log.ToString());
        game.Run("PlayGamesHandler.OpenAchievements");
        Assert.Contains("YOUR_ACHIEVEMENT_ID_FIVE_FIGURES", game.log.ToString());
    }
}
