/*
 * Keeps a static spatial hash over a 130 by 130 square centred on the origin in the world XZ
 * plane, split into 8 by 8 cells, with separate lists per cell for players, NPCs, pickups and
 * spikes. Init must run before any other call, because it allocates the cells. Moving entities
 * call UpdatePos, which works out their cell from position and moves them between lists; the cell
 * is stored in the item's own gridCoords, where -1 means not in the grid. The radius queries visit
 * the block of cells the radius can reach, skip those the radius's bounding square misses, and
 * then test the exact squared distance. Static scratch objects are shared by all calls, so calls
 * must not overlap, for example across threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelManager
{
    /// <summary>
    /// A cell index pair, where -1, -1 marks an item that is not in the grid. Equals compares both
    /// fields and throws NullReferenceException if other is null.
    /// </summary>
    [Serializable]
    public class GridCoords
    {
        public int x = -1;
        public int y = -1;

        public bool Equals(GridCoords other)
        {
            return (this.x == other.x && this.y == other.y);
        }
    }

    /// <summary>
    /// gridCoords must return the same mutable object on every call, because UpdatePos and
    /// RemoveEntity write into it rather than replace it. Of position, only x and z pick the cell.
    /// </summary>
    public interface IGridItem
    {
        GridCoords gridCoords { get; }
        Vector3 position { get; }
    }

    public enum GridEntities
    {
        PLAYER = 0,
        NPC = 1,
        PICKUP = 2,
        SPIKE = 3
    }

    /// <summary>
    /// Returning true excludes the item from GetClosestEntityToPositionInRadius.
    /// </summary>
    public delegate bool ShouldIgnoreItemDelegate(IGridItem a_item);

    private const int gridDivisions = 8;
    private const int levelSize = 130;
    /// <summary>
    /// Adding 65 shifts the world range -65..65 to 0..130 before dividing by the cell size.
    /// </summary>
    private const int levelHalfWidth = 65;
    /// <summary>
    /// Integer ceiling of 130 / 8, which is (130 + 7) / 8 = 137 / 8 = 17, so the 8 cells span 136
    /// units and cover the whole level.
    /// </summary>
    private const int gridCellSize = (levelSize + gridDivisions - 1) / gridDivisions;

    /// <summary>
    /// Indexed [x, y], where y comes from world z.
    /// </summary>
    private static CellContents[,] cellContents;

    /// <summary>
    /// Scratch object shared by UpdatePos and the queries, so a call overwrites what the previous
    /// call left in it.
    /// </summary>
    private static GridCoords tempGridCoords = new GridCoords();
    /// <summary>
    /// A Vector2 is a struct, so returning it from GetPositionOfGridCell hands the caller a copy.
    /// </summary>
    private static Vector2 tempPosition;

    /// <summary>
    /// Holds the cell being visited inside the query loops, separate from the centre cell kept in
    /// tempGridCoords.
    /// </summary>
    private static GridCoords tempGridCoords2 = new GridCoords();

    /// <summary>
    /// Calling Init again throws away all lists, but items keep whatever gridCoords they already
    /// had.
    /// </summary>
    public static void Init()
    {
        cellContents = new CellContents[gridDivisions, gridDivisions];
        tempPosition = Helpers.Vec3Zero;
        for (int x = 0; x < gridDivisions; ++x)
        {
            for (int y = 0; y < gridDivisions; ++y)
            {
                cellContents[x, y] = new CellContents();
            }
        }
    }

    /// <summary>
    /// For position (10, 0, -40), x = (10 + 65) / 17 = 4 and y = (-40 + 65) / 17 = 1, giving cell
    /// (4, 1). Nothing changes unless the cell differs from the stored one. A position whose index
    /// falls outside 0..7, such as x = 71 giving 136 / 17 = 8, throws IndexOutOfRangeException. The
    /// entity type passed in must match the list the item was added to.
    /// </summary>
    public static void UpdatePos(GridEntities a_entityType, IGridItem a_item)
    {
        GetGridCoords(a_item.position, ref tempGridCoords);
        if (!tempGridCoords.Equals(a_item.gridCoords))
        {
            //Remove entity from its previous position
            switch(a_entityType)
            {
                case GridEntities.PLAYER:
                    // x and y are always set together, so checking x alone tells whether the item
                    // was already placed. On its first placement, with -1, -1, there is nothing to
                    // remove.
                    if (a_item.gridCoords.x >= 0)
                    {
                        cellContents[a_item.gridCoords.x, a_item.gridCoords.y].players.Remove(a_item);
                    }
                    cellContents[tempGridCoords.x, tempGridCoords.y].players.Add(a_item);
                    break;
                case GridEntities.NPC:
                    if (a_item.gridCoords.x >= 0)
                    {
                        cellContents[a_item.gridCoords.x, a_item.gridCoords.y].npcs.Remove(a_item);
                    }
                    cellContents[tempGridCoords.x, tempGridCoords.y].npcs.Add(a_item);
                    break;
                case GridEntities.PICKUP:
                    if (a_item.gridCoords.x >= 0)
                    {
                        cellContents[a_item.gridCoords.x, a_item.gridCoords.y].pickups.Remove(a_item);
                    }
                    cellContents[tempGridCoords.x, tempGridCoords.y].pickups.Add(a_item);
                    break;
                case GridEntities.SPIKE:
                    if (a_item.gridCoords.x >= 0)
                    {
                        cellContents[a_item.gridCoords.x, a_item.gridCoords.y].spikes.Remove(a_item);
                    }
                    cellContents[tempGridCoords.x, tempGridCoords.y].spikes.Add(a_item);
                    break;
                default:
                    throw new UnityException("Unhandled GridEntity " + a_entityType);
            }

            //Update the gridCoords
            a_item.gridCoords.x = tempGridCoords.x;
            // The item's own coordinate object is updated, which is why the next call sees the new
            // cell.
            a_item.gridCoords.y = tempGridCoords.y;
        }
    }

    /// <summary>
    /// Does nothing for an item not in the grid. Otherwise it resets the item to -1, -1, so a
    /// second call is harmless and a later UpdatePos adds it again.
    /// </summary>
    public static void RemoveEntity(GridEntities a_entityType, IGridItem a_item)
    {
        if (a_item.gridCoords.x < 0 || a_item.gridCoords.y < 0)
        {
            return;
        }

        List<IGridItem> list = GetListFromEntityTypeAndGridIndices(a_item.gridCoords.x, a_item.gridCoords.y, a_entityType);
        // The item may be missing if it was stored under another entity type, so it is only
        // removed if present.
        if (list.Contains(a_item))
        {
            list.Remove(a_item);
        }

        a_item.gridCoords.x = -1;
        a_item.gridCoords.y = -1;
    }

    /// <summary>
    /// Uses world x and z. The (int) cast truncates toward zero before dividing.
    /// </summary>
    private static void GetGridCoords(Vector3 a_position, ref GridCoords a_gridCoords)
    {
        a_gridCoords.x = ((int)a_position.x + levelHalfWidth) / gridCellSize;
        a_gridCoords.y = ((int)a_position.z + levelHalfWidth) / gridCellSize;
    }

    /// <summary>
    /// Returns the minimum corner of the cell in world units. For cell (4, 1) that is (68 - 65, 17
    /// - 65) = (3, -48).
    /// </summary>
    private static Vector2 GetPositionOfGridCell(GridCoords a_gridCoords)
    {
        tempPosition.x = (a_gridCoords.x * gridCellSize) - levelHalfWidth;
        tempPosition.y = (a_gridCoords.y * gridCellSize) - levelHalfWidth;
        return tempPosition;
    }

    /// <summary>
    /// The caller's list is cleared and refilled. With radius 20, ceil(20 / 17) = 2 cells each way,
    /// so up to a 5 by 5 block is scanned. Cells are chosen in XZ, but the final test uses the full
    /// 3D distance, including height. An item at exactly the radius is left out.
    /// </summary>
    public static void GetEntitiesInRadiusOfPosition(Vector3 a_pos, float a_radius, GridEntities a_entityType, ref List<IGridItem> a_items)
    {
        int numCellsFromCentreToSearch = (int)Mathf.Ceil((float)a_radius / gridCellSize);

        GetGridCoords(a_pos, ref tempGridCoords);
        a_items.Clear();

        float sqrRadius = a_radius * a_radius;

        for (int x = tempGridCoords.x - numCellsFromCentreToSearch; x <= tempGridCoords.x + numCellsFromCentreToSearch; ++x)
        {
            if (x < 0 || x >= gridDivisions)
            {
                continue;
            }

            for (int y = tempGridCoords.y - numCellsFromCentreToSearch; y <= tempGridCoords.y + numCellsFromCentreToSearch; ++y)
            {
                if (y < 0 || y >= gridDivisions)
                {
                    continue;
                }

                tempGridCoords2.x = x;
                tempGridCoords2.y = y;

                // The centre cell is always scanned; the other cells must pass the overlap test.
                if (x != tempGridCoords.x || y != tempGridCoords.y)
                {
                    if (!IsAnyPartOfRadiusInTile(a_pos, a_radius, sqrRadius, tempGridCoords2))
                    {
                        continue;
                    }
                }

                List<IGridItem> currentCell = GetListFromEntityTypeAndGridIndices(tempGridCoords2.x, tempGridCoords2.y, a_entityType);
                for (int i = 0; i < currentCell.Count; ++i)
                {
                    if ((currentCell[i].position - a_pos).sqrMagnitude < sqrRadius)
                    {
                        a_items.Add(currentCell[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null if no item qualifies. sqrRadius shrinks to the best squared distance found so
    /// far, so a later item must be strictly closer to replace it, and on a tie the first one found
    /// is kept.
    /// </summary>
    public static IGridItem GetClosestEntityToPositionInRadius(Vector3 a_pos, float a_radius, GridEntities a_entityType, IGridItem a_entityToIgnore, ShouldIgnoreItemDelegate a_shouldIgnoreItem = null)
    {
        int numCellsFromCentreToSearch = (int)Mathf.Ceil((float)a_radius / gridCellSize);

        GetGridCoords(a_pos, ref tempGridCoords);

        IGridItem closestEntity = null;

        float sqrRadius = a_radius * a_radius;

        for (int x = tempGridCoords.x - numCellsFromCentreToSearch; x <= tempGridCoords.x + numCellsFromCentreToSearch; ++x)
        {
            if (x < 0 || x >= gridDivisions)
            {
                continue;
            }

            for (int y = tempGridCoords.y - numCellsFromCentreToSearch; y <= tempGridCoords.y + numCellsFromCentreToSearch; ++y)
            {
                if (y < 0 || y >= gridDivisions)
                {
                    continue;
                }

                tempGridCoords2.x = x;
                tempGridCoords2.y = y;

                if (x != tempGridCoords.x || y != tempGridCoords.y)
                {
                    if (!IsAnyPartOfRadiusInTile(a_pos, a_radius, sqrRadius, tempGridCoords2))
                    {
                        continue;
                    }
                }

                List<IGridItem> currentCell = GetListFromEntityTypeAndGridIndices(tempGridCoords2.x, tempGridCoords2.y, a_entityType);
                for (int i = 0; i < currentCell.Count; ++i)
                {
                    // The ignored entity is compared by reference.
                    if (currentCell[i] == a_entityToIgnore)
                    {
                        continue;
                    }

                    if (a_shouldIgnoreItem != null && a_shouldIgnoreItem(currentCell[i]))
                    {
                        continue;
                    }

                    float sqrDist = (currentCell[i].position - a_pos).sqrMagnitude;
                    if (sqrDist < sqrRadius)
                    {
                        closestEntity = currentCell[i];
                        sqrRadius = sqrDist;
                    }
                }
            }
        }

        return closestEntity;
    }

    /// <summary>
    /// Tests the axis-aligned square of side 2r around the position, not the circle, against the
    /// cell's bounds on both axes, using strict comparisons. A corner cell can pass even though the
    /// circle misses it; the distance check in the callers filters those items out. a_sqrRadius is
    /// not read here.
    /// </summary>
    private static bool IsAnyPartOfRadiusInTile(Vector3 a_pos, float a_radius, float a_sqrRadius, GridCoords a_gridTile)
    {
        float radiusPointMinX = a_pos.x - a_radius;
        float radiusPointMaxX = a_pos.x + a_radius;
        float radiusPointMaxY = a_pos.z + a_radius;
        float radiusPointMinY = a_pos.z - a_radius;

        Vector2 gridCellPos = GetPositionOfGridCell(a_gridTile);

        float cellMinX = gridCellPos.x;
        float cellMaxX = gridCellPos.x + gridCellSize;
        float cellMinY = gridCellPos.y;
        float cellMaxY = gridCellPos.y + gridCellSize;

        if ((((radiusPointMinX < cellMinX) && (radiusPointMaxX > cellMinX)) //The min X is in the cell
            || ((radiusPointMinX < cellMaxX) && (radiusPointMaxX > cellMaxX))//The max X is in the cell
            || ((radiusPointMinX > cellMinX) && (radiusPointMaxX < cellMaxX)))//Both X's are in the cell
            && (((radiusPointMinY < cellMinY) && (radiusPointMaxY > cellMinY)) //The min Y is in the cell
                || ((radiusPointMinY < cellMaxY) && (radiusPointMaxY > cellMaxY))//The max Y is in the cell
                || ((radiusPointMinY > cellMinY) && (radiusPointMaxY < cellMaxY))))//Both Y's are in the cell
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Walks all 64 cells and logs each entry of the given type, naming the PlayerId for players.
    /// </summary>
    private static void DebugPrintAllEntitiesOfType(GridEntities a_entityType)
    {
        Debug.Log("--------------------------------------------------");
        Debug.Log("Debug Printing All Entities of Type!");
        Debug.Log("--------------------------------------------------");

        for (int x = 0; x < gridDivisions; ++x)
        {
            for (int y = 0; y < gridDivisions; ++y)
            {
                List<IGridItem> currentCell = GetListFromEntityTypeAndGridIndices(x, y, a_entityType);
                for (int i = 0; i < currentCell.Count; ++i)
                {
                    if (currentCell[i] == null)
                    {
                        Debug.Log("Null entity: " + x + "-" + y);
                    }
                    else if(a_entityType == GridEntities.PLAYER)
                    {
                        Debug.Log("Valid entity: " + (currentCell[i] as Player).controller.PlayerId + " " + x + "-" + y);
                    }
                    else
                    {
                        Debug.Log("Valid entity: " + x + "-" + y);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the live list, not a copy, so adding or removing through it changes the grid.
    /// Indices outside 0..7 throw IndexOutOfRangeException.
    /// </summary>
    private static List<IGridItem> GetListFromEntityTypeAndGridIndices(int a_xIndex, int a_yIndex, GridEntities a_entityType)
    {
        switch(a_entityType)
        {
            case GridEntities.PLAYER:
                return cellContents[a_xIndex, a_yIndex].players;
            case GridEntities.NPC:
                return cellContents[a_xIndex, a_yIndex].npcs;
            case GridEntities.PICKUP:
                return cellContents[a_xIndex, a_yIndex].pickups;
            case GridEntities.SPIKE:
                return cellContents[a_xIndex, a_yIndex].spikes;
            default:
                throw new UnityException("Unhandled GridEntity " + a_entityType);
        }
    }

    /// <summary>
    /// One list per GridEntities value.
    /// </summary>
    private class CellContents
    {
        public List<IGridItem> players = new List<IGridItem>();
        public List<IGridItem> npcs = new List<IGridItem>();
        public List<IGridItem> pickups = new List<IGridItem>();
        public List<IGridItem> spikes = new List<IGridItem>();
    }
}
