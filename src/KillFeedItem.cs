/*
 * Shows one kill feed entry. AssignData fills in the names, colors and weapon sprite, and Start
 * runs a pop-in, a delayed fade-out and the entry's destruction.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class KillFeedItem : MonoBehaviour
{
    [SerializeField] private TMP_Text killerText;
    [SerializeField] private TMP_Text victimText;
    [SerializeField] private Image itemImage;

    [SerializeField] private CanvasGroup cg;

    private void Start()
    {
        // The entry lives 5 s. The exit tweens start at 4.7 s and last 0.3 s, so they end as the
        // entry is destroyed.
        Destroy(gameObject, 5f);

        transform.localScale = Vector3.one * 1.2f;
        // SetUpdate(true) runs these tweens on unscaled time, so they still play while
        // Time.timeScale is zero.
        transform
            .DOScale(1f, 0.3f)
            .SetEase(Ease.OutExpo)
            .SetUpdate(true);

        cg.alpha = 0f;

        cg
            .DOFade(1f, 0.3f)
            .SetEase(Ease.OutExpo)
            .SetUpdate(true);

        cg
            .DOFade(0f, 0.3f)
            .SetEase(Ease.OutExpo)
            .SetDelay(4.7f)
            .SetUpdate(true);

        transform
            .DOScale(0.8f, 0.3f)
            .SetEase(Ease.OutExpo)
            .SetDelay(4.7f)
            .SetUpdate(true);
    }

    public void AssignData(string killer, string victim, Color killerColor, Color victimColor, string deathSpriteName)
    {
        killerText.text = killer;
        killerText.color = killerColor;

        victimText.text = victim;
        victimText.color = victimColor;

        itemImage.sprite = GameManager.Instance.GetDeathSprite(deathSpriteName);

        // Forces the layout to rebuild now, so the row's size fits the new text in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.GetComponent<RectTransform>());
    }
}
