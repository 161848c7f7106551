/*
 * Tests the localization lookups, the label component, language-list syncing, the big map, the
 * scale animation layer and the selected-object logger. Each test builds its objects in code,
 * advances time with Run or Engine.Frame, and then checks the results. The localization tests
 * share BuildLocalization, which sets the current language through PlayerData.Instance before the
 * lookups read it.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

public class UiTests : World
{
    /// <summary>
    /// Reads uiPairs as alternating key and value, so it needs an even count or uiPairs[i + 1] goes
    /// out of range. The icon name is the language id plus "-icon", which the icon assertions rely
    /// on.
    /// </summary>
    static SO_LanguageList Language(LanguageID id, params string[] uiPairs)
    {
        var list = ScriptableObject.CreateInstance<SO_LanguageList>();
        list.languageID = id;
        list.languageIcon = new Sprite { name = id + "-icon" };
        list.TMP_Asset = ScriptableObject.CreateInstance<TMP_FontAsset>();
        for (int i = 0; i < uiPairs.Length; i += 2) list.Translation_UI.Add(new TranslationItem(uiPairs[i], uiPairs[i + 1]));
        return list;
    }

    static Localizator BuildLocalization(LanguageID current)
    {
        // PlayerData.Instance is assigned first because the lookups read the current language from
        // it, as the switch to RU later shows.
        PlayerData.Instance = new PlayerData("ui") { language = current };
        var localizator = Make<Localizator>();
        // "quit" has an empty value so the test can show that an empty translation falls back to
        // its key.
        var en = Language(LanguageID.EN, "play", "Play", "quit", "");
        en.Translation.Add(new TranslationItem("note", "A note"));
        en.TranslationDialogs.Add(new TranslationItem("hello", "Hello"));
        localizator.languagesList.Add(en);
        // RU only defines "play", so its note and dialog lookups test the key fallback.
        localizator.languagesList.Add(Language(LanguageID.RU, "play", "Играть"));
        Make<EventsManager>();
        return localizator;
    }

    [Fact]
    public void LocalizatorAnswersInTheCurrentLanguageOrWithTheKey()
    {
        var loc = BuildLocalization(LanguageID.EN);
        Engine.Frame(0.02f);
        Assert.Equal(("Play", "A note", "Hello"), (loc.GetTranslationUI("play"), loc.GetTranslation("note"), loc.GetTranslationDialogs("hello")));
        Assert.Equal(("quit", "missing"), (loc.GetTranslationUI("quit"), loc.GetTranslationUI("missing")));
        PlayerData.Instance.language = LanguageID.RU;
        Assert.Equal(("Играть", "note", "hello"), (loc.GetTranslationUI("play"), loc.GetTranslation("note"), loc.GetTranslationDialogs("hello")));
        // The overloads that take a LanguageID use the given language and ignore the current one,
        // which is still RU here.
        Assert.Equal(("Play", "A note"), (loc.GetTranslationUI(LanguageID.EN, "play"), loc.GetTranslation(LanguageID.EN, "note")));

        var ru = loc.languagesList[1];
        // IndexLanguage returns -1 for an id that has no list.
        Assert.Equal((1, -1), (loc.IndexLanguage(LanguageID.RU), loc.IndexLanguage((LanguageID)5)));
        Assert.Same(ru, loc.GetLanguageList(LanguageID.RU));
        Assert.Same(ru, loc.GetLanguageList(1));
        Assert.Null(loc.GetLanguageList(2));
        Assert.Equal("RU-icon", loc.GetLanguageIcon(1).name);
        Assert.Same(loc.GetLanguageIcon(1), loc.GetLanguageIcon(LanguageID.RU));
        Assert.Same(ru.TMP_Asset, loc.Get_TMP_Asset(LanguageID.RU));
        Assert.Same(loc.languagesList, loc.GetLanguagesLists());
    }

    [Fact]
    public void LocalizationItemShowsItsTranslationOnceTheManagersAreUpAndOnALanguageChange()
    {
        var go = new GameObject("Label");
        // The label is inactive while components are added, so the item first runs with the text
        // already holding the key "play".
        go.SetActive(false);
        var tmp = go.AddComponent<TextMeshProUGUI>();
        tmp.text = "play";
        go.AddComponent<UI_LocalizationItem>();
        go.SetActive(true);
        Run(0.1f);
        // With no localization objects yet, the label keeps its key.
        Assert.Equal("play", tmp.text);

        BuildLocalization(LanguageID.EN);
        Run(0.1f);
        Assert.Equal("Play", tmp.text);
        PlayerData.Instance.SetNewLanguage(LanguageID.RU);
        // No frame is run after SetNewLanguage, so the label has to update during that call.
        Assert.Equal("Играть", tmp.text);
    }

    [Fact]
    public void ValidateGivesASynchronizedListTheBaseKeysAndKeepsItsValues()
    {
        var baseList = Language(LanguageID.EN, "a", "A", "b", "B", "c", "C");
        var ru = Language(LanguageID.RU, "b", "Б", "x", "X");
        ru.baseList = baseList;
        ru.Validate();
        // Without SynchronizeWithBase, Validate leaves the two entries alone.
        Assert.Equal(2, ru.Translation_UI.Count);
        ru.SynchronizeWithBase = true;
        ru.Validate();
        // With syncing on, the list takes the base keys in base order. It keeps the matching value
        // for "b", drops "x" and gives the new keys empty values.
        Assert.Equal(new[] { "a:", "b:Б", "c:" }, ru.Translation_UI.ConvertAll(t => t.key + ":" + t.value));
    }

    [Fact]
    public void BigMapMarksThePlayerTakesTheUiInputAndClosesOnMapRelease()
    {
        var audio = Audio(AudioType.UI, "click", "map-close");
        var player = BuildPlayer(new Vector3(25, 0, 75));
        var go = new GameObject("BigMap", typeof(RectTransform));
        go.SetActive(false);
        var bigMap = go.AddComponent<UI_BigMap>();
        var navigator = Make<UI_MiniNavigator>();
        Set(navigator, "leftBottomCorner", new GameObject("Min").transform);
        Set(navigator, "rightTopCorner", new GameObject("Max").transform);
        ((Transform)Get<Transform>(navigator, "rightTopCorner")).position = new Vector3(100, 0, 100);
        var map = new GameObject("Map", typeof(RectTransform)).transform as RectTransform;
        map.sizeDelta = new Vector2(200, 100);
        map.localScale = new Vector3(2, 2, 1);
        var mark = new GameObject("Mark", typeof(RectTransform)).transform as RectTransform;
        Set(bigMap, "miniNavigator", navigator);
        Set(bigMap, "map", map);
        Set(bigMap, "playerMark", mark);
        Engine.Frame(0.02f);

        bigMap.Show(true);
        // The expected point equals (0.25 - 0.5) × 200 × 2 = -100 and (0.75 - 0.5) × 100 × 2 = 50.
        Assert.Equal(new Vector3(-100, 50, 0), mark.localPosition);
        Assert.Equal(InputType.UI, Player.CurrentInputType);
        Assert.Equal("UI", player.GetComponent<PlayerInput>().currentActionMap.name);
        Assert.Equal("click", audio.audioSet[0].pool[0].original.ID);

        var close = InputSystem.actions.FindAction("UI/Map");
        // Holding the map action must not close the map. It closes on release, which restores the
        // Player input map and plays "map-close".
        close.SetPressed(true);
        Run(0.1f);
        Assert.True(go.activeSelf);
        close.SetPressed(false);
        Engine.Frame(0.02f);
        Assert.False(go.activeSelf);
        Assert.Equal(InputType.Player, Player.CurrentInputType);
        Assert.Equal("Player", player.GetComponent<PlayerInput>().currentActionMap.name);
        Assert.Contains(audio.audioSet[0].pool, t => t.IsPlaying && t.original.ID == "map-close");
    }

    [Fact]
    public void ScaleUpAnimationScalesOverTimeAndControlsActivation()
    {
        var starter = Make<AutoRotation>();
        var layer = Make<ScaleUpAnimationControl>();
        // ScaleDownFast reaches the scaled-down state without running any frames.
        layer.ScaleDownFast();
        Assert.True(layer.ScaleDownReady());
        layer.gameObject.SetActive(false);

        layer.ScaleUp(starter);
        Assert.True(layer.gameObject.activeSelf);
        Run(1);
        // A scale-up takes more than 1 second and finishes within 1.8 seconds.
        Assert.False(layer.ScaleUpReady());
        Run(0.8f);
        Assert.True(layer.ScaleUpReady());

        layer.ScaleDown(starter);
        Run(1);
        layer.ScaleUp(starter);
        // When ScaleDown follows ScaleUp at once, the later call wins and the layer ends scaled
        // down and inactive.
        layer.ScaleDown(starter);
        Run(1);
        Assert.True(layer.ScaleDownReady());
        Assert.False(layer.gameObject.activeSelf);
        layer.ScaleUpFast();
        Assert.True(layer.ScaleUpReady());
    }

    [Fact]
    public void CheckCurrentSelectedLogsTheSelectedObjectWhenAKeyGoesDown()
    {
        Make<EventSystem>().SetSelectedGameObject(new GameObject("Button"));
        Make<CheckCurrentSelectedGO>();
        var log = new StringWriter();
        var console = Console.Out;
        // Console output is redirected so the log can be read, and the finally block restores it
        // even if a frame throws.
        Console.SetOut(log);
        try
        {
            Run(0.1f);
            InputSystem.actions.FindAction("Jump").SetPressed(true);
            Run(0.1f);
        }
        finally { Console.SetOut(console); }
        // Exactly one line is expected, so nothing is logged before the key goes down or while it
        // stays held.
        Assert.Equal("Error: test : Button (UnityEngine.GameObject)" + Environment.NewLine, log.ToString());
    }
}
