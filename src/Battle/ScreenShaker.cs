/*
 * Shakes the attached camera with a strength and duration that grow with the damage dealt, scaled
 * by the user's screenshake setting.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle
{
	public class ScreenShaker : MonoBehaviour
	{

		[Header("ScreenShake")]
		public float screenShakeDurationMin = 0.7f;
		public float screenShakeDurationMax = 1.1f;
		public float screenShakeIntensityBase = 1.65f;
		public float screenShakeIntensityMax = 3.2f;

		public float screenShakeIntensityReference = 275f;

		public bool blocked = false;

		private Camera _camera;

		[HideInInspector]
		public Vector3 initialCameraPos;

		private void Awake()
		{
			_camera = GetComponent<Camera>();
			// Every shake starts from this position, so repeated shakes do not drift the camera.
			initialCameraPos = _camera.transform.position;
		}

		public void BulkDamageScreenShake(float damage)
		{
			if (!blocked)
			{
				// Stops any running shake and snaps the camera back before the next shake begins.
				_camera.DOKill();
				_camera.transform.position = initialCameraPos;

				// Falls back to full intensity when no SettingsManager exists.
				float intensityFactor = SettingsManager.Instance != null ? SettingsManager.Instance.ScreenshakeInstensity : 1;

				// For example, 275 damage at setting 1 gives 1.0, so the duration is 1.1 and the
				// strength is min(1.65, 3.2) = 1.65. 825 damage gives 3.0; Lerp clamps the
				// duration to 1.1, and the strength is capped at 3.2.
				float shakeIntensity = damage / screenShakeIntensityReference * intensityFactor;
				float duration = Mathf.Lerp(screenShakeDurationMin, screenShakeDurationMax, shakeIntensity); // Duration should not exceed max
				_camera.DOShakePosition(duration, Mathf.Min(screenShakeIntensityBase * shakeIntensity, screenShakeIntensityMax), 10, 90, true);
			}
		}
	}
}
