/*
 * Drives the main-menu pickers for skins and death effects. Start restores the saved choices from
 * PlayerPrefs, then builds one ResponseButton per skin and per death effect, each wired back to
 * SetSkin or SetDeathEffect with its button index. A skin index of -1 means a custom skin:
 * AssignCustomSkin downloads its texture from a stored URL and applies it over defaultMaterial.
 * Death effects are previewed by instantiating their prefab under a holder, and Update re-runs
 * SetDeathEffect on the previewed index once timeToRestartDeathEffect passes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class SkinManager : MonoBehaviour
{
    public static SkinManager Instance;

    [SerializeField] private GameObject responseButtonPrefab;

    /// <summary>
    /// -1 means no restart is pending; Update checks for it and SetDeathEffect sets it.
    /// </summary>
    private float timeToRestartDeathEffect = -1f;

    [SerializeField] private Skin[] skins;

    [SerializeField] private DeathEffect[] deathEffects;

    [SerializeField] private Material defaultMaterial;

    /// <summary>
    /// Holds -1 while a custom skin is in use.
    /// </summary>
    private int skinIndex;
    /// <summary>
    /// Changes only when the player's level meets the effect's level, unlike
    /// deathEffectPreviewIndex, which follows whatever is shown, locked or not.
    /// </summary>
    private int deathEffectIndex;
    private int deathEffectPreviewIndex;

    private void Awake() 
    {
        Instance = this;
    }

    private void Start()
    {
        // GetInt returns 0 for a missing key, so the first run selects skin 0 and effect 0.
        SetSkin(PlayerPrefs.GetInt("skin"));
        SetDeathEffect(PlayerPrefs.GetInt("deathEffect"));

        // The button index only advances for skins that get a button.
        int skinButtonIndex = 0;
        foreach (Skin skin in skins)
        {
            // StatsDisplay sets hasAllAchievements in its Awake, so skins needing every
            // achievement get no button until that flag is true.
            if (skin.requiresAllAchievements)
            {
                if (!StatsDisplay.Instance.hasAllAchievements)
                    continue;
            }

            ResponseButton button = Instantiate(responseButtonPrefab, MainMenuLinks.Instance.skinContainer).GetComponent<ResponseButton>();
            // With no icon, the material's main texture stands in; skins are always passed as
            // unlocked with level 0.
            button.AssignResponse(SetSkin, skinButtonIndex, skin.icon ? skin.icon : skin.mat.mainTexture, false, 0);
            skinButtonIndex++;
        }

        int effectButtonIndex = 0;
        foreach (DeathEffect deathEffect in deathEffects)
        {
            ResponseButton button = Instantiate(responseButtonPrefab, MainMenuLinks.Instance.deathEffectContainer).GetComponent<ResponseButton>();
            // The button is flagged locked while the player's level is below the effect's level,
            // and that level is passed along.
            button.AssignResponse(SetDeathEffect, effectButtonIndex, deathEffect.icon, UserDataManager.Instance.GetLevel() < deathEffect.level, deathEffect.level);
            effectButtonIndex++;
        }
    }

    private void Update()
    {
        // Fires once per scheduled restart, because the time is reset to -1 before the effect is
        // rebuilt.
        if (timeToRestartDeathEffect != -1 && Time.time >= timeToRestartDeathEffect)
        {
            timeToRestartDeathEffect = -1;
            SetDeathEffect(deathEffectPreviewIndex);
        }
    }

    public int GetSkinIndex() { return skinIndex; }
    public int GetDeathEffectIndex() { return deathEffectIndex; }

    public Skin GetSkin(int index) { return skins[index]; }

    public DeathEffect GetDeathEffect(int index) { return deathEffects[index]; }

    public void SetSkin(int index)
    {
        skinIndex = index;

        // The -1 branch reloads the URL that SetCustomSkin stored and leaves the saved skin key as
        // it is.
        if (index == -1)
        {
            StartCoroutine(AssignCustomSkin(GetSkinURL()));
        }
        else
        {
            MainMenuLinks.Instance.skinNameText.text = skins[index].name;
            MainMenuLinks.Instance.skinPreviewRenderer.material = skins[index].mat;

            PlayerPrefs.SetInt("skin", index);
        }
    }

    public void SetDeathEffect(int index)
    {
        MainMenuLinks.Instance.deathEffectNameText.text = deathEffects[index].name;

        // Only the first child is removed; Destroy takes effect at the end of the frame.
        if (MainMenuLinks.Instance.deathEffectPreviewHolder.childCount > 0)
        {
            Destroy(MainMenuLinks.Instance.deathEffectPreviewHolder.GetChild(0).gameObject);
        }

        // Locked effects are still previewed but neither saved nor made current; for example, at
        // level 3 an effect of level 5 changes only deathEffectPreviewIndex.
        if (UserDataManager.Instance.GetLevel() >= deathEffects[index].level)
        {
            PlayerPrefs.SetInt("deathEffect", index);
            deathEffectIndex = index;
        }

        deathEffectPreviewIndex = index;
        GameObject preview = Instantiate(deathEffects[index].prefab, MainMenuLinks.Instance.deathEffectPreviewHolder);

        // Effects that destroy themselves are rebuilt after loopTime seconds through Update; the
        // others keep playing because every particle system in them is set to loop.
        if (deathEffects[index].destroyLoop)
        {
            timeToRestartDeathEffect = Time.time + deathEffects[index].loopTime;
        }
        else
        {
            timeToRestartDeathEffect = -1;

            ParticleSystem[] particleSystems = preview.GetComponentsInChildren<ParticleSystem>();
            foreach (var ps in particleSystems)
            {
                ps.loop = true;
            }
        }
    }

    /// <summary>
    /// Saves -1 and the typed URL before downloading, so Start restores the custom skin on the next
    /// run.
    /// </summary>
    public void SetCustomSkin()
    {
        skinIndex = -1;
        PlayerPrefs.SetInt("skin", -1);
        PlayerPrefs.SetString("skin_url", MainMenuLinks.Instance.customSkinInputField.text);
        Debug.Log(MainMenuLinks.Instance.customSkinInputField.text);
        StartCoroutine(AssignCustomSkin(MainMenuLinks.Instance.customSkinInputField.text));
    }

    /// <summary>
    /// Shows the URL as the skin name while loading, replaces it with the error text on failure,
    /// and on success puts defaultMaterial on the preview with the downloaded texture as its main
    /// texture.
    /// </summary>
    IEnumerator AssignCustomSkin(string url)
    {
        MainMenuLinks.Instance.skinNameText.text = url;

        using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url))
        {
            yield return uwr.SendWebRequest();

            if (uwr.isNetworkError || uwr.isHttpError)
            {
                MainMenuLinks.Instance.skinNameText.text = uwr.error;
            }
            else
            {
                Texture2D texture = DownloadHandlerTexture.GetContent(uwr);

                MainMenuLinks.Instance.skinPreviewRenderer.material = defaultMaterial;
                MainMenuLinks.Instance.skinPreviewRenderer.material.mainTexture = texture;
            }
        }
    }

    public string GetSkinURL()
    {
        return PlayerPrefs.GetString("skin_url");
    }
}
