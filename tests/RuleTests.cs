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
        var game = new Game();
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
        for (int seed = 0; seen.Count < 3 && seed < 100; seed++)
        {
            var game = new Game(seed: seed).WithCash(100);
            int index = game.master.GetJobIndex("Pickpocket");
            Job job = game.master.jobs[index];
            job.data.schoolReq.credits = 1000;
            game.master.jobs[index] = job;
            game.Run("Master.ApplyForJob Pickpocket", "Master.Work", "wait 2");
            if (game.ui.warningTitle.text == "Arrested!")
            {
                seen.Add("arrested");
                Assert.InRange(game.master.cash, 57, 63);
                Assert.Equal(0, game.master.crimeExp);
                Assert.Equal(0, game.master.GetJob("Pickpocket").experience);
                Assert.Equal(20, game.master.GetJob("Pickpocket").hourlyRate);
                continue;
            }
            Assert.InRange(game.master.cash, 114, 126);
            Assert.Equal(1, game.master.crimeExp);
            seen.Add(game.message);
            Assert.Equal(game.message == "You've been stabbed!" ? 5 : 1, game.master.hp.currentValue);
        }
        Assert.Equal(new HashSet<string> { "arrested", "You've been stabbed!", "You've been shot!" }, seen);
    }

    [Fact]
    public void StoreRoomComesFromFurnitureAndMaxBuysWhatFits()
    {
        var game = new Game().WithCash(362);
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
        game.Run("Master.BuyItem Apple");
        Assert.Equal("Not enough space!", game.message);
        game.Run("Master.BuyItem Watch");
        Assert.Equal("Not enough cash!", game.message);
    }

    [Fact]
    public void EatingTakesNoMoreThanHungerNeedsAndReadingNeedsEnergy()
    {
        var game = new Game().WithCash(100);
        game.Run("UIHandler.StoreMultButton", "UIHandler.StoreMultButton", "Master.BuyItem Apple", "UIHandler.FoodMultButton");
        Assert.Equal("10x", game.ui.foodMultText.text);
        game.master.AddHunger(-12);
        game.Run("Master.UseItem Apple, Food", "wait 2");
        // 12 missing: three apples of 5, not ten
        Assert.Equal(2, game.master.AmountOwned("Apple", "Food"));
        Assert.Equal(50, game.master.hunger.currentValue);

        game.master.AddEnergy(-10);
        game.Run("Master.UseItem Apple, Book");
        Assert.Equal("Too tired!", game.message);
    }

    [Fact]
    public void BusinessCostsCapsAndCashPerSecond()
    {
        var game = new Game().WithCash(100000);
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
        double amount = 0;
        Assert.True("$1,234.56".TryExtendedParse(ref amount));
        Assert.Equal(1234.56, amount);
        Assert.Equal("1.23 Million", 1234567.0.MakeString());
        Assert.True(1234567.0.MakeString().TryExtendedParse(ref amount));
        Assert.Equal(1230000, amount);
        Assert.Equal("3.00 Decillion", 3e33.MakeString());
        Assert.False("12abc".TryExtendedParse(ref amount));

        var game = new Game().WithCash(2000000);
        game.Run("type bankInput 1.5 Million", "Master.Deposit");
        Assert.Equal(1500000, game.master.bankBalance);
        foreach (string input in new[] { "", "-5", "junk" })
        {
            game.ui.messageText.text = string.Empty;
            game.Run("type bankInput " + input, "Master.Withdraw");
            Assert.Equal("Invalid input.", game.message);
        }
        game.Run("type bankInput 2 Million", "Master.Withdraw");
        Assert.Equal("Not enough in account.", game.message);
    }

    [Fact]
    public void SavesRotateAndTheOnlySaveSurvivesABackupLoad()
    {
        var game = new Game().WithCash(10);
        game.Run("Master.SaveButton");
        game.master.AddCash(10);
        game.Run("Master.SaveButton");
        SaveManager save = game.scene.Get<SaveManager>();
        Assert.Equal(20, save.LoadPlayer().cash);
        Assert.Equal(10, save.LoadPlayerBackup().cash);
        Assert.Equal(10, save.LoadPlayer().cash);

        File.Delete(Path.Combine(game.folder, "playerdatabackup.xml"));
        var again = new Game(game.folder);
        again.Run("click warningButton");
        Assert.Equal(string.Empty, again.errors.ToString());
        Assert.Equal(10, again.master.cash);
        Assert.True(File.Exists(Path.Combine(game.folder, "playerdata.xml")));
        Assert.Equal(4, again.ui.jobList.childCount);
    }

    [Fact]
    public void PlayerDataWithEverythingLoadsBackEqual()
    {
        var game = new Game().WithCash(100000);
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
        var game = new Game().WithCash(1000);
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
        stock.price = 50;
        game.Run("StockMarket.SellStock 0", "StockMarket.SellStock 0");
        Assert.Equal(1210, game.master.lifetimeCash);
        Assert.StartsWith("You don't own any", game.message);
        for (int i = 0; i < 30; i++)
            game.stocks.MoveAllStocks();
        Assert.Equal(20, stock.history.Count);

        game.Run("Master.SaveButton");
        var again = new Game(game.SavedAnHourAgo());
        double interest = again.master.bankBalance - 460;
        Assert.True(interest > 10);
        Assert.InRange(again.master.lifetimeCash - 1210 - interest, 0, 0.01);
    }

    [Fact]
    public void AnotherAdRestartsTheBoostsFiveMinutes()
    {
        var game = new Game();
        game.Run("Master.ShowRewardAd", "wait 200", "Master.ShowRewardAd", "wait 200");
        Assert.True(game.master.boosting);
        game.Run("wait 101");
        Assert.False(game.master.boosting);
    }

    [Fact]
    public void AchievementsUnlockOneAtATimeAndAreCounted()
    {
        var game = new Game();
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
