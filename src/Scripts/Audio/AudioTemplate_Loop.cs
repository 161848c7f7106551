/*
 * Variant of AudioTemplate that keeps a clip going by crossfading two AudioSources set to the same
 * clip. UpdateControl reads the main source's playback time. In the last 20% of the clip it starts
 * the second source and raises it over the first half of that window. It then swaps the two, so
 * the newer source becomes the main one, while the older one plays out and is disabled once it
 * stops. Fade lowers the volume over fadeTimeSec from the call and then stops the slot. Pause
 * remembers which sources were playing, so resuming restarts only those.
 */
using UnityEngine;
using UnityEngine.Events;

public class AudioTemplate_Loop : AudioTemplate
{
    /// <summary>
    /// Partner source used for the crossfade; it swaps roles with audioSource at each loop point.
    /// </summary>
    public AudioSource audioSource2;

    [SerializeField]
    private bool startMix = false;

    /// <summary>
    /// Sources that were playing when Pause ran, resumed by Play or UnPause.
    /// </summary>
    public AudioSource pausedAS1;

    public AudioSource pausedAS2;

    [SerializeField]
    private float mixTimer = 0f;

    public override bool IsPlaying
    {
        get
        {
            // Unlike the base class, a paused slot and a playing partner source both count as
            // playing.
            return gameObject.IsVisible() && (audioSource.isPlaying || audioSource2.isPlaying || paused || audioSource.loop);
        }
    }

    internal override void OnDisableAction()
    {
        if (AudioManager2.main != null)
        {
            original = null;
            lifeTime = 0f;
            fadeTimer = 0f;
            mixTimer = 0f;

            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }

            if (audioSource2.isPlaying)
            {
                audioSource2.Stop();
            }
        }
    }

    public override void Setup(AudioData _data, float multiplier)
    {
        audioSource.Stop();
        audioSource.playOnAwake = false;
        audioSource2.Stop();
        audioSource2.playOnAwake = false;
        audioSource2.enabled = false;

        settingVolumeMultiplier = multiplier;

        original = _data;

        startMix = false;
        stopOnFade = false;

        flexibleVolumeMultiplier = 1f;

        if (_data.randomData != null)
        {
            Audio_Setting s = _data.randomData.GetRandom();

            if (s != null)
            {
                audioSource.clip = s.clip;
                // Here the picked entry's volume replaces the data volume instead of multiplying
                // it.
                audioSource.volume = s.volume * multiplier;
                audioSource2.clip = audioSource.clip;
                audioSource2.volume = audioSource.volume;
            }
            else
            {
                audioSource.clip = _data.clip;
                audioSource.volume = _data.volume * multiplier;
                audioSource2.clip = audioSource.clip;
                audioSource2.volume = audioSource.volume;
            }
        }
        else
        {
            audioSource.clip = _data.clip;
            audioSource.volume = _data.volume * multiplier;
            audioSource2.clip = audioSource.clip;
            audioSource2.volume = audioSource.volume;
        }

        if (setupManagerParent && transform.parent != AudioManager2.main.transform)
        {
            transform.SetParent(AudioManager2.main.transform);
        }
    }

    public override void SetupMaxDistance(bool useSpecialRadius, float maxDistance)
    {
        if (useSpecialRadius)
        {
            audioSource.maxDistance = maxDistance;
            audioSource2.maxDistance = maxDistance;
        }
        else
        {
            audioSource.maxDistance = originalTemplate.audioSource.maxDistance;
            audioSource2.maxDistance = audioSource.maxDistance;
        }
    }

    public override void SetupVolumeRollof(bool useSpecialVR, AudioRolloffMode mode)
    {
        if (useSpecialVR)
        {
            audioSource.rolloffMode = mode;
            audioSource2.rolloffMode = mode;
        }
        else
        {
            audioSource.rolloffMode = originalTemplate.audioSource.rolloffMode;
            audioSource2.rolloffMode = audioSource.rolloffMode;
        }
    }

    public override void UpdateVolume(float multiplier)
    {
        if (original == null) return;

        settingVolumeMultiplier = multiplier;
        // The random volume and fade multipliers of the base class play no part in this variant.
        audioSource.volume = original.volume * settingVolumeMultiplier * flexibleVolumeMultiplier;
        audioSource2.volume = audioSource.volume;
    }

    public override void Play()
    {
        if (paused)
        {
            paused = false;

            if (pausedAS1 != null)
            {
                pausedAS1.UnPause();
            }

            if (pausedAS2 != null)
            {
                pausedAS2.UnPause();
            }

            return;
        }

        bool setup_scene = false;

        if (!gameObject.IsVisible())
        {
            gameObject.SetActive(true);
            setup_scene = true;
        }

        lifeTime = 0f;
        fadeTimer = 0f;
        startMix = false;

        audioSource.enabled = true;
        // The partner stays disabled until the crossfade window starts.
        audioSource2.enabled = false;

        mixTimer = 0f;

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

    public override void Pause()
    {
        if (paused) return;

        paused = true;

        if (audioSource.isPlaying)
        {
            // Only sources actually playing are remembered, so resuming does not start a silent
            // partner.
            pausedAS1 = audioSource;
            audioSource.Pause();
        }

        if (audioSource2.isPlaying)
        {
            pausedAS2 = audioSource2;
            audioSource2.Pause();
        }
    }

    public override void UnPause()
    {
        if (paused)
        {
            paused = false;

            

            if (pausedAS1 != null)
            {
                pausedAS1.UnPause();
            }

            if (pausedAS2 != null)
            {
                pausedAS2.UnPause();
            }

            // Clearing the references keeps a later resume from reviving sources that belong to an
            // earlier pause.
            pausedAS1 = pausedAS2 = null;
            return;
        }
    }

    public override void Stop()
    {
        original = null;
        audioSource.Stop();
        audioSource2.Stop();
        audioSource.enabled = false;
        audioSource2.enabled = false;
        lifeTime = 0f;
        fadeTimer = 0f;
        mixTimer = 0f;
        startMix = false;
        paused = false;
        stopOnFade = false;
        flexibleVolumeMultiplier = 1f;

        if (transform.parent != AudioManager2.main.transform)
        {
            transform.SetParent(AudioManager2.main.transform);
        }
    }

    public override void Fade()
    {
        // Unlike the base class, the timer restarts from 0 and counts up toward fadeTimeSec.
        fadeTimer = 0f;
        stopOnFade = true;

    }

    public override void UpdateControl(float deltaTime)
    {
        if (paused || original == null) return;

        // lifeTime follows the main source's real playback position, not the accumulated
        // deltaTime.
        lifeTime = audioSource.time;

        float mixPart = 0.2f;

        // For a 10 s clip the window is 2 s long: it starts at 8 s, and its halfway point is at 9
        // s.
        float mixTimeSec = audioSource.clip.length * mixPart;

        float fadeM = 1f;

        if (stopOnFade)
        {

            fadeTimer += deltaTime;

            if (fadeTimer < fadeTimeSec)
            {
                // With a 2 s fade, the multiplier is 0.75 after 0.5 s; once fadeTimer reaches 2
                // the slot stops.
                fadeM = 1f - fadeTimer / fadeTimeSec;
                audioSource.volume = original.volume * settingVolumeMultiplier * flexibleVolumeMultiplier * fadeM;
            }
            else
            {
                Stop();
                return;
            }
            
        }

        if (lifeTime >= audioSource.clip.length - mixTimeSec)
        {
            float outpart = mixTimeSec * 0.5f;
            mixTimer += deltaTime;

            if (lifeTime < audioSource.clip.length - outpart)
            {
                //on mixing process
                if (!startMix)
                {
                    mixTimer = 0f;

                    startMix = true;
                    audioSource2.enabled = true;
                    // The partner starts nearly silent, and the branch below raises it on later
                    // frames.
                    audioSource2.volume = 0.05f;

                    // During a fade-out no new partner is started.
                    if (!stopOnFade)
                    {
                        audioSource2.Play();
                    }
                }
                else
                {
                    // Rises with mixTimer / outpart: with outpart 1 s and mixTimer 0.5 s it is at
                    // half the base volume.
                    audioSource2.volume = original.volume * settingVolumeMultiplier * (mixTimer / outpart) * flexibleVolumeMultiplier;

                    if (stopOnFade)
                    {
                        audioSource2.volume *= fadeM;
                    }
                }
            }
            else
            {
                if (startMix)
                {
                    startMix = false;

                    // Swapping the references makes the newer source the one whose time
                    // UpdateControl reads from the next frame on.
                    AudioSource buffer = audioSource;
                    audioSource = audioSource2;
                    audioSource2 = buffer;
                    audioSource.volume = original.volume * settingVolumeMultiplier * flexibleVolumeMultiplier * fadeM;
                }

                // The older source's volume falls as mixTimer passes outpart.
                audioSource2.volume = original.volume * settingVolumeMultiplier * (1f - (mixTimer - outpart) / outpart) * flexibleVolumeMultiplier;

                if (stopOnFade)
                {
                    audioSource2.volume *= fadeM;
                }
            }

            
        }

        // Once the partner has finished, it is disabled, and lifeTime is refreshed from the main
        // source.
        if (audioSource2.enabled && !audioSource2.isPlaying)
        {
            lifeTime = audioSource.time;
            audioSource2.enabled = false;
        }
    }

    public override void OnChangeFlexibleVolume(float oldValue)
    {
        audioSource.volume = original.volume * settingVolumeMultiplier * flexibleVolumeMultiplier;
        // UpdateControl(0) reapplies the mix and fade volumes without advancing any timer.
        UpdateControl(0f);
    }
}
