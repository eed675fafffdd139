/*
 * Controls a UI bar made of a text, a background image and a CanvasGroup that holds both. Each
 * setter hands one of these cached components to a GameManager helper, along with an optional
 * change duration and delay that default to 0. Awake fills the cache, so it must run before any
 * setter is called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextBar : MonoBehaviour
{
    Components components = new Components();

    class Components
    {
        public TextMeshProUGUI text;
        public Image image;
        public CanvasGroup canvasGroup;
    }

    private void Awake()
    {
        components.canvasGroup = GetComponent<CanvasGroup>();
        components.text = GetComponentInChildren<TextMeshProUGUI>();
        // GetComponentInChildren checks this object before its children, so the first Image found
        // is treated as the background.
        components.image = GetComponentInChildren<Image>();
    }
    
    public void SetText(string newText)
    {
        components.text.text = newText;
    }    

    public void SetTextColor(Color newColor, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        GameManager.SetColor(components.text, newColor, lengthOfChangeInSeconds, delayInSeconds);
    }

    /// <summary>
    /// Changes only the text's alpha, leaving the background image unchanged.
    /// </summary>
    public void SetTextAlpha(float newAlpha, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        GameManager.SetAlpha(components.text, newAlpha, lengthOfChangeInSeconds, delayInSeconds);
    }

    public void SetGradient(VertexGradient newGradient, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        GameManager.SetGradient(components.text, newGradient, lengthOfChangeInSeconds, delayInSeconds);
    }

    public void SetBackgroundColor(Color newColor, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        GameManager.SetColor(components.image, newColor, lengthOfChangeInSeconds, delayInSeconds);
    }

    public void SetAlpha(float alpha, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        // Targets the CanvasGroup, whose alpha scales the text and background together, unlike
        // SetTextAlpha, which affects only the text.
        GameManager.SetAlpha(components.canvasGroup, alpha, lengthOfChangeInSeconds, delayInSeconds);
    }
}
