/*
 * A persistent singleton that adds one to a PlayerPrefs minute counter per real minute, using time
 * since startup so pausing or time scale does not affect it. A second copy destroys itself, so
 * scene loads keep the first one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimeStatTracker : MonoBehaviour
{
    public static TimeStatTracker Instance;
    private float nextTimeToAddMinute;

    private void Awake() 
    {
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        
    }
    private void Start()
    {
        nextTimeToAddMinute = Time.realtimeSinceStartup + 60f;
    }

    private void Update()
    {
        if (Time.realtimeSinceStartup >= nextTimeToAddMinute)
        {
            // The next deadline runs from now, so a stall longer than a minute still adds one
            // minute.
            nextTimeToAddMinute = Time.realtimeSinceStartup + 60f;

             //if time elapsed is 60s then increase minute count for respective scene
            if (SceneManager.GetActiveScene().buildIndex == 1)
            {
                // Build index 1 feeds totalTimePlayed; every other scene feeds
                // totalGameTimePlayed.
                PlayerPrefs.SetInt("totalTimePlayed", PlayerPrefs.GetInt("totalTimePlayed") + 1);
            }
            else
            {
                PlayerPrefs.SetInt("totalGameTimePlayed", PlayerPrefs.GetInt("totalGameTimePlayed") + 1);
            }
        }
    }
}
