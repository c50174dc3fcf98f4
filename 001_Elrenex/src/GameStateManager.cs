/*
 * Keeps a single scene-persistent manager whose public game state starts as Offline.
 */
using UnityEngine;

public class GameStateManager : MonoBehaviour
{
    public enum GameState { Offline, Online }
    public GameState gameState = GameState.Offline;
    private static GameStateManager instance;
    public static GameStateManager Instance => instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Later copies destroy their GameObject, so Instance stays the first one.
            Destroy(gameObject);
        }
    }
}
