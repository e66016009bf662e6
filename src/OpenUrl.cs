/*
 * Opens the url field through Application.OpenURL when Open is invoked.
 */
using UnityEngine;

public class OpenUrl : MonoBehaviour
{
	public string url;

	public void Open()
	{
		Application.OpenURL(url);
	}
}
