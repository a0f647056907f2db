/*
 * Displays one upgrade entry. Its title colour marks selection, and a row of images shows how many
 * levels the stat has.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UpgradeItem : MonoBehaviour
{
    [SerializeField] Color selectedColor;
    [SerializeField] Color deselectedColor;

    public string[] statNames;
    public float[] increaseAmounts;

    public TMP_Text statTitleText;
    public Image[] statDisplayImages;

    public void Select()
    {
        statTitleText.color = selectedColor;
    }

    public void Deselect()
    {
        statTitleText.color = deselectedColor;
    }

    public void SetUpgradedAmount(int amount)
    {
        int i = 0;
        foreach (Image image in statDisplayImages)
        {
            // The first "amount" images get the selected colour. For example, amount 2 with 4
            // images lights images 0 and 1.
            image.color = i < amount ? selectedColor : deselectedColor;
            i++;
        }
    }
}
