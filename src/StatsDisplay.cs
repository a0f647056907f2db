/*
 * Builds the stats and achievements screen once, in Awake, from values kept in PlayerPrefs. It
 * loads every AchievementObject under Resources/Achievements, sorts them, creates one
 * AchievementItem for each and counts the completed ones, then sets hasAllAchievements, which
 * SkinManager reads. Plain stats are listed first and ratio stats after them, all in
 * statContainer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using TMPro;

public class StatsDisplay : MonoBehaviour
{
    public static StatsDisplay Instance;
    [SerializeField] private DisplayStat[] displayStats;
    [SerializeField] private DisplayDivideStat[] displayDivideStats;
    [SerializeField] private GameObject statTextPrefab;
    [SerializeField] private Transform statContainer;

    [SerializeField] private Color goldColor;

    [Header("Achievements")]
    [SerializeField] private GameObject achievementItemPrefab;
    [SerializeField] private Transform achievementContainer;
    private object[] achievements;
    [SerializeField] private TMP_Text achievementText;
    public bool hasAllAchievements;
    

    private void Awake()
    {
        Instance = this;
        achievements = Resources.LoadAll("Achievements", typeof(AchievementObject));

        // Sorts by statName, then by amount ascending, so tiers of one stat sit together, smallest
        // first.
        System.Array.Sort(achievements, (x, y) => 
        {
            int result = ((AchievementObject)x).statName.CompareTo(((AchievementObject)y).statName);
            if (result == 0)
                return ((AchievementObject)x).amount.CompareTo(((AchievementObject)y).amount);
            else
                return result;
        });

        for (int i = 0; i < displayStats.Length; i++)
        {
            GameObject statText = Instantiate(statTextPrefab, statContainer);
            if (displayStats[i].toTime)
            {
                // Time stats are stored as minutes; 135 shows as "2h 15m".
                System.TimeSpan t = System.TimeSpan.FromMinutes(PlayerPrefs.GetInt(displayStats[i].statName));
                statText.GetComponent<TMP_Text>().text = string.Format(displayStats[i].format, string.Format("{0}h {1}m", (int)t.TotalHours, t.Minutes));
            }
            else
                statText.GetComponent<TMP_Text>().text = string.Format(displayStats[i].format, PlayerPrefs.GetInt(displayStats[i].statName));
        }

        int achievementsCompleted = 0;
        for (int i = 0; i < achievements.Length; i++)
        {
            GameObject achievementItem = Instantiate(achievementItemPrefab, achievementContainer);
            achievementItem.GetComponent<AchievementItem>().SetUp(((AchievementObject)achievements[i]));

            // An achievement counts as done when its stat is at least its amount; a missing stat
            // reads 0.
            if (!(PlayerPrefs.GetInt(((AchievementObject)achievements[i]).statName) < ((AchievementObject)achievements[i]).amount))
                achievementsCompleted++;
        }

        achievementText.text = string.Format("Achievements: {0}/{1}{2}", achievementsCompleted, achievements.Length, achievementsCompleted == achievements.Length ? " <size=45><b>Secret Skin Unlocked!</b></size>" : "");
        // With no achievement assets loaded, 0 equals 0, so the flag is still set.
        if (achievementsCompleted == achievements.Length)
        {
            hasAllAchievements = true;
            achievementText.color = goldColor;
        }

        for (int i = 0; i < displayDivideStats.Length; i++)
        {
            GameObject statText = Instantiate(statTextPrefab, statContainer);
            // The divisor is at least 1, so a zero B gives A times multiplier instead of a
            // division by zero; A=10, B=4, multiplier 1 gives 2.5.
            statText.GetComponent<TMP_Text>().text = string.Format(displayDivideStats[i].format, ((PlayerPrefs.GetInt(displayDivideStats[i].statNameA) / Mathf.Max(PlayerPrefs.GetInt(displayDivideStats[i].statNameB), 1f)) * displayDivideStats[i].multiplier).ToString(displayDivideStats[i].toStringFormat));
        }
    }
}
