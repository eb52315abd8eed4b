/*
 * Holds the player state of a life-simulation game (cash, bank balance, body stats, skills, jobs,
 * majors, furniture, inventory, achievements and a timed cash boost) and pushes changes to the UI
 * handler, analytics events and Play Games. Start calls Initialize to sort the catalog lists and
 * build name-to-index dictionaries, then Load to overlay saved values onto those entries by name,
 * then LateInitialize, which needs both. After that, a repeating thirty-second clock grows gems,
 * pays interest and saves, and each AddSecond call advances play time, stock moves, leaderboard
 * posts and the boost. Most player actions are split in two: a request method checks requirements
 * and starts a UI step, and a Complete method applies the outcome.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Advertisements;
using SystemExtensions;
using LifeSim;

public class Master : MonoBehaviour {

    public UIHandler ui;
    public SaveManager save;
    public Business bus;
    public StockMarket stockMarket;
    public PlayGamesHandler playGames;
    public FacebookHandler facebook;

    /// <summary>
    /// Snapshot that Save fills from the live fields and Load reads back into them; between those
    /// calls it may hold values older than the live state.
    /// </summary>
    public PlayerData playerData;

    /// <summary>
    /// Starts at 1 for a fresh install; Load sets it to the saved count plus one, so the session
    /// being loaded is already counted.
    /// </summary>
    public int totalSessions = 1;
    /// <summary>
    /// cash is money on hand. bankBalance earns interest on every thirty-second tick. lifetimeCash
    /// grows with positive earnings and drives the reset multiplier, the leaderboard score and the
    /// size of purchase packs; ResetLife zeroes it.
    /// </summary>
    public double cash, bankBalance, lifetimeCash;
    /// <summary>
    /// Cash granted by in-app purchases. GetCurrentPurchaseCashAmount subtracts it from
    /// lifetimeCash, so bought cash does not enlarge later packs.
    /// </summary>
    double cashStorePurchasesTotal;
    /// <summary>
    /// Job pay scale: a job's base hourly rate is baseRate + baseRate * multiplier, so 0 gives base
    /// pay and 1 doubles it. PurchaseMultiplier and ResetLife add to it.
    /// </summary>
    public double multiplier;
    /// <summary>
    /// Peak lifetimeCash seen. Leaderboard posts happen only while lifetimeCash is at least this
    /// peak, and ClearAllProgressBesidesMultiplier leaves it untouched.
    /// </summary>
    double highestLifeTimeCash;

    /// <summary>
    /// UTC moment this session's data was loaded. Save stores loadStamp plus sessionSeconds as the
    /// last-played time, which the next Load compares with the clock to find offline time.
    /// </summary>
    DateTime loadStamp;

    /// <summary>
    /// sessionSeconds counts AddSecond calls since this session's load; totalSeconds is the saved
    /// running total across sessions.
    /// </summary>
    long sessionSeconds;
    public long totalSeconds;
    /// <summary>
    /// Counters for AddSecond: stocks move every 10 calls and scores post every 300. The score
    /// counter starts at 270, so the first post comes 30 calls into a session.
    /// </summary>
    int secondsSinceLastStockMove, secondsSinceLastScoreUpdate = 270;

    public House house;
    public BusinessStruct business;

    /// <summary>
    /// Catalog lists that Initialize reorders. Each matching dictionary below maps a name to its
    /// index after that sort, so any reorder or insertion needs the dictionaries rebuilt.
    /// </summary>
    public List<Item> items = new List<Item>();
    public List<Job> jobs = new List<Job>();
    public List<Major> majors = new List<Major>();
    public List<Furniture> furniture = new List<Furniture>();

    /// <summary>
    /// Major name to the degree jobs that ask for it, built by LateInitialize. Dictionary.Add
    /// throws on a duplicate key, so a rebuild needs a Clear first, as RestartWithBackup does.
    /// </summary>
    public Dictionary<string, List<Job>> degreeJobDictionary = new Dictionary<string, List<Job>>();

    /// <summary>
    /// Nested map: item type name, as returned by GetItemType, to item name to count held.
    /// RemoveItem drops empty entries, so a type key exists only while something of that type is
    /// held.
    /// </summary>
    public SerializableDictionary<string, SerializableDictionary<string, double>> inventory = new SerializableDictionary<string, SerializableDictionary<string, double>>();
    /// <summary>
    /// Reading sessions done per owned book title; the entry is added with the first copy and
    /// removed with the last.
    /// </summary>
    public SerializableDictionary<string, int> bookProgress = new SerializableDictionary<string, int>();

    /// <summary>
    /// Each bar has currentValue and maxValue. The Add methods clamp to maxValue, and skill gains
    /// raise maxValue: one HP per vitality, one energy per stamina, five hunger per resilience.
    /// </summary>
    public Stat hp, energy, hunger;

    /// <summary>
    /// totalExp counts legal work units and crimeExp criminal ones; CheckRequirements compares a
    /// job's expReq with the pool matching its category.
    /// </summary>
    public double totalExp, vitality, stamina, resilience, intelligence, charisma, crimeExp;

    /// <summary>
    /// Name of the held job, or empty when there is none; used as a jobDictionary key.
    /// </summary>
    public string currentJob;

    /// <summary>
    /// Blocks starting Sleep, Eat, Read or Exercise while set. Sleep and Eat set it, and
    /// CompleteSleep and CompleteEat clear it.
    /// </summary>
    bool busy;

    /// <summary>
    /// Index of the next job up from the current one, or -1. GetNextJob recomputes it on load and
    /// after each hire, and completions test its requirements to raise a job alert.
    /// </summary>
    public int nextJob;

    /// <summary>
    /// With directDepost set, positive AddCash amounts go to the bank instead of cash. Each has*Gem
    /// flag turns on passive growth of one skill in AddProgressToGems.
    /// </summary>
    public bool directDepost, hasHPGem, hasStamGem, hasResGem, hasIntGem, hasChaGem;

    /// <summary>
    /// Quantity used per eat and per purchase: each cycles 1, 10, then -1, which means as many as
    /// allowed.
    /// </summary>
    int foodMult = 1, storeMult = 1;
    /// <summary>
    /// Set from the effectAmount of the car last bought or switched to, and saved with the player
    /// data.
    /// </summary>
    public int workTimeReducer;

    public bool musicOn = true;

    /// <summary>
    /// Argument carried from a request to its Complete method: a major, book or equipment name, or
    /// for eating the mode and food joined by '&amp;'. Complete methods reset it to empty.
    /// </summary>
    string currentAction;

    public Dictionary<string, int> jobDictionary = new Dictionary<string, int>();
    public Dictionary<string, int> itemDictionary = new Dictionary<string, int>();
    public Dictionary<string, int> majorDictionary = new Dictionary<string, int>();
    public Dictionary<string, int> furnitureDictionary = new Dictionary<string, int>();

    /// <summary>
    /// Filled by LateInitialize from ListSorters.DegreeJobs: the first list it returns is the
    /// degree jobs, the second the criminal ones.
    /// </summary>
    public List<Job> degreeJobs = new List<Job>();
    public List<Job> criminalJobs = new List<Job>();

    /// <summary>
    /// Base cash for the four purchase packs before GetCurrentPurchaseCashAmount scales them by
    /// lifetime earnings.
    /// </summary>
    const double tier1BaseCash = 25000;
    const double tier2BaseCash = 60000;
    const double tier3BaseCash = 150000;
    const double tier4BaseCash = 400000;

    // ACHIEVEMENT BOOLS
    bool hasJob, thousandaire, fiveFigures, sixFigures, millionaire, billionaire;

    // LEVEL UP ACHIEVEMENTS
    bool trillionaire, quadrillionaire, quintillionaire, decillionaire;

    // SUBJECT ACHIEVEMENTS
    bool associates, bachelors, masters, doctorate;

    // BUSINESS ACHIEVEMENTS
    bool hasBusiness;
    // ACHIEVEMENT BOOLS

    // CASH BOOST STUFF
    public bool boosting;
    /// <summary>
    /// AddSecond calls counted since the boost began; the boost ends at 300. CashBoost during an
    /// active boost resets it to 0, which extends the boost.
    /// </summary>
    int currentBoostTime;
    // CASH BOOST STUFF

    bool dataCorrupt;

    // RETENTION STATS
    bool setInitialInstallDate, dayOneRet, dayThreeRet, daySevenRet;


    void Start() {
        // Drag threshold of one percent of screen height, e.g. 19 pixels on a 1920-pixel-tall
        // screen; the int cast truncates.
        EventSystem.current.pixelDragThreshold = (int)(Screen.height * 0.01f);
        // The data-error prompt goes up before loading and is taken down at the end only if
        // loading got through. If a later step throws, Start stops there and the prompt stays,
        // offering RestartWithBackup.
        ui.Prompt("Data Error", "There appears to have been a problem loading your data. Please press the button to attempt a backup load.", "Force Load");
        // Clears any listeners already on the shared warning button so it runs only the backup
        // restart.
        ui.warningButton.onClick.RemoveAllListeners();
        ui.warningButton.onClick.AddListener(() => RestartWithBackup());
        // Order matters: Initialize builds the dictionaries Load uses to match saved entries by
        // name, and LateInitialize reads the multiplier Load restores.
        Initialize();
        Load(false);
        LateInitialize();
        // totalSeconds is still 0 when nothing was loaded, so this marks a first session.
        if (totalSeconds <= 0) {
            Dictionary<string, object> fbparams = new Dictionary<string, object>();
            fbparams["one_session"] = true;
            facebook.LogEvent("Played 1 Session", 1, fbparams);
        }
        ui.Initialize();
        bus.Initialize();
        stockMarket.InitialDraw();
        if (!dataCorrupt) {
            InvokeRepeating("ThirtySecondClock", 30f, 30f);
            AfterStartInitialize();
            // Closes the warning only if it is still the load-error prompt; Load may have replaced
            // it with a welcome-back prompt for offline earnings, which then stays open.
            if (ui.warningButtonText.text == "Force Load") {
                ui.CloseWarning();
            }
        }
    }

    /// <summary>
    /// Reloads from the backup save over the current state. Initialize is not repeated because the
    /// catalog order and dictionaries are unchanged, but degreeJobDictionary is cleared since
    /// LateInitialize adds to it. The clock is cancelled before being started again so only one
    /// repeating ThirtySecondClock runs.
    /// </summary>
    private void RestartWithBackup() {
        ui.CloseWarning();
        ui.UnloadInitialize();
        Load(true);
        degreeJobDictionary.Clear();
        LateInitialize();
        ui.Initialize();
        bus.Initialize();
        stockMarket.InitialDraw();
        CancelInvoke("ThirtySecondClock");
        InvokeRepeating("ThirtySecondClock", 30f, 30f);
    }

    
    /// <summary>
    /// Sorts jobs by the credits their degree level needs and then by expReq, items by price and
    /// majors by name, then builds the name-to-index dictionaries. The dictionaries must come after
    /// the sorts because they store positions.
    /// </summary>
    void Initialize() {
        jobs.Sort(delegate (Job j1, Job j2) {
            int jobResult = j1.data.expReq.CompareTo(j2.data.expReq);
            // Degree tier wins over experience: a job needing an Associate's (100 credits) sorts
            // after every job needing no degree (0), whatever their exp requirements.
            int degResult = GetCreditRequirement(j1.data.schoolReq.degreeLevel).CompareTo(GetCreditRequirement(j2.data.schoolReq.degreeLevel));
            if (degResult != 0) {
                return degResult;
            }
            else {
                return jobResult;
            }
        });
        items.Sort(delegate (Item i1, Item i2) {
            return i1.data.price.CompareTo(i2.data.price);
        });
        majors.Sort(delegate (Major m1, Major m2) {
            return m1.majorName.CompareTo(m2.majorName);
        });
        jobDictionary = ListSorters.GetJobDictionary(jobs);
        itemDictionary = ListSorters.GetItemDictionary(items);
        majorDictionary = ListSorters.GetMajorDictionary(majors);
        furnitureDictionary = ListSorters.GetFurnitureDictionary(furniture);
    }

    /// <summary>
    /// Splits jobs into degree and criminal lists, maps each major to its degree jobs, and raises
    /// any job whose loaded rate is below the multiplier floor; higher rates earned through work
    /// are kept.
    /// </summary>
    void LateInitialize() {
        List<List<Job>> tempDegJobs = ListSorters.DegreeJobs(jobs);
        degreeJobs = tempDegJobs[0];
        for (int i = 0; i < majors.Count; i++) {
            degreeJobDictionary.Add(majors[i].majorName, ListSorters.SubjectJobs(degreeJobs, majors[i].majorName));
        }
        criminalJobs = tempDegJobs[1];
        for (int i = 0; i < jobs.Count; i++) {
            Job j = jobs[i];
            // Floor is baseRate * (1 + multiplier): with baseRate 10 and multiplier 0.5 the floor
            // is 15, so a rate of 12 becomes 15 and a rate of 18 stays.
            if (j.hourlyRate < (j.data.baseRate + (j.data.baseRate * multiplier))) {
                j.hourlyRate = j.data.baseRate + (j.data.baseRate * multiplier);
                jobs[i] = j;
            }
        }
    }

    /// <summary>
    /// Logs the app version and platform once per successful start.
    /// </summary>
    void AfterStartInitialize() {

        Dictionary<string, object> fbExparams = new Dictionary<string, object>();
        fbExparams["app_version"] = Application.version;
        fbExparams["platform"] = Application.platform.ToString();
        facebook.LogEvent("App Version", 1, fbExparams);
    }

    public void FinishBasicTutorial() {
        Dictionary<string, object> fbparams = new Dictionary<string, object>();
        fbparams["ls2_tutorial_completed"] = true;
        facebook.LogEvent("Tutorial Completed", 1, fbparams);
    }

    public void Test() {
        Save();
    }

    /// <summary>
    /// Runs every 30 seconds after Start. Saving is skipped while the cheater panel is showing, but
    /// gems and interest still advance.
    /// </summary>
    void ThirtySecondClock() {
        AddProgressToGems();
        AddInterest();
        if (!ui.cheaterPanel.activeSelf) {
            Save();
        }
    }


    /// <summary>
    /// Each owned gem adds level + 1 progress per tick. When progress reaches the current skill
    /// value, the skill and its linked max stat rise and progress restarts at 0. Example: vitality
    /// 10 with a level 0 gem takes 10 ticks, about five minutes, and the next point needs 11. With
    /// the skill at 0 the first tick already qualifies.
    /// </summary>
    void AddProgressToGems() {
        bool updateSkills = false;
        if (hasHPGem) {
            Furniture f = GetFurniture("Vitality Gem");
            f.currentProgress += f.level + 1;
            if (f.currentProgress >= vitality) {
                hp.maxValue++;
                vitality++;
                ui.Message("You gained 1 vitality!", 1);
                ui.UpdateHP();
                f.currentProgress = 0;
                updateSkills = true;
            }
            // Writes the updated gem back to its slot in the furniture list.
            furniture[GetFurnitureIndex(f.furnitureName)] = f;
        }
        if (hasStamGem) {
            Furniture f = GetFurniture("Stamina Gem");
            f.currentProgress += f.level + 1;
            if (f.currentProgress >= stamina) {
                energy.maxValue++;
                stamina++;
                ui.Message("You gained 1 stamina!", 1);
                ui.UpdateEnergy();
                f.currentProgress = 0;
                updateSkills = true;
            }
            furniture[GetFurnitureIndex(f.furnitureName)] = f;
        }
        if (hasResGem) {
            Furniture f = GetFurniture("Resilience Gem");
            f.currentProgress += f.level + 1;
            if (f.currentProgress >= resilience) {
                // Resilience raises max hunger by 5, matching the 50 + 5 * resilience formula Die
                // uses.
                hunger.maxValue += 5;
                resilience++;
                ui.Message("You gained 1 resilience!", 1);
                ui.UpdateHunger();
                f.currentProgress = 0;
                updateSkills = true;
            }
            furniture[GetFurnitureIndex(f.furnitureName)] = f;
        }
        if (hasIntGem) {
            Furniture f = GetFurniture("Int. Gem");
            f.currentProgress += f.level + 1;
            // Intelligence and charisma have no linked bar, so only the skill changes here.
            if (f.currentProgress >= intelligence) {
                intelligence++;
                ui.Message("You gained 1 intelligence!", 1);
                f.currentProgress = 0;
                updateSkills = true;
            }
            furniture[GetFurnitureIndex(f.furnitureName)] = f;
        }
        if (hasChaGem) {
            Furniture f = GetFurniture("Charisma Gem");
            f.currentProgress += f.level + 1;
            if (f.currentProgress >= charisma) {
                charisma++;
                ui.Message("You gained 1 charisma!", 1);
                f.currentProgress = 0;
                updateSkills = true;
            }
            furniture[GetFurnitureIndex(f.furnitureName)] = f;
        }
        // Skills are redrawn once after all gems rather than once per gem.
        if (updateSkills) {
            ui.UpdateSkills();
        }
    }

    /// <summary>
    /// Main money entry for earnings and spending. Amounts are rounded to cents, and only positive
    /// ones count toward lifetimeCash and its peak. Negative amounts always come out of cash;
    /// positive ones go to the bank when direct deposit is on. Achievement checks run only when
    /// Play Games is authenticated.
    /// </summary>
    public void AddCash(double amt) {
        amt = Math.Round(amt, 2);
        if (amt > 0) {
            lifetimeCash += amt;
            if (lifetimeCash > highestLifeTimeCash) {
                highestLifeTimeCash = lifetimeCash;
            }
        }

        // Example with direct deposit on: AddCash(40.126) adds 40.13 to lifetimeCash and to the
        // bank through AddBankLoad, while AddCash(-5) still lowers cash.
        if (!directDepost || amt < 0) {
            cash += amt;
            ui.UpdateCashText();
        }
        else {
            AddBankLoad(amt);
        }

        // Open panels that show values derived from cash or lifetimeCash are refreshed.
        if (ui.cashShopOpen) {
            ui.UpdateIAPCashTexts();
        }

        if (ui.statsPanelOpen) {
            ui.UpdateMultiplierText();
        }

        // ACHIEVEMENTS
        if (playGames.authenticated) {
            if (!thousandaire) {
                if (lifetimeCash >= 1000) {
                    thousandaire = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_THOUSANDAIRE");
                }
            }
            else if (!fiveFigures) {
                if (lifetimeCash >= 10000) {
                    fiveFigures = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_FIVE_FIGURES");
                }
            }
            else if (!sixFigures) {
                if (lifetimeCash >= 100000) {
                    sixFigures = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_SIX_FIGURES");
                }
            }
            else if (!millionaire) {
                if (lifetimeCash >= 1000000) {
                    millionaire = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_MILLIONAIRE");
                }
            }
            else if (!billionaire) {
                if (lifetimeCash >= 1000000000) {
                    billionaire = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_BILLIONAIRE");
                }
            }
            else if (!trillionaire) {
                if (lifetimeCash >= 1000000000000) {
                    trillionaire = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_TRILLIONAIRE");
                }
            }
            else if (!quadrillionaire) {
                if (lifetimeCash >= 1000000000000000) {
                    quadrillionaire = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_QUADRILLIONAIRE");
                }
            }
            else if (!quintillionaire) {
                if (lifetimeCash >= 1000000000000000000) {
                    quintillionaire = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_QUINTILLIONAIRE");
                }
            }
            else if (!decillionaire) {
                if (lifetimeCash >= 1000000000000000000000000000000000.0) {
                    decillionaire = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_DECILLIONAIRE");
                }
            }
        }
        // ACHIEVEMENTS
    }

    /// <summary>
    /// Bypasses direct deposit and the achievement checks, records the amount in
    /// cashStorePurchasesTotal, and saves at once so the granted cash is stored right after the
    /// purchase.
    /// </summary>
    public void AddCashFromPurchase(double amt) {
        amt = Math.Round(amt, 2);
        cashStorePurchasesTotal += amt;
        lifetimeCash += amt;
        cash += amt;
        ui.UpdateCashText();
        Save();
    }

    /// <summary>
    /// The whole sale is credited but only profit counts toward lifetimeCash. Example: selling for
    /// 150 stock bought for 100 adds 150 to cash or the bank and 50 to lifetimeCash; a sale at a
    /// loss adds nothing to it.
    /// </summary>
    public void AddCashFromStockSale(double amt, double boughtAmt) {
        amt = Math.Round(amt, 2);
        boughtAmt = Math.Round(boughtAmt, 2);

        if (!directDepost || amt < 0) {
            cash += amt;
            ui.UpdateCashText();
        }
        else {
            AddBankLoad(amt);
        }

        amt -= boughtAmt;

        if (amt > 0) {
            lifetimeCash += amt;
        }

        if (ui.cashShopOpen) {
            ui.UpdateIAPCashTexts();
        }
    }

    /// <summary>
    /// Each call counts one second of play and drives the timed systems from it.
    /// </summary>
    public void AddSecond() {
        sessionSeconds++;
        totalSeconds++;

        // Analytics milestones fire only on the call that makes totalSeconds exactly 300, 1800,
        // 3600 or 10800.
        if (totalSeconds == 300) {
            Dictionary<string, object> fbparams = new Dictionary<string, object>();
            fbparams["five_mins_played"] = true;
            facebook.LogEvent("5 Minutes Played", 1, fbparams);
        }
        if (totalSeconds == 1800) {
            Dictionary<string, object> fbparams = new Dictionary<string, object>();
            fbparams["thirty_mins_played"] = true;
            facebook.LogEvent("30 Minutes Played", 1, fbparams);
        }
        if (totalSeconds == 3600) {
            Dictionary<string, object> fbparams = new Dictionary<string, object>();
            fbparams["sixty_mins_played"] = true;
            facebook.LogEvent("60 Minutes Played", 1, fbparams);
        }
        if (totalSeconds == 10800) {
            Dictionary<string, object> fbparams = new Dictionary<string, object>();
            fbparams["onehundredeighty_mins_played"] = true;
            facebook.LogEvent("180 Minutes Played", 1, fbparams);
        }

        ui.UpdatePlayTimeText();
        secondsSinceLastStockMove++;
        secondsSinceLastScoreUpdate++;

        // Stocks move once every 10 calls.
        if (secondsSinceLastStockMove >= 10) {
            stockMarket.MoveAllStocks();
            secondsSinceLastStockMove = 0;
        }

        // Posted every 300 calls, and only while lifetimeCash is at its recorded peak; after
        // ResetLife zeroes lifetimeCash, posting waits until the old peak is passed again.
        if (secondsSinceLastScoreUpdate >= 300) {
            if (playGames.authenticated) {
                if (lifetimeCash >= highestLifeTimeCash) {
                    playGames.AddScoreToLeaderboard("YOUR_LEADERBOARD_ID_LIFE_SCORES", CalculateLifeScore());
                }
            }
            secondsSinceLastScoreUpdate = 0;
        }

        // CHECKING FOR END OF CASH BOOST
        if (boosting) {
            currentBoostTime++;
            // The boost lasts 300 calls. On expiry the ad button is enabled again and the current
            // job's listing and business info are redrawn with boosting now false.
            if (currentBoostTime >= 300) {
                boosting = false;
                currentBoostTime = 0;
                ui.adsButton.interactable = true;
                // Job category by schoolReq.majorName: empty means a regular job, updated by
                // index; "CriminalJob" means a crime job; any other name means a degree job. The
                // same split recurs in ApplyForJob, CompleteWork, Die, CashBoost and
                // PurchaseMultiplier.
                if (currentJob != string.Empty) {
                    Job j = GetJob(currentJob);
                    if (j.data.schoolReq.majorName != string.Empty) {
                        if (j.data.schoolReq.majorName != "CriminalJob") {
                            ui.UpdateSpecificDegreeJob(currentJob);
                        }
                        else {
                            ui.UpdateSpecificCriminalJob(currentJob);
                        }
                    }
                    else {
                        ui.UpdateSpecificJob(GetJobIndex(currentJob));
                    }
                }
                bus.RefreshBusinessInfo();
                ui.Message("Cash boost has ended!", 1);
            }
        }
        // CHECKING FOR END OF CASH BOOST
    }
    
    /// <summary>
    /// Counts set flags among business, first job, the cash tiers up to trillionaire and the four
    /// degree levels.
    /// </summary>
    public int CountAchievements() {
        int aCount = 0;
        if (hasBusiness) {
            aCount++;
        }
        if (hasJob) {
            aCount++;
        }
        if (thousandaire) {
            aCount++;
        }
        if (fiveFigures) {
            aCount++;
        }
        if (sixFigures) {
            aCount++;
        }
        if (millionaire) {
            aCount++;
        }
        if (billionaire) {
            aCount++;
        }
        if (trillionaire) {
            aCount++;
        }
        if (associates) {
            aCount++;
        }
        if (bachelors) {
            aCount++;
        }
        if (masters) {
            aCount++;
        }
        if (doctorate) {
            aCount++;
        }
        return aCount;
    }

    /// <summary>
    /// Unlocks the achievement and logs the event only the first time; later calls do nothing.
    /// </summary>
    public void OpenBusiness() {
        if (!hasBusiness) {
            hasBusiness = true;
            playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_PART_OWNER");

            Dictionary<string, object> fbparams = new Dictionary<string, object>();
            fbparams["business_unlocked"] = true;
            facebook.LogEvent("Business - Unlock", 1, fbparams);
        }
    }
    
    /// <summary>
    /// Dictionary lookup throws KeyNotFoundException for unknown names, so callers pass catalog
    /// names.
    /// </summary>
    public Job GetJob(string jobName) {
        return jobs[jobDictionary[jobName]];
    }

    public int GetJobIndex(string jobName) {
        return jobDictionary[jobName];
    }
    
    /// <summary>
    /// Refuses the job already held, then hires only when CheckRequirements returns empty;
    /// otherwise its reasons are shown with one message line per reason. The category picks the UI
    /// list to update and the event name; regular jobs log their tier from GetJobLevel. nextJob is
    /// recomputed after currentJob changes because it is relative to it.
    /// </summary>
    public void ApplyForJob(string jobName) {
        if (jobName != currentJob) {
            string req = CheckRequirements(jobs[jobDictionary[jobName]]);
            if (req == string.Empty) {
                if (!hasJob) {
                    hasJob = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_FIRST_JOB");
                }
                Job j = GetJob(jobName);
                if (j.data.schoolReq.majorName == string.Empty) {
                    ui.GetJob(jobDictionary[jobName]);
                    Dictionary<string, object> fbparams = new Dictionary<string, object>();
                    fbparams["job_name"] = jobName;
                    facebook.LogEvent("Job Taken - " + GetJobLevel(j.data.expReq), 1, fbparams);
                }
                else if (j.data.schoolReq.majorName != "CriminalJob") {
                    ui.GetDegreeJob(jobName);
                    Dictionary<string, object> fbparams = new Dictionary<string, object>();
                    fbparams["job_name"] = jobName;
                    facebook.LogEvent("Job Taken - Degree", 1, fbparams);
                }
                else {
                    ui.GetCriminalJob(jobName);
                    Dictionary<string, object> fbparams = new Dictionary<string, object>();
                    fbparams["job_name"] = jobName;
                    facebook.LogEvent("Job Taken - Crime", 1, fbparams);
                }
                currentJob = jobName;
                nextJob = GetNextJob();

                ui.Message("You get the job!", 1);
            }
            else {
                ui.Message(req, req.CountLines());
            }
        }
        else {
            ui.Message("You already have that\njob!", 2);
        }
    }

    /// <summary>
    /// Tiers by expReq: 249 gives Entry, 250 gives Mid, 500 gives High.
    /// </summary>
    public string GetJobLevel(double expReq) {
        if (expReq < 250) {
            return "Entry";
        }
        else if (expReq >= 250 && expReq < 500) {
            return "Mid";
        }
        else if (expReq >= 500) {
            return "High";
        }
        return "Unknown";
    }
    
    /// <summary>
    /// Needs a job and energy at least equal to its energyRate; the timed work itself is handed to
    /// the UI.
    /// </summary>
    public void Work() {
        if (currentJob != string.Empty) {
            Job j = jobs[jobDictionary[currentJob]];

            if (energy.currentValue >= j.energyRate) {
                ui.Work();
            }
            else {
                ui.Message("Too tired!", 1);
            }
        }
        else {
            ui.Message("You don't have a job!", 1);
        }
    }

    /// <summary>
    /// Applies one unit of work to the current job: exp to the matching pool, pay, a raise, energy
    /// and hunger costs, and for crime jobs a risk roll.
    /// </summary>
    public void CompleteWork() {
        Job j = jobs[jobDictionary[currentJob]];
        if (j.data.schoolReq.majorName != "CriminalJob") {
            j.experience++;
            totalExp++;
        }
        else {
            j.experience++;
            crimeExp++;
        }
        

        // Raises the job alert only when the next job's requirements are now met and it needs more
        // exp than the current job.
        if (nextJob != -1) {
            if (CheckRequirements(jobs[nextJob]).Length == 0) {
                if (jobs[jobDictionary[currentJob]].data.expReq < jobs[nextJob].data.expReq) {
                    ui.JobAlert();
                }
            }
        }

        double cashAdded = j.hourlyRate;
        // Crime pay is uniform within 30% of the hourly rate: for a rate of 10 the range is 13 - 7
        // = 6 and pay is 7 + random * 6, between 7 and 13.
        if (j.data.schoolReq.majorName == "CriminalJob") {
            double range = j.hourlyRate + j.hourlyRate * 0.3 - (j.hourlyRate - j.hourlyRate * 0.3);
            cashAdded = (j.hourlyRate - j.hourlyRate * 0.3) + UnityEngine.Random.value * range;
        }
        // A boost pays 1.5 times, e.g. 10 becomes 15.
        if (boosting) {
            AddCash(cashAdded + cashAdded * 0.5);
        }
        else {
            AddCash(cashAdded);
        }
        // Raise shrinks with experience: baseRate 10, multiplier 0.5 and experience 20 give 15 /
        // (100 + 20^1.5 ≈ 89.44) ≈ 0.079, rounded to 0.08.
        j.hourlyRate += Math.Round((j.data.baseRate + j.data.baseRate * multiplier) / (100 + Math.Pow(j.experience, 1.5)), 2);
        jobs[jobDictionary[currentJob]] = j;
        // Hunger cost is five times the energy cost, e.g. energyRate 2 costs 2 energy and 10
        // hunger; hunger below 0 turns into HP loss in AddHunger.
        AddEnergy(-j.energyRate);
        AddHunger(-(j.energyRate * 5));
        if (j.data.schoolReq.majorName == string.Empty) {
            ui.UpdateSpecificJob(jobDictionary[j.label]);
        }
        else if (j.data.schoolReq.majorName != "CriminalJob") {
            ui.UpdateSpecificDegreeJob(j.label);
        }
        else {
            // Runs after the job is written back, so an arrest's reset is what stays in the list.
            CrimeConsequenceCheck(j);
            ui.UpdateSpecificCriminalJob(j.label);
        }

        Dictionary<string, object> fbparams = new Dictionary<string, object>();
        fbparams["work_completed"] = true;
        facebook.LogEvent("Work - Units Worked", 1, fbparams);
    }

    /// <summary>
    /// Chance per unit is schoolReq.credits in 1000, so 50 gives 5%. A quarter of hits stab for
    /// half max HP, a quarter shoot for 90%, and the rest arrest: the job's exp is taken back out
    /// of crimeExp, its rate falls to the multiplier floor and half the cash on hand is lost.
    /// </summary>
    void CrimeConsequenceCheck(Job job) {
        if ((UnityEngine.Random.value * 1000) <= job.data.schoolReq.credits) {
            float r = UnityEngine.Random.value;
            if (r < 0.25f) {
                AddHealth(-(hp.maxValue * 0.5));
                ui.Message("You've been stabbed!", 1);
            }
            else if (r >= 0.25f && r < 0.50f) {
                AddHealth(-(hp.maxValue * 0.9));
                ui.Message("You've been shot!", 1);
            }
            else if (r >= 0.50f && r < 1f) {
                crimeExp -= job.experience;
                job.experience = 0;
                job.hourlyRate = job.data.baseRate + job.data.baseRate * multiplier;
                // Negative, so it comes out of cash even with direct deposit on and leaves
                // lifetimeCash alone.
                AddCash(-(cash * 0.5));
                jobs[GetJobIndex(job.label)] = job;
                ui.Prompt("Arrested!", "You've been arrested! Lost half of your on hand cash and all of your current job experience!", "Fine...");
                // Adds a close action to the shared warning button so the arrest notice can be
                // dismissed.
                ui.warningButton.onClick.AddListener(() => ui.CloseWarning());
                Save();
            }
        }
    }
    
    /// <summary>
    /// Returns the first index after the current job whose expReq differs from the current job's,
    /// or -1 when there is no current job or no such index. Example: sorted expReqs 0, 0, 50, 100
    /// with the current job at index 0 skip index 1 and give 2. It depends on the sort order from
    /// Initialize.
    /// </summary>
    public int GetNextJob() {
        int index = 0;
        if (jobDictionary.ContainsKey(currentJob)) {
            index = jobDictionary[currentJob] + 1;
        }
        else {
            return -1;
        }
        if (index < jobs.Count) {
            while (index < jobs.Count && (jobs[index].data.expReq == jobs[jobDictionary[currentJob]].data.expReq)) {
                index++;
                if (index >= jobs.Count) {
                    return -1;
                }
            }
            return index;
        }
        else {
            return -1;
        }
    }

    /// <summary>
    /// Same search as GetNextJob but starting two places after the current job.
    /// </summary>
    public int PushNextJob() {
        int index = 0;
        if (jobDictionary.ContainsKey(currentJob)) {
            index = jobDictionary[currentJob] + 2;
        }
        else {
            return -1;
        }
        if (index < jobs.Count) {
            while (index < jobs.Count && (jobs[index].data.expReq == jobs[jobDictionary[currentJob]].data.expReq)) {
                index++;
            }
            return index;
        }
        else {
            return -1;
        }
    }

    /// <summary>
    /// Collects one "Need ..." line per unmet requirement and trims the last newline; an empty
    /// result means the player qualifies. Example: a job needing a Bachelor's while the major has
    /// 120 credits (Associate, 100 &lt; 250) and 30 exp while totalExp is 10 returns two lines.
    /// </summary>
    private string CheckRequirements(Job job) {
        string reqs = string.Empty;
        string level = string.Empty;

        // The degree check applies only when the job names a major present in majorDictionary.
        if (majorDictionary.ContainsKey(job.data.schoolReq.majorName)) {
            level = GetMajorLevel(job.data.schoolReq.majorName);
        }

        if (level != string.Empty && GetCreditRequirement(level) < GetCreditRequirement(job.data.schoolReq.degreeLevel)) {
            reqs += "Need " + job.data.schoolReq.degreeLevel + "'s in " + job.data.schoolReq.majorName + ".\n";
        }
        // Criminal jobs compare expReq with crimeExp; all others compare it with totalExp.
        if (job.data.schoolReq.majorName != "CriminalJob") {
            if (job.data.expReq > totalExp) {
                reqs += "Need " + job.data.expReq.ToString() + " total exp.\n";
            }
        }
        else {
            if (job.data.expReq > crimeExp) {
                reqs += "Need " + job.data.expReq.ToString() + " total crime exp.\n";
            }
        }
        if (job.data.vitReq > vitality) {
            reqs += "Need " + job.data.vitReq.ToString() + " vitality.\n";
        }
        if (job.data.stamReq > stamina) {
            reqs += "Need " + job.data.stamReq.ToString() + " stamina.\n";
        }
        if (job.data.resReq > resilience) {
            reqs += "Need " + job.data.resReq.ToString() + " resilience.\n";
        }
        if (job.data.intReq > intelligence) {
            reqs += "Need " + job.data.intReq.ToString() + " intelligence.\n";
        }
        if (job.data.chaReq > charisma) {
            reqs += "Need " + job.data.chaReq.ToString() + " charisma.\n";
        }

        if (reqs.Length > 0) {
            reqs = reqs.Substring(0, reqs.Length - 1);
        }

        return reqs;
    }

    /// <summary>
    /// Sums counts across every item of the type, so all foods share the fridge slots and all books
    /// share the shelf.
    /// </summary>
    double GetAmountOfItemTypeOwned(string type) {
        if (inventory.ContainsKey(type)) {
            double amount = 0;
            string[] keys = inventory[type].Keys.ToArray();
            for (int i = 0; i < keys.Length; i++) {
                amount += inventory[type][keys[i]];
            }
            return amount;
        }
        return 0;
    }

    /// <summary>
    /// Level -1 (not owned) gives 0 slots, which BuyItem reports as missing furniture; level 0
    /// gives 5 and level 2 gives 15.
    /// </summary>
    double GetFridgeSlots() {
        return (furniture[furnitureDictionary["Refrigerator"]].level + 1) * 5;
    }

    /// <summary>
    /// Two book slots per shelf level above -1: level 0 gives 2, level 3 gives 8.
    /// </summary>
    double GetBookSlots() {
        return (furniture[furnitureDictionary["Bookshelf"]].level + 1) * 2;
    }

    /// <summary>
    /// Sums the space of every furniture piece owned, meaning level above -1.
    /// </summary>
    public float GetHouseSpaceTaken() {
        float amt = 0;
        for (int i = 0; i < furniture.Count; i++) {
            if (furniture[i].level > -1) {
                amt += furniture[i].data.spaceRequirement;
            }
        }
        return amt;
    }

    /// <summary>
    /// An owned piece needs no extra space to upgrade; only a first purchase takes room.
    /// </summary>
    float GetFurnitureSpaceRequired(string furnitureName) {
        Furniture f = GetFurniture(furnitureName);
        return f.level > -1 ? 0 : f.data.spaceRequirement;
    }


    /// <summary>
    /// Under Max (storeMult -1) the price covers GetMaxItemBuy units; otherwise storeMult units,
    /// e.g. 10 units at 3 cost 30.
    /// </summary>
    public double GetItemPrice(Item i) {
        return storeMult == -1 ? i.data.price * GetMaxItemBuy(i) : i.data.price * storeMult;
    }

    /// <summary>
    /// Affordable units, capped by free slots for food and books. Example: cash 95 and price 10
    /// give 9; with 10 fridge slots and 4 foods held the cap gives 6. Other types are limited by
    /// cash alone.
    /// </summary>
    double GetMaxItemBuy(Item i) {
        string type = GetItemType(i.label);
        if (type == "Food") {
            double maxBuy = Math.Floor(cash / i.data.price);
            double fridgeSlots = GetFridgeSlots();
            double totalAmt = GetAmountOfItemTypeOwned("Food");
            if (maxBuy + totalAmt > fridgeSlots) {
                return fridgeSlots - totalAmt;
            }
            else {
                return maxBuy;
            }
        }
        else if (type == "Book") {
            double maxBuy = Math.Floor(cash / i.data.price);
            double bookSlots = GetBookSlots();
            double totalAmt = GetAmountOfItemTypeOwned("Book");
            if (maxBuy + totalAmt > bookSlots) {
                return bookSlots - totalAmt;
            }
            else {
                return maxBuy;
            }
        }
        else {
            return Math.Floor(cash / i.data.price);
        }
    }
    
    /// <summary>
    /// Food and books are bought in storeMult units within slot limits. Luxury items are
    /// single-copy, with a cap of 100, the plain item price and an amount of 1. Any other type
    /// keeps maxAmount 0 and is refused as lacking furniture.
    /// </summary>
    public void BuyItem(string itemName) {
        string type = GetItemType(itemName);
        Item i = GetItem(itemName);
        double price = GetItemPrice(i);
        double amount = storeMult == -1 ? GetMaxItemBuy(i) : storeMult;
        double curAmount = GetAmountOfItemTypeOwned(type);
        double maxAmount = 0;
        if (type == "Food") {
            maxAmount = GetFridgeSlots();
        }
        else if (type == "Book") {
            maxAmount = GetBookSlots();
        }
        else if (type == "Luxury") {
            curAmount = AmountOwned(itemName, type);
            maxAmount = 100;
            price = i.data.price;
            amount = 1;
        }
        // Luxury skips this cash check so an owned car can be switched back to without paying; a
        // first luxury purchase checks cash further in.
        if (cash >= price || type == "Luxury") {
            if (maxAmount != 0) {
                // The amount > 0 test also refuses a Max purchase when nothing fits or nothing is
                // affordable.
                if (curAmount + amount <= maxAmount && amount > 0) {
                    if (type != "Luxury") {
                        AddCash(-price);
                        AddItem(itemName, amount);
                        ui.UpdateSpecificStoreListing(itemDictionary[itemName]);

                        Dictionary<string, object> fbparams = new Dictionary<string, object>();
                        fbparams["bought"] = true;
                        fbparams["amount_bought"] = amount.ToString("n0");
                        facebook.LogEvent("Units Sold - " + itemName, (float)amount, fbparams);
                    }
                    else {
                        // First copy of a luxury item; buying a car also sets workTimeReducer from
                        // its effectAmount.
                        if (curAmount <= 0) {
                            if (cash >= price) {
                                AddCash(-price);
                                AddItem(itemName, amount);
                                ui.UpdateSpecificStoreListing(itemDictionary[itemName]);

                                Dictionary<string, object> fbparams = new Dictionary<string, object>();
                                fbparams["bought"] = true;
                                facebook.LogEvent("Units Sold - " + itemName, 1, fbparams);
                                if (i.label.Contains("Car")) {
                                    workTimeReducer = (int)i.data.effectAmount;
                                    ui.Message("Switched car to " + i.label + "!", 1);
                                }
                            }
                            else {
                                ui.Message("Not enough cash!", 1);
                            }
                        }
                        else {
                            // Already owned: a car is switched to at no cost, while any other
                            // luxury item is refused.
                            if (i.label.Contains("Car")) {
                                workTimeReducer = (int)i.data.effectAmount;
                                ui.Message("Switched car to " + i.label + "!", 1);
                            }
                            else {
                                ui.Message("You already have one of those!", 1);
                            }
                        }
                    }
                }
                else {
                    ui.Message("Not enough space!", 1);
                }
            }
            else {
                ui.Message("Lacking required furniture!", 1);
            }
        }
        else {
            ui.Message("Not enough cash!", 1);
        }
    }

    /// <summary>
    /// Creates the type bucket or item entry as needed. A book's progress entry starts at 0 with
    /// its first copy, so later copies of the same title share one progress count.
    /// </summary>
    void AddItem(string itemName, double amt) {
        string t = GetItemType(itemName);
        if (inventory.ContainsKey(t)) {
            if (inventory[t].ContainsKey(itemName)) {
                inventory[t][itemName] += amt;
                ui.UpdateSpecificInventoryItem(t, itemName);
            }
            else {
                inventory[t].Add(itemName, amt);
                if (t == "Book") {
                    bookProgress.Add(itemName, 0);
                }
                ui.UpdateInventory(t);
            }
        }
        else {
            inventory.Add(t, new SerializableDictionary<string, double>());
            inventory[t].Add(itemName, amt);
            if (t == "Book") {
                bookProgress.Add(itemName, 0);
            }
            ui.UpdateInventory(t);
        }
    }

    /// <summary>
    /// Subtracts and, at 0 or below, drops the item, its book progress and, once the bucket
    /// empties, the type itself, so inventory never keeps empty entries.
    /// </summary>
    void RemoveItem(string itemName, double amt) {
        string t = GetItemType(itemName);
        inventory[t][itemName] -= amt;
        if (inventory[t][itemName] <= 0) {
            inventory[t].Remove(itemName);
            if (t == "Book") {
                bookProgress.Remove(itemName);
            }
            ui.UpdateInventory(t);
            if (inventory[t].Keys.Count == 0) {
                inventory.Remove(t);
                ui.UpdateInventory(t);
            }
        }
        else {
            ui.UpdateSpecificInventoryItem(t, itemName);
        }
        ui.UpdateSpecificStoreListing(itemDictionary[itemName]);
    }

    /// <summary>
    /// Cycles 1, 10, Max (-1), then back to 1, and returns the label to show.
    /// </summary>
    public string CycleStoreMult() {
        if (storeMult == 1) {
            storeMult = 10;
        }
        else if (storeMult == 10) {
            storeMult = -1;
        }
        else if (storeMult == -1) {
            storeMult = 1;
        }
        return storeMult != -1 ? storeMult + "x" : "Max";
    }

    public string ResetStoreMult() {
        storeMult = 1;
        return "1x";
    }

    /// <summary>
    /// Routes inventory use by type; types other than Food and Book do nothing.
    /// </summary>
    public void UseItem(string itemName, string itemType) {
        if (itemType == "Food") {
            Eat(itemName);
        }
        if (itemType == "Book") {
            Read(itemName);
        }
    }

    /// <summary>
    /// Name of the item's type enum value, used as the inventory key and compared with "Food",
    /// "Book" and "Luxury".
    /// </summary>
    public string GetItemType(string itemName) {
        Item i = items[itemDictionary[itemName]];
        return i.data.type.ToString();
    }

    /// <summary>
    /// Returns null, not an empty array, when nothing of the type is held, so callers must check
    /// for null.
    /// </summary>
    public Item[] GetAllInventoryItemsOfType(string type) {
        if (!inventory.ContainsKey(type)) {
            return null;
        }
        if (inventory[type].Keys.Count == 0) {
            return null;
        }
        Item[] invItems = new Item[inventory[type].Keys.Count];
        string[] keys = inventory[type].Keys.ToArray();
        for (int i = 0; i < keys.Length; i++) {
            invItems[i] = items[itemDictionary[keys[i]]];
        }
        return invItems;
    }

    /// <summary>
    /// 0 when the type or item is absent.
    /// </summary>
    public double AmountOwned(string itemName, string type) {
        if (inventory.ContainsKey(type)) {
            if (inventory[type].ContainsKey(itemName)) {
                return inventory[type][itemName];
            }
        }
        return 0;
    }

    public Item GetItem(string itemName) {
        return items[itemDictionary[itemName]];
    }

    // BOOKS
    public int GetBookProgress(string bookName) {
        return bookProgress[bookName];
    }

    /// <summary>
    /// Allowed only when not busy and energy is below max; busy stays set until CompleteSleep.
    /// </summary>
    public void Sleep() {
        if (!busy) {
            if (energy.currentValue < energy.maxValue) {
                busy = true;
                ui.StartProgress("Sleep");
            }
            else {
                ui.Message("You're wide awake!", 1);
            }
        }
    }

    /// <summary>
    /// A bed at level L restores L + 1 energy and costs twice that in hunger, e.g. level 0 gives 1
    /// energy for 2 hunger.
    /// </summary>
    public void CompleteSleep() {
        int furAdd = GetFurniture("Bed").level + 1;
        AddEnergy(furAdd);
        AddHunger(-(furAdd * 2));
        busy = false;
    }

    /// <summary>
    /// Eating is allowed when HP is below max, in which case the meal also heals, or when hunger is
    /// below max. The mode and food name go into currentAction for CompleteEat.
    /// </summary>
    public void Eat(string food) {
        if (!busy) {
            bool eat = false;
            bool hpEat = false;
            if (hp.currentValue < hp.maxValue) {
                hpEat = true;
                currentAction = "EatHP" + "&" + food;
            }
            else {
                currentAction = "EatHunger" + "&" + food;
            }
            if (hunger.currentValue < hunger.maxValue || hpEat) {
                eat = true;
            }


            if (eat) {
                busy = true;
                ui.StartProgress("Eat");
            }
            else {
                ui.Message("You don't need that.", 1);
                currentAction = string.Empty;
            }
        }
    }

    /// <summary>
    /// Units eaten: all that fit under Max, all that fit when 10x would overfill, otherwise
    /// foodMult. Example: hunger 20 of 50, effect 8 and 6 held give maxFood ceil(30 / 8) = 4; at
    /// 10x it eats 4 for 32 hunger, clamped at 50, and in HP mode heals ceil(32 / 10) = 4.
    /// </summary>
    public void CompleteEat() {
        Item food = items[itemDictionary[currentAction.Split('&')[1]]];
        string t = currentAction.Split('&')[0];

        double maxFood = GetMaxFood(food.label);
        // maxFood is 0 when hunger is already full, as in an HP-only meal, so at least one unit is
        // eaten.
        if (maxFood == 0) {
            maxFood = 1;
        }


        double numOfItems = foodMult == -1 || (foodMult == 10 && maxFood < 10) ? maxFood : foodMult;
        double eatAmount = food.data.effectAmount * numOfItems;

        if (t == "EatHP") {
            AddHealth(Math.Ceiling(eatAmount / 10));
            AddHunger(eatAmount);
        }
        if (t == "EatHunger") {
            AddHunger(eatAmount);
        }
        RemoveItem(food.label, numOfItems);
        currentAction = string.Empty;
        busy = false;
    }

    /// <summary>
    /// Needs 1 energy; the book name goes into currentAction for CompleteRead.
    /// </summary>
    public void Read(string book) {
        if (!busy) {
            if (energy.currentValue >= 1) {
                currentAction = book;
                ui.StartProgress("Read");
            }
            else {
                ui.Message("Too tired!", 1);
            }
        }
    }

    /// <summary>
    /// Each session adds one progress. On reaching completeProgress the book's effectAmount goes to
    /// intelligence or charisma, progress resets and one copy is consumed. Every session costs 1
    /// energy.
    /// </summary>
    public void CompleteRead() {
        Item book = GetItem(currentAction);
        bookProgress[currentAction]++;
        if (bookProgress[currentAction] >= book.data.completeProgress) {
            if (book.data.skillType == SkillType.Intelligence) {
                intelligence += book.data.effectAmount;
                ui.Message("Gained " + book.data.effectAmount.ToString() + " intelligence!", 1);
            }
            else {
                charisma += book.data.effectAmount;
                ui.Message("Gained " + book.data.effectAmount.ToString() + " charisma!", 1);
            }
            if (nextJob != -1) {
                if (currentJob != string.Empty && CheckRequirements(jobs[nextJob]).Length == 0) {
                    if (jobs[jobDictionary[currentJob]].data.expReq < jobs[nextJob].data.expReq) {
                        ui.JobAlert();
                    }
                }
            }
            bus.RefreshBusinessInfo();
            // Reset before removal so any remaining copy starts from zero; if this was the last
            // copy, RemoveItem drops the entry.
            bookProgress[currentAction] = 0;
            RemoveItem(currentAction, 1);
        }
        // The last copy may have just been removed, so the listing is updated only if the book is
        // still held.
        string t = GetItemType(currentAction);
        if (inventory.ContainsKey(t)) {
            if (inventory[t].ContainsKey(currentAction)) {
                ui.UpdateSpecificInventoryItem("Book", currentAction);
            }
        }
        ui.UpdateSkills();
        AddEnergy(-1);
        currentAction = string.Empty;
    }

    /// <summary>
    /// Needs 1 energy; the equipment name goes into currentAction for CompleteExercise.
    /// </summary>
    public void Exercise(string eq) {
        if (!busy) {
            if (energy.currentValue >= 1) {
                currentAction = eq;
                ui.StartProgress("Exercise");
            }
            else {
                ui.Message("Too tired!", 1);
            }
        }
    }

    /// <summary>
    /// Equipment at level L adds L + 1 progress, and a point is gained when progress reaches the
    /// linked skill plus 2. Example: vitality 3 and a level 1 barbell need 5, reached on the third
    /// session (2, 4, 6), and progress then restarts at 0 with no carry-over. Every session costs 1
    /// energy and 5 hunger.
    /// </summary>
    public void CompleteExercise() {
        Furniture f = GetFurniture(currentAction);
        f.currentProgress += f.level + 1;
        double skillPerStatLevel = 2;
        double skillCheck = GetSkill(currentAction) + skillPerStatLevel;
        if (f.currentProgress >= skillCheck) {
            if (currentAction == "Barbell") {
                vitality++;
                hp.maxValue++;
                ui.Message("Gained 1 vitality!", 1);
                ui.UpdateHP();
                Dictionary<string, object> fbparams = new Dictionary<string, object>();
                fbparams["current_vitality"] = vitality.ToString("n0");
                facebook.LogEvent(currentAction + " Workout Complete", 1, fbparams);
            }
            if (currentAction == "Speed Bag") {
                stamina++;
                energy.maxValue++;
                ui.Message("Gained 1 stamina!", 1);
                ui.UpdateEnergy();

                Dictionary<string, object> fbparams = new Dictionary<string, object>();
                fbparams["current_stamina"] = stamina.ToString("n0");
                facebook.LogEvent(currentAction + " Workout Complete", 1, fbparams);
            }
            if (currentAction == "Punching Bag") {
                resilience++;
                hunger.maxValue += 5;
                ui.Message("Gained 1 resilience!", 1);
                ui.UpdateHunger();

                Dictionary<string, object> fbparams = new Dictionary<string, object>();
                fbparams["current_resilience"] = resilience.ToString("n0");
                facebook.LogEvent(currentAction + " Workout Complete", 1, fbparams);
            }

            if (nextJob != -1) {
                if (currentJob != string.Empty && CheckRequirements(jobs[nextJob]).Length == 0) {
                    if (jobs[jobDictionary[currentJob]].data.expReq < jobs[nextJob].data.expReq) {
                        ui.JobAlert();
                    }
                }
            }
            f.currentProgress = 0;
        }
        else {
            ui.Message("Progress " + f.currentProgress.ToString() + "/" + skillCheck.ToString() + ".", 1);
        }
        furniture[GetFurnitureIndex(currentAction)] = f;
        ui.UpdateSkills();
        AddEnergy(-1);
        AddHunger(-5);
        currentAction = string.Empty;
    }

    /// <summary>
    /// Unknown equipment returns 0, which puts its threshold at 2.
    /// </summary>
    public double GetSkill(string eq) {
        if (eq == "Barbell") {
            return vitality;
        }
        if (eq == "Speed Bag") {
            return stamina;
        }
        if (eq == "Punching Bag") {
            return resilience;
        }
        return 0;
    }

    /// <summary>
    /// Units needed to refill hunger, rounded up and capped by units held: 30 missing with effect 8
    /// gives 4, or 3 if only 3 are held.
    /// </summary>
    public double GetMaxFood(string itemName) {
        Item i = items[itemDictionary[itemName]];
        double counter = i.data.effectAmount;
        double maxFood = Math.Ceiling((hunger.maxValue - hunger.currentValue) / counter);
        if (maxFood >= AmountOwned(itemName, GetItemType(itemName))) {
            return AmountOwned(itemName, GetItemType(itemName));
        }
        return maxFood;
    }

    /// <summary>
    /// Cycles 1, 10, Max (-1), then back to 1, and returns the label to show.
    /// </summary>
    public string CycleFoodMult() {
        if (foodMult == 1) {
            foodMult = 10;
        }
        else if (foodMult == 10) {
            foodMult = -1;
        }
        else if (foodMult == -1) {
            foodMult = 1;
        }
        return foodMult != -1 ? foodMult + "x" : "Max";
    }

    public Major GetMajor(string majorName) {
        return majors[majorDictionary[majorName]];
    }

    public int GetMajorIndex(string majorName) {
        return majorDictionary[majorName];
    }

    /// <summary>
    /// Thresholds match GetCreditRequirement: 100 Associate, 250 Bachelor, 500 Master, 800 Doctor,
    /// and below 100 Undergrad. Example: 249 credits is still Associate.
    /// </summary>
    public string GetMajorLevel(string majorName) {
        Major m = GetMajor(majorName);
        if (m.credits >= 100 && m.credits < 250) {
            return "Associate";
        }
        else if (m.credits >= 250 && m.credits < 500) {
            return "Bachelor";
        }
        else if (m.credits >= 500 && m.credits < 800) {
            return "Master";
        }
        else if (m.credits >= 800) {
            return "Doctor";
        }
        return "Undergrad";
    }

    /// <summary>
    /// Derives a rank of 1 to 5 from the class cost: 100 / 50 - 1 = 1 for Undergrad up to 300 / 50
    /// - 1 = 5 for Doctor.
    /// </summary>
    public double GetMajorLevelNum(string majorName) {
        return Math.Round((GetCostOfClass(majorName) / 50) - 1, 0);
    }

    /// <summary>
    /// Unknown names, including "Undergrad", give 0, so an Undergrad major fails any degree
    /// requirement.
    /// </summary>
    public int GetCreditRequirement(string level) {
        if (level == string.Empty) {
            return 0;
        }
        else if (level == "Associate") {
            return 100;
        }
        else if (level == "Bachelor") {
            return 250;
        }
        else if (level == "Master") {
            return 500;
        }
        else if (level == "Doctor") {
            return 800;
        }
        else if (level == "Crime") {
            return 1000;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Doctor is the top level and has no next one.
    /// </summary>
    public string GetNextMajorLevel(string majorName) {
        string l = GetMajorLevel(majorName);
        if (l == "Undergrad") {
            return "Associate";
        }
        else if (l == "Associate") {
            return "Bachelor";
        }
        else if (l == "Bachelor") {
            return "Master";
        }
        else if (l == "Master") {
            return "Doctor";
        }
        else if (l == "Doctor") {
            return string.Empty;
        }
        else {
            return string.Empty;
        }
    }

    /// <summary>
    /// Cost rises by 50 per level, from 100 for Undergrad to 300 for Doctor.
    /// </summary>
    public double GetCostOfClass(string majorName) {
        string l = GetMajorLevel(majorName);
        if (l == "Undergrad") {
            return 100;
        }
        else if (l == "Associate") {
            return 150;
        }
        else if (l == "Bachelor") {
            return 200;
        }
        else if (l == "Master") {
            return 250;
        }
        else if (l == "Doctor") {
            return 300;
        }
        else {
            return 0;
        }
    }

    public double GetEnergyCostOfClass(string majorName) {
        string l = GetMajorLevel(majorName);
        if (l == "Undergrad") {
            return 1;
        }
        else if (l == "Associate") {
            return 2;
        }
        else if (l == "Bachelor") {
            return 3;
        }
        else if (l == "Master") {
            return 3;
        }
        else if (l == "Doctor") {
            return 4;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Requirements scale with the major's rank: a Bachelor-stage major (rank 3) with intReq 2
    /// needs 6 intelligence. Lines are joined and trimmed as in CheckRequirements.
    /// </summary>
    string GetSchoolRequirementString(string majorName) {
        string req = string.Empty;
        Major m = GetMajor(majorName);
        double reqIntPerLevel = GetMajorLevelNum(majorName) * m.data.intReq;
        double reqChaPerLevel = GetMajorLevelNum(majorName) * m.data.chaReq;
        if (intelligence < reqIntPerLevel) {
            req += "Need " + reqIntPerLevel.ToString() + " intelligence.\n";
        }
        if (charisma < reqChaPerLevel) {
            req += "Need " + reqChaPerLevel.ToString() + " charisma.\n";
        }
        if (req.Length > 0) {
            req = req.Substring(0, req.Length - 1);
        }
        return req;
    }

    /// <summary>
    /// Checks skill requirements, then cash, then energy, and only then starts the class; cash and
    /// energy are taken in CompleteClass.
    /// </summary>
    public void AttendClass(string majorName) {
        double cost = GetCostOfClass(majorName);
        string req = GetSchoolRequirementString(majorName);
        if (req == string.Empty) {
            if (cash >= cost) {
                double energyCost = GetEnergyCostOfClass(majorName);
                if (energy.currentValue >= energyCost) {
                    currentAction = majorName;
                    ui.AttendClass();
                }
                else {
                    ui.Message("Too tired!", 1);
                }
            }
            else {
                ui.Message("Not enough money!", 1);
            }
        }
        else {
            ui.Message(req, req.CountLines());
        }
    }

    /// <summary>
    /// The credit is added before the levels are compared, so the class that crosses a threshold
    /// counts as the graduation. Example: 99 credits become 100 and Undergrad turns Associate.
    /// Hunger cost is five times the energy cost.
    /// </summary>
    public void CompleteClass() {
        double energyCost = GetEnergyCostOfClass(currentAction);
        double cost = GetCostOfClass(currentAction);
        Major chosenMajor = GetMajor(currentAction);
        string lvlBeforeCompletion = GetMajorLevel(currentAction);
        AddEnergy(-energyCost);
        AddHunger(-(energyCost * 5));
        chosenMajor.credits++;
        AddCash(-cost);
        majors[majorDictionary[currentAction]] = chosenMajor;
        string newLvl = GetMajorLevel(currentAction);
        if (newLvl != lvlBeforeCompletion) {
            // ACHIEVEMENT CODE
            if (!associates) {
                if (newLvl.Contains("ssociat")) {
                    associates = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_ASSOCIATES");
                }
            }
            else if (!bachelors) {
                if (newLvl.Contains("achelor")) {
                    bachelors = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_BACHELORS");
                }
            }
            else if (!masters) {
                if (newLvl.Contains("aster")) {
                    masters = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_MASTERS");
                }
            }
            else if (!doctorate) {
                if (newLvl.Contains("octor")) {
                    doctorate = true;
                    playGames.UnlockAchievement("YOUR_ACHIEVEMENT_ID_DOCTORATE");
                }
            }

            Dictionary<string, object> fbparams = new Dictionary<string, object>();
            fbparams["degree_name"] = chosenMajor.majorName;
            facebook.LogEvent("Education - " + newLvl, 1, fbparams);

            ui.Message("You graduated!\nEarned:\n" + newLvl + "'s in " + chosenMajor.majorName + "!", 3);
            ui.Fireworks();
        }
        else {
            ui.PushSchoolParticle();
        }
        ui.UpdateSpecificMajor(majorDictionary[currentAction]);
        currentAction = string.Empty;
    }

    /// <summary>
    /// 0.15% per 30-second tick, floored to whole cents: 1234.56 earns 1.85184, stored as 1.85.
    /// </summary>
    void AddInterest() {
        double rawInterest = bankBalance * 0.0015;
        double truncInterest = Math.Round(Math.Floor(rawInterest * 100) / 100, 2);
        bankBalance += truncInterest;
        ui.UpdateBankNoClear();
    }

    /// <summary>
    /// AddCash is called with a negative amount, so the money comes out of cash even with direct
    /// deposit on and is not routed back to the bank.
    /// </summary>
    void AddToBankBalance(double amt) {
        bankBalance += amt;
        AddCash(-amt);
        ui.UpdateBank();
    }

    /// <summary>
    /// Moves money straight from the bank to cash without touching lifetimeCash or direct deposit.
    /// </summary>
    public void AddCashFromBankWithdraw(double amt) {
        amt = Math.Round(amt, 2);
        cash += amt;
        bankBalance -= amt;
        ui.UpdateBank();
        ui.UpdateCashText();
    }

    /// <summary>
    /// Floors to cents and leaves lifetimeCash alone, since AddCash has already counted the amount.
    /// </summary>
    void AddBankLoad(double amt) {
        double truncInterest = Math.Round(Math.Floor(amt * 100) / 100, 2);
        bankBalance += truncInterest;
        ui.UpdateBankNoClear();
    }

    /// <summary>
    /// The parsed amount is floored to cents, e.g. 12.349 becomes 12.34. Zero, negative or
    /// unparsable input gives "Invalid input."; the event logs the unfloored amount.
    /// </summary>
    public void Deposit() {
        string amtString = ui.GetBankInputAmount();
        double amt = 0;
        if (amtString.TryExtendedParse(ref amt)) {
            double truncedAmt = Math.Round(Math.Floor(amt * 100) / 100, 2);
            if (truncedAmt > 0) {
                if (cash >= truncedAmt) {
                    AddToBankBalance(truncedAmt);

                    Dictionary<string, object> fbparams = new Dictionary<string, object>();
                    fbparams["deposited_amount"] = amt.ToString("n0");
                    facebook.LogEvent("Bank - Units Deposited", 1, fbparams);
                }
                else {
                    ui.Message("Not enough cash!", 1);
                }
            }
            else{
                ui.Message("Invalid input.", 1);
            }
        }
        else {
            ui.Message("Invalid input.", 1);
        }
    }

    /// <summary>
    /// Same parsing and flooring as Deposit, checked against the bank balance instead of cash.
    /// </summary>
    public void Withdraw() {
        string amtString = ui.GetBankInputAmount();
        double amt = 0;
        if (amtString.TryExtendedParse(ref amt)) {
            double truncedAmt = Math.Round(Math.Floor(amt * 100) / 100, 2);
            if (truncedAmt > 0) {
                if (bankBalance >= truncedAmt) {
                    AddCashFromBankWithdraw(truncedAmt);

                    Dictionary<string, object> fbparams = new Dictionary<string, object>();
                    fbparams["withdrawed_amount"] = amt.ToString("n0");
                    facebook.LogEvent("Bank - Units Withdrawed", 1, fbparams);
                }
                else {
                    ui.Message("Not enough in account.", 1);
                }
            }
            else{
                ui.Message("Invalid input.", 1);
            }
        }
        else {
            ui.Message("Invalid input.", 1);
        }
    }

    Furniture GetFurniture(string furnitureName) {
        return furniture[furnitureDictionary[furnitureName]];
    }

    int GetFurnitureIndex(string furnitureName) {
        return furnitureDictionary[furnitureName];
    }

    /// <summary>
    /// baseCost * multiplier^(level + 1): unowned (level -1) costs baseCost, and base 100 with
    /// multiplier 2 at level 1 costs 400.
    /// </summary>
    public double GetFurnitureUpgradeCost(string furnitureName) {
        Furniture f = GetFurniture(furnitureName);
        return f.data.baseCost * Math.Pow(f.data.multiplier, f.level + 1);
    }

    /// <summary>
    /// Free space is the house size from the UI minus the space of owned furniture; it must cover
    /// the piece's requirement, which is 0 for an upgrade.
    /// </summary>
    bool EnoughSpaceForFurniture(string furnitureName) {
        float houseSpace = ui.GetHouseSize();
        float reqSpaceForFurniture = GetFurnitureSpaceRequired(furnitureName);
        float houseSpaceTaken = GetHouseSpaceTaken();
        return (houseSpace - houseSpaceTaken >= reqSpaceForFurniture);
    }

    /// <summary>
    /// Going from level -1 to 0 is the first purchase; the logged level counts from 1.
    /// </summary>
    public void UpgradeFurniture(string furnitureName) {
        double upgradeCost = GetFurnitureUpgradeCost(furnitureName);
        Furniture f = GetFurniture(furnitureName);
        if (cash >= upgradeCost) {
            if (EnoughSpaceForFurniture(furnitureName)) {
                AddCash(-upgradeCost);
                f.level++;
                furniture[furnitureDictionary[furnitureName]] = f;
                ui.UpdateSpecificFurniture(furnitureDictionary[furnitureName]);

                Dictionary<string, object> fbparams = new Dictionary<string, object>();
                fbparams["level"] = f.level + 1;
                facebook.LogEvent(f.furnitureName + " Level", 1, fbparams);
            }
            else {
                ui.Message("Not enough space!\nExpand your house!", 2);
            }
        }
        else {
            ui.Message("Not enough cash!", 1);
        }
    }

    /// <summary>
    /// baseCost * multiplier^level, so level 0 costs baseCost and base 1000 with multiplier 3 at
    /// level 2 costs 9000.
    /// </summary>
    public double GetHouseUpgradeCost() {
        return house.baseCost * Math.Pow(house.multiplier, house.level);
    }
    
    public void UpgradeHouse() {
        double upgradeCost = GetHouseUpgradeCost();
        if (cash >= upgradeCost) {
            AddCash(-upgradeCost);
            house.level++;
            ui.UpdateExpandCost();
            ui.UpdateHouseRect();

            Dictionary<string, object> fbparams = new Dictionary<string, object>();
            fbparams["level"] = house.level.ToString("n0");
            facebook.LogEvent("House Level", 1, fbparams);
        }
        else {
            ui.Message("Not enough cash!", 1);
        }
    }

    /// <summary>
    /// Clamped only at the top; callers check there is enough energy before spending it.
    /// </summary>
    public void AddEnergy(double amt) {
        energy.currentValue += amt;
        if (energy.currentValue > energy.maxValue) {
            energy.currentValue = energy.maxValue;
        }
        ui.UpdateEnergy();
    }

    /// <summary>
    /// Hunger below 0 is set back to 0 and the deficit becomes HP loss at one point per five,
    /// rounded away from zero by Floor: -12 gives floor(-2.4) = -3 HP.
    /// </summary>
    public void AddHunger(double amt) {
        hunger.currentValue += amt;
        if (hunger.currentValue > hunger.maxValue) {
            hunger.currentValue = hunger.maxValue;
        }
        if (hunger.currentValue < 0) {
            double hpLoss = Math.Floor(hunger.currentValue / 5);
            hunger.currentValue = 0;
            AddHealth(hpLoss);
        }
        ui.UpdateHunger();
    }

    /// <summary>
    /// Reaching 0 or less calls Die, which resets HP before the bar is redrawn.
    /// </summary>
    public void AddHealth(double amt) {
        hp.currentValue += amt;
        if (hp.currentValue > hp.maxValue) {
            hp.currentValue = hp.maxValue;
        }
        if (hp.currentValue <= 0) {
            Die();
        }
        ui.UpdateHP();
    }

    /// <summary>
    /// Halves cash, bank balance and every skill, wipes the current job's exp from its pool and
    /// resets its rate to the multiplier floor, then rebuilds the bars from the halved skills at
    /// half fill and saves.
    /// </summary>
    void Die() {
        cash = Math.Round(cash / 2, 2);
        bankBalance = Math.Round(bankBalance / 2, 2);
        if (currentJob != string.Empty) {
            Job j = jobs[jobDictionary[currentJob]];
            if (j.data.schoolReq.majorName != "CriminalJob") {
                totalExp -= j.experience;
                j.experience = 0;
            }
            else {
                crimeExp -= j.experience;
                j.experience = 0;
            }
            j.hourlyRate = j.data.baseRate + j.data.baseRate * multiplier;
            jobs[jobDictionary[currentJob]] = j;
            if (j.data.schoolReq.majorName == string.Empty) {
                ui.UpdateSpecificJob(jobDictionary[j.label]);
            }
            else if (j.data.schoolReq.majorName != "CriminalJob") {
                ui.UpdateSpecificDegreeJob(j.label);
            }
            else {
                ui.UpdateSpecificCriminalJob(j.label);
            }
        }
        // Math.Round rounds halves to even: vitality 7 becomes 4 (3.5) and 5 becomes 2 (2.5).
        vitality = Math.Round(vitality / 2, 0);
        stamina = Math.Round(stamina / 2, 0);
        resilience = Math.Round(resilience / 2, 0);
        charisma = Math.Round(charisma / 2, 0);
        intelligence = Math.Round(intelligence / 2, 0);
        if (vitality < 0) {
            vitality = 0;
        }
        if (stamina < 0) {
            stamina = 0;
        }
        if (resilience < 0) {
            resilience = 0;
        }
        if (charisma < 0) {
            charisma = 0;
        }
        if (intelligence < 0) {
            intelligence = 0;
        }
        // Max values are rebuilt from the halved skills: vitality 4 gives max HP 14 with 7
        // current.
        hp.maxValue = 10 + vitality;
        energy.maxValue = 10 + stamina;
        hunger.maxValue = 50 + resilience * 5;
        hp.currentValue = Math.Round(hp.maxValue / 2, 0);
        energy.currentValue = Math.Round(energy.maxValue / 2, 0);
        hunger.currentValue = Math.Round(hunger.maxValue / 2, 0);

        ui.UpdateBank();
        ui.UpdateCashText();
        ui.UpdateAllStats();
        ui.UpdateSkills();

        ui.Prompt("Oh No!", "You've died! You've lost half of all your money and skill points! Lost all of your current job's experience! Be more careful next time!", "Fine...");
        ui.warningButton.onClick.AddListener(() => ui.CloseWarning());

        Save();

        Dictionary<string, object> fbparams = new Dictionary<string, object>();
        fbparams["died"] = true;
        facebook.LogEvent("Death - Times Died", 1, fbparams);
    }
    
    /// <summary>
    /// Copies live state into playerData before a save. loadStamp is still MinValue only when no
    /// save was loaded, so the first save sets it here.
    /// </summary>
    void UpdatePlayerData() {
        if (loadStamp == DateTime.MinValue) {
            loadStamp = DateTime.UtcNow;
        }
        // Stored as load time plus seconds played rather than the wall clock at save, so the next
        // offline gap is measured from the end of play counted by AddSecond.
        playerData.timeStamp = loadStamp.AddSeconds(sessionSeconds).ToString("o");
        playerData.totalSeconds = totalSeconds;
        // The install time is written once and then carried in the saved flag.
        if (!setInitialInstallDate) {
            playerData.initialInstallTimeStamp = loadStamp.ToString("o");
            setInitialInstallDate = true;
            playerData.setInitialInstallDate = true;
        }
        playerData.totalSessions = totalSessions;

        playerData.foodMult = foodMult;
        playerData.storeMult = storeMult;
        playerData.cash = cash;
        playerData.bankBalance = bankBalance;
        playerData.lifetimeCash = lifetimeCash;
        playerData.cashStorePurchasesTotal = cashStorePurchasesTotal;
        playerData.highestLifeTimeCash = highestLifeTimeCash;
        playerData.multiplier = multiplier;
        playerData.house = house;
        playerData.business = business; // BUSINESS
        playerData.totalExp = totalExp;
        playerData.crimeExp = crimeExp;
        playerData.inventory = inventory;
        playerData.bookProgress = bookProgress;
        playerData.currentJob = currentJob;
        playerData.jobs = jobs;
        playerData.majors = majors;
        playerData.furniture = furniture;
        playerData.hp = hp;
        playerData.energy = energy;
        playerData.hunger = hunger;
        playerData.vitality = vitality;
        playerData.stamina = stamina;
        playerData.resilience = resilience;
        playerData.intelligence = intelligence;
        playerData.charisma = charisma;
        playerData.currentStocks = stockMarket.GetCurrentStockList();
        playerData.musicOn = musicOn;

        playerData.directDepost = directDepost;
        playerData.workTimeReduction = workTimeReducer;

        playerData.hasJob = hasJob;
        playerData.thousandaire = thousandaire;
        playerData.fiveFigures = fiveFigures;
        playerData.sixFigures = sixFigures;
        playerData.millionaire = millionaire;
        playerData.billionaire = billionaire;
        playerData.trillionaire = trillionaire;
        playerData.quadrillionaire = quadrillionaire;
        playerData.quintillionaire = quintillionaire;
        playerData.decillionaire = decillionaire;
        playerData.associates = associates;
        playerData.bachelors = bachelors;
        playerData.masters = masters;
        playerData.doctorate = doctorate;
        playerData.hasBusiness = hasBusiness;
        playerData.boosting = boosting;
        playerData.currentBoostTime = currentBoostTime;
        playerData.dayOneRet = dayOneRet;
        playerData.dayThreeRet = dayThreeRet;
        playerData.daySevenRet = daySevenRet;
    }

    public void Save() {
        UpdatePlayerData();
        save.SavePlayer(playerData);
    }

    // Load flag because this method gets called when Backup restart occurs. Otherwise pass in false.
    private void Load(bool fromBackup) {
        // With no save data, only five fresh stocks are generated and the scene's default values
        // stay.
        if (save.DataExists()) {
            // Backup load
            if (!fromBackup) {
                playerData = save.LoadPlayer();
            }
            else {
                playerData = save.LoadPlayerBackup();
            }
            totalSeconds = playerData.totalSeconds;

            // Time stamp
            DateTime dtStamp;
            // An unparsable timestamp is replaced with now, which makes the offline time zero.
            if (!DateTime.TryParse(playerData.timeStamp, null, System.Globalization.DateTimeStyles.RoundtripKind, out dtStamp)) {
                dtStamp = DateTime.UtcNow;
                playerData.timeStamp = dtStamp.ToString("o");
            }
            loadStamp = DateTime.UtcNow;

            totalSessions = playerData.totalSessions + 1;

            // Session stats
            if (totalSessions == 10) {
                Dictionary<string, object> fbparams = new Dictionary<string, object>();
                fbparams["ten_sessions"] = true;
                facebook.LogEvent("Played 10 Sessions", 1, fbparams);
            }
            if (totalSessions == 25) {
                Dictionary<string, object> fbparams = new Dictionary<string, object>();
                fbparams["twentyfive_sessions"] = true;
                facebook.LogEvent("Played 25 Sessions", 1, fbparams);
            }
            if (totalSessions == 50) {
                Dictionary<string, object> fbparams = new Dictionary<string, object>();
                fbparams["fifty_session"] = true;
                facebook.LogEvent("Played 50 Sessions", 1, fbparams);
            }
            if (totalSessions == 100) {
                Dictionary<string, object> fbparams = new Dictionary<string, object>();
                fbparams["onehundred_session"] = true;
                facebook.LogEvent("Played 100 Sessions", 1, fbparams);
            }

            // RETENTION STATS
            dayOneRet = playerData.dayOneRet;
            dayThreeRet = playerData.dayThreeRet;
            daySevenRet = playerData.daySevenRet;
            setInitialInstallDate = playerData.setInitialInstallDate;
            // Hours since the install stamp; each retention event fires once, at 24, 72 and 168
            // hours.
            if (setInitialInstallDate) {
                DateTime dtInstall = DateTime.MinValue;
                if (!DateTime.TryParse(playerData.initialInstallTimeStamp, null, System.Globalization.DateTimeStyles.RoundtripKind, out dtInstall)) {
                    dtInstall = DateTime.UtcNow;
                    playerData.initialInstallTimeStamp = dtInstall.ToString("o");
                }
                double difference = (DateTime.UtcNow - dtInstall).TotalHours;
                if (!dayOneRet && difference >= 24) {
                    dayOneRet = true;
                    Dictionary<string, object> fbparams = new Dictionary<string, object>();
                    fbparams["day_one_retained"] = true;
                    facebook.LogEvent("Day One Retained", 1, fbparams);
                }
                if (!dayThreeRet && difference >= 72) {
                    dayThreeRet = true;
                    Dictionary<string, object> fbparams = new Dictionary<string, object>();
                    fbparams["day_three_retained"] = true;
                    facebook.LogEvent("Day Three Retained", 1, fbparams);
                }
                if (!daySevenRet && difference >= 168) {
                    daySevenRet = true;
                    Dictionary<string, object> fbparams = new Dictionary<string, object>();
                    fbparams["day_seven_retained"] = true;
                    facebook.LogEvent("Day Seven Retained", 1, fbparams);
                }
            }

            long offlineTime = (long)(DateTime.UtcNow - dtStamp).TotalSeconds;
            // Offline time is capped at 36000 seconds, ten hours.
            offlineTime = offlineTime > 36000 ? 36000 : offlineTime;

            // Steps the UI multiplier buttons until the field matches the saved value, so the
            // buttons' state and the field end up in step.
            while (foodMult != playerData.foodMult) {
                ui.FoodMultButton();
            }
            while (storeMult != playerData.storeMult) {
                ui.StoreMultButton();
            }
            cash = playerData.cash;
            bankBalance = playerData.bankBalance;
            lifetimeCash = playerData.lifetimeCash;
            cashStorePurchasesTotal = playerData.cashStorePurchasesTotal;
            highestLifeTimeCash = playerData.highestLifeTimeCash;
            multiplier = playerData.multiplier;
            if (playerData.directDepost) {
                ui.ToggleDD();
            }
            house.level = playerData.house.level;
            business = playerData.business; // BUSINESS
            bus.combinedEmployeeEffectiveness = bus.GetCombinedEffectiveness();
            inventory = playerData.inventory;
            bookProgress = playerData.bookProgress;
            totalExp = playerData.totalExp;
            crimeExp = playerData.crimeExp;
            currentJob = playerData.currentJob;
            // Saved jobs are matched by label and only runtime values are copied, so catalog data
            // comes from the scene and saved entries with unknown labels are ignored. Majors and
            // furniture below follow the same rule.
            for (int i = 0; i < playerData.jobs.Count; i++) {
                if (jobDictionary.ContainsKey(playerData.jobs[i].label)) {
                    Job j = GetJob(playerData.jobs[i].label);
                    j.hourlyRate = playerData.jobs[i].hourlyRate;
                    j.experience = playerData.jobs[i].experience;
                    j.energyRate = playerData.jobs[i].energyRate;
                    jobs[GetJobIndex(j.label)] = j;
                }
            }
            for (int i = 0; i < playerData.majors.Count; i++) {
                if (majorDictionary.ContainsKey(playerData.majors[i].majorName)) {
                    Major m = GetMajor(playerData.majors[i].majorName);
                    m.credits = playerData.majors[i].credits;
                    majors[GetMajorIndex(m.majorName)] = m;
                }
            }
            for (int i = 0; i < playerData.furniture.Count; i++) {
                if (furnitureDictionary.ContainsKey(playerData.furniture[i].furnitureName)) {
                    Furniture f = GetFurniture(playerData.furniture[i].furnitureName);
                    f.level = playerData.furniture[i].level;
                    f.xPosition = playerData.furniture[i].xPosition;
                    f.currentProgress = playerData.furniture[i].currentProgress;
                    furniture[GetFurnitureIndex(f.furnitureName)] = f;
                }
            }
            hp = playerData.hp;
            energy = playerData.energy;
            hunger = playerData.hunger;
            vitality = playerData.vitality;
            stamina = playerData.stamina;
            resilience = playerData.resilience;
            intelligence = playerData.intelligence;
            charisma = playerData.charisma;

            // ACHIEVEMENT VARS
            hasJob = playerData.hasJob;
            thousandaire = playerData.thousandaire;
            fiveFigures = playerData.fiveFigures;
            sixFigures = playerData.sixFigures;
            millionaire = playerData.millionaire;
            billionaire = playerData.billionaire;
            trillionaire = playerData.trillionaire;
            quadrillionaire = playerData.quadrillionaire;
            quintillionaire = playerData.quintillionaire;
            decillionaire = playerData.decillionaire;
            associates = playerData.associates;
            bachelors = playerData.bachelors;
            masters = playerData.masters;
            doctorate = playerData.doctorate;
            hasBusiness = playerData.hasBusiness;

            // BOOST
            boosting = playerData.boosting;
            currentBoostTime = playerData.currentBoostTime;
            if (boosting) {
                ui.adsButton.interactable = false;
            }

            // Offline earnings are 15% of what would have accrued. Example: one hour gives 120
            // ticks; a balance of 10000 grows by about 10000 * (1.0015^120 - 1) ≈ 1970, so 295.5
            // is credited, and business income is cashPerSec * 3600 * 0.15.
            if (offlineTime > 0) {
                int ticks = Mathf.FloorToInt(offlineTime / 30f);
                double busIncome = (bus.GetCashPerSec() * offlineTime) * 0.15;
                double bankIncome = ((bankBalance * Math.Pow(1.0015, ticks)) - bankBalance) * 0.15;
                AddCash(busIncome);
                business.totalEarned += busIncome; // BUSINESS
                AddBankLoad(bankIncome);
                // AddBankLoad leaves lifetimeCash alone, so the interest is counted here.
                lifetimeCash += bankIncome;
                if (busIncome > 0) {
                    ui.Prompt("Welcome!", "You earned $" + busIncome.MakeString() + " from your business and $" + bankIncome.MakeString() + " from interest while you were gone!", "Great!");
                }
                else if (bankIncome > 0) {
                    ui.Prompt("Welcome!", "You earned $" + bankIncome.MakeString() + " from interest while you were gone!", "Great!");
                }
                ui.warningButton.onClick.AddListener(() => ui.CloseWarning());
            }

            // Saved stocks are restored when there are any; otherwise five new ones are generated.
            if (playerData.currentStocks.Count > 0) {
                stockMarket.Initialize(playerData.currentStocks);
            }
            else {
                stockMarket.GenerateNewStocks(5);
            }

            // nextJob depends on currentJob and the job list, so it is computed after both are
            // loaded.
            nextJob = GetNextJob();

            musicOn = playerData.musicOn;
            if (!musicOn) {
                ui.ToggleMusic();
            }
            workTimeReducer = playerData.workTimeReduction;
        }
        else {
            stockMarket.GenerateNewStocks(5);
        }
    }

    public void SaveButton() {
        Save();
        ui.Message("Game saved!", 1);
    }

    public void SaveAndQuitButton() {
        ui.Prompt("Warning!", "Are you sure you want to save your progress and quit the application?", "Confirm");
        ui.warningButton.onClick.AddListener(() => SaveAndQuit());
    }

    public void ResetDataButton() {
        ui.Prompt("Warning!", "This will delete ALL of you save data (including in-app purchases) and exit the application. Are you absolutely sure this is what you want?", "Confirm");
        ui.warningButton.onClick.AddListener(() => ResetData());
    }

    void SaveAndQuit() {
        Save();
        Application.Quit();
    }

    public void ResetData() {
        save.DeleteData();
        Application.Quit();
    }

    /// <summary>
    /// Formats days, hours, minutes and seconds as two digits each: 90061 seconds gives
    /// 01:01:01:01.
    /// </summary>
    public string GetPlayTimeString() {
        TimeSpan span = TimeSpan.FromSeconds(totalSeconds);

        return String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}",
        span.Days, span.Hours, span.Minutes, span.Seconds);
    }

    /// <summary>
    /// Pack size grows with non-purchased lifetime earnings: tier 1 with lifetimeCash 250000 and no
    /// purchases gives 25000 * (1 + 2) = 75000. Unknown tiers give 0.
    /// </summary>
    public double GetCurrentPurchaseCashAmount(int tier) {
        if (tier == 1) {
            return tier1BaseCash * (1 + ((lifetimeCash - cashStorePurchasesTotal) / 125000));
        }
        else if (tier == 2) {
            return tier2BaseCash * (1 + ((lifetimeCash - cashStorePurchasesTotal) / 125000));
        }
        else if (tier == 3) {
            return tier3BaseCash * (1 + ((lifetimeCash - cashStorePurchasesTotal) / 125000));
        }
        else if (tier == 4) {
            return tier4BaseCash * (1 + ((lifetimeCash - cashStorePurchasesTotal) / 125000));
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Thanks the player and logs the event before crediting; mult3 and mult4 grant 5 and 10.
    /// Unknown ids are only logged to the console.
    /// </summary>
    public void PurchaseProduct(Product product) {
        if (product != null) {
            Dictionary<string, object> fbparams = new Dictionary<string, object>();
            fbparams["product_id"] = product.definition.id;
            fbparams["amount"] = product.metadata.localizedPriceString + " " + product.metadata.isoCurrencyCode;
            facebook.LogEvent("In App Purchase", 1, fbparams);
            ui.Message("Thank you for your purchase!", 1);
            switch (product.definition.id) {
                case "cashtier1":
                    AddCashFromPurchase(GetCurrentPurchaseCashAmount(1));
                    break;
                case "cashtier2":
                    AddCashFromPurchase(GetCurrentPurchaseCashAmount(2));
                    break;
                case "cashtier3":
                    AddCashFromPurchase(GetCurrentPurchaseCashAmount(3));
                    break;
                case "cashtier4":
                    AddCashFromPurchase(GetCurrentPurchaseCashAmount(4));
                    break;
                case "mult1":
                    PurchaseMultiplier(1);
                    break;
                case "mult2":
                    PurchaseMultiplier(2);
                    break;
                case "mult3":
                    PurchaseMultiplier(5);
                    break;
                case "mult4":
                    PurchaseMultiplier(10);
                    break;
                default:
                    Debug.Log(string.Format("Unrecognized productId \"{0}\"", product.definition.id));
                    break;
            }
        }
    }

    /// <summary>
    /// Adds to the multiplier and resets every job's rate to baseRate * (1 + multiplier), which
    /// replaces raises earned through work, then redraws jobs and business info and saves.
    /// </summary>
    void PurchaseMultiplier(double mult) {
        multiplier += mult;
        for (int i = 0; i < jobs.Count; i++) {
            Job j = jobs[i];
            j.hourlyRate = j.data.baseRate + j.data.baseRate * multiplier;
            jobs[GetJobIndex(j.label)] = j;
        }
        bus.RefreshBusinessInfo();
        ui.UpdateCurrentMultText();
        ui.UpdateAllJobs();
        if (currentJob != string.Empty) {
            Job j = GetJob(currentJob);
            if (j.data.schoolReq.majorName != string.Empty) {
                if (j.data.schoolReq.majorName != "CriminalJob") {
                    ui.UpdateSpecificDegreeJob(currentJob);
                }
                else {
                    ui.UpdateSpecificCriminalJob(currentJob);
                }
            }
            else {
                ui.UpdateSpecificJob(GetJobIndex(currentJob));
            }
        }
        ui.Message("Your multiplier has increased by\n" + mult.ToString("n2") + "!", 2);
        Save();
    }

    /// <summary>
    /// Square-root scaling of lifetime earnings: 1e13 gives 300 and 1e11 gives 300 * 0.1 = 30,
    /// rounded to cents.
    /// </summary>
    public double GetMultiplier() {
        double mult = 300 * Math.Sqrt(lifetimeCash / 10000000000000);
        mult = Math.Round(mult, 2);
        if (mult < 0) {
            return 0;
        }
        else {
            return mult;
        }
    }
    
    /// <summary>
    /// Power curve over lifetimeCash: 1e34 gives 10000^1.05 ≈ 15849, minus 1766, about 14083.
    /// Results below zero are clamped to 0.
    /// </summary>
    public long CalculateLifeScore() {
        long score = (long)Math.Round((Math.Pow(Math.Pow((lifetimeCash / 1e34), 0.0275) * 10000, 1.05)) - 1766);
        if (score < 0) {
            return 0;
        }
        else {
            return score;
        }
    }

    /// <summary>
    /// The bonus must be computed before the clear, because GetMultiplier reads the lifetimeCash
    /// that the clear zeroes.
    /// </summary>
    public void ResetLife() {
        multiplier += GetMultiplier();
        ClearAllProgressBesidesMultiplier();
        ui.UpdateMultiplierText();
        ui.Message("Life reset! Good luck!", 1);
        ui.warningBox.SetActive(false);

        Dictionary<string, object> fbparams = new Dictionary<string, object>();
        fbparams["reset_life"] = true;
        facebook.LogEvent("Reincarnation - Times Reincarnated", 1, fbparams);
    }

    /// <summary>
    /// Zeroes money, exp, inventory, skills, business and stocks while keeping multiplier and the
    /// lifetime peak. Jobs get the new rate floor, majors lose their credits, furniture returns to
    /// baseLevel, and the bars go back to 10, 10 and 50.
    /// </summary>
    void ClearAllProgressBesidesMultiplier() {
        cash = 0;
        bankBalance = 0;
        lifetimeCash = 0;
        cashStorePurchasesTotal = 0;
        house.level = 0;

        // BUSINESS
        business.exp = 0;
        business.employees.Clear();
        business.BPLevel = 0;
        business.level = 0;
        business.totalBP = 0;
        business.totalEarned = 0;
        business.totalSpent = 0;
        bus.ResetInitialize();

        totalExp = 0;
        crimeExp = 0;
        inventory = new SerializableDictionary<string, SerializableDictionary<string, double>>();
        bookProgress = new SerializableDictionary<string, int>();
        currentJob = string.Empty;
        for (int i = 0; i < jobs.Count; i++) {
            Job j = jobs[i];
            j.hourlyRate = j.data.baseRate + j.data.baseRate * multiplier;
            j.experience = 0;
            jobs[GetJobIndex(j.label)] = j;
        }
        for (int i = 0; i < majors.Count; i++) {
            Major m = majors[i];
            m.credits = 0;
            majors[GetMajorIndex(m.majorName)] = m;
        }
        for (int i = 0; i < furniture.Count; i++) {
            Furniture f = furniture[i];
            f.level = f.data.baseLevel;
            f.xPosition = 0;
            f.currentProgress = 0;
            furniture[GetFurnitureIndex(f.furnitureName)] = f;
        }
        // Stocks
        stockMarket.ResetStocks();
        hp.currentValue = 10;
        hp.maxValue = 10;
        energy.currentValue = 10;
        energy.maxValue = 10;
        hunger.currentValue = 50;
        hunger.maxValue = 50;
        vitality = 0;
        stamina = 0;
        resilience = 0;
        intelligence = 0;
        charisma = 0;
        workTimeReducer = 0;

        ui.ResetInitialize();
        // After the UI reset, only the Bed and Refrigerator stay marked as present in the scene.
        for (int i = 0; i < furniture.Count; i++) {
            Furniture f = furniture[i];
            if (f.furnitureName != "Bed" && f.furnitureName != "Refrigerator") {
                f.data.presentInScene = false;
            }
            furniture[GetFurnitureIndex(f.furnitureName)] = f;
        }

        Save();
    }

    /// <summary>
    /// Starts a 300-call boost that pays 1.5 times for work and redraws the current job and
    /// business info; during an active boost it only resets the timer.
    /// </summary>
    public void CashBoost() {
        if (!boosting) {
            boosting = true;
            ui.adsButton.interactable = false;
            if (currentJob != string.Empty) {
                Job j = GetJob(currentJob);
                if (j.data.schoolReq.majorName != string.Empty) {
                    if (j.data.schoolReq.majorName != "CriminalJob") {
                        ui.UpdateSpecificDegreeJob(currentJob);
                    }
                    else {
                        ui.UpdateSpecificCriminalJob(currentJob);
                    }
                }
                else {
                    ui.UpdateSpecificJob(GetJobIndex(currentJob));
                }
            }
            bus.RefreshBusinessInfo();
        }
        else {
            currentBoostTime = 0;
        }
        ui.Message("Thank you for your support!\nEnjoy!", 2);
        Dictionary<string, object> fbparams = new Dictionary<string, object>();
        fbparams["claimed"] = true;
        facebook.LogEvent("Cash Boost Claimed", 1, fbparams);
    }

    /// <summary>
    /// Shows the rewarded video only if it is ready, with HandleShowResult receiving the outcome;
    /// the request event is logged either way.
    /// </summary>
    public void ShowRewardAd() {
        if (Advertisement.IsReady("rewardedVideo")) {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }

        Dictionary<string, object> fbparams = new Dictionary<string, object>();
        fbparams["ad_requested"] = true;
        facebook.LogEvent("Rewarded Ad Requested", 1, fbparams);
    }

    /// <summary>
    /// Only a finished view grants the boost; skipped and failed views just show a message.
    /// </summary>
    public void HandleShowResult(ShowResult result) {
        switch (result) {
            case ShowResult.Finished:
                CashBoost();
                Dictionary<string, object> fbparams = new Dictionary<string, object>();
                fbparams["ad_viewed"] = true;
                facebook.LogEvent("Rewarded Ad Viewed", 1, fbparams);
                break;
            case ShowResult.Skipped:
                ui.Message("You skipped the ad.", 1);
                break;
            case ShowResult.Failed:
                ui.Message("Ad failed. Please try again.", 1);
                break;
        }
    }
}
