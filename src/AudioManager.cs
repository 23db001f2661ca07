using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AudioManager based on MonoSingleton
/// </summary>
public class AudioManager : MonoSingleton<AudioManager>
{
    [SerializeField] protected Transform audioContainerTf; // This Transform is where all StaticAudios are.

    protected Dictionary<string, StaticAudio> audioDict; // This audio dict is used to find audioClip by name.
    
    /// <summary>
    /// Find all StaticAudio in AudioContainer and add them in dict.
    /// </summary>
    protected void InitAudioDict()
    {
        audioDict = new();

        // Only direct children of audioContainerTf are scanned, so nested StaticAudios are never
        // found.
        for(int i = 0, cnt = audioContainerTf.childCount; i < cnt; i++)
        {
            StaticAudio target = audioContainerTf.GetChild(i).GetComponent<StaticAudio>();

            if(target != null)
            {
                // TryAdd keeps the first child registered under an AudioName; later children with
                // the same name are silently ignored.
                audioDict.TryAdd(target.AudioName, target);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        InitAudioDict();
    }

    /// <summary>
    /// Play audio with specific name.
    /// </summary>
    /// <param name="name">Name of audio.</param>
    public void PlayAudio(string name)
    {
        // An unknown name does nothing and raises no error.
        if(audioDict.TryGetValue(name, out StaticAudio staticAudio))
        {
            staticAudio.Play();
        }
    }

    /// <summary>
    /// Stop audio with specific name.
    /// </summary>
    /// <param name="name">Name of audio.</param>
    public void StopAudio(string name)
    {
        if(audioDict.TryGetValue(name, out StaticAudio staticAudio))
        {
            staticAudio.Stop();
        }
    }

}
