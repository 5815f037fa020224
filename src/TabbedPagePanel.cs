/*
 * In Awake, treats each direct child as a page. It hides the page, records it by name and builds a
 * tab under the tabs object: a container with a Button whose target graphic is a Text label
 * showing the page name. Clicking a tab only logs that name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabbedPagePanel: MonoBehaviour {

	[SerializeField] private GameObject tabs;
	private readonly Dictionary<object, GameObject> pages = new Dictionary<object, GameObject>();

	public void Awake() {
		for (int i = 0; i < transform.childCount; i++) {

			var page = transform.GetChild(i).gameObject; 
			page.SetActive(false);
			// Dictionary.Add throws ArgumentException if two child pages share a name.
			pages.Add(page.name, page);

			var container = new GameObject(page.name, typeof(RectTransform)) {
				transform = {
					parent = tabs.transform
				}
			};
			container.AddComponent<CanvasRenderer>();

			var panel = new GameObject(page.name, typeof(RectTransform)) {
				transform = {
					parent = container.transform
				}
			};

			panel.AddComponent<CanvasRenderer>();
			var label = panel.AddComponent<Text>();
			label.text = page.name;


			var btn = container.AddComponent<Button>();
			btn.targetGraphic = label;

			btn.onClick.AddListener(() => {
				Debug.Log($"######### {page.name}");
			});
		}

	}

	public void Start() {
	}

	public void Update() {
	}
}
