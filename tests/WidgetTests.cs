using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WidgetTests : SceneTest
{
    /// <summary>
    /// Set by BuildSliderBar; only the slider tests read them.
    /// </summary>
    TextMeshProUGUI label;
    TextMeshProUGUI value;

    GameObject Child(GameObject parent, string name)
    {
        GameObject child = Make(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    [Fact]
    public void TextBar_SetsTextColoursGradientBackgroundAndAlpha()
    {
        StartManager();
        GameObject bar = Make("TextBar");
        CanvasGroup group = bar.AddComponent<CanvasGroup>();
        Image background = bar.AddComponent<Image>();
        TextMeshProUGUI text = Child(bar, "Text").AddComponent<TextMeshProUGUI>();
        TextBar textBar = bar.AddComponent<TextBar>();
        VertexGradient gradient = new VertexGradient { topLeft = Color.black, topRight = Color.black, bottomLeft = Color.white, bottomRight = Color.white };

        textBar.SetText("Hello");
        textBar.SetTextColor(new Color(1, 0, 0, 1));
        // The alpha replaces only the alpha of the red set just before, giving (1, 0, 0, 0.5).
        textBar.SetTextAlpha(0.5f);
        textBar.SetGradient(gradient);
        textBar.SetBackgroundColor(Color.black);
        textBar.SetAlpha(0.25f);
        Host.Frame(1f / 60);

        Assert.Equal("Hello", text.text);
        Assert.Equal(new Color(1, 0, 0, 0.5f), text.color);
        Assert.Equal(gradient, text.colorGradient);
        Assert.Equal(Color.black, background.color);
        Assert.Equal(0.25f, group.alpha);
    }

    /// <summary>
    /// A Slider with the label and value texts as its first two child texts; the end images and the
    /// four sprites set while it is inactive, as a scene's serialized fields are.
    /// </summary>
    SliderBar BuildSliderBar()
    {
        GameObject bar = Make("SliderBar");
        bar.SetActive(false);
        bar.AddComponent<Slider>();
        label = Child(bar, "Label").AddComponent<TextMeshProUGUI>();
        value = Child(bar, "Value").AddComponent<TextMeshProUGUI>();
        SliderBar sliderBar = bar.AddComponent<SliderBar>();
        sliderBar.instances = new SliderBar.Instances { imageMin = Make("Min").AddComponent<Image>(), imageMax = Make("Max").AddComponent<Image>() };
        sliderBar.tweakables = new SliderBar.Tweakables
        {
            spriteMin = new Sprite { name = "min" },
            spriteMax = new Sprite { name = "max" },
            altSpriteMin = new Sprite { name = "min alt" },
            altSpriteMax = new Sprite { name = "max alt" },
        };
        bar.SetActive(true);
        return sliderBar;
    }

    [Fact]
    public void SliderBar_ShowsItsLabelAndTheValueTimesAHundred()
    {
        SliderBar bar = BuildSliderBar();
        bar.SetLabelText("Music");
        // 0.456 times 100 is 45.6, which the value text must show as 46, so the text is rounded
        // rather than cut off.
        bar.SetValue(0.456f);
        bar.UpdateValueText();

        Assert.Equal("Music", label.text);
        Assert.Equal("46", value.text);
        // Between the ends both images keep their normal sprites.
        Assert.Same(bar.tweakables.spriteMin, bar.instances.imageMin.sprite);
        Assert.Same(bar.tweakables.spriteMax, bar.instances.imageMax.sprite);
    }

    [Fact]
    public void SliderBar_AtItsEndsShowsTheAlternateIcons()
    {
        SliderBar bar = BuildSliderBar();
        // At the minimum only the lower image switches to its alternate sprite while the upper
        // keeps its normal one, and the reverse holds at the maximum.
        bar.SetMin();
        bar.UpdateValueText();
        Assert.Equal("0", value.text);
        Assert.Same(bar.tweakables.altSpriteMin, bar.instances.imageMin.sprite);
        Assert.Same(bar.tweakables.spriteMax, bar.instances.imageMax.sprite);

        bar.SetMax();
        bar.UpdateValueText();
        Assert.Equal("100", value.text);
        Assert.Same(bar.tweakables.spriteMin, bar.instances.imageMin.sprite);
        Assert.Same(bar.tweakables.altSpriteMax, bar.instances.imageMax.sprite);
    }

    [Fact]
    public void FileFolder_OpensAndClosesBackToWhereItBegan()
    {
        GameObject folderObject = Make("Folder");
        folderObject.transform.position = new Vector3(0, 1, 0);
        Canvas canvas = folderObject.AddComponent<Canvas>();
        Button button = folderObject.AddComponent<Button>();
        FileFolder folder = folderObject.AddComponent<FileFolder>();
        folder.tweakables.maxHeight = 3;
        folder.tweakables.minHeight = -1;

        // Opening disables the button at once, and it comes back only once the move has finished,
        // which is what RunUntil waits for.
        folder.ToggleFileState();
        Assert.False(button.enabled);
        RunUntil(() => button.enabled);
        // The folder starts at y = 1 and must end between -1.11 and -1, near minHeight, with
        // sorting order 2 while open.
        Assert.InRange(folderObject.transform.position.y, -1.11f, -1);
        Assert.Equal(2, canvas.sortingOrder);

        folder.ToggleFileState();
        RunUntil(() => button.enabled);
        // Closing brings it back near its starting y of 1, not to maxHeight 3, and sets the
        // sorting order back to 0.
        Assert.InRange(folderObject.transform.position.y, 0.89f, 1);
        Assert.Equal(0, canvas.sortingOrder);
    }
}
