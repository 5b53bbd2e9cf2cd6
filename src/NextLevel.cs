/*
 * When an object tagged Player enters the trigger, or GoToLevel is called, asks the GUI manager to
 * load the scene named in level.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NextLevel : MonoBehaviour
{
    public string level;

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            GoToLevel();
        }
    }

    public void GoToLevel()
    {
        GameManager.gui.GoToScene(level);
    }
}
