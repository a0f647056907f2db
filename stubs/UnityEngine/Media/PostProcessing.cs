// Stand-in for the post-processing package's volume (UnityEngine.Rendering.PostProcessing
// PostProcessVolume): nothing is drawn; it keeps the weight its effects are blended in with.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
        [Range(0f, 1f)] public float weight = 1f;
    }
}
