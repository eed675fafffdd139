/*
 * Animates a file object between closed and open states each time it is toggled. Opening raises it
 * to maxHeight, sets the canvas sorting order to 2, then lowers it to minHeight; closing raises
 * it, resets the order to 0, then lowers it to the height recorded in Awake. The button stays
 * disabled while a coroutine runs, so clicking it cannot start a second animation mid-move.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class FileFolder : MonoBehaviour
{
    [System.Serializable]
    public class Tweakables
    {
        public float minHeight;
        public float maxHeight = 10f;
        public float fileSpeed = 0.1f;
    }

    private class Components
    {
        public Canvas fileCanvas;
        public Button fileButton;
    }

    private class Properties
    {
        public Transform location;
        public float originalHeight;
        public bool fileIsOpen;
    }

    public Tweakables tweakables = new Tweakables();
    Components components = new Components();
    Properties properties = new Properties();


    private void Awake()
    {
        components.fileCanvas = GetComponent<Canvas>();
        components.fileButton = GetComponent<Button>();

        properties.location = GetComponent<Transform>();
        // The starting world y, captured once, is the resting height that ClosingFile descends
        // back to.
        properties.originalHeight = properties.location.position.y;
    }

    public void ToggleFileState()
    {
        // Only the end of either coroutine turns the button back on.
        components.fileButton.enabled = false;

        if (properties.fileIsOpen)
        {                    
            StartCoroutine(ClosingFile());                   
            return;
        }

        StartCoroutine(OpeningFile());

    }

    IEnumerator OpeningFile()
    {
        // Moves one fixed step per frame and stops once y reaches maxHeight, so it can overshoot
        // by less than one step; fileSpeed must be positive or the loops never end.
        while (properties.location.position.y < tweakables.maxHeight)
        {
            properties.location.position += Vector3.up * tweakables.fileSpeed;
            yield return null;
        }

        // Raising the order makes this canvas draw over canvases with lower orders while it sinks
        // into view.
        components.fileCanvas.sortingOrder = 2;

        while (properties.location.position.y > tweakables.minHeight)
        {
            properties.location.position += Vector3.down * tweakables.fileSpeed;
            yield return null;
        }

        properties.fileIsOpen = true;
        components.fileButton.enabled = true;
    }

    IEnumerator ClosingFile()
    {
        while (properties.location.position.y < tweakables.maxHeight)
        {
            properties.location.position += Vector3.up * tweakables.fileSpeed;
            yield return null;
        }
        components.fileCanvas.sortingOrder = 0;
        while (properties.location.position.y > properties.originalHeight)
        {
            properties.location.position += Vector3.down * tweakables.fileSpeed;
            yield return null;
        }
        properties.fileIsOpen = false;
        components.fileButton.enabled = true;
    }

}
