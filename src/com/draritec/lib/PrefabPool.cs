/*
 * Keeps reusable instances of prefabs loaded from Resources, keyed by path, and loads each prefab
 * only once. Each pool list is split at firstFree: entries below that index are handed out, and
 * entries from it onward are inactive and parked under one holder object that persists across
 * scenes. Get reuses the first parked entry or instantiates a new one. Return moves an item to the
 * end of the list and lowers the handed-out count. Create instantiates without pooling, and Report
 * logs usage per prefab.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.draritec.lib {

	public static class PrefabPool {

		static GameObject poolHolder;
		static Dictionary<string,GameObject> prefabs;
		static Dictionary<string,GameObject> unpooledPrefabs;
		/// <summary>
		/// Order matters: in-use items come first and parked items after, so index firstFree is
		/// always the next one to reuse.
		/// </summary>
		static Dictionary<string,List<GameObject>> pools;
		/// <summary>
		/// Number of items handed out for each prefab, which is also the index of the first parked
		/// item.
		/// </summary>
		static Dictionary<string,int> firstFree;
		static bool initialised = false;

		public static void Init() {
			if (initialised) return;

			initialised = true;

			poolHolder = new GameObject("PrefabPool");
			// Parked instances are children of this object, so they survive scene loads.
			Object.DontDestroyOnLoad(poolHolder);

			prefabs = new Dictionary<string,GameObject>();
			unpooledPrefabs = new Dictionary<string,GameObject>();
			pools = new Dictionary<string,List<GameObject>>();
			firstFree = new Dictionary<string,int>();
		}

		// These are not pooled - only instantiated
		// such as dialogues, popups and toasts
		// where there probably won't be more than once.
		public static GameObject Create(string prefab,GameObject holder) {
			if (!initialised) Init();

			if (prefab == null) {
				DevPanel.Log("PrefabPool: Cannot create null prefab");
				return null;
			}

			if (holder == null) {
				DevPanel.Log("PrefabPool: Null holder");
				return null;
			}

			// Only the loaded prefab is cached here; every call makes a new instance that the
			// caller owns and this class never tracks.
			if (!unpooledPrefabs.ContainsKey(prefab)) {
				if (!Build.ResourceExists(prefab)) {
					DevPanel.Log("PrefabPool: Prefab not found in Resources: "+prefab);
					return null;
				}
				unpooledPrefabs[prefab] = Resources.Load(prefab) as GameObject;
			}

			GameObject newOne = Object.Instantiate(unpooledPrefabs[prefab]);
			newOne.transform.SetParent(holder.transform,false);

			return newOne;
		}

		public static GameObject Get(string prefab,GameObject holder) {
			if (!initialised) Init();

			if (prefab == null) {
				DevPanel.Log("PrefabPool: Cannot get null prefab");
				return null;
			}

			if (holder == null) {
				DevPanel.Log("PrefabPool: Null holder");
				return null;
			}

			if (!prefabs.ContainsKey(prefab)) {
				if (!Build.ResourceExists(prefab)) {
					DevPanel.Log("PrefabPool: Prefab not found in Resources: "+prefab);
					return null;
				}
				prefabs[prefab] = Resources.Load(prefab) as GameObject;
				pools[prefab] = new List<GameObject>();
				firstFree[prefab] = 0;
			}

			GameObject item = null;
			int free = firstFree[prefab];
			List<GameObject> actualPool = pools[prefab];
			// Clamps a count that has run past the list, so the indexing below stays in range.
			if (free > actualPool.Count) {
				DevPanel.Log("PrefabPool: Inconsistent pool for "+prefab);
				free = actualPool.Count;
			}
			// When nothing is parked, the new instance is appended at exactly index free. For
			// example, with Count 3 and free 3 it lands at index 3, so the next line picks it.
			if (free == actualPool.Count) {
				item = Object.Instantiate(prefabs[prefab]);
				actualPool.Add(item);
			}
			item = actualPool[free];
			item.transform.SetParent(holder.transform,false);
			if (!item.activeSelf) item.SetActive(true);
			firstFree[prefab] = free + 1;

			return item;
		}

		public static void Return(string prefab,GameObject item) {
			if (!initialised) Init();

			if (prefab == null) {
				DevPanel.Log("PrefabPool: Cannot return null prefab");
				return;
			}

			if (item == null) {
				DevPanel.Log("PrefabPool: Cannot return "+prefab+": Item is null");
				return;
			}

			if (!prefabs.ContainsKey(prefab)) {
				DevPanel.Log("PrefabPool: Cannot return "+prefab+": Pool not found");
				return;
			}

			List<GameObject> actualPool = pools[prefab];

			if (!actualPool.Contains(item)) {
				DevPanel.Log("PrefabPool: Cannot return "+prefab+": Item '"+item.name+"' not found in pool");
				return;
			}

			int pos = actualPool.IndexOf(item);
			// Positions at or past firstFree are already parked, so returning one twice is
			// refused.
			if (pos >= firstFree[prefab]) {
				DevPanel.Log("PrefabPool: Cannot return "+prefab+": Item '"+item.name+"' is already returned");
				return;
			}

			item.SetActive(false);
			item.transform.SetParent(poolHolder.transform,false);
			// Moving the item to the end keeps in-use items contiguous. For example, [A,B,C,D]
			// with firstFree 3: returning A gives [B,C,D,A] with firstFree 2, so D becomes the
			// next free item.
			actualPool.Remove(item);
			firstFree[prefab]--;
			actualPool.Add(item);
		}

		public static void ReturnAll() {
			foreach (string prefab in prefabs.Keys) {
				ReturnAll(prefab);
			}
		}

		public static void ReturnAll(string prefab) {
			if (!prefabs.ContainsKey(prefab)) {
				DevPanel.Log("PrefabPool: Cannot return all "+prefab+": Pool not found");
				return;
			}

			while (firstFree[prefab] > 0) {
				// A destroyed object compares equal to null in Unity. It sits in the in-use
				// region, so dropping it and lowering the count keeps the split consistent.
				if (pools[prefab][0] == null) {
					DevPanel.Log("PrefabPool: Null item found in pool ("+prefab+"). Return items, don't destroy them.");
					pools[prefab].RemoveAt(0);
					firstFree[prefab]--;
					continue;
				}
				// Return moves index 0 to the end and lowers the count, so the loop advances.
				Return(prefab,pools[prefab][0]);
			}
		}

		public static bool IsPooledItem(GameObject item) {
			foreach (string prefab in pools.Keys) {
				foreach (GameObject poolItem in pools[prefab]) {
					if (item == poolItem) return true;
				}
			}
			return false;
		}

		public static void Report() {
			List<string> prefabList = new List<string>();
			prefabList.AddRange(prefabs.Keys);
			// Largest pools are listed first.
			prefabList.Sort(PrefabPoolSortHelper);

			// The name column is at least 10 wide, plus one space of padding.
			int maxl = 10;
			foreach (string prefab in prefabList) {
				maxl = Mathf.Max(maxl,prefab.Length);
			}
			maxl++;

			bool hasLeaks = false;

			DevPanel.Log(string.Format("{0,-"+maxl+"} | {1,-4} | {2,-4} | {3,-5}","PrefabPool","Used","Size","Leaks"));
			foreach (string prefab in prefabList) {
				int leaks = 0;
				foreach (GameObject item in pools[prefab]) {
					// Entries destroyed instead of returned show up as null here.
					if (item == null) leaks++;
				}
				if (leaks > 0) hasLeaks = true;
				DevPanel.Log(string.Format("{0,-"+maxl+"} | {1,-4} | {2,-4} | {3,-4}",prefab,firstFree[prefab],pools[prefab].Count,leaks > 0 ? leaks.ToString() : string.Empty));
			}

			if (hasLeaks) DevPanel.Log("Fix leaks by returning items instead of destroying them");
		}

		static int PrefabPoolSortHelper(string a,string b) {
			return pools[b].Count.CompareTo(pools[a].Count);
		}

	}

}
