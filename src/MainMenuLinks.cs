/*
 * Gives other code one static access point to the main menu's skin, death effect, username and
 * experience UI elements. SetUsername forwards the input field's value to UserDataManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MainMenuLinks : MonoBehaviour
{
    public static MainMenuLinks Instance;

    public Transform skinContainer, deathEffectContainer, deathEffectPreviewHolder;

    public Renderer skinPreviewRenderer;

    public TMP_Text skinNameText, deathEffectNameText;

    public TMP_InputField usernameInputField;

    public TMP_Text expText;

    public Image prevExpBarImage, expBarImage, persistentExpBarImage;

    public Image levelImage, levelUpImage;

    public TMP_Text levelText, levelUpText;

    public Image persistentLevelImage;

    public TMP_Text persistentLevelText;

    public TMP_Text persistentExpText;

    public Animator expAnimator;

    public TMP_InputField customSkinInputField;

    void Awake()
    {
    	Instance = this;
    }

	/// <summary>
	/// Only forwards the value; any storage or checks happen in UserDataManager.
	/// </summary>
	public void SetUsername(string username)
	{
		UserDataManager.Instance.SetUsername(username);
	}
}
