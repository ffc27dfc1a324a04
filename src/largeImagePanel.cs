/*
 * Browses the add-food panel's photo sets full size, with page count, wrap-around next and
 * previous, and removal. OnEnable takes the same List reference and current index from
 * addFoodPanel, so removals here change that panel's collection directly. btnClosePanel writes the
 * index back and asks addFoodPanel to redraw. renewImageSize also runs on orientation changes to
 * keep the aspect ratio correct.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

using System;

public class largeImagePanel: MonoBehaviour
{
	public GameObject img_area;
	public GameObject img;
	public GameObject img_none;
	public List<mr.photoSet> photo_set_collection;
	public GameObject txt_count;

	// Index for images.
	private int idx;


	// Use this for initialization
	void Start()
	{
		orientationManager.AddOrientationChangeListener(renewImageSize);

	}

	void OnEnable()
	{
		photo_set_collection = mr.scene.add_food_panel.GetComponent<addFoodPanel>().photo_set_collection;
		idx = mr.scene.add_food_panel.GetComponent<addFoodPanel>().img_idx;
		
		renewView();
		renewImageSize();
	}

	public void btnNext()
	{
		if (photo_set_collection.Count == 0)
		{
			Instantiate(se.instance.se_btn_negative);
			return;
		}

		Instantiate(se.instance.se_menu_show);

		// Next wraps from the last photo back to index 0, and previous wraps from 0 to the last
		// photo.
		if (idx == photo_set_collection.Count - 1)
		{
			idx = 0;
		}
		else
		{
			idx++;	
		}

		renewView();
	}

	public void btnPrevious()
	{
		if (photo_set_collection.Count == 0)
		{
			Instantiate(se.instance.se_btn_negative);
			return;
		}

		Instantiate(se.instance.se_menu_show);

		if (idx == 0)
		{
			idx = photo_set_collection.Count - 1;
		}
		else
		{
			idx--;	
		}

		renewView();
	}

	public void btnCheckRemovePhoto()
	{
		if (photo_set_collection.Count == 0)
		{
			Instantiate(se.instance.se_menu_negative);
			return;
		}

		// The confirm dialog gets this object and the method name "removePhoto", which it can use
		// to call removePhoto once the user confirms.
		mr.setConfirm("確定要移除這張相片嗎？", transform.gameObject, "removePhoto",  se.instance.se_menu_show);
	}

	public void removePhoto()
	{
		Instantiate(se.instance.se_lock_fail);

		mr.photoSet _photo_set = photo_set_collection[idx];

		// Only photos that are already stored have a database row to delete, so new photos skip
		// this block and are just dropped from the list.
		if (!_photo_set.is_new)
		{
			int photo_id = _photo_set.photo_id;

			mr.MRPhoto _photo = dataService.db
									.Table<mr.MRPhoto>()
									.Where(x => x.id == photo_id).FirstOrDefault();

			if (_photo != null) 
			{
				dataService.db.Delete(_photo);
			}
			else
			{
				Debug.LogError("Missing photo of deletion!");
			}
		}
		
		photo_set_collection.RemoveAt(idx);

		// The index moves back only when it now points past the end; for example, with 3 photos
		// and idx 2, removal leaves 2 and idx becomes 1. Removing the last photo leaves idx at 0
		// and an empty view.
		if (idx > photo_set_collection.Count - 1 && idx != 0)
		{
			idx--;
		}

		renewView();
	}

	public void btnClosePanel()
	{ 
		mr.scene.add_food_panel.GetComponent<addFoodPanel>().img_idx = idx;
		mr.scene.add_food_panel.GetComponent<addFoodPanel>().renewView();
		transform.gameObject.SetActive(false);
	}

	void renewView()
	{
		renewSprite();
		renewPage();

		renewImageSize();
	}

	void renewSprite()
	{
		if (photo_set_collection.Count > 0)
		{
			img_area.SetActive(true);
			img_none.SetActive(false);
			img.GetComponent<Image>().sprite = photo_set_collection[idx].sprite;		
		}
		else
		{
			img_area.SetActive(false);
			img_none.SetActive(true);
		}
	}

	void renewPage()
	{
		if (photo_set_collection.Count == 0)
			txt_count.GetComponent<Text>().text = "- / -";
		else
			txt_count.GetComponent<Text>().text = (idx + 1) + " / " + photo_set_collection.Count;
	}

	void renewImageSize()
	{
		if (photo_set_collection == null || photo_set_collection.Count == 0)
			return;

		// The float cast avoids integer division; for example, a 1600 by 1200 texture gives 1.333.
		img.GetComponent<AspectRatioFitter>().aspectRatio = (float) photo_set_collection[idx].texture.width / photo_set_collection[idx].texture.height;
	}
}
