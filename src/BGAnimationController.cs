/*
 * Abstract component whose subclasses handle animation state requests and returns.
 */
using UnityEngine;

public abstract class BGAnimationController : MonoBehaviour
{
	public abstract void ReturnAnimationState(BGAnimationState state);

	public abstract void RequestAnimation(BGAnimationState state);

}
