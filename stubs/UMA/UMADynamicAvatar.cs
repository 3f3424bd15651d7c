// Stand-in for the UMA avatar renderer (UMA): the avatar component and the generator, which builds a dirty avatar at once.
using UnityEngine;

namespace UMA
{
	public class UMAGeneratorBase : MonoBehaviour
	{
		public void addDirtyData(UMAData umaData)
		{
			umaData.Build();
		}
	}

	public class UMADynamicAvatar : MonoBehaviour
	{
		public UMAData umaData;
		public UMAGeneratorBase umaGenerator;

		public void Initialize()
		{
			if (umaData == null) {
				umaData = GetComponent<UMAData>();
				if (umaData == null)
					umaData = gameObject.AddComponent<UMAData>();
			}
			umaData.umaGenerator = umaGenerator;
		}

		public void UpdateNewRace()
		{
			umaData.Dirty();
		}

		public void UpdateSameRace()
		{
			umaData.Dirty();
		}
	}
}
