/*
 * Each late update, places the links evenly along the straight line from the top connection toward
 * the bottom one. Normally each link's rotation blends from the top's forward to the bottom's
 * forward. In nunchucks mode, each link instead looks toward its neighbour nearer the bottom, and
 * every other link is turned a further 90 degrees.
 */
using UnityEngine;

public class PunchingBagChain : MonoBehaviour {
	public Transform topConnection;
	public Transform bottomConnection;
	public Transform[] links;
	private int numLinks;
	public bool nunchucks;

	private float numLinksRecip = 1f;

	void OnEnable()
	{
		numLinks = links.Length;
		// The step is 1/numLinks, so 4 links sit at 0, 0.25, 0.5 and 0.75 of the way: link 0 is on
		// the top connection and no link reaches the bottom.
		numLinksRecip = 1f / numLinks;
	}

	void LateUpdate()
	{
		if (topConnection && bottomConnection)
		{
			Vector3 topPosition = topConnection.position;
			Vector3 bottomPosition = bottomConnection.position;

			Vector3 vectorBetween = bottomPosition - topPosition;

			if (!nunchucks)
			{
				Vector3 topForward = topConnection.forward;
				Vector3 bottomForward = bottomConnection.forward;
				
				for (int i = 0; i < numLinks; i++)
				{
					if (links[i])
					{
						links[i].position = topPosition + (vectorBetween * (numLinksRecip * i));
						links[i].rotation = Quaternion.LookRotation(Vector3.Lerp(topForward, bottomForward, numLinksRecip * i));
					}
				}
			}
			else
			{
				Vector3 topForward = -topConnection.forward;
				Vector3 bottomUp = bottomConnection.up;

				if (links[numLinks - 1] != null)
				{
					links[numLinks - 1].position = topPosition + (vectorBetween * (numLinksRecip * (numLinks - 1)));
					links[numLinks - 1].LookAt(topConnection.position);
					links[numLinks - 1].Rotate(270, 0f, 0f, Space.Self);

					bool flip = true;

					for (int i = numLinks - 2; i >= 0; i--)
					{
						if (links[i])
						{
							links[i].position = topPosition + (vectorBetween * (numLinksRecip * i));
							links[i].LookAt(topPosition + (vectorBetween * (numLinksRecip * (i + 1))));
							links[i].Rotate(90f, 0f, 0f, Space.Self);

							if (flip)
							{
								links[i].Rotate(0, 90, 0, Space.Self);
							}
						}
						// Flip toggles even when a link is missing, so the alternation stays tied
						// to the index.
						flip = !flip;
					}
				}
			}
		}
	}
}
