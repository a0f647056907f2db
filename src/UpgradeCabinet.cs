/*
 * Runs an upgrade station the player can interact with. While interacting, Update reads up and
 * down input to move a wrapping selection through upgradeItems, and a buy input spends one point
 * on the selected stat through UpgradeManager. The selection index is also the stat index in
 * UpgradeManager, so the two arrays must line up. UpgradeManager's callbacks keep the points label
 * and item level displays up to date, including changes made by other code.
 */
using UnityEngine;
using TMPro;

public class UpgradeCabinet : MonoBehaviour, IInteractable
{
    [SerializeField] TMP_Text upgradePointsText;

    [SerializeField] UpgradeItem[] upgradeItems;
    /// <summary>
    /// A value of -1 means nothing is selected. That is the state before interaction and after it
    /// ends, and UpdateSelected then deselects every item.
    /// </summary>
    int selectedIndex = -1;

    [SerializeField] Transform playerAlignmentTransform;

    AudioManager am;
    bool interacting;

    void Awake()
    {
        am = GetComponent<AudioManager>();
    }

    void Start()
    {
        // These subscriptions run in Start, so UpgradeManager.Instance must already be set by its
        // own Awake.
        UpgradeManager.Instance.onUpgradePointsChanged += OnUpgradePointsChanged;
        UpgradeManager.Instance.onStatUpgraded += OnStatUpgraded;

        UpdateSelected();
        OnUpgradePointsChanged();
    }

    void Update()
    {
        if (interacting)
        {
            if (InputManager.Instance.GetButtonDown("upgradeUp"))
            {
                // Moving up from index 0 wraps to the last item. With 4 items the order is 0, 3, 2
                // and so on.
                selectedIndex--;
                if (selectedIndex < 0)
                    selectedIndex = upgradeItems.Length - 1;

                UpdateSelected();

                am.PlayNetworked("change option");
            }
            else if (InputManager.Instance.GetButtonDown("upgradeDown"))
            {
                selectedIndex++;
                if (selectedIndex >= upgradeItems.Length)
                    selectedIndex = 0;

                UpdateSelected();

                am.PlayNetworked("change option");
            }
            else if (InputManager.Instance.GetButtonDown("buyUpgrade"))
            {
                // CanUpgrade fails when there are no points or the stat is already at its cap, and
                // the player then hears a "not enough" sound.
                if (UpgradeManager.Instance.CanUpgrade(selectedIndex))
                {
                    PurchaseSelected();
                } else
                    am.PlayNetworked("not enough");
            }
        }
    }

    void UpdateSelected()
    {
        int i = 0;
        foreach (UpgradeItem item in upgradeItems)
        {
            if (i == selectedIndex)
                item.Select();
            else
                item.Deselect();
            i++;
        }
    }

    void PurchaseSelected()
    {
        am.PlayNetworked("buy");

        // UpgradeStat fires onStatUpgraded, which refreshes the item's level display.
        // ChangeUpgradePoints then fires onUpgradePointsChanged, which also rewrites the label.
        UpgradeManager.Instance.UpgradeStat(selectedIndex, 1);
        UpgradeManager.Instance.ChangeUpgradePoints(-1);

        upgradePointsText.text = UpgradeManager.Instance.upgradePoints.ToString();
    }

    public void OnUpgradePointsChanged()
    {
        upgradePointsText.text = UpgradeManager.Instance.upgradePoints.ToString();
    }

    public void OnStatUpgraded(int index, int upgradedAmount)
    {
        // The index comes straight from UpgradeManager and is used without a bounds check against
        // upgradeItems.
        upgradeItems[index].SetUpgradedAmount(upgradedAmount);
    }

    public string GetInteractMessage()
    {
        // The prompt shows whichever key is bound to "interact" and changes its wording depending
        // on whether the station is in use.
        return interacting ? string.Format("Press [{0}] to stop interacting!", InputManager.Instance.buttonKeys["interact"]) : string.Format("Press [{0}] to interact!", InputManager.Instance.buttonKeys["interact"]);
    }

    public void OnInteract()
    {
        // Each interaction starts with the first item highlighted.
        selectedIndex = 0;
        UpdateSelected();

        FocusManager.Instance.RequestCinematicBars();
        FocusManager.Instance.RequestPlayerFocus();
        // Moves the player to the alignment point and turns them to face it while the station is
        // in use.
        FocusManager.Instance.RequestPlayerOrientation(playerAlignmentTransform.position, playerAlignmentTransform.rotation, 0);

        am.PlayNetworked("startup");

        interacting = true;
    }

    public void OnStopInteract()
    {
        // Selection is reset to -1 before the bars and focus are released, so no item stays
        // highlighted.
        selectedIndex = -1;
        UpdateSelected();

        FocusManager.Instance.RelieveCinematicBars();
        FocusManager.Instance.RelievePlayerFocus();

        interacting = false;
    }

    public bool IsInteracting()
    {
        return interacting;
    }
}
