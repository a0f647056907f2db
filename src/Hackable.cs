using UnityEngine;

public class Hackable : MonoBehaviour
{
    /// <summary>
    /// The index this hackable got when it registered with HacksManager.
    /// </summary>
    private int index;

    private void Start()
    {
        index = HacksManager.Instance.RegisterHackable(gameObject);
    }

    private void OnDestroy()
    {
        HacksManager.Instance.DeregisterHackable(gameObject);
    }
}
