/*
 * Generates an endless run by chaining level pattern prefabs end to end ahead of the player, while
 * a chaser (a ghost or a wall, chosen by _killerIsGhost) follows behind. Prefabs move from
 * _spawnPool to a FIFO _disabledPool when used, so recent ones are not repeated. Spawns come from
 * pattern entry events, from a skip check when the player outruns the chain, and in wall mode from
 * the wall reaching the end of the oldest pattern. RestartInfinite subscribes the event handlers
 * and ResetInfinite removes them and destroys the spawned clones, so the two calls are paired.
 * OnBeginLoopFinished starts the per-frame logic that Update runs.
 */
using System.Collections.Generic;
using UnityEngine;


public class InfiniteManager : GenericSingleton<InfiniteManager>
{
	#region Inspector

	[SerializeField] SO_PatternList _patternsSO = null;

	[Header("Metrics")]
	[SerializeField][Min(1)] int _nPatternsForward = 2;
	[SerializeField][Min(3)] int _maxPatterns = 4;
	[SerializeField] int _nPatternsDiffStartMax = 2;

	[SerializeField] float _killerDelay = 2f;

	[Header("References")]
	[SerializeField] Transform _playerStart = null;
	[SerializeField] LevelPattern _startPattern = null;
	[SerializeField] InfiniteGhost _ghost = null;
	[SerializeField] InfiniteWall _wall = null;

	[Header("Debug")]
	[SerializeField] bool _killerIsGhost = false;

	private int _maxDisabled = 2;
	private int _turnEndCooldown = 2;

	private float _timeBetweenStartSpawn = 1f;
	private float _maxDistanceFromCenter = 500;
	private float _skipCheckCooldown = 1f;
	#endregion

	public static float InfiniteTime = 0f;

	private event System.Action onPatternEntry;
	private event System.Action doAction;

	private List<LevelPattern> _patterns = null;
	private List<LevelPattern> _spawnPool = null;
	private List<LevelPattern> _disabledPool = null;
	private List<LevelPattern> _activePatterns = null;

	private LevelPattern _lastPattern = null;

	private PlayerController _playerRef = null;
	private Transform _patternsContainer = null;

	private int _nPatternsBehind;

	private int _leftEndCooldown = 0;
	private int _rightEndCooldown = 0;

	private float _lastSkipTime = 0;


	protected override void Init()
	{
		_patternsContainer = new GameObject().transform;
		_patternsContainer.position = Vector3.zero;

		_patterns = _patternsSO.Patterns;
		_activePatterns = new List<LevelPattern>();
		_spawnPool= new List<LevelPattern>();
		_disabledPool = new List<LevelPattern>();

		for (int i = 0; i < _patterns.Count; i++)
			_spawnPool.Add(_patterns[i]);

		// With 5 prefabs this gives max(2, 3) = 3 held back, leaving 2 to draw from.
		_maxDisabled = Mathf.Max(_maxDisabled, _patterns.Count - 2);

		// Example: 4 max and 2 forward leaves 1 pattern kept behind the player in ghost mode.
		_nPatternsBehind = _maxPatterns - _nPatternsForward - 1;

		_timeBetweenStartSpawn = 1;

		_leftEndCooldown = _rightEndCooldown = _turnEndCooldown;

		_startPattern.Init();
		_lastPattern = _startPattern;
	}

	public void RestartInfinite()
	{
		InfiniteTime = _lastSkipTime = 0f;
		// Each call adds the handlers again, so it must be followed by ResetInfinite before being
		// called again.
		onPatternEntry += OnPatternEntry;
		if (_killerIsGhost)
			onPatternEntry += CheckRemoveStart;
		else
			_wall.OnReachEnd += CheckRemoveStart;
	}

	public void ResetInfinite()
	{
		doAction = null;
		_startPattern.Appear();
		_lastPattern = _startPattern;
		for (int i = _activePatterns.Count - 1; i >= 0; i--)
		{
			Destroy(_activePatterns[i].gameObject);
		}

		// Every prefab goes back into _spawnPool, so the two pools together again hold the full
		// list.
		for (int i = 0; i < _disabledPool.Count; i++)
			_spawnPool.Add(_disabledPool[i]);

		_disabledPool.Clear();

		_activePatterns.Clear();

		_leftEndCooldown = _rightEndCooldown = _turnEndCooldown;

		onPatternEntry -= OnPatternEntry;
		if (_killerIsGhost)
		{
			onPatternEntry -= CheckRemoveStart;
			_ghost.ResetTransform();
			_ghost.gameObject.SetActive(false);
			// Ghost mode returns here, so the wall handlers and wall reset are only touched in
			// wall mode.
			return;
		}
		_wall.OnReachEnd -= CheckRemoveStart;
		_wall.OnReachEnd -= Wall_OnReachEnd;
		_wall.ResetWall();
	}

	public void StartInfiniteAnimation()
	{
		SpawnStartPatterns();
		if (_killerIsGhost)
		{
			_ghost.gameObject.SetActive(true);
			_ghost.StartSpawnAnimation();
		}
		else
		{
			_wall.gameObject.SetActive(true);
			_wall.StartSpawnAnimation();
		}
	}

	public void EndInfiniteAnimation()
	{
		_timeBetweenStartSpawn = 0;

		if (_killerIsGhost)
			_ghost.EndSpawnAnimation();
		else
			_wall.EndSpawnAnimation();
	}


	public void OnBeginLoopFinished(PlayerController player)
	{
		if (!_playerRef)
			_playerRef = player;

		// Assigning rather than adding replaces whatever was queued, so the actions never stack
		// up.
		doAction = DoActionNormal;
		doAction += DoActionWakeKiller;
	}

    private void Update()
    {
		doAction?.Invoke();
    }

	private void DoActionNormal()
	{
		if (PauseManager.IsPaused) return;

		// Unscaled time keeps the killer delay and skip cooldown independent of Time.timeScale;
		// while paused the clock does not advance.
		InfiniteTime += Time.unscaledDeltaTime;

		if (_killerIsGhost && InfiniteTime > _killerDelay)
			_ghost.GhostUpdate(_playerRef.transform, ( InfiniteTime - _killerDelay));

		CheckSkipPattern();

		CheckWallDistance();
	}


	private void DoActionWakeKiller()
	{
		if (InfiniteTime >= _killerDelay)
		{
			// Removes itself once the delay has passed, so the wall is initialised once per run.
			doAction -= DoActionWakeKiller;
			_wall.Init(0f);
		}
	}

    private void SpawnStartPatterns()
    {
		// Init runs here lazily when the container has not been created yet.
		if (!_patternsContainer) Init();

		if (!_startPattern)
		{
			Debug.LogError("No start pattern");
			return;
		}

		StartCoroutine(SpawnStartPatternsCoroutine());
    }

	private System.Collections.IEnumerator SpawnStartPatternsCoroutine()
	{
		List<LevelPattern> toInitPatterns = new List<LevelPattern>();

		// All start patterns are placed first; each is activated later, one every
		// _timeBetweenStartSpawn seconds. EndInfiniteAnimation sets that to 0, so the rest are
		// activated on the following frames.
		for (int i = _nPatternsForward - 1; i >= 0; i--)
			toInitPatterns.Add(SpawnNextPattern(false));

		while(toInitPatterns.Count > 0)
		{
			InitPattern(toInitPatterns[0]);
			toInitPatterns.RemoveAt(0);
			yield return new WaitForSeconds(_timeBetweenStartSpawn);
		}
	}

	public LevelPattern SpawnNextPattern(bool autoInit = true)
	{
		if (!_patternsContainer)
		{
			Debug.LogError("Can't find patterns container");
			return null;
		}

		if (_spawnPool.Count == 0)
		{
			Debug.LogError("No pattern available");
			return null;
		}

		LevelPattern newPattern = null;

        int endIndex = -1;

		LevelPattern[] spawnPool = new LevelPattern[_spawnPool.Count];
		_spawnPool.CopyTo(spawnPool);
		int spawnPoolCount = spawnPool.Length;
		int counter = 0;
		// Candidates are tried in random order; the loop stops at the first one that offers an
		// allowed end.
		spawnPool.Shuffle();

		for (; counter < spawnPoolCount; counter++)
		{
			newPattern = spawnPool[counter];

			// A turn blocks another turn in the same direction while its cooldown is above 0. With
			// right blocked, a left end is tried on a coin flip if left is free, otherwise only a
			// forward end is accepted.
			if (_rightEndCooldown > 0)
			{
				if (_leftEndCooldown <= 0 && Random.Range(0f, 1f) > 0.5f)
				{
					if ((endIndex = newPattern.TryGetLeftEndIndex()) >= 0)
					{
						break;
					}
				}

				if ((endIndex = newPattern.TryGetForwardEndIndex()) < 0)
				{
					continue;
				}

				break;
			}

			// When both directions are free, the first shuffled candidate is taken at once and
			// endIndex is still -1 when passed to SetEndFromIndex.
			if (_leftEndCooldown <= 0)
				break;

			if (Random.Range(0f, 1f) > 0.5f)
			{
				if ((endIndex = newPattern.TryGetRightEndIndex()) >= 0)
				{
					break;
				}
			}

			if ((endIndex = newPattern.TryGetForwardEndIndex()) >= 0)
			{
				break;
			}
		}

		// The cooldowns are decremented before a new turn resets one. With _turnEndCooldown 2, the
		// two spawns after a left turn cannot turn left, and the third can.
		_leftEndCooldown--;
		_rightEndCooldown--;

		UpdatePools(newPattern);

		// The clone is placed at the previous pattern's end, so the chain stays continuous.
		_lastPattern = Instantiate(newPattern, _lastPattern.End.position, _lastPattern.End.rotation, _patternsContainer);
		_lastPattern.SetEndFromIndex(endIndex);

		if (_lastPattern.EndLocalForward == Vector3.left)
			_leftEndCooldown = _turnEndCooldown;
		else if (_lastPattern.EndLocalForward == Vector3.right)
			_rightEndCooldown = _turnEndCooldown;

		if (autoInit)
			InitPattern(_lastPattern);

		return _lastPattern;
	}
	private void InitPattern(LevelPattern pattern)
	{
		pattern.gameObject.SetActive(true);
		pattern.Init();
		pattern.OnEntry += LastPattern_OnEntry;
		_activePatterns.Add(pattern);

		// Ghost mode trims the chain to _maxPatterns here. Wall mode gives the spline to the wall
		// instead and removes patterns in Wall_OnReachEnd.
		if (_killerIsGhost)
			CleanActivePatterns();
		else
			_wall.AddSpline(pattern.spline);
	}

	/// <summary>
	/// <para>Update _spawnPool and _disabledPool with the new pattern</para>
	/// <para>_spawnPool.Remove(pattern);</para>
	/// <para>_disabledPool.Add(pattern);</para>
	/// <para>if current _disabledPool is full</para>
	/// <para>_disabledPool.RemoveAt(0);</para>
	/// <para>_spawnPool.Add(_disabledPool[0]);</para>
	/// </summary>
    private void UpdatePools(LevelPattern newPattern)
    {
		_disabledPool.Add(newPattern);
		_spawnPool.Remove(newPattern);

		// FIFO: once more than _maxDisabled prefabs are held back, the oldest returns to the spawn
		// pool.
		if (_disabledPool.Count > _maxDisabled)
		{
			_spawnPool.Add(_disabledPool[0]);
			_disabledPool.RemoveAt(0);
		}
    }

	/// <summary>
	/// <para>While _activePatterns.Count > _maxPatterns, remove _activePatterns[0]</para>
	/// </summary>
    private void CleanActivePatterns()
    {
		while(_activePatterns.Count > _maxPatterns)
			RemoveOldestPattern(_activePatterns[0]);
    }

	/// <summary>
	/// <para>Remove pattern from _activePatterns</para>
	/// <para>Remove pattern's OnEntry's callback from LastPattern_OnEntry</para>
	/// <para>Call pattern.Disappear()</para>
	/// <para> Destroy pattern gameObject (in 1 sec)</para>
	/// </summary>
	/// <param name="pattern"></param>
	private void RemoveOldestPattern(LevelPattern pattern)
	{
		// Removes index 0 whatever is passed, so callers must pass _activePatterns[0].
		_activePatterns.RemoveAt(0);
		pattern.OnEntry -= LastPattern_OnEntry;
		pattern.Disappear();

		Destroy(pattern.gameObject, 1f);
	}

    /// <summary>
    /// Requires at least one active pattern. The list is walked in chain order using each pattern's
    /// midpoint, and the walk stops at the first rise in distance; distances 30, 10, 25 return 1.
    /// </summary>
    private int GetClosestPatternIndex(Vector3 playerPos)
	{
		LevelPattern currPattern = _activePatterns[0];
		int count = _activePatterns.Count;
		float previousDistance = 0;

		for (int i = 0; i < count; i++)
		{
			currPattern = _activePatterns[i];
			float distance = Vector3.Distance(Vector3.Lerp(currPattern.End.position, currPattern.transform.position, 0.5f), playerPos);

            if (i == 0 || distance < previousDistance)
                previousDistance = distance;
            else if (distance > previousDistance)
                return i - 1;
        }
        return count - 1;
	}

	public void CheckSkipPattern()
	{
		// In ghost mode the check waits until the chain holds more than _nPatternsForward
		// patterns.
		if(_killerIsGhost && _activePatterns?.Count < _nPatternsForward + 1) return;

		if (InfiniteTime < _lastSkipTime + _skipCheckCooldown) return;

		// Example: 4 active and 2 forward give target 1, so a closest index of 2 or 3 means the
		// player is ahead of the chain and one pattern is added.
		int targetIndex = _activePatterns.Count - 1 - _nPatternsForward;
		// If player skipped a pattern
		if (GetClosestPatternIndex(_playerRef.transform.position) > targetIndex)
		{
			SpawnNextPattern(autoInit: true);
			_lastSkipTime = InfiniteTime;
		}
	}

	private void LastPattern_OnEntry(LevelPattern pattern)
	{
		if (_killerIsGhost)
		{
			if (_activePatterns.Count >= _maxPatterns)
			{
				// The entered pattern is searched from the newest; not finding it unsubscribes it
				// and skips the rest of the handler.
				int targetIndex = _activePatterns.Count - 1;
				for (; targetIndex >= 0; targetIndex--)
				{
					if (_activePatterns[targetIndex] == pattern) break;
					if (targetIndex == 0)
					{
						pattern.OnEntry -= LastPattern_OnEntry;
						Debug.LogError("Unknowned pattern");
						return;
					}
				}
				// Entering a pattern at or behind the target index unsubscribes it and spawns
				// nothing, and the entry event, skip timer and recentring are skipped.
				if (targetIndex <= _activePatterns.Count - 1 - _nPatternsForward)
				{
					pattern.OnEntry -= LastPattern_OnEntry;
					return;
				}
				// Example with max 4, forward 2, behind 1 and 4 active: entering index 3 leaves 2,
				// so one pattern is spawned; entering index 2 leaves 1, so none are.
				targetIndex -= _nPatternsBehind;
				while (targetIndex-- > 1)
					SpawnNextPattern(true);
			}
		}
		else
		{
			int index = _activePatterns.IndexOf(pattern);
			// Keeps at least _nPatternsForward patterns from the entered one to the end; with 3
			// active, entering index 2 spawns one.
			while (_activePatterns.Count - index < _nPatternsForward)
				SpawnNextPattern(true);
		}

		// Entering a pattern also restarts the skip cooldown.
		_lastSkipTime = InfiniteTime;
		onPatternEntry?.Invoke();

		CheckDistanceToCenter();
	}

	private void CheckWallDistance()
	{
		if (_playerRef != null)
			_wall.AdaptSpeedToTarget(_playerRef.transform.position);
	}

	private void CheckDistanceToCenter()
	{
		if (!_playerRef) return;

		// Once the player is more than _maxDistanceFromCenter from the origin and below height 20,
		// the player, wall and active patterns shift together horizontally. The player lands at
		// _playerStart's x and z, which keeps world coordinates bounded.
		if (_playerRef.transform.position.magnitude > _maxDistanceFromCenter && _playerRef.transform.position.y < 20)
		{
			Vector3 offset = _playerStart.position - _playerRef.transform.position;
			offset.y = 0;

			_playerRef.transform.position += offset;
			_wall.transform.position += offset;
			foreach (LevelPattern pattern in _activePatterns)
				pattern.transform.position += offset;
		}
	}

	private void CheckRemoveStart()
	{
		// In wall mode the first reach-end event only swaps this handler for Wall_OnReachEnd, so
		// later events remove patterns.
		if (!_killerIsGhost)
		{
			_wall.OnReachEnd -= CheckRemoveStart;
			_wall.OnReachEnd += Wall_OnReachEnd;
			return;
		}

		// In ghost mode the start pattern disappears, and this handler unsubscribes, once the
		// chain is full.
		if (_activePatterns.Count >= _maxPatterns)
		{
			onPatternEntry -= CheckRemoveStart;
			_startPattern.Disappear();
		}
	}

	private void OnPatternEntry()
	{
		SpawnNextPattern(true);
	}

	private void Wall_OnReachEnd()
	{
		RemoveOldestPattern(_activePatterns[0]);
		// After the oldest pattern goes, the chain is refilled to _nPatternsForward patterns.
		while(_activePatterns.Count < _nPatternsForward)
			SpawnNextPattern(true);
	}
}
