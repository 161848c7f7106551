/*
 * Component whose Play method asks AudioManager to play the sound named by soundID.
 */
using UnityEngine;

public class PlayAudio : MonoBehaviour
{
    public string soundID = "click";

    public void Play()
    {
        AudioManager.PlayAudio(soundID);
    }
}
