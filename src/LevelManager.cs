using UnityEngine;

public class LevelManager : MonoBehaviour
{
    [System.Serializable]
    public class Instances
    {
        public string gameOverSceneName;
    }

    public Instances instances = new Instances();

    /// <summary>
    /// Ends the level: fades out and loads the game-over scene through the loading scene.
    /// </summary>
    public void GameOver()
    {
        GameManager.LoadScene(instances.gameOverSceneName, true, true);
    }
}
