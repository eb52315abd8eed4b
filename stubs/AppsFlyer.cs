// Stand-in for the AppsFlyer SDK, an install-tracking service: each call writes one log line
// instead of reaching AppsFlyer.
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
        Debug.Log("AppsFlyer: key set");
    }

    public static void setAppID(string appID)
    {
        Debug.Log("AppsFlyer: app id " + appID);
    }

    public static void init(string devKey, string callbackObject)
    {
        Debug.Log("AppsFlyer: started, callbacks to " + callbackObject);
    }
}
