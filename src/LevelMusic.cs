/*
 * Picks level music by mode (pre-combat, combat, ambient) and plays it on every entry of
 * musicSources. Update watches the first source and, once it has been silent for the mode's wait
 * or SetMusicType has raised HasNewMusicType, picks a clip and plays it. SetMusicType can instead
 * take over with a first combat song or a delayed ambient routine, holding Update off through
 * OverrideMusicCheck. The state is static and Instance is the last one awakened.
 */
using System.Collections;
using UnityEngine;

public class LevelMusic : MonoBehaviour
{
	private const float WaitTimeBetweenMusic = 1f;
	
	public enum MusicType { PreCombat, Combat, Ambient }

	[System.Serializable]
	public class Music
	{
		public AudioClip clip;
		[Range(0f, 1f)]
		public float volume = 1.0f;
	}
	
	public Music[] preCombatMusic;
	public Music[] combatMusic;
	public Music[] ambientMusic;
	
	public JALVIRIOSoundSource[] musicSources;

	public float timeBetweenPreCombatSongs = 10.0f;
	public float timeBeforeFirstAmbientSong = 30.0f;
	public bool playFirstAmbientMusicSong = true;
	public float timeBetweenAmbientSongs = 1.0f;
	public bool playFirstCombatMusicSong;
	
	protected float timeMusicHasNotBeenPlaying;

	public static Music CurrentLevelMusic;
	public static bool HasNewMusicType;
	public static bool OverrideMusicCheck;
	public static int CurrentMusicIndex = -1;
	public static MusicType CurrentMusicType;
	
	protected static LevelMusic Instance;
	
	protected virtual void Awake()
	{
		Instance = this;
		
		HasNewMusicType = false;
		CurrentMusicIndex = -1;
		
		CurrentMusicType = MusicType.PreCombat;
		
		OverrideMusicCheck = false;

		// Starts the silence counter at 100 seconds so that the first check to reach the wait test
		// passes with the defaults; for pre-combat, 100 > 10.
		timeMusicHasNotBeenPlaying = WaitTimeBetweenMusic * 100;
	}
	
	protected virtual void Update()
	{
		if (!OverrideMusicCheck)
		{
			if (HasNewMusicType || !musicSources[0].thisAudioSource.isPlaying)
			{
				timeMusicHasNotBeenPlaying += Time.deltaTime;

				// Combat has no field of its own and waits for the one-second constant.
				float waitTime = WaitTimeBetweenMusic;
	
				if (CurrentMusicType == MusicType.PreCombat)
				{
					waitTime = timeBetweenPreCombatSongs;
				}
				else if (CurrentMusicType == MusicType.Ambient)
				{
					waitTime = timeBetweenAmbientSongs;
				}
			
				if (HasNewMusicType ||
				    timeMusicHasNotBeenPlaying > waitTime)
				{
					HasNewMusicType = false;
					timeMusicHasNotBeenPlaying = 0;
					
					switch (CurrentMusicType)
					{
					case MusicType.PreCombat:
						StartPreCombatMusic();
						break;
					case MusicType.Combat:
						StartCombatMusic();
						break;
					case MusicType.Ambient:
						StartAmbientMusic();
						break;
					}
				
					PlayMusicOnSources();
				}
			}
		}
	}
	
	public static void SetMusicType(MusicType newType)
	{
		if (CurrentMusicType != newType)
		{
			CurrentMusicType = newType;
			// A pending ambient start belongs to the type being left.
			if (Instance) { Instance.StopAllCoroutines(); }
	
			// Ambient keeps Update off until AmbientMusicRoutine has waited
			// timeBeforeFirstAmbientSong and started a song.
			if (newType == MusicType.Ambient)
			{
				OverrideMusicCheck = true;
				Instance.BeginAmbientMusic();
			}
			else if (Instance && newType == MusicType.Combat && Instance.playFirstCombatMusicSong)
			{
				
				Instance.PlayFirstCombatSong();
			}
			else
			{
				// Clearing the index lets the first pick in the new mode use any entry, and the
				// flag makes the next Update play without waiting.
				OverrideMusicCheck = false;
				CurrentMusicIndex = -1;
				HasNewMusicType = true;
			}
		}
	}
	
	public virtual void PlayFirstCombatSong()
	{
		StopMusicOnSources();
		OverrideMusicCheck = false;
		// Index 0 is recorded so that SelectRandomMusic does not repeat this song next.
		CurrentMusicIndex = 0;
		CurrentLevelMusic = combatMusic[0];
		PlayMusicOnSources();
	}
	
	// Call this just once so that the ambient music is played
	public virtual void BeginAmbientMusic()
	{
		StartCoroutine(AmbientMusicRoutine());
	}
	
	private IEnumerator AmbientMusicRoutine()
	{
		StopMusicOnSources();
		yield return new WaitForSeconds(timeBeforeFirstAmbientSong);
		
		if (playFirstAmbientMusicSong)
		{
			CurrentMusicIndex = 0;
			CurrentLevelMusic = ambientMusic[0];
		}
		else
		{
			StartAmbientMusic();
		}
		
		PlayMusicOnSources();
		OverrideMusicCheck = false;
	}

	public virtual void StartAmbientMusic()
	{
		CurrentLevelMusic = SelectRandomMusic(ambientMusic);
	}
	
	public virtual void StartPreCombatMusic()
	{
		CurrentLevelMusic = SelectRandomMusic(preCombatMusic);
	}
	
	public virtual void StartCombatMusic()
	{
		CurrentLevelMusic = SelectRandomMusic(combatMusic);
	}
	
	protected virtual void PlayMusicOnSources()
	{
		int max = musicSources.Length;
		for (int i = 0; i < max; i++)
		{
			musicSources[i].thisAudioSource.loop = false;
			musicSources[i].thisAudioSource.clip = CurrentLevelMusic.clip;
			musicSources[i].thisAudioSource.volume = CurrentLevelMusic.volume;
			// Clip and volume are set on the AudioSource directly; this Play clears any pending
			// fade and then starts playback.
			musicSources[i].Play();
            
		}
	}

	protected virtual void StopMusicOnSources()
	{
		int max = musicSources.Length;
		for (int i = 0; i < max; i++)
		{
			// Calls AudioSource.Stop directly, so the music cuts off without a fade.
			musicSources[i].thisAudioSource.Stop();
		}
	}
	
	protected virtual Music SelectRandomMusic(Music[] clips)
	{
		int length = clips.Length;
		int newIndex;

		// A single entry is returned without updating CurrentMusicIndex.
		if (length == 1)
		{
			return clips[0];
		}
		
		Random.seed = (int) System.DateTime.Now.Ticks;
		
		do
		{
			// Rerolls until the pick differs from the last index, so with two or more entries a
			// song never plays twice in a row.
			newIndex = Random.Range(0, length);
		} while (newIndex == CurrentMusicIndex);
	
		CurrentMusicIndex = newIndex;
		return clips[CurrentMusicIndex];
	}
	
}
