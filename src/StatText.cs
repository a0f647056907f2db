/*
 * Shows an integer in the assigned TMP text.
 */
using UnityEngine;
using TMPro;

public class StatText : MonoBehaviour
{
    [SerializeField] private TMP_Text text;

    public void SetValue(int value) 
    {
        text.text = value.ToString();
    }
}
