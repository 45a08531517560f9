/*
 * Exposes GameQuit, which calls Application.Quit to close the built player.
 */
using UnityEngine;

public class GameEnd : MonoBehaviour
{
    public void GameQuit(){
        Application.Quit();
    }
}
