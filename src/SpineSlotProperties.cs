/*
 * At Start, and only then, finds the named slot on the sibling SkeletonAnimation, tints it with
 * slotColor, and clears its attachment when slotEnabled is false. Later changes to these fields
 * have no effect.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

[RequireComponent(typeof(SkeletonAnimation))]
public class SpineSlotProperties : MonoBehaviour
{
	[SpineSlot]
	public string slotName;

	public Color slotColor;

	public bool slotEnabled;

	private SkeletonAnimation skeletonAnimation;

	private Slot slot;

	void	Start()
	{
		skeletonAnimation = GetComponent<SkeletonAnimation>();

		slot = skeletonAnimation.skeleton.FindSlot(slotName);
		slot.SetColor(slotColor);
		if (slotEnabled == false)
		{
			skeletonAnimation.skeleton.SetAttachment(slotName, null);
		}
	}
}
