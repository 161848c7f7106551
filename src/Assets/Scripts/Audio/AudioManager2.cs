/*
 * Plays clips grouped into typed lists, each with its own pool of AudioTemplate instances, and
 * keeps background music going from a theme. One instance registers itself as the shared manager.
 * Lookups find an AudioData by ID within lists of a type, skip it when a recent copy is still
 * playing and collapse is set, then take an idle pooled template or instantiate the list's prefab
 * and play it with the type's volume multiplier. Update prunes destroyed templates, advances
 * playing ones, and about every five seconds starts a new random track from the current theme if
 * no music template is playing.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager2 : MonoBehaviour
{
    public List<AudioList> audioSet = new List<AudioList>();

    /// <summary>
    /// Prefix that music clip names must start with to be picked; an empty string matches every
    /// clip.
    /// </summary>
    public string backgroundMusicTheme = "default";

    private float soundVolumeMultiplier = 1;
    private float musicVolumeMultiplier = 1;

    private static AudioManager2 instance;
    public static AudioManager2 main => instance;

    /// <summary>
    /// Starting at 5 means the first Update only increments it, so the first music check runs on
    /// the second frame.
    /// </summary>
    private float musicChangeControlTimer = 5;
    /// <summary>
    /// Music history used to avoid repeats; cleared on a theme change and trimmed by
    /// GetRandomDataTheme.
    /// </summary>
    private List<AudioData> lastMusic = new List<AudioData>();

    void Awake()
    {
        // A later duplicate removes only its own component and leaves its GameObject in place.
        if (instance == null) { instance = this; }
        else { Destroy(this); }
    }

    public void PreLoadClips() {
        for (int i = 0; i < audioSet.Count; i++)
        {
            for (int j = 0; j < audioSet[i].audioList.Count; j++)
            {
                audioSet[i].audioList[j].clip.LoadAudioData();
            }
        }
    }

    void Start()
    {
        if (PlayerData.Instance != null)
        {
            soundVolumeMultiplier = PlayerData.Instance.Sound;
            musicVolumeMultiplier = PlayerData.Instance.Music;
        }
        else
        {
            // Without PlayerData, the values come from PlayerPrefs, defaulting to 0.5 for sounds
            // and 0.25 for music.
            soundVolumeMultiplier = PlayerPrefs.GetFloat("tmp_sound", 0.5f);
            musicVolumeMultiplier = PlayerPrefs.GetFloat("tmp_music", 0.25f);
        }
    }

    void Update()
    {
        // Iterating backwards keeps indices valid while RemoveAt shifts the remaining entries.
        for (int i = audioSet.Count - 1; i >= 0; i--)
        {
            List<AudioTemplate> list = audioSet[i].pool;
            for (int j = list.Count - 1; j >= 0; j--)
            {
                if (list[j] == null) { list.RemoveAt(j); }
            }
        }

        for (int i = 0; i < audioSet.Count; i++)
        {
            List<AudioTemplate> list = audioSet[i].pool;
            for (int j = 0; j < list.Count; j++)
            {
                if (list[j].IsPlaying) { list[j].UpdateControl(Time.deltaTime); }
            }
        }

        // Checks only once the timer passes 5 seconds, then resets it to 0, so
        // BackgroundMusicControl runs roughly every five seconds.
        if (musicChangeControlTimer > 5)
        {
            musicChangeControlTimer = 0;
            BackgroundMusicControl();
        }
        else { musicChangeControlTimer += Time.deltaTime; }
    }

    public static void PlayClick()
    {
        main.PlayAudio("click", AudioType.UI);
    }

    /// <summary>
    /// Applies only when PlayerData is absent; otherwise the overload below reads PlayerData.
    /// </summary>
    public void UpdateVolumeSettings(float sounds, float music)
    {
        if (PlayerData.Instance == null)
        {
            soundVolumeMultiplier = sounds;
            musicVolumeMultiplier = music;
            for (int i = 0; i < audioSet.Count; i++)
            {
                float multiplier = GetVolumeMultiplier(audioSet[i].type);
                for (int j = 0; j < audioSet[i].pool.Count; j++)
                {
                    audioSet[i].pool[j].UpdateVolume(multiplier);
                }
            }
        }
    }

    public void UpdateVolumeSettings()
    {
        if (PlayerData.Instance != null)
        {
            soundVolumeMultiplier = PlayerData.Instance.Sound;
            musicVolumeMultiplier = PlayerData.Instance.Music;
            for (int i = 0; i < audioSet.Count; i++)
            {
                float multiplier = GetVolumeMultiplier(audioSet[i].type);
                for (int j = 0; j < audioSet[i].pool.Count; j++)
                {
                    audioSet[i].pool[j].UpdateVolume(multiplier);
                }
            }
        }
    }

    /// <summary>
    /// UI and World share the sound multiplier; only Music uses the music one.
    /// </summary>
    public float GetVolumeMultiplier(AudioType type)
    {
        if (type == AudioType.Music)
        {
            return musicVolumeMultiplier;
        }
        else
        {
            return soundVolumeMultiplier;
        }
    }

    /// <summary>
    /// Finds the first list holding the ID, takes that list's type, and delegates. The delegate
    /// searches again by type, so a duplicate ID in an earlier list of the same type wins. Returns
    /// null for an unknown ID.
    /// </summary>
    public AudioTemplate PlayAudio(string id)
    {
        AudioData data = null;
        AudioType type = AudioType.UI;

        for (int i = 0; i < audioSet.Count; i++)
        {
            List<AudioData> temp = audioSet[i].audioList;
            for (int j = 0; j < temp.Count; j++)
            {
                if(temp[j].ID == id)
                {
                    data = temp[j];
                    type = audioSet[i].type;
                    return PlayAudio(id, type);
                }
            }
            if (data != null) { break; }
        }

        return null;
    }

    public AudioTemplate PlayAudio(string id, AudioType type)
    {
        AudioList set = null;

        AudioData data = GetAudioData(id, type, ref set);

        return PlayAudio(data, type, set);
    }

    public AudioData GetAudioData(string id, AudioType type)
    {
        AudioList set = null;
        return GetAudioData(id, type, ref set);
    }

    /// <summary>
    /// Searches every list of the given type in order. On success set is the list that held the
    /// data; on failure both are null.
    /// </summary>
    public AudioData GetAudioData(string id, AudioType type, ref AudioList set)
    {
        for (int i = 0; i < audioSet.Count; i++)
        {
            if (audioSet[i].type == type)
            {
                set = audioSet[i];
                List<AudioData> temp = audioSet[i].audioList;
                for (int j = 0; j < temp.Count; j++)
                {
                    if (temp[j].ID == id)
                    {
                        return temp[j];
                    }
                }
            }
        }

        set = null;
        return null;
    }

    public AudioTemplate PlayAudio(AudioData data, AudioType type, AudioList set)
    {
        if (data == null) { return null; }

        // With collapse on, a new request is dropped while the same data still plays younger than
        // collapseTime.
        if (data.collapse && set.GetCollapsedTemplate(data) != null) { return null; }

        // Passing null means a newly created template is placed at the scene root.
        AudioTemplate template = set.GetTemplate(null);
        if (template == null) { return null; }

        float multiplier = GetVolumeMultiplier(type);
        template.Setup(data, multiplier);
        template.Play();

        return template;
    }

    public AudioTemplate PlayAudioInWorld(string id, AudioType type, Vector3 pos, Transform parent = null)
    {
        // Position and parent are applied after Play has started. A null parent moves the template
        // to the scene root.
        AudioTemplate template = PlayAudio(id, type);
        if (template != null)
        {
            template.transform.position = pos;
            template.transform.SetParent(parent);
        }
        return template;
    }

    private void BackgroundMusicControl()
    {
        for (int i = 0; i < audioSet.Count; i++)
        {
            if(audioSet[i].type == AudioType.Music)
            {
                List<AudioTemplate> temp = audioSet[i].pool;
                for (int j = 0; j < temp.Count; j++)
                {
                    // Any playing template in any Music list counts as music playing.
                    if (temp[j].IsPlaying) { return; }
                }
            }
        }

        NextMusicTrack(false);
    }

    public void StartBackgroundMusicTheme(string new_theme)
    {
        if (backgroundMusicTheme == new_theme) { return; }

        lastMusic.Clear();

        for (int i = 0; i < audioSet.Count; i++)
        {
            if (audioSet[i].type == AudioType.Music)
            {
                List<AudioTemplate> temp = audioSet[i].pool;
                for (int j = 0; j < temp.Count; j++)
                {
                    // Only the first playing template in each Music list is faded.
                    if (temp[j].IsPlaying) {
                        temp[j].Fade();
                        break;
                    }
                }
            }
        }

        backgroundMusicTheme = new_theme;

        // The new theme's track starts at once, overlapping the fading one.
        NextMusicTrack(false);
    }

    public void NextMusicTrack(bool checkPlayingMusic)
    {
        if (checkPlayingMusic)
        {
            for (int i = 0; i < audioSet.Count; i++)
            {
                if (audioSet[i].type == AudioType.Music)
                {
                    List<AudioTemplate> temp = audioSet[i].pool;
                    for (int j = 0; j < temp.Count; j++)
                    {
                        // With checkPlayingMusic true, current music stops abruptly instead of
                        // fading.
                        if (temp[j].IsPlaying) { temp[j].audioSource.Stop(); }
                    }
                }
            }
        }

        // Only the first Music list supplies tracks; the pick is recorded in lastMusic to avoid
        // immediate repeats.
        for (int i = 0; i < audioSet.Count; i++)
        {
            if (audioSet[i].type == AudioType.Music)
            {
                AudioData data = audioSet[i].GetRandomDataTheme(ref lastMusic, backgroundMusicTheme);
                PlayAudio(data, AudioType.Music, audioSet[i]);
                lastMusic.Add(data);
                return;
            }
        }
    }

}

[System.Serializable]
public class AudioData
{
    public AudioClip clip;
    /// <summary>
    /// ID is the clip's name, so clips are looked up by asset name; a null clip makes ID throw.
    /// </summary>
    public string ID { get => clip.name; }

    [Range(0, 1)]
    public float volume = 1;

    public bool collapse = false;
    /// <summary>
    /// Seconds during which a new play of this data is suppressed while an earlier one is still
    /// playing, if collapse is set.
    /// </summary>
    public float collapseTime = 0;

    public AudioRandomClips randomData;
}

[System.Serializable]
public class AudioList
{
    public string name;
    public AudioType type;
    public AudioTemplate audioTemplatePrefab;

    public List<AudioData> audioList = new List<AudioData>();

    /// <summary>
    /// Instantiated copies of audioTemplatePrefab, reused once they stop playing.
    /// </summary>
    public List<AudioTemplate> pool = new List<AudioTemplate>();

    public AudioData GetRandomData()
    {
        if (audioList.Count == 0) { return null; }
        return audioList[Random.Range(0, audioList.Count)];
    }

    public AudioData GetRandomData(ref List<AudioData> exceptList)
    {
        if (audioList.Count == 0) { return null; }

        // When every clip is in the exclusion list, the history resets but keeps the last played
        // clip. Example: clips A,B,C played in order leave [A,B,C], reset to [C], so the next pick
        // is A or B. With one clip the history is emptied.
        if (exceptList.Count == audioList.Count)
        {
            if (audioList.Count == 1)
            {
                exceptList.Clear();
            }
            else
            {
                AudioData exceptMoment = exceptList[exceptList.Count - 1];
                exceptList.Clear();
                exceptList.Add(exceptMoment);
            }
        }

        List<AudioData> temp = new List<AudioData>();

        for (int i = 0; i < audioList.Count; i++)
        {
            if (!exceptList.Contains(audioList[i]))
            {
                temp.Add(audioList[i]);
            }
        }

        return temp[Random.Range(0, temp.Count)];
    }

    public AudioData GetRandomDataTheme(ref List<AudioData> exceptList, string theme)
    {
        if (audioList.Count == 0) { return null; }

        List<AudioData> temp = new List<AudioData>();

        int maxPossible = 0;

        for (int i = 0; i < audioList.Count; i++)
        {
            // Counts clips whose name begins with the theme. Example: theme "forest" with
            // "forest_1", "forest_2" and "city_1" gives maxPossible 2.
            if (theme == "" || (audioList[i].clip.name.Length >= theme.Length && audioList[i].clip.name.Substring(0, theme.Length) == theme)) { maxPossible++; }
        }

        if (maxPossible == 0) { return null; }

        // Uses >= because the history may also hold entries outside this theme.
        if (exceptList.Count >= maxPossible)
        {
            if (maxPossible == 1)
            {
                exceptList.Clear();
            }
            else
            {
                AudioData exceptMoment = exceptList[exceptList.Count - 1];
                exceptList.Clear();
                exceptList.Add(exceptMoment);
            }
        }


        for (int i = 0; i < audioList.Count; i++)
        {
            if (!exceptList.Contains(audioList[i]))
            {
                if (theme == "" || (audioList[i].clip.name.Length >= theme.Length && audioList[i].clip.name.Substring(0, theme.Length) == theme))
                {
                    temp.Add(audioList[i]);
                }
            }
        }

        return temp[Random.Range(0, temp.Count)];
    }

    /// <summary>
    /// Reuses the first non-null idle template; otherwise instantiates the prefab under parent and
    /// records the prefab on it.
    /// </summary>
    public AudioTemplate GetTemplate(Transform parent)
    {
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] != null && !pool[i].IsPlaying) { return pool[i]; }
        }

        AudioTemplate newTemplate = GameObject.Instantiate(audioTemplatePrefab, parent);
        newTemplate.originalTemplate = audioTemplatePrefab;
        pool.Add(newTemplate);
        return newTemplate;
    }

    /// <summary>
    /// Returns a playing template created from this data whose lifeTime is still below
    /// collapseTime, or null.
    /// </summary>
    public AudioTemplate GetCollapsedTemplate(AudioData _data)
    {
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] == null) { continue; }
            if (pool[i].original != _data) { continue; }
            if (!pool[i].IsPlaying) { continue; }
            if (pool[i].lifeTime >= _data.collapseTime) { continue; }

            return pool[i];
        }

        return null;
    }
}

[System.Serializable]
public class AudioTemplateList
{
    public AudioType type;
    public List<AudioTemplate> list = new List<AudioTemplate>();
}

/// <summary>
/// Music volume follows the music multiplier; UI and World follow the sound multiplier.
/// </summary>
public enum AudioType
{
    UI, World, Music
}
