/*
 * A pressable button in the world. PressButton toggles the pressed state, swaps the button
 * materials at once, and starts an animation that LateUpdate runs over 1/pressChangeSpeed seconds.
 * The sibling WorldButtonAction is called only when that animation finishes. A button without
 * stayPressed toggles itself again at that moment, so it springs back out and calls the unpress
 * action afterwards.
 */
using UnityEngine;

public class WorldButton : MonoBehaviour {

	public Renderer[] renderersToHighlight;
	public Renderer[] buttonRenderers;
	public Material[] buttonOffMaterials;
	public Material[] buttonOnMaterials;

	public Transform button;
	public bool pressed;
	public bool stayPressed;

	public string label = "Label";

	public Vector3 pressedPositionOffset;
	public Vector3 pressedRotationOffset;

	protected Vector3 localPositionUnpressed;
	protected Quaternion localRotationUnpressed;

	protected Vector3 localPositionPressed;
	protected Quaternion localRotationPressed;

	protected WorldButtonAction buttonAction;

	public float pressChangeSpeed = 2f;
	/// <summary>
	/// Animation progress from 0 to 1. At 1 nothing animates, so the button stays still until it is
	/// first pressed.
	/// </summary>
	protected float pressChangeT = 1f;

	protected virtual void OnEnable()
	{
		buttonAction = GetComponent<WorldButtonAction>();

		// The pressed pose is captured on each enable. Right-multiplying applies the rotation
		// offset in the button's own local frame.
		localPositionUnpressed = button.localPosition;
		localPositionPressed = localPositionUnpressed + pressedPositionOffset;

		localRotationUnpressed = button.localRotation;
		localRotationPressed = localRotationUnpressed * Quaternion.Euler(pressedRotationOffset);

		// Enabling runs the current state's action without animating, so the action's effect
		// matches pressed from the start.
		SetButtonMaterials(pressed);

		if (pressed)
		{
			DoPressAction();
		}
		else
		{
			DoUnpressAction();
		}

		SimpleTextMesh[] labels = GetComponentsInChildren<SimpleTextMesh>();
		for (int i = 0; i < labels.Length; i++)
		{
			labels[i].text = label;
		}
	}

	public virtual void PressButton()
	{
		pressed = !pressed;
		SetButtonMaterials(pressed);
		pressChangeT = 0f;
	}

	protected virtual void LateUpdate()
	{
		if(pressChangeT < 1f)
		{
			// With speed 2 the move takes 0.5 seconds. Any overshoot past 1 is clamped just below.
			pressChangeT += (Time.deltaTime * pressChangeSpeed);

			if (pressChangeT >= 1f)
			{
				pressChangeT = 1f;

				if (pressed)
				{
					button.localPosition = localPositionPressed;
					button.localRotation = localRotationPressed;
					DoPressAction();

					if (!stayPressed)
					{
						PressButton();
					}
				}
				else
				{
					button.localPosition = localPositionUnpressed;
					button.localRotation = localRotationUnpressed;
					DoUnpressAction();
				}
			}
			else
			{
				if (pressed)
				{
					button.localPosition = Vector3.Lerp(localPositionUnpressed, localPositionPressed, pressChangeT);
					button.localRotation = Quaternion.Slerp(localRotationUnpressed, localRotationPressed, pressChangeT);
				}
				else
				{
					button.localPosition = Vector3.Lerp(localPositionPressed, localPositionUnpressed, pressChangeT);
					button.localRotation = Quaternion.Slerp(localRotationPressed, localRotationUnpressed, pressChangeT);
				}
			}
		}
	}

	protected virtual void SetButtonMaterials(bool buttonOn)
	{
		int numButtonRenderers = buttonRenderers.Length;

		for (int i = 0; i < numButtonRenderers; i++)
		{
			buttonRenderers[i].sharedMaterials = buttonOn ? buttonOnMaterials : buttonOffMaterials;
		}
	}

	protected virtual void DoPressAction()
	{
		if (buttonAction)
		{
			buttonAction.DoPressAction();
		}
	}

	protected virtual void DoUnpressAction()
	{
		if (buttonAction)
		{
			buttonAction.DoUnpressAction();
		}
	}

}
