/*
 * Applies one-shot settings to a SkeletonUtilityBone on the target object when the state is
 * entered, then finishes. Each FsmBool or FsmFloat left as None keeps the component's current
 * value, and only assigned ones are copied over. mode is written only when setMode is assigned and
 * true.
 */
using HutongGames.PlayMaker;
using Spine.Unity;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Spine"), Tooltip("")]
	[RequireComponent(typeof(SkeletonUtilityBone))]
	public class SpineSkeletonBoneAction : FsmStateAction
	{
		[RequiredField, CheckForComponent(typeof(SkeletonUtilityBone)), Tooltip("")]
		public FsmOwnerDefault gameObject;

		public FsmBool setMode;

		public SkeletonUtilityBone.Mode mode;

		public FsmBool position;

		public FsmBool zPosition;

		public FsmBool rotation;

		public FsmBool scale;

		public FsmBool flip;

		public FsmFloat overrideAlpha;

		public FsmBool flipX;

		GameObject go;
		private SkeletonUtilityBone skeletonUtilityBone;

		public override void Reset()
		{
			// Every option starts as None, so a freshly reset action changes nothing on the bone.
			setMode = new FsmBool() { UseVariable = true };

			position = new FsmBool() { UseVariable = true };
			zPosition = new FsmBool() { UseVariable = true };
			rotation = new FsmBool() { UseVariable = true };
			scale = new FsmBool() { UseVariable = true };
			flip = new FsmBool() { UseVariable = true };

			overrideAlpha = new FsmFloat() { UseVariable = true };

			flipX = new FsmBool() { UseVariable = true };
		}

		public override void OnEnter()
		{
			go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go != null)
			{
				skeletonUtilityBone = go.GetComponent<SkeletonUtilityBone>();

				// mode is a plain enum with no None state, so setMode is the switch that decides
				// whether it is applied.
				if (!setMode.IsNone && setMode.Value == true)
				{
					skeletonUtilityBone.mode = mode;
				}

				if (!position.IsNone)
				{
					skeletonUtilityBone.position = position.Value;
				}
				if (!zPosition.IsNone)
				{
					skeletonUtilityBone.zPosition = zPosition.Value;
				}
				if (!rotation.IsNone)
				{
					skeletonUtilityBone.rotation = rotation.Value;
				}
				if (!scale.IsNone)
				{
					skeletonUtilityBone.scale = scale.Value;
				}

				if (!overrideAlpha.IsNone)
				{
					skeletonUtilityBone.overrideAlpha = overrideAlpha.Value;
				}
			}

			// Finish runs even when no target object is found, so the action never stays active.
			Finish();
		}
	}
}
