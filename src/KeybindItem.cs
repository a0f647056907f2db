/*
 * One row of a rebinding menu. SetUp shows an action and its key, OnClick puts the row into a
 * waiting state, and Update takes the next key pressed and saves it through InputManager.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class KeybindItem : MonoBehaviour
{
    public TMP_Text text;
    public TMP_Text buttonText;
    public Button button;
    private bool waiting;
    private string myKeyName;

    public void SetUp(string keyName, KeyCode kc)
    {
        myKeyName = keyName;

        text.text = keyName;
        buttonText.text = kc.ToString();
    }

    public void OnClick()
    {
        waiting = true;

        buttonText.text = "<color=red><b>Waiting</b></color>";
    }

    void Update()
    {
        if (waiting)
        {
            // While waiting, every KeyCode is checked each frame. Escape cancels and restores the
            // current binding. Keys pressed in the same frame are all handled in enum order, so
            // the last one wins.
            foreach (KeyCode code in System.Enum.GetValues(typeof(KeyCode)))
            {
                if (Input.GetKeyDown(code))
                {
                    if (code != KeyCode.Escape)
                    {
                        InputManager.Instance.AssignKey(myKeyName, code);

                        SetUp(myKeyName, code);
                    }
                    else SetUp(myKeyName, InputManager.Instance.buttonKeys[myKeyName]);

                    waiting = false;
                }
            }
        }
    }
}
