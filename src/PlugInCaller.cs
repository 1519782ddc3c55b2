using UnityEngine;

namespace Assets.Scripts.TortaRa
{
    /// <summary>
    /// The game's bridge to its Java plug-in, called on the current activity.
    /// </summary>
    public class PlugInCaller
    {
        private readonly AndroidJavaObject _activity;

        public PlugInCaller()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            _activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        }

        public void logEvent(string eventName)
        {
            _activity.Call("logEvent", eventName);
        }

        public int sendSMS()
        {
            return _activity.Call<int>("sendSMS");
        }
    }
}
