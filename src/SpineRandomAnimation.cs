/*
 * Keeps queuing random animations from a list on a SkeletonAnimation. Start subscribes the
 * handlers and schedules StartDelayed a hundredth of a second later, which queues the first pick
 * on track 0. After that, each Start callback queues another pick on the same track, so the chain
 * continues as each queued animation begins. When allowRepeating is off, a pick equal to the
 * track's current animation is rerolled.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

[RequireComponent(typeof(SkeletonAnimation))]
public class SpineRandomAnimation : MonoBehaviour
{
	[SpineAnimation]
	public string[] animations;

	private SkeletonAnimation skeletonAnimation;

	public bool allowRepeating = true;

	void	Start()
	{
		skeletonAnimation = GetComponent<SkeletonAnimation>();
		skeletonAnimation.state.Start += HandleStart;
		skeletonAnimation.state.Event += HandleEvent;
		skeletonAnimation.state.End += HandleEnd;

		// Invoke finds the method by its string name after 0.01 seconds, so this string must match
		// the name of StartDelayed.
		Invoke("StartDelayed", 0.01f);
	}

	void StartDelayed()
	{
		string curr = string.Empty;
		if (skeletonAnimation.state != null)
		{
			if (skeletonAnimation.state.GetCurrent(0) != null)
			{
				curr = skeletonAnimation.state.GetCurrent(0).Animation.Name;
			}
		}

		string rand = string.Empty;
		int ind = 0;

		if (allowRepeating == true)
		{
			// Integer Random.Range excludes its maximum, so ind runs from 0 to Length - 1.
			ind = Random.Range(0, animations.Length);
			rand = animations[ind];
		}
		else
		{
			// Rerolls until the pick differs from the current name; with no other name in
			// animations, the current one is picked again.
			do
			{
				ind = Random.Range(0, animations.Length);
				rand = animations[ind];
			} while (curr == rand && System.Array.Exists(animations, a => a != curr));
		}

		skeletonAnimation.state.AddAnimation(0, rand, false, 0f);
	}

	void	HandleEnd(TrackEntry entry)
	{
	}

	void	HandleEvent(TrackEntry trackEntry, Spine.Event e)
	{
	}

	void	HandleStart(TrackEntry entry)
	{
		string curr = string.Empty;
		if (skeletonAnimation.state != null)
		{
			if (skeletonAnimation.state.GetCurrent(entry.TrackIndex) != null)
			{
				curr = skeletonAnimation.state.GetCurrent(entry.TrackIndex).Animation.Name;
			}
		}

		string rand = string.Empty;
		int ind = 0;

		if (allowRepeating == true)
		{
			ind = Random.Range(0, animations.Length);
			rand = animations[ind];
		}
		else
		{
			do
			{
				ind = Random.Range(0, animations.Length);
				rand = animations[ind];
			} while (curr == rand && System.Array.Exists(animations, a => a != curr));
		}

		skeletonAnimation.state.AddAnimation(entry.TrackIndex, rand, false, 0f);
	}
}
