/*
 * Plays a positioned sound through AudioManager2.main at the center transform. It then applies
 * this component's radius and rolloff choices to the returned AudioTemplate and parents it under
 * parentForSound, or under this object when that is unset. OnEnable triggers playback when
 * playOnEnable is set, and the editor gizmo shows radius around center.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayAudio3D : MonoBehaviour
{
    public bool playOnEnable;
    public string id;
    public AudioType type;
    public Transform center;
    public Transform parentForSound;

    [Space]
    public bool useSpecialRadius;
    public float radius;

    [Space]
    public bool useSpecialRollof;
    public AudioRolloffMode rollofMode;

    [Space]
    public bool onGizmo = true;
    public Color gizmoColor = new Color(0.5f, 0.7f, 0.9f);

    private AudioTemplate audioTemplate;

    private void OnEnable()
    {
        if (playOnEnable)
            PlayAudio();
    }

    public void PlayAudio()
    {
        // When the manager does not exist yet, playback is retried every half second until it
        // does.
        if (AudioManager2.main == null)
        {
            this.StartTimer(0.5f, delegate ()
            {
                PlayAudio();
            });

            return;
        }

        audioTemplate = AudioManager2.main.PlayAudioInWorld(id, type, center.position, null);

        if (audioTemplate != null)
        {
            audioTemplate.SetupMaxDistance(useSpecialRadius, radius);
            audioTemplate.SetupVolumeRollof(useSpecialRollof, rollofMode);
            audioTemplate.audioSource.playOnAwake = playOnEnable;
            // Turning the source off and on again applies the playOnAwake value just set.
            audioTemplate.audioSource.enabled = false;
            audioTemplate.audioSource.enabled = true;
            audioTemplate.transform.SetParent(parentForSound != null ? parentForSound : transform);
        }
    }

    private void OnDrawGizmos()
    {
        if (onGizmo && center != null)
        {
            Gizmos.color = gizmoColor;
            // The sphere uses radius even when useSpecialRadius is off, when the template keeps
            // its own max distance.
            Gizmos.DrawWireSphere(center.position, radius);
        }
    }

}
