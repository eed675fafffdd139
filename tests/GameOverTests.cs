using UnityEngine;
using Xunit;

public class GameOverTests : SceneTest
{
    /// <summary>
    /// Bodypart colliders go on layer 8, so the mask bit set in the constructor is 1 &lt;&lt; 8 =
    /// 256.
    /// </summary>
    const int bodypartLayer = 8;
    GameObject conveyor;
    Collider2D[] belt;

    /// <summary>
    /// The level's LevelManager and the conveyor with two colliders, its bodypart mask set as the
    /// engine's serializer sets a [SerializeField] field.
    /// </summary>
    public GameOverTests()
    {
        StartManager();
        Make("LevelManager").AddComponent<LevelManager>().instances.gameOverSceneName = "GameOver";
        conveyor = Make("Conveyor");
        belt = new[] { conveyor.AddComponent<Collider2D>(), conveyor.AddComponent<Collider2D>() };
        GameOverCollider gameOverCollider = conveyor.AddComponent<GameOverCollider>();
        ((GameOverCollider.Layers)Private(gameOverCollider, "layers")).bodypart = 1 << bodypartLayer;
    }

    Collider2D Part(string name, bool isBodypart = true)
    {
        GameObject part = Make(name);
        part.layer = bodypartLayer;
        if (isBodypart)
        {
            part.AddComponent<Bodypart>();
        }
        return part.AddComponent<Collider2D>();
    }

    [Fact]
    public void AJamThatLastsTheDelayEndsTheLevel()
    {
        Collider2D head = Part("Head");
        Collider2D arm = Part("Arm");
        belt[0].SetTouching(head, true);
        belt[1].SetTouching(arm, true);
        conveyor.SendMessage("OnTriggerEnter2D", arm);

        // RunUntil counts 1/60 s per frame, so this range allows about 60 to 66 frames from the
        // trigger to the fadeout.
        Assert.InRange(RunUntil(() => Overlay("overlayFadeout").enabled), 1, 1.1f);
        RunUntil(() => ActiveScene == "GameOver" && !Overlay("overlayFadeout").enabled);
    }

    [Fact]
    public void NoBodypartOrAGapInTheJamEndsNothing()
    {
        string scene = ActiveScene;
        Collider2D head = Part("Head");
        Collider2D rock = Part("Rock", false);
        belt[0].SetTouching(head, true);
        belt[1].SetTouching(rock, true);
        conveyor.SendMessage("OnTriggerEnter2D", rock);
        Run(2);
        Assert.False(Overlay("overlayFadeout").enabled);

        Collider2D arm = Part("Arm");
        belt[1].SetTouching(arm, true);
        conveyor.SendMessage("OnTriggerEnter2D", arm);
        Run(0.5f);
        // A one-frame gap in the head's touch, with no new trigger afterwards, must leave the
        // level running through the next two seconds.
        belt[0].SetTouching(head, false);
        Host.Frame(1f / 60);
        belt[0].SetTouching(head, true);
        Run(2);
        Assert.False(Overlay("overlayFadeout").enabled);
        Assert.Equal(scene, ActiveScene);
    }
}
