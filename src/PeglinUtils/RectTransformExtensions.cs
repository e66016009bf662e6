using UnityEngine;

namespace PeglinUtils
{
	public static class RectTransformExtensions
	{
		/// <param name="rt">The rect transform to check</param>
		/// <param name="point">Local position point, the rect transform's coordinate system relative to its parent</param>
		public static bool ContainsPoint(this RectTransform rt, Vector2 point)
		{
			// Treats anchoredPosition as the centre of the rect. With width 100 at x 50, points
			// with x from 0 to 100 hit, edges included.
			Rect rect = rt.rect;

			float bottomX = rt.anchoredPosition.x - (rect.width / 2f);
			float topX = rt.anchoredPosition.x + (rect.width / 2f);

			float topY = rt.anchoredPosition.y + (rect.height / 2f);
			float bottomY = rt.anchoredPosition.y - (rect.height / 2f);

			if (point.x >= bottomX && point.x <= topX && point.y >= bottomY && point.y <= topY)
			{
				// Hit within our clip bounds
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
