/*
 * Draws the player's health in one of four HUD styles. The style is picked once in Start from the
 * indicator tied to the death effect selected in SkinManager. Start turns on the screen whose
 * target matches that style, and UpdateHealth then renders only that style: a fill with ratio
 * text, a row of pixel sprites, two drone bars that split health at 100 with the rest as shield,
 * or a default bar with a number. Other code reaches it through the static Instance set in Awake.
 * The animate flag chooses between 0.3 s DOTween fills and direct assignment.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HealthDisplay : MonoBehaviour
{
    public static HealthDisplay Instance;

    [SerializeField] private HealthIndicator[] healthIndicators;

    [Header("Default")][SerializeField] private Image defaultHealthIndicatorImage;
    [SerializeField] private TMP_Text defaultHealthIndicatorText;

    [Header("Drone")][SerializeField] private Image droneHealthIndicatorImage;
    [SerializeField] private TMP_Text droneHealthIndicatorText;
    [SerializeField] private Image droneShieldIndicatorImage;
    [SerializeField] private TMP_Text droneShieldIndicatorText;

    [Header("Pixel")][SerializeField] private Image[] pixelHealthIndicators;
    [SerializeField] private Image[] pixelShieldIndicators;
    [SerializeField] private Sprite pixelHealthFullSprite;
    [SerializeField] private Sprite pixelHealthHalfSprite;
    [SerializeField] private Sprite pixelShieldFullSprite;
    [SerializeField] private Sprite pixelShieldFullHalfEmptySprite;
    [SerializeField] private Sprite pixelHalfShieldSprite;
    [SerializeField] private Sprite pixelEmptyFullSprite;
    [SerializeField] private Sprite pixelEmptyHalfSprite;
    [SerializeField] private Sprite pixelNothingSprite;

    [Header("Determination")][SerializeField] private Image determinationHealthIndicatorImage;
    [SerializeField] private TMP_Text determinationHealthIndicatorText;

    /// <summary>
    /// Set once in Start; every UpdateHealth call branches on it.
    /// </summary>
    private HealthIndicatorEnum currentHealthIndicator;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        currentHealthIndicator = SkinManager.Instance
            .GetDeathEffect(SkinManager.Instance.GetDeathEffectIndex()).healthIndicator;

        // Every indicator whose target matches is enabled, and screens that don't match are left
        // in whatever state they already had.
        for (int i = 0; i < healthIndicators.Length; i++)
        {
            if (healthIndicators[i].target == currentHealthIndicator)
            {
                healthIndicators[i].screen.SetActive(true);
            }
        }
    }

    public void UpdateHealth(float currentHealth, float maxHealth, bool animate)
    {
        switch (currentHealthIndicator)
        {
            case HealthIndicatorEnum.Determination:
                determinationHealthIndicatorImage.fillAmount = currentHealth / maxHealth;
                determinationHealthIndicatorText.text = $"{currentHealth}/{maxHealth}";

                break;

            case HealthIndicatorEnum.Pixel:
                // Each icon i stands for 10 points. It is full when health exceeds 10i, half when
                // health exceeds 10i−5, and empty otherwise. For example, health 47 fills icons
                // 0–4 and shows icon 5 as half, because 45 < 47.
                for (int i = 0; i < pixelHealthIndicators.Length; i++)
                {
                    if (i * 10 < currentHealth)
                    {
                        pixelHealthIndicators[i].sprite = pixelHealthFullSprite;
                    }
                    else if ((i - 1) * 10 + 5 < currentHealth)
                    {
                        pixelHealthIndicators[i].sprite = pixelHealthHalfSprite;
                    }
                    else
                    {
                        pixelHealthIndicators[i].sprite = pixelEmptyFullSprite;
                    }
                }

                // Points above 100 are shield, and maxHealth−100 is the shield capacity, using the
                // same 10-point icons. For example, max 130 and current 115 give capacity 30 and
                // shield 15: icons 0–1 are full shield, icon 2 is an empty full slot, icon 3 is an
                // empty half slot (25 < 30, 25 ≥ 15), and icon 4 shows nothing.
                for (int i = 0; i < pixelShieldIndicators.Length; i++)
                {
                    if (i * 10 < maxHealth - 100)
                    {
                        if (i * 10 < currentHealth - 100)
                        {
                            pixelShieldIndicators[i].sprite = pixelShieldFullSprite;
                        }
                        else
                        {
                            pixelShieldIndicators[i].sprite = pixelEmptyFullSprite;
                        }
                    }
                    else if ((i - 1) * 10 + 5 < maxHealth - 100)
                    {
                        if ((i - 1) * 10 + 5 < currentHealth - 100)
                        {
                            pixelShieldIndicators[i].sprite = pixelShieldFullHalfEmptySprite;
                        }
                        else
                        {
                            pixelShieldIndicators[i].sprite = pixelEmptyHalfSprite;
                        }
                    }
                    else
                    {
                        pixelShieldIndicators[i].sprite = pixelNothingSprite;
                    }
                }

                break;

            case HealthIndicatorEnum.Drone:
                // For example, current 130 and max 150 give the texts 30 | 50 and 100 | 100, with
                // fills 1.3 and 0.6. Image clamps fillAmount to 0–1, so the health bar shows full.
                // The shield divisor is at least 1, so a maxHealth of 100 doesn't divide by zero.
                // Below 100 the shield ratio is negative and clamps to empty.
                float percentApparentHealth = currentHealth / 100;
                float percentShield = (currentHealth - 100) / Mathf.Max(maxHealth - 100, 1);

                droneShieldIndicatorText.text = $"<b>{Mathf.Max(0, currentHealth - 100)}</b> <color=#74CCF8>| {(maxHealth - 100)}";
                droneHealthIndicatorText.text = $"<b>{Mathf.Min(100, currentHealth)}</b> <color=#8DDD67>| 100";

                if (animate)
                {
                    droneHealthIndicatorImage.DOFillAmount(percentApparentHealth, 0.3f).SetEase(Ease.OutExpo);

                    droneShieldIndicatorImage.DOFillAmount(percentShield, 0.3f).SetEase(Ease.OutExpo);
                }
                else
                {
                    droneShieldIndicatorImage.fillAmount = percentShield;

                    droneHealthIndicatorImage.fillAmount = percentApparentHealth;
                }

                break;

            default:
                // Only the current value is shown, not current/max.
                defaultHealthIndicatorText.text = currentHealth.ToString();

                if (animate)
                {
                    defaultHealthIndicatorImage.DOFillAmount(currentHealth / maxHealth, 0.3f).SetEase(Ease.OutExpo);

                    // On each animated update the text jumps to 1.2x scale and eases back to 1
                    // over 0.3 s as a pulse.
                    defaultHealthIndicatorText.transform.localScale = Vector3.one * 1.2f;

                    defaultHealthIndicatorText.transform.DOScale(1f, 0.3f).SetEase(Ease.OutExpo);
                }
                else
                {
                    defaultHealthIndicatorImage.fillAmount = currentHealth / maxHealth;
                }

                break;
        }
    }
}
