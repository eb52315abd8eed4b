// Stand-in for the Facebook SDK (Facebook.Unity), an analytics service: each call writes one log
// line instead of reaching Facebook.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static void Init()
        {
            Debug.Log("Facebook: initialised");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string details = parameters == null ? string.Empty : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            Debug.Log("Facebook event: " + logEvent + " (" + valueToSum + ")" + details);
        }
    }
}
