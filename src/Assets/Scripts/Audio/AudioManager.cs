/*
 * Plays sounds by ID by cloning template AudioObjects into a reusable pool, with an optional delay
 * or world position. One instance registers itself as the shared manager; the static wrappers do
 * nothing until it exists. Each play looks up the template and may drop the request if an equal
 * clip started too recently. It then reuses an idle equal clone or instantiates one, and sets its
 * volume from the template's source scaled by the player's Sound or Music setting. Music uses a
 * single tracked clone that fades in, fades out when replaced, and can be dipped or restored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public static partial class AudioObject_Extension
{
    /// <summary>
    /// Linear scan in list order comparing ID with ==; the result is empty when nothing matches.
    /// </summary>
    public static List<AudioObject> GetItemsByID(this List<AudioObject> list, string _id)
    {
        List<AudioObject> output = new List<AudioObject>();
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].ID == _id) { output.Add(list[i]); }
        }
        return output;
    }
    /// <summary>
    /// Returns the first match in list order, or null, so templates with duplicate IDs shadow later
    /// ones.
    /// </summary>
    public static AudioObject GetItemByID(this List<AudioObject> list, string _id)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].ID == _id) { return list[i]; }
        }
        return null;
    }

    /// <summary>
    /// Matches use AudioObject.Equal rather than ID, so a pooled clone can be traced back to its
    /// template.
    /// </summary>
    public static List<AudioObject> GetEqualItems(this List<AudioObject> list, AudioObject audio)
    {
        List<AudioObject> output = new List<AudioObject>();
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Equal(audio)) { output.Add(list[i]); }
        }
        return output;
    }
    public static AudioObject GetEqualItem(this List<AudioObject> list, AudioObject audio)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Equal(audio)) { return list[i]; }
        }
        return null;
    }
}

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Templates looked up by ID; Awake deactivates them, and they are only copied into the pool.
    /// </summary>
    public List<AudioObject> sounds = new List<AudioObject>();
    /// <summary>
    /// Instantiated clones under the "AudioPool" object. Entries whose objects were destroyed
    /// compare equal to null under Unity's object comparison and are pruned before reuse.
    /// </summary>
    public List<AudioObject> audioPool = new List<AudioObject>();

    public float autoBlandingSec = 1f;

    private static AudioManager instance;
    public static AudioManager Instance => instance;

    #region MonoBehaviour

    private void Awake()
    {
        // A later manager removes only this component, leaving its GameObject alive, and skips
        // template setup.
        if (instance == null) { instance = this; }
        else { Destroy(this); return; }

        foreach (AudioObject item in sounds)
        {
            item.manager = this;
            item.Deactivate();
        }
    }

    private void Update()
    {
        for (int i = 0; i < audioPool.Count; i++)
        {
            if (audioPool[i] == null) { continue; }
            if (!audioPool[i].IsPlaying()) { continue; }

            // lifeTime grows only while a clone is playing; NeedCollapse compares it with
            // collapseTime.
            audioPool[i].lifeTime += Time.deltaTime;
        }
    }

    #endregion

    #region Play Audio

    public static void PlayAudio(string _id)
    {
        if (Instance != null) { Instance.PlayAudioByID(_id); }
    }

    public static void PlayAudio(string _id, float delay)
    {
        // The lambda reads Instance again when the timer fires, not the instance present when the
        // call was made.
        if (Instance != null) { Instance.StartTimer(delay, new UnityAction(() => { Instance.PlayAudioByID(_id); })); }
    }

    public static void PlayAudio(string _id, Vector3 point)
    {
        if (Instance != null) { Instance.PlayAudioInPoint(_id, point); }
    }

    public static void PlayAudio(string _id, Vector3 point, float delay)
    {
        if (Instance != null) { Instance.StartTimer(delay, new UnityAction(() => { Instance.PlayAudioInPoint(_id, point); })); }
    }

    public void PlayAudioByID(string _id)
    {
        AudioObject audio_template = sounds.GetItemByID(_id);
        if (audio_template == null) { return; }

        if (NeedCollapse(audio_template)) { return; }

        AudioObject audio = GetAudioFromPool(audio_template);
        // The template is randomized before the copy is synchronized from it, so each play can
        // differ.
        audio_template.Randomize();
        audio.Synchronize(audio_template);
        UpdateAudioVolume(audio, audio_template);

        audio.Play();
    }

    public void PlayAudioInPoint(string _id, Vector3 point)
    {
        AudioObject audio_template = sounds.GetItemByID(_id);
        if (audio_template == null) { return; }

        if (NeedCollapse(audio_template)) { return; }

        AudioObject audio = GetAudioFromPool(audio_template);
        audio_template.Randomize();
        audio.Synchronize(audio_template);
        UpdateAudioVolume(audio, audio_template);

        audio.transform.position = point;

        audio.Play();
    }

    /// <summary>
    /// Besides dropping destroyed entries, this deactivates the GameObject of every idle clone on
    /// each pool request.
    /// </summary>
    private void CheckNullreferences()
    {
        List<AudioObject> removeBuffer = new List<AudioObject>();
        for (int i = 0; i < audioPool.Count; i++)
        {
            if (audioPool[i] == null) { removeBuffer.Add(audioPool[i]); continue; }
            if (!audioPool[i].IsPlaying()) { audioPool[i].gameObject.SetActive(false); }
        }

        for (int i = 0; i < removeBuffer.Count; i++)
        {
            audioPool.Remove(removeBuffer[i]);
        }
    }
    private AudioObject GetAudioFromPool(AudioObject original)
    {
        CheckNullreferences();

        for (int i = 0; i < audioPool.Count; i++)
        {
            // Only an idle clone equal to the requested template is reused; a playing one is never
            // interrupted.
            if (audioPool[i].Equal(original) && !audioPool[i].IsPlaying()) { return audioPool[i]; }
        }

        if (clones_root == null) {
            clones_root = new GameObject();
            clones_root.name = "AudioPool";
            clones_root.transform.position = Vector3.zero;
        }

        // The new clone gets the template's ID explicitly so later ID comparisons, such as the
        // current-music check, match the template.
        AudioObject template = Instantiate(original, clones_root.transform);
        template.SetID(original.ID);
        audioPool.Add(template);
        return template;
    }

    private GameObject clones_root;

    /// <summary>
    /// Drops a request when an equal clone is still playing and younger than collapseTime. Example:
    /// with collapseTime 0.1, a repeat 0.05 seconds after the first play is skipped, and one at
    /// 0.15 plays.
    /// </summary>
    private bool NeedCollapse(AudioObject original)
    {
        if (!original.collapse) { return false; }


        for (int i = 0; i < audioPool.Count; i++)
        {
            if (audioPool[i] == null) { continue; }
            if (!audioPool[i].Equal(original)) { continue; }
            if (!audioPool[i].IsPlaying()) { continue; }
            if (audioPool[i].lifeTime >= original.collapseTime) { continue; }

            return true;
        }

        return false;
    }

    private void UpdateAudioVolume(AudioObject audio, AudioObject original)
    {
        AudioSource original_source = original.GetActiveAudioSource();
        AudioSource audio_source = audio.GetActiveAudioSource();

        if (original_source == null || audio_source == null) { return; }

        // Types other than Sound and Music leave the clone's volume unchanged.
        switch (audio.audioType)
        {
            case AudioObject.AudioType.Sound: audio_source.volume = original_source.volume * PlayerData.Instance.Sound; break;
            case AudioObject.AudioType.Music: audio_source.volume = original_source.volume * PlayerData.Instance.Music; break;
        }
    }

    private void UpdateAudioVolume(AudioObject audio)
    {
        AudioObject original = sounds.GetEqualItem(audio);
        if (original != null) { UpdateAudioVolume(audio, original); }
    }

    /// <summary>
    /// Reapplies the settings to every pooled clone of one type, for example after the player
    /// changes a volume slider.
    /// </summary>
    public void UpdateVolume(AudioObject.AudioType audioType)
    {
        for (int i = 0; i < audioPool.Count; i++)
        {
            if (audioPool[i].audioType == audioType) { UpdateAudioVolume(audioPool[i]); }
        }
    }

    #endregion

    public Coroutine StartTimer(float time, UnityAction action)
    {
        // A zero or negative delay runs the action at once and returns null; a null action is
        // skipped and also returns null.
        if (time <= 0f || action == null) { action?.Invoke(); return null; }
        return StartCoroutine(Timer_Coroutine(time, action));
    }

    IEnumerator Timer_Coroutine(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action?.Invoke();
    }


    #region Music


    public static void PlayMusic(string _id)
    {
        if (Instance != null) { Instance.PlayBackgroundMusic(_id); }
    }

    /// <summary>
    /// A call with only an ID binds to the one-argument overload above; both use the 2-second
    /// defaults.
    /// </summary>
    public static void PlayMusic(string _id, float lastTrackFadeTime = 2f, float volumeUpTime = 2f)
    {
        if (Instance != null) { Instance.PlayBackgroundMusic(_id, lastTrackFadeTime, volumeUpTime); }
    }

    public static void StopMusic(float lastTrackFadeTime = 2f)
    {
        if (Instance != null && Instance.currentMusic != null)
        {
            Instance.currentMusic.VolumeChange(0, lastTrackFadeTime, true);
        }
    }

    /// <summary>
    /// The clone last started as background music, or null; StopMusic and the volume helpers act
    /// only on it.
    /// </summary>
    AudioObject currentMusic = null;
    public void PlayBackgroundMusic(string _id, float lastTrackFadeTime = 2f, float volumeUpTime = 2f)
    {
        // Requesting the track that is already playing does nothing, so it does not restart.
        if (currentMusic != null && currentMusic.IsPlaying() && currentMusic.ID == _id) { return; }
        if (currentMusic != null) { currentMusic.VolumeChange(0, lastTrackFadeTime, true); }

        // PlayAudioSmooth has no collapse check, and it returns null for an unknown ID, which
        // clears currentMusic.
        currentMusic = PlayAudioSmooth(_id, volumeUpTime);
    }

    public AudioObject PlayAudioSmooth(string _id, float time = 2f)
    {
        AudioObject audio_template = sounds.GetItemByID(_id);
        if (audio_template == null) { return null; }

        AudioObject audio = GetAudioFromPool(audio_template);
        audio_template.Randomize();
        audio.Synchronize(audio_template);
        // Starts silent and ramps to the player-scaled volume over the given time.
        audio.SetVolume(0);
        audio.VolumeChange(CustomizedOriginalVolume(audio), time, false);
        audio.Play();

        return audio;
    }

    public float CustomizedOriginalVolume(AudioObject audio)
    {
        if (audio == null) { return 0; }

        AudioObject original = sounds.GetEqualItem(audio);
        if (original == null) { return 0; }
        AudioSource originalSource = original.GetActiveAudioSource();
        if (originalSource == null) { return 0; }

        // 0.5 is returned only for types other than Sound and Music. Example: a Music template at
        // source volume 0.8 with the Music setting 0.5 yields 0.4.
        float output = 0.5f;
        switch (audio.audioType)
        {
            case AudioObject.AudioType.Sound: output = originalSource.volume * PlayerData.Instance.Sound; break;
            case AudioObject.AudioType.Music: output = originalSource.volume * PlayerData.Instance.Music; break;
        }
        return output;
    }

    public void MusicVolumeToPercent(float targetPercent, float time)
    {
        if (currentMusic == null) { return; }

        // The percent applies to the scaled volume: 0.8 source, 0.5 setting and 0.3 percent give
        // 0.12.
        currentMusic.VolumeChange(CustomizedOriginalVolume(currentMusic) * targetPercent, time, false);
    }

    public void MusicRecoverVolume()
    {
        if (currentMusic == null) { return; }

        currentMusic.VolumeChange(CustomizedOriginalVolume(currentMusic), 2f, false);
    }

    #endregion
}
