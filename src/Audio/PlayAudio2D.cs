/*
 * Forwards the stored id and AudioType to AudioManager2.main when PlayAudio is called.
 */
using UnityEngine;

public class PlayAudio2D : MonoBehaviour
{
    public string id;
    public AudioType type;

    public void PlayAudio()
    {
        AudioManager2.main.PlayAudio(id, type);
    }
}
