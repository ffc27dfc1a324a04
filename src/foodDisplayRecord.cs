/*
 * Fills one favourite-list row with a food's name, description and main photo, and opens that food
 * in the focus image panel when the row is selected. When the food has no photos, a placeholder
 * image is shown instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;


public class foodDisplayRecord : MonoBehaviour
{
	[Header("Base information")]
	public GameObject txt_food_name;
	public GameObject txt_food_des;


	[Header("Photo Settings")]
	public GameObject img_main;
	public GameObject img_no_img;
	private int img_size = 90;

	private mr.MRFood food_entity;
	private List<mr.MRPhoto> photo_collection = new List<mr.MRPhoto>();

	// Use this for initialization
	public void initializeData(mr.MRFood _food)
	{
		food_entity = _food;

		txt_food_name.GetComponent<Text>().text = food_entity.food_name;
		txt_food_des.GetComponent<Text>().text = food_entity.food_description;

		photo_collection = mr.getFoodPhotos(food_entity.id);

		if (photo_collection.Count == 0)
		{
			img_no_img.SetActive(true);
			img_main.SetActive(false);
		}
		else
		{
			img_no_img.SetActive(false);
			img_main.SetActive(true);

			// If no photo is flagged as main, the first photo is used and also saved as main
			// through mr.setMainPhoto.
			mr.MRPhoto photo = photo_collection.Where(x => x.is_main).FirstOrDefault();

			if (photo == null)
			{
				photo = photo_collection[0];
				mr.setMainPhoto(photo_collection[0]);
			}

			img_main.GetComponent<Image>().overrideSprite = mr.getPhotoSprite(photo);

			Texture _img = mr.getPhotoTexture(photo);
			// The image is sized from the fixed img_size of 90 and the texture's own width and
			// height.
			img_main.GetComponent<RectTransform>().sizeDelta = new Vector2(mr.getImageWidth(img_size, _img.width, _img.height), mr.getImageHeight(img_size, _img.width, _img.height));
		}
	}

	public void showDetail()
	{
		mr.scene.focus_img_panel.SetActive(true);
		mr.scene.focus_img_panel.GetComponent<focusImagePanel>().initializeData(food_entity, false);
	}
}
