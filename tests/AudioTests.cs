using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AudioTests : World
{
    public AudioTests() { PlayerData.Instance = null; PlayerPrefs.DeleteAll(); }

    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    [Fact]
    public void AudioManager2PlaysByIdReusesFinishedTemplatesCollapsesRepeatsAndSetsVolumes()
    {
        var manager = Audio(AudioType.World, "step", "jump");
        var list = manager.audioSet[0];
        Engine.Frame(0.02f);
        var step = manager.PlayAudio("step");
        Assert.True(step.IsPlaying);
        Assert.Equal("step", step.audioSource.clip.name);
        Assert.Equal(0.5f, step.audioSource.volume);
        Assert.NotSame(list.audioTemplatePrefab, step);
        Assert.Same(list.audioTemplatePrefab, step.originalTemplate);

        var jump = manager.PlayAudioInWorld("jump", AudioType.World, new Vector3(1, 2, 3), manager.transform);
        Assert.Equal((new Vector3(1, 2, 3), manager.transform), (jump.transform.position, jump.transform.parent));
        Assert.Null(manager.PlayAudio("jump", AudioType.UI));
        Run(0.3f);
        Assert.False(step.IsPlaying);
        Assert.Same(step, manager.PlayAudio("jump"));
        Assert.Equal(2, list.pool.Count);

        list.audioList[0].collapse = true;
        list.audioList[0].collapseTime = 0.1f;
        Assert.NotNull(manager.PlayAudio("step", AudioType.World));
        Assert.Null(manager.PlayAudio("step", AudioType.World));
        Run(0.12f);
        Assert.NotNull(manager.PlayAudio("step", AudioType.World));

        manager.UpdateVolumeSettings(0.2f, 0.1f);
        Assert.Equal(0.2f, step.audioSource.volume, 0.001f);
        PlayerData.Instance = new PlayerData("audio") { Sound = 0.7f };
        manager.UpdateVolumeSettings(0.1f, 0.1f);
        Assert.Equal(0.2f, step.audioSource.volume, 0.001f);
        manager.UpdateVolumeSettings();
        Assert.Equal(0.7f, step.audioSource.volume, 0.001f);
    }

    [Fact]
    public void BackgroundMusicKeepsToItsThemeWithoutRepeatsAndFadesOnANewTheme()
    {
        var manager = Audio(AudioType.Music);
        var list = manager.audioSet[0];
        foreach (var name in new[] { "default-1", "default-2", "default-3", "forest-1" })
            list.audioList.Add(new AudioData { clip = Clip(name, 3) });
        list.audioTemplatePrefab.fadeTimeSec = 0.5f;
        var played = new List<string>();
        var playing = new HashSet<AudioTemplate>();
        for (int i = 0; i < 1500; i++)
        {
            Engine.Frame(0.02f);
            foreach (var t in list.pool)
                if (!t.IsPlaying) playing.Remove(t);
                else if (playing.Add(t)) played.Add(t.original.ID);
        }
        Assert.True(played.Count >= 4);
        for (int i = 1; i < played.Count; i++) Assert.NotEqual(played[i - 1], played[i]);
        Assert.All(played, id => Assert.StartsWith("default", id));

        manager.NextMusicTrack(true);
        var last = list.pool.Find(t => t.IsPlaying);
        Run(1);
        manager.StartBackgroundMusicTheme("forest");
        var forest = list.pool.Find(t => t.IsPlaying && t != last);
        Assert.Equal("forest-1", forest.original.ID);
        Assert.True(last.IsPlaying);
        Run(0.25f);
        Assert.InRange(last.audioSource.volume, 0.05f, 0.2f);
        Run(0.3f);
        Assert.False(last.IsPlaying);
        Assert.True(forest.IsPlaying);

        manager.StartBackgroundMusicTheme("cave");
        Run(6);
        Assert.DoesNotContain(list.pool, t => t.IsPlaying);
    }

    [Fact]
    public void AudioTemplateFadesInAndOutPausesAndTakesItsDistanceAndRolloff()
    {
        var manager = Audio(AudioType.World, "wind");
        manager.audioSet[0].audioList[0].clip = Clip("wind", 1);
        manager.audioSet[0].audioTemplatePrefab.fadeTimeSec = 0.2f;
        manager.audioSet[0].audioTemplatePrefab.audioSource.maxDistance = 30;
        Engine.Frame(0.02f);
        var wind = manager.PlayAudio("wind");
        Assert.Equal(0, wind.audioSource.volume);
        Run(0.1f);
        Assert.Equal(0.25f, wind.audioSource.volume, 0.03f);
        Run(0.5f);
        Assert.Equal(0.5f, wind.audioSource.volume, 0.001f);
        Run(0.3f);
        Assert.InRange(wind.audioSource.volume, 0.15f, 0.35f);

        wind.Pause();
        float time = wind.audioSource.time;
        Run(0.5f);
        Assert.Equal(time, wind.audioSource.time);
        wind.UnPause();
        Run(0.04f);
        Assert.True(wind.audioSource.time > time);

        wind.SetupMaxDistance(true, 7);
        wind.SetupVolumeRollof(true, AudioRolloffMode.Linear);
        Assert.Equal((7f, AudioRolloffMode.Linear), (wind.audioSource.maxDistance, wind.audioSource.rolloffMode));
        wind.SetupMaxDistance(false, 7);
        wind.SetupVolumeRollof(false, AudioRolloffMode.Linear);
        Assert.Equal((30f, AudioRolloffMode.Logarithmic), (wind.audioSource.maxDistance, wind.audioSource.rolloffMode));

        // a collapsing sound and a longer random clip keep full volume until their own fade-out
        var data = manager.audioSet[0].audioList[0];
        data.collapse = true;
        wind.Stop();
        wind = manager.PlayAudio("wind");
        Run(0.5f);
        Assert.Equal(0.5f, wind.audioSource.volume, 0.001f);
        data.randomData = Make<AudioRandomClips>();
        data.randomData.clips.Add(new Audio_Setting { clip = Clip("wind-long", 3) });
        wind.Stop();
        wind = manager.PlayAudio("wind");
        Run(1);
        Assert.Equal(0.5f, wind.audioSource.volume, 0.001f);
    }

    [Fact]
    public void AudioTemplateLoopCrossFadesItsTwoSourcesAndStopsAfterItsFade()
    {
        var manager = Audio(AudioType.World, "rain");
        manager.audioSet[0].audioList[0].clip = Clip("rain", 1);
        var prefab = Make<AudioTemplate_Loop>();
        prefab.audioSource = prefab.gameObject.AddComponent<AudioSource>();
        prefab.audioSource2 = prefab.gameObject.AddComponent<AudioSource>();
        prefab.fadeTimeSec = 0.5f;
        manager.audioSet[0].audioTemplatePrefab = prefab;
        Engine.Frame(0.02f);
        var rain = (AudioTemplate_Loop)manager.PlayAudio("rain");
        var first = rain.audioSource;
        Run(0.86f);
        Assert.True(rain.audioSource.isPlaying && rain.audioSource2.isPlaying);
        Run(0.1f);
        Assert.NotSame(first, rain.audioSource);
        Run(3);
        Assert.True(rain.IsPlaying);
        Assert.True(rain.audioSource.volume > 0.4f);

        rain.Fade();
        Run(0.3f);
        Assert.True(rain.IsPlaying);
        Run(0.3f);
        Assert.False(rain.IsPlaying);

        // a random clip of another length mixes near its own end
        manager.audioSet[0].audioList[0].randomData = Make<AudioRandomClips>();
        manager.audioSet[0].audioList[0].randomData.clips.Add(new Audio_Setting { clip = Clip("rain-long", 2) });
        rain = (AudioTemplate_Loop)manager.PlayAudio("rain");
        first = rain.audioSource;
        Run(1.2f);
        Assert.Same(first, rain.audioSource);
        Assert.False(rain.audioSource2.isPlaying);
        Run(0.7f);
        Assert.NotSame(first, rain.audioSource);
    }

    [Fact]
    public void PlayAudio2DAnd3DPlayTheirIdAnd3DWaitsForTheManagerAndFollowsItsObject()
    {
        var host = new GameObject("Waterfall");
        host.SetActive(false);
        var player3D = host.AddComponent<PlayAudio3D>();
        player3D.playOnEnable = true;
        player3D.id = "water";
        player3D.type = AudioType.World;
        player3D.center = new GameObject("Center").transform;
        player3D.center.SetParent(host.transform);
        player3D.center.localPosition = new Vector3(1, 2, 3);
        player3D.useSpecialRadius = true;
        player3D.radius = 12;
        player3D.useSpecialRollof = true;
        player3D.rollofMode = AudioRolloffMode.Linear;
        host.SetActive(true);
        Run(0.3f);

        var manager = Audio(AudioType.World, "water", "click");
        manager.audioSet[0].audioList[0].clip = Clip("water", 5);
        Run(0.3f);
        var sound = manager.audioSet[0].pool[0];
        Assert.True(sound.IsPlaying);
        Assert.Equal((12f, AudioRolloffMode.Linear, new Vector3(1, 2, 3)), (sound.audioSource.maxDistance, sound.audioSource.rolloffMode, sound.transform.position));
        host.transform.position = new Vector3(10, 0, 0);
        Assert.Equal(new Vector3(11, 2, 3), sound.transform.position);

        var player2D = Make<PlayAudio2D>();
        player2D.id = "click";
        player2D.type = AudioType.World;
        player2D.PlayAudio();
        Assert.Equal("click", manager.audioSet[0].pool[1].original.ID);
    }

    [Fact]
    public void AudioRandomClipsGivesATemplateARandomClipAndVolume()
    {
        var manager = Audio(AudioType.UI, "click");
        var random = Make<AudioRandomClips>();
        random.clips.Add(new Audio_Setting { clip = Clip("click-a", 0.2f), volume = 0.5f });
        random.clips.Add(new Audio_Setting { clip = Clip("click-b", 0.2f), volume = 0.25f });
        manager.audioSet[0].audioList[0].randomData = random;
        Engine.Frame(0.02f);
        var seen = new HashSet<string>();
        for (int i = 0; i < 20; i++)
        {
            var t = manager.PlayAudio("click");
            seen.Add(t.audioSource.clip.name);
            Assert.Equal(t.audioSource.clip.name == "click-a" ? 0.25f : 0.125f, t.audioSource.volume);
            t.Stop();
        }
        Assert.Equal(2, seen.Count);
        Assert.Null(Make<AudioRandomClips>().GetRandom());
    }

    static AudioManager BuildAudioManager(params (string id, float seconds)[] sounds)
    {
        PlayerData.Instance = new PlayerData("audio") { Sound = 0.5f, Music = 0.8f };
        var root = new GameObject("AudioManager");
        root.SetActive(false);
        var manager = root.AddComponent<AudioManager>();
        foreach (var (id, seconds) in sounds)
        {
            var sound = Make<AudioObject>(id, root.transform);
            var source = sound.gameObject.AddComponent<AudioSource>();
            source.clip = Clip(id, seconds);
            if (id.StartsWith("music")) sound.audioType = AudioObject.AudioType.Music;
            manager.sounds.Add(sound);
        }
        root.SetActive(true);
        return manager;
    }

    static List<AudioObject> Playing(AudioManager m) => m.audioPool.FindAll(a => a.IsPlaying());

    [Fact]
    public void AudioManagerPlaysByIdAfterADelayAtAPointAndCollapsesRepeats()
    {
        var manager = BuildAudioManager(("door", 0.5f));
        Assert.False(manager.sounds[0].gameObject.activeSelf);
        AudioManager.PlayAudio("door");
        var door = Playing(manager)[0];
        Assert.Equal(("door", 0.5f), (door.ID, door.GetActiveAudioSource().volume));
        AudioManager.PlayAudio("door", new Vector3(4, 0, 0), 0.3f);
        Run(0.2f);
        Assert.Single(Playing(manager));
        Run(0.2f);
        Assert.Equal(2, Playing(manager).Count);
        Assert.Equal(new Vector3(4, 0, 0), manager.audioPool[1].transform.position);
        Run(0.6f);
        Assert.Empty(Playing(manager));

        manager.sounds[0].collapse = true;
        AudioManager.PlayAudio("door");
        AudioManager.PlayAudio("door", Vector3.one);
        Assert.Single(Playing(manager));
        Assert.Equal(2, manager.audioPool.Count);
        var button = Make<PlayAudio>();
        button.soundID = "door";
        Run(0.5f);
        button.Play();
        Assert.Single(Playing(manager));
    }

    [Fact]
    public void AudioManagerPicksARandomSourceAndRegistersAFreeSoundOnEnable()
    {
        var manager = BuildAudioManager();
        var bird = Make<AudioObject>("bird");
        bird.gameObject.SetActive(false);
        bird.randomize = true;
        foreach (var name in new[] { "bird-a", "bird-b" })
        {
            var source = Make<AudioSource>(name, bird.transform);
            source.clip = Clip(name, 0.3f);
            Get<List<AudioSource>>(bird, "randomList").Add(source);
        }
        bird.playOnEnable = true;
        bird.transform.position = new Vector3(5, 0, 5);
        bird.gameObject.SetActive(true);
        Assert.Contains(bird, manager.sounds);
        var clips = new HashSet<string>();
        for (int i = 0; i < 10; i++)
        {
            Run(0.4f);
            bird.gameObject.SetActive(false);
            bird.gameObject.SetActive(true);
            var playing = Playing(manager);
            Assert.Single(playing);
            Assert.Equal(new Vector3(5, 0, 5), playing[0].transform.position);
            clips.Add(playing[0].GetActiveAudioSource().clip.name);
        }
        Assert.Equal(2, clips.Count);
        Assert.Single(manager.sounds);

        var cricket = Make<AudioSource>("Cricket");
        cricket.gameObject.SetActive(false);
        cricket.clip = Clip("chirp", 0.3f);
        var chirp = cricket.gameObject.AddComponent<AudioObject>();
        chirp.useGameObjectNameForID = false;
        Set(chirp, "_id", "chirp");
        chirp.playOnEnable = true;
        cricket.transform.position = new Vector3(1, 0, 2);
        for (int i = 0; i < 2; i++)
        {
            Run(0.4f);
            cricket.gameObject.SetActive(false);
            cricket.gameObject.SetActive(true);
            var playing = Playing(manager);
            Assert.Equal(("chirp", new Vector3(1, 0, 2)), (Assert.Single(playing).ID, playing[0].transform.position));
        }
        Assert.Equal(new[] { bird, chirp }, manager.sounds);
    }

    [Fact]
    public void AudioManagerMusicFadesBetweenTracksAndToAPercent()
    {
        var manager = BuildAudioManager(("music-1", 60), ("music-2", 60));
        AudioManager.PlayMusic("music-1", 1, 1);
        var first = Playing(manager)[0];
        Assert.Equal(0, first.GetActiveAudioSource().volume);
        Run(0.5f);
        Assert.Equal(0.4f, first.GetActiveAudioSource().volume, 0.03f);
        Run(0.6f);
        Assert.Equal(0.8f, first.GetActiveAudioSource().volume, 0.001f);

        AudioManager.PlayMusic("music-1", 1, 1);
        Assert.Single(Playing(manager));
        AudioManager.PlayMusic("music-2", 1, 1);
        Run(1.1f);
        Assert.False(first.IsPlaying());
        var second = Playing(manager)[0];
        Assert.Equal("music-2", second.ID);
        manager.MusicVolumeToPercent(0.5f, 0.5f);
        Run(0.6f);
        Assert.Equal(0.4f, second.GetActiveAudioSource().volume, 0.001f);
        AudioManager.StopMusic(0.5f);
        Run(0.6f);
        Assert.Empty(Playing(manager));
    }
}
