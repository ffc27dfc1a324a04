/*
 * Shows one food's name and, when present, its description in an edit-list row, and opens the
 * add-food panel with that food once the tutorial is done.
 */
using UnityEngine;
using UnityEngine.UI;


public class foodEditRecord : MonoBehaviour
{
	public GameObject txt_food_name;
	public GameObject txt_food_des;
  public GameObject des_panel;

	private mr.MRFood food_entity;

	// Use this for initialization
	public void initializeData(mr.MRFood _food)
	{
		food_entity = _food;

		txt_food_name.GetComponent<Text>().text = food_entity.food_name;

		// A null or empty description hides the whole description panel instead of showing a blank
		// area.
		if (string.IsNullOrEmpty(food_entity.food_description))
		{
			des_panel.SetActive(false);
		}
		else
		{
			des_panel.SetActive(true);
			txt_food_des.GetComponent<Text>().text = food_entity.food_description;
		}
	}

	public void showEdit()
	{
		if (mr.is_tutorial_done == 1)
		{
			mr.scene.add_food_panel.SetActive(true);
			mr.scene.add_food_panel.GetComponent<addFoodPanel>().initializeData(food_entity);
		}
	}
}
