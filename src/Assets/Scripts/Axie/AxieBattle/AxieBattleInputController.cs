/*
 * Runs one player's turn on a gem-swapping battle board, either from mouse input or from an
 * automatic opponent. Update does work only while isActive is true. In manual mode, WaitForInput
 * turns a click or a drag into a swap of two adjacent gems. In auto mode, per-axie weights are
 * built once, the current axie's weights and skill policy are fetched, a skill cast may be queued,
 * then a move is searched for and played in two timed steps. Both paths share the selection state
 * through SelectGem and RemoveSelection, and every swap or skill cast calls SetActive(false), so
 * the turn resumes only when SetActive(true) is called from outside.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;

public class AxieBattleInputController : MonoBehaviour
{
    /// <summary>
    /// When true, Update plays the turn through the AI methods instead of reading the mouse.
    /// </summary>
    public bool isAuto = false;
    /// <summary>
    /// While either blocker is active, WaitForInput ignores the pointer entirely, including hover.
    /// </summary>
    public GameObject tipsBlocker;
    public GameObject settingsBlocker;

    /// <summary>
    /// Moved onto whichever gem the pointer is over, and parked at (-15, -15) when the pointer is
    /// over anything else.
    /// </summary>
    public GameObject cursorBox; //reference to the game object to be generated when selecting a tile cursorbox
    /// <summary>
    /// Template cloned by SelectGem as a child of the board to mark the selected gem.
    /// </summary>
    public GameObject selectedBoxRef; //reference to the game object to be generated when selecting a tile cursorbox
    public BoardState board;

    public EventSystem eventSystem;
    public AxieBattleUIController uiController;

    /// <summary>
    /// Easy uses the first move found by AutoFindMove; any other value scores every move in
    /// AutoFindBestMove. It also chooses which weight set CalculateAIPriority builds.
    /// </summary>
    public AIType aiType;
    public PlayerState player;
    /// <summary>
    /// Built once by CalculateAIPriority; each value holds four weights indexed like the move's
    /// exploded-gem counts.
    /// </summary>
    public Dictionary<AxieState, int[]> axieMultiplierMap;
    public Dictionary<AxieState, SkillAIType> axieSkillAITypeMap;
    /// <summary>
    /// Refreshed each auto frame from axieMultiplierMap for the current axie and read by
    /// CheckBoardMoveValue.
    /// </summary>
    public int[] multiplierPerType;
    public SkillAIType skillAIType;

    //instantiated objects
    public GameObject selectedBox;

    //references
    public GemState selectedGem = null;
    /// <summary>
    /// Source and destination of the AI's chosen swap, set together by SetMove and consumed by
    /// AutoPlayMove.
    /// </summary>
    public GemState fromGem = null;
    public GemState targetGem = null;

    //flag
    public bool isFoundMove = false;
    /// <summary>
    /// False during the select-delay phase of AutoPlayMove and true during the swap-delay phase.
    /// </summary>
    public bool isPlayingMove = false;
    public bool isPlayingSkill = false;

    //timer
    public float skillCastDelayTime = 1.0f;
    /// <summary>
    /// Seconds SetMove waits before the AI highlights its gem; swapDelayTime is how long the
    /// highlight stays before the swap.
    /// </summary>
    public float selectDelayTime = 2.0f;
    public float swapDelayTime = 1.0f;
    /// <summary>
    /// Counted down by Time.deltaTime in AutoPlayMove and reloaded at each phase change.
    /// </summary>
    public float currTimer;

    public bool isActive = false;
    public GraphicRaycaster raycaster;

    /// <summary>
    /// Set by any click while nothing is selected and cleared on release; while set, hovering a
    /// valid neighbour swaps without a second click.
    /// </summary>
    public bool mouseDown = false;
    /// <summary>
    /// Guards CalculateAIPriority so the maps are built only once unless this flag is reset.
    /// </summary>
    public bool priorityCalculated = false;

    /// <summary>
    /// Makes AutoSkill decide only once per activation, so a Random policy rolls once per turn
    /// rather than once per frame.
    /// </summary>
    public bool evaluatedSkillThisTurn = false;

    /// <summary>
    /// Handles hover, click-to-swap and drag-to-swap for the human player. A swap needs an existing
    /// selection, an orthogonally adjacent target of a different gem type, and board approval.
    /// </summary>
    private void WaitForInput()
    {
        if (!tipsBlocker.activeSelf && !settingsBlocker.activeSelf)
        {
            // Converts the mouse to world space; a raycast with zero direction and zero distance
            // acts as a point test at the cursor.
            Vector2 rayOrigin = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.zero, 0f);
            if (hit)
            {
                if (hit.transform.GetComponent<GemState>() != null)
                {
                    // Copies the hit's local position, so the cursor sits on the gem only while
                    // both share the same parent space.
                    cursorBox.transform.localPosition = hit.transform.localPosition;
                    cursorBox.SetActive(true);
                }
                else
                {
                    cursorBox.SetActive(false);
                    cursorBox.transform.localPosition = new Vector3(-15f, -15f, 0);
                }
                // A click with a gem already selected tries a swap; a click with nothing selected
                // starts a selection.
                if (Input.GetMouseButtonDown(0))
                {
                    if (selectedGem != null)
                    {
                        if (hit.transform.GetComponent<GemState>() != null)
                        {
                            GemState gemState = hit.transform.GetComponent<GemState>();
                            if (board != null)
                            {
                                if (gemState != selectedGem)
                                {
                                    int x = gemState.gemObject.xPos;
                                    int y = gemState.gemObject.yPos;
                                    int ox = selectedGem.gemObject.xPos;
                                    int oy = selectedGem.gemObject.yPos;
                                    AxieGemType type = gemState.gemObject.gemType;
                                    AxieGemType otype = selectedGem.gemObject.gemType;
                                    // Adjacency test: same column with y off by one, or same row
                                    // with x off by one. For example, (2,3) to (2,4) passes, while
                                    // the diagonal (2,3) to (3,4) fails.
                                    if ((x == ox && (y == oy - 1 || y == oy + 1)) || (y == oy && (x == ox - 1 || x == ox + 1)))
                                    {
                                        // Two gems of the same type are never swapped.
                                        if (otype != type)
                                        {
                                            // The board decides whether the swap is legal; only
                                            // then does the turn end.
                                            if (board.CheckValidMove(ox, oy, x, y))
                                            {
                                                //yuhu good move!
                                                SetActive(false);
                                                board.SwapGems(selectedGem, gemState);
                                                RemoveSelection();
                                            }
                                        }
                                    }
                                }
                                // Any second click on a gem clears the selection, even when the
                                // swap is rejected. Clicking the selected gem again therefore
                                // deselects it, while clicking a non-gem keeps the selection.
                                RemoveSelection();
                            }
                        }
                    }
                    else
                    {
                        // Set even when the clicked object is not a gem, so a later drag with no
                        // selection does nothing.
                        mouseDown = true;
                        if (hit.transform.GetComponent<GemState>() != null)
                        {
                            SelectGem(hit.transform.localPosition, hit.transform.GetComponent<GemState>());
                        }
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    mouseDown = false;
                }
                else if (mouseDown && selectedGem != null)
                {
                    if (hit.transform.GetComponent<GemState>() != null)
                    {
                        GemState gemState = hit.transform.GetComponent<GemState>();
                        if (board != null)
                        {
                            if (gemState != selectedGem)
                            {
                                int x = gemState.gemObject.xPos;
                                int y = gemState.gemObject.yPos;
                                int ox = selectedGem.gemObject.xPos;
                                int oy = selectedGem.gemObject.yPos;
                                AxieGemType type = gemState.gemObject.gemType;
                                AxieGemType otype = selectedGem.gemObject.gemType;
                                if ((x == ox && (y == oy - 1 || y == oy + 1)) || (y == oy && (x == ox - 1 || x == ox + 1)))
                                {
                                    if (otype != type)
                                    {
                                        if (board.CheckValidMove(ox, oy, x, y))
                                        {
                                            //yuhu good move!
                                            SetActive(false);
                                            board.SwapGems(selectedGem, gemState);
                                            RemoveSelection();
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears both the selected gem and its highlight object; it is called after every swap and
    /// whenever a popup is open.
    /// </summary>
    public void RemoveSelection()
    {
        selectedGem = null;
        Destroy(selectedBox);
        selectedBox = null;
    }

    /// <summary>
    /// Acts only when no highlight exists, so a call while one is shown keeps the earlier
    /// selection. The position is local to the board.
    /// </summary>
    void SelectGem(Vector3 position, GemState gemState)
    {
        if (selectedBox == null)
        {
            GameObject boardObj = board.gameObject;
            // The highlight is parented to the board so the local position given matches the gems'
            // coordinates.
            selectedBox = Instantiate(selectedBoxRef, boardObj.transform.position, boardObj.transform.rotation, boardObj.transform);
            selectedBox.transform.localPosition = position;
            selectedGem = gemState;
        }
    }

    public bool IsActive()
    {
        return isActive;
    }

    /// <summary>
    /// Activating resets all per-turn AI state; deactivating only stops Update from doing work.
    /// </summary>
    public void SetActive(bool isActive)
    {
        this.isActive = isActive;
        if (isActive)
        {
            isFoundMove = false;
            fromGem = null;
            targetGem = null;
            isPlayingMove = false;
            evaluatedSkillThisTurn = false;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        priorityCalculated = false;
    }

    // Update is called once per frame
    void Update()
    {
        // An inactive controller reads no input and makes no AI decisions.
        if (isActive)
        {
            if (isAuto)
            {
                // Weights are built first (only once), then the current axie's weights are
                // fetched, then the skill is decided. If AutoSkill ends the turn, the move search
                // below still runs this frame, and the next SetActive(true) discards what it
                // found.
                CalculateAIPriority();
                GetCurrentAIPriority();
                AutoSkill();

                // Frames keep searching until SetMove sets isFoundMove; after that, frames only
                // advance playback. If no move exists, the search repeats every frame.
                if (!isFoundMove)
                {
                    if (aiType.Equals(AIType.Easy))
                    {
                        AutoFindMove();
                    }
                    else
                    {
                        AutoFindBestMove();
                    }
                }
                else
                {
                    AutoPlayMove();
                }
            }
            else
            {
                // While a popup is shown, input is ignored and any selection is dropped.
                if (!uiController.isPopup)
                {
                    WaitForInput();
                }
                else
                {
                    cursorBox.SetActive(false);
                    RemoveSelection();
                }
            }
        }
        else if (!isAuto)
        {
            cursorBox.SetActive(false);
        }
    }

    /// <summary>
    /// The current axie must have been added by CalculateAIPriority, otherwise the dictionary
    /// indexer throws KeyNotFoundException. Normal and Easy add only axies with hasAxie set.
    /// </summary>
    private void GetCurrentAIPriority()
    {
        AxieState currState = player.battleController.battleState.currentAxie;
        multiplierPerType = axieMultiplierMap[currState];
        skillAIType = axieSkillAITypeMap[currState];
    }

    /// <summary>
    /// Considers only the current axie, and only if its skill is ready. Immediate always casts;
    /// Random casts when Random.Range(0, 2) returns 1, about half the time, because the integer
    /// upper bound is exclusive. Other policies never cast here.
    /// </summary>
    private void AutoSkill()
    {
        if (!evaluatedSkillThisTurn)
        {
            foreach (AxieState state in player.axies)
            {
                if (state.skillReady && player.battleController.battleState.currentAxie.Equals(state))
                {
                    if (skillAIType.Equals(SkillAIType.Immediate))
                    {
                        BattleEventHelper.EnqueueEvent(new SkillCastEvent(state));
                        SetActive(false);
                        break;
                    }
                    else if (skillAIType.Equals(SkillAIType.Random))
                    {
                        int num = Random.Range(0, 2);
                        if (num == 1)
                        {
                            BattleEventHelper.EnqueueEvent(new SkillCastEvent(state));
                            SetActive(false);
                            break;
                        }
                    }
                }
            }
            // Set whether or not a cast happened, so a failed Random roll is not retried this
            // turn.
            evaluatedSkillThisTurn = true;
        }
    }

    /// <summary>
    /// Two-phase playback. After selectDelayTime the source gem is highlighted, then after
    /// swapDelayTime the swap happens. With the defaults of 2 and 1, the highlight appears about 2
    /// s after SetMove and the swap about 3 s after it.
    /// </summary>
    private void AutoPlayMove()
    {
        float deltaTime = Time.deltaTime;
        currTimer -= deltaTime;
        if (!isPlayingMove)
        {
            if (currTimer <= 0f)
            {
                // Grid indexes are used directly as board-local coordinates for the highlight.
                SelectGem(new Vector3(fromGem.gemObject.xPos, fromGem.gemObject.yPos, 0), fromGem);
                isPlayingMove = true;
                currTimer = swapDelayTime;
            }
        }
        else
        {
            if (currTimer <= 0)
            {
                // Does nothing when the highlight from the first phase still exists.
                SelectGem(new Vector3(fromGem.gemObject.xPos, fromGem.gemObject.yPos, 0), fromGem);
                board.SwapGems(fromGem, targetGem);
                RemoveSelection();
                SetActive(false);
                fromGem = null;
                targetGem = null;
            }
        }
    }

    private void SetMove(GemState oldGem, GemState newGem)
    {
        fromGem = oldGem;
        targetGem = newGem;
        isFoundMove = true;
        isPlayingMove = false;
        currTimer = selectDelayTime;
    }

    /// <summary>
    /// Scans each gem that has a neighbour on both sides of an axis. When two of the three cells in
    /// that line share a type, it tries to move the odd one out and stops at the first valid move.
    /// For example, left=A, centre=A, right=B leads to trying moves for the right gem.
    /// </summary>
    private void AutoFindMove()
    {
        // The array is indexed [x, y], matching each gem's xPos and yPos.
        GemState[,] gemArray = board.GetGemStatesInArray(board.gems);
        List<GemState> gems = board.gems;
        int xCount = board.xCount;
        int yCount = board.yCount;
        if (gems != null && gems.Count > 0)
        {
            foreach (GemState gem in gems)
            {
                int x = gem.gemObject.xPos;
                int y = gem.gemObject.yPos;
                AxieGemType type = gem.gemObject.gemType;
                if (x > 0 && x < xCount - 1)
                {
                    GemState leftGem = gemArray[x - 1, y];
                    AxieGemType leftGemType = leftGem.gemObject.gemType;
                    GemState rightGem = gemArray[x + 1, y];
                    AxieGemType rightGemType = rightGem.gemObject.gemType;
                    //check left right
                    if (leftGemType == type)
                    {//right target
                        if (CheckGemMoves(rightGem, gemArray))
                        {
                            return;
                        }
                    }
                    else if (leftGemType == rightGemType)
                    {
                        if (CheckGemMoves(gem, gemArray))
                        {
                            return;
                        }
                    }
                    else if (type == rightGemType)
                    {
                        if (CheckGemMoves(leftGem, gemArray))
                        {
                            return;
                        }
                    }
                }
                if (y > 0 && y < yCount - 1)
                {
                    GemState upGem = gemArray[x, y + 1];
                    AxieGemType upGemType = upGem.gemObject.gemType;
                    GemState downGem = gemArray[x, y - 1];
                    AxieGemType downGemType = downGem.gemObject.gemType;
                    //check up down
                    if (upGemType == type)
                    {
                        //targets for down gems
                        if (CheckGemMoves(downGem, gemArray))
                        {
                            return;
                        }
                    }
                    else if (upGemType == downGemType)
                    {
                        //targets for this gem
                        if (CheckGemMoves(gem, gemArray))
                        {
                            return;
                        }
                    }
                    else if (type == downGemType)
                    {
                        //targets for up gems
                        if (CheckGemMoves(upGem, gemArray))
                        {
                            return;
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Tries the x-1, x+1, y-1 and y+1 neighbours in that order and commits the first move the
    /// board accepts through SetMove. It returns false with no state changed when none is accepted.
    /// </summary>
    private bool CheckGemMoves(GemState currGem, GemState[,] gemArray)
    {
        int x = currGem.gemObject.xPos;
        int y = currGem.gemObject.yPos;
        //check left
        if (x > 0)
        {
            int toX = x - 1;
            int toY = y;
            if (board.CheckValidMove(x, y, toX, toY))
            {
                GemState targetGem = gemArray[toX, toY];
                SetMove(currGem, targetGem);
                return true;
            }
        }
        //check right
        if (x < board.xCount - 1)
        {
            int toX = x + 1;
            int toY = y;
            if (board.CheckValidMove(x, y, toX, toY))
            {
                GemState targetGem = gemArray[toX, toY];
                SetMove(currGem, targetGem);
                return true;
            }
        }
        //check up
        if (y > 0)
        {
            int toX = x;
            int toY = y - 1;
            if (board.CheckValidMove(x, y, toX, toY))
            {
                GemState targetGem = gemArray[toX, toY];
                SetMove(currGem, targetGem);
                return true;
            }
        }
        //check down
        if (y < board.yCount - 1)
        {
            int toX = x;
            int toY = y + 1;
            if (board.CheckValidMove(x, y, toX, toY))
            {
                GemState targetGem = gemArray[toX, toY];
                SetMove(currGem, targetGem);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks the same four neighbours but collects every accepted move. A swap between two gems
    /// can therefore appear twice, once from each side.
    /// </summary>
    public List<BoardMove> CheckAllGemMoves(GemState currGem)
    {
        List<BoardMove> boardMoves = new List<BoardMove>();
        int x = currGem.gemObject.xPos;
        int y = currGem.gemObject.yPos;
        //check left
        if (x > 0)
        {
            int toX = x - 1;
            int toY = y;
            if (board.CheckValidMove(x, y, toX, toY))
            {
                boardMoves.Add(new BoardMove(x, y, toX, toY));
            }
        }
        //check right
        if (x < board.xCount - 1)
        {
            int toX = x + 1;
            int toY = y;
            if (board.CheckValidMove(x, y, toX, toY))
            {
                boardMoves.Add(new BoardMove(x, y, toX, toY));
            }
        }
        //check up
        if (y > 0)
        {
            int toX = x;
            int toY = y - 1;
            if (board.CheckValidMove(x, y, toX, toY))
            {
                boardMoves.Add(new BoardMove(x, y, toX, toY));
            }
        }
        //check down
        if (y < board.yCount - 1)
        {
            int toX = x;
            int toY = y + 1;
            if (board.CheckValidMove(x, y, toX, toY))
            {
                boardMoves.Add(new BoardMove(x, y, toX, toY));
            }
        }
        return boardMoves;
    }

    /// <summary>
    /// Collects every valid move, lets the board fill each move's exploded counts per type, and
    /// keeps the highest weighted score.
    /// </summary>
    private void AutoFindBestMove()
    {
        List<GemState> gems = board.gems;
        GemState[,] gemArray = board.GetGemStatesInArray(board.gems);
        if (gems != null && gems.Count > 0)
        {
            List<BoardMove> boardMoves = new List<BoardMove>();
            foreach (GemState gem in gems)
            {
                int x = gem.gemObject.xPos;
                int y = gem.gemObject.yPos;
                AxieGemType type = gem.gemObject.gemType;
                boardMoves.AddRange(CheckAllGemMoves(gem));
            }
            //evaluate best move
            int highestValue = -1;
            BoardMove bestMove = null;
            foreach (BoardMove move in boardMoves)
            {
                board.CheckMoveResult(move);
                int moveValue = CheckBoardMoveValue(move.explodedGemByType);
                string s = "";
                foreach (int i in move.explodedGemByType)
                {
                    s += i.ToString() + ",";
                }
                // The strict comparison keeps the earliest move found among equal scores.
                if (moveValue > highestValue)
                {
                    bestMove = move;
                    highestValue = moveValue;
                }
            }
            if (bestMove != null)
            {
                GemState fromGem = gemArray[bestMove.fromX, bestMove.fromY];
                GemState targetGem = gemArray[bestMove.toX, bestMove.toY];
                SetMove(fromGem, targetGem);
            }
        }
    }

    /// <summary>
    /// Builds the weight and skill-policy maps for every axie of the player. Normal weights the
    /// fourth type double, Easy weights all types equally, and both always cast immediately. Hard
    /// reads each axie's config.
    /// </summary>
    public void CalculateAIPriority()
    {
        if (!priorityCalculated)
        {
            axieMultiplierMap = new Dictionary<AxieState, int[]>();
            axieSkillAITypeMap = new Dictionary<AxieState, SkillAIType>();
            List<AxieState> axies = player.axies;

            if (aiType.Equals(AIType.Normal))
            {
                foreach (AxieState state in axies)
                {
                    if (state.hasAxie)
                    {
                        //DEFAULT CONFIG NORMAL
                        int[] multiplier = new int[4];
                        multiplier = new int[] { 1, 1, 1, 2 }; //ATK: 1, DEF: 1, HP: 1, ENER: 2
                        SkillAIType type = SkillAIType.Immediate;
                        axieMultiplierMap.Add(state, multiplier);
                        axieSkillAITypeMap.Add(state, type);
                    }
                }
            }
            else if (aiType.Equals(AIType.Hard))
            {
                //Apply Config Here!
                foreach (AxieState state in axies)
                {
                    string config = null;
                    // Falls back to the default config when the value is null, the literal text
                    // "null", or has no colon.
                    if (state.config == null || state.config.Equals("null") || !state.config.Contains(":")) {
                        config = AxieDatabaseHelper.GetDefaultConfig();
                    } else
                    {
                        config = state.config;
                    }
                    // Needs at least five numeric fields. The first four pass through
                    // GetBlockAITypeByIndex and then GetBlockAITypeMultiplier; the fifth selects
                    // the skill policy. Fewer fields throw IndexOutOfRangeException, and
                    // non-numeric fields throw FormatException.
                    string[] multiplierString = config.Split(':');
                    int[] multiplier = new int[4];
                    for (int i = 0; i < 4; i++)
                    {
                        multiplier[i] = AxieDatabaseHelper.GetBlockAITypeMultiplier(AxieDatabaseHelper.GetBlockAITypeByIndex(int.Parse(multiplierString[i])));
                    }
                    SkillAIType type = AxieDatabaseHelper.GetSkillAITypeByIndex(int.Parse(multiplierString[4]));
                    // Unlike the other modes, Hard adds entries without checking hasAxie.
                    axieMultiplierMap.Add(state, multiplier);
                    axieSkillAITypeMap.Add(state, type);
                }
            } else
            {
                //Easy mode!
                foreach (AxieState state in axies)
                {
                    if (state.hasAxie)
                    {
                        //DEFAULT CONFIG NORMAL
                        int[] multiplier = new int[4];
                        multiplier = new int[] { 1, 1, 1, 1 }; //ATK: 1, DEF: 1, HP: 1, ENER: 1
                        SkillAIType type = SkillAIType.Immediate;
                        axieMultiplierMap.Add(state, multiplier);
                        axieSkillAITypeMap.Add(state, type);
                    }
                }
            }
            // Once set, the maps are not rebuilt, so axies added to the player later get no entry.
            priorityCalculated = true;
        }
    }

    /// <summary>
    /// Weighted sum of exploded gems per type. For example, counts {3,0,0,3} with Normal weights
    /// {1,1,1,2} score 3+0+0+6 = 9. The loop length comes from the weights, so the counts array
    /// must be at least as long.
    /// </summary>
    private int CheckBoardMoveValue(int[] checkExplodedByType)
    {
        int val = 0;
        for(int i = 0; i < multiplierPerType.Length; i++)
        {
            int multiplier = multiplierPerType[i];
            int thisVal = checkExplodedByType[i] * multiplier;
            val += thisVal;
        }

        return val;
    }
}
