/*
 * Wraps one AudioSource, or a list of alternative sources, for AudioManager. activeSource is the
 * shared state: Randomize or Synchronize chooses it, and Play, IsPlaying, SetVolume and the volume
 * fade act on it. Fades run as coroutines on the manager component, so manager must be assigned
 * before VolumeChange is used. Objects with playOnEnable add themselves to
 * AudioManager.Instance.sounds the first time they are enabled while the manager exists, and ask
 * it to play their ID at their position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AudioObject : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSource;
    [SerializeField]
    private string _id = "";
    /// <summary>
    /// When set, ID takes the GameObject's name on its first read, unless SetID ran earlier.
    /// </summary>
    public bool useGameObjectNameForID = true;
    public AudioType audioType;
    public bool randomize;
    public bool collapse;
    public float collapseTime = 0.5f;
    [Header("Free sounds")]
    public bool playOnEnable;
    [HideInInspector]
    public float lifeTime;


    [HideInInspector]
    public AudioManager manager;

    [SerializeField]
    private List<AudioSource> randomList = new List<AudioSource>();

    /// <summary>
    /// Records that this object has already added itself to the manager's sounds list.
    /// </summary>
    [SerializeField, HideInInspector]
    private bool freeSoundInited = false;

    private bool initedID = false;
    /// <summary>
    /// Resolved once; renaming the GameObject after the first read does not change the ID.
    /// </summary>
    public string ID
    {
        get
        {
            if (!initedID)
            {
                if (useGameObjectNameForID)
                {
                    _id = gameObject.name;
                }

                initedID = true;
            }

            return _id;
        }
    }


    private AudioSource activeSource;
    private Coroutine smoothVolumeControl;

    private void Awake()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        activeSource = audioSource;
    }

    /// <summary>
    /// Hides the main source and every random source, and points activeSource back at the main
    /// source.
    /// </summary>
    public void Deactivate()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        activeSource = audioSource;

        if (audioSource != null)
        {
            audioSource.gameObject.SetActive(false);
        }

        foreach (AudioSource a in randomList)
        {
            a.gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (playOnEnable)
        {
            if (!freeSoundInited)
            {
                // If the manager is missing, the flag stays false, so a later enable tries to
                // register again.
                if (AudioManager.Instance != null && !AudioManager.Instance.sounds.ContainsInstance(this))
                {
                    freeSoundInited = true;
                    AudioManager.Instance.sounds.Add(this);
                    AudioManager.PlayAudio(ID, transform.position);
                }
            }
            else if (AudioManager.Instance != null && AudioManager.Instance.sounds.ContainsInstance(this))
            {
                // After registration, later enables replay only while this object is still in the
                // manager's list.
                AudioManager.PlayAudio(ID, transform.position);
            }
        }
    }

    private void OnDisable()
    {
        // The fade coroutine runs on the manager, so StopAllCoroutines below would not stop it; it
        // has to be stopped explicitly.
        if (smoothVolumeControl != null && manager != null)
        {
            manager.StopCoroutine(smoothVolumeControl);
            smoothVolumeControl = null;
        }

        StopAllCoroutines();
    }

    public void SetID(string _new_id)
    {
        initedID = true;
        _id = _new_id;
    }

    public AudioSource GetActiveAudioSource()
    {
        return activeSource;
    }

    /// <summary>
    /// With randomize on, picks a random list entry, or returns null when the list is empty. With
    /// randomize off, returns the main source. Random.Range with ints excludes the upper bound, so
    /// a list of 3 yields index 0, 1 or 2.
    /// </summary>
    public AudioSource Randomize()
    {
        if (randomize)
        {
            if (randomList.Count > 0)
            {
                activeSource = randomList[Random.Range(0, randomList.Count)];
                return activeSource;
            }
        }
        else
        {
            activeSource = audioSource;
            return activeSource;
        }

        activeSource = null;
        return activeSource;
    }

    /// <summary>
    /// Picks this object's source whose clip matches the clip of the other object's active source.
    /// Any running fade is cancelled first. Returns null, and clears activeSource, when the other
    /// has no active source or no clip matches.
    /// </summary>
    public AudioSource Synchronize(AudioObject other)
    {
        AudioSource otherSource = other.GetActiveAudioSource();

        if (otherSource != null)
        {
            if (smoothVolumeControl != null)
            {
                manager.StopCoroutine(smoothVolumeControl);
                smoothVolumeControl = null;
            }

            if (randomize)
            {
                foreach (AudioSource a in randomList)
                {
                    if (a.clip == otherSource.clip)
                    {
                        activeSource = a;
                        return activeSource;
                    }
                }
            }
            else
            {
                if (audioSource.clip == otherSource.clip )
                {
                    activeSource = audioSource;
                    return activeSource;
                }
            }

        }

        activeSource = null;
        return activeSource;
    }

    /// <summary>
    /// Reactivates both this object and the source's GameObject, because Deactivate hides them.
    /// </summary>
    public void Play()
    {
        lifeTime = 0f;

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (activeSource != null)
        {
            activeSource.gameObject.SetActive(true);
            activeSource.enabled = true;
            activeSource.Play();
        }
    }

    public bool IsPlaying()
    {
        return activeSource != null && gameObject.activeSelf && activeSource.isPlaying;
    }

    public bool Equal(AudioObject other)
    {
        // Compares by ID and type, so two different instances can count as equal.
        return ID == other.ID && audioType == other.audioType;
    }

    /// <summary>
    /// A new fade replaces any running one; the coroutine is hosted on manager.
    /// </summary>
    public void VolumeChange(float targetVolume, float time, bool stop_at_end = false)
    {
        if (smoothVolumeControl != null)
        {
            manager.StopCoroutine(smoothVolumeControl);
        }

        smoothVolumeControl = manager.StartCoroutine(SmoothVolume(targetVolume, time, stop_at_end));
    }

    private IEnumerator SmoothVolume(float targetVolume, float time, bool stop_at_end = false)
    {
        if (activeSource == null)
        {
            yield break;
        }

        float timer = 0f;
        float startVolume = activeSource.volume;

        // The volume interpolates by timer / time: from 1 to 0 over 2 s, it is 0.75 after 0.5 s. A
        // time of 0 skips the loop and leaves the volume unchanged.
        while (timer < time && activeSource != null)
        {
            // Unscaled time lets fades continue while Time.timeScale is 0.
            timer += Time.unscaledDeltaTime;

            yield return new WaitForSecondsRealtime(Time.unscaledDeltaTime);
            activeSource.volume = Mathf.Lerp(startVolume, targetVolume, timer / time);

        }

        if (stop_at_end && activeSource != null)
        {
            activeSource.Stop();
        }

        // Clearing the handle makes VolumeControlIsActive report false once the fade ends.
        smoothVolumeControl = null;
    }

    public bool VolumeControlIsActive()
    {
        return smoothVolumeControl != null;
    }

    public float RemainsPlayingTimeSec()
    {
        if (activeSource == null) return 0f;

        return activeSource.clip.length - lifeTime;
    }

    public void SetVolume(float volume)
    {
        if (activeSource != null)
        {
            activeSource.volume = volume;
        }
    }

    [System.Serializable]
    public enum AudioType
    {
        Sound, Music
    }
}

public static partial class AudioObject_Extension
{
    /// <summary>
    /// Linear scan comparing each element with the == operator.
    /// </summary>
    public static bool ContainsInstance(this List<AudioObject> list, AudioObject _instance)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == _instance)
                return true;
        }
        return false;
    }
}
