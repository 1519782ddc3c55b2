using UnityEngine;

namespace Assets.Scripts.TortaRa
{
    /// <summary>
    /// The free play time and its purchase. The played time and the purchase live in PlayerPrefs, so that
    /// neither a restart nor a new run of the game starts the free time again.
    /// </summary>
    public class PurchaseManager : MonoBehaviour
    {
        public const float FreePlayTime = 300f;

        private const string PlayedTimeKey = "PlayedTime";
        private const string BoughtKey = "GameBought";

        private bool _clockRunning;
        private float _currentTime;

        void Update()
        {
            if (!_clockRunning)
                return;

            _currentTime += Time.deltaTime;

            // Saved each second too, so that a game left without a pause keeps its time.
            if (_currentTime >= 1)
                SavePlayedTime();
        }

        public void StartGame()
        {
            SavePlayedTime();
            _clockRunning = true;
        }

        public void StopPauseGame()
        {
            _clockRunning = false;
            SavePlayedTime();
        }

        public void ContinueGame()
        {
            _clockRunning = true;
        }

        public bool isTimingOutInGame()
        {
            return _clockRunning && !IsBought() && PlayerPrefs.GetFloat(PlayedTimeKey) + _currentTime >= FreePlayTime;
        }

        public bool isHaveAccessToGame()
        {
            return IsBought() || PlayerPrefs.GetFloat(PlayedTimeKey) < FreePlayTime;
        }

        public void purchaseGame()
        {
            PlayerPrefs.SetInt(BoughtKey, 1);
        }

        private void SavePlayedTime()
        {
            PlayerPrefs.SetFloat(PlayedTimeKey, PlayerPrefs.GetFloat(PlayedTimeKey) + _currentTime);
            _currentTime = 0;
        }

        private bool IsBought()
        {
            return PlayerPrefs.GetInt(BoughtKey) == 1;
        }
    }
}
