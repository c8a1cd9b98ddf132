// Stand-in for spine-unity (Spine.Unity): skeleton components that play their AnimationState over game time
// (Time.deltaTime * timeScale) in Update; nothing is drawn.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : UnityEngine.Object
	{
		[NonSerialized] SkeletonData m_data;

		/// <summary>The asset's skeleton data, made blank on first use and shared by every component using the asset.</summary>
		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (m_data == null) m_data = new SkeletonData { name = name };
			return m_data;
		}
	}

	/// <summary>Base of the skeleton components: skeleton data, skeleton and an AnimationState advanced in Update.</summary>
	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();
		public float timeScale = 1;
		/// <summary>Skin name used when the skeleton is built; a blank skeleton has no skins, so it is only kept.</summary>
		public string initialSkinName;

		[NonSerialized] Skeleton m_skeleton;
		[NonSerialized] AnimationState m_state;
		[NonSerialized] SkeletonDataAsset m_builtFrom;

		/// <summary>Builds the skeleton and state from skeletonDataAsset (a blank asset if none is set); overwrite rebuilds.</summary>
		public void Initialize(bool overwrite)
		{
			if (m_skeleton != null && !overwrite && ReferenceEquals(m_builtFrom, skeletonDataAsset)) return;
			if (ReferenceEquals(skeletonDataAsset, null)) skeletonDataAsset = new SkeletonDataAsset { name = name };
			m_builtFrom = skeletonDataAsset;
			SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
			m_skeleton = new Skeleton(data);
			m_state = new AnimationState(data);
		}

		public Skeleton skeleton { get { Initialize(false); return m_skeleton; } }
		public Skeleton Skeleton { get { return skeleton; } }
		public SkeletonData SkeletonData { get { return skeleton.Data; } }
		public AnimationState AnimationState { get { Initialize(false); return m_state; } }

		protected void Awake() { Initialize(false); }

		protected void Update()
		{
			if (m_state != null) m_state.Update(Time.deltaTime * timeScale);
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		public AnimationState state { get { return AnimationState; } }

		/// <summary>Name of the animation now on track 0, or null.</summary>
		public string AnimationName
		{
			get
			{
				TrackEntry e = AnimationState.GetCurrent(0);
				return e == null ? null : e.animation.name;
			}
		}
	}

	public class SkeletonGraphic : SkeletonRenderer
	{
		public Color color = Color.white;
	}

	/// <summary>Keeps its object on a bone of a skeleton (a blank skeleton has no bones, so it then stays put).</summary>
	public class BoneFollower : MonoBehaviour
	{
		public SkeletonRenderer SkeletonRenderer;
		public string boneName;
		public bool followBoneRotation = true;

		void LateUpdate()
		{
			if (SkeletonRenderer == null || string.IsNullOrEmpty(boneName)) return;
			Bone bone = SkeletonRenderer.skeleton.FindBone(boneName);
			if (bone != null)
				transform.position = SkeletonRenderer.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0));
		}
	}
}

namespace Spine.Unity.Modules
{
	// The game names this namespace in a using line but uses nothing from it; a namespace needs a type to exist.
	internal static class ModulesNamespace { }
}
