/*
 * At Start, destroys the listed particle objects when the stored fancyParticles setting is false.
 */
using UnityEngine;

public class SettingsAffectedParticles : MonoBehaviour
{
    [SerializeField] GameObject[] fancyParticles;

    void Start()
    {
        if (!(bool)SettingsManager.Instance.properties["fancyParticles"])
        {
            for (int i = 0; i < fancyParticles.Length; i++)
            {
                Destroy(fancyParticles[i]);
            }
        }
    }
}
