// Stand-in for the UI effects package's shine effect (Coffee.UIExtensions UIShiny): nothing is drawn;
// Play sweeps effectFactor from 0 to 1 over duration seconds, as the shine runs across the graphic.
namespace Coffee.UIExtensions
{
    public class UIShiny : UnityEngine.MonoBehaviour
    {
        [UnityEngine.Range(0f, 1f)] public float effectFactor;
        public float duration = 1f;
        [System.NonSerialized] private bool m_Playing;

        public void Play(bool reset = true)
        {
            if (reset) effectFactor = 0f;
            m_Playing = true;
        }

        void Update()
        {
            if (!m_Playing) return;
            effectFactor = duration > 0 ? UnityEngine.Mathf.Min(1f, effectFactor + UnityEngine.Time.deltaTime / duration) : 1f;
            if (effectFactor >= 1f) m_Playing = false;
        }
    }
}
