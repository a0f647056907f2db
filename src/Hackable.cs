using UnityEngine;

public class Hackable : MonoBehaviour
{
    /// <summary>
    /// Holds an index that the empty lifecycle methods do not yet use.
    /// </summary>
    private int index;

    private void Start()
    {
        
    }

    private void OnDestroy()
    {
        
    }
}
