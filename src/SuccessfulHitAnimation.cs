using UnityEngine;

/// <summary>
/// Both Unity messages are empty.
/// </summary>
public class SuccessfulHitAnimation : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
