/*
 * Base hook for what a button does; both methods do nothing unless a subclass overrides them.
 */
using UnityEngine;

public class WorldButtonAction : MonoBehaviour
{
	public virtual void DoPressAction()
	{

	}

	public virtual void DoUnpressAction()
	{

	}
}
