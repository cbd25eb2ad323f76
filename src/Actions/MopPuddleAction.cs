/*
 * Walks to a puddle, holds a mop and cleans for five minutes of main-stage time, gaining cleaning
 * skill. On success the puddle is removed; at cleaning level 4, puddles next to it go too, unless
 * they lie on natural tiles. At level 2 and without the lazy personality, the person moves on to
 * the next free puddle that is not on a natural tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.World;

namespace TinyLife.Actions;

class MopPuddleAction : MultiAction {

    public MopPuddleAction( ActionType type, ActionInfo info ) : base( type, info ) {}

    protected override IEnumerable<Action> CreateFirstActions() {
        return this.GoToActionLocation();
    }

    protected override void AndThenInitialize() {
        this.Person.SetHeldObject<Furniture>( FurnitureType.Mop );
    }

    protected override void AndThenUpdate( Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate( time, passedInGame, speedMultiplier );
        this.Person.CurrentPose = Pose.WorkingStanding;
        this.Person.GainSkill( SkillType.Cleaning, 40, this.Info, speedMultiplier );
        this.Person.OccupyFreeActionSpot( this.Info );
    }

    protected override CompletionType AndThenIsCompleted() {
        return this.CompleteIfTimeUp( TimeSpan.FromMinutes( 5 ), true, SkillType.Cleaning );
    }

    protected override void AndThenOnCompleted( CompletionType type ) {
        // The mop is removed on every outcome, including failure and cancellation.
        this.Person.RemoveHeldObject<Furniture>();
        if( type == CompletionType.Completed && this.Info.GetActionObject<Furniture>() is { } fur ) {
            fur.RemoveAndUnlink();
            if( this.Person.HasSkillLevel( SkillType.Cleaning, 4 ) ) {
                // A zero-size box at the puddle grown by one on each side. Example: a puddle at
                // (5,5) covers (4,4) to (6,6).
                RectangleF area = new RectangleF( fur.Position, Vector2.Zero );
                area.Inflate( 1, 1 );
                // ToArray snapshots the query, so removing puddles does not change the sequence
                // being looped over.
                foreach( Furniture f in this.Person.Map.GetObjects<Furniture>( area ).ToArray() )
                    if( f.Type == FurnitureType.Puddle ) {
                        Tile tile = this.Person.Map.GetTile( f.Position.ToPoint(), f.Floor.Floor() );
                        // A missing tile counts as not natural, so that puddle is removed as well.
                        if( tile == null || !tile.Categories.HasFlag( Tile.Category.Natural ) )
                            f.RemoveAndUnlink();
                    }
            }
        }
    }

    public override Action GetNextAction( CompletionType completion ) {
        if( completion == CompletionType.Completed && !this.Person.HasPersonality( PersonalityType.Lazy ) && this.Person.HasSkillLevel( SkillType.Cleaning, 2 ) ) {
            // The same natural-tile rule as the area clean. Only the first matching puddle is
            // tried, and if it has no free spot the chain stops.
            ActionInfo info = FindAllFreeFurniture( this.Person, ObjectCategory.NonColliding ).FirstOrDefault( f => f.Type == FurnitureType.Puddle && ( f.Map.GetTile( f.Position.ToPoint(), f.Floor.Floor() ) is not Tile tile || !tile.Categories.HasFlag( Tile.Category.Natural ) ) )?.GetFreeActionSpotInfo( this.Person );
            if( info != null )
                return ActionType.MopPuddle.Construct<Action>( info );
        }

        return null;
    }

}
