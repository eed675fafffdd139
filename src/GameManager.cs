/*
 * Keeps one persistent game manager that survives scene loads and offers static helpers for game
 * speed, audio volume, two full-screen overlay sprites, timed color and alpha transitions, and
 * scene changes. Awake sets the single instance and creates the overlays. Start and each scene
 * load fit the camera viewport to a 9:16 shape, and Update clears the bars around it to black.
 * Each Set* call records its coroutine per target object in a static registry and stops any
 * earlier one for the same object and channel. LoadScene empties that registry before running the
 * fade-out, load and fade-in sequence, which drives the fade overlay through SetAlpha.
 */
using DataClasses;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Every static member except ExitGame reaches the instance through gameManager, so Awake must have
/// run first; before that they throw a NullReferenceException.
/// </summary>
public class GameManager : MonoBehaviour
{
    // --- --- --- --- --- ---
    // # Structures
    // --- --- --- --- --- ---

    #region Structures

    [System.Serializable]
    public class Tweakables
    {
        /// <summary>
        /// Applied to the talking overlay each time ToggleOverlayTalking turns it on, replacing
        /// whatever color it held.
        /// </summary>
        public Color overlayColorTalking;
        /// <summary>
        /// Applied by ToggleOverlayFadeout when it turns the fade overlay on; scene loads set their
        /// own white color instead.
        /// </summary>
        public Color overlayColorFadeout;

        /// <summary>
        /// Duration of both the fade to opaque before a scene load and the fade back to clear after
        /// it.
        /// </summary>
        public float overlayFadeLengthInSeconds = 1;
        /// <summary>
        /// Extra wait in the loading scene after it has finished loading and before the target
        /// scene starts loading; measured in scaled time, which LoadScene resets to 1.
        /// </summary>
        public float fakeLoadingLengthInSeconds = 1;

        public float lowPitchRange = 0.95f;
        public float highPitchRange = 1.05f;
    }

    [System.Serializable]
    public class Instances
    {
        /// <summary>
        /// Scene shown in between when LoadScene is called with useLoading true; LoadSceneAsync
        /// finds it by name, so it must be in the build settings.
        /// </summary>
        public string loadingSceneName;

        /// <summary>
        /// Needs exposed parameters named VolumeSound and VolumeMusic for the volume setters to
        /// take effect.
        /// </summary>
        public AudioMixer audioMixer;

        /// <summary>
        /// Copied into the static dialogActors in Awake so other code can reach it without the
        /// instance.
        /// </summary>
        public DialogActor[] dialogsActors;
    }

    /// <summary>
    /// Not serializable, so it never shows in the inspector; both overlays are created from the
    /// generic prefab in Awake.
    /// </summary>
    private class Components
    {
        public SpriteRenderer overlayTalking;
        public SpriteRenderer overlayFadeout;
    }

    [System.Serializable]
    public class Prefabs
    {
        /// <summary>
        /// Must carry a SpriteRenderer, because Awake fetches one from each of the two copies it
        /// makes.
        /// </summary>
        public GameObject overlayGeneric;
    }

    private class Properties
    {
        /// <summary>
        /// Applied to Application.targetFrameRate once in Awake.
        /// </summary>
        public const int defaultFramesPerSecond = 120;
        /// <summary>
        /// Width over height, 0.5625, so a portrait shape; EnforceAspectRatio compares the window's
        /// width over height against it.
        /// </summary>
        public const float defaultAspectRatio = 9f / 16f; //9:16
        /// <summary>
        /// Physics step captured in Awake before any speed change, so SetGameSpeed always scales
        /// from this original and not from an already scaled value.
        /// </summary>
        public float defaultFixedDeltaTime;

        public bool gameIsPaused = false;

        /// <summary>
        /// Whole-screen viewport, used by Update to clear the entire window, bars included.
        /// </summary>
        public static Rect unitRectangle = new Rect(0, 0, 1f, 1f);
        /// <summary>
        /// Viewport computed by EnforceAspectRatio and put back on the main camera every frame
        /// after the clear.
        /// </summary>
        public Rect currentViewRect;
    }

    private class UserData
    {
        /// <summary>
        /// Linear slider values last passed to the setters, 1 at full volume; the mixer only
        /// receives the decibel form.
        /// </summary>
        public float volumeSound = 1.0f;
        public float volumeMusic = 1.0f;
    }

    #endregion
    #region "Updating-Over-Time" Structures

    /// <summary>
    /// Pairs a running coroutine with the object it animates, so a later call for the same object
    /// can find and stop it.
    /// </summary>
    public class UpdateSource<T>
    {
        public IEnumerator coroutine;
        public T source;
    }

    /// <summary>
    /// Registry of running transitions, with one list per target type and channel. Color and alpha
    /// lists are separate, so a color change and an alpha change on the same object run side by
    /// side.
    /// </summary>
    private class Coroutines
    {
        public class Colors
        {
            public List<UpdateSource<SpriteRenderer>> renderers = new List<UpdateSource<SpriteRenderer>>();
            public List<UpdateSource<TextMeshProUGUI>> texts = new List<UpdateSource<TextMeshProUGUI>>();
            public List<UpdateSource<Image>> images = new List<UpdateSource<Image>>();
            /// <summary>
            /// Text gradients have their own list, so a gradient change does not stop a plain color
            /// change on the same text.
            /// </summary>
            public List<UpdateSource<TextMeshProUGUI>> gradients = new List<UpdateSource<TextMeshProUGUI>>();
        }

        public class Alphas
        {
            public List<UpdateSource<SpriteRenderer>> renderers = new List<UpdateSource<SpriteRenderer>>();
            public List<UpdateSource<TextMeshProUGUI>> texts = new List<UpdateSource<TextMeshProUGUI>>();
            public List<UpdateSource<Image>> images = new List<UpdateSource<Image>>();
            public List<UpdateSource<CanvasGroup>> canvasGroups = new List<UpdateSource<CanvasGroup>>();
        }

        public Colors colors = new Colors();
        public Alphas alphas = new Alphas();
    }

    #endregion
    
    // --- --- --- --- --- ---
    // # Members
    // --- --- --- --- --- ---

    [Header("# Main Stats")]
    public Tweakables tweakables = new Tweakables();
    public Instances instances = new Instances();
    public Prefabs prefabs = new Prefabs();

    private Components components = new Components();
    private Properties properties = new Properties();
    private UserData userData = new UserData();

    /// <summary>
    /// Static, so the registry outlives any single instance; ClearAllCoroutines swaps it for an
    /// empty one.
    /// </summary>
    private static Coroutines coroutines = new Coroutines();

    /// <summary>
    /// dialogActors below is filled from instances.dialogsActors in Awake.
    /// </summary>
    [Header("# Managers")]

    public static DialogActor[] dialogActors;

    /// <summary>
    /// The single live instance, set in Awake and used by the static helpers.
    /// </summary>
    public static GameManager gameManager { get; private set; }
    public static Controls controls { get; private set; }
    public static Vector2 inputTarget { get; private set; }

    /// <summary>
    /// Cached by EnforceAspectRatio each time it runs, so it follows the main camera of the current
    /// scene.
    /// </summary>
    private Camera mainCamera;

    // --- --- --- --- --- ---
    // # MonoBehaviour
    // --- --- --- --- --- ---

    private void Awake()
    {
        // A second manager, such as one placed in a scene loaded later, destroys itself so the
        // first one keeps its state and overlays.
        if (gameManager != null && gameManager != this)
        {
            Destroy(gameObject);
            return;
        }

        gameManager = this;
        // Keeps the manager, and any coroutine it runs, alive across scene loads;
        // LoadingSceneAsync depends on this to finish after the scene changes.
        DontDestroyOnLoad(gameObject);

        Application.targetFrameRate = Properties.defaultFramesPerSecond;

        controls = new Controls();
        dialogActors = instances.dialogsActors;

        // Two separate overlay copies let the talking dim and the scene fade be shown and colored
        // independently; both persist across scenes like the manager.
        components.overlayTalking = Instantiate(prefabs.overlayGeneric).GetComponent<SpriteRenderer>();
        DontDestroyOnLoad(components.overlayTalking.gameObject);
        components.overlayFadeout = Instantiate(prefabs.overlayGeneric).GetComponent<SpriteRenderer>();
        DontDestroyOnLoad(components.overlayFadeout.gameObject);
        // Moves the fade overlay to its own sorting layer, which must exist in the project's layer
        // settings.
        components.overlayFadeout.sortingLayerName = "FadeOut";
        properties.defaultFixedDeltaTime = Time.fixedDeltaTime;
    }

    private void Start()
    {
        // Fits the first scene's camera; later scenes are fitted by LoadingSceneAsync after each
        // load.
        EnforceAspectRatio();
    }

    private void Update()
    {
        //clear black bars
        Camera.main.rect = Properties.unitRectangle;
        // Clears color and depth to black across the full window so the letterbox or pillarbox
        // bars show black, then the camera is narrowed back to the fitted rectangle for normal
        // rendering.
        GL.Clear(true, true, Color.black);
        Camera.main.rect = properties.currentViewRect;
    }

    public static void ExitGame()
    {
        Application.Quit();
    }

    public static void SetGameSpeed(float gameSpeed)
    {
        Time.timeScale = gameSpeed;
        // Keeps the number of physics steps per real second constant: with a default step of 0.02
        // and a speed of 0.5, the step becomes 0.01 in game time, which is still 0.02 seconds of
        // real time.
        Time.fixedDeltaTime = gameManager.properties.defaultFixedDeltaTime * Time.timeScale;
    }

    public static void ToggleOverlayTalking()
    {
        // Turning the overlay on reapplies the tweakable color, so any alpha a transition left on
        // it is discarded.
        if (gameManager.components.overlayTalking.enabled)
        {
            gameManager.components.overlayTalking.enabled = false;
        }
        else
        {
            gameManager.components.overlayTalking.color = gameManager.tweakables.overlayColorTalking;
            gameManager.components.overlayTalking.enabled = true;
        }
    }

    public static void ToggleOverlayFadeout()
    {
        // Same toggle for the fade overlay; LoadingSceneAsync also enables and disables it
        // directly.
        if (gameManager.components.overlayFadeout.enabled)
        {
            gameManager.components.overlayFadeout.enabled = false;
        }
        else
        {
            gameManager.components.overlayFadeout.color = gameManager.tweakables.overlayColorFadeout;
            gameManager.components.overlayFadeout.enabled = true;
        }
    }

    public static void LoadScene(string sceneName, bool fadeOut = false, bool fadeIn = false, bool useLoading = true)
    {
        // Time scale is reset first because the fades and the fake loading wait run on scaled time
        // and would stall at speed 0.
        SetGameSpeed(1);
        gameManager.components.overlayTalking.enabled = false;

        // Stops every coroutine on this manager, including any earlier load sequence and all
        // recorded transitions, before the new sequence starts.
        gameManager.ClearAllCoroutines();
        gameManager.StartCoroutine(gameManager.LoadingSceneAsync(sceneName, fadeOut, fadeIn, useLoading));
    }

    #region Audio & Gui

    public static float GetVolumeSound() => gameManager.userData.volumeSound;
    public static void SetVolumeSound(Slider slider)
    {
        // Converts the linear slider value to decibels: 1 gives 0 dB, 0.5 gives about -6 dB, 0.1
        // gives -20 dB.
        gameManager.instances.audioMixer.SetFloat("VolumeSound", Mathf.Log10(slider.value) * 20);
        gameManager.userData.volumeSound = slider.value;
    }

    public static float GetVolumeMusic() => gameManager.userData.volumeMusic;
    public static void SetVolumeMusic(Slider slider)
    {
        gameManager.instances.audioMixer.SetFloat("VolumeMusic", Mathf.Log10(slider.value) * 20);
        gameManager.userData.volumeMusic = slider.value;
    }

    #endregion
    #region "Updating-Over-Time" Method (Loop by Frame)

    /// <summary>
    /// Restarts the color transition for this renderer: a recorded color coroutine on the same
    /// renderer is stopped and dropped, then a new one is recorded and started. With length 0 the
    /// color is set once after the delay. Even a zero delay waits one frame, because the coroutine
    /// always yields a WaitForSeconds first.
    /// </summary>
    public static void SetColor(SpriteRenderer source, Color targetColor, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        //check if an existing loop is already handling the change of source's color
        UpdateSource<SpriteRenderer> newSource = new UpdateSource<SpriteRenderer>();
        for (int i = 0; i < coroutines.colors.renderers.Count; i++)
        {
            if (coroutines.colors.renderers[i].source == source)
            {
                gameManager.StopCoroutine(coroutines.colors.renderers[i].coroutine);
                coroutines.colors.renderers.Remove(coroutines.colors.renderers[i]);
            }
        }

        //add new loop to coroutine record
        newSource.source = source;
        // The same enumerator object is both stored and started, so a later StopCoroutine can stop
        // it by reference.
        newSource.coroutine = gameManager.UpdatingColor(source, targetColor, lengthOfChangeInSeconds, delayInSeconds);
        coroutines.colors.renderers.Add(newSource);
        gameManager.StartCoroutine(newSource.coroutine);
    }

    /// <summary>
    /// Image version of the same restart-and-record pattern, using the images list of the color
    /// registry.
    /// </summary>
    public static void SetColor(Image source, Color targetColor, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        //check if an existing loop is already handling the change of source's color
        UpdateSource<Image> newSource = new UpdateSource<Image>();
        for (int i = 0; i < coroutines.colors.images.Count; i++)
        {
            if (coroutines.colors.images[i].source == source)
            {
                gameManager.StopCoroutine(coroutines.colors.images[i].coroutine);
                coroutines.colors.images.Remove(coroutines.colors.images[i]);
            }
        }

        //add new loop to coroutine record
        newSource.source = source;
        newSource.coroutine = gameManager.UpdatingColor(source, targetColor, lengthOfChangeInSeconds, delayInSeconds);
        coroutines.colors.images.Add(newSource);
        gameManager.StartCoroutine(newSource.coroutine);
    }

    /// <summary>
    /// Text color version; it shares no list with SetGradient, so both can run on one text.
    /// </summary>
    public static void SetColor(TextMeshProUGUI source, Color targetColor, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        //check if an existing loop is already handling the change of source's color
        UpdateSource<TextMeshProUGUI> newSource = new UpdateSource<TextMeshProUGUI>();
        for (int i = 0; i < coroutines.colors.texts.Count; i++)
        {
            if (coroutines.colors.texts[i].source == source)
            {
                gameManager.StopCoroutine(coroutines.colors.texts[i].coroutine);
                coroutines.colors.texts.Remove(coroutines.colors.texts[i]);
            }
        }

        //add new loop to coroutine record
        newSource.source = source;
        newSource.coroutine = gameManager.UpdatingColor(source, targetColor, lengthOfChangeInSeconds, delayInSeconds);
        coroutines.colors.texts.Add(newSource);
        gameManager.StartCoroutine(newSource.coroutine);
    }

    /// <summary>
    /// Same pattern for the four-corner text gradient, tracked in its own list.
    /// </summary>
    public static void SetGradient(TextMeshProUGUI source, VertexGradient targetGradient, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        //check if an existing loop is already handling the change of source's color
        UpdateSource<TextMeshProUGUI> newSource = new UpdateSource<TextMeshProUGUI>();
        for (int i = 0; i < coroutines.colors.gradients.Count; i++)
        {
            if (coroutines.colors.gradients[i].source == source)
            {
                gameManager.StopCoroutine(coroutines.colors.gradients[i].coroutine);
                coroutines.colors.gradients.Remove(coroutines.colors.gradients[i]);
            }
        }

        //add new loop to coroutine record
        newSource.source = source;
        newSource.coroutine = gameManager.UpdatingGradient(source, targetGradient, lengthOfChangeInSeconds, delayInSeconds);
        coroutines.colors.gradients.Add(newSource);
        gameManager.StartCoroutine(newSource.coroutine);
    }

    /// <summary>
    /// Restarts the alpha transition for this renderer; only the alpha list is touched, so a color
    /// transition already running on it keeps going.
    /// </summary>
    public static void SetAlpha(SpriteRenderer source, float targetAlpha, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        //check if an existing loop is already handling the change of source's alpha
        UpdateSource<SpriteRenderer> newSource = new UpdateSource<SpriteRenderer>();
        for (int i = 0; i < coroutines.alphas.renderers.Count; i++)
        {
            if (coroutines.alphas.renderers[i].source == source)
            {
                gameManager.StopCoroutine(coroutines.alphas.renderers[i].coroutine);
                coroutines.alphas.renderers.Remove(coroutines.alphas.renderers[i]);
            }
        }

        //add new loop to coroutine record
        newSource.source = source;
        newSource.coroutine = gameManager.UpdatingAlpha(source, targetAlpha, lengthOfChangeInSeconds, delayInSeconds);
        coroutines.alphas.renderers.Add(newSource);
        gameManager.StartCoroutine(newSource.coroutine);
    }

    /// <summary>
    /// Text version of the alpha restart.
    /// </summary>
    public static void SetAlpha(TextMeshProUGUI source, float targetAlpha, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        //check if an existing loop is already handling the change of source's alpha
        UpdateSource<TextMeshProUGUI> newSource = new UpdateSource<TextMeshProUGUI>();
        for (int i = 0; i < coroutines.alphas.texts.Count; i++)
        {
            if (coroutines.alphas.texts[i].source == source)
            {
                gameManager.StopCoroutine(coroutines.alphas.texts[i].coroutine);
                coroutines.alphas.texts.Remove(coroutines.alphas.texts[i]);
            }
        }

        //add new loop to coroutine record
        newSource.source = source;
        newSource.coroutine = gameManager.UpdatingAlpha(source, targetAlpha, lengthOfChangeInSeconds, delayInSeconds);
        coroutines.alphas.texts.Add(newSource);
        gameManager.StartCoroutine(newSource.coroutine);
    }

    /// <summary>
    /// Image version of the alpha restart.
    /// </summary>
    public static void SetAlpha(Image source, float targetAlpha, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        //check if an existing loop is already handling the change of source's alpha
        UpdateSource<Image> newSource = new UpdateSource<Image>();
        for (int i = 0; i < coroutines.alphas.images.Count; i++)
        {
            if (coroutines.alphas.images[i].source == source)
            {
                gameManager.StopCoroutine(coroutines.alphas.images[i].coroutine);
                coroutines.alphas.images.Remove(coroutines.alphas.images[i]);
            }
        }

        //add new loop to coroutine record
        newSource.source = source;
        newSource.coroutine = gameManager.UpdatingAlpha(source, targetAlpha, lengthOfChangeInSeconds, delayInSeconds);
        coroutines.alphas.images.Add(newSource);
        gameManager.StartCoroutine(newSource.coroutine);
    }

    /// <summary>
    /// Canvas group version; it sets the group's own alpha instead of a color.
    /// </summary>
    public static void SetAlpha(CanvasGroup source, float targetAlpha, float lengthOfChangeInSeconds = 0, float delayInSeconds = 0)
    {
        //check if an existing loop is already handling the change of source's alpha
        UpdateSource<CanvasGroup> newSource = new UpdateSource<CanvasGroup>();
        for (int i = 0; i < coroutines.alphas.canvasGroups.Count; i++)
        {
            if (coroutines.alphas.canvasGroups[i].source == source)
            {
                gameManager.StopCoroutine(coroutines.alphas.canvasGroups[i].coroutine);
                coroutines.alphas.canvasGroups.Remove(coroutines.alphas.canvasGroups[i]);
            }
        }

        //add new loop to coroutine record
        newSource.source = source;
        newSource.coroutine = gameManager.UpdatingAlpha(source, targetAlpha, lengthOfChangeInSeconds, delayInSeconds);
        coroutines.alphas.canvasGroups.Add(newSource);
        gameManager.StartCoroutine(newSource.coroutine);
    }

    #endregion
    #region Private Methods

    /// <summary>
    /// Fits the main camera's viewport to a centered 9:16 shape. A 1080 by 2400 window gives aspect
    /// 0.45 and scaleheight 0.8, so the view keeps full width, takes 0.8 of the height and starts
    /// at y 0.1. A 1920 by 1080 window gives scaleheight about 3.16, whose inverse 0.316 becomes
    /// the width, starting at x about 0.342.
    /// </summary>
    private void EnforceAspectRatio()
    {
        float windowaspect = (float)Screen.width / Screen.height;
        float scaleheight = windowaspect / Properties.defaultAspectRatio;
        mainCamera = Camera.main;
        // Starts from the camera's current rectangle, then overwrites all four values in either
        // branch.
        properties.currentViewRect = mainCamera.rect;

        // Window narrower than 9:16: keep full width and add bars above and below.
        if (scaleheight < 1.0f)
        {
            properties.currentViewRect.width = 1;
            properties.currentViewRect.height = scaleheight;
            properties.currentViewRect.x = 0;
            properties.currentViewRect.y = (1.0f - scaleheight) / 2.0f;
        }
        else // add pillarbox
        {
            // Inverted so it becomes the fraction of window width the view takes.
            scaleheight = 1.0f / scaleheight;
            properties.currentViewRect.width = scaleheight;
            properties.currentViewRect.height = 1;
            properties.currentViewRect.x = (1.0f - scaleheight) / 2.0f;
            properties.currentViewRect.y = 0;
        }

        mainCamera.rect = properties.currentViewRect;
    }

    private void ClearAllCoroutines()
    {
        // Records are dropped together with the coroutines so no stale entry is left to be stopped
        // later.
        StopAllCoroutines();
        coroutines = new Coroutines();
    }

    #endregion
    #region "Updating-Over-Time" Method (Coroutine)

    /// <summary>
    /// Blends RGB toward the target from the color held when the delay ends, keeping the renderer's
    /// current alpha each frame so a concurrent alpha transition is not overwritten. With length 2,
    /// after 0.5 seconds the blend factor is 0.25. A length of zero or less skips the loop, and
    /// with it the division, and sets the final color at once.
    /// </summary>
    private IEnumerator UpdatingColor(SpriteRenderer source, Color targetColor, float lengthOfChangeInSeconds, float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);

        // Start time and start color are taken after the delay, so changes made during the delay
        // become the starting point.
        float timeColorStartedChanging = Time.time;
        float timeColorFinishedChanging = Time.time + lengthOfChangeInSeconds;
        Color originalColor = source.color;

        while (Time.time < timeColorFinishedChanging)
        {
            Color newColor = Color.Lerp(originalColor, targetColor, (Time.time - timeColorStartedChanging) / lengthOfChangeInSeconds);
            newColor.a = source.color.a;
            source.color = newColor;
            yield return null;
        }

        // Snaps to the exact target RGB, since the last loop frame stops short of a blend factor
        // of 1.
        targetColor.a = source.color.a;
        source.color = targetColor;
    }

    /// <summary>
    /// Same blend for an Image, again leaving alpha to the alpha transitions.
    /// </summary>
    private IEnumerator UpdatingColor(Image source, Color targetColor, float lengthOfChangeInSeconds, float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);

        float timeColorStartedChanging = Time.time;
        float timeColorFinishedChanging = Time.time + lengthOfChangeInSeconds;
        Color originalColor = source.color;

        while (Time.time < timeColorFinishedChanging)
        {
            Color newColor = Color.Lerp(originalColor, targetColor, (Time.time - timeColorStartedChanging) / lengthOfChangeInSeconds);
            newColor.a = source.color.a;
            source.color = newColor;
            yield return null;
        }

        targetColor.a = source.color.a;
        source.color = targetColor;
    }

    /// <summary>
    /// Same blend for a text's main color.
    /// </summary>
    private IEnumerator UpdatingColor(TextMeshProUGUI source, Color targetColor, float lengthOfChangeInSeconds, float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);

        float timeColorStartedChanging = Time.time;
        float timeColorFinishedChanging = Time.time + lengthOfChangeInSeconds;
        Color originalColor = source.color;

        while (Time.time < timeColorFinishedChanging)
        {
            Color newColor = Color.Lerp(originalColor, targetColor, (Time.time - timeColorStartedChanging) / lengthOfChangeInSeconds);
            newColor.a = source.color.a;
            source.color = newColor;
            yield return null;
        }

        targetColor.a = source.color.a;
        source.color = targetColor;
    }

    /// <summary>
    /// Blends each gradient corner toward the matching target corner while keeping each corner's
    /// current alpha, with the same timing and zero-length shortcut as the color blends.
    /// </summary>
    private IEnumerator UpdatingGradient(TextMeshProUGUI source, VertexGradient targetGradient, float lengthOfChangeInSeconds, float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);

        float timeColorStartedChanging = Time.time;
        float timeColorFinishedChanging = Time.time + lengthOfChangeInSeconds;
        VertexGradient originalGradient = source.colorGradient;

        // Left unassigned here; all four corners are written at the start of each loop pass before
        // it is used.
        VertexGradient newGradient;
        while (Time.time < timeColorFinishedChanging)
        {
            newGradient.topLeft = Color.Lerp(originalGradient.topLeft, targetGradient.topLeft, (Time.time - timeColorStartedChanging) / lengthOfChangeInSeconds);
            newGradient.topRight = Color.Lerp(originalGradient.topRight, targetGradient.topRight, (Time.time - timeColorStartedChanging) / lengthOfChangeInSeconds);
            newGradient.bottomLeft = Color.Lerp(originalGradient.bottomLeft, targetGradient.bottomLeft, (Time.time - timeColorStartedChanging) / lengthOfChangeInSeconds);
            newGradient.bottomRight = Color.Lerp(originalGradient.bottomRight, targetGradient.bottomRight, (Time.time - timeColorStartedChanging) / lengthOfChangeInSeconds);

            newGradient.topLeft.a = source.colorGradient.topLeft.a;
            newGradient.topRight.a = source.colorGradient.topRight.a;
            newGradient.bottomLeft.a = source.colorGradient.bottomLeft.a;
            newGradient.bottomRight.a = source.colorGradient.bottomRight.a;

            source.colorGradient = newGradient;
            yield return null;
        }

        // Target corners take the current alphas so only the RGB ends at the target.
        targetGradient.topLeft.a = source.colorGradient.topLeft.a;
        targetGradient.topRight.a = source.colorGradient.topRight.a;
        targetGradient.bottomLeft.a = source.colorGradient.bottomLeft.a;
        targetGradient.bottomRight.a = source.colorGradient.bottomRight.a;

        source.colorGradient = targetGradient;
    }

    /// <summary>
    /// Moves only the alpha toward targetAlpha from its value when the delay ends, reading the
    /// current color each frame so RGB from a concurrent color transition is kept.
    /// LoadingSceneAsync waits for exactly 1 or 0, which the final assignment provides.
    /// </summary>
    private IEnumerator UpdatingAlpha(SpriteRenderer source, float targetAlpha, float lengthOfChangeInSeconds, float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);

        float timeAlphaStartedChanging = Time.time;
        float timeAlphaFinishedChanging = Time.time + lengthOfChangeInSeconds;
        float originalAlpha = source.color.a;

        while (Time.time < timeAlphaFinishedChanging)
        {
            Color newColor = source.color;
            newColor.a = Mathf.Lerp(originalAlpha, targetAlpha, (Time.time - timeAlphaStartedChanging) / lengthOfChangeInSeconds);

            source.color = newColor;
            yield return null;
        }

        // Sets the exact target alpha at the end, since the last frame's blend stops short of it.
        Color targetColor = source.color;
        targetColor.a = targetAlpha;
        source.color = targetColor;
    }

    /// <summary>
    /// Image version of the alpha blend.
    /// </summary>
    private IEnumerator UpdatingAlpha(Image source, float targetAlpha, float lengthOfChangeInSeconds, float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);

        float timeAlphaStartedChanging = Time.time;
        float timeAlphaFinishedChanging = Time.time + lengthOfChangeInSeconds;
        float originalAlpha = source.color.a;

        while (Time.time < timeAlphaFinishedChanging)
        {
            Color newColor = source.color;
            newColor.a = Mathf.Lerp(originalAlpha, targetAlpha, (Time.time - timeAlphaStartedChanging) / lengthOfChangeInSeconds);

            source.color = newColor;
            yield return null;
        }

        Color targetColor = source.color;
        targetColor.a = targetAlpha;
        source.color = targetColor;
    }

    /// <summary>
    /// Text version of the alpha blend.
    /// </summary>
    private IEnumerator UpdatingAlpha(TextMeshProUGUI source, float targetAlpha, float lengthOfChangeInSeconds, float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);

        float timeAlphaStartedChanging = Time.time;
        float timeAlphaFinishedChanging = Time.time + lengthOfChangeInSeconds;
        float originalAlpha = source.color.a;

        while (Time.time < timeAlphaFinishedChanging)
        {
            Color newColor = source.color;
            newColor.a = Mathf.Lerp(originalAlpha, targetAlpha, (Time.time - timeAlphaStartedChanging) / lengthOfChangeInSeconds);

            source.color = newColor;
            yield return null;
        }

        Color targetColor = source.color;
        targetColor.a = targetAlpha;
        source.color = targetColor;
    }

    /// <summary>
    /// Canvas group version; alpha lives on the group, so there is no color to preserve.
    /// </summary>
    private IEnumerator UpdatingAlpha(CanvasGroup source, float targetAlpha, float lengthOfChangeInSeconds, float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);

        float timeAlphaStartedChanging = Time.time;
        float timeAlphaFinishedChanging = Time.time + lengthOfChangeInSeconds;
        float originalAlpha = source.alpha;

        while (Time.time < timeAlphaFinishedChanging)
        {
            source.alpha = Mathf.Lerp(originalAlpha, targetAlpha, (Time.time - timeAlphaStartedChanging) / lengthOfChangeInSeconds);
            yield return null;
        }

        source.alpha = targetAlpha;
    }

    #endregion
    #region Asynchronous Loading

    /// <summary>
    /// Runs the scene change in order: optional fade to opaque white, optional loading scene with a
    /// fixed extra wait, target scene load, optional fade back to clear, then the overlay is turned
    /// off. Each wait polls one frame at a time. The viewport is refitted after each load so the
    /// newly loaded scene's main camera gets the 9:16 shape.
    /// </summary>
    private IEnumerator LoadingSceneAsync(string sceneName, bool fadeOut, bool fadeIn, bool useLoading)
    {
        // Starts transparent, so a fade out rises from clear; a fade in sets it opaque itself.
        components.overlayFadeout.color = new Color(1, 1, 1, 0);

        if(fadeOut)
        {
            components.overlayFadeout.enabled = true;
            // This zero-length call is stopped at once by the next call on the same renderer,
            // which then drives the fade up to 1.
            SetAlpha(components.overlayFadeout, 0, 0, 0);
            SetAlpha(components.overlayFadeout, 1, tweakables.overlayFadeLengthInSeconds, 0);

            // Waits until the fade's final assignment sets alpha to exactly 1.
            while (components.overlayFadeout.color.a < 1)
            {
                yield return null;
            }
        }

        AsyncOperation asyncLoader;
        if (useLoading)
        {
            // The overlay persists across scenes, so it is hidden while the loading scene shows.
            components.overlayFadeout.enabled = false;
            // The default single load mode replaces the current scenes.
            asyncLoader = SceneManager.LoadSceneAsync(instances.loadingSceneName);
            while (!asyncLoader.isDone)
            {
                yield return null;
            }

            EnforceAspectRatio();
            // Extra pause once the loading scene is ready, before the real load starts.
            yield return new WaitForSeconds(tweakables.fakeLoadingLengthInSeconds);
        }

        // Without fadeOut the overlay is still transparent here, so the old scene stays visible
        // until it is replaced. With fadeOut but no loading scene, the opaque overlay stays up and
        // covers the switch.
        asyncLoader = SceneManager.LoadSceneAsync(sceneName);
        while (!asyncLoader.isDone)
        {
            yield return null;
        }

        EnforceAspectRatio();

        if (fadeIn)
        {
            components.overlayFadeout.enabled = true;
            // Starts fully opaque white whether or not a fade out ran, so the new scene is
            // revealed from white.
            components.overlayFadeout.color = new Color(1, 1, 1, 1);
            SetAlpha(components.overlayFadeout, 0, tweakables.overlayFadeLengthInSeconds, 0);
            // Waits for the fade's final assignment to reach exactly 0.
            while (components.overlayFadeout.color.a > 0)
            {
                yield return null;
            }
        }

        // Hides the overlay on every path, including when no fade ran.
        components.overlayFadeout.enabled = false;
    }

    #endregion
}
