// The start: plays the host's part, as the Unity engine and the game's scene would (stubs/UnityEngine
// stands in for the engine), then drives each job of the scripts in turn and prints what came of it.
using System;
using System.Reflection;
using DataClasses;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The scene: a main camera and the GameManager, its serialized fields set while it is inactive.
Screen.SetResolution(1080, 2400, true);
// Camera.main in the stub gives the first Camera among all objects, so this camera is the one
// whose rect the boot line prints.
new GameObject("Main Camera").AddComponent<Camera>();
// Instantiate in the stub copies each non-Transform component field by field and keeps the
// original's active state, so a clone of this prefab starts inactive with its SpriteRenderer
// disabled.
GameObject overlayPrefab = new GameObject("OverlayGeneric");
overlayPrefab.SetActive(false);
overlayPrefab.AddComponent<SpriteRenderer>().enabled = false;
GameObject managerObject = new GameObject("GameManager");
// AddComponent on an active object calls Awake at once, so the object is made inactive first and
// Awake waits for SetActive(true) below, after the fields are filled.
managerObject.SetActive(false);
GameManager manager = managerObject.AddComponent<GameManager>();
manager.tweakables.overlayColorTalking = new Color(0, 0, 0, 0.5f);
manager.tweakables.overlayColorFadeout = Color.black;
manager.instances.loadingSceneName = "Loading";
manager.instances.audioMixer = new AudioMixer();
manager.instances.dialogsActors = new[] { new DialogActor() };
manager.prefabs.overlayGeneric = overlayPrefab;
managerObject.SetActive(true);
// Six frames of 1/60 s, in which the stub calls Start, then Update and the due coroutines, of
// every started behaviour.
RunFor(0.1f);

// Private reads an instance field by reflection, public or not, from the object's runtime type;
// the two overlay renderers are fetched once here and watched for the rest of the run.
object components = Private(manager, "components");
SpriteRenderer talking = (SpriteRenderer)Private(components, "overlayTalking");
SpriteRenderer fade = (SpriteRenderer)Private(components, "overlayFadeout");
Rect rect = Camera.main.rect;
// For this window the boot test expects x 0, y 0.1, width 1 and height 0.8: a 9:16 view as wide as
// 1080 is 1920 tall, which is 0.8 of 2400, centred with 0.1 above and below.
Console.WriteLine($"Boot: 1080x2400 window, camera rect x {rect.x:0.###} y {rect.y:0.###} width {rect.width:0.###} height {rect.height:0.###}; "
    + $"target frame rate {Application.targetFrameRate}; overlays {(talking != null && fade != null ? "made" : "missing")}, the fade one on \"{fade.sortingLayerName}\"");

// Scene loading, asked for while the game is paused.
GameManager.SetGameSpeed(0);
// Asked for at speed 0; the test of this same call expects timeScale to be back at 1 right after
// it.
GameManager.LoadScene("Level1", true, true);
Console.WriteLine($"LoadScene(\"Level1\", fade out, fade in) while paused: timeScale {Time.timeScale}");
// Last printed state, so the per-frame callback prints a line only when the scene or the overlay
// changes.
string stage = "";
// Runs until Level1 is active with the overlay off; a load asked for in one frame finishes at the
// start of the next, when FinishLoads sets the active scene name.
RunUntil(() => SceneName() == "Level1" && !fade.enabled, seconds =>
{
    // Alpha is left out of this key, so the changing alpha of a fade does not print a line every
    // frame.
    string now = $"scene {SceneName()}, overlay {(fade.enabled ? "on" : "off")}";
    if (now != stage)
    {
        stage = now;
        Console.WriteLine($"   at {seconds:0.00} s: {now}, alpha {fade.color.a:0.##}");
    }
});
// No fade out this time; the test of this call expects the overlay on at alpha 1 when the scene
// arrives and at alpha 0 once it turns off.
GameManager.LoadScene("Level2", false, true, false);
RunUntil(() => SceneName() == "Level2");
Console.WriteLine($"   LoadScene(\"Level2\", fade in only): on arrival overlay {(fade.enabled ? "on" : "off")}, alpha {fade.color.a:0.##}");
// Interpolation holes are evaluated left to right, so RunUntil finishes before the alpha after it
// is read.
Console.WriteLine($"   then clear and off after {RunUntil(() => !fade.enabled):0.00} s, alpha {fade.color.a:0.##}");

// Game speed.
GameManager.SetGameSpeed(0.5f);
// The test expects 0.01 here: the stub's default fixedDeltaTime of 0.02 times 0.5.
Console.WriteLine($"SetGameSpeed(0.5): timeScale {Time.timeScale}, fixedDeltaTime {Time.fixedDeltaTime:0.####}");
// Back to normal speed; at speed 0 the tween test sees no progress at all.
GameManager.SetGameSpeed(1);

// Overlays.
GameManager.ToggleOverlayTalking();
GameManager.ToggleOverlayFadeout();
// Each overlay shows the colour set in tweakables at the start: half-transparent black for
// talking, opaque black for the fade.
Console.WriteLine($"Overlays toggled: talking {(talking.enabled ? "on" : "off")} {Text(talking.color)}, fade {(fade.enabled ? "on" : "off")} {Text(fade.color)}");
GameManager.ToggleOverlayTalking();
GameManager.ToggleOverlayFadeout();
Console.WriteLine($"   toggled again: talking {(talking.enabled ? "on" : "off")}, fade {(fade.enabled ? "on" : "off")}");

// Volume, from the options' sliders.
Slider volumeSlider = new GameObject("Volume").AddComponent<Slider>();
// The stub Slider clamps any value set into minValue..maxValue, 0..1 by default.
volumeSlider.value = 0.5f;
GameManager.SetVolumeSound(volumeSlider);
volumeSlider.value = 1;
GameManager.SetVolumeMusic(volumeSlider);
// The tests expect about -6.02 dB for 0.5 and 0 dB for 1, that is 20 × log10 of the slider value;
// GetFloat gives 0 for a name never written.
manager.instances.audioMixer.GetFloat("VolumeSound", out float sound);
manager.instances.audioMixer.GetFloat("VolumeMusic", out float music);
// The getters give back the slider values, 0.5 and 1, not the decibels.
Console.WriteLine($"Volume: sound slider {GameManager.GetVolumeSound()} -> {sound:0.##} dB, music slider {GameManager.GetVolumeMusic()} -> {music:0.##} dB");

// Tweens: a sprite turns red over a second after half a second; an image's red turn is replaced by blue.
SpriteRenderer sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
Image image = new GameObject("Image").AddComponent<Image>();
// After the target come the colour, the length and the delay: red over 1 s from 0.5 s, with alpha
// going to 0.5 the same way; after RunFor(1), halfway through both, the sprite reads (1, 0.5, 0.5,
// 0.75).
GameManager.SetColor(sprite, new Color(1, 0, 0, 1), 1, 0.5f);
GameManager.SetAlpha(sprite, 0.5f, 1, 0.5f);
// Red over 2 s with no delay; after the next RunFor(1) it is halfway, (1, 0.5, 0.5, 1).
GameManager.SetColor(image, new Color(1, 0, 0, 1), 2);
RunFor(1);
Console.WriteLine($"Tweens: sprite halfway {Text(sprite.color)}");
// Replaces the red tween, as the tests show a second tween of the same kind does; from the
// half-red colour it reaches blue (0, 0, 1, 1) within the 2 s run.
GameManager.SetColor(image, new Color(0, 0, 1, 1), 0.5f);
// 120 frames: the sprite's tweens end at 1.5 s, well inside, leaving (1, 0, 0, 0.5).
RunFor(2);
Console.WriteLine($"   sprite at the end {Text(sprite.color)}; image after a second tween replaced the first {Text(image.color)}");

// TextBar: a CanvasGroup and an Image on the bar, the text a child.
GameObject textBarObject = new GameObject("TextBar");
CanvasGroup textBarGroup = textBarObject.AddComponent<CanvasGroup>();
Image textBarBackground = textBarObject.AddComponent<Image>();
GameObject textObject = new GameObject("Text");
// SetParent only appends to the parent's children, so GetComponentsInChildren finds the text after
// the bar's own components.
textObject.transform.SetParent(textBarObject.transform);
TextMeshProUGUI barText = textObject.AddComponent<TextMeshProUGUI>();
// Added last: AddComponent on an active object runs any Awake at once, so only components attached
// before this line are there to be found then.
TextBar textBar = textBarObject.AddComponent<TextBar>();
textBar.SetText("Hello");
textBar.SetTextColor(new Color(1, 0, 0, 1));
textBar.SetTextAlpha(0.5f);
textBar.SetGradient(new VertexGradient { topLeft = Color.black, topRight = Color.black, bottomLeft = Color.white, bottomRight = Color.white });
textBar.SetBackgroundColor(new Color(0, 0, 1, 1));
textBar.SetAlpha(0.25f, 0.5f);
RunFor(0.6f);
Console.WriteLine($"TextBar: \"{barText.text}\" {Text(barText.color)}, gradient top {Text(barText.colorGradient.topLeft)} bottom {Text(barText.colorGradient.bottomLeft)}, "
    + $"background {Text(textBarBackground.color)}, bar alpha {textBarGroup.alpha:0.##}");

// SliderBar: a Slider, label and value texts as children, end images and sprites set while inactive.
GameObject sliderBarObject = new GameObject("SliderBar");
// Inactive until its instances and tweakables are assigned, so Awake of SliderBar runs only at
// SetActive(true) below.
sliderBarObject.SetActive(false);
sliderBarObject.AddComponent<Slider>();
foreach (string name in new[] { "Label", "Value" })
{
    GameObject child = new GameObject(name);
    child.transform.SetParent(sliderBarObject.transform);
    child.AddComponent<TextMeshProUGUI>();
}
SliderBar sliderBar = sliderBarObject.AddComponent<SliderBar>();
sliderBar.instances = new SliderBar.Instances { imageMin = new GameObject("Min").AddComponent<Image>(), imageMax = new GameObject("Max").AddComponent<Image>() };
sliderBar.tweakables = new SliderBar.Tweakables
{
    spriteMin = new Sprite { name = "min" },
    spriteMax = new Sprite { name = "max" },
    altSpriteMin = new Sprite { name = "min alt" },
    altSpriteMax = new Sprite { name = "max alt" },
};
sliderBarObject.SetActive(true);
// Hierarchy order: the bar's own object first, which has no text, then Label and Value in the
// order added, so index 0 is the label and 1 the value.
TextMeshProUGUI[] sliderTexts = sliderBar.GetComponentsInChildren<TextMeshProUGUI>();
sliderBar.SetLabelText("Music");
Console.Write($"SliderBar \"{sliderTexts[0].text}\":");
// Each pair holds a label to print and the call; SetValue(5) lies outside the default 0..1 range
// that the stub Slider clamps to.
foreach ((string call, Action act) in new (string, Action)[] { ("SetValue(0.456)", () => sliderBar.SetValue(0.456f)), ("SetMin()", sliderBar.SetMin), ("SetMax()", sliderBar.SetMax), ("SetValue(5)", () => sliderBar.SetValue(5)) })
{
    act();
    sliderBar.UpdateValueText();
    // The end images' sprite names show which of the four tweakable sprites each end carries after
    // the call.
    Console.Write($" {call} shows {sliderTexts[1].text} [{sliderBar.instances.imageMin.sprite.name} | {sliderBar.instances.imageMax.sprite.name}];");
}
Console.WriteLine();

// FileFolder: the player presses the folder's Button, which acts only while it is enabled.
GameObject folderObject = new GameObject("Folder");
folderObject.transform.position = new Vector3(0, 1, 0);
Canvas folderCanvas = folderObject.AddComponent<Canvas>();
Button folderButton = folderObject.AddComponent<Button>();
FileFolder folder = folderObject.AddComponent<FileFolder>();
// Heights the folder moves between; the printed y after each toggle shows where it ended from the
// starting 1.
folder.tweakables.maxHeight = 3;
folder.tweakables.minHeight = -1;
foreach (string move in new[] { "opened", "closed" })
{
    // The Button stands for the player's press: the toggle is called only while it is enabled, as
    // a disabled Button cannot be pressed.
    if (folderButton.enabled)
    {
        folder.ToggleFileState();
    }
    // Waits for the Button to be enabled again and gives the time taken; 0 when it was never
    // turned off.
    float seconds = RunUntil(() => folderButton.enabled);
    Console.WriteLine($"Folder {move} (began at y 1) in {seconds:0.00} s: y {folderObject.transform.position.y:0.##}, sorting order {folderCanvas.sortingOrder}");
}

// Conveyor: two bodyparts jam both of its colliders.
const int bodypartLayer = 8;
// GameOver of LevelManager loads this scene with fade out and fade in; the example never calls it
// directly.
new GameObject("LevelManager").AddComponent<LevelManager>().instances.gameOverSceneName = "GameOver";
GameObject conveyor = new GameObject("Conveyor");
// Two colliders on one object; each is touched by one bodypart below.
Collider2D[] belt = { conveyor.AddComponent<Collider2D>(), conveyor.AddComponent<Collider2D>() };
// The next line sets the private bodypart mask through Private; it changes the collider's own
// Layers object, which must be a class, since assigning a field of an unboxed struct would not
// compile.
GameOverCollider gameOverCollider = conveyor.AddComponent<GameOverCollider>();
((GameOverCollider.Layers)Private(gameOverCollider, "layers")).bodypart = 1 << bodypartLayer;
for (int i = 0; i < belt.Length; i++)
{
    GameObject part = new GameObject("Bodypart " + i) { layer = bodypartLayer };
    part.AddComponent<Bodypart>();
    Collider2D partCollider = part.AddComponent<Collider2D>();
    // SetTouching records the contact on both colliders, standing in for a physics step.
    belt[i].SetTouching(partCollider, true);
    // SendMessage calls OnTriggerEnter2D, private or not, on every MonoBehaviour of the conveyor,
    // GameOverCollider among them, as Unity's trigger callback would.
    conveyor.SendMessage("OnTriggerEnter2D", partCollider);
}
// The fade overlay turning on marks the start of the game-over load; the printed time is set
// against the collider's delay.
float jam = RunUntil(() => fade.enabled);
Console.WriteLine($"Conveyor jammed: game over after {jam:0.00} s (delay {gameOverCollider.tweakables.gameOverDelayInSeconds} s)");
// Then waits through the Loading scene and the fade in until GameOver is active and the overlay is
// off.
RunUntil(() => SceneName() == "GameOver" && !fade.enabled);
Console.WriteLine($"   active scene after the fades: {SceneName()}");

// Exit.
Application.quitting += () => Console.WriteLine("ExitGame: the application quit");
GameManager.ExitGame();

static void RunFor(float seconds)
{
    // Math.Round(seconds × 60) frames, each 1/60 s before time scaling: 0.1 gives 6, 0.6 gives 36,
    // 2 gives 120.
    for (int frame = 0; frame < Math.Round(seconds * 60); frame++)
    {
        Host.Frame(1f / 60);
    }
}

// Runs frames at 60 a second until the condition holds (at most a minute); gives the seconds it took.
static float RunUntil(Func<bool> condition, Action<float> eachFrame = null)
{
    // Counts unscaled frame time, so at speed 0 the one-minute limit still ends the wait; a
    // condition already true gives 0 with no frame run.
    float seconds = 0;
    while (!condition() && seconds < 60)
    {
        Host.Frame(1f / 60);
        seconds += 1f / 60;
        eachFrame?.Invoke(seconds);
    }
    return seconds;
}

// Before any load the active Scene is the default struct, whose name is null.
static string SceneName() => SceneManager.GetActiveScene().name ?? "(first scene)";
static string Text(Color color) => $"({color.r:0.##}, {color.g:0.##}, {color.b:0.##}, {color.a:0.##})";
// GetField does not see private fields declared on a base class, and a wrong name gives null and
// then a NullReferenceException.
static object Private(object target, string field) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
