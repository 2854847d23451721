/*
 * Plays music and effects through two AudioSources. musicSource takes looping or single music
 * clips; soundSource takes effects, either layered one-shots or a replaced clip. Play and resume
 * calls do nothing unless soundStatus is 0, while Stop and PauseMusic always act, so turning the
 * sound off does not halt music already playing.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    // 0 = sound on.
    public int soundStatus = 0;
    // 0 no music, 1 keep the menu music, 2 game music during runs.
    public int soundMusicType = 2;

    public AudioClip beginMusic;
    public AudioClip gameMusic;
    public AudioClip tapAudio;
    public AudioClip scoreAudio;
    public AudioClip gameOver;
    public AudioClip gameOverSuccess;

    public AudioSource musicSource;
    public AudioSource soundSource;

    void Awake()
    {
        instance = this;
    }

    public bool IsMusicOn()
    {
        // Only the music source counts, so paused music reads as off.
        return musicSource.isPlaying;
    }

    public void PlayMusic(AudioClip mClip, bool mLoop)
    {
        if (soundStatus == 0)
        {
            musicSource.clip = mClip;
            musicSource.loop = mLoop;
            musicSource.Play();
        }
    }

    public void Stop()
    {
        musicSource.Stop();
    }

    public void PauseMusic()
    {
        musicSource.Pause();
    }

    public void ResumeMusic()
    {
        if (soundStatus == 0)
        {
            musicSource.UnPause();
        }
    }

    public void PlaySound(AudioClip mClip, bool mStopPlaying, bool mOneShot, float mVolume)
    {
        if (soundStatus != 0)
        {
            return;
        }
        if (mStopPlaying)
        {
            soundSource.Stop();
        }
        if (mOneShot)
        {
            // A one-shot plays over whatever the source already plays, scaled by mVolume; the
            // other branch replaces the clip, and mVolume is not used there.
            soundSource.PlayOneShot(mClip, mVolume);
        }
        else
        {
            soundSource.clip = mClip;
            soundSource.Play();
        }
    }
}
