/*
 * Displays a UI Slider alongside a label text, a value text and two end images. Callers set the
 * label, the value text or the slider position, or snap it to either end. UpdateValueText shows
 * the slider value as a rounded percentage and swaps each end image to its alternate sprite while
 * the slider sits at that end. Awake caches the slider and texts, so it must run before the other
 * methods are called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderBar : MonoBehaviour
{
    Components components = new Components();
    
    [System.Serializable]
    public class Tweakables
    {
       public Sprite altSpriteMin;
       public Sprite altSpriteMax;
       public Sprite spriteMin;
       public Sprite spriteMax;
    }

    [System.Serializable]
    public class Instances
    {
       public Image imageMin;
       public Image imageMax;
    }

    public Tweakables tweakables;
    public Instances instances;

    class Components
    {
        public TextMeshProUGUI label;
        public TextMeshProUGUI value;
        public Slider slider;
    }

    private void Awake()
    {
        TextMeshProUGUI[] texts = GetComponentsInChildren<TextMeshProUGUI>();
        // The first child TextMeshProUGUI in hierarchy order becomes the label and the second the
        // value, so fewer than two throws an IndexOutOfRangeException.
        components.label = texts[0];
        components.value = texts[1];
        components.slider = GetComponent<Slider>();
    }

    public void SetLabelText(string newText)
    {
        components.label.text = newText;
    }

    public void SetValueText(string newText)
    {
        components.value.text = newText;
    }

    public void SetValue(float value)
    {
        components.slider.value = value;
    }

    public void UpdateValueText()
    {
        float value = components.slider.value;

        if (value <= components.slider.minValue) // At min value
        {
            // At or below the minimum the shown value is forced to 0, so a minValue of 0.2 still
            // displays "0".
            value = 0;
            instances.imageMin.sprite = tweakables.altSpriteMin;
        }
        else
        {
            instances.imageMin.sprite = tweakables.spriteMin;
        }

        if (value >= components.slider.maxValue) // At max value
        {
            // Clamps the display to maxValue, covering a value above the maximum.
            value = components.slider.maxValue;
            instances.imageMax.sprite = tweakables.altSpriteMax;
        }
        else
        {
            instances.imageMax.sprite = tweakables.spriteMax;
        }

        // A slider value of 0.456 becomes 45.6, rounds to 46 and shows "46".
        SetValueText(Mathf.Round(value * 100).ToString());
    }

    public void SetMax()
    {
        // Changes only the slider position, and the text and sprites update when UpdateValueText
        // runs.
        SetValue(components.slider.maxValue);
    }

    public void SetMin()
    {
        SetValue(components.slider.minValue);
    }
}
