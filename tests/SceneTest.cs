using System;
using System.Collections.Generic;
using System.Reflection;
using DataClasses;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host's part for a test, as the example does: builds the scene's objects, runs frames at
/// 60 per second, and destroys what it built when the test ends.
/// </summary>
public abstract class SceneTest : IDisposable
{
    readonly List<GameObject> made = new List<GameObject>();
    protected GameManager manager;

    protected GameObject Make(string name)
    {
        GameObject gameObject = new GameObject(name);
        made.Add(gameObject);
        return gameObject;
    }

    /// <summary>
    /// A main camera and the GameManager, its serialized fields set while it is inactive, then one
    /// frame so that it has started.
    /// </summary>
    protected GameManager StartManager(int width = 1080, int height = 2400)
    {
        Screen.SetResolution(width, height, true);
        Make("Main Camera").AddComponent<Camera>();
        GameObject overlay = Make("OverlayGeneric");
        overlay.SetActive(false);
        overlay.AddComponent<SpriteRenderer>().enabled = false;
        GameObject managerObject = Make("GameManager");
        managerObject.SetActive(false);
        manager = managerObject.AddComponent<GameManager>();
        manager.tweakables.overlayColorTalking = new Color(0, 0, 0, 0.5f);
        manager.tweakables.overlayColorFadeout = Color.black;
        manager.instances.loadingSceneName = "Loading";
        manager.instances.audioMixer = new AudioMixer();
        manager.instances.dialogsActors = new[] { new DialogActor() };
        manager.prefabs.overlayGeneric = overlay;
        managerObject.SetActive(true);
        Host.Frame(1f / 60);
        return manager;
    }

    protected SpriteRenderer Overlay(string name) => (SpriteRenderer)Private(Private(manager, "components"), name);
    protected static string ActiveScene => SceneManager.GetActiveScene().name;

    protected static object Private(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    protected static void Run(float seconds)
    {
        for (int frame = 0; frame < Math.Round(seconds * 60); frame++)
        {
            Host.Frame(1f / 60);
        }
    }

    /// <summary>
    /// Runs frames until the condition holds, at most ten seconds; gives the seconds it took.
    /// </summary>
    protected static float RunUntil(Func<bool> condition)
    {
        float seconds = 0;
        while (!condition())
        {
            Assert.True(seconds < 10, "the condition never came true");
            Host.Frame(1f / 60);
            seconds += 1f / 60;
        }
        return seconds;
    }

    public void Dispose()
    {
        foreach (GameObject gameObject in made)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02f;
    }
}
