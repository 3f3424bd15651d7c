using UnityEngine;

/// <summary>
/// Sits on a child object with the Animator and forwards its animation events to the parent.
/// </summary>
public class AnimListener : MonoBehaviour
{
	// Called via animation event

	private void AnimHit()
	{
		transform.parent.SendMessage("AnimHit");
	}

	// Called via animation event

	private void AnimMotion()
	{
		transform.parent.SendMessage("AnimMotion");
	}
}
