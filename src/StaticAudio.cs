using UnityEngine;

/// <summary>
/// One sound of the game, found by its name by the AudioManager among the children of its container.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class StaticAudio : MonoBehaviour
{
    [SerializeField] protected string audioName; // The name that AudioManager plays this sound by.

    public string AudioName => audioName;

    public void Play()
    {
        GetComponent<AudioSource>().Play();
    }

    public void Stop()
    {
        GetComponent<AudioSource>().Stop();
    }
}
