/*
 * Sets the AppsFlyer key and app ID, then initializes the SDK when the object starts.
 */
using UnityEngine;



public class AppsFlyerHandler : MonoBehaviour
{
    void Start()
    {
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID("YOUR_APP_ID");
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");
    }
}
