// Stand-in for the daily-rewards asset (NiobiumStudios): from the last claim time kept in PlayerPrefs it
// works out whether today's reward is due, and shows or hides its panel.
using System;
using System.Globalization;
using UnityEngine;

namespace NiobiumStudios
{
    public class DailyRewardsInterface : MonoBehaviour
    {
        public static DailyRewardsInterface instance;
        public GameObject canvas;
        const string LAST_CLAIM = "DailyRewardsLastClaim";

        void Awake()
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void Init()
        {
            DateTime last;
            bool due = !DateTime.TryParse(PlayerPrefs.GetString(LAST_CLAIM), CultureInfo.InvariantCulture, DateTimeStyles.None, out last) || last.Date < DateTime.Now.Date;
            Debug.Log("Daily reward " + (due ? "is due today" : "already claimed today"));
            canvas.SetActive(due);
        }

        /// <summary>The panel's claim button.</summary>
        public void Claim()
        {
            PlayerPrefs.SetString(LAST_CLAIM, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            canvas.SetActive(false);
        }
    }
}
