using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the interface sounds and the music, each switched on or off by the player (kept in PlayerPrefs)
/// </summary>
public class SoundsManager : Singleton<SoundsManager>
{
  const string MusicEnabledKey = "MusicEnabled";
  const string SoundEnabledKey = "SoundEnabled";

  [Serializable]
  public struct SoundClip
  {
    public SoundAction Action;
    public AudioClip Clip;
  }

  [SerializeField] private AudioSource m_soundSource = null;
  [SerializeField] private AudioSource m_musicSource = null;
  [SerializeField] private SoundClip[] m_clips = new SoundClip[0];

  public bool MusicEnabled
  {
    get { return PlayerPrefs.GetInt(MusicEnabledKey, 1) != 0; }
    set
    {
      PlayerPrefs.SetInt(MusicEnabledKey, value ? 1 : 0);
      PlayerPrefs.Save();
      if (m_musicSource != null) m_musicSource.mute = !value;
    }
  }

  public bool SoundEnabled
  {
    get { return PlayerPrefs.GetInt(SoundEnabledKey, 1) != 0; }
    set
    {
      PlayerPrefs.SetInt(SoundEnabledKey, value ? 1 : 0);
      PlayerPrefs.Save();
    }
  }

  protected override void OnAwake()
  {
    if (m_musicSource != null) m_musicSource.mute = !MusicEnabled;
  }

  /// <summary>
  /// Play the sound of the action, when sounds are on and it has a clip
  /// </summary>
  public bool TryPlaySound(SoundAction action)
  {
    if (!SoundEnabled || m_soundSource == null) return false;

    foreach (SoundClip soundClip in m_clips)
    {
      if (soundClip.Action == action && soundClip.Clip != null)
      {
        m_soundSource.PlayOneShot(soundClip.Clip);
        return true;
      }
    }
    return false;
  }

  public void TryPlaySoundDelayed(SoundAction action, float delayS)
  {
    StartCoroutine(_PlayDelayed(action, delayS));
  }

  private IEnumerator _PlayDelayed(SoundAction action, float delayS)
  {
    yield return new WaitForSeconds(delayS);
    TryPlaySound(action);
  }
}
