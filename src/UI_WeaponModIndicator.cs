/*
 * A screen-space marker for one moddable part of the weapon being edited. UI_WeaponModManager
 * creates it and calls SetUp, which builds one ModOptionButton per alternate part and marks the
 * saved choice. Hover scales it, a click asks the manager to select it, and Select and Deselect
 * tween it while showing or hiding the option list through its CanvasGroup. Update keeps it over
 * its part by projecting the part's world position through the mod camera.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

using UnityEngine.EventSystems;

public class UI_WeaponModIndicator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] private Graphic indicatorGraphic;
    [SerializeField] private Graphic indicatorSelectionGraphic;
    [SerializeField] private Transform modOptionContainer;
    [SerializeField] private GameObject modOptionPrefab;
    [SerializeField] private CanvasGroup modOptionCG;

    private UI_WeaponModManager modManager;
    [HideInInspector] public UI_WeaponModPart uiModPart;
    private Camera modCam;
    private ModOptionButton[] modOptionButtons;
    /// <summary>
    /// Turns false in OnDie, so hover, click and tracking stop while the marker shrinks away.
    /// </summary>
    private bool interactable = true;
    private int selectedIndex;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!interactable) return;
        indicatorGraphic.rectTransform.DOScale(2f, 0.3f).SetEase(Ease.OutExpo);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!interactable) return;
        indicatorGraphic.rectTransform.DOScale(1f, 0.3f).SetEase(Ease.OutExpo);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!interactable) return;
        modManager.RequestSelect(this);
    }

    public void OnDie()
    {
        interactable = false;
        // The marker is destroyed only after the shrink tween completes.
        transform.DOScale(0, 0.3f).SetEase(Ease.OutExpo).OnComplete(() => Destroy(gameObject));
    }

    public void Select()
    {
        indicatorSelectionGraphic.rectTransform.DOScale(1f, 0.3f).SetEase(Ease.OutExpo);
        indicatorGraphic.DOFade(0, 0.3f).SetEase(Ease.OutExpo);

        modOptionContainer.DOScale(1, 0.3f).SetEase(Ease.OutExpo);
        modOptionCG.DOFade(1f, 0.3f).SetEase(Ease.OutExpo);
        // The options take clicks and raycasts only while the list is open.
        modOptionCG.interactable = true;
        modOptionCG.blocksRaycasts = true;
    }

    public void Deselect()
    {
        indicatorSelectionGraphic.rectTransform.DOScale(0, 0.3f).SetEase(Ease.OutExpo);
        
        modOptionContainer.DOScale(0.4f, 0.3f).SetEase(Ease.OutExpo);
        indicatorGraphic.DOFade(1, 0.3f).SetEase(Ease.OutExpo);

        modOptionCG.DOFade(0, 0.3f).SetEase(Ease.OutExpo);
        modOptionCG.interactable = false;
        modOptionCG.blocksRaycasts = false;
    }

    public void SetUp(UI_WeaponModManager _modManager, UI_WeaponModPart _uiModPart, Camera _modCam)
    {
        modCam = _modCam;
        uiModPart = _uiModPart;
        modManager = _modManager;

        // Without a modPart, SetUp logs and returns before any option buttons are made.
        if (_uiModPart.modPart == null)
        {
            Debug.LogError("No modPart found from uiModPart " + _uiModPart.name);
            return;
        }
        modOptionButtons = new ModOptionButton[_uiModPart.modPart.alternateParts.Length];
        for (int i = 0; i < _uiModPart.modPart.alternateParts.Length; i++)
        {
            modOptionButtons[i] = Instantiate(modOptionPrefab, modOptionContainer).GetComponent<ModOptionButton>();
            modOptionButtons[i].SetUp(this, _uiModPart.modPart.alternateParts[i], i);
        }

        // The chosen alternate is saved under the part's saveString; a missing key gives 0, the
        // first alternate.
        selectedIndex = PlayerPrefs.GetInt(uiModPart.modPart.saveString);
        modOptionButtons[selectedIndex].Select(false);
    }

    public void Next()
    {
        modManager.NextIndicator();
    }

    public void Previous()
    {
        modManager.PreviousIndicator();
    }

    public void OnModSelected(int index)
    {
        // Picking the current option does nothing; otherwise the new button is selected, the old
        // one deselected, and the part enables that alternate.
        if (index == selectedIndex) return;

        modOptionButtons[index].Select(true);
        modOptionButtons[selectedIndex].Deselect();
        selectedIndex = index;
        uiModPart.EnableIndex(index);
    }

    private void Update()
    {
        if (!interactable) return;

        Vector3 screenPos = modCam.WorldToScreenPoint(uiModPart.transform.position);
        // Only x and y follow the part; z stays at the marker's own depth.
        screenPos.z = transform.position.z;        
        transform.position = screenPos;
    }
}
