/*
 * Runs an intro with a five-second skip countdown. A Skip call made while the countdown runs
 * stores skipIntro=1, so later launches skip straight away in Start.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class IntroSequence : MonoBehaviour
{
    [SerializeField] private TMP_Text skipTimerText;

    private float timeToSkip;
    private bool cancelSkip;

    private void Start()
    {
        SceneManager.LoadScene(1);

        timeToSkip = Time.time + 5;

        if (PlayerPrefs.GetInt("skipIntro") == 1)
        {
            Skip();
        }
    }

    private void Update()
    {
        if (!cancelSkip)
        {
            skipTimerText.text = $"Skip ({(timeToSkip - Time.time).ToString("0")})";

            // On timeout, the countdown is cancelled before Skip so that an intro which simply ran
            // out doesn't set skipIntro.
            if (timeToSkip - Time.time <= 0)
            {
                CancelSkip();

                Skip();
            }
        }
    }

    public void CancelSkip()
    {
        cancelSkip = true;
    }

    public void Skip()
    {
        if (!cancelSkip)
        {
            PlayerPrefs.SetInt("skipIntro", 1);
        }

        SceneManager.LoadScene(1);
    }
}
