/*
 * Feeds the speed value from an inspector slider (0 to 1) into the child Animator's "speedPercent"
 * parameter each frame.
 */
using UnityEngine;

public class CharacterAnimator : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField] float testSpeedPercent;
    [SerializeField] float animSmoothTime = .1f;

    Animator anim;

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
    }

    void Update()
    {
        float speedPercent = testSpeedPercent;
        // This SetFloat overload damps the change over animSmoothTime seconds instead of jumping
        // to the new value.
        anim.SetFloat("speedPercent", speedPercent, animSmoothTime, Time.deltaTime);
    }
}
