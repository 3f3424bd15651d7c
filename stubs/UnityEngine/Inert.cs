// Stand-in for the Unity engine (UnityEngine): inert placeholders for rendering, UI canvas and assets.
namespace UnityEngine {
	public class Canvas : Behaviour {
		public int sortingOrder { get; set; }
		public float scaleFactor { get; set; } = 1f;
	}

	public sealed class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1f;
		public bool blocksRaycasts { get; set; } = true;
	}

	public class Texture : Object {
		public int width { get; set; } = 1;
		public int height { get; set; } = 1;
	}
	public class Texture2D : Texture {
		Color32[] pixels;
		public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color32[width * height]; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
		public Color32[] GetPixels32() => (Color32[])pixels.Clone();
		public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
		/// <summary>
		/// ReadPixels and Apply do nothing here and EncodeToPNG gives an empty array, whereas Unity
		/// reads from the active render target, uploads pixels to the GPU and returns PNG-encoded
		/// bytes.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		public byte[] EncodeToPNG() => new byte[0];
	}
	public enum TextureFormat { ARGB32 = 5 }
	public class RenderTexture : Texture {
		public static RenderTexture active { get; set; }
	}
	public class TextAsset : Object {
		public string text { get; set; } = "";
	}
	public sealed class Sprite : Object {
		public Texture2D texture { get; set; }
	}
	public class Material : Object {
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
	}
}

namespace UnityEngine {
	public abstract class StateMachineBehaviour : Object {
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
	public struct DrivenRectTransformTracker {
		public void Clear() { }
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
	}
	[System.Flags]
	public enum DrivenTransformProperties { None = 0, AnchoredPosition = 6, AnchorMin = 1536, AnchorMax = 6144, SizeDelta = 393216 }
}
