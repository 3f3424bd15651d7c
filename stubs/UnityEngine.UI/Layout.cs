// Stand-in for the Unity engine (UnityEngine.UI): layout controller interfaces (layout is not computed).
namespace UnityEngine.UI {
	public interface ILayoutController {
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutSelfController : ILayoutController {
	}
}
