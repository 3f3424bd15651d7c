using UnityEngine;

/// <summary>
/// Scenery of one campaign stage: the floor, the four terrain textures and the prefabs that
/// replace the tree, rock and decoration markers of a map.
/// </summary>
public class StageItems : MonoBehaviour
{
	public Transform floor;

	public Texture2D baseTexture;
	public Texture2D patchTexture;
	public Texture2D pathTexture;
	public Texture2D heightTexture;

	public Transform[] trees;
	public Transform[] rocks;
	public Transform[] decos;
}
