/*
 * Drives a grid-based player made of two cells: an anchor cell at logicPos and a second cell one
 * step along shapeDir. Input methods change the integer logical position and shape at once.
 * FixedUpdate then eases the transform toward them through slide, rotation, fall, jump and hang
 * stages, re-checking for falls between stages. Every logical step goes through SetLogicPos, which
 * refreshes the per-cell mask flags and tile events. A stack of snapshots, pushed before accepted
 * input, backs undo, and certain event tiles lock input and play a timed ending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    /// <summary>
    /// Grid cell the player logically occupies; the transform lags behind it and is animated toward
    /// it each physics step.
    /// </summary>
    protected Vector2Int logicPos = Vector2Int.zero;

    /// <summary>
    /// Set when a white mask covers the anchor cell. Together with curMasked2 (a black mask on the
    /// second cell), it makes that cell ignored by collision and support checks; both set means
    /// dead.
    /// </summary>
    protected bool curMasked1 = false;
    protected bool curMasked2 = false;

    [SerializeField]
    protected PlayerShape defaultShape = PlayerShape.Up;
    protected PlayerShape shape = PlayerShape.Up;
    /// <summary>
    /// Offset from the anchor cell to the second body cell, derived from shape by SetPlayerShape;
    /// it stays zero until that runs.
    /// </summary>
    protected Vector2Int shapeDir = Vector2Int.zero;
    [SerializeField]
    protected SpriteRenderer sprRenderer = null;
    [SerializeField]
    protected SpriteRenderer sprRendererCoverW = null;
    [SerializeField]
    protected SpriteRenderer sprRendererCoverB = null;
    [SerializeField]
    protected List<Sprite> playerSprites = new List<Sprite>();

    [SerializeField]
    protected Color maskedColor = new Color(1.0f, 1.0f, 1.0f, 0.8f);
    [SerializeField]
    protected Color unmaskedColor = Color.white;

    protected float curFallTime = 0.0f;
    /// <summary>
    /// Cells dropped in the current fall; compared against fallHeightForForcedRotateOnCollide on
    /// landing.
    /// </summary>
    protected int curFallHeight = 0;
    protected int lastFallHeight = 0;

    [SerializeField]
    protected AnimationCurve fallSpeedCurve = null;

    protected int curJumpHeight = 0;
    protected float curJumpTime = 0.0f;
    [SerializeField]
    protected AnimationCurve jumpSpeedCurve = null;

    /// <summary>
    /// Seconds the player hangs at the top of a jump before falling; another jump is blocked while
    /// it is positive.
    /// </summary>
    protected float curJumpFloatTime = 0.0f;

    /// <summary>
    /// Scratch set reused by EachBodyDir so it never adds to the set it is iterating.
    /// </summary>
    protected HashSet<Vector2Int> tempPosSet = new HashSet<Vector2Int>();

    [SerializeField, Range(0.1f, 100.0f)]
    protected float horizontalSpeed = 1.0f;

    /// <summary>
    /// A non-positive value disables forced rotation on landing; otherwise a fall of at least this
    /// many cells tips the player downward when it lands.
    /// </summary>
    [SerializeField, Range(-1, 10)]
    protected int fallHeightForForcedRotateOnCollide = -1;
    [SerializeField, Range(-1, 10)]
    protected int fallHeightForForcedRotateOnFall = -1;
    [SerializeField, Range(0.1f, 100.0f)]
    protected float fallSpeedScale = 1.0f;

    [SerializeField, Range(1, 5)]
    protected int maxJumpHeight = 2;
    [SerializeField, Range(0.1f, 100.0f)]
    protected float jumpSpeedScale = 1.0f;
    [SerializeField, Range(0.0f, 5.0f)]
    protected float maxJumpFloatTime = 0.2f;

    /// <summary>
    /// Gap between drawn and logical position beyond which the cells being passed through still
    /// count as occupied, and below which rotation is allowed.
    /// </summary>
    [SerializeField, Range(0.0f, 1.0f)]
    protected float moveInAdvanceThreshold = 0.2f;
    [SerializeField]
    protected bool restrictUpRotation = false;
    [SerializeField]
    protected bool restrictDownRotation = false;
    /// <summary>
    /// When true, blocked moves turn into rotations only if the input call passes trigger = true.
    /// </summary>
    [SerializeField]
    protected bool rotateMustInputTrigger = true;
    [SerializeField, Range(0.1f, 100.0f)]
    protected float rotateMoveSpeed = 1.0f;
    protected bool isRotating = false;

    [Serializable]
    public struct StateSnapshot
    {
        public Vector2Int pos;
        public PlayerShape shape;
    }
    /// <summary>
    /// Undo history. It is kept non-empty by the forced push in Awake and by event handling,
    /// because Peek throws on an empty stack.
    /// </summary>
    protected Stack<StateSnapshot> stateSnapshots = new Stack<StateSnapshot>();
    [SerializeField, Range(0.1f, 100.0f)]
    protected float autoRecordInterval = 2.0f;
    /// <summary>
    /// Time of the last snapshot; moved back by autoRecordInterval to let the next input record at
    /// once.
    /// </summary>
    protected float lastRecordTime = 0.0f;

    protected int undoCount = 0;

    /// <summary>
    /// While set, movement, jump and undo inputs are ignored; event tiles switch it on and off.
    /// </summary>
    protected bool isBusy = false;

    protected bool triggeredEvent1 = false;
    protected bool triggeredEvent2 = false;
    protected bool triggeredEvent3 = false;
    /// <summary>
    /// Counts collected Event4 pickups, shown after the finish time.
    /// </summary>
    protected int triggeredEvent4Count = 0;

    /// <summary>
    /// Zero means the run has not started; the first non-forced recorded input sets it.
    /// </summary>
    protected float startTime = 0.0f;
    protected float finishTime = 0.0f;
    [SerializeField]
    protected TextMeshPro scoreText = null;
    [SerializeField]
    protected List<SpriteRenderer> creditSprs = null;

    public Vector2Int LogicPos => logicPos;

    protected void InitLogicPos()
    {
        // Rounds the placed transform to the nearest grid cell, e.g. (2.4, -0.6) becomes (2, -1),
        // then snaps the transform onto it.
        var curPos = transform.localPosition;
        SetLogicPos(new Vector2Int(Mathf.RoundToInt(curPos.x), Mathf.RoundToInt(curPos.y)));
        FinishAnimImmediately();
    }

    public void SetLogicPos(Vector2Int pos)
    {
        logicPos = pos;
        // Every logical step refreshes masks, cover colours and tile events, so events fire on
        // each cell entered, including every fall and jump step.
        RefreshLogicPos();
    }

    /// <summary>
    /// Cancels any in-flight animation: snaps the transform onto logicPos, clears rotation and
    /// every fall, jump and hang timer, then checks for a new fall before refreshing sprites and
    /// masks.
    /// </summary>
    public void FinishAnimImmediately()
    {
        var localPos = transform.localPosition;
        localPos.x = logicPos.x;
        localPos.y = logicPos.y;
        transform.localPosition = localPos;
        transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));

        curMasked1 = false;
        curMasked2 = false;
        curFallTime = 0.0f;
        curFallHeight = 0;
        curJumpHeight = 0;
        curJumpTime = 0.0f;
        curJumpFloatTime = 0.0f;
        isRotating = false;

        // Restarts the auto-record interval so no snapshot is taken right after a snap.
        lastRecordTime = Time.time;

        // With the transform now on the grid IsFloating is false, so an unsupported player begins
        // falling from here.
        CheckFall();
        RefreshSprite();
        RefreshLogicPos();
    }

    public void RefreshLogicPos()
    {
        RefreshPlayerMask();
        RefreshCoverSprites();
        CheckTriggerEvent();
    }

    /// <summary>
    /// Dead only when both cells are masked; a dead player cannot move, jump, rotate or
    /// auto-record.
    /// </summary>
    protected bool IsDead => curMasked1 && curMasked2;
    public void RefreshPlayerMask()
    {
        // The anchor checks white masks and the second cell black masks, so shapeDir must be
        // current before this runs.
        curMasked1 = MapManager.Inst.AnyMaskAt(ItemType.MaskW, logicPos);
        curMasked2 = MapManager.Inst.AnyMaskAt(ItemType.MaskB, logicPos + shapeDir);
    }

    public PlayerShape Shape => shape;
    public void SetPlayerShape(PlayerShape shape)
    {
        this.shape = shape;
        this.shapeDir = Utils.PlayerShape2Dir(this.shape);

        RefreshSprite();
    }

    public void RefreshSprite()
    {
        // PlayerShape values start at 1, so Left (2) picks index 1 here, 5 for the white cover and
        // 9 for the black cover.
        sprRenderer.sprite = playerSprites[((int)shape) - 1];
        sprRendererCoverW.sprite = playerSprites[((int)shape) - 1 + 4];
        sprRendererCoverB.sprite = playerSprites[((int)shape) - 1 + 8];
        RefreshCoverSprites();
    }

    public void RefreshCoverSprites()
    {
        sprRendererCoverW.color = curMasked1 ? maskedColor : unmaskedColor;
        sprRendererCoverB.color = curMasked2 ? maskedColor : unmaskedColor;
    }

    /// <summary>
    /// Predicate applied to one grid cell by EveryBodyPos and AnyBodyPos.
    /// </summary>
    public delegate bool CheckPosDelegate(Vector2Int pos);
    /// <summary>
    /// Builds, eagerly, the set of offsets from logicPos that count as the body, leaving out masked
    /// cells when excludeMasked is set. While the drawn position is more than
    /// moveInAdvanceThreshold from the logical one, cells one step back toward the drawn position
    /// are added too. This way a body still passing through them blocks and is supported there.
    /// </summary>
    public IEnumerable<Vector2Int> EachBodyDir(bool excludeMasked = false)
    {
        var dirSet = new HashSet<Vector2Int>();

        if (!excludeMasked || !curMasked1)
        {
            dirSet.Add(Vector2Int.zero);
        }
        if (!excludeMasked || !curMasked2)
        {
            dirSet.Add(shapeDir);
        }

        // Example: logic y 3, drawn y 3.5, threshold 0.2. The gap of 0.5 exceeds the threshold and
        // logic is below, so each offset gains a copy shifted up.
        if (Mathf.Abs(logicPos.y - transform.localPosition.y) > moveInAdvanceThreshold)
        {
            tempPosSet.Clear();
            if (logicPos.y < transform.localPosition.y)
            {
                foreach (var dirOff in dirSet)
                {
                    tempPosSet.Add(dirOff + Vector2Int.up);
                }
            }
            else if (logicPos.y > transform.localPosition.y)
            {
                foreach (var dirOff in dirSet)
                {
                    tempPosSet.Add(dirOff + Vector2Int.down);
                }
            }

            foreach (var dirOff in tempPosSet)
            {
                dirSet.Add(dirOff);
            }
            tempPosSet.Clear();
        }

        // Runs on the set already grown vertically, so a diagonal move also adds the corner cell.
        if (Mathf.Abs(logicPos.x - transform.localPosition.x) > moveInAdvanceThreshold)
        {
            tempPosSet.Clear();
            if (logicPos.x < transform.localPosition.x)
            {
                foreach (var dirOff in dirSet)
                {
                    tempPosSet.Add(dirOff + Vector2Int.right);
                }
            }
            else if (logicPos.x > transform.localPosition.x)
            {
                foreach (var dirOff in dirSet)
                {
                    tempPosSet.Add(dirOff + Vector2Int.left);
                }
            }

            foreach (var dirOff in tempPosSet)
            {
                dirSet.Add(dirOff);
            }
            tempPosSet.Clear();
        }

        return dirSet;
    }
    /// <summary>
    /// Offsets are computed when enumeration starts, against the logicPos and transform at that
    /// moment.
    /// </summary>
    public IEnumerable<Vector2Int> EachBodyPos(bool excludeMasked = false)
    {
        foreach (var dirOff in EachBodyDir(excludeMasked))
        {
            yield return logicPos + dirOff;
        }
    }

    /// <summary>
    /// Returns true for an empty body set, e.g. when excludeMasked drops both masked cells.
    /// </summary>
    public bool EveryBodyPos(CheckPosDelegate checkPos, bool excludeMasked = false)
    {
        foreach (var pos in EachBodyPos(excludeMasked))
        {
            if (!checkPos(pos))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Returns false for an empty body set.
    /// </summary>
    public bool AnyBodyPos(CheckPosDelegate checkPos, bool excludeMasked = false)
    {
        foreach (var pos in EachBodyPos(excludeMasked))
        {
            if (checkPos(pos))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shape goes first because InitLogicPos refreshes masks through shapeDir. The forced record
    /// gives undo its first snapshot without starting the run clock.
    /// </summary>
    protected void Awake()
    {
        SetPlayerShape(defaultShape);
        InitLogicPos();

        AutoRecordBeforeInput(true);

        AudioManager.Inst.PlayAudio("Bgm");
    }

    /// <summary>
    /// IsMoving looks only at x, and IsFalling and IsJumping only at y, so horizontal and vertical
    /// motion are tracked separately.
    /// </summary>
    public bool IsMoving => (transform.localPosition.x != logicPos.x);
    public bool IsFalling => (transform.localPosition.y > logicPos.y);
    public bool IsJumping => (!IsRotating && (transform.localPosition.y < logicPos.y));
    public bool IsFloating => (transform.localPosition.y != logicPos.y) || (curJumpFloatTime > 0.0f);
    public bool IsJumpFloating => (curJumpFloatTime > 0.0f);
    public bool IsRotating => isRotating;

    protected void Update()
    {
    }

    /// <summary>
    /// Falls start only when there is no slide or rotation; UpdateDoFall then also requires no
    /// vertical motion.
    /// </summary>
    protected void CheckFall()
    {
        if (IsMoving || IsRotating)
        {
            return;
        }

        UpdateDoFall();
    }

    protected void UpdateHorizontalMove(float deltaTime)
    {
        if (!IsMoving)
        {
            return;
        }

        if (IsRotating)
        {
            return;
        }

        var localPos = transform.localPosition;
        localPos.x = Utils.ValueApproach(localPos.x, logicPos.x, horizontalSpeed * deltaTime, out var _);
        transform.localPosition = localPos;

        // Once the slide ends, check at once for stepping off a ledge.
        if (!IsMoving)
        {
            UpdateDoFall();
        }
    }

    /// <summary>
    /// Stage order matters: CheckFall runs between stages so that a fall started by a finished
    /// slide or rotation is animated in the same step.
    /// </summary>
    protected void FixedUpdate()
    {
        CheckFall();
        UpdateHorizontalMove(Time.fixedDeltaTime);
        UpdateRotateMove(Time.fixedDeltaTime);
        CheckFall();
        UpdateVerticalMove(Time.fixedDeltaTime);
        UpdateJumpFloat(Time.fixedDeltaTime);
        CheckFall();
    }

    protected void UpdateVerticalMove(float deltaTime)
    {
        if (!IsFloating)
        {
            return;
        }

        if (IsRotating)
        {
            return;
        }

        if (IsFalling)
        {
            curFallTime += deltaTime;
            curJumpTime = 0.0f;

            // Speed is the curve sampled at elapsed fall time times the scale, so the fall speeds
            // up as the curve rises; times deltaTime it gives this step's distance.
            var speed = Utils.CurveValue(fallSpeedCurve, curFallTime, fallSpeedScale);
            if (UpdateFallMove(speed * deltaTime))
            {
                curFallTime = 0.0f;
                lastFallHeight = curFallHeight;
                curFallHeight = 0;

                // Example: a threshold of 2 and a landing after 3 cells tips the player downward;
                // CanRotate(true) ignores the gap to the drawn position.
                if ((fallHeightForForcedRotateOnCollide > 0) && (lastFallHeight >= fallHeightForForcedRotateOnCollide) && CanRotate(true))
                {
                    CheckMoveWithRotate(Vector2Int.down);
                    return;
                }
            }
            else
            {
                if (!IsFloating)
                {
                    // Covers a step that reported no landing yet left the player settled,
                    // resetting fall state the same way as a landing.
                    Debug.LogWarning("??? !IsFloating");
                    curFallTime = 0.0f;
                    lastFallHeight = curFallHeight;
                    curFallHeight = 0;

                    if ((fallHeightForForcedRotateOnCollide > 0) && (lastFallHeight >= fallHeightForForcedRotateOnCollide) && CanRotate(true))
                    {
                        CheckMoveWithRotate(Vector2Int.down);
                        return;
                    }
                }
            }
        }
        else if (IsJumping)
        {
            var moveDir = Vector2Int.up;
            curJumpTime += deltaTime;
            curFallTime = 0.0f;
            curFallHeight = 0;

            var speed = Utils.CurveValue(jumpSpeedCurve, curJumpTime, jumpSpeedScale);
            // When the drawn position reaches the target cell, the player either rises one more
            // cell or ends the rise. Example with maxJumpHeight 2: DoMoveUp sets height 1. On
            // arrival, 1 < 2 and the cells above are clear, so logic rises to height 2. On the
            // next arrival the rise ends and the hang timer starts.
            if (UpdateJumpMove(speed * deltaTime))
            {
                if ((curJumpHeight < maxJumpHeight) && EveryBodyPos((pos) => { return MapManager.Inst.CanMoveOrPush(pos, moveDir); }, true))
                {
                    SetLogicPos(logicPos + moveDir);
                    curJumpHeight += 1;
                }
                else
                {
                    // Reaching the cap or being blocked overhead both start the hang time.
                    curJumpTime = 0.0f;
                    curJumpHeight = 0;
                    curJumpFloatTime = maxJumpFloatTime;
                }
            }
            else
            {
                if (!IsJumping)
                {
                    Debug.LogWarning("??? !IsJumping");
                    curJumpTime = 0.0f;
                    curJumpHeight = 0;
                    curJumpFloatTime = maxJumpFloatTime;
                }
            }
        }
    }

    /// <summary>
    /// Moves the drawn y toward logicPos.y by fallDist. On arrival with no support under any
    /// unmasked cell, it drops logicPos one more cell and retries with the same distance from the
    /// unchanged transform. deep caps this at two extra cells, then reports a landing anyway,
    /// leaving CheckFall to start a new fall.
    /// </summary>
    protected bool UpdateFallMove(float fallDist, int deep = 0)
    {
        var curPos = transform.localPosition;
        curPos.y = Utils.ValueApproach(curPos.y, logicPos.y, fallDist, out var arrived);

        if (arrived)
        {
            if (AnyBodyPos((pos) => { return MapManager.Inst.CanSupportStand(pos + Vector2Int.down); }, true) || (deep >= 2))
            {
                transform.localPosition = curPos;
                return true;
            }
            else
            {
                SetLogicPos(logicPos + Vector2Int.down);
                curFallHeight += 1;
                return UpdateFallMove(fallDist, deep + 1);
            }
        }
        else
        {
            transform.localPosition = curPos;
            return false;
        }
    }

    /// <summary>
    /// Only reports arrival; the caller decides whether to rise further.
    /// </summary>
    protected bool UpdateJumpMove(float jumpDist)
    {
        var curPos = transform.localPosition;
        curPos.y = Utils.ValueApproach(curPos.y, logicPos.y, jumpDist, out var arrived);
        transform.localPosition = curPos;
        return arrived;
    }

    /// <summary>
    /// Horizontal input needs only x to be settled, so the player can steer while falling or
    /// jumping; jumping needs y settled and no hang time left.
    /// </summary>
    public bool CanMove() => !isBusy && !IsDead && !isRotating && (transform.localPosition.x == logicPos.x);
    public bool CanJump() => !isBusy && !IsDead && !isRotating && (transform.localPosition.y == logicPos.y) && !IsJumpFloating;
    public void DoMoveLeft(bool trigger = false)
    {
        if (!CanMove())
        {
            return;
        }

        DoMoveHorizontal(Vector2Int.left, trigger);
    }
    public void DoMoveRight(bool trigger = false)
    {
        if (!CanMove())
        {
            return;
        }

        DoMoveHorizontal(Vector2Int.right, trigger);
    }
    protected void DoMoveHorizontal(Vector2Int moveDir, bool trigger = false)
    {
        if (!CanMove())
        {
            return;
        }

        // Masked cells are skipped, so they pass through blockers. Any blocked unmasked cell turns
        // the input into a rotation attempt instead.
        if (EveryBodyPos((pos) => { return MapManager.Inst.CanMoveOrPush(pos, moveDir); }, true))
        {
            // Recording happens before the change, so the snapshot holds the state that undo
            // returns to.
            AutoRecordBeforeInput();
            SetLogicPos(logicPos + moveDir);
            return;
        }
        else
        {
            if (!rotateMustInputTrigger || trigger)
            {
                if (CanRotate())
                {
                    AutoRecordBeforeInput();
                    CheckMoveWithRotate(moveDir);
                }
            }
        }
    }

    public void DoMoveUp(bool trigger = false)
    {
        if (!CanJump())
        {
            return;
        }

        var moveDir = Vector2Int.up;

        if (EveryBodyPos((pos) => { return MapManager.Inst.CanMoveOrPush(pos, moveDir); }, true))
        {
            AutoRecordBeforeInput();
            SetLogicPos(logicPos + moveDir);
            // Counts as the first cell of the jump; UpdateVerticalMove continues the rise up to
            // maxJumpHeight.
            curJumpHeight = 1;
            return;
        }
        else
        {
            if (!restrictUpRotation)
            {
                if (!rotateMustInputTrigger || trigger)
                {
                    if (CanRotate())
                    {
                        AutoRecordBeforeInput();
                        CheckMoveWithRotate(moveDir);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Down never moves the player; it only tries to tip the body downward.
    /// </summary>
    public void DoMoveDown(bool trigger = false)
    {
        if (!CanMove())
        {
            return;
        }

        var moveDir = Vector2Int.down;

        if (!restrictDownRotation)
        {
            if (!rotateMustInputTrigger || trigger)
            {
                if (CanRotate())
                {
                    AutoRecordBeforeInput();
                    CheckMoveWithRotate(moveDir);
                }
            }
        }
    }

    /// <summary>
    /// Tries a pivot when exactly one cell can go in moveDir; a masked cell always counts as able.
    /// If only the anchor can move, it steps and the second cell swings back onto the old anchor.
    /// If only the second cell can move, the anchor steps onto it and the body turns to point along
    /// moveDir.
    /// </summary>
    protected bool CheckMoveWithRotate(Vector2Int moveDir)
    {
        if (IsDead)
        {
            return false;
        }

        var canMove1 = curMasked1 || MapManager.Inst.CanMoveOrPush(logicPos, moveDir);
        var canMove2 = curMasked2 || MapManager.Inst.CanMoveOrPush(logicPos + shapeDir, moveDir);

        if (canMove1 && (!canMove2))
        {
            StartMoveWithRotate(moveDir, -shapeDir);
            return true;
        }
        else if ((!canMove1) && canMove2)
        {
            StartMoveWithRotate(shapeDir, moveDir);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts a one-cell fall when the player is settled and no unmasked cell has support below;
    /// UpdateVerticalMove animates it.
    /// </summary>
    protected void UpdateDoFall()
    {
        if (IsFloating)
        {
            return;
        }

        if (EveryBodyPos((pos) => { return !MapManager.Inst.CanSupportStand(pos + Vector2Int.down); }, true))
        {
            SetLogicPos(logicPos + Vector2Int.down);
            curFallHeight = 1;
            RefreshLogicPos();
        }
    }

    /// <summary>
    /// Counts hang time down. Support under any unmasked cell ends it early, and expiry hands over
    /// to UpdateDoFall.
    /// </summary>
    protected void UpdateJumpFloat(float deltaTime)
    {
        if (curJumpFloatTime > 0.0f)
        {
            curJumpFloatTime = Mathf.Max(0.0f, curJumpFloatTime - deltaTime);
            if (curJumpFloatTime > 0.0f)
            {
                if (AnyBodyPos((pos) => { return MapManager.Inst.CanSupportStand(pos + Vector2Int.down); }, true))
                {
                    curJumpFloatTime = 0.0f;
                }
            }
            else
            {
                UpdateDoFall();
            }
        }
    }

    /// <summary>
    /// Unless ignoreMoveInAdvance is set, rotation needs the drawn position within
    /// moveInAdvanceThreshold of the logical one: with 0.2, a gap of 0.15 passes and 0.3 does not.
    /// </summary>
    public bool CanRotate(bool ignoreMoveInAdvance = false) => (!IsDead && !isRotating) && (ignoreMoveInAdvance || ((logicPos - (Vector2)transform.localPosition).magnitude < moveInAdvanceThreshold));
    /// <summary>
    /// The anchor moves by moveDir1, and the new shape direction is shapeDir + moveDir2 - moveDir1.
    /// Example: shape up, moveDir1 right, moveDir2 down gives (0,1)+(0,-1)-(1,0) = left, so the
    /// second cell lands on the old anchor. Parallel inputs, or a result that is not a unit step,
    /// are ignored.
    /// </summary>
    protected void StartMoveWithRotate(Vector2Int moveDir1, Vector2Int moveDir2)
    {
        if ((moveDir1.x == moveDir2.x) || (moveDir1.y == moveDir2.y))
        {
            return;
        }

        var fromDir = shapeDir;
        var fromOff = Vector2Int.zero;
        var toDir = fromDir + moveDir2 - (fromOff + moveDir1);
        if (toDir.magnitude != 1.0f)
        {
            return;
        }

        SetPlayerShape(Utils.PlayerDir2Shape(toDir));
        SetLogicPos(logicPos + moveDir1);

        // The transform is turned back by the angle change (up 90 to left 180 gives -90), so the
        // sprite starts in its old orientation and UpdateRotateMove unwinds it to zero.
        var fromAngle = Utils.Dir2Angle(fromDir);
        var toAngle = Utils.Dir2Angle(toDir);
        var deltaAngle = -(toAngle - fromAngle);
        transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, deltaAngle));

        isRotating = true;

        AudioManager.Inst.PlayAudio("Rotate");
    }

    /// <summary>
    /// Degrees per second, matched to rotateMoveSpeed cells per second so a 90-degree turn and a
    /// one-cell slide end together; at 1.0 both take one second.
    /// </summary>
    protected float RotateSpeed => 90.0f * rotateMoveSpeed;
    protected void UpdateRotateMove(float deltaTime)
    {
        if (IsRotating)
        {
            if (transform.localRotation.eulerAngles.z != 0.0f)
            {
                var curPos = transform.localPosition;
                curPos.x = Utils.ValueApproach(curPos.x, logicPos.x, rotateMoveSpeed * deltaTime, out var _);
                curPos.y = Utils.ValueApproach(curPos.y, logicPos.y, rotateMoveSpeed * deltaTime, out var _);
                transform.localPosition = curPos;

                float deltaAngle = transform.localRotation.eulerAngles.z;
                // eulerAngles.z lies in [0, 360); mapping 270 to -90 makes the approach to zero
                // take the short way.
                if (deltaAngle >= 180.0f)
                {
                    deltaAngle -= 360.0f;
                }
                deltaAngle = Utils.ValueApproach(deltaAngle, 0.0f, RotateSpeed * deltaTime, out var arrived);
                transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, deltaAngle));

                if (arrived)
                {
                    isRotating = false;
                    // The position is snapped at the end because the slide may still be short of
                    // logicPos when the angle arrives.
                    transform.localPosition = (Vector3Int)logicPos;
                }
            }
            else
            {
                isRotating = false;
                transform.localPosition = (Vector3Int)logicPos;
            }
        }
    }

    /// <summary>
    /// With available set, the timestamp is moved back one interval so the time check in
    /// CanAutoRecord passes at once.
    /// </summary>
    protected void ResetLastRecordTime(bool available)
    {
        lastRecordTime = Time.time;
        if (available)
        {
            lastRecordTime -= autoRecordInterval;
        }
    }

    /// <summary>
    /// Records only when settled, changed from the top snapshot, and at least autoRecordInterval
    /// after the last one, so rapid inputs share one snapshot.
    /// </summary>
    protected bool CanAutoRecord()
    {
        if (IsDead || IsMoving || IsFloating || IsRotating)
        {
            return false;
        }

        var snapshot = stateSnapshots.Peek();
        if ((snapshot.pos == logicPos) && (snapshot.shape == shape))
        {
            return false;
        }

        if (Time.time - lastRecordTime < autoRecordInterval)
        {
            return false;
        }

        return true;
    }

    protected void AutoRecordBeforeInput(bool forced = false)
    {
        if (forced || CanAutoRecord())
        {
            stateSnapshots.Push(new StateSnapshot() { pos = logicPos, shape = shape });
            ResetLastRecordTime(false);
        }

        // The first real input starts the run clock; the forced records from Awake and events do
        // not.
        if (!forced)
        {
            if (startTime == 0.0f)
            {
                OnGameStart();
            }
        }
    }
    /// <summary>
    /// Leaves the stack empty, so callers must push again before any Peek.
    /// </summary>
    protected void ClearRecords()
    {
        stateSnapshots.Clear();
        ResetLastRecordTime(true);
    }

    /// <summary>
    /// Restores the top snapshot, or the one below it when the top equals the current state, so
    /// repeated undo keeps stepping back; the bottom snapshot is never popped.
    /// </summary>
    public void DoUndo()
    {
        if (isBusy)
        {
            return;
        }

        undoCount += 1;
        // Lets the next input record right away, so the state reached after an undo can itself be
        // returned to.
        ResetLastRecordTime(true);

        var snapshot = stateSnapshots.Peek();
        if ((stateSnapshots.Count > 1) && (snapshot.pos == logicPos) && (snapshot.shape == shape))
        {
            stateSnapshots.Pop();
            snapshot = stateSnapshots.Peek();
        }
        SetPlayerShape(snapshot.shape);
        SetLogicPos(snapshot.pos);
        FinishAnimImmediately();

        // If the restored state starts a fall at once, that snapshot is dropped so the next undo
        // goes further back instead of landing on it again.
        if ((stateSnapshots.Count > 1) && IsFloating)
        {
            stateSnapshots.Pop();
        }
    }

    public bool IsBusy => isBusy;

    /// <summary>
    /// True when either body cell holds a tile of the given type, masked or not.
    /// </summary>
    protected bool CheckCurEvent(ItemType type)
    {
        if (MapManager.Inst.AnyTileAt(type, logicPos))
        {
            return true;
        }
        if (MapManager.Inst.AnyTileAt(type, logicPos + shapeDir))
        {
            return true;
        }
        return false;
    }
    protected void CheckTriggerEvent()
    {
        // Event1 fires once and locks input until Event2 is reached.
        if (!triggeredEvent1)
        {
            if (CheckCurEvent(ItemType.Event1))
            {
                triggeredEvent1 = true;

                isBusy = true;

                AudioManager.Inst.PlayAudio("Sheep");
            }
        }

        if (!triggeredEvent2)
        {
            if (CheckCurEvent(ItemType.Event2))
            {
                // Event2 unlocks input and makes the current state the only undo point.
                triggeredEvent2 = true;

                isBusy = false;
                ClearRecords();
                AutoRecordBeforeInput(true);
            }
        }

        if (!triggeredEvent3)
        {
            if (CheckCurEvent(ItemType.Event3))
            {
                triggeredEvent3 = true;
                // Both cells are cleared because either may hold the tile.
                MapManager.Inst.RemoveTile(ItemType.Event3, logicPos);
                MapManager.Inst.RemoveTile(ItemType.Event3, logicPos + shapeDir);
                OnGameFinish();
            }
        }

        // Event4 repeats for every tile; the count rises once per check even when both cells hold
        // one.
        if (CheckCurEvent(ItemType.Event4))
        {
            triggeredEvent4Count += 1;
            MapManager.Inst.RemoveTile(ItemType.Event4, logicPos);
            MapManager.Inst.RemoveTile(ItemType.Event4, logicPos + shapeDir);
            AudioManager.Inst.PlayAudio("Get");
        }
    }

    protected void OnGameStart()
    {
        startTime = Time.time;
    }

    protected void OnGameFinish()
    {
        finishTime = Time.time;
        isBusy = true;

        AudioManager.Inst.StopAudio("Bgm");
        AudioManager.Inst.PlayAudio("Win");

        StartCoroutine(StartEndAnim());
    }
    /// <summary>
    /// After a pause, shows elapsed time as minutes:seconds.milliseconds plus the pickup count,
    /// e.g. 75250 ms with 3 pickups reads 1:15.250 +3. It then reveals three credit sprites in
    /// turn, so creditSprs needs at least three entries.
    /// </summary>
    protected IEnumerator StartEndAnim()
    {
        yield return new WaitForSeconds(1.0f);

        int costMS = (int)((finishTime - startTime) * 1000.0f);
        scoreText.SetText(string.Format("{0}:{1}.{2}  +{3}", Mathf.FloorToInt(costMS / 1000 / 60), (Mathf.FloorToInt(costMS / 1000) % 60).ToString().PadLeft(2, '0'), (costMS % 1000).ToString().PadLeft(3, '0'), triggeredEvent4Count));
        scoreText.color = Color.white;

        yield return new WaitForSeconds(1.0f);
        creditSprs[0].gameObject.SetActive(true);
        creditSprs[1].gameObject.SetActive(true);

        yield return new WaitForSeconds(2.0f);
        creditSprs[2].gameObject.SetActive(true);
        AudioManager.Inst.PlayAudio("Sheep");
    }
}
