/*
 * Initializes the FB SDK on Awake and passes game events, with their sums and parameters, to
 * FB.LogAppEvent.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FacebookHandler : MonoBehaviour
{
    private void Awake()
    {
        FB.Init();
    }

    public void LogEvent(string name, float valueToSum, Dictionary<string, object> parameters)
    {
        FB.LogAppEvent(name, valueToSum, parameters);
    }
}
