using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One line of a listing: a name and a rate or amount. Listings are copies of one entry.
/// </summary>
public class JobEntry : MonoBehaviour
{
    public Text jobName, jobRate;
}
