/*
 * Shows a message, and when it is hidden it can call a named method on a target object through
 * SendMessage.
 */
using UnityEngine;
using UnityEngine.UI;



public class infoPanel : MonoBehaviour
{
	public GameObject txt_msg;

	private GameObject target;
	private string next_method;

	// Use this for initialization
	public void setInfoContent(string _content)
	{
		txt_msg.GetComponent<Text>().text = _content;
	}

	public void setInfoContent(string _content, GameObject _target_object, string _next_method)
	{
		target = _target_object;
		next_method = _next_method;
		txt_msg.GetComponent<Text>().text = _content;
	}

	public void hideInfo()
	{
		Debug.Log("target = " + target + " Method = " + next_method);
		// The target and method are cleared after the call, so one setup fires the callback only
		// once.
		if (target != null && !string.IsNullOrEmpty(next_method))
		{
			target.SendMessage(next_method);
			target = null;
			next_method = null;
		}

		transform.gameObject.SetActive(false);
	}
}
