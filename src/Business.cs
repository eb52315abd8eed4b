/*
 * Runs the player's business. A one-second clock pays cached cash per second, adds random
 * applicants and ticks the master clock, while button handlers spend cash and business points to
 * grow the business, raise BP output, and hire or fire staff. Shared state lives in
 * master.business. The cached cashPerSec and combinedEmployeeEffectiveness must be recomputed,
 * effectiveness first and then RefreshBusinessInfo, whenever level, staff or stats change.
 * Initialize starts the clock; ResetInitialize only rebuilds state and UI.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LifeSim;
using SystemExtensions;

public class Business : MonoBehaviour
{
    public Master master;

    //objects
    public GameObject businessBlocker;
    public JobEntry businessInfo;

    //images and buttons
    public Button businessStatsButton;
    public Image progressBar;
    public Text businessUpText, BPUpText, businessStatsText;

    //business variables
    public double businessBaseCost, businessPointsBaseCost, businessMultiplier, BPCostMult, BPMult;
    public double combinedEmployeeEffectiveness;
    /// <summary>
    /// Seconds since the last applicant roll; reset to 0 whenever a roll fires, even when no
    /// applicant is added.
    /// </summary>
    private int secondsSinceEmployee;
    /// <summary>
    /// Cached result of GetCashPerSec that SecondClock pays out; it changes only when
    /// RefreshBusinessInfo or ResetInitialize recomputes it.
    /// </summary>
    private double cashPerSec;
    /// <summary>
    /// Pending applicants live only on this component, not in master.business; ResetInitialize
    /// clears them.
    /// </summary>
    private List<Employee> applicants = new List<Employee>();

    public void Initialize()
    {
        if (master.business.level > 0) //if you have a business
        {
            businessBlocker.SetActive(false);
            businessStatsButton.interactable = true;
            // Computed before RefreshBusinessInfo because GetCashPerSec reads this cached sum.
            combinedEmployeeEffectiveness = GetCombinedEffectiveness();
            RefreshBusinessInfo();
            RefreshAllButtons();
        }
        // Runs SecondClock after one second, then every second, whatever the level, so
        // master.AddSecond always ticks.
        InvokeRepeating("SecondClock", 1, 1);
    }

    public void ResetInitialize()
    {
        businessBlocker.SetActive(true);
        // RefreshBusinessInfo below recomputes cashPerSec again after the effectiveness sum is
        // updated.
        cashPerSec = GetCashPerSec();
        combinedEmployeeEffectiveness = GetCombinedEffectiveness();
        applicants.Clear();
        master.ui.RefreshApplicants(applicants);
        master.ui.RefreshEmployees(master.business.employees);
        RefreshBusinessInfo();
        RefreshAllButtons();
    }

    private void SecondClock()
    {
        //all this happens once per second
        if (master.business.level > 0) //if you have a business
        {
            // Pays the cached rate, while the stats line below recomputes the rate live.
            master.AddCash(cashPerSec); //get money
            businessStatsText.text = GetStatsString(); //update stats string
            master.business.totalEarned += cashPerSec;
            secondsSinceEmployee++;
            // Random.value lies in [0,1], so the threshold is a fresh 0–30 each second. For
            // example, after 12 seconds a roll of 0.35 gives 10.5 and fires, so waits usually end
            // well before 30.
            if (secondsSinceEmployee > (UnityEngine.Random.value * 30)) //every 30 or so seconds you get a new employee
            {
                // Applicants are capped at 10; at the cap the roll is spent without adding one.
                if (applicants.Count < 10)
                {
                    applicants.Add(BusinessMethods.RandomEmployee(master.business.level));
                    master.ui.RefreshApplicants(applicants);
                }
                secondsSinceEmployee = 0;
            }
        }
        master.AddSecond(); //master second clock
    }

    /// <summary>
    /// Sums effectiveness over all employees; an empty list gives 0. Callers store the result in
    /// combinedEmployeeEffectiveness.
    /// </summary>
    public double GetCombinedEffectiveness()
    {
        double answer = 0;
        for (int i = 0; i < master.business.employees.Count; i++) //for each employee
        {
            answer += master.business.employees[i].effectiveness;
        }
        return answer;
    }

    private string GetStatsString()
    {
        return "Business Size: " + master.business.level + "\nCash/sec: $" + GetCashPerSec().MakeString() + "\n\nTotal Earned: $" + master.business.totalEarned.MakeString()
            + "\nTotal Spent: $" + master.business.totalSpent.MakeString() + "\n\nTotal BP Earned: " + master.business.totalBP;
    }

    //buttons and reloading the buttons
    public void BuyBusiness()
    {
        // The first purchase costs a fixed 10000 rather than businessBaseCost and moves the level
        // from 0 to 1.
        if (master.cash >= 10000) //if you can afford it
        {
            master.AddCash(-10000); //lose money
            master.business.level++; //level up
            master.business.totalSpent += 10000;
            master.OpenBusiness();
            businessBlocker.SetActive(false); //remove blocker
            businessStatsButton.interactable = true; //reactivate button
            RefreshBusinessInfo(); //refresh info: BP, cash/sec
            RefreshAllButtons(); //refresh buttons: cost and level
        }
        else
        {
            master.ui.Message("Not enough cash!", 1);
        }
    }

    public void RefreshBusinessInfo()
    {
        cashPerSec = GetCashPerSec();
        businessInfo.jobName.text = "Business Points: " + master.business.exp.MakeString();
        businessInfo.jobRate.text = "$" + cashPerSec.MakeString() + "/sec";
    }

    public void RefreshBusinessButton()
    {
        // The BP cost equals the current level. At level 3 the button shows businessBaseCost + 300
        // cash and 3 BP.
        businessUpText.text = "Grow Business (" + master.business.level + ")\n$" + GetCostOfBusinessUp(false).MakeString() + "\n" + GetCostOfBusinessUp(true) + " BP";
    }

    public void RefreshBPButton()
    {
        // BPLevel + 1 is also the BP earned per work session, as GetBPEarned returns.
        BPUpText.text = "Upgrade BP Production (" + (master.business.BPLevel + 1) + ")\n$" + GetCostBPUp().MakeString();
    }

    public void RefreshAllButtons()
    {
        RefreshBusinessButton();
        RefreshBPButton();
    }

    //business formulas
    public double GetCashPerSec()
    {
        BusinessStruct business = master.business;
        // Level 0 returns early, which also keeps the divisions by level * 2 and level * 10 below
        // from dividing by zero.
        if (business.level == 0)
        {
            return 0;
        }
        //business awesome
        double businessAwesome = 0.5 * business.level;
        //business modifier - intelligence
        double statFactor = master.intelligence > (business.level * 2) ? (business.level * 2) : master.intelligence;
        // Each stat is capped at twice the level, so each modifier spans 0 to 0.25 and the base
        // factor 0.5 to 1.0. At level 2 with intelligence 10, the stat caps at 4, giving 4 / 4 *
        // 0.25 = 0.25.
        double businessModifierIntelligence = (statFactor / (business.level * 2)) * 0.25;
        //business modifier - charisma
        statFactor = master.charisma > (business.level * 2) ? (business.level * 2) : master.charisma;
        double businessModifierCharisma = (statFactor / (business.level * 2)) * 0.25;
        //final modifier
        double businessModifierFinal = 0.8 + (combinedEmployeeEffectiveness / (master.business.level * 10));
        //combine
        double answer = (businessAwesome * (0.5 + businessModifierIntelligence + businessModifierCharisma) * businessModifierFinal);
        // The multiplier is an added fraction: 0.2 gives 1.2 times. For example, at level 2 with
        // intelligence 10, charisma 1 and effectiveness 5, the answer is 1.0 * (0.5 + 0.25 +
        // 0.0625) * (0.8 + 5 / 20) = 0.853, before multiplier and boost.
        double final = answer + (answer * master.multiplier); //add multipliers
        if (master.boosting)
        {
            // Boosting adds a further 50% on top of the multiplied rate.
            return (final + (final * 0.5)); //if boosted
        }
        else
        {
            return final;
        }
    }

    private double GetCostOfBusinessUp(bool points) //cost of up from level
    {
        if (!points)
        {
            // The cash cost grows by 100 per level on top of businessBaseCost.
            return businessBaseCost + (master.business.level * 100);
        }
        else
        {
            return master.business.level;
        }
    }

    private double GetCostBPUp() //cost of up from BP level
    {
        // Equal to 5000 * (BPLevel + 1), so BPLevel 0 costs 5000 and BPLevel 2 costs 15000.
        return 5000 + (5000 * master.business.BPLevel);
    }

    private double GetBPEarned()
    {
        return master.business.BPLevel + 1;
    }

    public void BusinessUpgrade()
    {
        double costCash = GetCostOfBusinessUp(false);
        double costBP = GetCostOfBusinessUp(true);
        // Both cash and BP are checked before anything is deducted, so a failed check spends
        // nothing.
        if (master.cash >= costCash)
        {
            if (master.business.exp >= costBP)
            {
                master.business.exp -= costBP;
                master.AddCash(-costCash); //pay for it
                master.business.level++;
                master.business.totalSpent += costCash;
                RefreshBusinessButton();
                RefreshBusinessInfo();
            }
            else
            {
                master.ui.Message("Not enough BP!", 1);
            }
        }
        else
        {
            master.ui.Message("Not enough cash!", 1);
        }
    }

    public void BPUpgrade()
    {
        double costCash = GetCostBPUp();
        if (master.cash >= costCash)
        {
            master.AddCash(-costCash); //pay for it
            master.business.BPLevel++;
            master.business.totalSpent += costCash;
            RefreshBPButton();
        }
        else
        {
            master.ui.Message("Not enough cash!", 1);
        }
    }

    public void WorkBusiness()
    {
        // At least 1 energy is needed to start, but energy is only deducted when the bar
        // completes.
        if (master.energy.currentValue >= 1)
        {
            master.ui.BlockInput(); //block inputs
            // Each 0.02 s tick adds 0.02 fill, so the bar takes about 50 ticks, roughly one
            // second.
            InvokeRepeating("ProgressBusiness", 0.02f, 0.02f); //do progress bar
        }
        else
        {
            master.ui.Message("Too tired!", 1);
        }
    }

    private void ProgressBusiness()
    {
        if (progressBar.fillAmount < 1)
        {
            progressBar.fillAmount += 0.02f;
        }
        else //on finish
        {
            // The fill is reset for the next run, and CancelInvoke stops the repeating call once
            // the rewards are applied.
            progressBar.fillAmount = 0;
            master.ui.UnblockInput(); //unblock inputs
            double earn = GetBPEarned();
            master.business.exp += earn; //add business experience
            master.business.totalBP += earn;
            master.AddEnergy(-1);
            master.AddHunger(-5);
            RefreshBusinessInfo(); //update BP value and cash/sec
            CancelInvoke("ProgressBusiness");
        }
    }

    //Employee stuff
    public void HireEmployee(int index)
    {
        // The index comes from the applicant list in the UI; an index outside the list throws
        // before any check runs.
        Employee employee = applicants[index];
        // The 10-employee cap is checked before cash, so at the cap no money moves.
        if (master.business.employees.Count < 10)
        {
            if (master.cash >= employee.cost) //you have enough to hire him
            {
                master.AddCash(-employee.cost); //pay for him
                master.business.employees.Add(employee); //add him to list
                // RemoveAt shifts later applicants down one index, which is why the applicant list
                // is redrawn afterwards.
                applicants.RemoveAt(index); //remove him from applicant pool
                combinedEmployeeEffectiveness = GetCombinedEffectiveness(); //recalculate effectiveness
                RefreshBusinessInfo(); //refresh cash/sec
                master.business.totalSpent += employee.cost;
                master.ui.RefreshApplicants(applicants); //update applicant list
                master.ui.RefreshEmployees(master.business.employees); //update employee list
                master.ui.Message("You hired " + employee.employeeName + "!", 1);
                Dictionary<string, object> eventValues = new Dictionary<string, object> { { "employee_hired", true } };
                master.facebook.LogEvent("Business - Hire", 1, eventValues);
            }
            else //no cash
            {
                master.ui.Message("Not enough cash!", 1);
            }
        }
        else
        {
            master.ui.Message("Maximum is 10 employees!", 1);
        }
    }

    public void RejectEmployee(int index)
    {
        // Rejecting costs nothing; the applicant is read first so the name can still be shown
        // after removal.
        Employee employee = applicants[index];
        applicants.RemoveAt(index);
        master.ui.RefreshApplicants(applicants); //update applicant list
        master.ui.Message("You rejected " + employee.employeeName + "!", 1);
    }

    public void FireEmployee(int index)
    {
        Employee employee = master.business.employees[index];
        // Firing costs the employee's severance; with too little cash the employee stays and
        // effectiveness is unchanged.
        if (master.cash >= employee.severance) //if you can afford to fire
        {
            master.AddCash(-employee.severance); //lose that cash
            master.business.employees.RemoveAt(index); //fire
            combinedEmployeeEffectiveness = GetCombinedEffectiveness(); //recalculate effectiveness
            RefreshBusinessInfo(); //refresh cash/sec
            // Severance counts toward totalSpent, just as hiring costs and upgrades do.
            master.business.totalSpent += employee.severance;
            master.ui.RefreshEmployees(master.business.employees); //update employee list
            master.ui.Message("You fired " + employee.employeeName + "!", 1);
            Dictionary<string, object> eventValues = new Dictionary<string, object> { { "employee_fired", true } };
            master.facebook.LogEvent("Business - Fire", 1, eventValues);
        }
        else //no cash
        {
            master.ui.Message("Not enough cash!", 1);
        }
    }
}
