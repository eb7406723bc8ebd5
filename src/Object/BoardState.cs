/*
 * Runs a match-three board of xCount by yCount physics gems: it tries to spawn a starting board
 * with no ready line but at least one possible move, swaps gems, finds lines of three, adds
 * game-mode and enchant breaks after a player swap, destroys exploded gems, turns them into
 * resources, damage and combo events, and refills emptied columns. CheckAllGemFloored signals once
 * per settle that every gem has landed, and the next step is queued as BattleEventHelper events.
 * Shared fields carry the live gem list, the explosion and reset lists, per-column and per-type
 * counters, and the swap flags. CheckMoveResult and CheckValidMove replay these rules on copied
 * gem data.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Grid cell (x, y) sits at local position (x, y, 0) under this object's transform, as SwapGems
/// places it. New gems start above row yCount and fall with a Rigidbody2D gravity scale of 2, so
/// row 0 is the bottom and higher y lies above.
/// </summary>
public class BoardState : MonoBehaviour
{
    // CONFIGURATION
    public int xCount = 6;
    /// <summary>
    /// Board height in rows, paired with xCount above. Grids from GetGemStatesInArray and
    /// GetGemObjectsInArray are xCount by yCount, so every gem's xPos and yPos must lie inside
    /// those bounds or the array write throws.
    /// </summary>
    public int yCount = 6;
    /// <summary>
    /// Upper bound on SpawnGems attempts. Once it is reached, the last generated board is kept even
    /// if CheckValidBoard rejected it.
    /// </summary>
    public int maxRespawn = 1000;
    /// <summary>
    /// Probability per spawned gem of the Rainbow prefab, tested before the weighted draw in
    /// RandomizeGemPrefab; 0.005 gives about one Rainbow in 200 gems.
    /// </summary>
    public float specialGemChance = 0.005f;
    /// <summary>
    /// How many of the three cells in a line must match in CheckMinMatchByGemType. Only three cells
    /// are ever counted, so 3 needs all of them, 2 accepts any pair plus one other, and a value
    /// above 3 never matches.
    /// </summary>
    public int minExplode = 3;

    // MODS
    public BoardModifier boardModifier = new BoardModifier(100, 100, 100, 40);

    /// <summary>
    /// Cumulative thresholds for the weighted draw in RandomizeGemPrefab, built by
    /// CalculateGemSpawnCaps from gemModifiers 0 to 3. Each cap is the running sum up to its type,
    /// so powerCap is the total weight.
    /// </summary>
    public int moonCap;
    public int starCap;
    public int sunCap;
    public int powerCap;

    /// <summary>
    /// Counts of prefabs chosen by RandomizeGemPrefab per type. They rise on every draw, including
    /// draws for boards that SpawnGems later throws away.
    /// </summary>
    public int totalMoon;
    public int totalStar;
    public int totalSun;
    public int totalPower;
    public int totalRainbow;

    /// <summary>
    /// Gems actually kept on the board, per type in slot order Moon, Star, Sun, Power, Rainbow,
    /// added to by SpawnGems for the accepted board and by RestoreGems for refills. It is never
    /// allocated here, so it must already hold at least five slots.
    /// </summary>
    public int[] gemStats;

    /// <summary>
    /// Live gems on the board. Each gem's place comes from its gemObject xPos and yPos, and the
    /// grid arrays are rebuilt from this list whenever a check needs them.
    /// </summary>
    public List<GemState> gems;
    /// <summary>
    /// Regular prefabs indexed as RandomizeGemPrefab counts them: 0 Moon, 1 Star, 2 Sun, 3 Power,
    /// so four entries are needed; the single Rainbow prefab is held separately.
    /// </summary>
    public GameObject[] gemPrefabs;
    public GameObject specialGemPrefabs;
    /// <summary>
    /// While true, CheckAllGemFloored returns false on every call, so the board never reports
    /// itself settled.
    /// </summary>
    public bool isEnded;
    /// <summary>
    /// isReady is set when CheckAllGemFloored sees a settled board and cleared by swaps, breaks,
    /// ClearBoard and refills. isAnimating gates that check and is cleared only in the end-turn
    /// branch of ExplodeGems.
    /// </summary>
    public bool isReady;
    public bool isAnimating;

    /// <summary>
    /// How many gems left each column in the last pass, indexed by xPos. RestoreGems spawns exactly
    /// that many new gems per column and then zeroes it.
    /// </summary>
    public int[] explodedCountByX;
    /// <summary>
    /// Surviving gems above exploded cells, whose floor state ResetGemStatus resets so they drop
    /// into the gap. The explosion list below holds gems to destroy in the current pass, kept free
    /// of duplicates by AddGemToExplode.
    /// </summary>
    public List<GemState> gemsToResetList;
    public List<GemState> gemsExplosionList;

    /// <summary>
    /// Per-type counts for the current pass in slot order Moon, Star, Sun, Power. The first holds
    /// regular exploded gems; the second holds extra credit from Rainbow neighbours, capped at the
    /// number of Rainbows exploding.
    /// </summary>
    public int[] explodedGemByType;
    public int[] explodedSpecialGemByType;

    /// <summary>
    /// Source of the current and target players and of the current axie, used for match counters,
    /// damage, animations and the primal enchant lookup.
    /// </summary>
    public BattleState battleState;
    /// <summary>
    /// Rainbow gems in the current explosion; CalculateSpecialGemExplosion scans their neighbours,
    /// and their count is the cap for each bonus slot.
    /// </summary>
    public List<GemState> explodedSpecialGemList;

    /// <summary>
    /// Set by SwapGems so the first explosion after a player swap applies game modes and enchants
    /// and triples resource gains. ActivateGemEffects clears both flags, so cascades after a refill
    /// get neither.
    /// </summary>
    public bool postSwapExplode;
    public bool postRestoreExplode;

    /// <summary>
    /// The first gem passed to SwapGems. The mode methods read its gemObject coordinates when
    /// explosions resolve and do nothing while it is null, which ActivateGemEffects restores by
    /// assigning default.
    /// </summary>
    public GemState postSwapGem;
    /// <summary>
    /// True when both swapped gems share a column, a vertical swap. SlashSwapGems then clears that
    /// column, otherwise the row.
    /// </summary>
    public bool postSwapXAxis;

    // Game Mode
    public List<ModeBaseObj> gameModes;

    #region Intialization
    /// <summary>
    /// Stores the list that ModeHelper.HasMode and GetModeFactor are queried with in ExplodeGems,
    /// CheckMoveResult and the per-mode methods.
    /// </summary>
    public void SetGameModes(List<ModeBaseObj> gameModes)
    {
        this.gameModes = gameModes;
    }

    /// <summary>
    /// Puts every live gem back to the gravity scale of 2 that SpawnGems and RestoreGems give new
    /// gems; with a null or empty list it does nothing.
    /// </summary>
    public void UpdateGemGravity()
    {
        if (gems != null && gems.Count > 0)
        {
            for (var i = 0; i < gems.Count; i++)
            {
                var gem = gems[i];
                gem.gameObject.GetComponent<Rigidbody2D>().gravityScale = 2f;
            }
        }
    }

    /// <summary>
    /// Builds a fresh starting board. Each attempt clears the old gems, fills every cell with a
    /// random prefab and validates; attempts repeat until CheckValidBoard accepts or maxRespawn is
    /// reached. With no prefabs assigned nothing happens at all.
    /// </summary>
    public void SpawnGems()
    {
        if (gemPrefabs != null && gemPrefabs.Length > 0)
        {
            var isValid = false;
            var respawn = 0;
            while (!isValid)
            {
                // Destroy gem in the board
                ClearBoard();

                // Create Array New Gem State
                gems = new List<GemState>();

                // Loop X
                for (var x = 0; x < xCount; x++)
                {
                    // Loop Y
                    for (var y = 0; y < yCount; y++)
                    {
                        // Instantiate Gem Prefabs
                        var gem = Instantiate(RandomizeGemPrefab(), this.gameObject.transform, false);
                        // Each column is stacked above the board four units apart: with yCount 6,
                        // row 0 starts at local y 10 and row 5 at y 30, so lower rows start lower
                        // and land first.
                        gem.GetComponent<Rigidbody2D>().gravityScale = 2f;

                        // Set Initial Position
                        gem.transform.localPosition = new Vector3(x, yCount + (y * 4 + 4), 0);

                        // Add GemState
                        var gemState = gem.GetComponent<GemState>();
                        // CheckValidBoard reads these grid coordinates while the objects are still
                        // inactive, so they are assigned directly rather than taken from where the
                        // gem lands.
                        gemState.gemObject.xPos = x;
                        gemState.gemObject.yPos = y;
                        gemState.SetActive(true);
                        // The GameObject is deactivated right after, so rejected boards are never
                        // shown or simulated; the gems of the accepted board are activated in the
                        // counting loop below.
                        this.gems.Add(gemState);

                        // Deactivate Gem Game Object
                        gem.SetActive(false);
                    }
                }

                // Validate Gems
                isValid = CheckValidBoard();
                // Counts attempts; with maxRespawn 1000 at most 1000 boards are generated, and the
                // break leaves the last one in place even if it is invalid.
                respawn++;

                if (respawn >= maxRespawn)
                {
                    break;
                }
            }

            // Get Total Gem Stats
            var currMoon = 0;
            var currStar = 0;
            var currSun = 0;
            var currPower = 0;
            var currRainbow = 0;
            // Activates the kept board and tallies it by type, so only gems of the final board
            // reach gemStats, unlike the totals fields that RandomizeGemPrefab raised on every
            // attempt.
            foreach (var gem in gems)
            {
                // Activate Gem Game Object
                gem.gameObject.SetActive(true);

                if (gem.gemObject.gemType.Equals(AxieGemType.Moon))
                {
                    currMoon = currMoon + 1;
                }
                else if (gem.gemObject.gemType.Equals(AxieGemType.Star))
                {
                    currStar = currStar + 1;
                }
                else if (gem.gemObject.gemType.Equals(AxieGemType.Sun))
                {
                    currSun = currSun + 1;
                }
                else if (gem.gemObject.gemType.Equals(AxieGemType.Power))
                {
                    currPower = currPower + 1;
                }
                else if (gem.gemObject.gemType.Equals(AxieGemType.Rainbow))
                {
                    currRainbow = currRainbow + 1;
                }
            }

            // gemStats is added to rather than overwritten, so it is a running total across every
            // spawn and refill.
            gemStats[0] = gemStats[0] + currMoon;
            gemStats[1] = gemStats[1] + currStar;
            gemStats[2] = gemStats[2] + currSun;
            gemStats[3] = gemStats[3] + currPower;
            gemStats[4] = gemStats[4] + currRainbow;

            // Arms CheckAllGemFloored, which only evaluates while isAnimating is true.
            isAnimating = true;
        }
    }
    #endregion

    /// <summary>
    /// Destroys every live gem object and starts empty lists. When gems is null nothing is reset,
    /// isReady included. Unity's Destroy takes effect at the end of the frame, so old objects can
    /// briefly coexist with a board built right after.
    /// </summary>
    public void ClearBoard()
    {
        if (gems != null)
        {
            foreach (GemState gem in gems)
            {
                if (gem != null)
                {
                    Destroy(gem.gameObject);
                }
            }
            gems = new List<GemState>();
            gemsToResetList = new List<GemState>();
            gemsExplosionList = new List<GemState>();
            explodedCountByX = new int[4];
            isReady = false;
        }
    }

    #region Swap Gems
    /// <summary>
    /// Starts a player swap: marks the board busy, records gem1 and the swap axis for the mode
    /// effects, and moves the two transforms onto each other's grid cells. The gemObject xPos and
    /// yPos values are not changed in this method.
    /// </summary>
    public void SwapGems(GemState gem1, GemState gem2)
    {
        // Set Default Status
        isAnimating = true;
        isReady = false;

        // Makes the next ExplodeGems apply mode and enchant breaks, and ActivateGemEffects triple
        // the resource gains.
        this.postSwapExplode = true;
        this.postSwapGem = gem1;

        // Check X Axis
        if (gem1.gemObject.xPos == gem2.gemObject.xPos)
        {
            postSwapXAxis = true;
        }
        else
        {
            postSwapXAxis = false;
        }

        // Prepare gems position
        var gem1XPos = gem1.gemObject.xPos;
        var gem1YPos = gem1.gemObject.yPos;
        var gem2XPos = gem2.gemObject.xPos;
        var gem2YPos = gem2.gemObject.yPos;

        // Local position equals grid coordinates, so each gem is placed exactly on the other's
        // cell.
        gem1.transform.localPosition = new Vector3(gem2XPos, gem2YPos, 0);
        gem2.transform.localPosition = new Vector3(gem1XPos, gem1YPos, 0);

        // Reset Gems Status
        gem1.ResetFloor();
        gem2.ResetFloor();
    }
    #endregion

    #region Break Gem
    /// <summary>
    /// Breaks gems chosen by a modifier rather than by lines: for Moon, Star, Sun and Power in turn
    /// it picks up to gemModifiers[i] random gems of that type, then runs the same scoring,
    /// destroy, reset and refill steps as ExplodeGems. No line check is made, and postSwapExplode
    /// is not set here.
    /// </summary>
    public void BreakGems(BoardModifier modifier)
    {
        // Set Default Status
        isAnimating = true;
        isReady = false;

        // Prepare Gem Array
        var gemArray = GetGemStatesInArray(gems);

        // Prepare Explode Gem Array
        gemsExplosionList = new List<GemState>();
        explodedSpecialGemList = new List<GemState>();

        // Move 1
        var moonGemArray = GetGemArrayByType(gems, AxieGemType.Moon);
        // Clamp keeps the count between 0 and the gems available: a modifier of 5 with 3 Moon gems
        // breaks all 3, and a negative modifier breaks none.
        var explodedMoon = Mathf.Clamp(modifier.gemModifiers[0], 0, moonGemArray.Count);
        for (var r = 0; r < explodedMoon; r++)
        {
            // Each pick is removed from the candidate list, so no gem is chosen twice within a
            // type.
            var randomGemIndex = Random.Range(0, moonGemArray.Count);
            var currGem = moonGemArray[randomGemIndex];
            AddGemToExplode(currGem, gemArray);
            moonGemArray.Remove(currGem);
        }

        // Move 2
        var starGemArray = GetGemArrayByType(gems, AxieGemType.Star);
        var explodedStar = Mathf.Clamp(modifier.gemModifiers[1], 0, starGemArray.Count);
        for (var r = 0; r < explodedStar; r++)
        {
            var randomGemIndex = Random.Range(0, starGemArray.Count);
            var currGem = starGemArray[randomGemIndex];
            AddGemToExplode(currGem, gemArray);
            starGemArray.Remove(currGem);
        }

        // Move 3
        var sunGemArray = GetGemArrayByType(gems, AxieGemType.Sun);
        var explodedSun = Mathf.Clamp(modifier.gemModifiers[2], 0, sunGemArray.Count);
        for (var f = 0; f < explodedSun; f++)
        {
            var randomGemIndex = Random.Range(0, sunGemArray.Count);
            var currGem = sunGemArray[randomGemIndex];
            AddGemToExplode(currGem, gemArray);
            sunGemArray.Remove(currGem);
        }

        // Move 4
        var powerGemArray = GetGemArrayByType(gems, AxieGemType.Power);
        var explodedPower = Mathf.Clamp(modifier.gemModifiers[3], 0, powerGemArray.Count);
        for (var b = 0; b < explodedPower; b++)
        {
            var randomGemIndex = Random.Range(0, powerGemArray.Count);
            var currGem = powerGemArray[randomGemIndex];
            AddGemToExplode(currGem, gemArray);
            powerGemArray.Remove(currGem);
        }

        // Remove Exploding Gem To Reset Gem List
        RemoveExplodingGemFromReset();

        // Declare Explosion Number
        explodedCountByX = new int[6] { 0, 0, 0, 0, 0, 0 };
        explodedGemByType = new int[4] { 0, 0, 0, 0 };
        explodedSpecialGemByType = new int[4] { 0, 0, 0, 0 };

        // Must run before the loop below, which nulls exploded cells in gemArray; the Rainbow
        // neighbour scan reads those cells.
        CalculateSpecialGemExplosion(gemArray);

        // Move Explosion Gem
        foreach (GemState currGem in this.gemsExplosionList)
        {
            // Accumulate Gem
            AccumulateGems(currGem);

            // Position is read before the gem is removed, so its cell can be cleared and its
            // column count raised for RestoreGems.
            var gemXPos = currGem.gemObject.xPos;
            var gemYPos = currGem.gemObject.yPos;

            gems.Remove(currGem);
            gemArray[gemXPos, gemYPos] = null;

            // Set Gem Exploded
            currGem.OnExplode();

            // Destroy Explosion Gem Game Object
            Destroy(currGem.gameObject);

            // Increment Count
            explodedCountByX[gemXPos]++;
        }

        // Trigger Gem Effects
        this.ActivateGemEffects();

        // Reset Gem Status
        ResetGemStatus();

        // Restore Gems
        BattleEventHelper.EnqueueEvent(new RestoreGemsEvent());
    }
    #endregion

    #region Explode Gems
    /// <summary>
    /// Adds weight to Power in the spawn draw and recomputes the caps. With weights 100, 100, 100,
    /// 40 and a count of 20, powerCap goes from 340 to 360 and Power's share from 40/340 to 60/360.
    /// </summary>
    public void AddPowerBlockModifiers(int powerBlockModifierCount)
    {
        this.boardModifier.gemModifiers[3] += powerBlockModifierCount;
        CalculateGemSpawnCaps();
    }

    /// <summary>
    /// Merges the battle's passive modifiers into boardModifier and rebuilds the caps, so later
    /// draws use the merged weights.
    /// </summary>
    public void SetupBoardModifiers()
    {
        // Get Board Modifiers
        BoardModifier passiveBoardModifier = battleState.GetPassiveBoardModifiers();

        // Add Board Modifiers
        this.boardModifier.MergeModifier(passiveBoardModifier);

        // Calculate Gem Spawn Caps
        this.CalculateGemSpawnCaps();
    }

    /// <summary>
    /// Turns the four weights into running sums. With weights 100, 100, 100, 40 the caps are 100,
    /// 200, 300 and 340.
    /// </summary>
    public void CalculateGemSpawnCaps()
    {
        // Calculate Gem Spawn Caps
        this.moonCap = boardModifier.gemModifiers[0];
        this.starCap = boardModifier.gemModifiers[0] + boardModifier.gemModifiers[1];
        this.sunCap = boardModifier.gemModifiers[0] + boardModifier.gemModifiers[1] + boardModifier.gemModifiers[2];
        this.powerCap = boardModifier.gemModifiers[0] + boardModifier.gemModifiers[1] + boardModifier.gemModifiers[2] + boardModifier.gemModifiers[3];
    }

    /// <summary>
    /// Picks the prefab for one new gem. The Rainbow roll comes first; otherwise an integer below
    /// powerCap is drawn and located among the caps. With caps 100, 200, 300, 340: 0 to 99 gives
    /// Moon, 100 to 199 Star, 200 to 299 Sun, 300 to 339 Power. Each call also raises the matching
    /// total counter.
    /// </summary>
    GameObject RandomizeGemPrefab()
    {
        // Chance to spawn Special Gem
        if (Random.Range(0f, 1f) <= specialGemChance)
        {
            this.totalRainbow++;
            return this.specialGemPrefabs;
        }

        // Random.Range with ints excludes its maximum, so the draw is at most powerCap minus 1. If
        // every cap is 0 the draw is 0, which fails the Star and Sun tests but passes the Power
        // test, so every regular gem becomes Power.
        var randomRange = Random.Range(0, powerCap);
        var index = 0;

        if (randomRange >= moonCap && randomRange < starCap)
        {
            index = 1;
            this.totalStar++;
        }
        else if (randomRange >= starCap && randomRange < sunCap)
        {
            index = 2;
            this.totalSun++;
        }
        else if (randomRange >= sunCap && randomRange <= powerCap)
        {
            index = 3;
            this.totalPower++;
        }

        // Index 0 is the fall-through for draws below moonCap.
        if (index == 0)
        {
            this.totalMoon++;
        }

        return gemPrefabs[index];
    }
    #endregion

    #region Gem Array
    /// <summary>
    /// Filters a live gem list by type. For Random it returns the passed list itself, not a copy,
    /// so removing items from the result removes them from the caller's list.
    /// </summary>
    public List<GemState> GetGemArrayByType(List<GemState> gemStateList, AxieGemType gemType)
    {
        // Get All Type
        if (gemType == AxieGemType.Random)
        {
            return gemStateList;
        }

        List<GemState> currGemStates = new List<GemState>();
        foreach (GemState currGemState in gemStateList)
        {
            if (currGemState.gemObject.gemType.Equals(gemType))
            {
                currGemStates.Add(currGemState);
            }
        }
        return currGemStates;
    }

    /// <summary>
    /// Builds a grid from gem positions. Empty cells stay null, if two gems share a cell the later
    /// one in the list wins, and a position outside xCount by yCount throws.
    /// </summary>
    public GemState[,] GetGemStatesInArray(List<GemState> gemStateList)
    {
        var gemArray = new GemState[this.xCount, this.yCount];
        foreach (var gemState in gemStateList)
        {
            gemArray[gemState.gemObject.xPos, gemState.gemObject.yPos] = gemState;
        }
        return gemArray;
    }

    /// <summary>
    /// Same grid building for the copied gem data used in move previews.
    /// </summary>
    public AxieGemObject[,] GetGemObjectsInArray(List<AxieGemObject> gemObjectList)
    {
        var gemArray = new AxieGemObject[this.xCount, this.yCount];
        foreach (var gemObject in gemObjectList)
        {
            gemArray[gemObject.xPos, gemObject.yPos] = gemObject;
        }
        return gemArray;
    }

    /// <summary>
    /// Returns the board as it would be after swapping the gems at (oldX, oldY) and (newX, newY):
    /// two new objects carry the exchanged types, and every other entry is the live gemObject
    /// itself. Both cells must hold a gem and must differ, or oldPos or newPos stays null and
    /// building the new objects throws.
    /// </summary>
    public List<AxieGemObject> CloneCurrentBoardList(int oldX, int oldY, int newX, int newY)
    {
        var gemObjectList = new List<AxieGemObject>();
        AxieGemObject oldPos = null;
        AxieGemObject newPos = null;

        foreach (var gem in gems)
        {
            if (gem.gemObject.xPos == oldX && gem.gemObject.yPos == oldY)
            {
                oldPos = gem.gemObject;
            }
            else if (gem.gemObject.xPos == newX && gem.gemObject.yPos == newY)
            {
                newPos = gem.gemObject;
            }
            else
            {
                gemObjectList.Add(gem.gemObject);
            }
        }

        // Example: a Sun at (1,2) swapped with a Moon at (2,2) yields a Moon at (1,2) and a Sun at
        // (2,2).
        var newGemObject1 = new AxieGemObject(newPos.gemType, oldPos.xPos, oldPos.yPos);
        var newGemObject2 = new AxieGemObject(oldPos.gemType, newPos.xPos, newPos.yPos);
        gemObjectList.Add(newGemObject1);
        gemObjectList.Add(newGemObject2);

        return gemObjectList;
    }
    #endregion

    #region Check Match
    /// <summary>
    /// True if the simulated swap leaves any line of three anywhere on the board, not only around
    /// the moved cells. Each call clones and regrids the whole board, so its cost grows with the
    /// gem count.
    /// </summary>
    public bool CheckValidMove(int oldX, int oldY, int newX, int newY)
    {
        var gemObjectList = CloneCurrentBoardList(oldX, oldY, newX, newY);

        var gemArray = GetGemObjectsInArray(gemObjectList);
        if (gemObjectList != null && gemObjectList.Count > 0)
        {
            foreach (var gemObject in gemObjectList)
            {
                var gemXPos = gemObject.xPos;
                var gemYPos = gemObject.yPos;

                // Check X Axis
                if (gemXPos > 0 && gemXPos < xCount - 1)
                {
                    var prevGemObject = gemArray[gemXPos - 1, gemYPos];
                    var nextGemObject = gemArray[gemXPos + 1, gemYPos];

                    if (CheckMinMatch(prevGemObject, gemObject, nextGemObject))
                    {
                        return true;
                    }
                }

                // Check Y Axis
                if (gemYPos > 0 && gemYPos < yCount - 1)
                {
                    // prev is the cell above and next the cell below; CheckMinMatch does not
                    // depend on their order.
                    var prevGemObject = gemArray[gemXPos, gemYPos + 1];
                    var nextGemObject = gemArray[gemXPos, gemYPos - 1];

                    if (CheckMinMatch(prevGemObject, gemObject, nextGemObject))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Accepts a board only if no line of three is already present and at least one swap would
    /// create one. Every cell must be filled, since neighbours are dereferenced without null
    /// checks. A null or empty list skips the line scan but then fails the move check, so it is
    /// rejected.
    /// </summary>
    public bool CheckValidBoard()
    {
        if (gems != null && gems.Count > 0)
        {
            var gemArray = GetGemStatesInArray(gems);
            foreach (var gem in gems)
            {
                var gemXPos = gem.gemObject.xPos;
                var gemYPos = gem.gemObject.yPos;

                // Check X Axis
                if (gemXPos > 0 && gemXPos < xCount - 1)
                {
                    var prevGem = gemArray[gemXPos - 1, gemYPos];
                    var nextGem = gemArray[gemXPos + 1, gemYPos];

                    if (CheckMinMatch(prevGem.gemObject, gem.gemObject, nextGem.gemObject))
                    {
                        return false;
                    }
                }

                // Check Y Axis
                if (gemYPos > 0 && gemYPos < yCount - 1)
                {
                    var prevGem = gemArray[gemXPos, gemYPos + 1];
                    var nextGem = gemArray[gemXPos, gemYPos - 1];

                    if (CheckMinMatch(prevGem.gemObject, gem.gemObject, nextGem.gemObject))
                    {
                        return false;
                    }
                }
            }
        }

        // Check for valid moves
        if (!CheckBoardHasValidMoves())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Looks for three adjacent cells where two already pair up, by equal type or a Rainbow, then
    /// asks CheckGemMoves whether moving the odd gem in any of four directions completes a line.
    /// Only the first matching pattern per triple is tried, and since CheckValidMove scans the
    /// whole board, true means some line forms somewhere after that swap.
    /// </summary>
    private bool CheckBoardHasValidMoves()
    {
        if (gems != null && gems.Count > 0)
        {
            var gemArray = GetGemStatesInArray(gems);
            foreach (var gem in gems)
            {
                var gemXPos = gem.gemObject.xPos;
                var gemYPos = gem.gemObject.yPos;
                var gemType = gem.gemObject.gemType;

                // Check X Match Move
                if (gemXPos > 0 && gemXPos < xCount - 1)
                {
                    // Neighbours are read without null checks, so every cell around an interior
                    // gem must be occupied.
                    var prevGem = gemArray[gemXPos - 1, gemYPos];
                    var prevGemType = prevGem.gemObject.gemType;
                    var nextGem = gemArray[gemXPos + 1, gemYPos];
                    var nextGemType = nextGem.gemObject.gemType;

                    // X***
                    if (prevGemType == gemType || prevGemType == AxieGemType.Rainbow || gemType == AxieGemType.Rainbow)
                    {
                        // Right Move
                        if (CheckGemMoves(nextGem.gemObject))
                        {
                            return true;
                        }
                    }
                    // *X**
                    else if (prevGemType == nextGemType || prevGemType == AxieGemType.Rainbow || nextGemType == AxieGemType.Rainbow)
                    {
                        // Top Move
                        if (CheckGemMoves(gem.gemObject))
                        {
                            return true;
                        }
                    }
                    // **X*
                    else if (gemType == nextGemType || gemType == AxieGemType.Rainbow || nextGemType == AxieGemType.Rainbow)
                    {
                        // Left Move
                        if (CheckGemMoves(prevGem.gemObject))
                        {
                            return true;
                        }
                    }
                }

                // Check Y Match Move
                if (gemYPos > 0 && gemYPos < yCount - 1)
                {
                    // Mirrors the horizontal check with prev as the cell above and next as the
                    // cell below.
                    var prevGem = gemArray[gemXPos, gemYPos + 1];
                    var prevGemType = prevGem.gemObject.gemType;
                    var nextGem = gemArray[gemXPos, gemYPos - 1];
                    var nextGemType = nextGem.gemObject.gemType;

                    // X
                    // *
                    // *
                    // *
                    if (prevGemType == gemType || prevGemType == AxieGemType.Rainbow || gemType == AxieGemType.Rainbow)
                    {
                        // Bottom Move
                        if (CheckGemMoves(nextGem.gemObject))
                        {
                            return true;
                        }
                    }
                    // *
                    // X
                    // *
                    // *
                    else if (prevGemType == nextGemType || prevGemType == AxieGemType.Rainbow || nextGemType == AxieGemType.Rainbow)
                    {
                        // Top Move
                        if (CheckGemMoves(gem.gemObject))
                        {
                            return true;
                        }
                    }
                    // *
                    // *
                    // X
                    // *
                    else if (gemType == nextGemType || gemType == AxieGemType.Rainbow || nextGemType == AxieGemType.Rainbow)
                    {
                        // Left Move
                        if (CheckGemMoves(prevGem.gemObject))
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Tries the four swaps of currGem with its neighbours, skipping sides off the board, and
    /// returns on the first one CheckValidMove accepts. A corner gem gets two tries, an edge gem
    /// three, an inner gem four.
    /// </summary>
    private bool CheckGemMoves(AxieGemObject currGem)
    {
        // Try Swap
        var currX = currGem.xPos;
        var currY = currGem.yPos;

        // Check left swap
        if (currX > 0)
        {
            var newX = currX - 1;
            var newY = currY;

            // Check Valid Move
            if (CheckValidMove(currX, currY, newX, newY))
            {
                return true;
            }
        }

        // Check right swap
        if (currX < xCount - 1)
        {
            var newX = currX + 1;
            var newY = currY;

            // Check Valid Move
            if (CheckValidMove(currX, currY, newX, newY))
            {
                return true;
            }
        }

        // Check down swap
        if (currY > 0)
        {
            var newX = currX;
            var newY = currY - 1;

            // Check Valid Move
            if (CheckValidMove(currX, currY, newX, newY))
            {
                return true;
            }
        }

        // Check up swap
        if (currY < yCount - 1)
        {
            var newX = currX;
            var newY = currY + 1;

            // Check Valid Move
            if (CheckValidMove(currX, currY, newX, newY))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True if the three cells form a line of some type, Rainbow being wild. The order of types
    /// only changes how early it returns, not the result.
    /// </summary>
    private bool CheckMinMatch(AxieGemObject firstGem, AxieGemObject secondGem, AxieGemObject thirdGem)
    {
        // Match 3 Power
        if (CheckMinMatchByGemType(firstGem, secondGem, thirdGem, AxieGemType.Power))
        {
            return true;
        }

        // Match 3 Moon
        if (CheckMinMatchByGemType(firstGem, secondGem, thirdGem, AxieGemType.Moon))
        {
            return true;
        }

        // Match 3 Star
        if (CheckMinMatchByGemType(firstGem, secondGem, thirdGem, AxieGemType.Star))
        {
            return true;
        }

        // Match 3 Sun
        if (CheckMinMatchByGemType(firstGem, secondGem, thirdGem, AxieGemType.Sun))
        {
            return true;
        }

        // Match 3 Rainbow
        if (CheckMinMatchByGemType(firstGem, secondGem, thirdGem, AxieGemType.Rainbow))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts how many of the three cells are gemType or Rainbow and compares with minExplode. With
    /// minExplode 3: Moon, Rainbow, Moon scores 3 for Moon and matches; Moon, Star, Rainbow scores
    /// at most 2 and does not. Three Rainbows score 3 for every type.
    /// </summary>
    private bool CheckMinMatchByGemType(AxieGemObject firstGem, AxieGemObject secondGem, AxieGemObject thirdGem, AxieGemType gemType)
    {
        // Declare Matched Amount
        var matchedAmount = 0;

        // Check First Gem
        if (firstGem.gemType == gemType || firstGem.gemType == AxieGemType.Rainbow)
        {
            matchedAmount = matchedAmount + 1;
        }

        // Check Second Gem
        if (secondGem.gemType == gemType || secondGem.gemType == AxieGemType.Rainbow)
        {
            matchedAmount = matchedAmount + 1;
        }

        // Check Last Gem
        if (thirdGem.gemType == gemType || thirdGem.gemType == AxieGemType.Rainbow)
        {
            matchedAmount = matchedAmount + 1;
        }

        // Returns
        if (matchedAmount >= minExplode)
        {
            return true;
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Previews a swap without changing the board: it applies the line, mode and enchant rules of
    /// ExplodeGems to copied gem data and writes per-type counts into boardMove.explodedGemByType.
    /// When nothing would explode, that field is left as it was.
    /// </summary>
    public void CheckMoveResult(BoardMove boardMove)
    {
        // Gather Gem Object List
        var gemObjectList = CloneCurrentBoardList(boardMove.fromX, boardMove.fromY, boardMove.toX, boardMove.toY);

        // Prepare Gem Array
        var gemArray = GetGemObjectsInArray(gemObjectList);
        if (gems != null && gems.Count > 0)
        {
            // Prepare Explode Gem Array
            var explodedGemObjectList = new List<AxieGemObject>();
            // Copies that would explode and the Rainbow copies among them, both kept free of
            // duplicates by AddGemObjectToExplode.
            var explodedSpecialGemObjectList = new List<AxieGemObject>();
            foreach (var gemObject in gemObjectList)
            {
                // Registers
                var gemXPos = gemObject.xPos;
                var gemYPos = gemObject.yPos;

                // Check X Axis
                if (gemXPos > 0 && gemXPos < xCount - 1)
                {
                    var prevGemObject = gemArray[gemXPos - 1, gemYPos];
                    var nextGemObject = gemArray[gemXPos + 1, gemYPos];

                    // Check if match x 3
                    if (CheckMinMatch(prevGemObject, gemObject, nextGemObject))
                    {
                        AddGemObjectToExplode(gemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                        AddGemObjectToExplode(prevGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                        AddGemObjectToExplode(nextGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                }

                // Check Y Axis
                if (gemYPos > 0 && gemYPos < yCount - 1)
                {
                    var prevGemObject = gemArray[gemXPos, gemYPos + 1];
                    var nextGemObject = gemArray[gemXPos, gemYPos - 1];

                    // Check if match x 3
                    if (CheckMinMatch(prevGemObject, gemObject, nextGemObject))
                    {
                        AddGemObjectToExplode(gemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                        AddGemObjectToExplode(prevGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                        AddGemObjectToExplode(nextGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                }
            }

            // Game Mode Slasher
            if (ModeHelper.HasMode(gameModes, ModeType.Slasher))
            {
                // Slasher: a move within one column clears that column, otherwise the row of the
                // destination cell.
                if (boardMove.fromX == boardMove.toX)
                {
                    var toX = boardMove.toX;
                    for (var y = 0; y < xCount; y++)
                    {
                        // Check X Axis
                        var currGemObject = gemArray[toX, y];
                        AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                }
                else
                {
                    var toY = boardMove.toY;
                    for (var x = 0; x < yCount; x++)
                    {
                        // Check Y Axis
                        var currGemObject = gemArray[x, toY];
                        AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                }
            }

            // Game Mode Bomber
            if (ModeHelper.HasMode(gameModes, ModeType.Bomber))
            {
                // Bomber: the 3 by 3 block centred on the destination cell, clipped at the edges;
                // a corner destination covers four cells.
                var toX = boardMove.toX;
                var toY = boardMove.toY;

                // Check X Axis -1
                if (toX > 0)
                {
                    var toXMinusOne = toX - 1;

                    // Check -1 for Y axis -1
                    if (toY > 0)
                    {
                        var toYMinusOne = toY - 1;
                        var currGemObject = gemArray[toXMinusOne, toYMinusOne];
                        AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                        
                    // Check 0 for Y axis
                    {
                        var currGemObject = gemArray[toXMinusOne, toY];
                        AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }

                    // Check +1 for Y axis
                    if (toY < yCount - 1)
                    {
                        var toYPlusOne = toY + 1;
                        var currGemObject = gemArray[toXMinusOne, toYPlusOne];
                        AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                }

                // Check Y Axis -1
                if (toY > 0)
                {
                    // Check for Y Axis
                    var toYMinusOne = toY - 1;
                    var currGemObject = gemArray[toX, toYMinusOne];
                    AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                }

                // Check 0 Axis X 0 Axis Y
                {
                    var currGemObject = gemArray[toX, toY];
                    AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                }

                // Check Y Axis +1
                if (toY < yCount - 1)
                {
                    // Check for Y Axis
                    var toYPlusOne = toY + 1;
                    var currGemObject = gemArray[toX, toYPlusOne];
                    AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                }

                // Check X Axis +1
                if (toX < xCount - 1)
                {
                    var toXPlusOne = toX + 1;

                    // Check -1 for Y axis -1
                    if (toY > 0)
                    {
                        var toYMinusOne = toY - 1;
                        var currGemObject = gemArray[toXPlusOne, toYMinusOne];
                        AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }

                    // Check 0 for Y axis
                    {
                        var currGemObject = gemArray[toXPlusOne, toY];
                        AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }

                    // Check +1 for Y axis
                    if (toY < yCount - 1)
                    {
                        var toYPlusOne = toY + 1;
                        var currGemObject = gemArray[toXPlusOne, toYPlusOne];
                        AddGemObjectToExplode(currGemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                }
            }

            // Game Mode Cross Slasher
            if (ModeHelper.HasMode(gameModes, ModeType.CrossSlasher) && this.postSwapGem != null)
            {
                // Cross Slasher
                var swapX = this.postSwapGem.gemObject.xPos;
                // CrossSlasher centres on postSwapGem's current coordinates, not on boardMove, and
                // hits the four diagonal cells at distance 1 and the four at distance 2 that lie
                // on the board. From (1,1) on a 6 by 6 board it hits (0,0), (0,2), (2,0), (2,2)
                // and (3,3).
                var swapY = this.postSwapGem.gemObject.yPos;
                var xMinusTwo = swapX - 2;
                var yMinusTwo = swapY - 2;
                var xMinusOne = swapX - 1;
                var yMinusOne = swapY - 1;
                var xPlusTwo = swapX + 2;
                var yPlusTwo = swapY + 2;
                var xPlusOne = swapX + 1;
                var yPlusOne = swapY + 1;

                if (xMinusTwo >= 0)
                {
                    if (yMinusTwo >= 0)
                    {
                        var gemObject = gemArray[xMinusTwo, yMinusTwo];
                        AddGemObjectToExplode(gemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }

                    if (yPlusTwo < yCount)
                    {
                        var gemObject = gemArray[xMinusTwo, yPlusTwo];
                        AddGemObjectToExplode(gemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                }

                if (xPlusTwo < xCount)
                {
                    if (yMinusTwo >= 0)
                    {
                        var gemObject = gemArray[xPlusTwo, yMinusTwo];
                        AddGemObjectToExplode(gemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }

                    if (yPlusTwo < yCount)
                    {
                        var gemObject = gemArray[xPlusTwo, yPlusTwo];
                        AddGemObjectToExplode(gemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                }

                if (xMinusOne >= 0)
                {
                    if (yMinusOne >= 0)
                    {
                        var gemObject = gemArray[xMinusOne, yMinusOne];
                        AddGemObjectToExplode(gemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }

                    if (yPlusOne < yCount)
                    {
                        var gemObject = gemArray[xMinusOne, yPlusOne];
                        AddGemObjectToExplode(gemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                }

                if (xPlusOne < xCount)
                {
                    if (yMinusOne >= 0)
                    {
                        var gemObject = gemArray[xPlusOne, yMinusOne];
                        AddGemObjectToExplode(gemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }

                    if (yPlusOne < yCount)
                    {
                        var gemObject = gemArray[xPlusOne, yPlusOne];
                        AddGemObjectToExplode(gemObject, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                    }
                }
            }

            // Game Mode Thunderstrike
            if (ModeHelper.HasMode(gameModes, ModeType.Thunderstrike) && this.postSwapGem != null)
            {
                // Thunderstrike
                var powerGems = GetAxieGemObjectArrayByType(gemObjectList, AxieGemType.Power);
                // Thunderstrike picks only from Power copies not already exploding, so it adds new
                // cells. The pick count is the mode factor rounded: a factor of 2.6 gives 3 picks,
                // fewer if candidates run out.
                foreach (var explodedGemObject in explodedGemObjectList)
                {
                    if (explodedGemObject.gemType == AxieGemType.Power)
                    {
                        powerGems.Remove(explodedGemObject);
                    }
                }

                // Randomize X amount of Gems
                var thunderstrikeGemCount = Mathf.RoundToInt(ModeHelper.GetModeFactor(gameModes, ModeType.Thunderstrike));
                for (var i = 0; i < thunderstrikeGemCount; i++)
                {
                    if (powerGems.Count > 0)
                    {
                        var randomGemIndex = Random.Range(0, powerGems.Count);
                        var currentGem = powerGems[randomGemIndex];
                        AddGemObjectToExplode(currentGem, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                        powerGems.Remove(currentGem);
                    }
                }
            }

            // Game Mode Primal Enchant
            var primalEnchantBase = battleState.currentAxie.GetPrimalEnchantBase();
            // Primal Enchant breaks round(factor) random copies of the mapped type that are not
            // yet exploding, whenever the current axie's enchant type parses; unlike Thunderstrike
            // and CrossSlasher it does not depend on postSwapGem.
            if (TryGetPrimalEnchantType(primalEnchantBase, out var primalEnchantType))
            {
                var gemType = PrimalEnchantHelper.GetAxieGemTypeByEnchantType(primalEnchantType);
                var gemObjects = GetAxieGemObjectArrayByType(gemObjectList, gemType);

                foreach (var explodedGemObject in explodedGemObjectList)
                {
                    gemObjects.Remove(explodedGemObject);
                }

                // A factor of 0.4 rounds to 0 and breaks nothing; each pick is removed from the
                // candidates so none repeats.
                var loopCount = Mathf.RoundToInt(primalEnchantBase.factor);
                for (var i = 0; i < loopCount; i++)
                {
                    if (gemObjects.Count > 0)
                    {
                        var randomGemIndex = Random.Range(0, gemObjects.Count);
                        var currentGem = gemObjects[randomGemIndex];
                        AddGemObjectToExplode(currentGem, gemArray, explodedGemObjectList, explodedSpecialGemObjectList);
                        gemObjects.Remove(currentGem);
                    }
                }
            }

            // Gather Data
            if (explodedGemObjectList.Count > 0)
            {
                // Calculate Special Gem Explosion
                var checkExplodedSpecialGemByType = new int[4];
                // Rainbow neighbour bonuses go into the same array that regular counts are then
                // added to, so each slot ends as regular count plus capped bonus; Rainbow copies
                // themselves add nothing.
                CheckSpecialGemExplosion(gemArray, explodedGemObjectList, explodedSpecialGemObjectList, checkExplodedSpecialGemByType);

                // Count Accumulated Gem
                foreach (var gem in explodedGemObjectList)
                {
                    CheckAccumulateGems(gem, checkExplodedSpecialGemByType);
                }

                boardMove.explodedGemByType = checkExplodedSpecialGemByType;
            }
        }
    }

    /// <summary>
    /// Type filter on copied gem data; as with GetGemArrayByType, Random returns the input list
    /// itself.
    /// </summary>
    public List<AxieGemObject> GetAxieGemObjectArrayByType(List<AxieGemObject> gemObjectList, AxieGemType gemType)
    {
        // Check For Axie gem
        if (gemType == AxieGemType.Random)
        {
            return gemObjectList;
        }

        List<AxieGemObject> currGemObjects = new List<AxieGemObject>();
        {
            foreach (AxieGemObject currGemObject in gemObjectList)
            {
                if (currGemObject.gemType == gemType)
                {
                    currGemObjects.Add(currGemObject);
                }
            }
        }
        return currGemObjects;
    }

    /// <summary>
    /// Adds a copy to the preview explosion list once, and a Rainbow copy also to the special list;
    /// the grid argument is not read here.
    /// </summary>
    public void AddGemObjectToExplode(AxieGemObject currGem, AxieGemObject[,] checkGemArray, List<AxieGemObject> checkExplodedGemList, List<AxieGemObject> checkExplodedSpecialGemList)
    {
        if (!checkExplodedGemList.Contains(currGem))
        {
            checkExplodedGemList.Add(currGem);
        }

        // Check If Special Gem
        if (currGem.gemType == AxieGemType.Rainbow)
        {
            if (!checkExplodedSpecialGemList.Contains(currGem))
            {
                checkExplodedSpecialGemList.Add(currGem);
            }
        }
    }

    /// <summary>
    /// For each exploding Rainbow, each orthogonal neighbour that is also exploding adds one to its
    /// type's slot, but no slot may exceed the number of exploding Rainbows. One Rainbow with
    /// exploding Stars left and right and a Moon below gives Star 1 and Moon 1.
    /// </summary>
    public void CheckSpecialGemExplosion(AxieGemObject[,] checkGemArray, List<AxieGemObject> checkExplodedGemList, List<AxieGemObject> checkExplodedSpecialGemList, int[] checkExplodedSpecialGemByType)
    {
        foreach (AxieGemObject currGem in checkExplodedSpecialGemList)
        {
            var gemXPos = currGem.xPos;
            var gemYPos = currGem.yPos;

            // Left
            if (gemXPos > 0)
            {
                var nextGem = checkGemArray[gemXPos - 1, gemYPos];
                if (checkExplodedGemList.Contains(nextGem))
                {
                    AddGemToCheckExplodedSpecialGemByIndex(nextGem, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
                }
            }

            // Right
            if (gemXPos < xCount - 1)
            {
                var nextGem = checkGemArray[gemXPos + 1, gemYPos];
                if (checkExplodedGemList.Contains(nextGem))
                {
                    AddGemToCheckExplodedSpecialGemByIndex(nextGem, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
                }
            }

            // Bottom
            if (gemYPos > 0)
            {
                var nextGem = checkGemArray[gemXPos, gemYPos - 1];
                if (checkExplodedGemList.Contains(nextGem))
                {
                    AddGemToCheckExplodedSpecialGemByIndex(nextGem, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
                }
            }

            // Top
            if (gemYPos < yCount - 1)
            {
                var nextGem = checkGemArray[gemXPos, gemYPos + 1];
                if (checkExplodedGemList.Contains(nextGem))
                {
                    AddGemToCheckExplodedSpecialGemByIndex(nextGem, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
                }
            }
        }
    }

    /// <summary>
    /// Maps a neighbour's type to slot 0 to 3; Rainbow neighbours add nothing.
    /// </summary>
    public void AddGemToCheckExplodedSpecialGemByIndex(AxieGemObject currGem, List<AxieGemObject> checkExplodedSpecialGemList, int[] checkExplodedSpecialGemByType)
    {
        // Returns
        if (currGem.gemType == AxieGemType.Moon)
        {
            AddGemToCheckExplodedSpecialGemByIndex(0, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
        }
        else if (currGem.gemType == AxieGemType.Star)
        {
            AddGemToCheckExplodedSpecialGemByIndex(1, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
        }
        else if (currGem.gemType == AxieGemType.Sun)
        {
            AddGemToCheckExplodedSpecialGemByIndex(2, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
        }
        else if (currGem.gemType == AxieGemType.Power)
        {
            AddGemToCheckExplodedSpecialGemByIndex(3, checkExplodedSpecialGemList, checkExplodedSpecialGemByType);
        }
    }

    /// <summary>
    /// Raises a slot only while it is below the Rainbow count, which is the cap described above.
    /// </summary>
    public void AddGemToCheckExplodedSpecialGemByIndex(int index, List<AxieGemObject> checkExplodedSpecialGemList, int[] checkExplodedSpecialGemByType)
    {
        if (checkExplodedSpecialGemByType[index] < checkExplodedSpecialGemList.Count)
        {
            checkExplodedSpecialGemByType[index]++;
        }
    }

    /// <summary>
    /// Adds one regular exploded copy to its type slot; Rainbow copies are not counted.
    /// </summary>
    public void CheckAccumulateGems(AxieGemObject currGem, int[] checkExplodedGemByType)
    {
        // Returns
        if (currGem.gemType == AxieGemType.Moon)
        {
            checkExplodedGemByType[0]++;
        }
        else if (currGem.gemType == AxieGemType.Star)
        {
            checkExplodedGemByType[1]++;
        }
        else if (currGem.gemType == AxieGemType.Sun)
        {
            checkExplodedGemByType[2]++;
        }
        else if (currGem.gemType == AxieGemType.Power)
        {
            checkExplodedGemByType[3]++;
        }
    }

    /// <summary>
    /// Returns true exactly once per settle: when every listed gem is floored and not being reset,
    /// it sets isReady and returns true, and later calls return false until a swap, break,
    /// ClearBoard or refill clears isReady. It only checks while isAnimating is set and isEnded is
    /// not.
    /// </summary>
    public bool CheckAllGemFloored()
    {
        var currFloored = 0;
        if (!isEnded && gems != null && isAnimating)
        {
            // Loop Gem Floored
            foreach (var gem in gems)
            {
                if (gem != null && gem.isFloored && !gem.isReset)
                {
                    currFloored++;
                }
            }

            // A null entry counts toward gems.Count but never as floored, so it would keep this
            // test from passing.
            if (currFloored >= gems.Count && !isReady)
            {
                isReady = true;
                return true;
            }
        }

        return false;
    }

    // Explode
    public void ExplodeGems()
    {
        // Prepare Gem Array
        if (gems != null && gems.Count > 0)
        {
            // Prepare Gem Array
            var gemArray = GetGemStatesInArray(gems);

            // Prepare Explode Gem Array
            gemsExplosionList = new List<GemState>();
            // ExplodeGems starts each pass with empty explosion lists, collects every line of
            // three on the live board, adds mode and enchant breaks only right after a player
            // swap, and then either destroys and scores the gems and queues a refill, or, with
            // nothing to explode, queues a full respawn when no move exists or ends the turn.
            explodedSpecialGemList = new List<GemState>();
            // Loop Check Explode Gem
            foreach (var gem in gems)
            {
                // Registers
                var gemXPos = gem.gemObject.xPos;
                var gemYPos = gem.gemObject.yPos;

                // Check X Axis
                if (gemXPos > 0 && gemXPos < xCount - 1)
                {
                    // Neighbours are dereferenced without null checks, so every cell must be
                    // filled when this runs.
                    var prevGem = gemArray[gemXPos - 1, gemYPos];
                    var nextGem = gemArray[gemXPos + 1, gemYPos];

                    // Check if match x 3
                    if (CheckMinMatch(prevGem.gemObject, gem.gemObject, nextGem.gemObject))
                    {
                        // A run longer than three is found from several centres; AddGemToExplode
                        // skips gems already listed, so each gem is destroyed once.
                        AddGemToExplode(gem, gemArray);
                        AddGemToExplode(prevGem, gemArray);
                        AddGemToExplode(nextGem, gemArray);
                    }
                }

                // Check Y Axis
                if (gemYPos > 0 && gemYPos < yCount - 1)
                {
                    var prevGem = gemArray[gemXPos, gemYPos + 1];
                    var nextGem = gemArray[gemXPos, gemYPos - 1];

                    // Check if match x 3
                    if (CheckMinMatch(prevGem.gemObject, gem.gemObject, nextGem.gemObject))
                    {
                        AddGemToExplode(gem, gemArray);
                        AddGemToExplode(prevGem, gemArray);
                        AddGemToExplode(nextGem, gemArray);
                    }
                }
            }

            // Apply Swap Explode
            if (this.postSwapExplode)
            {
                // Apply ThunderStike
                ThunderstrikeGems(gemArray);

                // Apply CrossSlasher
                CrossSlashSwapGems(gemArray);

                // Apply Slash
                SlashSwapGems(gemArray);

                // Apply Bomber
                BombSwapGems(gemArray);

                // Apply Primal Enchant
                ApplyPrimalEnchant(gemArray);
            }

            // Drops gems about to be destroyed from the reset list, so ResetGemStatus only touches
            // survivors above the gaps.
            RemoveExplodingGemFromReset();

            // There's explosion
            if (gemsExplosionList.Count > 0)
            {
                // Declare Explosion Number
                explodedCountByX = new int[6] { 0, 0, 0, 0, 0, 0 };
                explodedGemByType = new int[4] { 0, 0, 0, 0 };
                explodedSpecialGemByType = new int[4] { 0, 0, 0, 0 };

                // Runs before the destroy loop because that loop nulls the gemArray cells the
                // Rainbow neighbour scan reads.
                CalculateSpecialGemExplosion(gemArray);

                // Move Explosion Gem
                foreach (GemState currGem in this.gemsExplosionList)
                {
                    // Accumulate Gem
                    AccumulateGems(currGem);

                    // Clearing the cell keeps later reads of gemArray from seeing destroyed gems,
                    // and the column count tells RestoreGems how many to spawn.
                    var gemXPos = currGem.gemObject.xPos;
                    var gemYPos = currGem.gemObject.yPos;

                    // Remove Gem from array
                    gems.Remove(currGem);
                    gemArray[gemXPos, gemYPos] = null;

                    // Set Gem Exploded
                    currGem.OnExplode();

                    // Destroy Explosion Gem Game Object
                    Destroy(currGem.gameObject);

                    // Increment Count   
                    explodedCountByX[gemXPos]++;
                }

                // Trigger Gem Effects
                this.ActivateGemEffects();

                // Reset Gem Status
                ResetGemStatus();

                // Generate Gems
                BattleEventHelper.EnqueueEvent(new RestoreGemsEvent());
            }
            else
            {
                // With nothing to explode, a board without any possible move is replaced through
                // SpawnGemsEvent; otherwise the board is idle and the turn ends.
                if (!CheckBoardHasValidMoves())
                {
                    // Respawn Gems
                    BattleEventHelper.EnqueueEvent(new SpawnGemsEvent());
                }
                else
                {
                    // End Turn
                    isAnimating = false;
                    isReady = true;
                    BattleEventHelper.EnqueueEvent(new EndTurnEvent());
                }
            }
        }
    }

    /// <summary>
    /// Adds up to eight cells on the diagonals at distance 1 and 2 around postSwapGem, skipping
    /// those off the board; with the gem in a corner only the two cells on its one inward diagonal
    /// remain.
    /// </summary>
    public void CrossSlashSwapGems(GemState[,] gemArray)
    {
        // Check For Cross Slasher
        if (ModeHelper.HasMode(gameModes, ModeType.CrossSlasher) && this.postSwapGem != null)
        {
            // Cross Slasher
            var swapX = this.postSwapGem.gemObject.xPos;
            var swapY = this.postSwapGem.gemObject.yPos;
            var xMinusTwo = swapX - 2;
            var yMinusTwo = swapY - 2;
            var xMinusOne = swapX - 1;
            var yMinusOne = swapY - 1;
            var xPlusTwo = swapX + 2;
            var yPlusTwo = swapY + 2;
            var xPlusOne = swapX + 1;
            var yPlusOne = swapY + 1;

            if (xMinusTwo >= 0)
            {
                if (yMinusTwo >= 0)
                {   
                    var currGem = gemArray[xMinusTwo, yMinusTwo];
                    AddGemToExplode(currGem, gemArray);
                }

                if (yPlusTwo < yCount)
                {
                    var currGem = gemArray[xMinusTwo, yPlusTwo];
                    AddGemToExplode(currGem, gemArray);
                }
            }

            if (xPlusTwo < xCount)
            {
                if (yMinusTwo >= 0)
                {
                    var currGem = gemArray[xPlusTwo, yMinusTwo];
                    AddGemToExplode(currGem, gemArray);
                }

                if (yPlusTwo < yCount)
                {
                    var currGem = gemArray[xPlusTwo, yPlusTwo];
                    AddGemToExplode(currGem, gemArray);
                }
            }

            if (xMinusOne >= 0)
            {
                if (yMinusOne >= 0)
                {
                    var currGem = gemArray[xMinusOne, yMinusOne];
                    AddGemToExplode(currGem, gemArray);
                }

                if (yPlusOne < yCount)
                {
                    var currGem = gemArray[xMinusOne, yPlusOne];
                    AddGemToExplode(currGem, gemArray);
                }
            }

            if (xPlusOne < xCount)
            {
                if (yMinusOne >= 0)
                {
                    var currGem = gemArray[xPlusOne, yMinusOne];
                    AddGemToExplode(currGem, gemArray);
                }

                if (yPlusOne < yCount)
                {
                    var currGem = gemArray[xPlusOne, yPlusOne];
                    AddGemToExplode(currGem, gemArray);
                }
            }
        }
    }

    /// <summary>
    /// Clears the whole column of postSwapGem after a vertical swap, or its whole row after a
    /// horizontal one.
    /// </summary>
    public void SlashSwapGems(GemState[,] gemArray)
    {
        // Check For Slash
        if (ModeHelper.HasMode(gameModes, ModeType.Slasher) && this.postSwapGem != null)
        {
            // Swap Explode
            if (postSwapXAxis)
            {
                var swapX = this.postSwapGem.gemObject.xPos;
                for (var y = 0; y < xCount; y++)
                {
                    // Check X Axis
                    var currGem = gemArray[swapX, y];
                    AddGemToExplode(currGem, gemArray);
                }
            }
            else
            {
                var swapY = this.postSwapGem.gemObject.yPos;
                for (var x = 0; x < yCount; x++)
                {
                    // Check Y Axis
                    var currGem = gemArray[x, swapY];
                    AddGemToExplode(currGem, gemArray);
                }
            }
        }
    }

    /// <summary>
    /// Adds the 3 by 3 block around postSwapGem, clipped at the edges; a gem on an edge but not in
    /// a corner gives six cells.
    /// </summary>
    public void BombSwapGems(GemState[,] gemArray)
    {
        // Check For Bombers
        if (ModeHelper.HasMode(gameModes, ModeType.Bomber) && this.postSwapGem != null)
        {
            // Bomber The Parts
            var centerX = this.postSwapGem.gemObject.xPos;
            var centerY = this.postSwapGem.gemObject.yPos;

            // Check X Axis -1
            if (centerX > 0)
            {
                var currX = centerX - 1;

                // Check -1 for Y axis -1
                if (centerY > 0)
                {
                    var currY = centerY - 1;
                    var currGem = gemArray[currX, currY];

                    // Set Explode State
                    AddGemToExplode(currGem, gemArray);
                }

                // Check 0 for Y axis
                {
                    var currGem = gemArray[currX, centerY];

                    // Set Explode State
                    AddGemToExplode(currGem, gemArray);
                }

                // Check +1 for Y axis
                if (centerY < yCount - 1)
                {
                    var currY = centerY + 1;
                    var currGem = gemArray[currX, currY];

                    // Set Explode State
                    AddGemToExplode(currGem, gemArray);
                }
            }

            // Check Y Axis -1
            if (centerY > 0)
            {
                // Check for Y Axis
                var currY = centerY - 1;
                var currGem = gemArray[centerX, currY];

                // Set Explode State
                AddGemToExplode(currGem, gemArray);
            }

            // Check 0 Axis X 0 Axis Y
            {
                var currGem = gemArray[centerX, centerY];

                // Set Explode State
                AddGemToExplode(currGem, gemArray);
            }

            // Check Y Axis +1
            if (centerY < yCount - 1)
            {
                // Check for Y Axis
                var currY = centerY + 1;
                var currGem = gemArray[centerX, currY];

                // Set Explode State
                AddGemToExplode(currGem, gemArray);
            }

            // Check X Axis +1
            if (centerX < xCount - 1)
            {
                var currX = centerX + 1;

                // Check -1 for Y axis -1
                if (centerY > 0)
                {
                    var currY = centerY - 1;
                    var currGem = gemArray[currX, currY];

                    // Set Explode State
                    AddGemToExplode(currGem, gemArray);
                }

                // Check 0 for Y axis
                {
                    var currGem = gemArray[currX, centerY];

                    // Set Explode State
                    AddGemToExplode(currGem, gemArray);
                }

                // Check +1 for Y axis
                if (centerY < yCount - 1)
                {
                    var currY = centerY + 1;
                    var currGem = gemArray[currX, currY];

                    // Set Explode State
                    AddGemToExplode(currGem, gemArray);
                }
            }
        }
    }

    /// <summary>
    /// Reads the current axie's enchant on each call; when its type parses, it breaks up to
    /// round(factor) random live gems of the mapped type that are not already in the explosion
    /// list.
    /// </summary>
    public void ApplyPrimalEnchant(GemState[,] gemArray)
    {
        var primalEnchantBase = battleState.currentAxie.GetPrimalEnchantBase();
        if (TryGetPrimalEnchantType(primalEnchantBase, out var primalEnchantType))
        {
            var gemType = PrimalEnchantHelper.GetAxieGemTypeByEnchantType(primalEnchantType);
            var gemObjects = GetGemArrayByType(gems, gemType);

            foreach (var explodedGemObject in gemsExplosionList)
            {
                gemObjects.Remove(explodedGemObject);
            }

            var loopCount = Mathf.RoundToInt(primalEnchantBase.factor);
            for (var i = 0; i < loopCount; i++)
            {
                if (gemObjects.Count > 0)
                {
                    var randomGemIndex = Random.Range(0, gemObjects.Count);
                    var currentGem = gemObjects[randomGemIndex];
                    AddGemToExplode(currentGem, gemArray);
                    gemObjects.Remove(currentGem);
                }
            }
        }
    }

    /// <summary>
    /// Accepts an enchant only if its type string names a defined PrimalEnchantType. Enum.TryParse
    /// also accepts numeric text and yields whatever number it holds, so IsDefined rejects values
    /// outside the enum. The out value is preset because the short-circuit can return before
    /// TryParse assigns it.
    /// </summary>
    private static bool TryGetPrimalEnchantType(PrimalEnchantBaseObj primalEnchantBase, out PrimalEnchantType primalEnchantType)
    {
        primalEnchantType = PrimalEnchantType.BreakMoon;
        return primalEnchantBase != null &&
               !string.IsNullOrEmpty(primalEnchantBase.type) &&
               Enum.TryParse(primalEnchantBase.type, out primalEnchantType) &&
               Enum.IsDefined(typeof(PrimalEnchantType), primalEnchantType);
    }

    /// <summary>
    /// Breaks round(mode factor) random Power gems not yet in the explosion list. It runs first
    /// among the swap effects, so only gems from lines are excluded; a gem it picks may be added
    /// again by a later effect, which AddGemToExplode ignores.
    /// </summary>
    public void ThunderstrikeGems(GemState[,] gemArray)
    {
        // Check For Thunderstrike 
        if (ModeHelper.HasMode(gameModes, ModeType.Thunderstrike) && this.postSwapGem != null)
        {
            // Thunderstrike
            var gemObjects = GetGemArrayByType(gems, AxieGemType.Power);
            foreach (var explodedGemObject in gemsExplosionList)
            {
                if (explodedGemObject.gemObject.gemType == AxieGemType.Power)
                {
                    gemObjects.Remove(explodedGemObject);
                }
            }

            // Randomize X amount of Gems
            var thunderstrikeGemCount = Mathf.RoundToInt(ModeHelper.GetModeFactor(gameModes, ModeType.Thunderstrike));
            for (var i = 0; i < thunderstrikeGemCount; i++)
            {
                if (gemObjects.Count > 0)
                {
                    var randomGemIndex = Random.Range(0, gemObjects.Count);
                    var currentGem = gemObjects[randomGemIndex];
                    AddGemToExplode(currentGem, gemArray);
                    gemObjects.Remove(currentGem);
                }
            }
        }
    }
    #region Restore Gem
    /// <summary>
    /// Refills each column with as many new gems as it lost, stacked above the board as in
    /// SpawnGems: a column that lost 3 gets gems at local y 10, 14 and 18 when yCount is 6. Unlike
    /// SpawnGems, gemObject coordinates are not assigned here. It adds the new gems to gemStats,
    /// zeroes the column counts and re-arms CheckAllGemFloored.
    /// </summary>
    public void RestoreGems()
    {
        var isExploding = false;
        var explodedMoon = 0;
        var explodedStar = 0;
        var explodedSun = 0;
        var explodedPower = 0;
        var explodedRainbow = 0;
        // With no prefabs nothing spawns, but the column counts below are still cleared.
        if (gemPrefabs != null && gemPrefabs.Length > 0)
        {
            // Loop X
            for (var x = 0; x < xCount; x++)
            {
                // Loop Y
                for (var y = 0; y < explodedCountByX[x]; y++)
                {
                    // Instantiate Gem Prefabs
                    var gem = Instantiate(RandomizeGemPrefab(), this.gameObject.transform, false);
                    gem.GetComponent<Rigidbody2D>().gravityScale = 2f;

                    // Set Initial Position
                    gem.transform.localPosition = new Vector3(x, yCount + (y * 4 + 4), 0);

                    // Add GemState
                    var gemState = gem.GetComponent<GemState>();
                    gemState.SetActive(true);
                    // New gems join the live list right away, so CheckAllGemFloored waits for them
                    // too.
                    this.gems.Add(gemState);

                    if (gemState.gemObject.gemType.Equals(AxieGemType.Moon))
                    {
                        explodedMoon++;
                    }
                    else if (gemState.gemObject.gemType.Equals(AxieGemType.Star))
                    {
                        explodedStar++;
                    }
                    else if (gemState.gemObject.gemType.Equals(AxieGemType.Sun))
                    {
                        explodedSun++;
                    }
                    else if (gemState.gemObject.gemType.Equals(AxieGemType.Power))
                    {
                        explodedPower++;
                    }
                    else if (gemState.gemObject.gemType.Equals(AxieGemType.Rainbow))
                    {
                        explodedRainbow++;
                    }

                    // Set Is Exploding
                    isExploding = true;

                    // Activate Gem Game Object
                    gem.SetActive(true);
                }
            }
        }

        // Reset Exploded count
        explodedCountByX = new int[6] { 0, 0, 0, 0, 0, 0 };

        // Set Exploding
        if (isExploding)
        {
            // Flags change only when at least one gem spawned; with none, isReady and isAnimating
            // keep their values.
            gemStats[0] = gemStats[0] + explodedMoon;
            gemStats[1] = gemStats[1] + explodedStar;
            gemStats[2] = gemStats[2] + explodedSun;
            gemStats[3] = gemStats[3] + explodedPower;
            gemStats[4] = gemStats[4] + explodedRainbow;
            isReady = false;
            isAnimating = true;
        }
    }
    #endregion

    #region Reset Gem state
    // Reset Gem state
    private void ResetGemStatus()
    {
        // Calls ResetFloor on every gem in gemsToResetList; the list itself is not cleared here.
        if (gems != null)
        {
            foreach (GemState gem in gemsToResetList)
            {
                gem.ResetFloor();
            }
        }
    }
    #endregion

    #region Gem Explode Effect
    /// <summary>
    /// Turns the per-type counts of the pass into effects. For Moon, Star and Sun the total is
    /// regular plus Rainbow bonus: it is added to the player's match count as is, and to the
    /// resource gain tripled after a player swap. Example: 3 Moon plus a bonus of 1 after a swap
    /// adds 4 to playerMatchMoon and a gain of 12.
    /// </summary>
    private void ActivateGemEffects()
    {
        // Gem Stats
        var hasUpdatedMoon = false;
        var hasUpdatedStar = false;
        var hasUpdatedSun = false;
        var hasUpdatedPower = false;
        // This local BoardModifier holds only this pass's gains and hides the boardModifier field;
        // its Power slot is not written.
        var boardModifier = new BoardModifier();

        // For Moon
        var totalExplode = this.explodedGemByType[0] + this.explodedSpecialGemByType[0];
        if (totalExplode > 0)
        {
            // Set Has Updated Gem
            hasUpdatedMoon = true;

            var totalNewGem = totalExplode;

            // Update Player Match Gems
            var currentPlayer = battleState.currentPlayer;
            currentPlayer.playerMatchMoon += totalNewGem;

            if (this.postSwapExplode)
            {
                totalNewGem = totalExplode * 3;
            }
            boardModifier.gemModifiers[0] = totalNewGem;

            // Trigger Break Moon
            var currentTrigger = currentPlayer;
            var targetTrigger = battleState.targetPlayer;
            // Each broken type raises its own trigger event with the current and target players.
            BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.BreakMoon, currentTrigger, targetTrigger));
        }

        // For Star
        var totalNewStar = this.explodedGemByType[1] + this.explodedSpecialGemByType[1];
        if (totalNewStar > 0)
        {
            // Set Has Updated Gem
            hasUpdatedStar = true;

            // Update Player Match Gems
            var currentPlayer = battleState.currentPlayer;
            currentPlayer.playerMatchStar += totalNewStar;

            var totalNewGem = totalNewStar;
            if (this.postSwapExplode)
            {
                totalNewGem = totalNewStar * 3;
            }
            boardModifier.gemModifiers[1] = totalNewGem;

            // Trigger Break Star
            var currentTrigger = currentPlayer;
            var targetTrigger = battleState.targetPlayer;
            BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.BreakStar, currentTrigger, targetTrigger));
        }

        // For Sun
        var totalNewSun = this.explodedGemByType[2] + this.explodedSpecialGemByType[2];
        if (totalNewSun > 0)
        {
            // Set Has Updated Gem
            hasUpdatedSun = true;

            // Update Player Match Gems
            var currentPlayer = battleState.currentPlayer;
            currentPlayer.playerMatchSun += totalNewSun;

            var totalNewGem = totalNewSun;
            if (this.postSwapExplode)
            {
                totalNewGem = totalNewSun * 3;
            }
            boardModifier.gemModifiers[2] = totalNewGem;

            // Trigger Break Sun
            var currentTrigger = currentPlayer;
            var targetTrigger = battleState.targetPlayer;
            BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.BreakSun, currentTrigger, targetTrigger));
        }

        // Update Gems
        if (hasUpdatedMoon || hasUpdatedStar || hasUpdatedSun)
        {
            // Add New Corpus Modifier
            var newCorpusModifier = new BattleActionResult();
            // One GainResourcesEvent carries all three gains together, and one random gain sound
            // plays, however many types broke.
            newCorpusModifier.gainResources = boardModifier;
            newCorpusModifier.sourcePlayer = battleState.currentPlayer;
            newCorpusModifier.targetPlayer = battleState.targetPlayer;

            // Queue Event
            BattleEventHelper.EnqueueEvent(new GainResourcesEvent(newCorpusModifier, true));

            // Play small SFX
            PlayGemEffect();
        }

        // For Power
        var totalNewPower = this.explodedGemByType[3] + this.explodedSpecialGemByType[3];
        if (totalNewPower > 0)
        {
            // Update Player Match Gems
            var currentPlayer = battleState.currentPlayer;
            // Power adds to the player's match count like the other types, but deals damage
            // instead of granting resources.
            currentPlayer.playerMatchPower += totalNewPower;

            // Add Corpus Damage
            var currentAxie = battleState.currentAxie;

            // Set Has Updated Gem
            hasUpdatedPower = true;

            // Calculate if the axie has primal core
            BattleActionResult newCombatResult;
            // With a primal core the result comes from CalculatePrimalEffectResult with the Power
            // count; otherwise the buffed damage is computed with 0.30 per Power gem as its third
            // argument, 0.9 for 3 gems, and the target then computes the damage it receives.
            if (currentAxie.axie.primalCore != null && currentAxie.axie.primalCore.primalCoreObj != null)
            {
                newCombatResult = currentAxie.CalculatePrimalEffectResult(totalNewPower, battleState.targetPlayer,
                        currentAxie.accuracyFactor, currentAxie.criticalFactor, battleState.damageModifier);
            }
            else 
            {
                var currentAxieDamage = currentAxie.CalculateBuffedAmountWithManaCoreLog(currentAxie.damagePower, currentAxie.GetDamageIncrease(), 0.30f * totalNewPower, ManaCoreEffectType.Damage, "Board Match Attack");
                newCombatResult = battleState.targetPlayer.CalculateReceiveDamage(currentAxieDamage, currentAxie.accuracyFactor, currentAxie.criticalFactor, battleState.damageModifier);
            }

            // Queue Event
            BattleEventHelper.EnqueueEvent(new BattleActionEvent(newCombatResult));

            // Trigger Break Power
            var currentTrigger = currentPlayer;
            var targetTrigger = battleState.targetPlayer;
            BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.BreakPower, currentTrigger, targetTrigger));
        }

        // Only one animation plays per pass: attack when Power broke, otherwise gain when another
        // type did.
        if (hasUpdatedPower)
        {
            // Check current axie
            if (battleState.currentAxie.hasAxie && battleState.currentAxie.mixerController != null)
            { 
                // Play Attack
                battleState.currentAxie.mixerController.PlayAttack();
            }
        }
        else if (hasUpdatedMoon || hasUpdatedStar || hasUpdatedSun)
        {
            // Check current axie
            if (battleState.currentAxie.hasAxie && battleState.currentAxie.mixerController != null)
            {
                // Play Gain
                battleState.currentAxie.mixerController.PlayGain();
            }
        }

        // Reset Post Swap
        this.postSwapExplode = false;
        // Clearing the swap state here means cascades after a refill repeat neither the mode
        // effects nor the tripled gain; BreakGems clears it as well, since it calls this method.
        this.postRestoreExplode = false;
        this.postSwapGem = default;

        // Add Combo
        var totalExplodeCombo = totalExplode + totalNewStar + totalNewSun + totalNewPower;
        // The combo is the sum of the four type totals, Rainbow gems counting only through their
        // bonuses, and the event is queued even when the sum is 0.
        BattleEventHelper.EnqueueImmediateEvent(new AddComboEvent(totalExplodeCombo));
    }
    #endregion

    /// <summary>
    /// Adds one exploded live gem to its type slot; Rainbow gems are not counted.
    /// </summary>
    private void AccumulateGems(GemState currGem)
    {
        // Returns
        if (currGem.gemObject.gemType == AxieGemType.Moon)
        {
            explodedGemByType[0]++;
        }
        else if (currGem.gemObject.gemType == AxieGemType.Star)
        {
            explodedGemByType[1]++;
        }
        else if (currGem.gemObject.gemType == AxieGemType.Sun)
        {
            explodedGemByType[2]++;
        }
        else if (currGem.gemObject.gemType == AxieGemType.Power)
        {
            explodedGemByType[3]++;
        }
    }

    /// <summary>
    /// Adds a gem to the explosion once, and every cell above it in its column to the reset list so
    /// those gems drop into the gap; a Rainbow is also recorded for the bonus scan. Exploding (2,1)
    /// on a 6-high board queues (2,2) through (2,5) for reset.
    /// </summary>
    private void AddGemToExplode(GemState currGem, GemState[,] gemArray)
    {
        if (!gemsExplosionList.Contains(currGem))
        {
            gemsExplosionList.Add(currGem);
        }

        var gemXPos = currGem.gemObject.xPos;
        var gemYPos = currGem.gemObject.yPos;
        for (var i = gemYPos + 1; i < yCount; i++)
        {
            var resetGem = gemArray[gemXPos, i];
            if (!gemsToResetList.Contains(resetGem))
            {
                gemsToResetList.Add(resetGem);
            }
        }

        // Check If Special Gem
        if (currGem.gemObject.gemType == AxieGemType.Rainbow)
        {
            if (!explodedSpecialGemList.Contains(currGem))
            {
                explodedSpecialGemList.Add(currGem);
            }
        }
    }

    /// <summary>
    /// A gem above one exploding gem may itself be exploding, so it must leave the reset list
    /// before it is destroyed.
    /// </summary>
    private void RemoveExplodingGemFromReset()
    {
        // Use HashSet for O(1) lookup instead of O(n) Contains check in RemoveAll
        var explosionSet = new HashSet<GemState>(gemsExplosionList);

        // Remove If Match Contains
        gemsToResetList.RemoveAll(item => explosionSet.Contains(item));
    }

    /// <summary>
    /// Live-board form of CheckSpecialGemExplosion: each exploding Rainbow credits the types of its
    /// exploding orthogonal neighbours, with every slot capped at the number of exploding Rainbows.
    /// </summary>
    private void CalculateSpecialGemExplosion(GemState[,] gemArray)
    {
        foreach (GemState currGem in explodedSpecialGemList)
        {
            var gemXPos = currGem.gemObject.xPos;
            var gemYPos = currGem.gemObject.yPos;

            // Left
            if (gemXPos > 0)
            {
                var nextGem = gemArray[gemXPos - 1, gemYPos];
                if (gemsExplosionList.Contains(nextGem))
                {
                    AddGemToExplodedSpecialGemByIndex(nextGem);
                }
            }

            // Right
            if (gemXPos < xCount - 1)
            {
                var nextGem = gemArray[gemXPos + 1, gemYPos];
                if (gemsExplosionList.Contains(nextGem))
                {
                    AddGemToExplodedSpecialGemByIndex(nextGem);
                }
            }

            // Bottom
            if (gemYPos > 0)
            {
                var nextGem = gemArray[gemXPos, gemYPos - 1];
                if (gemsExplosionList.Contains(nextGem))
                {
                    AddGemToExplodedSpecialGemByIndex(nextGem);
                }
            }

            // Top
            if (gemYPos < yCount - 1)
            {
                var nextGem = gemArray[gemXPos, gemYPos + 1];
                if (gemsExplosionList.Contains(nextGem))
                {
                    AddGemToExplodedSpecialGemByIndex(nextGem);
                }
            }
        }
    }

    /// <summary>
    /// Maps a live neighbour's type to slot 0 to 3; Rainbow neighbours add nothing.
    /// </summary>
    private void AddGemToExplodedSpecialGemByIndex(GemState currGem)
    {
        // Returns
        if (currGem.gemObject.gemType == AxieGemType.Moon)
        {
            AddGemToExplodedSpecialGemByIndex(0);
        }
        else if (currGem.gemObject.gemType == AxieGemType.Star)
        {
            AddGemToExplodedSpecialGemByIndex(1);
        }
        else if (currGem.gemObject.gemType == AxieGemType.Sun)
        {
            AddGemToExplodedSpecialGemByIndex(2);
        }
        else if (currGem.gemObject.gemType == AxieGemType.Power)
        {
            AddGemToExplodedSpecialGemByIndex(3);
        }
    }

    /// <summary>
    /// Caps each slot at the Rainbow count: with two Rainbows, three exploding Moon neighbours in
    /// total still give a Moon bonus of 2.
    /// </summary>
    private void AddGemToExplodedSpecialGemByIndex(int index)
    {
        if (explodedSpecialGemByType[index] < explodedSpecialGemList.Count)
        {
            explodedSpecialGemByType[index]++;
        }
    }

    /// <summary>
    /// Random.Range with ints excludes 4, so each of the four gain sounds has a one-in-four chance.
    /// </summary>
    private void PlayGemEffect()
    {
        // Play
        var random = UnityEngine.Random.Range(0, 4);
        if (random == 0)
        {
            // Play Sound
            MasterAudio.PlaySoundAndForget("GainResource1");
        }
        else if (random == 1)
        {
            // Play Sound
            MasterAudio.PlaySoundAndForget("GainResource2");
        }
        else if (random == 2)
        {
            // Play Sound
            MasterAudio.PlaySoundAndForget("GainResource3");
        }
        else if (random == 3)
        {
            // Play Sound
            MasterAudio.PlaySoundAndForget("GainResource4");
        }
    }

    #region Gem Conversion
    /// <summary>
    /// Snapshots the board as per-gem data from each live gem plus boardModifier and
    /// specialGemChance; gems must not be null, since it is iterated directly.
    /// </summary>
    public BoardStateData ConvertToStateData()
    {
        // Initiate Data
        var boardStateData = new BoardStateData();
        var gemStateDataList = new List<GemStateData>();

        // Gather List
        foreach (var gem in gems)
        {
            var gemStateData = gem.ConvertToStateData();
            gemStateDataList.Add(gemStateData);
        }

        boardStateData.gems = gemStateDataList;
        boardStateData.boardModifier = this.boardModifier;
        boardStateData.specialGemChance = this.specialGemChance;

        return boardStateData;
    }
    #endregion
}
