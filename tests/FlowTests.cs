using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FlowTests : World
{
    public FlowTests() { PlayerPrefs.DeleteAll(); }

    static GameManager BuildGame(bool startWithGameplay = false)
    {
        foreach (var name in new[] { "L1", "L2", "Worst1", "Worst2", "Bad", "Normal", "Excellent" })
            SceneManager.AddScene(name, () => new GameObject(name));
        var boot = new GameObject("Boot");
        boot.SetActive(false);
        var game = boot.AddComponent<GameManager>();
        game.fadeScreen = Make<UI_FadeScreen>("Fade", boot.transform);
        game.fadeScreen.animator = game.fadeScreen.gameObject.AddComponent<Animator>();
        game.blackScreen = new GameObject("Black");
        game.blackScreen.SetActive(false);
        game.blackScreen.transform.SetParent(boot.transform);
        game.levels.AddRange(new[] { "L1", "L2" });
        foreach (var chain in new[] { new[] { "Worst1", "Worst2" }, new[] { "Bad" }, new[] { "Normal" }, new[] { "Excellent" } })
            game.endings.Add(new EndingChain { scenes = new System.Collections.Generic.List<string>(chain) });
        Set(game, "startWithGameplay", startWithGameplay);
        boot.SetActive(true);
        Engine.Frame(0.02f);
        return game;
    }

    /// <summary>The fade clip plays out: its last frame's event, the load, then its first frame's event.</summary>
    static string FadeAndLoad(GameManager game)
    {
        Assert.Equal(1, game.fadeScreen.animator.GetFloat("speed_multiplier"));
        game.fadeScreen.gameObject.SendMessage("Animation_End");
        Engine.Frame(0.02f);
        Assert.Equal(-1, game.fadeScreen.animator.GetFloat("speed_multiplier"));
        game.fadeScreen.gameObject.SendMessage("Animation_Begin");
        Assert.False(game.fadeScreen.gameObject.activeSelf);
        return SceneManager.GetActiveScene().name;
    }

    [Fact]
    public void NewGameLoadsTheFirstLevelAndFinishingLevelsLeadsToTheEndingChain()
    {
        var game = BuildGame();
        PlayerData.Instance.levelNum = 1;
        PlayerData.Instance.Sound = 0.9f;
        game.NewGame();
        Assert.True(game.fadeScreen.gameObject.activeSelf);
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Assert.Equal("L1", FadeAndLoad(game));
        Assert.Equal(0, PlayerData.Instance.levelNum);
        Assert.Equal(0.9f, PlayerData.Instance.Sound);

        game.FinishLevel();
        Assert.Contains("\"levelNum\":1", PlayerPrefs.GetString("player_data"));
        Assert.Equal("L2", FadeAndLoad(game));
        game.FinishLevel();
        Assert.Equal("Worst1", FadeAndLoad(game));
        game.FinishLevel();
        Assert.Equal("Worst2", FadeAndLoad(game));
        Assert.Equal(2, PlayerData.Instance.levelNum);

        // a scene that holds a manager of its own, loaded again, leaves the persistent one in charge
        GameManager copy = null;
        SceneManager.AddScene("Menu", () =>
        {
            copy = new GameObject("Boot").AddComponent<GameManager>();
            copy.fadeScreen = Make<UI_FadeScreen>("Fade", copy.transform);
            copy.fadeScreen.animator = copy.fadeScreen.gameObject.AddComponent<Animator>();
        });
        game.LoadScene("Menu");
        Assert.Equal("Menu", FadeAndLoad(game));
        Assert.Same(game, GameManager.Instance);
        Assert.Equal(2, PlayerData.Instance.levelNum);
        var copyFade = copy.fadeScreen.animator;
        game.NewGame();
        Assert.Equal("L1", FadeAndLoad(game));
        Assert.Equal(0, copyFade.GetFloat("speed_multiplier"));
    }

    [Fact]
    public void TheEndingFollowsTheCollectedNotesPartsAndLotuses()
    {
        var game = BuildGame();
        var data = PlayerData.Instance;
        data.levelNum = 2;
        foreach (var (notes, parts, lotuses, ending) in new[] { (9, 10, 10, "Worst1"), (10, 9, 10, "Bad"), (10, 10, 9, "Normal"), (10, 10, 10, "Excellent") })
        {
            data.collectedNotes = notes; data.collectedParts = parts; data.collectedLotuses = lotuses;
            game.ContinueGame();
            Assert.Equal(ending, FadeAndLoad(game));
        }
    }

    [Fact]
    public void StartWithGameplayContinuesTheSavedLevelBehindTheBlackScreen()
    {
        var saved = new PlayerData("player_data") { levelNum = 1 };
        saved.SaveData();
        var game = BuildGame(startWithGameplay: true);
        Assert.True(game.blackScreen.activeSelf);
        Assert.Equal("L2", FadeAndLoad(game));
        Assert.Equal(1, PlayerData.Instance.levelNum);
    }

    [Fact]
    public void FadeScreenCallsItsActionsOnItsAnimationEvents()
    {
        var fade = Make<UI_FadeScreen>();
        fade.animator = fade.gameObject.AddComponent<Animator>();
        fade.gameObject.SetActive(false);
        int dark = 0, transparent = 0;
        fade.onDarkAction = () => dark++;
        fade.onTransparentAction = () => transparent++;
        fade.ToDark();
        Assert.True(fade.gameObject.activeSelf);
        fade.gameObject.SendMessage("Animation_Begin");
        fade.gameObject.SendMessage("Animation_End");
        fade.gameObject.SendMessage("Animation_End");
        Assert.Equal((1, 0), (dark, transparent));
        fade.ToTransporent();
        fade.gameObject.SendMessage("Animation_End");
        fade.gameObject.SendMessage("Animation_Begin");
        Assert.Equal((1, 1), (dark, transparent));
        Assert.False(fade.gameObject.activeSelf);
    }

    [Fact]
    public void PlayerDataLoadsSavesResetsAndSignalsANewLanguage()
    {
        var data = new PlayerData("test");
        PlayerData.Load(ref data, new PlayerData.InitPlayerData { defaultLanguage = LanguageID.RU });
        Assert.Equal(LanguageID.RU, data.language);
        Assert.Same(data, PlayerData.Instance);

        data.collectedNotes = 3; data.Music = 0.1f;
        data.SaveData();
        var loaded = new PlayerData("test");
        PlayerData.Load(ref loaded);
        Assert.Equal((3, 0.1f, LanguageID.RU), (loaded.collectedNotes, loaded.Music, loaded.language));

        PlayerData.Reset(ref loaded);
        Assert.Equal((0, 0.1f, LanguageID.RU), (loaded.collectedNotes, loaded.Music, loaded.language));

        int signals = 0;
        Make<EventsManager>().Add_SLOT(EventSignal.ChangeLanguage, () => signals++);
        loaded.SetNewLanguage(LanguageID.EN);
        Assert.Equal(1, signals);
        Assert.Contains("\"language\":0", PlayerPrefs.GetString("test"));
    }

    [Fact]
    public void EventsManagerAddsASlotOnceSignalsAndRemovesIt()
    {
        var events = Make<EventsManager>();
        Make<EventsManager>();
        Engine.Frame(0.02f);
        Assert.Same(events, EventsManager.Instance);
        int calls = 0;
        UnityEngine.Events.UnityAction slot = () => calls++;
        events.Add_SLOT(EventSignal.ChangeLanguage, slot);
        events.Add_SLOT(EventSignal.ChangeLanguage, slot);
        events.Send_SIGNAL(EventSignal.ChangeLanguage);
        events.Remove_SLOT(EventSignal.ChangeLanguage, slot);
        events.Send_SIGNAL(EventSignal.ChangeLanguage);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void TheExampleLoadsTheLevelAndThePlayerWalksRunsJumpsAndLands()
    {
        var log = new System.IO.StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(log);
        try { System.Reflection.Assembly.Load("Example").GetType("Program").GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null); }
        finally { System.Console.SetOut(console); }
        var text = log.ToString();
        Assert.Contains("scene loaded: Level1", text);
        Assert.Contains("sprint True", text);
        Assert.Contains("grounded False", text);
        Assert.Contains("sound: step-1", text);
        Assert.True(Player.Instance.transform.position.z > 12);
    }
}
