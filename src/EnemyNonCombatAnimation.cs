using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;

public class CreateNonCombatAnimation
{
	[MenuItem("Assets/Create/NonCombatAnimation")]
	public static void CreateMyAsset()
	{
		CustomAssetUtility.CreateAsset<EnemyNonCombatAnimation>();
	}
}
#endif

public class EnemyNonCombatAnimation : ScriptableObject
{
	[System.Serializable]
	public class HandProp
	{
		public GameObject prop;
		public Vector3 localPosition;
		public Vector3 localRotation;
		public bool attachToFingers;
		public bool handednessDependant = true;
	}
	public AnimationTriggers mainAnimation;
	public AdditiveAnimationTriggers additiveAnimation;
	
	public Weapon requiredWeapon;
	public bool forceLeftHanded;
	public bool forceRightHanded;
	
	public HandProp leftHandProp;
	public HandProp rightHandProp;
	
	private GameObject leftHandPropInstance;
	private GameObject rightHandPropInstance;
	
	public bool dontUseNonCombatHold;
	
	protected float timeUntilAdditiveAnimation;
	
	// Other variables
	protected int mainAnimationHash = -1;
	protected int additiveAnimationHash = -1;
	
	public bool reTriggerAdditiveAnimation = true;
	public float additiveAnimationFrequencyMin = 1.0f;
	public float additiveAnimationFrequencyMax = 3.0f;
	
	public bool canHeadLook = true;
	
	protected bool updateRequired = true;
	
	public virtual void AddHandProps(Transform leftHand, Transform rightHand, Transform leftFingers, Transform rightFingers, bool isLeftHanded)
	{
		// Left Hand Prop
		if(leftHandProp != null && leftHandProp.prop != null)
		{
			if(leftHandProp.handednessDependant == false || leftHandProp.handednessDependant == true && isLeftHanded == true)
			{
				// Left Hand Prop
				leftHandPropInstance = GameObject.Instantiate(leftHandProp.prop);
				
				// Parent
				Transform t = leftHandPropInstance.transform;
				t.parent = leftHandProp.attachToFingers ? leftFingers : leftHand;
				
				t.localPosition = leftHandProp.localPosition;
				t.localRotation = Quaternion.Euler(leftHandProp.localRotation);
				
				ImpactEffects propIE = leftHandPropInstance.GetComponent<ImpactEffects>();
				if(propIE)
				{
					propIE.enabled = false;
				}
				
				Rigidbody propRB = leftHandPropInstance.GetComponent<Rigidbody>();
				if(propRB)
				{
					propRB.isKinematic = true;
				}				
			}
		}
		
		// Right Hand Prop
		if(rightHandProp != null && rightHandProp.prop != null)
		{
			if(rightHandProp.handednessDependant == false || rightHandProp.handednessDependant == true && isLeftHanded == false)
			{	
				// Right Hand Prop
				rightHandPropInstance = GameObject.Instantiate(rightHandProp.prop);
				
				// Parent
				Transform t = rightHandPropInstance.transform;
				t.parent = rightHandProp.attachToFingers ? rightFingers : rightHand;
				
				t.localPosition = rightHandProp.localPosition;
				t.localRotation = Quaternion.Euler(rightHandProp.localRotation);

				ImpactEffects propIE = rightHandPropInstance.GetComponent<ImpactEffects>();
				if(propIE)
				{
					propIE.enabled = false;
				}
				
				Rigidbody propRB = rightHandPropInstance.GetComponent<Rigidbody>();
				if(propRB)
				{
					propRB.isKinematic = true;
				}				
			}
		}
	}
	
	public virtual void DropHandProps()
	{
		if(leftHandPropInstance)
		{
			// Re-enable this prop
			ImpactEffects propIE = leftHandPropInstance.GetComponent<ImpactEffects>();
			if(propIE)
			{
				propIE.enabled = true;
			}
			
			Rigidbody propRB = leftHandPropInstance.GetComponent<Rigidbody>();
			if(propRB)
			{
				propRB.isKinematic = false;
			}
			
			// Remove its parent
			leftHandPropInstance.transform.parent = null;
		}
		if(rightHandPropInstance)
		{
			// Re-enable this prop
			ImpactEffects propIE = rightHandPropInstance.GetComponent<ImpactEffects>();
			if(propIE)
			{
				propIE.enabled = true;
			}
			
			Rigidbody propRB = rightHandPropInstance.GetComponent<Rigidbody>();
			if(propRB)
			{
				propRB.isKinematic = false;
			}
			
			// Remove its parent
			rightHandPropInstance.transform.parent = null;
		}
	}
	
	public virtual void SetupWeapon(Enemy enemy)
	{
		// Add weapon if we need one
		if( requiredWeapon )
		{
			// Sort out handedness
			if( forceLeftHanded )
			{
				enemy.SetHandedness( false );
			}
			else if( forceRightHanded )
			{
				enemy.SetHandedness( true );
			}
			else
			{
				// Just change it in to what it is not
				enemy.SetHandedness( enemy.leftHanded == false );
			}
			
			// Add weapon from inventory
			enemy.AddWeapon( requiredWeapon, true );
		}
		else
		{
			// Sort out handedness
			if( forceLeftHanded )
			{
				enemy.SetHandedness( false );
			}
			else if( forceRightHanded )
			{
				enemy.SetHandedness( true );
			}
			else
			{
				// Just change it in to what it is not
				enemy.SetHandedness( enemy.leftHanded == false );
			}
		}
	}
	
	public virtual void StartAnimation(Enemy enemy, Animator animator)
	{
		// Set up hand props
		AddHandProps( enemy.handTransformLeft, enemy.handTransformRight, enemy.fingerTransformLeft, enemy.fingerTransformRight, enemy.leftHanded );
		
		mainAnimationHash = Animator.StringToHash (mainAnimation.ToString());

		if(additiveAnimation == AdditiveAnimationTriggers.None)
		{
			updateRequired = false;
		}
		else
		{
			additiveAnimationHash = Animator.StringToHash (additiveAnimation.ToString());
			updateRequired = true;
		}
		
		animator.SetTrigger(mainAnimationHash);
		timeUntilAdditiveAnimation = Random.Range(additiveAnimationFrequencyMin, additiveAnimationFrequencyMax);

		// Recalculate random time
		timeUntilAdditiveAnimation = Random.Range(additiveAnimationFrequencyMin, additiveAnimationFrequencyMax);
	}
	
	public virtual void StopAnimation(Animator animator)
	{
		DropHandProps();
		
		updateRequired = false;
	}
	
	public virtual void UpdateAnimation(Animator animator)
	{
		if(updateRequired == false)
			return;
		
		timeUntilAdditiveAnimation -= Time.deltaTime;
		if(timeUntilAdditiveAnimation < 0)
		{
			animator.SetTrigger(additiveAnimationHash);

			if(reTriggerAdditiveAnimation)
			{
				// Recalculate random time
				timeUntilAdditiveAnimation = Random.Range(additiveAnimationFrequencyMin, additiveAnimationFrequencyMax);
			}
			else
			{
				updateRequired = false;
			}
		}
	}
	
	
	// Non combat animations
	public enum AnimationTriggers
	{
		NCBarLean,
		NCBarLeanDrink,
		NCBarLeanDrinkRight,
		NCSittingStool,
		NCStandDrink,
		NCStandDrinkRight,
		NCGuitar,
		NCDrums,
		NCDanceIdle,
		NCPoolIdle,
		NCPoolLineUp,
		NCSittingChair,
		NCSittingBossChair,
		NCSittingCouch,
		NCToughGuyIdle1,
		NCToughGuyIdle2,
		NCGuitar2,
		NCTableLean,
		NCTableLeanDrinkLeft,
		NCTableLeanDrinkRight,
		NCRailLean,
		NCCookChop,
		NCCookSniff,
		NCStandardIdle,
		NCWallLean
	}
	
	public enum AdditiveAnimationTriggers
	{
		None,
		NCADrink,
		NCADrinkRight,
		NCPoolComplain,
		NCASmoking,
		NCASmokingSittingCouch
	}
		
}
