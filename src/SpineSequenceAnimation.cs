using UnityEngine;
using Spine;
using Spine.Unity;

[RequireComponent(typeof(SkeletonAnimation))]
public class SpineSequenceAnimation : MonoBehaviour
{
	[SpineAnimation]
	public string[] animations;

	private SkeletonAnimation skeletonAnimation;

	public bool loop = true;

	/// <summary>
	/// Stays at -1 until StartDelayed sets it to 0. HandleStart advances it before queuing, so with
	/// three names the order runs 0, 1, 2, 0, and so on, or stops after 2 when loop is off.
	/// </summary>
	int index = -1;

	void	Start()
	{
		skeletonAnimation = GetComponent<SkeletonAnimation>();
		skeletonAnimation.state.Start += HandleStart;
		skeletonAnimation.state.Event += HandleEvent;
		skeletonAnimation.state.End += HandleEnd;

		Invoke("StartDelayed", 0.01f);
	}

	void StartDelayed()
	{
		index = 0;

		skeletonAnimation.state.SetAnimation(0, animations[index], false);
	}

	void	HandleEnd(TrackEntry entry)
	{
	}

	void	HandleEvent(TrackEntry trackEntry, Spine.Event e)
	{
	}

	void	HandleStart(TrackEntry entry)
	{
		index++;
		if (index >= animations.Length)
		{
			if (!loop)
			{
				return;
			}
			index = 0;
		}

		skeletonAnimation.state.AddAnimation(entry.TrackIndex, animations[index], false, 0f);
	}
}
