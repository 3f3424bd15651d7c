// Stand-in for the UMA avatar renderer (UMA): the avatar's data; a build gives it a bare "Root" skeleton and an Animator, no mesh.
using System;
using UnityEngine;

namespace UMA
{
	public class UMAData : MonoBehaviour
	{
		public UMARecipe umaRecipe = new UMARecipe();
		public UMAGeneratorBase umaGenerator;
		public GameObject umaRoot;
		public Animator animator;

		public event Action<UMAData> OnCharacterCreated;

		public class UMARecipe
		{
			public RaceData raceData;
			public SlotData[] slotDataList = new SlotData[0];

			public void SetRace(RaceData raceData)
			{
				this.raceData = raceData;
			}
		}

		public void Dirty()
		{
			if (umaGenerator != null)
				umaGenerator.addDirtyData(this);
			else
				Build();
		}

		// What the generator does for a dirty avatar; the first build raises OnCharacterCreated.
		internal void Build()
		{
			if (umaRoot != null)
				return;
			umaRoot = new GameObject("Root");
			umaRoot.transform.SetParent(transform, false);
			animator = GetComponent<Animator>();
			if (animator == null)
				animator = gameObject.AddComponent<Animator>();
			if (OnCharacterCreated != null)
				OnCharacterCreated(this);
		}

		// Bones are plain objects under the root, made when first asked for; null before the first build.
		public GameObject GetBoneGameObject(string boneName)
		{
			if (umaRoot == null)
				return null;
			Transform bone = FindBone(umaRoot.transform, boneName);
			if (bone == null) {
				bone = new GameObject(boneName).transform;
				bone.SetParent(umaRoot.transform, false);
			}
			return bone.gameObject;
		}

		static Transform FindBone(Transform t, string boneName)
		{
			if (t.name == boneName)
				return t;
			for (int i = 0; i < t.childCount; i++) {
				Transform found = FindBone(t.GetChild(i), boneName);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
