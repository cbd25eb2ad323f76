// Part of the replacement for the MLEM library, written from the game's calls.
namespace MLEM.Pathfinding;

/// <summary>
/// A* search over positions of type <typeparamref name="T"/>. Subclasses say which positions neighbour each other
/// and estimate distances; a cost function gives the cost of each step (<see cref="float.PositiveInfinity"/>: blocked).
/// Each search keeps its state in locals, so one instance may search on several threads at once.
/// </summary>
public abstract class AStar<T> {

    /// <summary>The cost of stepping from <paramref name="currPos"/> to its neighbour <paramref name="nextPos"/>.</summary>
    public delegate float GetCost(T currPos, T nextPos);
    /// <summary>Adds neighbours beyond those of <see cref="CollectNeighbors"/>.</summary>
    public delegate void CollectAdditionalNeighbors(T position, ISet<T> neighbors);

    public GetCost DefaultCostFunction;
    public float DefaultCost;
    /// <summary>How many positions a search may expand before it gives up.</summary>
    public int DefaultMaxTries;
    public CollectAdditionalNeighbors DefaultAdditionalNeighbors;

    /// <param name="defaultCostFunction">Cost function when a search gives none; null: every step costs <paramref name="defaultCost"/>.</param>
    protected AStar(GetCost defaultCostFunction, float defaultCost, int defaultMaxTries, CollectAdditionalNeighbors defaultAdditionalNeighbors) {
        this.DefaultCostFunction = defaultCostFunction;
        this.DefaultCost = defaultCost;
        this.DefaultMaxTries = defaultMaxTries;
        this.DefaultAdditionalNeighbors = defaultAdditionalNeighbors;
    }

    /// <summary>The cheapest path from start to goal, start first and goal last, or null if there is none.</summary>
    public Stack<T> FindPath(T start, T goal, GetCost costFunction = null, float? defaultCost = null, int? maxTries = null, CollectAdditionalNeighbors additionalNeighbors = null) =>
        this.TryFindPath(start, [goal], out var path, out _, costFunction, defaultCost, maxTries, additionalNeighbors) ? path : null;

    /// <summary>
    /// Finds the cheapest path from start to the nearest of the goals. The path enumerates from start (included) to
    /// the goal reached; totalCost is the sum of its step costs.
    /// </summary>
    public bool TryFindPath(T start, ICollection<T> goals, out Stack<T> path, out float totalCost, GetCost costFunction = null, float? defaultCost = null, int? maxTries = null, CollectAdditionalNeighbors additionalNeighbors = null) {
        path = null;
        totalCost = float.PositiveInfinity;
        if (goals.Count <= 0)
            return false;
        var baseCost = defaultCost ?? this.DefaultCost;
        var getCost = costFunction ?? this.DefaultCostFunction ?? ((_, _) => baseCost);
        var tries = maxTries ?? this.DefaultMaxTries;
        var additional = additionalNeighbors ?? this.DefaultAdditionalNeighbors;
        var goalSet = goals as ISet<T> ?? new HashSet<T>(goals);

        var best = new Dictionary<T, (float cost, T parent)> {{start, (0, default)}};
        var closed = new HashSet<T>();
        var open = new PriorityQueue<T, float>();
        var neighbors = new HashSet<T>();
        open.Enqueue(start, this.Estimate(start, goalSet, baseCost));
        while (open.TryDequeue(out var current, out _)) {
            if (!closed.Add(current))
                continue;
            var currentCost = best[current].cost;
            if (goalSet.Contains(current)) {
                path = new Stack<T>();
                for (var pos = current; ; pos = best[pos].parent) {
                    path.Push(pos);
                    if (EqualityComparer<T>.Default.Equals(pos, start))
                        break;
                }
                totalCost = currentCost;
                return true;
            }
            if (--tries < 0)
                return false;

            neighbors.Clear();
            this.CollectNeighbors(current, neighbors);
            additional?.Invoke(current, neighbors);
            foreach (var next in neighbors) {
                if (closed.Contains(next))
                    continue;
                var step = getCost(current, next);
                if (float.IsPositiveInfinity(step) || float.IsNaN(step))
                    continue;
                var cost = currentCost + step;
                if (best.TryGetValue(next, out var known) && known.cost <= cost)
                    continue;
                best[next] = (cost, current);
                open.Enqueue(next, cost + this.Estimate(next, goalSet, baseCost));
            }
        }
        return false;
    }

    /// <summary>An estimate of the number of steps between two positions; it must not overestimate for paths to be the cheapest.</summary>
    protected abstract float GetHeuristicDistance(T start, T position);

    /// <summary>Adds the positions reachable in one step from <paramref name="position"/>.</summary>
    protected abstract void CollectNeighbors(T position, ISet<T> neighbors);

    private float Estimate(T position, ICollection<T> goals, float baseCost) {
        var min = float.PositiveInfinity;
        foreach (var goal in goals)
            min = Math.Min(min, this.GetHeuristicDistance(position, goal));
        return min * baseCost;
    }

}
