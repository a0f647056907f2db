/*
 * Fills one achievement row in the UI from an AchievementObject asset. SetUp starts a coroutine
 * that waits one frame, then shows the title and description. It reads the player's progress from
 * the PlayerPrefs int named by the asset's statName and prints it as "amount/required". A fill bar
 * is sized to the progress, and when the goal is met the row plays a shine effect and switches to
 * the achieved colors.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Coffee.UIExtensions;

public class AchievementItem : MonoBehaviour
{
    [SerializeField] TMP_Text titleText = default;
    [SerializeField] TMP_Text descriptionText = default;
    [SerializeField] TMP_Text amountText = default;
    [SerializeField] RectTransform fillRect = default;
    [SerializeField] Color achievedColor = default;
    [SerializeField] Color achievedFillColor = default;
    [SerializeField] UIShiny shinyEffect = default;

    public void SetUp(AchievementObject achievementObject)
    {
        StartCoroutine(ISetUp(achievementObject));
    }

    /// <summary>
    /// PlayerPrefs.GetInt returns 0 for a key that was never saved, so an untouched stat shows as
    /// 0/required with an empty bar.
    /// </summary>
    IEnumerator ISetUp(AchievementObject achievementObject)
    {
        yield return null; //wait until next frame
        titleText.text = achievementObject.title;
        descriptionText.text = achievementObject.description;

        int amount = PlayerPrefs.GetInt(achievementObject.statName);
        int requiredAmount = achievementObject.amount;

        amountText.text = string.Format("{0}/{1}", amount, requiredAmount);

        float percent = (float)amount / (float)requiredAmount;
        percent = Mathf.Clamp01(percent);
        // The right inset goes from the row width minus 40 at 0% down to 0 at 100%. For example,
        // with a 440-wide row and 3 of 10 done, the percent is 0.3 and Lerp(400, 0, 0.3) gives
        // 280.
        float fillWidth = Mathf.Lerp(transform.GetComponent<RectTransform>().sizeDelta.x - 40, 0, percent);
        fillRect.SetRight(fillWidth);

        // Going past the goal still counts as achieved; the bar itself is already capped at full
        // by Clamp01.
        if(amount >= requiredAmount)
        {
            shinyEffect.Play(true);

            GetComponent<Image>().color = achievedColor;
            fillRect.GetComponent<Image>().color = achievedFillColor;
        }
    }
}
