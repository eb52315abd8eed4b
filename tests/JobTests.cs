/*
 * Drives the whole game the way a player would, through a Game wrapper that builds the scene on a
 * save folder, runs scripted lines such as "Master.Work" or "wait 2", and captures what is logged.
 * Each test starts a fresh Game, acts on it through Run or direct field edits, then asserts on UI
 * text and on Master, Business and StockMarket state. Save tests hand one Game's folder to a
 * second Game, so the second one loads what the first one wrote. Tests that edit fields directly
 * set up a state that would take long to reach by play.
 */
using System;
using System.IO;
using System.Linq;
using LifeSim;
using SystemExtensions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// One test a job of shared/JOBS.md, numbered as there, driven as a user would.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Returns the JobEntry component on the child at that index of a list. The job, store, book,
    /// major and stock lists all use this entry type, with jobName and jobRate holding their two
    /// texts.
    /// </summary>
    static JobEntry Entry(Transform list, int index)
    {
        return list.GetChild(index).gameObject.GetComponent<JobEntry>();
    }

    [Fact]
    public void J01_NewLifeFillsTheSceneAndSavesAfterThirtySeconds()
    {
        // A new life: no cash, four job listings, eleven furniture entries, five stocks, no
        // warning shown and nothing written to the error stream. Nothing is saved until the
        // 30-second autosave passes, hence the wait of 31.
        using var game = new Game();
        Assert.Equal("$0.00", game.ui.cashText.text);
        Assert.Equal("Dishwasher", Entry(game.ui.jobList, 0).jobName.text);
        Assert.Equal(4, game.ui.jobList.childCount);
        Assert.Equal(11, game.ui.furnitureList.childCount);
        Assert.Equal(5, game.stocks.stockList.childCount);
        Assert.False(game.ui.warningBox.activeSelf);
        Assert.Equal(string.Empty, game.errors.ToString());
        game.Run("wait 31");
        Assert.True(File.Exists(Path.Combine(game.folder, "playerdata.xml")));
    }

    [Fact]
    public void J02_LoadBringsTheLifeBackWithOfflineEarnings()
    {
        // Builds a life with a job, one share, a food multiplier of 10x and a store multiplier of
        // Max (two presses cycle 1x to 10x to Max), saves it, then loads a second Game from the
        // same folder.
        using var first = new Game().WithCash(100);
        first.Run("Master.ApplyForJob Dishwasher", "StockMarket.BuyStock 0", "UIHandler.FoodMultButton",
            "UIHandler.StoreMultButton", "UIHandler.StoreMultButton", "Master.SaveButton");
        Stock stock = first.stocks.GetCurrentStockList()[0];

        using var second = new Game(first.folder);
        Assert.Equal(first.master.cash, second.master.cash);
        Assert.Equal("Dishwasher", second.ui.currentJobEntry.jobName.text);
        Assert.Equal(stock.stockName, second.stocks.GetCurrentStockList()[0].stockName);
        Assert.Equal(1, second.stocks.GetCurrentStockList()[0].shares);
        Assert.Equal("10x", second.ui.foodMultText.text);
        Assert.Equal("Max", second.ui.storeMultText.text);
        // Loading the save counts as a second session.
        Assert.Equal(2, second.master.totalSessions);

        // With $10,000 banked and the save dated an hour back, the third load greets the player,
        // and the bank must hold between $10,290 and $10,300 after an hour of offline interest.
        second.master.bankBalance = 10000;
        second.Run("Master.SaveButton");
        using var third = new Game(second.SavedAnHourAgo());
        Assert.Equal("Welcome!", third.ui.warningTitle.text);
        Assert.True(third.ui.warningBox.activeSelf);
        Assert.InRange(third.master.bankBalance, 10290, 10300);
    }

    [Fact]
    public void J03_BrokenSaveOffersTheBackup()
    {
        // The save after $50 is followed by a save after $100. Breaking the main file leaves the
        // backup, which holds the earlier $50, and confirming the warning restores that.
        using var first = new Game().WithCash(50);
        first.Run("Master.SaveButton");
        first.master.AddCash(50);
        first.Run("Master.SaveButton");
        File.WriteAllText(Path.Combine(first.folder, "playerdata.xml"), "broken");

        using var second = new Game(first.folder);
        Assert.Equal("Data Error", second.ui.warningTitle.text);
        Assert.True(second.ui.warningBox.activeSelf);
        second.Run("click warningButton");
        Assert.Equal(50, second.master.cash);
        Assert.False(second.ui.warningBox.activeSelf);
        // The job list still has four entries once the backup is loaded.
        Assert.Equal(4, second.ui.jobList.childCount);
    }

    [Fact]
    public void J04_ApplyingSaysWhatIsMissingOrGivesTheJob()
    {
        // Each refusal names the missing requirement. Pickpocket has none and is given at once,
        // and taking Dishwasher after it replaces the current job. 250 Business credits meet the
        // Associate's requirement for Accountant.
        using var game = new Game();
        game.Run("Master.ApplyForJob Cashier");
        Assert.Equal("Need 10 total exp.", game.message);
        game.Run("Master.ApplyForJob Accountant");
        Assert.Equal("Need Associate's in Business.", game.message);
        game.Run("Master.ApplyForJob Robber");
        Assert.Equal("Need 25 total crime exp.", game.message);
        game.Run("Master.ApplyForJob Pickpocket");
        Assert.Equal("You get the job!", game.message);
        Assert.Equal("Pickpocket", game.ui.currentJobEntry.jobName.text);
        game.Run("Master.ApplyForJob Dishwasher");
        Assert.Equal("Dishwasher", game.master.currentJob);
        Major business = game.master.GetMajor("Business");
        business.credits = 250;
        game.master.majors[game.master.GetMajorIndex("Business")] = business;
        game.Run("Master.ApplyForJob Accountant");
        Assert.Equal("Accountant", game.master.currentJob);
    }

    [Fact]
    public void J05_WorkPaysAndSpendsEnergyAndHunger()
    {
        // Work needs a job. A shift blocks input for about two seconds, pays $10, costs 1 energy
        // and 5 hunger from a full 50, and adds 1 experience, after which Dishwasher shows
        // $10.10/hr.
        using var game = new Game();
        game.Run("Master.Work");
        Assert.Equal("You don't have a job!", game.message);
        game.Run("Master.ApplyForJob Dishwasher", "Master.Work");
        Assert.True(game.ui.inputBlocker.activeSelf);
        game.Run("wait 2");
        Assert.False(game.ui.inputBlocker.activeSelf);
        Assert.Equal(10, game.master.cash);
        Assert.Equal(9, game.master.energy.currentValue);
        Assert.Equal(45, game.master.hunger.currentValue);
        Assert.Equal("$10.10/hr\nExp: 1", game.ui.currentJobEntry.jobRate.text);
        Assert.False(game.ui.jobAlert.activeSelf);
        // Cashier needs 10 total exp, so 9 plus one more shift makes a new job available and
        // raises the job alert.
        game.master.totalExp = 9;
        game.Run("Master.Work", "wait 2");
        Assert.True(game.ui.jobAlert.activeSelf);
        // Draining eight more energy leaves too little to work, and the refusal never raises the
        // input blocker.
        game.master.AddEnergy(-8);
        game.Run("Master.Work");
        Assert.Equal("Too tired!", game.message);
        Assert.False(game.ui.inputBlocker.activeSelf);
    }

    [Fact]
    public void J06_ShopSellsAtTheMultiplierWithinTheRoom()
    {
        // Apples cost $5, so the first one is $5 and, at Max, the fridge's remaining room of four
        // is $20, making the $25 subtracted below. The store cycles 1x, 10x, Max, 1x. At 10x an
        // entry's price is ten times the unit price, as in the $50 and $500 rows, and ten apples
        // do not fit.
        using var game = new Game().WithCash(23000);
        game.Run("Master.BuyItem Apple", "UIHandler.StoreMultButton");
        Assert.Equal("10x", game.ui.storeMultText.text);
        Assert.Equal("$50.00\nOwned: 1", Entry(game.ui.storeList, 0).jobRate.text);
        Assert.Equal("$500.00\nOwned: 0", Entry(game.ui.storeList, 4).jobRate.text);
        game.Run("Master.BuyItem Apple");
        Assert.Equal("Not enough space!", game.message);
        game.Run("UIHandler.StoreMultButton", "Master.BuyItem Apple", "UIHandler.StoreMultButton");
        Assert.Equal(5, game.master.AmountOwned("Apple", "Food"));
        Assert.Equal("1x", game.ui.storeMultText.text);
        game.Run("Master.BuyItem Textbook");
        Assert.Equal("Lacking required furniture!", game.message);
        game.Run("Master.BuyItem Watch", "Master.BuyItem Watch");
        Assert.Equal("You already have one of those!", game.message);
        // Buying the Used Car again after the Sports Car switches back to it without charging a
        // second time. Only one $2,000 is taken.
        game.Run("Master.BuyItem Used Car", "Master.BuyItem Sports Car", "Master.BuyItem Used Car");
        Assert.Equal("Switched car to Used Car!", game.message);
        Assert.Equal(23000 - 25 - 500 - 2000 - 20000, game.master.cash);
        // the car cuts the work bar's 1.02 s by a quarter
        game.Run("Master.ApplyForJob Dishwasher", "Master.Work", "wait 0.7");
        Assert.True(game.ui.inputBlocker.activeSelf);
        game.Run("wait 0.1");
        Assert.False(game.ui.inputBlocker.activeSelf);
    }

    [Fact]
    public void J07_EatingFillsHungerAndHealth()
    {
        // A full stomach refuses the apple. From 30 hunger and 7 health, one apple lifts them to
        // 35 and 8, and using the last one removes its row from the food list.
        using var game = new Game().WithCash(100);
        game.Run("Master.BuyItem Apple", "Master.UseItem Apple, Food");
        Assert.Equal("You don't need that.", game.message);
        game.master.AddHunger(-20);
        game.master.AddHealth(-3);
        game.Run("Master.UseItem Apple, Food", "wait 2");
        Assert.Equal(35, game.master.hunger.currentValue);
        Assert.Equal(8, game.master.hp.currentValue);
        Assert.Equal(0, game.master.AmountOwned("Apple", "Food"));
        Assert.Equal(0, game.ui.foodList.childCount);
    }

    [Fact]
    public void J08_ReadingABookToTheEndRaisesItsSkill()
    {
        // A textbook needs the bookshelf, takes three readings to finish, and costs 1 energy per
        // reading, leaving 7 of 10. Finishing it grants its skill and removes it from the book
        // list.
        using var game = new Game().WithCash(1000);
        game.Run("Master.UpgradeFurniture Bookshelf", "Master.BuyItem Textbook", "Master.UseItem Textbook, Book", "wait 2");
        Assert.Equal("x1\nProgress: 1/3", Entry(game.ui.bookList, 0).jobRate.text);
        game.Run("Master.UseItem Textbook, Book", "wait 2", "Master.UseItem Textbook, Book", "wait 2");
        Assert.Equal(1, game.master.intelligence);
        Assert.Equal("Gained 1 intelligence!", game.message);
        Assert.Equal(0, game.ui.bookList.childCount);
        Assert.Equal(7, game.master.energy.currentValue);
    }

    [Fact]
    public void J09_SleepRestoresEnergyByTheBed()
    {
        // Sleep is refused at full energy. From 5 energy, one sleep with the upgraded bed gives 7
        // and costs 4 hunger, ending at 46.
        using var game = new Game().WithCash(1000);
        game.Run("Master.Sleep");
        Assert.Equal("You're wide awake!", game.message);
        game.master.AddEnergy(-5);
        game.Run("Master.UpgradeFurniture Bed", "Master.Sleep", "wait 2");
        Assert.Equal(7, game.master.energy.currentValue);
        Assert.Equal(46, game.master.hunger.currentValue);
    }

    [Fact]
    public void J10_ExerciseBuildsUpToAStat()
    {
        // Two barbell sessions make one vitality point, which raises max health from 10 to 11.
        using var game = new Game().WithCash(1000);
        game.Run("Master.UpgradeFurniture Barbell", "Master.Exercise Barbell", "wait 2");
        Assert.Equal("Progress 1/2.", game.message);
        game.Run("Master.Exercise Barbell", "wait 2");
        Assert.Equal("Gained 1 vitality!", game.message);
        Assert.Equal(1, game.master.vitality);
        Assert.Equal(11, game.master.hp.maxValue);
    }

    [Fact]
    public void J11_ClassesEarnCreditsAndADegree()
    {
        // A Business class needs 1 charisma, costs $100 and gives 1 credit. At 99 credits, one
        // more class reaches the Associate's degree, which sets off the fireworks and renames the
        // major's entry.
        using var game = new Game().WithCash(1000);
        game.Run("Master.AttendClass Business");
        Assert.Equal("Need 1 charisma.", game.message);
        game.master.charisma = 1;
        game.Run("Master.AttendClass Business", "wait 2");
        int index = game.master.GetMajorIndex("Business");
        Assert.Equal(1, game.master.majors[index].credits);
        Assert.Equal(900, game.master.cash);
        Major major = game.master.majors[index];
        major.credits = 99;
        game.master.majors[index] = major;
        game.Run("Master.AttendClass Business", "wait 2");
        Assert.Equal("You graduated!\nEarned:\nAssociate's in Business!", game.message);
        Assert.True(game.ui.fireworks.gameObject.activeSelf);
        Assert.Equal("Business (Associate)", Entry(game.ui.majorList, 0).jobName.text);
    }

    [Fact]
    public void J12_BankDepositsWithdrawsAndPaysInterest()
    {
        // Text that is not a number is rejected. A valid deposit moves $50 from cash to the bank
        // and clears the input.
        using var game = new Game().WithCash(100);
        game.Run("type bankInput abc", "Master.Deposit");
        Assert.Equal("Invalid input.", game.message);
        game.Run("type bankInput 50", "Master.Deposit");
        Assert.Equal("$50.00", game.ui.bankBalanceText.text);
        Assert.Equal(string.Empty, game.ui.bankInput.text);
        // With direct deposit on, the $10 earned goes to the bank and cash stays at $50. The next
        // 30-second tick adds $0.09 interest, giving $60.09.
        game.Run("UIHandler.ToggleDD");
        Assert.Equal("Direct Deposit: On", game.ui.directDepositText.text);
        game.master.AddCash(10);
        Assert.Equal(50, game.master.cash);
        game.Run("wait 30");
        Assert.Equal(60.09, game.master.bankBalance, 6);
        game.Run("type bankInput 20", "Master.Withdraw");
        Assert.Equal(70, game.master.cash);
    }

    [Fact]
    public void J13_HomeUpgradesNeedSpaceAndGemsAddStats()
    {
        // A bookshelf, a barbell and a speed bag do not all fit the starting house. After one
        // expansion, with the next one priced at $10,000, the speed bag and the gem fit, using 12
        // of 15 space.
        using var game = new Game().WithCash(20000);
        game.Run("Master.UpgradeFurniture Bookshelf", "Master.UpgradeFurniture Barbell", "Master.UpgradeFurniture Speed Bag");
        Assert.Equal("Not enough space!\nExpand your house!", game.message);
        game.Run("Master.UpgradeHouse");
        Assert.Equal("Expand: $10,000.00", game.ui.expandCostText.text);
        game.Run("Master.UpgradeFurniture Speed Bag", "Master.UpgradeFurniture Resilience Gem");
        Assert.Equal("Space: 12/15", game.ui.houseSpaceText.text);
        Assert.True(game.master.hasResGem);
        game.Run("wait 30");
        Assert.Equal(1, game.master.resilience);
        // a resilience point is worth 5 max hunger, as from the Punching Bag
        Assert.Equal(55, game.master.hunger.maxValue);
    }

    [Fact]
    public void J14_DeathHalvesMoneyAndSkills()
    {
        // Cash $140 less a $40 deposit leaves $100, and the shift pays $10. Death then halves both
        // sums to $55 and $20, halves intelligence from 4 to 2, and clears Dishwasher's
        // experience.
        using var game = new Game().WithCash(140);
        game.master.intelligence = 4;
        game.master.hp.currentValue = 1;
        game.master.hunger.currentValue = 3;
        game.Run("type bankInput 40", "Master.Deposit", "Master.ApplyForJob Dishwasher", "Master.Work", "wait 2");
        // the shift's hunger runs 2 below zero and takes the last health point
        Assert.Equal("Oh No!", game.ui.warningTitle.text);
        Assert.Equal(55, game.master.cash);
        Assert.Equal(20, game.master.bankBalance);
        Assert.Equal(2, game.master.intelligence);
        Assert.Equal(0, game.master.GetJob("Dishwasher").experience);
        // After death the player starts again at 5 health and half of the 50 hunger.
        Assert.Equal(5, game.master.hp.currentValue);
        Assert.Equal("25/50", game.ui.hungerText.text);
    }

    [Fact]
    public void J15_SaveQuitAndResetData()
    {
        // Save-and-quit asks first. The quit is requested only after the warning button is
        // pressed, and a backup file exists by then.
        using var game = new Game();
        game.Run("Master.SaveButton");
        Assert.Equal("Game saved!", game.message);
        game.Run("Master.SaveAndQuitButton");
        Assert.False(Application.quitRequested);
        game.Run("click warningButton");
        Assert.True(Application.quitRequested);
        Assert.True(File.Exists(Path.Combine(game.folder, "playerdatabackup.xml")));

        using var again = new Game(game.folder);
        // Resetting data, once confirmed, quits and leaves the save folder empty.
        again.Run("Master.ResetDataButton", "click warningButton");
        Assert.True(Application.quitRequested);
        Assert.Empty(Directory.GetFiles(game.folder));
    }

    [Fact]
    public void J16_StatsPanelShowsPlayTimeAndMultiplierGain()
    {
        // The play time shows four fields with seconds last. Lifetime cash of 1e13 is shown as a
        // multiplier gain of 300 and a life score of 2,157.
        using var game = new Game();
        game.Run("UIHandler.OpenStats true", "wait 5");
        Assert.True(game.ui.statsPanel.activeSelf);
        Assert.Equal("00:00:00:05", game.ui.playTimeText.text);
        game.master.AddCash(1e13);
        Assert.Equal("+300.00", game.ui.multiplierText.text);
        Assert.Equal("2,157", game.ui.lifeScoreText.text);
    }

    [Fact]
    public void J17_ResetLifeRaisesTheMultiplierAndClearsProgress()
    {
        // Resetting a life worth 1e13 sets the multiplier to 300 and clears cash, job and crime
        // experience. Dishwasher's rate is its $10 times (1 + multiplier), so $20 at 1 and $3,010
        // at 300.
        using var game = new Game().WithCash(1e13);
        game.master.crimeExp = 25;
        string stock = game.stocks.GetCurrentStockList()[0].stockName;
        game.Run("Master.ApplyForJob Dishwasher", "Master.ResetLife");
        Assert.Equal("Life reset! Good luck!", game.message);
        Assert.Equal(300, game.master.multiplier);
        Assert.Equal(0, game.master.cash);
        Assert.Equal("Unemployed", game.ui.currentJobEntry.jobName.text);
        Assert.Equal("$3,010.00/hr\nExp: 0", Entry(game.ui.jobList, 0).jobRate.text);
        // A reset also replaces the stocks on offer.
        Assert.NotEqual(stock, game.stocks.GetCurrentStockList()[0].stockName);
        Assert.Equal(4, game.ui.jobList.childCount);
        game.Run("Master.ApplyForJob Robber");
        Assert.Equal("Need 25 total crime exp.", game.message);
    }

    [Fact]
    public void J18_CashBoostRaisesRatesForFiveMinutes()
    {
        // The ad boost disables the ad button and raises Dishwasher from $10 to $15 an hour, paid
        // as $15 a shift. After 300 seconds it ends and the button comes back.
        using var game = new Game();
        game.Run("Master.ApplyForJob Dishwasher", "Master.ShowRewardAd");
        Assert.False(game.ui.adsButton.interactable);
        Assert.Equal("$15.00/hr\nExp: 0", game.ui.currentJobEntry.jobRate.text);
        game.Run("Master.Work", "wait 2");
        Assert.Equal(15, game.master.cash);
        game.Run("wait 300");
        Assert.Equal("Cash boost has ended!", game.message);
        Assert.False(game.master.boosting);
        Assert.True(game.ui.adsButton.interactable);
    }

    [Fact]
    public void J19_PurchaseAddsCashTierOrMultiplier()
    {
        // The cash shop's first tier shows $25,000. Calling AddCashFromPurchase directly adds
        // nothing, while PurchaseProduct with the "cashtier1" product adds the $25,000 and "mult1"
        // raises the multiplier to 1, which doubles the job rate.
        using var game = new Game();
        game.Run("UIHandler.OpenCashShop true");
        Assert.Equal("$25,000.00", game.ui.iapCashTexts[0].text);
        game.Run("Master.AddCashFromPurchase 100");
        Assert.Equal(0, game.master.cash);
        game.master.PurchaseProduct(new Product("cashtier1", "$0.99", "USD"));
        Assert.Equal("Thank you for your purchase!", game.message);
        Assert.Equal(25000, game.master.cash);
        game.master.PurchaseProduct(new Product("mult1", "$0.99", "USD"));
        Assert.Equal(1, game.master.multiplier);
        Assert.Equal("$20.00/hr\nExp: 0", Entry(game.ui.jobList, 0).jobRate.text);
    }

    [Fact]
    public void J20_PlayGamesGetsAchievementsWhenSignedIn()
    {
        using var game = new Game();
        // Taking the first job is logged as a fully unlocked achievement. After a shift and a wait
        // past 300 seconds, the leaderboard has a score of 1. Once authentication is cleared,
        // opening the leaderboard is refused with a message.
        PlayGamesHandler playGames = game.scene.Get<PlayGamesHandler>();
        game.Run("Master.ApplyForJob Dishwasher", "PlayGamesHandler.OpenAchievements");
        Assert.Contains("YOUR_ACHIEVEMENT_ID_FIRST_JOB 100%", game.log.ToString());
        game.Run("Master.Work", "wait 301", "PlayGamesHandler.OpenLeaderboard");
        Assert.Contains("Play Games leaderboards: YOUR_LEADERBOARD_ID_LIFE_SCORES 1", game.log.ToString());
        playGames.authenticated = false;
        game.Run("PlayGamesHandler.OpenLeaderboard");
        Assert.Equal("You're not connected to Google Play.", game.message);
    }

    [Fact]
    public void J21_AnalyticsAreLogged()
    {
        // Startup and the first job taken each write an analytics line to the captured log.
        using var game = new Game();
        game.Run("Master.ApplyForJob Dishwasher");
        string log = game.log.ToString();
        Assert.Contains("AppsFlyer: started", log);
        Assert.Contains("Facebook event: Played 1 Session", log);
        Assert.Contains("Facebook event: Job Taken - Entry (1) job_name=Dishwasher", log);
    }

    [Fact]
    public void J22_BusinessEarnsAndGrows()
    {
        // The business panel stays blocked until a purchase succeeds. At level 1 it earns $0.20 a
        // second, and one work session earns 1 business point.
        using var game = new Game();
        Assert.True(game.business.businessBlocker.activeSelf);
        game.Run("Business.BuyBusiness");
        Assert.Equal("Not enough cash!", game.message);
        game.WithCash(20000).Run("Business.BuyBusiness");
        Assert.False(game.business.businessBlocker.activeSelf);
        Assert.Equal("$0.20/sec", game.business.businessInfo.jobRate.text);
        game.Run("Business.WorkBusiness", "wait 2");
        Assert.Equal("Business Points: 1.00", game.business.businessInfo.jobName.text);
        // The level upgrade and the point upgrade each go up by one, doubling the income to $0.40
        // a second, which is paid on the next second.
        game.Run("Business.BusinessUpgrade", "Business.BPUpgrade");
        Assert.Equal(2, game.master.business.level);
        Assert.Equal(1, game.master.business.BPLevel);
        double cash = game.master.cash;
        game.Run("wait 1");
        Assert.Equal(cash + 0.4, game.master.cash, 6);
        Assert.StartsWith("Business Size: 2\nCash/sec: $0.40", game.business.businessStatsText.text);
    }

    [Fact]
    public void J23_EmployeesAreHiredRejectedAndFired()
    {
        // After 30 seconds at least two applicants are waiting. Hiring applicant 0 costs that
        // employee's cost.
        using var game = new Game().WithCash(100000);
        game.Run("Business.BuyBusiness", "wait 30");
        int applicants = game.ui.applicantList.childCount;
        Assert.True(applicants >= 2);
        double cash = game.master.cash;
        game.Run("Business.HireEmployee 0");
        Employee hired = Assert.Single(game.master.business.employees);
        Assert.Equal(1, game.ui.employeeList.childCount);
        Assert.Equal(cash - hired.cost, game.master.cash, 6);
        // level 1: $0.20/sec, and 2.5 cents more for each point of effectiveness
        cash = game.master.cash;
        game.Run("wait 1");
        Assert.Equal(cash + Math.Round(0.2 + 0.025 * hired.effectiveness, 2), game.master.cash, 6);
        // Hiring already took one applicant off the list and rejecting takes another, hence two
        // fewer. Firing pays severance and puts the rate back at $0.20 a second.
        game.Run("Business.RejectEmployee 0");
        Assert.Equal(applicants - 2, game.ui.applicantList.childCount);
        cash = game.master.cash;
        game.Run("Business.FireEmployee 0");
        Assert.Empty(game.master.business.employees);
        Assert.Equal(cash - hired.severance, game.master.cash, 6);
        Assert.Equal("$0.20/sec", game.business.businessInfo.jobRate.text);
    }

    [Fact]
    public void J24_StocksMoveAndTrade()
    {
        // A share is refused with no cash. Ten seconds moves each stock once, adding a second
        // history entry and a new price.
        using var game = new Game();
        game.Run("StockMarket.BuyStock 0");
        Assert.Equal("Not enough cash!", game.message);
        Stock stock = game.stocks.GetCurrentStockList()[0];
        game.Run("wait 10");
        Assert.Equal(2, stock.history.Count);
        Assert.NotEqual(stock.history[0], stock.price);
        Assert.Equal("$" + stock.price.MakeString() + "\nShares: 0", Entry(game.stocks.stockList, 0).jobRate.text);
        // the entry's two texts, its chart and the chart's one segment
        Assert.Equal(4, game.stocks.stockList.GetChild(0).childCount);
        // Buying and then selling a share at the same price leaves cash back at $1,000.
        game.WithCash(1000).Run("StockMarket.BuyStock 0");
        Assert.Equal(1, stock.shares);
        Assert.Equal(1000 - stock.price, game.master.cash, 6);
        game.Run("StockMarket.SellStock 0");
        Assert.Equal(0, stock.shares);
        Assert.Equal(1000, game.master.cash, 6);
    }

    [Fact]
    public void J25_MusicIsMutedAndStaysMuted()
    {
        // The mute is saved, so a Game loaded from that folder starts muted and shows "Music:
        // Off".
        using var game = new Game();
        game.Run("UIHandler.ToggleMusic", "Master.SaveButton");
        Assert.True(game.ui.music.mute);
        using var again = new Game(game.folder);
        Assert.True(again.ui.music.mute);
        Assert.Equal("Music: Off", again.ui.musicText.text);
    }

    [Fact]
    public void J26_MenuClosesWithItsHighlight()
    {
        using var game = new Game();
        // The first Changes call is made so that the second one lists only what Menu.Close did:
        // the menu and its highlight are hidden.
        Menu menu = game.scene.Get<Menu>();
        Assert.True(menu.associatedHighlight.activeSelf);
        game.scene.Changes();
        game.Run("Menu.Close");
        Assert.Equal(new[] { "Menu: hidden", "Menu/associatedHighlight: hidden" }, game.scene.Changes());
    }

    [Fact]
    public void J27_ParticlesShowAndGo()
    {
        // Counts the children of the UI transform named after each particle. A cash particle from
        // the shift is still shown at 1.5 s and gone a second later, while the class adds two
        // school particles, one of which is gone one second on.
        using var game = new Game().WithCash(1000);
        game.master.charisma = 1;
        Func<string, int> count = name => Enumerable.Range(0, game.ui.transform.childCount)
            .Count(i => game.ui.transform.GetChild(i).name == name);
        game.Run("Master.ApplyForJob Dishwasher", "Master.Work", "wait 1.5");
        Assert.Equal(2, count("cashParticle"));
        game.Run("wait 1", "Master.AttendClass Business", "wait 1.5");
        Assert.Equal(1, count("cashParticle"));
        Assert.Equal(2, count("schoolParticle"));
        game.Run("wait 1");
        Assert.Equal(1, count("schoolParticle"));
    }

    [Fact]
    public void J28_PlayingCardTakesItsSuitsColour()
    {
        // Suit 3 turns the value texts red and uses suits[3] for the image, while suit 2 turns
        // them black. Flip toggles the card back on and off.
        using var game = new Game();
        PlayingCard card = game.scene.Get<PlayingCard>();
        game.Run("PlayingCard.Initialize A, 3");
        Assert.All(card.cardValueText, text => Assert.Equal(card.red, text.color));
        Assert.Equal(card.suits[3], card.cardSuitImgs[0].sprite);
        game.Run("PlayingCard.Initialize 5, 2");
        Assert.All(card.cardValueText, text => Assert.Equal(Color.black, text.color));
        Assert.Equal("5", card.cardValueText[0].text);
        game.Run("PlayingCard.Flip");
        Assert.True(card.cardBack.activeSelf);
        game.Run("PlayingCard.Flip");
        Assert.False(card.cardBack.activeSelf);
    }

    [Fact]
    public void J29_PlayerDataComesBackFromBytes()
    {
        // Converting player data to bytes and back keeps cash and job, and converting the result
        // again gives the same bytes.
        using var game = new Game().WithCash(123);
        game.Run("Master.ApplyForJob Dishwasher", "Master.SaveButton");
        SaveManager save = game.scene.Get<SaveManager>();
        byte[] bytes = save.GetPlayerBytes(game.master.playerData);
        PlayerData back = save.GetPlayerDataFromBytes(bytes);
        Assert.Equal(123, back.cash);
        Assert.Equal("Dishwasher", back.currentJob);
        Assert.Equal(bytes, save.GetPlayerBytes(back));
    }
}
