using UnityEngine;

/// <summary>
/// Plays music or sound effects through one AudioSource. The music player plays its clips by index,
/// looping; the effects player plays a clip by its name, once.
/// </summary>
public class csAudioPlayer : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip[] arrClips = new AudioClip[0];
    public int IDX_MENU_MUSIC = 1;

    private int m_iCurrentMusicIDX = -1;

    /// <summary>
    /// true starts the track at idx, looping; false stops it when it is the one playing, and idx -1
    /// stops any.
    /// </summary>
    public void PlayMusicIDX(bool bPlay, int idx)
    {
        print("csAudioPlayer::PlayMusicIDX bPlay = " + bPlay + ", idx = " + idx + ", m_iCurrentMusicIDX = " + m_iCurrentMusicIDX);
        if (bPlay)
        {
            if (idx < 0 || idx >= arrClips.Length)
            {
                print("csAudioPlayer::PlayMusicIDX ***WARNING*** no clip at idx = " + idx);
                return;
            }
            if (m_iCurrentMusicIDX == idx && audioSource.isPlaying)
            {
                return;
            }
            m_iCurrentMusicIDX = idx;
            audioSource.clip = arrClips[idx];
            audioSource.loop = true;
            audioSource.Play();
        }
        else if (idx == -1 || idx == m_iCurrentMusicIDX)
        {
            m_iCurrentMusicIDX = -1;
            audioSource.Stop();
        }
    }

    public int GetCurrentMusicIDX()
    {
        return m_iCurrentMusicIDX;
    }

    public void PlaySoundByName(string strName)
    {
        for (int i = 0; i < arrClips.Length; i++)
        {
            if (arrClips[i] != null && arrClips[i].name == strName)
            {
                audioSource.clip = arrClips[i];
                audioSource.loop = false;
                audioSource.Play();
                return;
            }
        }
        print("csAudioPlayer::PlaySoundByName ***WARNING*** sound not found, strName = " + strName);
    }

    public void SetVolume(float fVolume)
    {
        audioSource.volume = fVolume;
    }
}
