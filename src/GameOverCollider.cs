/*
 * Ends the level once every Collider2D on this object has stayed in contact with the bodypart
 * layer for longer than a set delay. When a Bodypart enters any trigger, the script checks whether
 * all colliders are covered. If they are, it starts a coroutine that rechecks each frame and calls
 * GameOver on the LevelManager cached in Awake. The countdown stops without effect if any collider
 * clears first.
 */
using System.Collections;
using UnityEngine;

public class GameOverCollider : MonoBehaviour
{
    public Tweakables tweakables = new Tweakables();
    [SerializeField] Layers layers = new Layers();
    Instances instances = new Instances();

    [System.Serializable]
    public class Layers
    {
        public LayerMask bodypart;
    }

    [System.Serializable]
    public class Tweakables
    {
        public float gameOverDelayInSeconds = 1f;
    }

    class Instances
    {
        public LevelManager levelManager;
        public Collider2D[] colliders;
    }

    private void Awake()
    {
        instances.levelManager = GameObject.Find("LevelManager").GetComponent<LevelManager>();
        // All Collider2D components are gathered, not just triggers, and ConveyorIsClogged needs
        // every one of them touching.
        instances.colliders = GetComponents<Collider2D>();
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.GetComponent<Bodypart>() == null) // Ensure object in collider is a bodypart
        {
            return;
        }

        if (ConveyorIsClogged())
        {
            StartCoroutine(CountingDownToGameOver());
        }
    }

    public bool ConveyorIsClogged()
    {
        int count = 0;
        for (int i = 0; i < instances.colliders.Length; i++)
        {
            if (instances.colliders[i].IsTouchingLayers(layers.bodypart))
            {
                count++;
            }
        }

        // With 3 colliders and 2 touching, count is 2 and the result is false; with no colliders,
        // 0 equals 0 and it returns true.
        if (count == instances.colliders.Length)
        {
            return true;
        }

        return false;
    }

    private IEnumerator CountingDownToGameOver()
    {
        // The deadline is measured from when the coroutine starts, so with the default of 1 second
        // it fires on the first frame after start plus 1.
        float gameoverTime = Time.time + tweakables.gameOverDelayInSeconds;
        while (ConveyorIsClogged())
        {
            if (Time.time > gameoverTime)
            {
                instances.levelManager.GameOver();
                yield break;
            }
            else
            {
                // Waits one frame before the loop rechecks the clog, so game over happens only if
                // the conveyor stays covered the whole time.
                yield return null;
            }
        }
    }
}
