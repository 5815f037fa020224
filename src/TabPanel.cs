/*
 * Declares a tab map keyed by object. Awake loops over the child count, and Start and Update have
 * empty bodies.
 */
using System.Collections.Generic;
using UnityEngine;

public class TabPanel: MonoBehaviour {

	private readonly Dictionary<object, GameObject> tabs = new Dictionary<object, GameObject>();

	public void Awake() {
		for (int i = 0; i < transform.childCount; i++) {
		}
	}

	public void Start() {
	}

	public void Update() {
	}
}
