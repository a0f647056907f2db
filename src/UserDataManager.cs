/*
 * Keeps the username and the saved experience across scenes. It also builds up experience earned
 * during a session. When the scene with build index 1 loads, that experience is saved and the
 * level bar is animated toward the new total. Level and experience follow level = floor(sqrt(exp)
 * / 8), with a level starting at (8 * level)^2 experience. Start shows the saved progress and sets
 * the network nickname.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon.Pun;
using ExitGames.Client.Photon;
using TMPro;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class UserDataManager : MonoBehaviour
{
    public static UserDataManager Instance;
    public static string Username;

    /// <summary>
    /// Experience gained since the last save. RenderExpChange adds it to the saved "exp" value and
    /// clears it.
    /// </summary>
    int sessionExp = 0;

    [SerializeField] Sprite[] levelSprites;
    [SerializeField] Gradient[] levelColors;
    [SerializeField] AnimationCurve expRenderCurve;

    Coroutine renderExpChange;

    void Awake()
    {
        if (Instance)
            Destroy(gameObject);
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void Start()
    {
        if (PlayerPrefs.HasKey("username"))
        {
            Username = PlayerPrefs.GetString("username");
            PhotonNetwork.NickName = Username;

            MainMenuLinks.Instance.usernameInputField.text = Username;
        } else
        {
            // Random.Range on ints leaves out the upper bound, so this gives names from "Player
            // 0000" to "Player 0999". For example, 42 becomes "Player 0042".
            Username = "Player " + Random.Range(0, 1000).ToString("0000");
            PhotonNetwork.NickName = Username;

            PlayerPrefs.SetString("username", Username);
        }

        // GetInt returns 0 when "exp" has never been saved, which gives level 0.
        int currentExp = PlayerPrefs.GetInt("exp");

        int level = ExpToLevel(currentExp);
        int nextLevelExp = LevelToExp(level + 1);
        int levelExp = LevelToExp(level);

        // Shows progress within the current level. For example, 100 exp is level 1 (sqrt 100 / 8 =
        // 1.25), between 64 and 256, so the fill is 36/192 = 0.1875.
        MainMenuLinks.Instance.persistentExpBarImage.fillAmount = (float)(currentExp - levelExp) / (nextLevelExp - levelExp);
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Stops an animation still running from an earlier load, so two coroutines never drive the
        // same bars.
        if (renderExpChange != null) StopCoroutine(renderExpChange);

        if (scene.buildIndex == 1)
        {
            UpdatePersistentLevelUI();
            MainMenuLinks.Instance.usernameInputField.text = PlayerPrefs.GetString("username");

            renderExpChange = StartCoroutine(RenderExpChange());
        }
    }

    IEnumerator RenderExpChange()
    {
        int currentExp = PlayerPrefs.GetInt("exp");
        int targetExp = currentExp + sessionExp;
        // Returns early when nothing was earned, leaving the animator disabled and the saved value
        // unchanged.
        if (currentExp == targetExp) yield break;

        MainMenuLinks.Instance.expAnimator.enabled = true;
        MainMenuLinks.Instance.expAnimator.SetTrigger("enter");

        // The total is saved and sessionExp cleared before the animation runs, so the gain is kept
        // even if the coroutine is stopped partway.
        PlayerPrefs.SetInt("exp", targetExp);
        sessionExp = 0;

        int currentLevel = ExpToLevel(currentExp);

        MainMenuLinks.Instance.levelText.text = currentLevel.ToString();
        MainMenuLinks.Instance.expText.text = string.Format("{0}/{1}xp", currentExp, LevelToExp(currentLevel + 1));
        MainMenuLinks.Instance.levelImage.sprite = LevelToIcon(currentLevel);

        float percent = 0;
        int prevAnimatedLevel = currentLevel;

        bool firstRound = true;

        while(percent < 1)
        {
            // animate exp bar
            percent += Time.deltaTime * 0.3f;
            float animatedPercent = expRenderCurve.Evaluate(percent);
            int animatedExp = Mathf.FloorToInt(Mathf.Lerp(currentExp, targetExp, animatedPercent));

            int animatedLevel = ExpToLevel(animatedExp);

            int animatedLevelExp = LevelToExp(animatedLevel);
            int animatedNextLevel = animatedLevel + 1;
            int animatedNextLevelExp = LevelToExp(animatedNextLevel);

            // When gaining exp
            if (firstRound) 
                MainMenuLinks.Instance.prevExpBarImage.fillAmount = (animatedExp - animatedLevelExp) / (float)(animatedNextLevelExp - animatedLevelExp + 1);
            MainMenuLinks.Instance.expBarImage.fillAmount = (animatedExp - animatedLevelExp) / (float)(animatedNextLevelExp - animatedLevelExp + 1);
            MainMenuLinks.Instance.expText.text = string.Format("{0}/{1}xp", animatedExp, animatedNextLevelExp);

            // A level-up fills the bar, swaps the icon and level text, and shows the old level on
            // the level-up display. It then pauses for 0.75 seconds before clearing the
            // earlier-progress bar.
            if (animatedLevel != prevAnimatedLevel)
            {
                MainMenuLinks.Instance.expAnimator.SetTrigger("levelUp");

                MainMenuLinks.Instance.levelImage.sprite = LevelToIcon(animatedLevel);
                MainMenuLinks.Instance.expText.text = string.Format("{0}/{1}xp", animatedNextLevelExp, animatedNextLevelExp);
                MainMenuLinks.Instance.expBarImage.fillAmount = 1;

                MainMenuLinks.Instance.levelText.text = animatedLevel.ToString();

                MainMenuLinks.Instance.levelUpImage.sprite = LevelToIcon(prevAnimatedLevel);
                MainMenuLinks.Instance.levelUpText.text = prevAnimatedLevel.ToString();

                yield return new WaitForSeconds(0.75f);

                MainMenuLinks.Instance.prevExpBarImage.fillAmount = 0;
            }

            prevAnimatedLevel = animatedLevel;
            firstRound = false;

            yield return null;
        }

        // The gain was cleared when saved, so it counts once. The persistent UI and the room's
        // "level" property then read the saved total.
        UpdatePersistentLevelUI();

        // Other players in the room see the new level through the "level" custom property.
        if (PhotonNetwork.InRoom)
        {
            Hashtable hash = new Hashtable();
            hash.Add("level", GetLevel());

            PhotonNetwork.LocalPlayer.SetCustomProperties(hash);
        }

        yield return new WaitForSeconds(1);

        MainMenuLinks.Instance.expAnimator.SetTrigger("exit");

        yield return new WaitForSeconds(1);

        MainMenuLinks.Instance.expAnimator.enabled = false;
    }

    void UpdatePersistentLevelUI()
    {
        MainMenuLinks.Instance.persistentLevelText.text = GetLevel().ToString();
        MainMenuLinks.Instance.persistentLevelImage.sprite = LevelToIcon(GetLevel());

        MainMenuLinks.Instance.persistentExpText.text = string.Format("{0}/{1}xp", GetExp(), LevelToExp(GetLevel() + 1));
        MainMenuLinks.Instance.persistentExpBarImage.fillAmount = (float)(GetExp() - LevelToExp(GetLevel())) / (LevelToExp(GetLevel() + 1) - LevelToExp(GetLevel()));
    }

    /// <summary>
    /// These float overloads use the same formula as the int versions below.
    /// </summary>
    int ExpToLevel(float exp)
    {
        return Mathf.FloorToInt(Mathf.Sqrt(exp) / 8);
    }
    int LevelToExp(float level)
    {
        return Mathf.FloorToInt(Mathf.Pow(level * 8, 2));
    }

    int ExpToLevel(int exp)
    {
        return Mathf.FloorToInt(Mathf.Sqrt(exp) / 8);
    }

    int LevelToExp(int level)
    {
        return Mathf.FloorToInt(Mathf.Pow(level * 8, 2));
    }

    public Sprite LevelToIcon(int level)
    {
        // Each sprite covers 5 levels, so level 12 uses sprite 2. Levels past the last group use
        // the last sprite, for example any level above 14 when there are 3 sprites.
        if (level > levelSprites.Length * 5 - 1)
            return levelSprites[levelSprites.Length - 1];

        return levelSprites[level / 5];
    }

    public Gradient LevelToGradient(int level)
    {
        // Uses the same 5-level grouping and the same cap at the last gradient as LevelToIcon.
        if (level > levelColors.Length * 5 - 1)
            return levelColors[levelColors.Length - 1];

        return levelColors[level / 5];
    }

    public int GetLevel()
    {
        return ExpToLevel(PlayerPrefs.GetInt("exp"));
    }

    public int GetExp()
    {
        return PlayerPrefs.GetInt("exp");
    }

    public void SetUsername(string username)
    {
        // Angle brackets become underscores, so a name shown in TextMeshPro text cannot form a
        // rich-text tag.
        Username = username.Replace('<', '_').Replace('>', '_');
        PhotonNetwork.NickName = Username;

        PlayerPrefs.SetString("username", Username);
    }

    public void GainSessionExp(int exp)
    {
        // Negative gains count as 0, so session experience can never be reduced here.
        if (exp < 0) exp = 0;

        sessionExp += exp;
    }
}
