// Stand-in for the UMA avatar renderer (UMA): races, slots and overlays of a recipe, kept as names and colours, and the libraries that hand them out.
using System.Collections.Generic;
using UnityEngine;

namespace UMA
{
	public class RaceData
	{
		public string raceName;
	}

	public class OverlayData
	{
		public string overlayName;
		public Color color;
	}

	public class SlotData
	{
		public string slotName;
		public List<OverlayData> overlayList = new List<OverlayData>();

		public void AddOverlay(OverlayData overlayData)
		{
			overlayList.Add(overlayData);
		}
	}

	public class SlotLibrary : MonoBehaviour
	{
		public SlotData InstantiateSlot(string name)
		{
			return new SlotData { slotName = name };
		}
	}

	public class OverlayLibrary : MonoBehaviour
	{
		public OverlayData InstantiateOverlay(string name, Color color)
		{
			return new OverlayData { overlayName = name, color = color };
		}
	}

	public class RaceLibrary : MonoBehaviour
	{
		public RaceData GetRace(string raceName)
		{
			return new RaceData { raceName = raceName };
		}
	}
}
