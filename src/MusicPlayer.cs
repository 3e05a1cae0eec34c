/*
 * Plays Songs on one AudioSource, either in array order or in random order without repeats until
 * each non-null clip has played. Start registers with SceneMain, picks a random starting index and
 * plays the first song. If Songs has more than one slot, a coroutine checks every half second and
 * starts the next song when playback stops; with one slot the source loops instead. StartFadeOut
 * multiplies the music volume by a timer's inverse percentage each frame until the timer finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


	public class MusicPlayer : MonoBehaviour{
	
	public AudioSource TheAudioSource;
	public AudioClip [] Songs;
	
	public List<int> PreviousSongs = new List<int>();
	
	public bool PickRandomSong = false;
	public int CurrentIndex = 0;
	
	private bool isLooping = false;
	
	
	private kTimer FadeOut;
	
	void Start(){
		
		SceneMain.Instance.TheMusicPlayer = this;
		
		CurrentIndex = GetRandomIndex();
		
		PlayNextSong();
		
		if (!isLooping) {
			StartCoroutine(CheckSongFinished());
		}
		
	}
	
	int GetRandomIndex(){
		
		// GetUpperBound(0)+1 equals the array length, and the integer Random.Range excludes its
		// maximum, so the result is 0 to Length-1.
		return Random.Range(0,Songs.GetUpperBound(0)+1);
		
	}
	
	void PlayNextSong(){
		
		if (PickRandomSong){
			
			if (Songs.GetUpperBound(0) != 0) {
				
				CurrentIndex = GetRandomIndex();
				
				// Re-rolls until the index is neither in PreviousSongs nor a null slot.
				while(PreviousSongs.Contains(CurrentIndex) || Songs[CurrentIndex] == null) {
					CurrentIndex = GetRandomIndex();
				}
			}
			else {
				CurrentIndex = 0;
			}
			
			PlaySong(Songs[CurrentIndex]);
		}
		else{
			
			// Sequential mode skips null slots, wrapping past the last slot back to 0.
			while (Songs[CurrentIndex]==null){
				
				CurrentIndex++;
				if (CurrentIndex > Songs.GetUpperBound(0) ){
					CurrentIndex = 0;
				}
			}
			
			PlaySong(Songs[CurrentIndex]);
		}
		
		PreviousSongs.Add(CurrentIndex);
		// History is cleared once it holds every non-null slot, e.g. after 4 songs when one of 5
		// slots is null, so a free index always remains.
		if (PreviousSongs.Count >= System.Array.FindAll(Songs, song => song != null).Length){
			
			PreviousSongs = new List<int>();
		}
		
		// Advances for sequential mode; random mode overwrites the index on the next call.
		CurrentIndex++;
		if (CurrentIndex > Songs.GetUpperBound(0) ){
			CurrentIndex = 0;
		}
		
	}
	
	void PlaySong(AudioClip theClip){
		
		// Only a single-slot Songs array loops; the polling coroutine then skips PlayNextSong.
		isLooping = Songs.GetUpperBound(0) == 0;
		TheAudioSource.loop = isLooping;
		TheAudioSource.clip = theClip;
		TheAudioSource.volume = (Globals.options!=null) ? Globals.options.MusicVolume : 1f;
		TheAudioSource.spatialBlend = 0f;
		TheAudioSource.Play();
		
		
	}
	
	public void UpdateVolume(){
		if (TheAudioSource!=null && Globals.options != null){
			
			TheAudioSource.volume = Globals.options.MusicVolume;
			
		}
	}
	
	public void StartFadeOut(float theTime){
		
		// A fade already running takes the new timer instead of a second coroutine.
		bool isFading = FadeOut!=null;
		FadeOut = new kTimer();
		FadeOut.Start( new float[]{theTime} );
		
		if (!isFading){
			StartCoroutine(FadeOutUpdate());
		}
		
	}
	
	IEnumerator CheckSongFinished(){
		
		while (true) {
			yield return new WaitForSeconds(0.5f);
			if (!isLooping) {
				
				if (!TheAudioSource.isPlaying) {
					PlayNextSong();
				}
			}
		}
	}
	
	
	IEnumerator FadeOutUpdate(){
		
		// The loop ends once FadeOut is cleared, leaving the volume at its last faded value.
		while (FadeOut!=null){
			yield return null;
			
			FadeOut.Update();
			TheAudioSource.volume = ((Globals.options!=null) ? Globals.options.MusicVolume : 1f)*FadeOut.GetPercentageInv();
			
			if (FadeOut.IsFinished()){
				FadeOut=null;
			}
			
		}
	}
	
}
