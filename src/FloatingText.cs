/*
 * Shows a text that drifts from its resting local position by _velocity over timeToFade seconds,
 * then either destroys itself or hides again. Enabling the component records the resting position
 * in OnEnable. Disabling hides the text, snaps it back and deactivates the GameObject, so the
 * object can be reused.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

public class FloatingText : MonoBehaviour
{
	[SerializeField]
	private Vector3 _velocity = new Vector2(0, 1);

	public float timeToFade = 1f;

	protected TextMeshProUGUI _text;
	protected Localize _localize;
	private Vector3 _startingPosition = Vector3.zero;

	private bool _shouldDie;

	private Tween _moveTween;

	private void Awake()
	{
		_text = GetComponentInChildren<TextMeshProUGUI>();
		_localize = GetComponentInChildren<Localize>();

		_text.enabled = false;
		enabled = false;
	}

	private void OnEnable()
	{
		_startingPosition = transform.localPosition;
	}

	public void Activate(bool shouldDie = false)
	{
		// Reactivating while visible restarts the tween from the resting position and keeps the
		// earlier shouldDie value.
		if (_text.enabled)
		{
			_moveTween.Kill(false);
			transform.localPosition = _startingPosition;
			Move();
			return;
		}

		_text.enabled = true;
		gameObject.SetActive(true);
		// Enabling the component runs OnEnable, which records the start position before Move reads
		// it.
		enabled = true;
		_shouldDie = shouldDie;
		Move();
	}

	public void Activate(string text, bool shouldDie = false)
	{
		if (_text != null)
		{
			Activate(shouldDie);
			_text.text = text;
		}
	}

	public void ActivateLocalized(string locKey, bool shouldDie = false)
	{
		if (_localize != null && _text != null)
		{
			_localize.Term = locKey;
			Activate(shouldDie);
		}
	}

	public void SetColor(Color color)
	{
		if (_text != null)
		{
			_text.color = color;
		}
	}

	protected virtual void Move()
	{
		_moveTween = transform.DOLocalMove(_startingPosition + _velocity, timeToFade);
		_moveTween.onComplete += DieOrDeactivate;
	}

	protected void DieOrDeactivate()
	{
		if (_shouldDie)
		{
			Destroy(gameObject);
		}
		else
		{
			enabled = false;
		}
	}

	private void OnDisable()
	{
		_text.enabled = false;
		transform.localPosition = _startingPosition;
		gameObject.SetActive(false);
	}
}
