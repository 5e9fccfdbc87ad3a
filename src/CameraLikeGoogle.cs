/*
 * Turns touch input into panning, pinch zoom and double-tap zoom of an orthographic camera over a
 * map that is cloned five times side by side, and reports single taps as map coordinates through
 * Clicked. Each pan keeps the world point under the finger fixed on screen by solving for the
 * camera centre in CalculateCameraPosition; ApplyCameraPositionBounds then clamps y and shifts x
 * by one map width once it leaves the central copy. SetPlayerAnswer, SetEnemyAnswer and
 * SetCorrectAnswer store each answer as three copies one map width apart. HighlightAnswers
 * disables input, picks the group of pointers nearest the view, flies the camera to frame it and
 * runs ShowRoundResult, which draws dashed paths and then invokes the callback. Start must run
 * before the public methods, since it creates the arrays and pointers they use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DefaultNamespace;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraLikeGoogle : MonoBehaviour
{
    /// <summary>
    /// Template whose MapInfo size drives every bound and conversion; Start clones it five times
    /// rather than moving it.
    /// </summary>
    [SerializeField] private GameObject _map;

    /// <summary>
    /// Prefab cloned for the three player pointers and for each correct and enemy pointer built by
    /// FindClosestPointersGroup.
    /// </summary>
    [SerializeField] private GameObject _answerPointer;

    /// <summary>
    /// Dash prefab; DrawPath reads its sprite height to size and count the dashes of a path.
    /// </summary>
    [SerializeField] private GameObject _dash;

    /// <summary>
    /// Scroll zoom factor: scrolling up divides the orthographic size by it and scrolling down
    /// divides by its reciprocal, so a value above 1 zooms in on scroll up.
    /// </summary>
    [SerializeField] private float _mouseZoom;

    /// <summary>
    /// Factor a double tap divides the orthographic size by, animated over _tapZoomTime.
    /// </summary>
    [SerializeField] private float _tapZoom;

    [SerializeField] private float _tapZoomTime;

    /// <summary>
    /// Total flight time in HighlightAnswers; a two-leg flight spends half of it on each leg.
    /// </summary>
    [SerializeField] private float _moveAndZoomTime;

    /// <summary>
    /// Seconds DrawPath takes to reveal the dashes and count the label up; ShowRoundResult waits
    /// 1.2 times this.
    /// </summary>
    [SerializeField] private float _pathDrawingTime;

    /// <summary>
    /// Lower clamp on the orthographic size; the upper clamp, _maxCameraSize, is derived from the
    /// map in Start.
    /// </summary>
    [SerializeField] private float _minCameraSize;

    /// <summary>
    /// Screen-pixel distance from the press point a finger or mouse must exceed before a drag
    /// counts as a pan instead of a tap.
    /// </summary>
    [SerializeField] private float _startMovingDistance;

    /// <summary>
    /// Gates all touch handling in Update; HighlightAnswers clears it.
    /// </summary>
    [SerializeField] private bool _handleInput;

    /// <summary>
    /// First-seen Touch per finger id, kept so a drag is measured from where the finger went down;
    /// entries leave when the finger ends or is canceled.
    /// </summary>
    private readonly Dictionary<int, Touch> _touches = new Dictionary<int, Touch>();
    private readonly List<int> _uiTouchesIds = new List<int>();
    private Camera _camera;
    /// <summary>
    /// Largest orthographic size at which the view still fits inside one map copy in both height
    /// and width.
    /// </summary>
    private float _maxCameraSize;
    private GameObject[] _mapParts;
    private Vector2 _mapSize;

    /// <summary>
    /// Each answer is kept as three copies at -1, 0 and +1 map widths so the copy nearest the
    /// camera can be chosen wherever it sits on the wrapped map.
    /// </summary>
    private Pointer[] _playerAnswerPointers;
    private Vector2[] _playerAnswerPositions;
    private Vector2[] _enemyAnswerPositions;
    private Vector2[] _correctAnswerPositions;
    /// <summary>
    /// These flags decide which pointers FindClosestPointersGroup builds and which one
    /// ShowRoundResult enlarges.
    /// </summary>
    private bool _playerAnswered;
    private bool _enemyAnswered;

    /// <summary>
    /// Set once a drag passes _startMovingDistance; it keeps panning even if the pointer drifts
    /// back, and stops the release from being taken as a tap.
    /// </summary>
    private bool _moving;
    private Vector2 _startMouseScreenPosition;
    private Vector2 _startMouseWorldPosition;

    /// <summary>
    /// Handle of the running double-tap animation, stopped before a new one starts so two
    /// animations do not both drive the camera.
    /// </summary>
    private Coroutine _moveAndZoomCoroutine;

    /// <summary>
    /// Raised with the tapped point in projected coordinates, after its x is wrapped into the
    /// central copy.
    /// </summary>
    public event Action<Vector2> Clicked;

    public bool HandleInput
    {
        get { return _handleInput; }
        set { _handleInput = value; }
    }

    private void Start()
    {
        Input.multiTouchEnabled = true;
        _camera = GetComponent<Camera>();
        _camera.orthographic = true;
        _mapSize = _map.GetComponent<MapInfo>().Size;
        // Orthographic size is half the visible height, so height fits at half the map height and
        // width at half the map width over the aspect. Example: a 20 by 10 map on a 2:1 screen
        // gives 5 and 5, so the maximum is 5.
        var sizeByHeight = _mapSize.y / 2;
        var sizeByWidth = _mapSize.x / 2 / _camera.aspect;
        _maxCameraSize = Math.Min(sizeByHeight, sizeByWidth);
        _camera.orthographicSize = _maxCameraSize;
        _mapParts = new GameObject[5];
        // Copies are centred at -2, -1, 0, +1 and +2 map widths at z 2, so a camera kept within
        // half a map width of the centre has map under the whole view horizontally.
        for (int i = 0; i < 5; i++)
        {
            var newMapPart = Instantiate(_map);
            newMapPart.transform.position = new Vector3((_mapSize.x) * (i - 2), 0, 2);
            _mapParts[i] = newMapPart;
        }
        // One player pointer per wrapped copy, positioned later by SetPlayerAnswer.
        _playerAnswerPointers = new Pointer[3];
        for (int i = 0; i < 3; i++)
        {
            _playerAnswerPointers[i] = Instantiate(_answerPointer).GetComponent<Pointer>();
            _playerAnswerPointers[i].Type = PointerType.Player;
        }

        _playerAnswerPositions = new Vector2[3];
        _enemyAnswerPositions = new Vector2[3];
        _correctAnswerPositions = new Vector2[3];
    }

    private void Update()
    {
        if (HandleInput)
        {
            HandleMobileInput();
        }
    }

    private void OnDestroy()
    {
        // multiTouchEnabled is a global Input setting, so it is switched off again when this
        // camera is destroyed.
        Input.multiTouchEnabled = false;
    }

    private void HandleMouseInput()
    {
        // While the cursor is over UI, presses, releases and scrolling are all ignored for this
        // frame.
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            // The world point under the press is what gets held under the cursor during the drag.
            _startMouseScreenPosition = Input.mousePosition;
            _startMouseWorldPosition = _camera.ScreenToWorldPoint(_startMouseScreenPosition);
        }
        else if (Input.GetMouseButton(0))
        {
            // Once _moving is set the distance test no longer matters, so the pan continues even
            // if the cursor returns near its start.
            if (Vector2.Distance(Input.mousePosition, _startMouseScreenPosition) > _startMovingDistance || _moving)
            {
                _moving = true;
                var position = CalculateCameraPosition(_startMouseWorldPosition, Input.mousePosition, _camera.orthographicSize);
                position = ApplyCameraPositionBounds(position, _camera.orthographicSize);
                _camera.transform.position = position;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (_moving)
            {
                _moving = false;
            }
            else
            {
                // A release with no pan in between is treated as a click.
                OnClick(_camera.ScreenToWorldPoint(Input.mousePosition));
            }
        }
        // Backspace clears both answered flags, so a following HighlightAnswers treats neither
        // side as having answered.
        if (Input.GetKeyUp(KeyCode.Backspace))
        {
            _playerAnswered = false;
            _enemyAnswered = false;
        }
        if (Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            // Scrolling up divides the size by _mouseZoom; scrolling down divides by its
            // reciprocal, which multiplies.
            ZoomInPoint(Input.mousePosition, _mouseZoom, false);
        }
        if (Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            ZoomInPoint(Input.mousePosition, 1 / _mouseZoom, false);
        }
    }

    /// <summary>
    /// Drops every touch that began over UI for its whole life, even after it leaves the UI, and
    /// forgets its id once it ends or is canceled. Touches that began elsewhere pass through in
    /// their original order.
    /// </summary>
    private List<Touch> FilterUiTouches(Touch[] touches)
    {
        var result = new List<Touch>(touches.Length);

        foreach (var touch in touches)
        {
            if (touch.phase == TouchPhase.Began && EventSystem.current.IsPointerOverGameObject(touch.fingerId))
            {
                _uiTouchesIds.Add(touch.fingerId);
            }

            if (_uiTouchesIds.Contains(touch.fingerId))
            {
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    _uiTouchesIds.Remove(touch.fingerId);
                }
            }
            else
            {
                result.Add(touch);
            }
        }

        return result;
    }

    private void HandleMobileInput()
    {
        var touches = FilterUiTouches(Input.touches);

        foreach (var touch in touches)
        {
            // Only the first sighting of each finger is stored, so the entry holds where that
            // finger went down for the threshold test below.
            if (!_touches.ContainsKey(touch.fingerId))
            {
                _touches[touch.fingerId] = touch;
            }
        }

        // Exactly one finger pans or taps and exactly two pinch; three or more fingers only reach
        // the cleanup at the end.
        if (touches.Count == 1)
        {
            var current = touches[0];
            var first = _touches[current.fingerId];

            if (current.phase == TouchPhase.Moved)
            {
                if (Vector2.Distance(current.position, first.position) > _startMovingDistance || _moving)
                {
                    _moving = true;

                    // Uses last frame's screen point, not the press point, so each frame moves the
                    // world point that was under the finger last frame to its new screen position.
                    var oldWorld = _camera.ScreenToWorldPoint(current.position - current.deltaPosition);
                    var position = CalculateCameraPosition(oldWorld, current.position, _camera.orthographicSize);
                    position = ApplyCameraPositionBounds(position, _camera.orthographicSize);
                    _camera.transform.position = position;
                }
            }
            else if (current.phase == TouchPhase.Ended)
            {
                if (_moving)
                {
                    _moving = false;
                }
                else if (current.tapCount > 0 && current.tapCount % 2 == 0)
                {
                    ZoomInPoint(current.position, _tapZoom, true);
                }
                else
                {
                    OnClick(_camera.ScreenToWorldPoint(current.position));
                }
            }
        }
        else if (touches.Count == 2)
        {
            var t1 = touches[0];
            var t2 = touches[1];

            // Pinch runs when at least one finger moved and the other either moved or stayed
            // still.
            if ((t1.phase == TouchPhase.Moved && t2.phase == TouchPhase.Moved)
                || (t1.phase == TouchPhase.Stationary && t2.phase == TouchPhase.Moved)
                || (t1.phase == TouchPhase.Moved && t2.phase == TouchPhase.Stationary))
            {
                // Positions one frame earlier, used both for the old spacing and for the world
                // points to keep under each finger.
                var t1ScreenPos = t1.position - t1.deltaPosition;
                var t2ScreenPos = t2.position - t2.deltaPosition;

                var oldDistance = Vector2.Distance(t1ScreenPos, t2ScreenPos);
                var newDistance = Vector2.Distance(t1.position, t2.position);
                var t1World = _camera.ScreenToWorldPoint(t1ScreenPos);
                var t2World = _camera.ScreenToWorldPoint(t2ScreenPos);

                // Spreading the fingers raises the ratio above 1, so dividing shrinks the size and
                // zooms in. Example: spacing 100 to 125 px gives 1.25, turning size 8 into 6.4
                // before clamping.
                var zoomMultiplier = newDistance / oldDistance;
                _camera.orthographicSize =
                    Mathf.Clamp(_camera.orthographicSize / zoomMultiplier, _minCameraSize, _maxCameraSize);

                // Each finger gives its own camera position at the new size; taking their midpoint
                // splits the difference when the two disagree.
                var position1 = CalculateCameraPosition(t1World, t1.position, _camera.orthographicSize);
                var position2 = CalculateCameraPosition(t2World, t2.position, _camera.orthographicSize);
                var position = Vector3.Lerp(position1, position2, .5f);
                position = ApplyCameraPositionBounds(position, _camera.orthographicSize);
                _camera.transform.position = position;
            }
            else if (t1.phase == TouchPhase.Ended && t2.phase == TouchPhase.Ended)
            {
                _moving = false;
            }
            else if (t1.phase == TouchPhase.Ended || t2.phase == TouchPhase.Ended)
            {
                _moving = true;
            }
        }

        // Clear ended and canceled touches from _touches
        foreach (var touch in touches)
        {
            // Dropping the entry lets the next touch with the same finger id record a fresh start
            // point.
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                if (_touches.ContainsKey(touch.fingerId))
                {
                    _touches.Remove(touch.fingerId);
                }
            }
        }
    }

    private void ZoomInPoint(Vector2 position, float zoom, bool smoothly)
    {
        // Keeps the world point under the screen position fixed while zooming: its world
        // coordinates at the current size are paired with the same screen point at the new size.
        var worldPosition = (Vector2) _camera.ScreenToWorldPoint(position);
        var newSize = Mathf.Clamp(_camera.orthographicSize / zoom, _minCameraSize, _maxCameraSize);
        var newPosition = CalculateCameraPosition(worldPosition, position, newSize);
        if (smoothly)
        {
            if (_moveAndZoomCoroutine != null)
            {
                StopCoroutine(_moveAndZoomCoroutine);
            }
            // The animated path clamps only y so the view stays within the map height at the new
            // size; x is left as computed.
            newPosition.y = Mathf.Clamp(newPosition.y, -_mapSize.y / 2 + newSize, _mapSize.y / 2 - newSize);
            _moveAndZoomCoroutine = StartCoroutine(MoveAndZoomCoroutine(newPosition, newSize, _tapZoomTime, null));
        }
        else
        {
            // The instant path applies the full bounds, including wrapping x, before setting size
            // and position.
            newPosition = ApplyCameraPositionBounds(newPosition, newSize);
            _camera.orthographicSize = newSize;
            _camera.transform.position = newPosition;
        }
    }

    private IEnumerator MoveAndZoomCoroutine(Vector3 targetPosition, float targetSize, float time, Action callback)
    {
        var startPosition = _camera.transform.position;
        var startSize = _camera.orthographicSize;
        var t = 0f;
        // Both lerps run from values captured when the coroutine started, so the motion is linear
        // in time; the loop exits once t reaches 1 without a last lerp, which is why the targets
        // are assigned after it.
        while (t < 1f)
        {
            _camera.transform.position = Vector3.Lerp(startPosition, targetPosition, t);
            _camera.orthographicSize = Mathf.Lerp(startSize, targetSize, t);
            // Example: time 0.5 s at 60 fps adds about 0.033 per frame, finishing in about 30
            // frames.
            t += Time.deltaTime / time;
            yield return null;
        }

        _camera.transform.position = targetPosition;
        _camera.orthographicSize = targetSize;
        // Cleared so ZoomInPoint does not stop a coroutine that has already finished.
        _moveAndZoomCoroutine = null;
        callback?.Invoke();
    }

    private Vector3 CalculateCameraPosition(Vector2 worldPosition, Vector2 screenPosition, float cameraSize)
    {
        // Finds the camera centre that puts worldPosition at screenPosition for a view of
        // cameraSize: the screen fraction times the view size is the offset from the view's
        // bottom-left, and half the view moves to the centre. Example: size 5 on a 2:1 screen
        // gives a 20 by 10 view; world x 3 at a quarter of the screen width needs camera x 3 - 5 +
        // 10 = 8.
        var height = cameraSize * 2;
        var width = height * _camera.aspect;
        return new Vector3(
            worldPosition.x
            - screenPosition.x / _camera.pixelWidth * width
            + width / 2,
            worldPosition.y
            - screenPosition.y / _camera.pixelHeight * height
            + height / 2,
            -10);
    }

    private Vector3 ApplyCameraPositionBounds(Vector3 position, float cameraSize)
    {
        // Keeps the view's top and bottom inside the map; at the maximum size this range can
        // shrink to a single value.
        position.y = Mathf.Clamp(position.y, -_mapSize.y / 2 + cameraSize, _mapSize.y / 2 - cameraSize);

        // Shifting by one map width jumps to an identical spot on a neighbouring copy. Example:
        // with map width 20, x 10.5 becomes -9.5.
        if (position.x > _mapSize.x / 2)
        {
            position.x -= _mapSize.x;
        }
        else if (position.x < -_mapSize.x / 2)
        {
            position.x += _mapSize.x;
        }

        position.z = -10;
        return position;
    }

    private void OnClick(Vector2 worldPosition)
    {
        // Wrapping first makes the same place on any copy convert to the same coordinates.
        if (worldPosition.x > _mapSize.x / 2)
        {
            worldPosition.x -= _mapSize.x;
        }
        else if (worldPosition.x < -_mapSize.x / 2)
        {
            worldPosition.x += _mapSize.x;
        }
        var millerPosition = CoordinatesConverter.ConvertWorldToMiller(worldPosition, _mapSize);
        Clicked(millerPosition);
    }

    public void HighlightAnswers(float playerDistance, float enemyDistance, Action callback)
    {
        // Input is turned off for the whole reveal; this method does not turn it back on.
        HandleInput = false;
        var group = FindClosestPointersGroup();
        // Only the player pointer in the chosen group stays visible; if the group has none, all
        // three are hidden.
        foreach (var pointer in _playerAnswerPointers)
        {
            if (pointer != group.PlayerPointer)
            {
                pointer.Hide();
            }
        }
        // Fits the group's box by the larger of its height and its width over the aspect, then
        // pads by 5% plus the correct pointer's MaxProportionToCameraSize. Example: extents 2 by 6
        // on a 2:1 screen give max(2, 3) = 3; with proportion 0.1 this becomes 3.45.
        var newCameraSize = Mathf.Max(group.BoundingBox.extents.y, group.BoundingBox.extents.x / _camera.aspect);
        newCameraSize = Mathf.Max(newCameraSize * (1.05f + group.CorrectPointer.MaxProportionToCameraSize), _minCameraSize);
        var newCameraPosition = new Vector3
        {
            x = group.BoundingBox.center.x,
            y = group.BoundingBox.center.y
        };
        // Raises the target by the same proportion of the size, leaving room above the box.
        newCameraPosition.y += newCameraSize * group.CorrectPointer.MaxProportionToCameraSize;
        newCameraPosition.z = -10;
        var cameraView = new Bounds((Vector2) _camera.transform.position, new Vector2(_camera.orthographicSize * _camera.aspect * 2,
            _camera.orthographicSize * 2));
        // If every shown answer is already in view, one flight goes straight to the target;
        // otherwise the camera first pulls out to a view holding both the current and target
        // views, then flies in, each leg taking half the time.
        if (cameraView.Contains((Vector2) group.CorrectPointer.Position)
            && (group.PlayerPointer == null || cameraView.Contains((Vector2) group.PlayerPointer.Position))
            && (group.EnemyPointer == null || cameraView.Contains((Vector2) group.EnemyPointer.Position)))
        {
            StartCoroutine(MoveAndZoomCoroutine(newCameraPosition, newCameraSize, _moveAndZoomTime,() =>
            {
                StartCoroutine(ShowRoundResult(group, playerDistance, enemyDistance, callback));
            }));
        }
        else
        {
            // bigView spans the corners of the current view and of the target view.
            var oldHalfView = new Vector3(_camera.orthographicSize * _camera.aspect, _camera.orthographicSize, 0);
            var newHalfView = new Vector3(newCameraSize * _camera.aspect, newCameraSize, 0);
            var bigView = new Bounds(_camera.transform.position - oldHalfView, Vector3.zero);
            bigView.Encapsulate(_camera.transform.position + oldHalfView);
            bigView.Encapsulate(newCameraPosition + newHalfView);
            bigView.Encapsulate(newCameraPosition - newHalfView);
            // Fit size for that box, clamped between _minCameraSize and half the map height so the
            // pulled-out view stays within the map vertically.
            var pullOutSize = Mathf.Max(bigView.extents.y, bigView.extents.x / _camera.aspect);
            pullOutSize = Mathf.Clamp(pullOutSize, _minCameraSize, _mapSize.y / 2);
            var intermediatePosition = bigView.center;
            intermediatePosition.z = -10;
            intermediatePosition.y = Mathf.Clamp(intermediatePosition.y, -_mapSize.y / 2 + pullOutSize, _mapSize.y / 2 - pullOutSize);
            StartCoroutine(MoveAndZoomCoroutine(intermediatePosition, pullOutSize, _moveAndZoomTime / 2, () =>
            {
                StartCoroutine(MoveAndZoomCoroutine(newCameraPosition, newCameraSize, _moveAndZoomTime / 2,() =>
                {
                    StartCoroutine(ShowRoundResult(group, playerDistance, enemyDistance, callback));
                }));
            }));
        }
    }

    private IEnumerator ShowRoundResult(PointersGroup group, float playerDistance, float enemyDistance, Action callback)
    {
        // Order: enemy pointer appears, after 2 s the correct pointer and both paths, then after
        // the paths the closer answer is enlarged and callback runs.
        if (group.EnemyPointer != null)
        {
            group.EnemyPointer.Show();
        }
        yield return new WaitForSeconds(2f);
        group.CorrectPointer.Show();
        if (group.PlayerPointer != null)
        {
            // Distances are truncated to whole numbers for the counting label.
            StartCoroutine(DrawPath(group.PlayerPointer, group.CorrectPointer, (int) playerDistance));
        }
        if (group.EnemyPointer != null)
        {
            StartCoroutine(DrawPath(group.EnemyPointer, group.CorrectPointer, (int) enemyDistance));
        }
        // Waits a fifth longer than the path animation so both counters finish before a winner is
        // scaled.
        yield return new WaitForSeconds(_pathDrawingTime * 1.2f);
        // The enemy is enlarged when the player did not answer or the enemy was strictly closer;
        // otherwise the player is enlarged when the enemy did not answer or the player was
        // strictly closer. On a tie with both answered, neither is enlarged.
        if ((!_playerAnswered || enemyDistance < playerDistance) && group.EnemyPointer != null)
        {
            group.EnemyPointer.ScaleUp();
        }
        else if ((!_enemyAnswered || enemyDistance > playerDistance) && group.PlayerPointer != null)
        {
            group.PlayerPointer.ScaleUp();
        }
        callback();
    }

    private PointersGroup FindClosestPointersGroup()
    {
        var result = new PointersGroup();
        var cameraView = new Bounds((Vector2) _camera.transform.position, new Vector2(_camera.orthographicSize * _camera.aspect * 2,
            _camera.orthographicSize * 2));
        // If the player answered, the first player pointer copy inside the current view anchors
        // the group.
        if (_playerAnswered)
        {
            for (var i = 0; i < 3; i++)
            {
                if (cameraView.Contains((Vector2) _playerAnswerPointers[i].Position))
                {
                    result.PlayerPointer = _playerAnswerPointers[i];
                    break;
                }
            }
        }

        if (result.PlayerPointer != null)
        {
            result.BoundingBox = new Bounds(result.PlayerPointer.Position, Vector3.zero);
            // Among the three correct copies, candidates are ranked by distance to the player's
            // pointer with smaller preferred.
            var correctPosition = (Vector3) _correctAnswerPositions.MostSuitable(
                element =>
                    Vector2.Distance(element, result.PlayerPointer.Position),
                (best, current) => current < best);
            // z is y over map height, the same rule SetPlayerAnswer uses, so lower pointers get
            // lower z.
            correctPosition.z = correctPosition.y / _mapSize.y;
            result.CorrectPointer = Instantiate(_answerPointer).GetComponent<Pointer>();
            result.CorrectPointer.Type = PointerType.Correct;
            result.CorrectPointer.Position = correctPosition;
            result.BoundingBox.Encapsulate(correctPosition);
            if (_enemyAnswered)
            {
                // The enemy copy is ranked by distance to the correct pointer, not to the player.
                var enemyPosition = (Vector3) _enemyAnswerPositions.MostSuitable(
                    element =>
                        Vector2.Distance(element, result.CorrectPointer.Position),
                    (best, current) => current < best);
                enemyPosition.z = enemyPosition.y / _mapSize.y;
                result.EnemyPointer = Instantiate(_answerPointer).GetComponent<Pointer>();
                result.EnemyPointer.Type = PointerType.Enemy;
                result.EnemyPointer.Position = enemyPosition;
                result.BoundingBox.Encapsulate(enemyPosition);
            }
        }
        else
        {
            // With no player pointer in view, one candidate group is built around each correct
            // copy, and the groups are then ranked by how far their box centre is from the camera,
            // smaller preferred.
            var groups = new PointersGroup[3];
            for (var i = 0; i < 3; i++)
            {
                var group = new PointersGroup();
                var correctPosition = (Vector3) _correctAnswerPositions[i];
                correctPosition.z = correctPosition.y / _mapSize.y;
                group.CorrectPointer = Instantiate(_answerPointer).GetComponent<Pointer>();
                group.CorrectPointer.Type = PointerType.Correct;
                group.CorrectPointer.Position = correctPosition;
                group.BoundingBox = new Bounds(correctPosition, Vector3.zero);
                if (_playerAnswered)
                {
                    // Here the player pointer is chosen by distance to this correct copy rather
                    // than by visibility.
                    group.PlayerPointer = _playerAnswerPointers.MostSuitable(element => 
                            Vector2.Distance(element.Position, correctPosition), 
                        (best, current) => current < best);
                    group.BoundingBox.Encapsulate(group.PlayerPointer.Position);
                }

                if (_enemyAnswered)
                {
                    var enemyPosition = (Vector3) _enemyAnswerPositions.MostSuitable(
                        element =>
                            Vector2.Distance(element, group.CorrectPointer.Position),
                        (best, current) => current < best);
                    enemyPosition.z = enemyPosition.y / _mapSize.y;
                    group.EnemyPointer = Instantiate(_answerPointer).GetComponent<Pointer>();
                    group.EnemyPointer.Type = PointerType.Enemy;
                    group.EnemyPointer.Position = enemyPosition;
                    group.BoundingBox.Encapsulate(enemyPosition);
                }

                groups[i] = group;
            }
            result = groups.MostSuitable(element =>
                Vector2.Distance(element.BoundingBox.center, _camera.transform.position), (best, current) => current < best);
        }

        return result;
    }

    private IEnumerator DrawPath(Pointer startPointer, Pointer endPointer, int distance)
    {
        var worldDistance = Vector2.Distance(startPointer.Position, endPointer.Position);
        // Target dash length is 0.035 times the orthographic size; the count is how many whole
        // dashes fit, and the scale is recomputed so that count spans the distance. Example: size
        // 10 gives 0.35, so a distance of 7.1 yields 20 dashes of 0.355.
        var dashLength = _dash.GetComponent<SpriteRenderer>().sprite.bounds.size.y;
        float dashScale = 0.035f * _camera.orthographicSize / dashLength;
        var targetDashLength = dashLength * dashScale;
        int dashCount = (int) (worldDistance / targetDashLength);
        dashScale = worldDistance / dashCount / dashLength;
        // The dash's length runs along its sprite's y axis, so it is rotated from up to the path
        // direction.
        var dashAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.up, endPointer.Position - startPointer.Position));
        var startPosition = startPointer.Position;
        // z 1 places dashes between the camera at -10 and the map copies at 2.
        startPosition.z = 1;
        var positionStep = endPointer.Position - startPointer.Position;
        positionStep /= dashCount;
        var dashes = new GameObject[dashCount];
        for (var i = 0; i < dashCount; i++)
        {
            var dash = Instantiate(_dash);
            // Dashes start at the start pointer and step toward the end; the last one begins one
            // step short of the end pointer.
            dash.transform.position = startPosition + i * positionStep;
            dash.transform.localScale = new Vector3(dashScale, dashScale, dashScale);
            dash.transform.eulerAngles = dashAngles;
            dash.SetActive(false);
            dashes[i] = dash;
        }

        var t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / _pathDrawingTime;
            t = Mathf.Clamp01(t);
            // The label counts from 0 to distance along with t; clamping t makes the last frame
            // show the full value.
            startPointer.Text = $"{(int)(distance * t)} km";
            for (var i = 0; i < dashCount; i++)
            {
                // Dash i appears once t reaches i / dashCount, so dashes reveal in order and the
                // first shows on the first frame.
                if(t < (float) i / dashCount) { break; }
                dashes[i].SetActive(true);
            }
            
            yield return null;
        }
    }

    public void SetPlayerAnswer(Vector2 millerPosition)
    {
        // Starts one map width left and steps right, placing the three pointers on the left,
        // centre and right copies.
        var position = (Vector3) CoordinatesConverter.ConvertMillerToWorld(millerPosition, _mapSize);
        position.x -= _mapSize.x;
        position.z = position.y / _mapSize.y;
        _playerAnswered = true;
        for (var i = 0; i < 3; i++)
        {
            _playerAnswerPositions[i] = position;
            _playerAnswerPointers[i].ShowAtPosition(position);
            position.x += _mapSize.x;
        }
    }

    public void SetEnemyAnswer(Vector2 millerPosition)
    {
        var position = CoordinatesConverter.ConvertMillerToWorld(millerPosition, _mapSize);
        _enemyAnswered = true;
        for (var i = 0; i < 3; i++)
        {
            // Only positions are stored here; the enemy pointer is created in
            // FindClosestPointersGroup and shown by ShowRoundResult.
            _enemyAnswerPositions[i] = new Vector2(position.x + _mapSize.x * (i - 1), position.y);
        }
    }

    public void SetCorrectAnswer(Vector2 millerPosition)
    {
        var position = CoordinatesConverter.ConvertMillerToWorld(millerPosition, _mapSize);
        for (var i = 0; i < 3; i++)
        {
            // Correct copies at -1, 0 and +1 map widths, read by FindClosestPointersGroup.
            _correctAnswerPositions[i] = new Vector2(position.x + _mapSize.x * (i - 1), position.y);
        }
    }

    /// <summary>
    /// Pointers for one round result and the box enclosing their positions, which HighlightAnswers
    /// frames; the player and enemy entries stay null when that side did not answer.
    /// </summary>
    private struct PointersGroup
    {
        public Pointer PlayerPointer;
        public Pointer EnemyPointer;
        public Pointer CorrectPointer;
        public Bounds BoundingBox;
    }
    
    /// <summary>
    /// Converts between world positions on one map copy and the projected coordinates used by
    /// Clicked and the Set...Answer methods, passing through a Width by Height pixel grid;
    /// AdjustYInverse undoes AdjustY by reversing its two steps in opposite order.
    /// </summary>
    static class CoordinatesConverter
    {
        private const int Width = 16384;
        private const int Height = 10682;
        private const int EarthRadius = 6378137;
        private const float PixelFactorX = 40075016f;
        private const float PixelFactorY = 40075016f;

        private static float AdjustY(float y)
        {
            y = (y - 5341) / 6969.723f;
            y = (y + 0.5f) * Height;
            return y;
        }

        private static float AdjustYInverse(float y)
        {
            y = y / Height - 0.5f;
            y = y * 6969.723f + 5341;
            return y;
        }
        
        public static Vector2 ConvertWorldToMiller(Vector2 worldPosition, Vector2 mapSize)
        {
            // World x and y become grid pixels with the origin at the top-left and y growing
            // downward, clamped to the grid.
            var x = Mathf.Clamp(worldPosition.x / mapSize.x + 0.5f, 0, 1) * Width;
            var y = Mathf.Clamp(0.5f - worldPosition.y / mapSize.y, 0, 1) * Height;
            // Pixels are then centred and scaled by the pixel factors, with y first passed through
            // AdjustYInverse.
            x = (x / Width - 0.5f) * PixelFactorX;
            y = (0.5f - AdjustYInverse(y) / Height) * PixelFactorY;
            return new Vector2(x, y);
        }

        public static Vector2 ConvertMillerToWorld(Vector2 millerPosition, Vector2 mapSize)
        {
            // Reverses ConvertWorldToMiller: projected values become grid pixels with a half-pixel
            // offset, y through AdjustY, both clamped to the grid, then scaled to map size with y
            // flipped back to up-positive.
            var x = Mathf.Clamp((millerPosition.x / PixelFactorX + 0.5f) * Width + 0.5f, 0, Width);
            var y = Mathf.Clamp(AdjustY((0.5f - millerPosition.y / PixelFactorY) * Height + 0.5f), 0, Height);
            x = (x / Width - 0.5f) * mapSize.x;
            y = -(y / Height - 0.5f) * mapSize.y;
            return new Vector2(x, y);
        }
    }
}
