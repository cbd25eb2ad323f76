/*
 * Finds a walking path with an A* search over (tile, floor) pairs on a background task, then turns
 * it into a stack of world positions for the base PathfindAction to follow. Step costs come from
 * the map's GetPathCost for this person, and each floor change adds two extra waypoints. While the
 * path is ready, each update sets a walking or running pose and, if DrainEnergy is set, depletes
 * energy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Pathfinding;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions
{
    public class WalkAction : PathfindAction
    {
        /// <summary>
        /// A single static instance serves every walk and is used from inside the Task.Run below.
        /// </summary>
        private static readonly AStarWalk Pathfinder = new AStarWalk();

        [DataMember]
        public bool DrainEnergy = true;
        
        public WalkAction(ActionInfo info) : base(info) {}

        protected override async Task<Stack<(Vector2, float)>> FindPath(ICollection<(Point, int)> goals)
        {
            var points = await Task.Run(() =>
            {
                // The search starts from the person's tile and rounded-down floor. If no goal is
                // reachable, null is returned and FindPath yields no path.
                if (Pathfinder.TryFindPath((this.Person.Position.ToPoint(), this.Person.Floor.Floor()), goals,
                    out var path, out _, (c, n) => this.Person.Map.GetPathCost(this.Person, c.pos, c.floor, n.pos, n.floor)))
                    return path.ToList();

                return null;
            });

            if (points == null)
                return null;
            
            var stack = new Stack<(Vector2 location, float floor)>();
            // The path is walked backwards, so its first point ends up on top of the stack. Each
            // point is centred in its tile by adding half a tile, so tile (4, 7) becomes (4.5,
            // 7.5).
            for (var i = points.Count - 1; i >= 0; i--)
            {
                var point = (points[i].pos.ToVector2() + Vector2.One / 2, (float) points[i].floor);
                stack.Push(point);

                // Waypoints pushed after a point are popped before it. Example: a step from (2,5)
                // on floor 0 to (5,5) on floor 1 gives an offset of (1,0). The person then passes
                // (3.0,5.5) on floor 0, then (5.0,5.5) on floor 1, then (5.5,5.5).
                if (i > 0 && points[i].floor != points[i - 1].floor)
                {
                    var diff = (points[i].pos - points[i - 1].pos);
                    var offset = diff.ToVector2().To90Direction().Offset().ToVector2();

                    stack.Push((point.Item1 - offset * 0.5f, points[i].floor));
                    stack.Push((point.Item1 - offset * 2.5f, points[i - 1].floor));
                }
            }

            return stack;
        }

        protected override float GetSpeed() => this.Person.GetWalkSpeed();

        public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            base.Update(time, passedInGame, speedMultiplier);

            if (this.PathReady)
            {
                this.Person.CurrentPose = Debug.ZombieMode ? Pose.Running : Pose.Walking;

                if (this.DrainEnergy)
                    this.Person.DepleteNeed(NeedType.Energy, 3, speedMultiplier);
            }
        }
        
        private class AStarWalk : AStar<(Point pos, int floor)>
        {
            public AStarWalk() : base(null, 1, 65536, null) {}

            /// <summary>
            /// Manhattan distance over X, Y and floor, so (0,0) on floor 0 to (3,0) on floor 1
            /// gives 4.
            /// </summary>
            protected override float GetHeuristicDistance((Point pos, int floor) start, (Point pos, int floor) position)
                => Math.Abs(position.pos.X - start.pos.X) + Math.Abs(position.pos.Y - start.pos.Y) + Math.Abs(position.floor - start.floor);

            protected override void CollectNeighbors((Point pos, int floor) position, ISet<(Point pos, int floor)> neighbors)
            {
                foreach (var dir in Direction2Helper.AllExceptNone)
                {
                    // add regular direction neighbors
                    neighbors.Add((position.pos + dir.Offset(), position.floor));

                    // Neighbours on another floor lie three tiles away in each direction, one
                    // floor up and one down. They are added without any check, so only the cost
                    // function passed to TryFindPath decides whether a step can be used.
                    var n = position.pos + dir.Offset().Multiply(3.0f);
                    neighbors.Add((n, position.floor + 1));
                    neighbors.Add((n, position.floor - 1));
                }
            }
        }
    }
}
