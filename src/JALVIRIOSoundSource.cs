/*
 * Wraps one AudioSource for pooled and placed sounds. The PlayOnce overloads take the clip from a
 * library Sound, an AudioClip or the stored soundIndex, scale the volume, play it and start
 * CheckForDestroy, which after the clip length plus one second hands the source back to the
 * manager's cache through DestroySound. playCount works as a shared token: each CheckForDestroy
 * start and each DestroySound bumps it, so a pending check from an earlier play sees a mismatch
 * and does nothing. Stop and LateUpdate together fade a source out and then disable it.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class JALVIRIOSoundSource : MonoBehaviour
{
    /// <summary>
    /// Fade rate per unscaled second; at 60 fps one frame removes about 0.83, so a Stop from volume
    /// 0.5 (stopSoundT 0.15) goes silent on the next frame and disables on the one after.
    /// </summary>
    private const float SoundStopSpeed = 50.0f;

    public JALVIRIOSoundManager.SoundType type;
    public string soundName;
	[System.NonSerialized]
	public int playCount = 0;
	public bool stopSound = false;
	public Transform followTransform = null; // for sounds that may follow a character (or anything else)
	public AudioSource thisAudioSource;
	public float volume = 1.0f;

    private int soundIndex = -1;

	public int stoppingSoundCount = -1;
	public float stopSoundT = 1.0f;

	void Awake()
	{
        thisAudioSource = GetComponent<AudioSource>();
        // A name set in the inspector is resolved once to an index and then cleared; later Play
        // and PlayOnce calls without a clip use soundIndex, where -1 means none.
        if (!string.IsNullOrEmpty(soundName))
        {
            soundIndex = SoundLibrary.SoundIndexFromName(soundName);
            soundName = null;
        }
	}
    
    protected virtual void OnEnable()
    {
        SetMixer();
    }

    public void SetMixer()
    {
       // The SoundType value indexes the manager's static mixer array (Effect 0, Music 1,
       // Notification 2), so type must be set before this runs; the manager sets it and calls this
       // again on each pooled play.
       thisAudioSource.outputAudioMixerGroup = JALVIRIOSoundManager.SoundTypeMixers[(int)type];
    }
	
    
    void LateUpdate()
	{
		if (followTransform)
		{
			transform.position = followTransform.position;
		}
		if (stopSound)
		{
			if (stopSoundT <= 0.0f)
			{
				thisAudioSource.enabled = false;
				this.enabled = false;
			}
			else
			{
				stopSoundT -= Time.unscaledDeltaTime * SoundStopSpeed;
				thisAudioSource.volume = Mathf.Clamp01(stopSoundT);
			}
		}
	}

	public void Play()
	{
		stopSound = false;

        if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(soundIndex, this);
        }
        thisAudioSource.Play();
	}

	public void Play (ulong delay)
	{
		stopSound = false;
        if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(soundIndex, this);
        }
        thisAudioSource.Play(delay);
	}
	
	public void Play (float volume)
	{
		stopSound = false;
        SoundLibrary.Sound loadedSound = SoundLibrary.GetSound(soundIndex);
       
        if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(loadedSound, this);
        }
        SetSourceVolume(volume * loadedSound.volume);
        thisAudioSource.Play();
	}

	public void Pause()
	{
		thisAudioSource.Pause();
	}

	/// <summary>
	/// Starts a fade rather than stopping at once: the volume drops to 30% and LateUpdate counts
	/// stopSoundT down to zero before disabling the source.
	/// </summary>
	public void Stop()
	{
		stoppingSoundCount = playCount;
		thisAudioSource.volume = thisAudioSource.volume * 0.3f;
		stopSoundT = thisAudioSource.volume;
		stopSound = true;
	}

	public void PlayOnce(SoundLibrary.Sound sound = null)
	{
		stopSound = false;
		PlayOnce(1.0f, null, sound);
	}

	public void PlayOnce(float volume, Transform parentTo, SoundLibrary.Sound sound = null)
	{
		stopSound = false;
        if(sound != null)
        {
            SoundLibrary.PrepareSourceForSound(sound, this);
        }
        else if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(soundIndex, this);
        }
		SetSourceVolume((sound != null ? sound.volume : 1.0f) * volume);
		thisAudioSource.dopplerLevel = 0.2f;
		thisAudioSource.loop = false;
		followTransform = parentTo;

		if (thisAudioSource.clip != null)
		{
			thisAudioSource.Play();
			StartCoroutine(CheckForDestroy());
		}
	}

    public void PlayOnce(AudioClip clip = null)
    {
        stopSound = false;
        PlayOnce(1.0f, null, clip);
    }

    public void PlayOnce(float volume, Transform parentTo, AudioClip clip = null)
    {
        stopSound = false;
        if (clip != null)
        {
            thisAudioSource.clip = clip;
        }
        else
        {
            thisAudioSource.clip = SoundLibrary.GetClip(soundIndex);
        }
        SetSourceVolume(volume);
        thisAudioSource.dopplerLevel = 0.2f;
        thisAudioSource.loop = false;
        followTransform = parentTo;

        if (thisAudioSource.clip != null)
        {
            thisAudioSource.Play();
            StartCoroutine(CheckForDestroy());
        }
    }

    public void SetSourceVolume(float modifiedVolume)
    {
        // Multiplies the component's own volume field by the request; with the field at 1.0, a
        // Sound volume of 0.8 and a call volume of 0.5, the source plays at 0.4.
        thisAudioSource.volume = volume * modifiedVolume;  
    }


    public bool DestroySound()
    {
        // Counts as a play so that any running CheckForDestroy stops matching. A source that is
        // still playing gets the fading Stop and false is returned, which leaves LateUpdate to
        // disable it; in both cases the source goes back on the cache.
        playCount++;
        bool removed = false;

        //We don't want to push onto the stack until source is done playing.
        //Resolves early reuse of AudioSource component leading to playOnce calls being cut off
        if (thisAudioSource.isPlaying)
    	{
    		Stop();
    	}
		else 
		{
			removed = true;
		}

		JALVIRIOSoundManager.PushAudioSourceToCache(this);

        return removed;
    }


    IEnumerator CheckForDestroy()
    {
		// Each play bumps playCount, so the check of an earlier play on this source goes stale.
		int wasPlayCount = ++playCount;
		float t = thisAudioSource.clip.length + 1.0f;
		while (t > 0.0f)
		{
			if (wasPlayCount != playCount)
			{
				break;
			}

			yield return null;
			t -= Time.deltaTime;
		}

		if (wasPlayCount == playCount)
		{
			if (DestroySound())
			{
				thisAudioSource.enabled = false;
				this.enabled = false;
			}
		}
	}
}
