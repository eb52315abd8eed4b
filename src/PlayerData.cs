/*
 * Holds the saved game state as public fields so SaveManager's XmlSerializer can write and read it
 * as XML. The serializer builds the object with its constructor before filling in the elements it
 * finds, so fields with initializers here keep those defaults when a save lacks them.
 */
using System;
using System.Collections.Generic;
using SystemExtensions;

[Serializable]
public class PlayerData
{
    /// <summary>
    /// Only initialInstallTimeStamp gets string.Empty; timeStamp starts null.
    /// </summary>
    public string timeStamp, initialInstallTimeStamp = string.Empty;
    /// <summary>
    /// A fresh PlayerData starts at one session, not zero.
    /// </summary>
    public int totalSessions = 1;
    public long totalSeconds;
    public double cash, bankBalance, lifetimeCash, cashStorePurchasesTotal, multiplier, highestLifeTimeCash;
    public LifeSim.House house;
    public LifeSim.BusinessStruct business;

    //Player Stats/Levels
    public double totalExp, crimeExp;

    public int foodMult = 1, storeMult = 1;
    public SerializableDictionary<string, SerializableDictionary<string, double>> inventory;

    //Job, Experience, Education.
    public string currentJob;
    public List<LifeSim.Job> jobs;
    public List<LifeSim.Major> majors;
    public List<LifeSim.Furniture> furniture;

    public LifeSim.Stat hp;
    public LifeSim.Stat energy;
    public LifeSim.Stat hunger;

    public double vitality, stamina, resilience, intelligence, charisma;

    /* Business */
    public bool directDepost;
    public int workTimeReduction;

    public bool hasJob, thousandaire, fiveFigures, sixFigures, millionaire, billionaire, trillionaire, quadrillionaire, quintillionaire, decillionaire;
    public bool associates, bachelors, masters, doctorate;
    public bool hasBusiness;
    public bool boosting;
    public bool musicOn = true, setInitialInstallDate = false;
    public int currentBoostTime;

    public bool dayOneRet, dayThreeRet, daySevenRet;

    /// <summary>
    /// These two start empty rather than null, unlike jobs, majors and furniture.
    /// </summary>
    public SerializableDictionary<string, int> bookProgress = new SerializableDictionary<string, int>();
    public List<LifeSim.Stock> currentStocks = new List<LifeSim.Stock>();
}
