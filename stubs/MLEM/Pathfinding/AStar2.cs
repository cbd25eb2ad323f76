// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;

namespace MLEM.Pathfinding;

/// <summary>A* on a 2D grid of <see cref="Point"/>s, moving to the four (or, with diagonals, eight) adjacent cells.</summary>
public class AStar2 : AStar<Point> {

    private static readonly Point[] Straight = [new(0, -1), new(1, 0), new(0, 1), new(-1, 0)];
    private static readonly Point[] Diagonal = [new(1, -1), new(1, 1), new(-1, 1), new(-1, -1)];
    private readonly bool includeDiagonals;

    public AStar2(GetCost defaultCostFunction, bool includeDiagonals, float defaultCost = 1, int defaultMaxTries = 10000, CollectAdditionalNeighbors defaultAdditionalNeighbors = null)
        : base(defaultCostFunction, defaultCost, defaultMaxTries, defaultAdditionalNeighbors) {
        this.includeDiagonals = includeDiagonals;
    }

    protected override float GetHeuristicDistance(Point start, Point position) {
        var dx = Math.Abs(position.X - start.X);
        var dy = Math.Abs(position.Y - start.Y);
        return this.includeDiagonals ? Math.Max(dx, dy) : dx + dy;
    }

    protected override void CollectNeighbors(Point position, ISet<Point> neighbors) {
        foreach (var offset in Straight)
            neighbors.Add(position + offset);
        if (this.includeDiagonals) {
            foreach (var offset in Diagonal)
                neighbors.Add(position + offset);
        }
    }

}
