/*
 * Holds the player's upgrade points and the level of each upgradeable stat. Spending a point
 * raises a level and applies it to the local avatar. Death costs one point and one level of the
 * highest stat. UpgradeCabinet and other listeners hear about changes through the two callback
 * fields.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using TMPro;

public class UpgradeManager : MonoBehaviour
{
    public static UpgradeManager Instance;
    /// <summary>
    /// Code outside this class can only change points through ChangeUpgradePoints and OnPlayerDie,
    /// which run onUpgradePointsChanged.
    /// </summary>
    [field: HideInInspector] public int upgradePoints { get; private set; }
    [SerializeField] UpgradeInfo[] upgradeInfo;

    [SerializeField] GameObject upgradePointsDeathInfoPrefab;
    [SerializeField] GameObject upgradeStatsDeathInfoPrefab;

    public delegate void Callback();
    public Callback onUpgradePointsChanged;

    public delegate void StatUpgradedCallback(int index, int upgradedAmount);
    /// <summary>
    /// Listeners get the stat index and its new level.
    /// </summary>
    public StatUpgradedCallback onStatUpgraded;

    void Awake()
    {
        Instance = this;
    }

    public void ChangeUpgradePoints(int amount)
    {
        upgradePoints += amount;

        if (onUpgradePointsChanged != null)
            onUpgradePointsChanged();
    }

    public void UpgradeStat(int index, int amount)
    {
        upgradeInfo[index].upgradedAmount += amount;
        // A level is never lower than 0, so removing a level from a stat already at 0 leaves it at
        // 0.
        if (upgradeInfo[index].upgradedAmount < 0) upgradeInfo[index].upgradedAmount = 0;

        for (int i = 0; i < upgradeInfo[index].statNames.Length; i++)
        {
            // Each stat this upgrade affects is passed to the local avatar with its per-level
            // amount. The null-conditional operator skips this when there is no avatar.
            Links.Instance.localPhotonPlayer.avatarController?.ChangeStat(upgradeInfo[index].statNames[i], upgradeInfo[index].amounts[i]);
        }

        if (onStatUpgraded != null)
            onStatUpgraded(index, upgradeInfo[index].upgradedAmount);

        // Only gains give experience: 10 per level, so raising a level by 1 adds 10 session
        // experience.
        if (amount > 0)
            UserDataManager.Instance.GainSessionExp(10 * amount);
    }

    public bool CanUpgrade(int index)
    {
        if (upgradePoints <= 0) return false;

        // Levels run from 0 to 4, so a stat already at 4 refuses further upgrades.
        return upgradeInfo[index].upgradedAmount < 4;
    }

    public void OnPlayerDie()
    {
        // Removes info entries left from an earlier death before new ones are added.
        foreach (Transform t in Links.Instance.deathInfoContainer)
            Destroy(t.gameObject);

        int prevUpgradePoints = upgradePoints;
        upgradePoints--;

        // Upgrade point info
        if (upgradePoints < 0)
            upgradePoints = 0;

        // This value is 1, or 0 when the player had no points. In that case the points entry is
        // not created.
        int changedPoints = prevUpgradePoints - upgradePoints;

        if (changedPoints != 0)
        {
            GameObject pointsInfoObj = Instantiate(upgradePointsDeathInfoPrefab, Links.Instance.deathInfoContainer);
            pointsInfoObj.transform.GetChild(0).GetComponent<TMP_Text>().text = string.Format("<color=red>-{0}</color> <color=white>({1})</color>", changedPoints, upgradePoints);
        }
        
        // Stat info
        int index = -1;
        int highestLevel = 0;
        for (int i = 0; i < upgradeInfo.Length; i++)
        {
            // The strict comparison picks the first stat among those tied at the highest level.
            // When every stat is at 0, index stays -1 and no stat is lowered.
            if (upgradeInfo[i].upgradedAmount > highestLevel)
            {
                highestLevel = upgradeInfo[i].upgradedAmount;
                index = i;
            }
        }

        if (index != -1)
        {
            UpgradeStat(index, -1);
            GameObject statInfoObj = Instantiate(upgradeStatsDeathInfoPrefab, Links.Instance.deathInfoContainer);
            statInfoObj.transform.GetChild(0).GetComponent<TMP_Text>().text = "-1";
            statInfoObj.transform.GetChild(1).GetComponent<TMP_Text>().text = string.Format("{0} ({1})", upgradeInfo[index].title, upgradeInfo[index].upgradedAmount);

            onStatUpgraded(index, upgradeInfo[index].upgradedAmount);
        }

        // Every entry in the container, including the ones just created, is removed after 5
        // seconds.
        foreach (Transform t in Links.Instance.deathInfoContainer)
            Destroy(t.gameObject, 5.0f);

        if (onUpgradePointsChanged != null)
            onUpgradePointsChanged();
    }

    public Dictionary<string,float> GetUpgradeModifiers()
    {
        Dictionary<string, float> modifiers = new Dictionary<string, float>();
        foreach (UpgradeInfo info in upgradeInfo)
        {
            for (int i = 0; i < info.statNames.Length; i++)
                modifiers.Add(info.statNames[i], info.amounts[i] * info.upgradedAmount);
        }

        return modifiers;
    }
}

[System.Serializable]
public class UpgradeInfo
{
    public string title;

    /// <summary>
    /// statNames and amounts are parallel arrays, with amounts[i] being the per-level change for
    /// statNames[i].
    /// </summary>
    public string[] statNames;
    public float[] amounts;

    [HideInInspector] public int upgradedAmount;
}
