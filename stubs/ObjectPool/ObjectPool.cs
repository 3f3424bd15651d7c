// Stand-in for the ObjectPool package behind src/ObjectPoolExtensions.cs: a small working pool of reused copies.
using System.Collections.Generic;
using UnityEngine;

public sealed class ObjectPool : MonoBehaviour
{
	static ObjectPool _instance;

	Dictionary<Component, List<Component>> pooledObjects = new Dictionary<Component, List<Component>>();
	Dictionary<Component, Component> spawnedObjects = new Dictionary<Component, Component>();

	public static ObjectPool instance {
		get {
			if (_instance == null) {
				_instance = new GameObject("ObjectPool").AddComponent<ObjectPool>();
			}
			return _instance;
		}
	}

	public static void CreatePool<T>(T prefab) where T : Component
	{
		if (prefab != null && !instance.pooledObjects.ContainsKey(prefab)) {
			instance.pooledObjects.Add(prefab, new List<Component>());
		}
	}

	public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component
	{
		List<Component> list;
		if (!instance.pooledObjects.TryGetValue(prefab, out list)) {
			return Activate(Instantiate(prefab, position, rotation));
		}
		T obj = null;
		while (obj == null && list.Count > 0) {
			obj = (T)list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		}
		if (obj == null) {
			obj = Instantiate(prefab, position, rotation);
		} else {
			obj.transform.SetParent(null);
			obj.transform.position = position;
			obj.transform.rotation = rotation;
		}
		instance.spawnedObjects[obj] = prefab;
		return Activate(obj);
	}

	static T Activate<T>(T obj) where T : Component
	{
		obj.gameObject.SetActive(true);
		return obj;
	}

	public static void Recycle<T>(T obj) where T : Component
	{
		Component prefab;
		if (instance.spawnedObjects.TryGetValue(obj, out prefab)) {
			instance.spawnedObjects.Remove(obj);
			instance.pooledObjects[prefab].Add(obj);
			obj.transform.SetParent(instance.transform);
			obj.gameObject.SetActive(false);
		} else {
			Destroy(obj.gameObject);
		}
	}

	public static int Count<T>(T prefab) where T : Component
	{
		List<Component> list;
		return instance.pooledObjects.TryGetValue(prefab, out list) ? list.Count : 0;
	}
}
