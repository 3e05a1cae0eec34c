/*
 * Holds the game's sound clips and a pool of audio sources, and registers itself on SceneMain in
 * Awake so other scripts reach it as SceneMain.Instance.TheSoundCore. Callers take a source from
 * GetNextAudioSource, set its clip, then start it with PlaySound or PlaySoundDelayed, which apply
 * the saved volume first.
 */
using UnityEngine;

public class SoundCore : MonoBehaviour
{	
	// Sounds
	public AudioClip SoundTileMatch = null;
    public AudioClip SoundTileMatch2 = null;
    public AudioClip SoundTileHit1 = null;
	public AudioClip SoundTileHit2 = null;
    public AudioClip SoundBoardFinished = null;
    public AudioClip SoundGotStar = null;
    public AudioClip SoundHint = null;	
	public AudioClip SoundStar = null;	
	public AudioClip SoundShuffle = null;	
    
    // Sounds Playing
    private int PreviousAudioSource = -1;
    public AudioSource[] AudioSources = null;

    ///////////////////////////////////////////////////////////////////////
    // AWAKE
    ///////////////////////////////////////////////////////////////////////
    void Awake()
    {
        SceneMain.Instance.TheSoundCore = this;
    }

    /// <summary>
    /// Walks the pool round-robin from the last index handed out, making at most one full lap and
    /// skipping any source that is both looping and playing. With three sources and the last index
    /// at 2, the next one tried is 0. The index starts at -1, so the first call tries index 0.
    /// </summary>
    public AudioSource GetNextAudioSource()
    {
        AudioSource tempAudioSource = null;

        // Find unused audio source to play the sound
        for(int lpCount = 0; lpCount <= AudioSources.GetUpperBound(0); lpCount++)
        {
            // Increment
            PreviousAudioSource++;

            // Reset to first one if end
            if (PreviousAudioSource > AudioSources.GetUpperBound(0))
            {
                PreviousAudioSource = 0;
            }

            // Get source
            tempAudioSource = AudioSources[PreviousAudioSource];

            // Check if music, dont use
            if ((tempAudioSource != null) && tempAudioSource.loop && tempAudioSource.isPlaying)
            {
                tempAudioSource = null;
                continue;
            }
            else
            {
                break;
            }          
        }

        // if couldnt find, just use previous
        if (tempAudioSource == null)
        {
            // Reached when every source is busy with a looping clip, so the last one checked is
            // reused anyway; an empty array leaves the index at -1 here.
            tempAudioSource = AudioSources[PreviousAudioSource];
        }

        return tempAudioSource;
    }

    public void PlaySound(AudioSource theSound)
    {
        if (theSound != null)
        {
            theSound.volume = Globals.options.SoundVolume;
            // A spatial blend of 0 plays the clip fully 2D, whatever the source's position.
            theSound.spatialBlend = 0;
            theSound.Play();
        }
    }

    public void PlaySoundDelayed(AudioSource theSound, float delay)
    {
        if (theSound != null)
        {
            theSound.volume = Globals.options.SoundVolume;
            theSound.spatialBlend = 0;
            theSound.PlayDelayed(delay);
        }
    }
}
