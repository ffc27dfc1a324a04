/*
 * Lists every food, newest first and without paging, as editable rows, and opens the add-food
 * panel for a new food. On first use, while is_tutorial_done is 0, a two-stage tutorial runs over
 * a dark overlay. Stage one raises the add button and its hint above the overlay, stage two raises
 * the first row and hangs the edit hint from it, and endTutorial puts everything back. Editing and
 * adding both stay blocked until the tutorial flag is 1.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System;

public class foodEditList : MonoBehaviour
{
	public GameObject food_bar;
	public GameObject bar_container;
	public GameObject scroll_bar;


	[Header("Tutorial")]
	public GameObject dark_panel;
	public GameObject btn_add;
	public GameObject hint_add;
	public GameObject hint_edit;
	public GameObject stage_1;
	public GameObject stage_2;

	[Header("Index values")]
	private int per_count = 10;
	private int current_idx;
	private int total_count;

	private GameObject first_bar;
	private List<mr.MRFood> food_list = new List<mr.MRFood>();

	// Use this for initialization
	void OnEnable()
	{
		Instantiate(se.instance.se_menu_show);

		current_idx = 0;
		total_count = dataService.db.Table<mr.MRFood>().Count();
		
		mr.scene.lisping_cat_panel.SetActive(false);
		updatePanel();

		dark_panel.SetActive(false);

		if (mr.is_tutorial_done == 0)
		{
			StartCoroutine(initializeTutorial());
		}
		else
		{
			// endTutorial also runs when the tutorial is already done, so the add button and hints
			// always start in their normal state.
			endTutorial();
		}
	}

	void OnDisable()
	{
		if (mr.scene.lisping_cat_panel != null)
		{
			mr.scene.lisping_cat_panel.SetActive(true);
		}
	}
	
	public IEnumerator resetScrollBar()
	{
		yield return null;
		scroll_bar.GetComponent<Scrollbar>().value = 1;
	}

	IEnumerator initializeTutorial()
	{
		// Destroy only takes effect at the end of a frame, so after this wait GetChild(0) below
		// returns a freshly built row rather than an old one.
		yield return new WaitForSeconds(1.0f);
		
		dark_panel.SetActive(true);
		
		stage_1.SetActive(true);
		stage_2.SetActive(false);
		hint_add.SetActive(true);

		// 添加按鈕 需要開放使用添加食物
		hint_add.GetComponent<Canvas>().overrideSorting = true;
		hint_add.GetComponent<Canvas>().sortingOrder = 3;
		btn_add.SetActive(true);
		btn_add.GetComponent<Canvas>().overrideSorting = true;
		btn_add.GetComponent<Canvas>().sortingOrder = 3;
		
		// Disabling the raycaster leaves the add button visible but makes it ignore clicks during
		// the tutorial.
		btn_add.GetComponent<GraphicRaycaster>().enabled = false;

		// The first child is the newest food, because updatePanel orders rows by created_time
		// descending.
		first_bar = bar_container.transform.GetChild(0).gameObject;

		if (first_bar != null)
		{
			first_bar.GetComponent<Canvas>().overrideSorting = false;
			first_bar.GetComponent<GraphicRaycaster>().enabled = false;
		}

		hint_edit.SetActive(false);
		hint_edit.GetComponent<Canvas>().overrideSorting = false;
	}

	public void btnTutorialEdit()
	{
		Instantiate(se.instance.se_menu_show);
		stage_1.SetActive(false);
		stage_2.SetActive(true);

		hint_add.SetActive(false);
		hint_add.GetComponent<Canvas>().overrideSorting = false;
		
		btn_add.GetComponent<Canvas>().overrideSorting = false;

		if (first_bar != null)
		{
			first_bar.GetComponent<Canvas>().overrideSorting = true;
			first_bar.GetComponent<Canvas>().sortingOrder = 3;
			
			hint_edit.SetActive(true);
			hint_edit.transform.SetParent(first_bar.transform);
			// The edit hint is parented to the first row and placed 100 units below the row's
			// pivot, so it follows that row.
			hint_edit.GetComponent<RectTransform>().localPosition = new Vector3(0, -100, 0);
			hint_edit.GetComponent<Canvas>().overrideSorting = true;
			hint_edit.GetComponent<Canvas>().sortingOrder = 3;
		}

	}

	public void btnTutorialEnd()
	{
		endTutorial();
	}

	void endTutorial()
	{
		
		mr.is_tutorial_done = 1;

		dark_panel.SetActive(false);

		stage_1.SetActive(false);
		stage_2.SetActive(false);
		hint_add.SetActive(false);

		hint_edit.SetActive(false);
		// The hint is moved back under dark_panel so it is not destroyed with the row the next
		// time updatePanel clears the container.
		hint_edit.transform.SetParent(dark_panel.transform);
		
		btn_add.SetActive(true);
		btn_add.GetComponent<Canvas>().overrideSorting = false;
		btn_add.GetComponent<GraphicRaycaster>().enabled = true;

		if (first_bar != null)
		{
			first_bar.SetActive(true);
			first_bar.GetComponent<Canvas>().overrideSorting = false;
			first_bar.GetComponent<GraphicRaycaster>().enabled = true;
		}
		
	}
	
	public void updatePanel()
	{
		// Destory all children first.
		foreach (Transform _tran in bar_container.transform) 
		{
			Destroy(_tran.gameObject);
		}
 		
		
		food_list = dataService.db
								.Table<mr.MRFood>()
								.OrderByDescending(x => x.created_time)
								.ToList();
		
		for (int i = 0; i < food_list.Count; i++) 
		{
			GameObject _record = Instantiate(food_bar);

			_record.transform.SetParent(bar_container.transform);
			_record.transform.localScale = new Vector3(1, 1, 1);
			_record.GetComponent<foodEditRecord>().initializeData(food_list[i]);
		}

		StartCoroutine(resetScrollBar());
	}

	public void showAddFood()
	{
		// Showing the add panel is ignored while the tutorial is still running.
		if (mr.is_tutorial_done == 1)
		{
			mr.scene.add_food_panel.SetActive(true);
			mr.scene.add_food_panel.GetComponent<addFoodPanel>().initializeData();
		}

	}

}
