/*
 * Shows one alternate part option for a weapon mod and reports clicks to the UI_WeaponModIndicator
 * given in SetUp, passing the option's stored index. Select and Deselect tween the two side
 * images' fill amounts to 1 or 0 over 0.2 s. Select can also play the "mod" sound through
 * UIAudioManager.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ModOptionButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField] TMP_Text titleText;
	[SerializeField] Image leftImage, rightImage;
	 UI_WeaponModIndicator weaponModIndicator;
	int index;
	
    public void OnClick()
    {
	    // Requires SetUp first, since weaponModIndicator and index are only assigned there.
	    weaponModIndicator.OnModSelected(index);
    }

    public void Select(bool playSound)
    {
	    if(playSound) UIAudioManager.Instance.Play("mod");
	    leftImage.DOFillAmount(1f, 0.2f).SetEase(Ease.OutExpo);
	    rightImage.DOFillAmount(1f, 0.2f).SetEase(Ease.OutExpo);
    }

    public void Deselect()
    {
	    leftImage.DOFillAmount(0f, 0.2f).SetEase(Ease.OutExpo);
	    rightImage.DOFillAmount(0f, 0.2f).SetEase(Ease.OutExpo);
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        
    }

    public void SetUp(UI_WeaponModIndicator _weaponModIndicator, WeaponModAlternatePart weaponModAlternatePart, int _index)
    {
	    titleText.text = weaponModAlternatePart.part.title;

	    weaponModIndicator = _weaponModIndicator;
	    
	    index = _index;
    }
}
