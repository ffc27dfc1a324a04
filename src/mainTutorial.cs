/*
 * Walks the first-run main-screen tutorial through stages 0 to 4. Each stage shows a message
 * through mr.setInfo, passing this object and "nextStage" so the next stage can run once the
 * message is dismissed. expecting_stage makes a call run only when its stage is the one due next.
 * Until stage 4, the cat FSM, the background audio and the info and confirm panel images are
 * switched off, and buttons are highlighted by giving them their own overriding Canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class mainTutorial : MonoBehaviour
{
	public GameObject tutorial_panel;
	public GameObject focus_mask;
	public GameObject main_mask;
	public GameObject btn_edit;
	public GameObject btn_list;

	public GameObject arrow_1;
	public GameObject arrow_2;

	private int expecting_stage;
	private int current_stage;

	// Use this for initialization
	void Start ()
	{
		if (mr.is_main_tutorial_done == 0)
		{
			GetComponent<AudioSource>().Stop();

			expecting_stage = 0;
			current_stage = 0;
			
			runNextTutorial(0);
			
			// 教學的時候關閉 fsm
			mr.getFsm(mr.scene.lisping_cat, "FSM").enabled = false;
			mr.scene.scene_info.GetComponent<Image>().enabled = false;
			mr.scene.scene_confirm.GetComponent<Image>().enabled = false;
		}
		else
		{
			tutorial_panel.SetActive(false);
		}
	}

	public void nextStage()
	{
		current_stage++;
		runNextTutorial(current_stage);
	}

	public void runNextTutorial(int _stage)
	{
	

		// A stage that does not match expecting_stage is ignored, so a repeated or out-of-order
		// call does not run the same stage twice.
		if (expecting_stage != _stage)
		{
			return;
		}
		
		switch (_stage)
		{
			case 0:
			{
				tutorial_panel.SetActive(true);
				focus_mask.SetActive(true);
				StartCoroutine(wait(mr.ts("點擊大舌貓，大舌貓就會告訴你要吃什麼喔！")));

				break;
			}
			case 1:
			{
				focus_mask.SetActive(false);
				main_mask.SetActive(true);
				focusObject(btn_edit);
				arrow_1.SetActive(true);
				StartCoroutine(wait(mr.ts("大舌貓的食物清單可以從「添加」中編輯喔！還可以添加照片呢！")));
				break;
			}
			case 2:
			{
				main_mask.SetActive(true);
				stopFocusObject(btn_edit);	
				focusObject(btn_list);

				arrow_1.SetActive(false);
				arrow_2.SetActive(true);

				StartCoroutine(wait(mr.ts("加入最愛的食物可以點選「最愛」看到喔！")));
				break;
			}
			case 3:
			{
				stopFocusObject(btn_list);
				
				arrow_2.SetActive(false);

				StartCoroutine(wait(mr.ts("讓我們馬上開始與大舌貓互動吧！")));
				break;
			}
			case 4:
			{
				main_mask.SetActive(false);
				tutorial_panel.SetActive(false);
				GetComponent<AudioSource>().Play();

				mr.getFsm(mr.scene.lisping_cat, "FSM").enabled = true;
				mr.scene.scene_info.GetComponent<Image>().enabled = true;
				mr.scene.scene_confirm.GetComponent<Image>().enabled = true;

				mr.is_main_tutorial_done = 1;

				break;
			}
		}

		expecting_stage++;
	}

	public IEnumerator wait(string _msg)
	{
		// The short delay shows the message one tenth of a second after the stage's masks and
		// arrows are set.
		yield return new WaitForSeconds(0.1f);
		mr.setInfo(_msg, transform.gameObject, "nextStage",  se.instance.se_menu_show);

	}

	public void focusObject(GameObject _obj)
	{
		// A Canvas with overrideSorting lets the button draw above the tutorial mask;
		// stopFocusObject removes it to undo this.
		Canvas _canvas = _obj.AddComponent<Canvas>();
		_canvas.overrideSorting = true;
	}

	public void stopFocusObject(GameObject _obj)
	{
		Canvas _canvas_comp = _obj.GetComponent<Canvas>();
		Destroy(_canvas_comp);
	}

}
