/*
 * Shows favourite (is_treasure) foods, newest first, in pages of five rows, with a "load more"
 * button that always sits after the last row. Opening the panel resets paging to the first page,
 * hides the cat panel until the list closes, and rebuilds the list. getNextSet queries one page at
 * the current offset, adds a row for each food, and moves the page index on. The button is moved
 * onto the canvas around each rebuild or append and then put back into the container, so it is
 * never destroyed and always ends up as the last child.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System;

public class foodDisplayList : MonoBehaviour
{
	public GameObject food_bar;
	public GameObject bar_container;
	public GameObject scroll_bar;
	public GameObject btn_get_more;
	public GameObject canvas;

	private int per_count = 5;
	private int current_idx;
	private int total_count;

	
	// Use this for initialization
	void OnEnable()
	{
		Instantiate(se.instance.se_menu_show);

		current_idx = 0;
		total_count = dataService.db.Table<mr.MRFood>().Count();
		
		// OnDisable shows this panel again; its null check also catches a destroyed scene object,
		// because Unity's == treats a destroyed object as null.
		mr.scene.lisping_cat_panel.SetActive(false);
		updatePanel();
	}

	void OnDisable()
	{
		if (mr.scene.lisping_cat_panel != null)
		{
			mr.scene.lisping_cat_panel.SetActive(true);
		}
	}

	public void updatePanel()
	{
		// The button is moved out of the container first so the destroy loop below does not take
		// it with the old rows.
		btn_get_more.transform.SetParent(canvas.transform);

		foreach (Transform _tran in bar_container.transform) 
		{
			Destroy(_tran.gameObject);
		}

		btn_get_more.transform.SetParent(bar_container.transform);

		getNextSet();
		// The scrollbar value is set one frame later so layout can first update for the rebuilt
		// rows.
		StartCoroutine(resetScrollbar());
	}

	IEnumerator resetScrollbar()
	{
		yield return null;
		scroll_bar.GetComponent<Scrollbar>().value = 1;
	}

	public void btnGetMore()
	{
		getNextSet();
	}

	void getNextSet()
	{
		btn_get_more.transform.SetParent(canvas.transform);

		// The offset is page size times page index; for example, with current_idx 2 this skips 10
		// rows and takes rows 11 to 15.
		List<mr.MRFood> _set = dataService.db
								.Table<mr.MRFood>()
								.Where(x => x.is_treasure)
								.OrderByDescending(x => x.created_time)
								.Skip(per_count * current_idx)
								.Take(per_count).ToList();

		// An empty page on index 0 means there are no favourites at all; on a later index it means
		// every favourite is already listed.
		if (_set.Count == 0)
		{
			if (current_idx == 0)
			{
				btn_get_more.transform.GetChild(0).GetComponent<Text>().text = mr.ts("沒有最愛的食物。");
			}
			else
			{
				btn_get_more.transform.GetChild(0).GetComponent<Text>().text = mr.ts("所有的食物都列出了");
			}

			btn_get_more.transform.SetParent(bar_container.transform);
			return;
		}	
		
		btn_get_more.transform.GetChild(0).GetComponent<Text>().text = mr.ts("載入更多...");

		Debug.Log("Taking from " + per_count * current_idx + " to " + per_count * (current_idx + 1));
		Debug.Log("Result count = " + _set.Count);

		for (int i = 0; i < _set.Count; i++) 
		{
			GameObject _record = Instantiate(food_bar);

			_record.transform.SetParent(bar_container.transform);
			_record.transform.localScale = new Vector3(1, 1, 1);
			_record.GetComponent<foodDisplayRecord>().initializeData(_set[i]);
		}

		// The index only advances when rows were added, so pressing the button after the end
		// queries the same offset again.
		current_idx++;

		btn_get_more.transform.SetParent(bar_container.transform);
	}
}
