/*
 * Draws the game's state on screen and sends taps back to Master: Master holds the numbers, and
 * each Update or Show method reads them and rewrites one text, bar or listing. Initialize builds
 * every listing from Master's lists as named copies of one entry template. The per-entry updaters
 * then look entries up by the same index or name, so Initialize must run once Master's data is in
 * place, and UnloadInitialize must run before it is called again. Timed actions run on the
 * progress bar, which keeps the input blocker up until the bar fills and then calls the matching
 * Complete method on Master.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LifeSim;
using SystemExtensions;

public class UIHandler : MonoBehaviour
{
    public Master master;

    //prompt and message
    public GameObject warningBox, cheaterPanel;
    public Text warningTitle, warningBody, warningButtonText;
    public Button warningButton, adsButton;
    public Image messageBox;
    public Text messageText;

    //stats and settings
    public Text cashText, hpText, energyText, hungerText;
    public Image hpBar, energyBar, hungerBar;
    public Text vitalityText, staminaText, resilienceText, intelligenceText, charismaText;
    public Text bankBalanceText, directDepositText, musicText, foodMultText, storeMultText;
    public InputField bankInput;
    public AudioSource music;

    //job and progress
    public JobEntry currentJobEntry;
    public GameObject jobAlert, inputBlocker;
    public Image progressBar;

    //house
    public Text expandCostText, houseSpaceText;
    public RectTransform houseRect;

    //panels
    public GameObject cashShopPanel, statsPanel;
    public Text[] iapCashTexts;
    public Text playTimeText, multiplierText, lifeScoreText, currentMultText;
    public bool cashShopOpen, statsPanelOpen;

    //listings
    public JobEntry entryTemplate;
    public Transform jobList, degreeJobList, criminalJobList, storeList, foodList, bookList, luxuryList, majorList, furnitureList, applicantList, employeeList;

    //particles
    public ParticleKill cashParticle, schoolParticle, fireworks;

    /// <summary>
    /// Keyed by index into master.jobs, and only for jobs with no major, so the keys can skip
    /// numbers.
    /// </summary>
    private Dictionary<int, JobEntry> jobEntries = new Dictionary<int, JobEntry>();
    /// <summary>
    /// Degree and criminal entries are keyed by job label, since those jobs are looked up in Master
    /// by name.
    /// </summary>
    private Dictionary<string, JobEntry> degreeJobEntries = new Dictionary<string, JobEntry>();
    private Dictionary<string, JobEntry> criminalJobEntries = new Dictionary<string, JobEntry>();
    /// <summary>
    /// Maps an item type name such as "Food" to a map from item label to its entry.
    /// </summary>
    private Dictionary<string, Dictionary<string, JobEntry>> inventoryEntries = new Dictionary<string, Dictionary<string, JobEntry>>();
    private List<JobEntry> storeEntries = new List<JobEntry>();
    private List<JobEntry> majorEntries = new List<JobEntry>();
    private List<JobEntry> furnitureEntries = new List<JobEntry>();
    private List<JobEntry> applicantEntries = new List<JobEntry>();
    private List<JobEntry> employeeEntries = new List<JobEntry>();
    /// <summary>
    /// Particle copies are kept in the order made, and the oldest is removed first.
    /// </summary>
    private List<GameObject> cashParticles = new List<GameObject>();
    private List<GameObject> schoolParticles = new List<GameObject>();
    /// <summary>
    /// Set by RunProgress and read by Progress when the bar fills.
    /// </summary>
    private string progressAction;
    private float progressStep;

    private void Awake()
    {
        // Master starts both multipliers at 1x; Load cycles them to the saved ones through the buttons.
        foodMultText.text = "1x";
        storeMultText.text = "1x";
    }

    public void Initialize()
    {
        for (int i = 0; i < master.jobs.Count; i++)
        {
            // Only jobs with no major go in the general list; degree and criminal jobs come from
            // Master's sorted collections below.
            if (master.jobs[i].data.schoolReq.majorName == string.Empty)
            {
                jobEntries[i] = NewEntry(jobList, master.jobs[i].label);
                UpdateSpecificJob(i);
            }
        }
        // degreeJobDictionary holds one list per subject, and all of them share one listing keyed
        // by label.
        foreach (List<Job> subjectJobs in master.degreeJobDictionary.Values)
        {
            foreach (Job job in subjectJobs)
            {
                degreeJobEntries[job.label] = NewEntry(degreeJobList, job.label);
                UpdateSpecificDegreeJob(job.label);
            }
        }
        foreach (Job job in master.criminalJobs)
        {
            criminalJobEntries[job.label] = NewEntry(criminalJobList, job.label);
            UpdateSpecificCriminalJob(job.label);
        }
        for (int i = 0; i < master.items.Count; i++)
        {
            storeEntries.Add(NewEntry(storeList, master.items[i].label));
            UpdateSpecificStoreListing(i);
        }
        UpdateInventory("Food");
        UpdateInventory("Book");
        UpdateInventory("Luxury");
        for (int i = 0; i < master.majors.Count; i++)
        {
            majorEntries.Add(NewEntry(majorList, master.majors[i].majorName));
            UpdateSpecificMajor(i);
        }
        for (int i = 0; i < master.furniture.Count; i++)
        {
            furnitureEntries.Add(NewEntry(furnitureList, master.furniture[i].furnitureName));
            UpdateSpecificFurniture(i);
        }
        // Hired employees are listed here; applicants appear only when RefreshApplicants is
        // called.
        RefreshEmployees(master.business.employees);

        // An empty currentJob means the player has no job.
        if (master.currentJob != string.Empty)
        {
            ShowJob(currentJobEntry, master.GetJob(master.currentJob));
        }
        else
        {
            currentJobEntry.jobName.text = "Unemployed";
            currentJobEntry.jobRate.text = string.Empty;
        }
        UpdateCashText();
        UpdateAllStats();
        UpdateSkills();
        UpdateBankNoClear();
        UpdateCurrentMultText();
        UpdateMultiplierText();
        UpdatePlayTimeText();
        UpdateExpandCost();
        UpdateHouseRect();
        ShowDirectDeposit();
        ShowMusic();
    }

    /// <summary>
    /// Removes every listing Initialize builds, so that it can build them again.
    /// </summary>
    public void UnloadInitialize()
    {
        // ClearEntries empties the list it is given, so copies of the dictionaries' values are
        // passed, and the dictionaries are cleared afterwards.
        ClearEntries(new List<JobEntry>(jobEntries.Values));
        ClearEntries(new List<JobEntry>(degreeJobEntries.Values));
        ClearEntries(new List<JobEntry>(criminalJobEntries.Values));
        foreach (Dictionary<string, JobEntry> typeEntries in inventoryEntries.Values)
        {
            ClearEntries(new List<JobEntry>(typeEntries.Values));
        }
        jobEntries.Clear();
        degreeJobEntries.Clear();
        criminalJobEntries.Clear();
        inventoryEntries.Clear();
        ClearEntries(storeEntries);
        ClearEntries(majorEntries);
        ClearEntries(furnitureEntries);
        ClearEntries(employeeEntries);
    }

    public void ResetInitialize()
    {
        // The store multiplier is reset before the rebuild, so the new store listings are priced
        // with it.
        storeMultText.text = master.ResetStoreMult();
        jobAlert.SetActive(false);
        UnloadInitialize();
        Initialize();
    }

    private JobEntry NewEntry(Transform list, string entryName)
    {
        // The copy goes into the given list, is renamed to the entry's name so that Find and the
        // change report can address it, and is switched on, since the template may be hidden.
        JobEntry entry = Instantiate(entryTemplate, list);
        entry.name = entryName;
        entry.gameObject.SetActive(true);
        return entry;
    }

    private void ClearEntries(List<JobEntry> entries)
    {
        foreach (JobEntry entry in entries)
        {
            Destroy(entry.gameObject);
        }
        entries.Clear();
    }

    //prompt and message
    public void Prompt(string title, string body, string buttonText)
    {
        warningTitle.text = title;
        warningBody.text = body;
        warningButtonText.text = buttonText;
        // Callers add the button's listeners after this.
        warningButton.onClick.RemoveAllListeners();
        warningBox.SetActive(true);
    }

    public void CloseWarning()
    {
        warningBox.SetActive(false);
    }

    public void Message(string text, int lines)
    {
        messageText.text = text;
        // The box height grows by 40 per line from a base of 30: one line gives 70.
        messageBox.rectTransform.sizeDelta = new Vector2(messageBox.rectTransform.sizeDelta.x, 30 + lines * 40);
        messageBox.gameObject.SetActive(true);
        // Cancelling first lets a new message restart the three-second timer, so an earlier
        // message's timer cannot hide it early.
        CancelInvoke("HideMessage");
        Invoke("HideMessage", 3);
    }

    private void HideMessage()
    {
        messageBox.gameObject.SetActive(false);
    }

    //jobs
    private void ShowJob(JobEntry entry, Job job)
    {
        // Boosting changes only the rate shown: a $20/hr job shows "$30.00/hr".
        double rate = master.boosting ? job.hourlyRate * 1.5 : job.hourlyRate;
        entry.jobName.text = job.label;
        entry.jobRate.text = "$" + rate.MakeString() + "/hr\nExp: " + job.experience;
    }

    private void ShowJobEntry(JobEntry entry, Job job)
    {
        ShowJob(entry, job);
        // This keeps the current-job panel in step when its listing is redrawn.
        if (job.label == master.currentJob)
        {
            ShowJob(currentJobEntry, job);
        }
    }

    public void UpdateSpecificJob(int index)
    {
        ShowJobEntry(jobEntries[index], master.jobs[index]);
    }

    public void UpdateSpecificDegreeJob(string jobName)
    {
        ShowJobEntry(degreeJobEntries[jobName], master.GetJob(jobName));
    }

    public void UpdateSpecificCriminalJob(string jobName)
    {
        ShowJobEntry(criminalJobEntries[jobName], master.GetJob(jobName));
    }

    /// <summary>
    /// Every job listing is redrawn from Master's current job values.
    /// </summary>
    public void UpdateAllJobs()
    {
        foreach (int index in jobEntries.Keys)
        {
            UpdateSpecificJob(index);
        }
        foreach (string jobName in degreeJobEntries.Keys)
        {
            UpdateSpecificDegreeJob(jobName);
        }
        foreach (string jobName in criminalJobEntries.Keys)
        {
            UpdateSpecificCriminalJob(jobName);
        }
    }

    /// <summary>
    /// The newly taken job is shown in the current-job panel, and the job alert is hidden.
    /// </summary>
    public void GetJob(int index)
    {
        ShowJob(currentJobEntry, master.jobs[index]);
        jobAlert.SetActive(false);
    }

    public void GetDegreeJob(string jobName)
    {
        ShowJob(currentJobEntry, master.GetJob(jobName));
        jobAlert.SetActive(false);
    }

    public void GetCriminalJob(string jobName)
    {
        ShowJob(currentJobEntry, master.GetJob(jobName));
        jobAlert.SetActive(false);
    }

    public void JobAlert()
    {
        jobAlert.SetActive(true);
    }

    //progress bar
    public void Work()
    {
        // The car cuts the work time by workTimeReducer percent.
        RunProgress("Work", 0.02f * 100 / (100 - master.workTimeReducer));
    }

    public void StartProgress(string action)
    {
        // The action name has an effect only if it matches a case in Progress; any other name just
        // fills the bar and unblocks input.
        RunProgress(action, 0.02f);
    }

    public void AttendClass()
    {
        RunProgress("Class", 0.02f);
    }

    /// <summary>
    /// The bar gains step every 0.02 seconds, so a step of 0.02 fills it in about 50 ticks, or one
    /// second; with workTimeReducer at 20, Work's step is 0.025, and the bar fills in about 40
    /// ticks.
    /// </summary>
    private void RunProgress(string action, float step)
    {
        progressAction = action;
        progressStep = step;
        progressBar.fillAmount = 0;
        // The blocker stays up until Progress finishes the bar.
        BlockInput();
        InvokeRepeating("Progress", 0.02f, 0.02f);
    }

    private void Progress()
    {
        // fillAmount is clamped at 1, so the last increase lands on 1, and the following tick
        // finishes the action.
        if (progressBar.fillAmount < 1)
        {
            progressBar.fillAmount += progressStep;
            return;
        }
        // Stopped before the Master call, so a fault there leaves no bar running.
        CancelInvoke("Progress");
        progressBar.fillAmount = 0;
        UnblockInput();
        switch (progressAction)
        {
            case "Work":
                master.CompleteWork();
                cashParticles.Add(NewParticle(cashParticle));
                break;
            case "Sleep":
                master.CompleteSleep();
                break;
            case "Eat":
                master.CompleteEat();
                break;
            case "Read":
                master.CompleteRead();
                break;
            case "Exercise":
                master.CompleteExercise();
                break;
            case "Class":
                master.CompleteClass();
                break;
        }
    }

    public void BlockInput()
    {
        inputBlocker.SetActive(true);
    }

    public void UnblockInput()
    {
        inputBlocker.SetActive(false);
    }

    //stats
    public void UpdateCashText()
    {
        cashText.text = "$" + master.cash.MakeString();
    }

    private void ShowStat(Text text, Image bar, Stat stat)
    {
        // For example, "50/100" is shown with the bar half full.
        text.text = stat.currentValue + "/" + stat.maxValue;
        bar.fillAmount = (float)(stat.currentValue / stat.maxValue);
    }

    public void UpdateHP()
    {
        ShowStat(hpText, hpBar, master.hp);
    }

    public void UpdateEnergy()
    {
        ShowStat(energyText, energyBar, master.energy);
    }

    public void UpdateHunger()
    {
        ShowStat(hungerText, hungerBar, master.hunger);
    }

    public void UpdateAllStats()
    {
        UpdateHP();
        UpdateEnergy();
        UpdateHunger();
    }

    public void UpdateSkills()
    {
        vitalityText.text = "Vitality: " + master.vitality;
        staminaText.text = "Stamina: " + master.stamina;
        resilienceText.text = "Resilience: " + master.resilience;
        intelligenceText.text = "Intelligence: " + master.intelligence;
        charismaText.text = "Charisma: " + master.charisma;
    }

    //bank and settings
    public void UpdateBank()
    {
        // UpdateBank also empties the amount field, while Initialize uses UpdateBankNoClear and
        // leaves the field alone.
        UpdateBankNoClear();
        bankInput.text = string.Empty;
    }

    public void UpdateBankNoClear()
    {
        bankBalanceText.text = "$" + master.bankBalance.MakeString();
    }

    public string GetBankInputAmount()
    {
        // The raw text is returned, and the caller parses it.
        return bankInput.text;
    }

    public void ToggleDD()
    {
        master.directDepost = !master.directDepost;
        ShowDirectDeposit();
    }

    private void ShowDirectDeposit()
    {
        directDepositText.text = master.directDepost ? "Direct Deposit: On" : "Direct Deposit: Off";
    }

    public void ToggleMusic()
    {
        music.mute = !music.mute;
        // After each toggle, musicOn mirrors the source's mute state.
        master.musicOn = !music.mute;
        ShowMusic();
    }

    private void ShowMusic()
    {
        musicText.text = master.musicOn ? "Music: On" : "Music: Off";
    }

    public void FoodMultButton()
    {
        foodMultText.text = master.CycleFoodMult();
    }

    //store and inventory
    public void StoreMultButton()
    {
        storeMultText.text = master.CycleStoreMult();
        // Prices depend on the store multiplier, so every store listing is redrawn.
        for (int i = 0; i < storeEntries.Count; i++)
        {
            UpdateSpecificStoreListing(i);
        }
    }

    public void UpdateSpecificStoreListing(int index)
    {
        Item item = master.items[index];
        // A luxury item is bought one at a time, whatever the multiplier.
        double price = item.data.type == ItemType.Luxury ? item.data.price : master.GetItemPrice(item);
        storeEntries[index].jobName.text = item.label;
        // The ItemType name, such as "Food", is the same type string that keys the inventory
        // listings.
        storeEntries[index].jobRate.text = "$" + price.MakeString() + "\nOwned: " + master.AmountOwned(item.label, item.data.type.ToString());
    }

    public void UpdateInventory(string type)
    {
        // Any type other than "Food" or "Book" goes to the luxury list.
        Transform list = type == "Food" ? foodList : type == "Book" ? bookList : luxuryList;
        if (inventoryEntries.ContainsKey(type))
        {
            // The old listing for the type is destroyed whole and rebuilt from Master's current
            // inventory.
            ClearEntries(new List<JobEntry>(inventoryEntries[type].Values));
        }
        inventoryEntries[type] = new Dictionary<string, JobEntry>();
        Item[] owned = master.GetAllInventoryItemsOfType(type);
        // A null result leaves the type with an empty map, so inventoryEntries still holds the
        // type.
        if (owned == null)
        {
            return;
        }
        foreach (Item item in owned)
        {
            inventoryEntries[type][item.label] = NewEntry(list, item.label);
            UpdateSpecificInventoryItem(type, item.label);
        }
    }

    public void UpdateSpecificInventoryItem(string type, string itemName)
    {
        // This throws KeyNotFoundException for an item that got no entry in the last
        // UpdateInventory of its type.
        JobEntry entry = inventoryEntries[type][itemName];
        entry.jobName.text = itemName;
        entry.jobRate.text = "x" + master.AmountOwned(itemName, type);
        if (type == "Book")
        {
            entry.jobRate.text += "\nProgress: " + master.GetBookProgress(itemName) + "/" + master.GetItem(itemName).data.completeProgress;
        }
    }

    //school
    public void UpdateSpecificMajor(int index)
    {
        string majorName = master.majors[index].majorName;
        majorEntries[index].jobName.text = majorName + " (" + master.GetMajorLevel(majorName) + ")";
        majorEntries[index].jobRate.text = "Credits: " + master.majors[index].credits + "\nClass: $" + master.GetCostOfClass(majorName).MakeString()
            + ", " + master.GetEnergyCostOfClass(majorName) + " energy";
    }

    //home
    public void UpdateSpecificFurniture(int index)
    {
        Furniture f = master.furniture[index];
        bool owned = f.level > -1;
        // Level 0 shows as "Lv. 1", and -1 shows as not owned.
        furnitureEntries[index].jobName.text = f.furnitureName + (owned ? " (Lv. " + (f.level + 1) + ")" : " (not owned)");
        furnitureEntries[index].jobRate.text = "Upgrade: $" + master.GetFurnitureUpgradeCost(f.furnitureName).MakeString() + "\nSpace: " + f.data.spaceRequirement;
        if (owned)
        {
            // Furniture is a struct, so the flag is set on a copy and written back into Master's
            // list.
            f.data.presentInScene = true;
            master.furniture[index] = f;
        }
        // The gems work from these flags, which nothing else sets.
        switch (f.furnitureName)
        {
            case "Vitality Gem":
                master.hasHPGem = owned;
                break;
            case "Stamina Gem":
                master.hasStamGem = owned;
                break;
            case "Resilience Gem":
                master.hasResGem = owned;
                break;
            case "Int. Gem":
                master.hasIntGem = owned;
                break;
            case "Charisma Gem":
                master.hasChaGem = owned;
                break;
        }
        // Ownership changes the space taken, so the house space text is redrawn too.
        ShowHouseSpace();
    }

    public float GetHouseSize()
    {
        // The size is 10 plus 5 per house level: level 2 gives 20.
        return 10 + master.house.level * 5;
    }

    public void UpdateExpandCost()
    {
        expandCostText.text = "Expand: $" + master.GetHouseUpgradeCost().MakeString();
    }

    public void UpdateHouseRect()
    {
        // The width is 50 per unit of size: a size of 20 gives 1000.
        houseRect.sizeDelta = new Vector2(GetHouseSize() * 50, houseRect.sizeDelta.y);
        ShowHouseSpace();
    }

    private void ShowHouseSpace()
    {
        houseSpaceText.text = "Space: " + master.GetHouseSpaceTaken() + "/" + GetHouseSize();
    }

    //cash shop and stats
    public void UpdateIAPCashTexts()
    {
        for (int i = 0; i < iapCashTexts.Length; i++)
        {
            // Purchase tiers are numbered from 1, so text i shows tier i + 1.
            iapCashTexts[i].text = "$" + master.GetCurrentPurchaseCashAmount(i + 1).MakeString();
        }
    }

    public void UpdateMultiplierText()
    {
        multiplierText.text = "+" + master.GetMultiplier().ToString("n2");
        lifeScoreText.text = master.CalculateLifeScore().ToString("n0");
    }

    public void UpdateCurrentMultText()
    {
        currentMultText.text = master.multiplier.ToString("n2");
    }

    public void UpdatePlayTimeText()
    {
        playTimeText.text = master.GetPlayTimeString();
    }

    public void OpenCashShop(bool open)
    {
        cashShopOpen = open;
        cashShopPanel.SetActive(open);
        // The amounts are refreshed only when the panel opens.
        if (open)
        {
            UpdateIAPCashTexts();
        }
    }

    public void OpenStats(bool open)
    {
        statsPanelOpen = open;
        statsPanel.SetActive(open);
        if (open)
        {
            UpdatePlayTimeText();
            UpdateMultiplierText();
            UpdateCurrentMultText();
        }
    }

    //business
    public void RefreshApplicants(List<Employee> applicants)
    {
        ShowEmployees(applicantEntries, applicantList, applicants, false);
    }

    public void RefreshEmployees(List<Employee> employees)
    {
        ShowEmployees(employeeEntries, employeeList, employees, true);
    }

    private void ShowEmployees(List<JobEntry> entries, Transform list, List<Employee> employees, bool hired)
    {
        // The old entries are destroyed before the listing is rebuilt from the given employees.
        ClearEntries(entries);
        foreach (Employee employee in employees)
        {
            JobEntry entry = NewEntry(list, employee.employeeName);
            entry.jobName.text = employee.employeeName;
            // Hired staff show their severance, and applicants show their cost.
            entry.jobRate.text = "Effectiveness: " + employee.effectiveness.ToString("n2")
                + (hired ? "\nSeverance: $" + employee.severance.MakeString() : "\nCost: $" + employee.cost.MakeString());
            entries.Add(entry);
        }
    }

    //particles
    public void Fireworks()
    {
        // Off and on again, so that its timer starts afresh.
        fireworks.gameObject.SetActive(false);
        fireworks.gameObject.SetActive(true);
    }

    public void PushSchoolParticle()
    {
        schoolParticles.Add(NewParticle(schoolParticle));
    }

    private GameObject NewParticle(ParticleKill template)
    {
        // The copy is placed beside the template, under the same parent.
        ParticleKill particle = Instantiate(template, template.transform.parent);
        // ParticleKill tells the copies apart by name.
        particle.name = template.name;
        particle.gameObject.SetActive(true);
        return particle.gameObject;
    }

    public void PopCashParticle()
    {
        PopParticle(cashParticles);
    }

    public void PopSchoolParticle()
    {
        PopParticle(schoolParticles);
    }

    private void PopParticle(List<GameObject> particles)
    {
        // The oldest copy is removed first, and an empty list throws.
        Destroy(particles[0]);
        particles.RemoveAt(0);
    }
}
