/*
 * Changes one slot of a SkeletonAnimation once per state entry: it sets or clears the slot's
 * attachment, or tints the slot. With delay None, the change happens in OnEnter. Otherwise
 * OnUpdate counts the delay down and runs the change once the countdown reaches zero. Do sets
 * called first, then finishes the action.
 */
using HutongGames.PlayMaker;
using Spine.Unity;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Spine"), Tooltip("")]
	public class SpineSlotAction : FsmStateAction
	{
		[RequiredField, CheckForComponent(typeof(SkeletonAnimation))]
		[Tooltip("The GameObject with an AudioSource component.")]
		public FsmOwnerDefault gameObject;

		[Tooltip("")]
		public CommandEnum command;

		[Tooltip("")]
		public string slotName;

		[Tooltip("")]
		public string attachmentName;

		[Tooltip("")]
		public FsmColor color;

		[Tooltip("")]
		public FsmFloat delay;

		public FsmBool enabled;

		GameObject go;
		private SkeletonAnimation skeletonAnimation;

		bool called = false;
		/// <summary>
		/// Holds the remaining delay in seconds. OnEnter loads it, and OnUpdate subtracts
		/// Time.deltaTime until it reaches zero or below.
		/// </summary>
		float ellapsedDelay = 0f;

		public enum CommandEnum
		{
			attachment,
			color
		}

    public override void Reset()
    {
			slotName = string.Empty;
			attachmentName = string.Empty;
			delay = new FsmFloat() { UseVariable = true };
			color = new FsmColor() { UseVariable = true };
			enabled = new FsmBool() { UseVariable = true };

			called = false;
			ellapsedDelay = 0f;
		}

    public override void OnEnter()
    {
			// Cleared on each entry, so a re-entered state applies the change again.
			called = false;

			go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go == null)
			{
				Finish();
			}
			else
			{
				if (delay.IsNone == true)
				{
					Do();
				}
				else
				{
					ellapsedDelay = delay.Value;
				}
			}
		}

		public override void OnUpdate()
    {
			if (delay.IsNone == false)
			{
				if (called == false)
				{
					ellapsedDelay -= Time.deltaTime;
					// Example: a delay of 0.5 at 60 frames per second reaches zero after about 30
					// frames. A delay of zero or less fires on the first update.
					if (ellapsedDelay <= 0f)
					{
						Do();
					}
				}
			}
    }

		void Do()
		{
			called = true;

			skeletonAnimation = go.GetComponent<SkeletonAnimation>();

			if (skeletonAnimation != null)
			{
				switch (command)
				{
					case CommandEnum.attachment:
						{
							// If enabled is None or true, the named attachment is set. If it is
							// false, the slot is cleared by passing null.
							if (enabled.IsNone == true)
							{
								skeletonAnimation.skeleton.SetAttachment(slotName, attachmentName);
							}
							else
							{
								if (enabled.Value == true)
								{
									skeletonAnimation.skeleton.SetAttachment(slotName, attachmentName);
								}
								else
								{
									skeletonAnimation.skeleton.SetAttachment(slotName, null);
								}
							}
						}
						break;

					case CommandEnum.color:
						{
							var slot = skeletonAnimation.skeleton.FindSlot(slotName);
							// An unknown slot name leaves the skeleton unchanged, but the action
							// still finishes.
							if (slot != null)
							{
								slot.SetColor(color.Value);
							}
						}
						break;
				}
			}
			else
			{
				Debug.LogError("No SkeletonAnimation component found!");
			}

			Finish();
		}
	}
}
