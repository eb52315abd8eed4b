/*
 * Holds the plain data that the game keeps, mostly serializable structs, plus two static helpers:
 * BusinessMethods rolls a random employee, and ListSorters builds name-to-index lookups and splits
 * the job list by major. The structs are value types, so changing one taken out of a list changes
 * only a copy, which must be written back to the list. Stock is a class and is changed in place.
 */
using System;
using System.Collections.Generic;

namespace LifeSim
{
    [Serializable]
    public struct Stat
    {
        public double currentValue, maxValue;
    }

    [Serializable]
    public struct House
    {
        public int level;
        public double baseCost, multiplier;
    }

    [Serializable]
    public struct BusinessStruct
    {
        public int level;
        public double exp;
        public int BPLevel;
        public double totalBP, totalEarned, totalSpent;
        /// <summary>
        /// A list inside a struct is shared by every copy of the struct, unlike its number fields.
        /// </summary>
        public List<Employee> employees;
    }

    [Serializable]
    public struct Employee
    {
        public string employeeName;
        public double effectiveness, cost, severance;
    }

    public static class BusinessMethods
    {
        private static readonly string[] firstNames =
        {
            "James", "Mary", "John", "Linda", "Robert", "Susan", "Michael", "Karen",
            "David", "Lisa", "Daniel", "Emily", "Carlos", "Sofia", "Kevin", "Grace"
        };

        private static readonly string[] lastNames =
        {
            "Smith", "Johnson", "Brown", "Garcia", "Miller", "Davis", "Wilson", "Moore",
            "Taylor", "Clark", "Lewis", "Walker", "Young", "King", "Lopez", "Hill"
        };

        /// <summary>
        /// Each applicant's numbers come from the level and two random draws: at level 2 with draws
        /// of 0.5, effectiveness is 2 * (0.5 + 0.5) = 2, cost is 500 * 2 * 2 = 2000, and severance
        /// is 2000 * (0.4 + 0.1) = 1000.
        /// </summary>
        public static Employee RandomEmployee(int level)
        {
            Employee employee = new Employee();
            employee.employeeName = Pick(firstNames) + " " + Pick(lastNames);
            // GetCashPerSec divides total effectiveness by level * 10, so ten average hires add about one base.
            employee.effectiveness = Math.Round(level * (0.5 + UnityEngine.Random.value), 2);
            // Effectiveness lies between 0.5 and 1.5 times the level, and cost grows with both the
            // level and the effectiveness.
            employee.cost = Math.Round(500 * level * employee.effectiveness, 2);
            // Severance is 40 to 60 percent of the cost, rounded to cents.
            employee.severance = Math.Round(employee.cost * (0.4 + 0.2 * UnityEngine.Random.value), 2);
            return employee;
        }

        private static string Pick(string[] names)
        {
            // Random.Range with ints excludes its top, so every index from 0 to Length - 1 can
            // come up.
            return names[UnityEngine.Random.Range(0, names.Length)];
        }
    }

    [Serializable]
    public struct Job
    {
        public string label;
        public double hourlyRate, experience, energyRate;
        public JobData data;
    }

    [Serializable]
    public struct JobData
    {
        public double expReq, baseRate;
        public SchoolRequirement schoolReq;
        public double vitReq, stamReq, resReq, intReq, chaReq;
    }

    [Serializable]
    public struct SchoolRequirement
    {
        public string majorName, degreeLevel;
        public double credits;
    }

    public enum ItemType
    {
        Food,
        Book,
        Luxury
    }

    public enum SkillType
    {
        Intelligence,
        Charisma
    }

    [Serializable]
    public struct Item
    {
        public string label;
        public ItemData data;
    }

    [Serializable]
    public struct ItemData
    {
        public double price;
        public ItemType type;
        public double effectAmount;
        public int completeProgress;
        public SkillType skillType;
    }

    [Serializable]
    public struct Major
    {
        public string majorName;
        public int credits;
        public MajorData data;
    }

    [Serializable]
    public struct MajorData
    {
        public double intReq, chaReq;
    }

    [Serializable]
    public struct Furniture
    {
        public string furnitureName;
        // -1 means not owned.
        public int level;
        public float xPosition;
        public double currentProgress;
        public FurnitureData data;
    }

    [Serializable]
    public struct FurnitureData
    {
        public float spaceRequirement;
        public double baseCost, multiplier;
        public int baseLevel;
        public bool presentInScene;
    }

    /// <summary>
    /// Stock is a class, not a struct, so StockMarket changes price, shares and history on the very
    /// instance held in its list.
    /// </summary>
    [Serializable]
    public class Stock
    {
        public string stockName;
        public double price;
        /// <summary>
        /// The newest price is last; StockMarket keeps at most twenty.
        /// </summary>
        public List<double> history = new List<double>();
        public int shares;
        // Total paid for the shares owned.
        public double paid;
    }

    public static class ListSorters
    {
        public static Dictionary<string, int> GetJobDictionary(List<Job> jobs)
        {
            return GetDictionary(jobs, x => x.label);
        }

        public static Dictionary<string, int> GetItemDictionary(List<Item> items)
        {
            return GetDictionary(items, x => x.label);
        }

        public static Dictionary<string, int> GetMajorDictionary(List<Major> majors)
        {
            return GetDictionary(majors, x => x.majorName);
        }

        public static Dictionary<string, int> GetFurnitureDictionary(List<Furniture> furniture)
        {
            return GetDictionary(furniture, x => x.furnitureName);
        }

        // [0] holds the degree jobs, [1] the criminal jobs; jobs without a major are in neither.
        public static List<List<Job>> DegreeJobs(List<Job> jobs)
        {
            List<Job> degreeJobs = new List<Job>();
            List<Job> criminalJobs = new List<Job>();
            for (int i = 0; i < jobs.Count; i++)
            {
                string majorName = jobs[i].data.schoolReq.majorName;
                // Jobs with an empty major need no degree and fall into neither list.
                if (majorName == string.Empty)
                {
                    continue;
                }
                // Only the exact, case-sensitive major "CriminalJob" marks a criminal job; any
                // other major makes a degree job.
                if (majorName == "CriminalJob")
                {
                    criminalJobs.Add(jobs[i]);
                }
                else
                {
                    degreeJobs.Add(jobs[i]);
                }
            }
            List<List<Job>> answer = new List<List<Job>>();
            answer.Add(degreeJobs);
            answer.Add(criminalJobs);
            return answer;
        }

        private static Dictionary<string, int> GetDictionary<T>(List<T> list, Func<T, string> name)
        {
            Dictionary<string, int> answer = new Dictionary<string, int>();
            for (int i = 0; i < list.Count; i++)
            {
                // A repeated name keeps the index of its last occurrence.
                answer[name(list[i])] = i;
            }
            return answer;
        }

        /// <summary>
        /// The input order is kept, and a major with no jobs gives an empty list.
        /// </summary>
        public static List<Job> SubjectJobs(List<Job> degreeJobs, string majorName)
        {
            List<Job> answer = new List<Job>();
            for (int i = 0; i < degreeJobs.Count; i++)
            {
                if (degreeJobs[i].data.schoolReq.majorName == majorName)
                {
                    answer.Add(degreeJobs[i]);
                }
            }
            return answer;
        }
    }

    [Serializable]
    public struct PlayingCardValues
    {
        public string value;
        public int suit;
    }
}
