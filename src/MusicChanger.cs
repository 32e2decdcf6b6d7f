/*
 * Plays one of several clips on every audio source at once. Start picks a random index and stops
 * all sources, and pressing M steps to the next clip, wrapping to the first.
 */
using System;
using UnityEngine;

public class MusicChanger : MonoBehaviour
{
	public AudioClip[] clips;
	public AudioSource[] sources;
	public int currentIndex;
	// Use this for initialization
	void Start ()
	{
		// The int overload of Range excludes the upper bound, so with 3 clips this is 0 to 2.
		// Start only stops the sources and plays nothing.
		currentIndex = UnityEngine.Random.Range (0, clips.Length);
		for(int i = 0; i < sources.Length; i++)
		{	
			sources[i].Stop();	
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.M)) {
			
			currentIndex++;
			if (currentIndex >= clips.Length) {
				currentIndex = 0;
			}
			ChangeMusic (currentIndex);
		}
	}
	
	public void ChangeMusic (int musicId)
	{
		// An index at or past the end falls back to the first clip.
		if (musicId >= clips.Length) {
			musicId = 0;
		}		
		for(int i = 0; i < sources.Length; i++)
		{	
			sources[i].Stop();
			sources[i].clip = clips[musicId];
			sources[i].Play();	
		}
	}
	
}
