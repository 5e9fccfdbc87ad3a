using System.Collections;
using UnityEngine;

/// <summary>
/// The script placed inside a Book (unlockable activity slot) that controls the animated growing of the book.
/// </summary>
public class BookSlot : MonoBehaviour
{
	#region Serialized Fields

	/// <summary>
	/// Only the height of this mask is animated; its width is always kept as it is.
	/// </summary>
	[Tooltip("XY Size delta of the book exp mask.")]
	[SerializeField]
	RectTransform _bookExpMask;

	/// <summary>
	/// Height at 100% experience. For example, 300 at 0.5 gives a mask height of 150.
	/// </summary>
	[Tooltip("The size delta that is set to XY size delta of the mask when there is 100% exp progress.")]
	[SerializeField]
	float _maskMaxYSize;

	/// <summary>
	/// This must be positive or the animation never ends. At 0.5 the fill takes about 2 seconds,
	/// whatever the gap between start and end.
	/// </summary>
	[Tooltip("Speed of the book exp filling animation in percentages per second.")]
	[SerializeField]
	float _animationSpeed;

	#endregion

	/// <summary>
	/// Starts the coroutine that plays the animation of growing of the book.
	/// </summary>
	/// <param name="startExpPercentage">Start exp percentage, where 0 is 0% and 1 is 100%.</param>
	/// <param name="endExpPercentage">End exp percentage, where 0 is 0% and 1 is 100%.</param>
	/// <param name="callback">If not null, invokes at the end of the animation.</param>
	public void ShowBookExpAnimation(float startExpPercentage, float endExpPercentage, System.Action callback)
	{
		StartCoroutine(BookExpAnimation(startExpPercentage, endExpPercentage, callback));
	}

	/// <summary>
	/// Sets the exp level of the book.
	/// </summary>
	/// <param name="expPercentage">Exp percentage, where 0 is 0% and 1 is 100%.</param>
	public void SetExpLevel(float expPercentage)
	{
		// Values outside 0..1 are not clamped, so the mask can grow past its full height or go
		// negative.
		_bookExpMask.sizeDelta = new Vector2(_bookExpMask.sizeDelta.x, expPercentage * _maskMaxYSize);
	}

	/// <summary>
	/// Coroutine that plays the animation of growing of the book.
	/// </summary>
	/// <param name="currentExp">Start exp percentage, where 0 is 0% and 1 is 100%.</param>
	/// <param name="targetExp">End exp percentage, where 0 is 0% and 1 is 100%.</param>
	/// <param name="callback">If not null, invokes at the end of the animation.</param>
	/// <returns>None.</returns>
	IEnumerator BookExpAnimation(float currentExp, float targetExp, System.Action callback)
	{
		float t = 0;

		// The last frame inside the loop always has t below 1, so the mask never reaches the
		// target here.
		while (t < 1)
		{
			_bookExpMask.sizeDelta = new Vector2(_bookExpMask.sizeDelta.x, Mathf.Lerp(currentExp, targetExp, t) * _maskMaxYSize);
			// The step depends on frame time, so the duration stays the same at any frame rate.
			t += _animationSpeed * Time.deltaTime;

			yield return null;
		}

		// Snaps to the exact target after the loop, since the loop stops just short of it.
		_bookExpMask.sizeDelta = new Vector2(_bookExpMask.sizeDelta.x, targetExp * _maskMaxYSize);

		callback?.Invoke();
	}
}
