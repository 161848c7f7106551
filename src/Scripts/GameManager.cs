/*
 * Persistent singleton that drives progression. It loads saved PlayerData on Awake and loads
 * levels in order by playerData.levelNum. After the last level, it plays the scenes of one ending
 * chain, chosen from the notes, parts and lotuses collected. Scene changes go through fadeScreen:
 * LoadScene fades to dark, the dark callback starts the async load, and the sceneLoaded handler
 * clears the pending operation and fades back in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class GameManager : MonoBehaviour
{
    private static GameManager instance;

    public static GameManager Instance
    {
        get
        {
            return instance;
        }
    }

    public UI_FadeScreen fadeScreen;
    public GameObject blackScreen;

    public List<string> levels = new List<string>();

    public List<EndingChain> endings = new List<EndingChain>();

    [Space]
    [SerializeField]
    private bool startWithGameplay;

    [Space]
    public int MaxCollectedParts = 10;
    public int MaxCollectedNotes = 10;
    public int MaxCollectedLotuses = 10;

    private AsyncOperation loadingOperation;

    private PlayerData playerData;

    private int endingChainIndex;

    private void Awake()
    {
        if (instance != null)
        {
            // Destroy(this) removes only this component; the duplicate's GameObject remains.
            Destroy(this);
            return;
        }

        instance = this;

        playerData = new PlayerData("player_data");
        PlayerData.Load(ref playerData, null);

        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;

        if (startWithGameplay)
        {
            startWithGameplay = false;
            blackScreen.SetActive(true);
            ContinueGame();
        }
    }

    public void NewGame()
    {
        PlayerData.Reset(ref playerData, null);
        LoadScene(levels[0]);
    }

    public void ContinueGame()
    {
        // A levelNum equal to or past the level count means the player is in the endings.
        if (playerData.levelNum < levels.Count)
        {
            LoadScene(levels[playerData.levelNum]);
        }
        else
        {
            int endingIndex = EndingIndex();

            if (endingIndex < endings.Count)
            {
                if (endingChainIndex < endings[endingIndex].scenes.Count)
                {
                    LoadScene(endings[endingIndex].scenes[endingChainIndex]);
                }
            }


        }
    }

    /// <summary>
    /// Thresholds are nested, so notes are checked first. With all maximums at 10, reaching 10
    /// notes and 10 parts but only 3 lotuses returns 2. Below 10 notes, the result is 0 whatever
    /// else was collected.
    /// </summary>
    private int EndingIndex()
    {
        if (playerData.collectedNotes >= MaxCollectedNotes)
        {
            if (playerData.collectedParts >= MaxCollectedParts)
            {
                if (playerData.collectedLotuses >= MaxCollectedLotuses)
                {
                    return 3; //excellent
                }

                return 2; //normal
            }

            return 1; //bad
        }


        return 0; //worst
    }

    public void FinishLevel()
    {
        if (playerData.levelNum < levels.Count)
        {
            playerData.levelNum++;
            // Finishing the last level raises levelNum to levels.Count, so the next ContinueGame
            // enters the endings.
            playerData.SaveData();
        }
        else
        {
            // The position inside the ending chain is kept only in memory and is not saved.
            endingChainIndex++;
        }

        ContinueGame();
    }

    public void LoadScene(string sceneName)
    {
        // While an async load is pending, further requests are ignored.
        if (loadingOperation != null) return;

        fadeScreen.onDarkAction = delegate ()
        {
            // The load starts only once the screen is fully dark, so the scene switch stays
            // hidden.
            loadingOperation = SceneManager.LoadSceneAsync(sceneName);
        };

        fadeScreen.ToDark();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Clearing the operation allows the next LoadScene call.
        loadingOperation = null;
        fadeScreen.ToTransporent();
    }

    private void OnSceneUnloaded(Scene scene)
    {

    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }
}

[System.Serializable]
public class EndingChain
{
    /// <summary>
    /// Ordered scenes of one ending, loaded one at a time as FinishLevel advances endingChainIndex.
    /// </summary>
    public List<string> scenes = new List<string>();
}
