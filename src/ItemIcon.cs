/*
 * Shows an item's icon sprite from its ItemInfo and tints it with one of two inspector colors to
 * mark whether it is selected.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ItemIcon : MonoBehaviour
{
    [SerializeField] private Image iconImage;

    [SerializeField] private Color selectedColor;
    [SerializeField] private Color deselectedColor;

    public void AssignItem(Item item)
    {
        iconImage.sprite = item.info.icon;
    }

    public void SetSelectedState(bool selected)
    {
        iconImage.color = selected ? selectedColor : deselectedColor;
    }
}
