/*
 * Explore map state: nodes arrive as a flat mapData list carrying grid coordinates, and GetNodeMap
 * places them into an xCount by yCount grid that every neighbour query indexes.
 * HasExploredNeighbourNode, HasBlockedNeighbourNode and GetNeighbourNodes read nodeMap directly,
 * so GetNodeMap must run first or nodeMap is still null; GetExploredPercentage calls it itself.
 * The class also holds stamina, health, their totals, the loot list and a turn counter.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ExploreMapObj
{
    public List<ExploreMapNodeObj> mapData;
    /// <summary>
    /// Grid cache: once built it is never rebuilt, even if mapData, xCount or yCount change later.
    /// </summary>
    public ExploreMapNodeObj[,] nodeMap;
    public List<ExploreLootObj> lootData;
    public int stamina;
    public int health;
    public int totalStamina;
    public int totalHealth;

    public int xCount;
    public int yCount;
    public int turn;

    /// <summary>
    /// Builds the grid on the first call and returns the cached one afterwards. A node whose
    /// coordinates fall outside xCount by yCount throws IndexOutOfRangeException, cells that no
    /// node claims stay null, and a later node with the same coordinates overwrites an earlier one.
    /// </summary>
    public ExploreMapNodeObj[,] GetNodeMap() {
        if (nodeMap == null) {
            nodeMap = new ExploreMapNodeObj[xCount, yCount];

            if (mapData != null && mapData.Count > 0) {
                foreach (var node in mapData) {
                    nodeMap[node.xPos, node.yPos] = node;
                }
            }
        }

        return nodeMap;
    }


    /// <summary>
    /// Returns a fraction from 0 to 1, computed as one minus unexplored cells over the mapData
    /// count. For example, 25 nodes with 5 unexplored give 1 - 5/25 = 0.8. Every cell must hold a
    /// node, because status is read without a null check.
    /// </summary>
    public float GetExploredPercentage() {
        int totalNum = mapData.Count;
        int unexploredNum = 0;

        var newNodeMap = GetNodeMap();

        // GetUpperBound gives the last index, not the length, which is why both loops use <=.
        int length1 = newNodeMap.GetUpperBound(0);
        int length2 = newNodeMap.GetUpperBound(1);
        for (int x = newNodeMap.GetLowerBound(0); x <= length1; ++x) {
            for (int y = newNodeMap.GetLowerBound(1); y <= length2; ++y) {
                if (newNodeMap[x, y].status == ExploreMapNodeObj.NODE_UNEXPLORED) {
                    unexploredNum ++;
                }
            }
        }

        return 1 - (float) unexploredNum / (float) totalNum;
    }

    public bool IsFirstTurn() {
        return turn <= 0;
    }

    /// <summary>
    /// True when the node lies on any grid edge; on a 3 by 3 map, only the centre (1,1) is not a
    /// side node.
    /// </summary>
    public bool IsSideNode(ExploreMapNodeObj node) {
        int minX = 0;
        int minY = 0;
        int maxX = xCount - 1;
        int maxY = yCount - 1;

        if (node.xPos == minX || node.yPos == minY || node.xPos == maxX || node.yPos == maxY) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Scans the 3 by 3 block around the node, clipped at the edges and including the node itself,
    /// so an explored node counts as its own neighbour. A corner node checks only 4 cells, and each
    /// scanned cell must be non-null.
    /// </summary>
    public bool HasExploredNeighbourNode(ExploreMapNodeObj node) {
        int minX = 0;
        int minY = 0;
        int maxX = xCount - 1;
        int maxY = yCount - 1;

        int x = node.xPos;
        int y = node.yPos;

        for (int i = UnityEngine.Mathf.Max(minX, x - 1); i <= UnityEngine.Mathf.Min(maxX, x + 1); i ++) {
            for (int j = UnityEngine.Mathf.Max(minY, y - 1); j <= UnityEngine.Mathf.Min(maxY, y + 1); j ++) {
                if (nodeMap[i, j].status == ExploreMapNodeObj.NODE_EXPLORED) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Looks for blocking nodes inside a square of BOSS_CHIMERA_BLOCKING_RADIUS around the node,
    /// skipping null cells, then requires each blocker's own radius to reach the node on both axes.
    /// Example: with the node at (5,5) and a radius-1 blocker at (4,6), the offsets are 1 and 1, so
    /// the node is blocked.
    /// </summary>
    public bool HasBlockedNeighbourNode(ExploreMapNodeObj node) {
        int minX = 0;
        int minY = 0;
        int maxX = xCount - 1;
        int maxY = yCount - 1;

        int x = node.xPos;
        int y = node.yPos;
        int searchRadius = ExploreMapNodeObj.BOSS_CHIMERA_BLOCKING_RADIUS;

        for (int i = UnityEngine.Mathf.Max(minX, x - searchRadius); i <= UnityEngine.Mathf.Min(maxX, x + searchRadius); i ++) {
            for (int j = UnityEngine.Mathf.Max(minY, y - searchRadius); j <= UnityEngine.Mathf.Min(maxY, y + searchRadius); j ++) {
                var blockedNode = nodeMap[i, j];
                if (blockedNode == null || !blockedNode.BlocksNeighbourNodes()) {
                    continue;
                }

                int blockingRadius = blockedNode.GetBlockingRadius();
                if (UnityEngine.Mathf.Abs(blockedNode.xPos - x) <= blockingRadius
                    && UnityEngine.Mathf.Abs(blockedNode.yPos - y) <= blockingRadius) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the clipped 3 by 3 block, including the node itself and any null cells: 9 entries
    /// for an interior node and 4 for a corner.
    /// </summary>
    public List<ExploreMapNodeObj> GetNeighbourNodes(ExploreMapNodeObj node) {
        int minX = 0;
        int minY = 0;
        int maxX = xCount - 1;
        int maxY = yCount - 1;

        int x = node.xPos;
        int y = node.yPos;

        var result = new List<ExploreMapNodeObj>();
        for (int i = UnityEngine.Mathf.Max(minX, x - 1); i <= UnityEngine.Mathf.Min(maxX, x + 1); i ++) {
            for (int j = UnityEngine.Mathf.Max(minY, y - 1); j <= UnityEngine.Mathf.Min(maxY, y + 1); j ++) {
                var neighbourNode = nodeMap[i, j];
                result.Add (neighbourNode);
            }
        }

        return result;
    }


}
