/*
 * On Awake, sets the active state of targetObjs to show, or of this GameObject when no targets are
 * listed, but only when the platform match equals when. Otherwise nothing changes. For example,
 * platform MOBILE with when false and show false hides the objects on desktop and leaves them
 * alone on phones.
 */
using UnityEngine;

public class PlatformSpecificToggle : MonoBehaviour
{
	public enum Platform
	{
		PC,
		PC_STANDALONE,
		CONSOLE,
		MOBILE,
		WEB,
		IOS
	};

	[Tooltip("Show or hide?")]
	public bool show = true;
	[Tooltip("Active when we are the target platform, or not?")]
	public bool when = true;
	public Platform platform;
	[Tooltip("null = this. Used because we can't enable ourselves")]
	public GameObject[] targetObjs;

	private void Awake()
	{
		if (when && currentPlatformMatchesTarget())
		{
			if (targetObjs == null || targetObjs.Length == 0)
			{
				gameObject.SetActive(show);
			}
			else
			{
				foreach (var targetObj in targetObjs)
				{
					targetObj.SetActive(show);
				}
			}
		}
		else if (!when && !currentPlatformMatchesTarget())
		{
			if (targetObjs == null || targetObjs.Length == 0)
			{
				gameObject.SetActive(show);
			}
			else
			{
				foreach (var targetObj in targetObjs)
				{
					targetObj.SetActive(show);
				}
			}
		}
	}

	private bool currentPlatformMatchesTarget()
	{
		switch (platform)
		{
			case Platform.PC:
				// PC counts every platform that is neither console nor mobile, so WebGL builds
				// match; PC_STANDALONE excludes WebGL.
				return !Application.isConsolePlatform && !Application.isMobilePlatform;
			case Platform.PC_STANDALONE:
				return !Application.isConsolePlatform && !Application.isMobilePlatform && Application.platform != RuntimePlatform.WebGLPlayer;
			case Platform.CONSOLE:
				return Application.isConsolePlatform;
			case Platform.MOBILE:
				return Application.isMobilePlatform;
			case Platform.WEB:
				return Application.platform == RuntimePlatform.WebGLPlayer;
			case Platform.IOS:
				// IOS never matches.
				return false;
		}

		return false;
	}
}
