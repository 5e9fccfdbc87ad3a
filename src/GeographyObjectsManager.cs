/*
 * Creates a balloon and a boat as UI images under a given parent and moves them with endless
 * coroutines that the caller starts. All state is static, so positions carry over when the objects
 * are spawned again. The first spawn picks random starting points, and later spawns put the
 * objects back where the last frame left them. The coroutines act on the objects from the latest
 * SpawnGeoObjects call, so spawning must come first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GeographyObjectsManager : MonoBehaviour
{
	/// <summary>
	/// The balloon's x is fi * 50, so fi changing by 0.025 per second moves it 1.25 units per
	/// second. The turning points at ±500 keep fi near ±10, and y swings between 0 and 200.
	/// </summary>
	private static float _balloonSpeed = 0.025f;
	private static float _balloonSize = 65f;
	private static float _balloonXPosRange = 500f;
	private static float _balloonXSpeedMultiplier = 50f;
	private static float _balloonYPosRange = 100f;
	private static float _balloonYPosOffset = 100f;

	private static GameObject _balloon;
	/// <summary>
	/// Saved every frame by MoveBalloon; once the HasPos flags are set, they stay true for the rest
	/// of the run.
	/// </summary>
	private static Vector2 _balloonCurrentPos;
	private static bool _balloonCurrentDirection;
	private static bool _balloonHasPos;

	/// <summary>
	/// The boat drifts right at 5 units per second at a fixed height of -130. It starts at a random
	/// x within ±600 and wraps to -1200 after reaching 1200, so each full crossing takes 480
	/// seconds.
	/// </summary>
	private static float _boatSpeed = 5f;
	private static float _boatSize = 110f;
	private static float _boatTargetX = 1200f;
	private static float _boatStartXRandomRange = 600f;
	private static float _boatY = -130f;

	private static GameObject _boat;
	private static Vector2 _boatCurrentPos;
	private static bool _boatHasPos;

	public static void SpawnGeoObjects(Transform parentObject)
	{
		//balloon
		_balloon = new GameObject("Balloon");
		_balloon.AddComponent<RectTransform>();
		_balloon.AddComponent<CanvasRenderer>();
		_balloon.AddComponent<Image>();
		_balloon.transform.SetParent(parentObject);

		RectTransform balloonRT = _balloon.GetComponent<RectTransform>();
		balloonRT.localPosition = Vector3.zero;
		balloonRT.localScale = Vector3.one;
		if (!_balloonHasPos)
		{
			balloonRT.anchoredPosition = new Vector2(UnityEngine.Random.Range(-_balloonXPosRange, _balloonXPosRange),
				UnityEngine.Random.Range(-_balloonYPosRange, _balloonYPosRange) + _balloonYPosOffset);
			_balloonCurrentPos = balloonRT.anchoredPosition;
			_balloonHasPos = true;
		}
		else
		{
			balloonRT.anchoredPosition = _balloonCurrentPos;
		}
		balloonRT.sizeDelta = new Vector2(_balloonSize, _balloonSize);

		Image balloonImage = _balloon.GetComponent<Image>();
		balloonImage.sprite = Resources.Load<Sprite>("Backgrounds/balloon");
		balloonImage.raycastTarget = false;
		balloonImage.preserveAspect = true;

		//boat
		_boat = new GameObject("Boat");
		_boat.AddComponent<RectTransform>();
		_boat.AddComponent<CanvasRenderer>();
		_boat.AddComponent<Image>();
		_boat.transform.SetParent(parentObject);

		RectTransform boatRT = _boat.GetComponent<RectTransform>();
		boatRT.localPosition = Vector3.zero;
		boatRT.localScale = Vector3.one;
		if (!_boatHasPos)
		{
			boatRT.anchoredPosition = new Vector2(UnityEngine.Random.Range(-_boatStartXRandomRange, _boatStartXRandomRange), _boatY);
			_boatCurrentPos = boatRT.anchoredPosition;
			_boatHasPos = true;
		}
		else
		{
			boatRT.anchoredPosition = _boatCurrentPos;
		}
		boatRT.sizeDelta = new Vector2(_boatSize, _boatSize);

		Image boatImage = _boat.GetComponent<Image>();
		boatImage.sprite = Resources.Load<Sprite>("Backgrounds/boat");
		boatImage.raycastTarget = false;
		boatImage.preserveAspect = true;
	}

	public static IEnumerator MoveBalloon()
	{
		RectTransform balloonRT = _balloon.GetComponent<RectTransform>();
		bool goingRight;
		// After SpawnGeoObjects, _balloonHasPos is true, so this takes the saved direction, which
		// stays false (leftward) until a MoveBalloon run stores another.
		if (!_balloonHasPos)
		{
			goingRight = UnityEngine.Random.Range(0, 2) == 0 ? true : false;
		}
		else
		{
			goingRight = _balloonCurrentDirection;
		}

		// fi is recovered from the current x, so horizontal motion resumes in place. y is then
		// recomputed from sin(fi): an x of 250 gives fi 5 and y = sin(5) * 100 + 100, about 4.1,
		// so the first frame snaps the balloon onto the sine curve.
		float fi = balloonRT.anchoredPosition.x / _balloonXSpeedMultiplier;

		while (true)
		{
			balloonRT.anchoredPosition = new Vector2(fi * _balloonXSpeedMultiplier, Mathf.Sin(fi) * _balloonYPosRange + _balloonYPosOffset);
			if (goingRight)
			{
				fi += _balloonSpeed * Time.deltaTime;
			}
			else
			{
				fi -= _balloonSpeed * Time.deltaTime;
			}
			// The direction flips once x passes ±500, so the balloon overshoots by at most one
			// frame's step.
			if (goingRight && fi * _balloonXSpeedMultiplier > _balloonXPosRange)
			{
				goingRight = false;
			}
			if (!goingRight && fi * _balloonXSpeedMultiplier < -_balloonXPosRange)
			{
				goingRight = true;
			}
			// Saved every frame so that a later spawn resumes from this position and direction.
			_balloonCurrentPos = balloonRT.anchoredPosition;
			_balloonCurrentDirection = goingRight;
			yield return null;
		}
	}

	public static IEnumerator MoveBoat()
	{
		RectTransform boatRT = _boat.GetComponent<RectTransform>();

		while (true)
		{
			// At x 1199 the boat still advances; at or beyond 1200 it jumps to -1200 and re-enters
			// from the far left.
			if (boatRT.anchoredPosition.x < _boatTargetX)
			{
				boatRT.anchoredPosition = new Vector2(boatRT.anchoredPosition.x + _boatSpeed * Time.deltaTime, boatRT.anchoredPosition.y);

				_boatCurrentPos = boatRT.anchoredPosition;
			}
			else
			{
				boatRT.anchoredPosition = new Vector2(-_boatTargetX, boatRT.anchoredPosition.y);
				_boatCurrentPos = boatRT.anchoredPosition;
			}
			yield return null;
		}
	}
}
