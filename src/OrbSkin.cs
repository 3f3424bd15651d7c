/*
 * Serializable set of one prefab and two sprites, assignable in the inspector.
 */
using System;
using UnityEngine;

//=========================================================================

[Serializable]
public class OrbSkin
{
	public Transform prefab;
	public Sprite sprite, sprite2;
}
