/*
 * Puts a given texture on the linked renderer's material as its main texture.
 */
using UnityEngine;

public class PlayerDeathEffect : MonoBehaviour
{
    [SerializeField] private Renderer playerFillInRenderer;

    public void AssignTexture(Texture texture) { playerFillInRenderer.material.mainTexture = texture; }
}
