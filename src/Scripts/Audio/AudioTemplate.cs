/*
 * Pooled playback slot driven by AudioManager2. Setup binds it to an AudioData and a volume
 * multiplier, Play starts it, and UpdateControl advances lifeTime by the deltaTime passed in and
 * applies fades. Stop or OnDisable releases it and re-parents it under the manager's transform.
 * The output volume is the product of the data volume, the random-clip volume, the setting
 * multiplier, the fade multiplier and the flexible multiplier; each method that writes the volume
 * recomputes this product. A null original marks the slot as free, and UpdateControl and
 * UpdateVolume then do nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class AudioTemplate : MonoBehaviour
{
    public AudioType audioType;
    public AudioSource audioSource;
    public float fadeTimeSec;

    public bool setupManagerParent = false;

    /// <summary>
    /// Supplies the default maxDistance and rolloff when no override is requested.
    /// </summary>
    public AudioTemplate originalTemplate;

    [HideInInspector]
    public AudioData original;

    [HideInInspector]
    public float lifeTime = 0f;

    /// <summary>
    /// Runs between 0 and fadeTimeSec; fadeTimer / fadeTimeSec becomes the fade multiplier.
    /// </summary>
    internal float fadeTimer = 0f;

    internal bool stopOnFade = false;

    internal float settingVolumeMultiplier = 1f;

    internal float fadeMultiplier = 1f;

    internal float randomVolumeMultiplier = 1f;

    [SerializeField]
    protected float flexibleVolumeMultiplier = 1f;

    internal bool paused = false;

    public virtual bool IsPlaying
    {
        get
        {
            // A looping source counts as playing whatever its isPlaying or pause state is.
            return gameObject.IsVisible() && ((audioSource.isPlaying && !paused) || audioSource.loop);
        }
    }

    public float SettingVolumeMultiplier
    {
        get
        {
            return settingVolumeMultiplier;
        }
    }

    public bool IsPaused
    {
        get
        {
            return paused;
        }
    }

    public float FlexibleVolumeMultiplier
    {
        get
        {
            return flexibleVolumeMultiplier;
        }
        set
        {
            float oldValue = flexibleVolumeMultiplier;
            flexibleVolumeMultiplier = value;
            OnChangeFlexibleVolume(oldValue);
        }
    }

    private void OnDisable()
    {
        OnDisableAction();

        if (setupManagerParent && AudioManager2.main != null)
        {
            // Disabled slots return under the manager when setupManagerParent is set.
            transform.parent = AudioManager2.main.transform;
        }
    }

    internal virtual void OnDisableAction()
    {
        // State is cleared only while the manager exists.
        if (AudioManager2.main != null)
        {
            original = null;
            lifeTime = 0f;
            fadeTimer = 0f;

            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }
    }

    public virtual void Setup(AudioData _data, float multiplier)
    {
        audioSource.Stop();
        audioSource.playOnAwake = false;

        settingVolumeMultiplier = multiplier;

        original = _data;

        flexibleVolumeMultiplier = 1f;
        randomVolumeMultiplier = 1f;

        // A random pick multiplies the data volume: data 0.8, pick 0.5 and multiplier 1 give 0.4.
        if (_data.randomData != null)
        {
            Audio_Setting s = _data.randomData.GetRandom();

            if (s != null)
            {
                audioSource.clip = s.clip;
                randomVolumeMultiplier = s.volume;
                audioSource.volume = _data.volume * s.volume * multiplier;
            }
            else
            {
                audioSource.clip = _data.clip;
                audioSource.volume = _data.volume * multiplier;
            }
        }
        else
        {
            audioSource.clip = _data.clip;
            audioSource.volume = _data.volume * multiplier;
        }

        if (setupManagerParent && transform.parent != AudioManager2.main.transform)
        {
            transform.SetParent(AudioManager2.main.transform);
        }
    }

    public virtual void SetupMaxDistance(bool useSpecialRadius, float maxDistance)
    {
        if (useSpecialRadius)
        {
            audioSource.maxDistance = maxDistance;
        }
        else
        {
            // Without an override, the value is copied from originalTemplate.
            audioSource.maxDistance = originalTemplate.audioSource.maxDistance;
        }
    }

    public virtual void SetupVolumeRollof(bool useSpecialVR, AudioRolloffMode mode)
    {
        if (useSpecialVR)
        {
            audioSource.rolloffMode = mode;
        }
        else
        {
            audioSource.rolloffMode = originalTemplate.audioSource.rolloffMode;
        }
    }

    public virtual void UpdateVolume(float multiplier)
    {
        if (original == null) return;

        settingVolumeMultiplier = multiplier;
        // fadeMultiplier is left out here, so this write ignores any fade in progress.
        audioSource.volume = original.volume * randomVolumeMultiplier * settingVolumeMultiplier * flexibleVolumeMultiplier;
    }

    public virtual void Play()
    {
        // Calling Play on a paused slot resumes it instead of restarting it.
        if (paused)
        {
            paused = false;
            audioSource.UnPause();
            return;
        }

        bool setup_scene = false;

        if (!gameObject.IsVisible())
        {
            gameObject.SetActive(true);
            setup_scene = true;
        }

        if (fadeTimeSec > 0f)
        {
            // Uses fadeTimer before the reset below; after Stop it is 0, so a faded sound starts
            // silent and UpdateControl ramps it up.
            audioSource.volume = original.volume * randomVolumeMultiplier * settingVolumeMultiplier * (fadeTimer / fadeTimeSec) * flexibleVolumeMultiplier;
        }

        lifeTime = 0f;
        fadeTimer = 0f;

        audioSource.enabled = true;

        // When the object had to be activated here, playback is deferred to the end of the frame
        // through the manager.
        if (setup_scene)
        {
            AudioManager2.main.StartTimerForEndOfFrame(delegate ()
            {
                audioSource.Play();
            });
        }
        else
        {
            audioSource.Play();
        }


    }

    public virtual void Pause()
    {
        if (paused) return;

        paused = true;
        audioSource.Pause();
    }

    public virtual void UnPause()
    {
        if (paused)
        {
            paused = false;
            audioSource.UnPause();
        }
    }

    /// <summary>
    /// Clearing original marks the slot as free for reuse.
    /// </summary>
    public virtual void Stop()
    {
        original = null;
        audioSource.Stop();
        audioSource.enabled = false;
        lifeTime = 0f;
        fadeTimer = 0f;
        stopOnFade = false;
        paused = false;

        if (transform.parent != AudioManager2.main.transform)
        {
            transform.SetParent(AudioManager2.main.transform);
        }

        flexibleVolumeMultiplier = 1f;
    }

    /// <summary>
    /// Jumps lifeTime to the start of the fade-out window, so the next UpdateControl begins fading
    /// out and stops at the end. For a 10 s clip with a 2 s fade, lifeTime becomes 8.
    /// </summary>
    public virtual void Fade()
    {
        lifeTime = audioSource.clip.length - fadeTimeSec;
        stopOnFade = true;

    }

    public virtual void UpdateControl(float deltaTime)
    {
        if (paused || original == null) return;

        // Collapsing sounds without a fade still track lifeTime.
        if (original.collapse && fadeTimeSec <= 0f)
        {
            lifeTime += deltaTime;
        }

        if (fadeTimeSec > 0f)
        {

            lifeTime += deltaTime;

            // Fade-out covers the last fadeTimeSec of the clip. With 10 s and 2 s, it starts after
            // 8 s, and the multiplier is fadeTimer / 2 as fadeTimer counts down.
            if (lifeTime > audioSource.clip.length - fadeTimeSec)
            {
                //FADE

                fadeTimer -= deltaTime;

                fadeMultiplier = Mathf.Clamp(fadeTimer / fadeTimeSec, 0f, 1f);

                // Resetting both timers sends the next update into the fade-in branch, unless
                // stopOnFade releases the slot.
                if (fadeTimer <= 0f)
                {
                    lifeTime = 0f;
                    fadeTimer = 0f;

                    if (stopOnFade)
                    {
                        Stop();
                        return;
                    }

                }
            }
            else
            {
                //UNFADE
                if (fadeTimer < fadeTimeSec)
                {
                    fadeTimer += deltaTime;

                    fadeMultiplier = Mathf.Clamp(fadeTimer / fadeTimeSec, 0f, 1f);
                }
            }

            // Only written when fadeTimeSec is above 0; otherwise the volume set by Setup or
            // UpdateVolume stays.
            audioSource.volume = original.volume * randomVolumeMultiplier * settingVolumeMultiplier * fadeMultiplier * flexibleVolumeMultiplier;
        }
    }

    public virtual void OnChangeFlexibleVolume(float oldValue)
    {
        // Reuses the last fadeMultiplier, so a change during a fade keeps the current fade level.
        audioSource.volume = original.volume * randomVolumeMultiplier * settingVolumeMultiplier * fadeMultiplier * flexibleVolumeMultiplier;
    }
}
