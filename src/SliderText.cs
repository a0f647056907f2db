/*
 * Mirrors a Slider's value into a TMP text using formatStyle, refreshing on every change and once
 * in Start so the text is right before the first move.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(Slider))] 
public class SliderText : MonoBehaviour
{
    [SerializeField] private string formatStyle = "0.0";
    [SerializeField] private TMP_Text text;
    [SerializeField] private bool rescale;
    private Slider slider;
    
    private void Awake() 
    {
        slider = GetComponent<Slider>();
        slider.onValueChanged.AddListener((a) =>
        {
            OnValueChanged();
        });
    }

    private void Start() 
    {
        OnValueChanged();
    }

    private void OnValueChanged() 
    {
        // With rescale, a range of -1 to 1 at value 0 gives (0+1)/(1+1)*100 = 50.
        text.text = rescale ? ((((slider.value + Mathf.Abs(slider.minValue)) / (slider.maxValue + Mathf.Abs(slider.minValue))) * 100f)).ToString(formatStyle) : (slider.value).ToString(formatStyle); 
    }
}
