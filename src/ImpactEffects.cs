using System.Collections;
using UnityEngine;

//Play sound upon impact
public class ImpactEffects : MonoBehaviour
{
	#region Editor Fields

	public string sounds;		// Addressable name of audio clip within sound source to play
	public float volume = 0.5f;

	private bool                ignoringSound;
    private float               minImpactSqr = 0.010000001f;   // Below this value (normalized acceleration) then avoid prevent the impact effect
    private float               timeBetweenSounds = 0.25f;    // Amount of time to ignore until next call is triggered

	#endregion
	//------------------------------------------------------------------------/
	#region Generic Unity Methods

	void OnEnable ()
	{
		// Deactivating the object stops PostImpactIgnore before it clears the flag.
		ignoringSound = false;
	}

   
	/// <summary>
	/// Plays one sound per collision, scaled by impact speed, then stays silent for
	/// timeBetweenSounds.
	/// </summary>
	void OnCollisionEnter(Collision collisionInfo)
	{
		if (enabled && !GameManager.HasWon)
        {
            if (ignoringSound || collisionInfo.contacts.Length <= 0) {
                return;
            }

            float sqrDiff = collisionInfo.relativeVelocity.sqrMagnitude;

            // minImpactSqr is a squared speed, so impacts slower than 0.1 units per second are
            // ignored.
            if (sqrDiff - minImpactSqr <= 0)
            {
                return;
            }

            // Volume grows linearly with relative speed: at speed 2 and volume 0.5 the sound plays
            // at 1.0.
            float magDiff = Mathf.Sqrt(sqrDiff);
            
            JALVIRIOSoundManager.PlayOneShot(sounds, collisionInfo.contacts[0].point, null, magDiff * volume, 200.0f, 1.0f, false, JALVIRIOSoundManager.SoundType.Effect);
            StartCoroutine(PostImpactIgnore());
        }
	}

    /// <summary>
    /// Sets ignoringSound for timeBetweenSounds so rapid repeat contacts do not stack sounds.
    /// </summary>
    private IEnumerator PostImpactIgnore ()
    {
		ignoringSound = true;	
        yield return new WaitForSeconds(timeBetweenSounds);
		ignoringSound = false;
    }

#endregion
}
