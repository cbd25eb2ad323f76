/*
 * Static extension helpers that turn game values into numbers, strings, textures and UI behaviour.
 * Coordinate helpers convert between world tiles and isometric screen pixels, using the current
 * map's camera rotation from GameImpl.Instance and Options.Instance. Lookup tables map qualities,
 * family relations, poses, clothes layers, life spans and controller buttons to modifiers, sprite
 * cells or localized text. Several UI helpers work by attaching closures to an element's OnUpdated
 * or OnMouseEnter events. Those closures keep their own per-element state in captured locals, so
 * calling such a helper twice on one element stacks two handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.World;
using TextCopy;
using Button = MLEM.Ui.Elements.Button;
using Group = MLEM.Ui.Elements.Group;
using Image = MLEM.Ui.Elements.Image;

namespace TinyLife.Utilities {
    public static class Extensions {

        /// <summary>
        /// Rotates the world position for the camera first, then projects it isometrically, so
        /// callers pass unrotated world coordinates. Example: with no rotation, floor 0 and center
        /// off, (1, 0) maps to (Tile.Width/2, Tile.Height/2) and (1, 1) to (0, Tile.Height). Each
        /// floor lifts the result by Tile.Height * 2 pixels.
        /// </summary>
        public static Vector2 ToScreenPos(this Vector2 position, float floor = 0, bool center = false, bool applyCameraRotation = true, bool borderOffset = false) {
            if (applyCameraRotation && GameImpl.Instance.CurrentMap != null)
                position = GameImpl.Instance.CurrentMap.ApplyCameraRotation(position, borderOffset);
            // X grows with world X minus world Y and Y with their sum, which gives the diamond
            // tile layout.
            var pos = new Vector2((position.X - position.Y) * (Tile.Width / 2f), (position.X + position.Y) * (Tile.Height / 2f));
            if (center)
                pos.X -= 0.5f * Tile.Width;
            // The floor offset is subtracted from Y, so higher floors are drawn further up the
            // screen.
            return pos - new Vector2(0, Tile.Height * 2 * floor);
        }

        /// <summary>
        /// Undoes ToScreenPos in reverse order: it removes the floor lift, inverts the projection
        /// and only then undoes the camera rotation. It does not reverse the center shift, and no
        /// borderOffset is passed to the inverse rotation. Example: screen (Tile.Width/2,
        /// Tile.Height/2) on floor 0 gives x = 0.5 + 0.5 = 1 and y = 0.5 - 0.5 = 0, which is world
        /// (1, 0).
        /// </summary>
        public static Vector2 ToWorldPos(this Vector2 position, float floor = 0, bool applyCameraRotation = true) {
            position += new Vector2(0, Tile.Height * 2 * floor);
            var pos = new Vector2(position.X / Tile.Width + position.Y / Tile.Height, position.Y / Tile.Height - position.X / Tile.Width);
            if (applyCameraRotation && GameImpl.Instance.CurrentMap != null)
                pos = GameImpl.Instance.CurrentMap.ApplyInverseCameraRotation(pos);
            return pos;
        }

        /// <summary>
        /// Mirrors or negates a vector to match the current camera rotation. Up and any other value
        /// leave it unchanged, Right negates Y, Left negates X and Down negates both.
        /// </summary>
        public static Vector2 ToVisualY(this Vector2 pos) => Options.Instance.CameraRotation switch { 
            Direction2.Right => new Vector2(pos.X, -pos.Y), 
            Direction2.Left => new Vector2(-pos.X, pos.Y), 
            Direction2.Down => -pos, 
            _ => pos 
        };

        /// <summary>
        /// Gives 0 for Up and Left and 1 for Right, Down and any other value.
        /// </summary>
        public static int ToWallSide(this Direction2 dir) => !(dir == Direction2.Up || dir == Direction2.Left) ? 1 : 0;

        public static bool IsVertical(this Direction2 dir) => (dir == Direction2.Up || dir == Direction2.Down);

        public static bool IsHorizontal(this Direction2 dir) => (dir == Direction2.Right || dir == Direction2.Left);

        /// <summary>
        /// Deep-copies by serializing to JSON and deserializing as T, using the game's save
        /// serializer settings. The error handler logs each failure and marks it handled, so
        /// Newtonsoft skips members it cannot copy instead of throwing, and the copy can come back
        /// incomplete. Only what those settings serialize survives the round trip.
        /// </summary>
        public static T JsonCopy<T>(this T obj) {
            var settings = SaveHandler.CreateSerializerSettings((_, a) => {
                ProgramConfig.Logger.Warn($"Error copying {a.CurrentObject}", a.ErrorContext.Error);
                a.ErrorContext.Handled = true;
            });
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj, typeof(T), settings), settings);
        }

        /// <summary>
        /// Any quality not listed, such as the middle grade, keeps the base price factor of 1.
        /// </summary>
        public static float GetPriceModifier(this Quality quality) => quality switch {
            Quality.Terrible => 0.5f,
            Quality.Good => 1.2f,
            Quality.Great => 1.5f,
            Quality.Perfect => 2f,
            Quality.Masterpiece => 3f,
            _ => 1f
        };

        /// <summary>
        /// Good and Great both add 1. Terrible is the only grade that lowers the rating.
        /// </summary>
        public static int GetDecorativeRating(this Quality quality) => quality switch {
            Quality.Terrible => -2,
            Quality.Good => 1,
            Quality.Great => 1,
            Quality.Perfect => 2,
            Quality.Masterpiece => 3,
            _ => 0,
        };

        /// <summary>
        /// Unlisted qualities fall back to 0.4, which sits between Terrible and Good.
        /// </summary>
        public static float GetChanceModifier(this Quality quality) => quality switch {
            Quality.Terrible => 0.05f,
            Quality.Good => 0.55f,
            Quality.Great => 0.75f,
            Quality.Perfect => 0.9f,
            Quality.Masterpiece => 1f,
            _ => 0.4f
        };
        
        /// <summary>
        /// Looks up the grade's own name under the key "Quality" plus the enum name, then inserts
        /// it into the general "Quality" template.
        /// </summary>
        public static string ToLocalizedString(this Quality quality) {
            var qualityString = Localization.Get(LnCategory.Ui, $"Quality{quality}");
            return Localization.Get(LnCategory.Ui, "Quality", qualityString);
        }

        /// <summary>
        /// The "C" format uses the current culture's currency symbol and decimals.
        /// </summary>
        public static string ToSellingPriceString(this float value) => Localization.Get(LnCategory.Ui, "SellsFor", value.ToString("C"));

        /// <summary>
        /// Short-circuits: if the first result is not Valid it is returned as it is and other is
        /// never invoked. Otherwise the second result decides. Use this overload when computing the
        /// second check is costly or depends on the first passing.
        /// </summary>
        public static CanExecuteResult BothValid(this CanExecuteResult result, Func<CanExecuteResult> other) {
            if (result.Type != CanExecuteResult.ResultType.Valid)
                return result;
            return other();
        }

        /// <summary>
        /// Eager form of the overload above: both results are already computed, and the first
        /// non-Valid one wins.
        /// </summary>
        public static CanExecuteResult BothValid(this CanExecuteResult result, CanExecuteResult other) {
            if (result.Type != CanExecuteResult.ResultType.Valid)
                return result;
            return other;
        }

        /// <summary>
        /// Returns type when it is Active. Otherwise it returns the fallback, and the lazy overload
        /// only evaluates the fallback in that case.
        /// </summary>
        public static CompletionType AnyActive(this CompletionType type, Func<CompletionType> other) => type != CompletionType.Active ? other() : type;

        public static CompletionType AnyActive(this CompletionType type, CompletionType other) => type != CompletionType.Active ? other : type;

        /// <summary>
        /// Mirror of AnyActive: a non-Active value is returned at once, and only an Active value
        /// defers to the fallback.
        /// </summary>
        public static CompletionType AnyInactive(this CompletionType type, Func<CompletionType> other) => type == CompletionType.Active ? other() : type;

        public static CompletionType AnyInactive(this CompletionType type, CompletionType other) => type == CompletionType.Active ? other : type;

        /// <summary>
        /// Inverts a relation, so if A is the Parent of B, B is the Child of A. Symmetric relations
        /// map to themselves. Unrelated, DistantlyRelated and any other value give Unrelated.
        /// </summary>
        public static GenealogyType GetOpposite(this GenealogyType type) => type switch {
            GenealogyType.Parent => GenealogyType.Child,
            GenealogyType.Child => GenealogyType.Parent,
            GenealogyType.Sibling => GenealogyType.Sibling,
            GenealogyType.Nibling => GenealogyType.Pibling,
            GenealogyType.Pibling => GenealogyType.Nibling,
            GenealogyType.Grandparent => GenealogyType.Grandchild,
            GenealogyType.Grandchild => GenealogyType.Grandparent,
            GenealogyType.Cousin => GenealogyType.Cousin,
            _ => GenealogyType.Unrelated
        };

        /// <summary>
        /// Chains two relations, where aToB is what A is to B and bToC is what B is to C, and
        /// returns what A is to C. Example: Child then Pibling gives Cousin, because the child of
        /// someone whose Pibling is C is C's Cousin. A null result means no single relation can be
        /// derived, while DistantlyRelated means the two are related but not by a named type.
        /// </summary>
        public static GenealogyType? GetTransitive(this GenealogyType aToB, GenealogyType bToC) {
            // An unknown or distant link anywhere in the chain makes the whole chain underivable.
            if (aToB == GenealogyType.Unrelated || bToC == GenealogyType.Unrelated || aToB == GenealogyType.DistantlyRelated || bToC == GenealogyType.DistantlyRelated)
                return null;
            // Each inner case returns directly. A break is only reached when bToC matches none of
            // the eight named relations.
            switch (aToB) {
                case GenealogyType.Parent:
                    switch (bToC) {
                        case GenealogyType.Parent:
                            return GenealogyType.Grandparent;
                        case GenealogyType.Child:
                            return GenealogyType.Unrelated;
                        case GenealogyType.Sibling:
                            return GenealogyType.Parent;
                        case GenealogyType.Nibling:
                            return null;
                        case GenealogyType.Pibling:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Grandparent:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Grandchild:
                            return null;
                        case GenealogyType.Cousin:
                            return GenealogyType.Pibling;
                    }
                    break;
                case GenealogyType.Child:
                    switch (bToC) {
                        case GenealogyType.Parent:
                            return GenealogyType.Sibling;
                        case GenealogyType.Child:
                            return GenealogyType.Grandchild;
                        case GenealogyType.Sibling:
                            return GenealogyType.Nibling;
                        case GenealogyType.Nibling:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Pibling:
                            return GenealogyType.Cousin;
                        case GenealogyType.Grandparent:
                            return null;
                        case GenealogyType.Grandchild:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Cousin:
                            return GenealogyType.DistantlyRelated;
                    }
                    break;
                case GenealogyType.Sibling:
                    switch (bToC) {
                        case GenealogyType.Parent:
                            return GenealogyType.Pibling;
                        case GenealogyType.Child:
                            return GenealogyType.Child;
                        case GenealogyType.Sibling:
                            return GenealogyType.Sibling;
                        case GenealogyType.Nibling:
                            return GenealogyType.Nibling;
                        case GenealogyType.Pibling:
                            return null;
                        case GenealogyType.Grandparent:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Grandchild:
                            return GenealogyType.Grandchild;
                        case GenealogyType.Cousin:
                            return GenealogyType.Cousin;
                    }
                    break;
                case GenealogyType.Nibling:
                    switch (bToC) {
                        case GenealogyType.Parent:
                            return GenealogyType.Cousin;
                        case GenealogyType.Child:
                            return null;
                        case GenealogyType.Sibling:
                            return null;
                        case GenealogyType.Nibling:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Pibling:
                            return null;
                        case GenealogyType.Grandparent:
                            return null;
                        case GenealogyType.Grandchild:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Cousin:
                            return null;
                    }
                    break;
                case GenealogyType.Pibling:
                    switch (bToC) {
                        case GenealogyType.Parent:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Child:
                            return null;
                        case GenealogyType.Sibling:
                            return GenealogyType.Pibling;
                        case GenealogyType.Nibling:
                            return null;
                        case GenealogyType.Pibling:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Grandparent:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Grandchild:
                            return null;
                        case GenealogyType.Cousin:
                            return null;
                    }
                    break;
                case GenealogyType.Grandparent:
                    switch (bToC) {
                        case GenealogyType.Parent:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Child:
                            return null;
                        case GenealogyType.Sibling:
                            return GenealogyType.Grandparent;
                        case GenealogyType.Nibling:
                            return GenealogyType.Parent;
                        case GenealogyType.Pibling:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Grandparent:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Grandchild:
                            return null;
                        case GenealogyType.Cousin:
                            return null;
                    }
                    break;
                case GenealogyType.Grandchild:
                    switch (bToC) {
                        case GenealogyType.Parent:
                            return null;
                        case GenealogyType.Child:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Sibling:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Nibling:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Pibling:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Grandparent:
                            return null;
                        case GenealogyType.Grandchild:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Cousin:
                            return GenealogyType.DistantlyRelated;
                    }
                    break;
                case GenealogyType.Cousin:
                    switch (bToC) {
                        case GenealogyType.Parent:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Child:
                            return null;
                        case GenealogyType.Sibling:
                            return GenealogyType.Cousin;
                        case GenealogyType.Nibling:
                            return null;
                        case GenealogyType.Pibling:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Grandparent:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Grandchild:
                            return GenealogyType.DistantlyRelated;
                        case GenealogyType.Cousin:
                            return null;
                    }
                    break;
            }

            // Reached only for a pair that no case above handles. The pair is reported as the
            // exception's actual value.
            throw new ArgumentOutOfRangeException(null, (aToB, bToC), null);
        }

        /// <summary>
        /// Relies on the AgeGroup ordering: only Adult and later groups may be a Parent,
        /// Grandparent or distant relative. Every other relation is allowed at any age.
        /// </summary>
        public static bool IsAgeAppropriate(this GenealogyType type, AgeGroup age) => type switch {
            GenealogyType.Parent => age >= AgeGroup.Adult,
            GenealogyType.Grandparent => age >= AgeGroup.Adult,
            GenealogyType.DistantlyRelated => age >= AgeGroup.Adult,
            _ => true
        };

        /// <summary>
        /// Walking becomes WorkingStanding. Poses that are already working, and poses with no
        /// working variant, come back unchanged.
        /// </summary>
        public static Pose ToWorking(this Pose pose) => pose switch {
            Pose.Standing => Pose.WorkingStanding,
            Pose.Sitting => Pose.WorkingSitting,
            Pose.SittingGround => Pose.WorkingSittingGround,
            Pose.Walking => Pose.WorkingStanding,
            Pose.WorkingStanding => Pose.WorkingStanding,
            Pose.WorkingSitting => Pose.WorkingSitting,
            _ => pose
        };

        /// <summary>
        /// Babies default to sitting on the ground, and every other age group stands.
        /// </summary>
        public static Pose GetDefaultPose(this AgeGroup age) => age switch {
            AgeGroup.Baby => Pose.SittingGround,
            _ => Pose.Standing
        };

        /// <summary>
        /// Gives the button a short pulse when hovered. Entering sets the timer to 1, and the scale
        /// is 1 + sin(timer * π) * 0.05, so at timer 1 the scale is 1. While hovered, the timer
        /// falls at 5 per second until it drops past 0.5, which takes about 0.1 s and reaches the
        /// peak scale of about 1.05. It then holds there. After the mouse leaves, it keeps falling
        /// to 0, and the transform is reset to identity.
        /// </summary>
        public static Button AddHoverAnimation(this Button button) {
            // Captured by both handlers, so each button keeps its own animation state.
            var timer = 0D;
            button.OnMouseEnter += _ => timer = 1;
            button.OnUpdated += (e, time) => {
                if (timer > 0) {
                    // Decrements only while past the midpoint or after the mouse has left, which
                    // freezes the enlarged state while the pointer stays on the button.
                    if (!e.IsMouseOver || timer > 0.5)
                        timer -= time.ElapsedGameTime.TotalSeconds * 5d;
                    e.ScaleTransform(1 + (float) Math.Sin(timer * MathHelper.Pi) * 0.05f);
                } else
                    e.Transform = Matrix.Identity;
            };
            return button;
        }

        /// <summary>
        /// Reports only the largest whole unit and drops the rest. For example, 1 day 5 hours gives
        /// "Days" with 1, and 2 h 59 min gives "Hours" with 2. Anything under a minute shows 0
        /// minutes.
        /// </summary>
        public static string ToSimpleLocalizedString(this TimeSpan time) {
            if (time.Days >= 1)
                return Localization.Get(LnCategory.Ui, "Days", time.Days);
            if (time.Hours >= 1)
                return Localization.Get(LnCategory.Ui, "Hours", time.Hours);
            return Localization.Get(LnCategory.Ui, "Minutes", time.Minutes);
        }

        /// <summary>
        /// Builds a flag set of furniture tabs from the object's category flags. Each rule adds
        /// tabs, so one object can show up in several rooms. For example, a Counter adds Kitchen,
        /// DiningRoom and Bathroom.
        /// </summary>
        public static FurnitureTool.Tab GetDefaultTab(this ObjectCategory categories) {
            var tab = FurnitureTool.Tab.All;
            // Non-buyable objects go only to the Debug tab, and no other rule is applied.
            if (categories.HasAnyFlags(ObjectCategory.NonBuyable))
                return FurnitureTool.Tab.Debug;
            // Chairs go to dining and office tabs, unless the same object is also a bed.
            if (categories.HasAnyFlags(ObjectCategory.Chair) && !categories.HasAnyFlags(ObjectCategory.SingleBed | ObjectCategory.DoubleBed))
                tab |= FurnitureTool.Tab.DiningRoom | FurnitureTool.Tab.Office;
            if (categories.HasAnyFlags(ObjectCategory.SingleBed | ObjectCategory.DoubleBed | ObjectCategory.Wardrobe | ObjectCategory.Mirror))
                tab |= FurnitureTool.Tab.Bedroom;
            if (categories.HasAnyFlags(ObjectCategory.Fridge | ObjectCategory.Counter | ObjectCategory.Stove | ObjectCategory.Sink))
                tab |= FurnitureTool.Tab.Kitchen;
            if (categories.HasAnyFlags(ObjectCategory.Counter | ObjectCategory.Table))
                tab |= FurnitureTool.Tab.DiningRoom;
            if (categories.HasAnyFlags(ObjectCategory.Toilet | ObjectCategory.Shower | ObjectCategory.Counter | ObjectCategory.Sink | ObjectCategory.Mirror))
                tab |= FurnitureTool.Tab.Bathroom;
            if (categories.HasAnyFlags(ObjectCategory.Computer | ObjectCategory.Bookshelf))
                tab |= FurnitureTool.Tab.Office;
            if (categories.HasAnyFlags(ObjectCategory.NaturalGroundRequired | ObjectCategory.Tree | ObjectCategory.WaterRequired | ObjectCategory.AllowedOnWater))
                tab |= FurnitureTool.Tab.Outside;
            if (categories.HasAnyFlags(ObjectCategory.Television))
                tab |= FurnitureTool.Tab.LivingRoom;
            if (categories.HasAnyFlags(ObjectCategory.Lamp))
                tab |= FurnitureTool.Tab.Lighting;
            if (categories.HasAnyFlags(ObjectCategory.SingleBed | ObjectCategory.ToyBox))
                tab |= FurnitureTool.Tab.KidsRoom;
            if (categories.HasAnyFlags(ObjectCategory.LandlinePhone))
                tab |= FurnitureTool.Tab.LivingRoom | FurnitureTool.Tab.Office;
            if (categories.HasAnyFlags(ObjectCategory.RoofAttached))
                tab |= FurnitureTool.Tab.Decoration | FurnitureTool.Tab.Outside;
            if (categories.HasAnyFlags(ObjectCategory.Potty | ObjectCategory.ChangingStation))
                tab |= FurnitureTool.Tab.Bathroom | FurnitureTool.Tab.KidsRoom;
            if (categories.HasAnyFlags(ObjectCategory.Crib))
                tab |= FurnitureTool.Tab.KidsRoom;
            // If no rule changed the starting value, the object falls into Other.
            return tab == FurnitureTool.Tab.All ? FurnitureTool.Tab.Other : tab;
        }

        /// <summary>
        /// The first matching rule wins, so an object that is both a Counter and a Sink gets
        /// "DirtyCounter". Null means the category has no dirt overlay.
        /// </summary>
        public static string GetDefaultDirtyOverlayTextureName(this ObjectCategory category) {
            if (category.HasAnyFlags(ObjectCategory.Counter | ObjectCategory.Stove))
                return "DirtyCounter";
            if (category.HasAnyFlags(ObjectCategory.Shower))
                return "DirtyShower";
            if (category.HasAnyFlags(ObjectCategory.Toilet))
                return "DirtyToilet";
            // Needs both flags, so a sink that does not hang on a wall gets no overlay.
            if (category.HasAllFlags(ObjectCategory.WallHanging | ObjectCategory.Sink))
                return "DirtyWallSink";
            return null;
        }

        /// <summary>
        /// Decides access in a fixed order, and the first group the person falls into decides
        /// alone. The order is: household member, then friend of any member, then anyone with a lot
        /// employment, then everyone else. Example: a household member is locked out only if the
        /// Household flag is set, even if Others is not.
        /// </summary>
        public static bool IsLockedFor(this LockType type, Person person, Lot lot) {
            if (type == LockType.None)
                return false;
            // A null lot, or a lot without a household, skips the household and friend checks.
            if (lot?.Household != null) {
                if (lot.Household.HasMember(person.Id))
                    return type.HasFlag(LockType.Household);
                foreach (var member in lot.Household.Members) {
                    var rel = member.GetRelationship(person);
                    // The lifted comparison is false when there is no relationship, so strangers
                    // fall through to the later checks.
                    if (rel?.Type >= RelationshipType.Friends)
                        return type.HasFlag(LockType.HouseholdFriends);
                }
            }
            if (person.LotEmployment != null)
                return type.HasFlag(LockType.Employees);
            return type.HasFlag(LockType.Others);
        }

        /// <summary>
        /// Convenience overload that uses one fixed depth for every edge tile.
        /// </summary>
        public static void DrawIsoArea(this SpriteBatch batch, RectangleF area, float floor, Color color, bool showSize, float depth)
            => DrawIsoArea(batch, area, floor, color, showSize, null, depth);

        /// <summary>
        /// Outlines a rectangle of tiles on the given floor with the two edge sprites from the tile
        /// sheet. The first loop draws one sprite per column on the top and bottom edges, and the
        /// second loop draws one per row on the left and right edges. Example: a 3x2 area draws 6 +
        /// 4 = 10 sprites. Each sprite's depth comes from defaultDepth if set, otherwise from the
        /// depth callback for that position, and otherwise it is 1.
        /// </summary>
        public static void DrawIsoArea(this SpriteBatch batch, RectangleF area, float floor, Color color, bool showSize = false, Func<Vector2, float, float> depth = null, float? defaultDepth = null) {
            var dir = Options.Instance.CameraRotation;
            // The left, top and side offsets shift which edge of each tile the sprite sits on, and
            // pick between the two sprite cells, so the outline still lines up once the camera has
            // rotated.
            var left = dir == Direction2.Down || dir == Direction2.Left ? 1 : 0;
            var top = dir == Direction2.Right || dir == Direction2.Down ? 1 : 0;
            var side = dir == Direction2.Right || dir == Direction2.Left ? 1 : 0;
            var leftTile = TextureHandler.TileTexture[new Point(3-side, 1)];
            var rightTile = TextureHandler.TileTexture[new Point(2+side, 1)];
            for (var x = area.X; x < area.Right; x++) {
                var posFirst = new Vector2(x + left, area.Y);
                var posLast = new Vector2(x + left, area.Bottom);
                batch.Draw(leftTile, posFirst.ToScreenPos(floor), color, 0, Vector2.Zero, 1, SpriteEffects.None, defaultDepth ?? depth?.Invoke(posFirst, floor) ?? 1f);
                batch.Draw(leftTile, posLast.ToScreenPos(floor), color, 0, Vector2.Zero, 1, SpriteEffects.None, defaultDepth ?? depth?.Invoke(posLast, floor) ?? 1f);
            }
            for (var y = area.Y; y < area.Bottom; y++) {
                var posFirst = new Vector2(area.X, y + top);
                var posLast = new Vector2(area.Right, y + top);
                batch.Draw(rightTile, posFirst.ToScreenPos(floor), color, 0, Vector2.Zero, 1, SpriteEffects.None, defaultDepth ?? depth?.Invoke(posFirst, floor) ?? 1f);
                batch.Draw(rightTile, posLast.ToScreenPos(floor), color, 0, Vector2.Zero, 1, SpriteEffects.None, defaultDepth ?? depth?.Invoke(posLast, floor) ?? 1f);
            }
            // The "WxH" label is drawn at the area's center on the same floor, at the top depth.
            if (showSize)
                GameImpl.Instance.UiSystem.Style.Font.DrawString(batch, $"{area.Width}x{area.Height}", area.Center.ToScreenPos(floor), Color.White, 0, default, 1, SpriteEffects.None, 1);
        }

        /// <summary>
        /// These layers count as part of the body rather than worn clothing.
        /// </summary>
        public static bool IsPartOfPerson(this ClothesLayer layer)
            => layer is ClothesLayer.Body or ClothesLayer.Arms or ClothesLayer.Eyes;

        /// <summary>
        /// Only accessories, hair and shoes can be removed. Shirt, Pants and body layers give
        /// false.
        /// </summary>
        public static bool CanTakeOff(this ClothesLayer layer) => layer switch{
            ClothesLayer.Accessories => true,
            ClothesLayer.FacialHair => true,
            ClothesLayer.Hair => true,
            ClothesLayer.HeadAccessories => true,
            ClothesLayer.FaceAccessories => true,
            ClothesLayer.ArmAccessories => true,
            ClothesLayer.Shoes => true,
            _ => false
        };

        /// <summary>
        /// The layer's position in Clothes.Layers is used as its draw depth, and a layer missing
        /// from that array gives -1.
        /// </summary>
        public static float GetDepth(this ClothesLayer layer) => Array.IndexOf(Clothes.Layers, layer);

        /// <summary>
        /// Stores the flag in the root's data under "PauseGame" and returns the root so calls can
        /// be chained.
        /// </summary>
        public static RootElement SetPauseGame(this RootElement root, bool value = true) {
            root.SetData("PauseGame", value);
            return root;
        }

        /// <summary>
        /// True when no root currently holds focus, or when the element's own root is the one that
        /// does.
        /// </summary>
        public static bool IsActiveRoot(this Element element) => element.Controls.ActiveRoot == null || element.Controls.ActiveRoot == element.Root;

        /// <summary>
        /// Formal needs a quarter of the outfit to match, seasonal and swim outfits need half, and
        /// other intentions need none.
        /// </summary>
        public static float GetRequiredMatchPercentage(this ClothesIntention intention) => intention switch {
            ClothesIntention.Formal => 0.25f,
            ClothesIntention.Swimwear => 0.5f,
            ClothesIntention.Summer => 0.5f,
            ClothesIntention.Winter => 0.5f,
            _ => 0f,
        };

        /// <summary>
        /// Babies cannot use workout, swimwear or work outfits. Every intention is allowed for
        /// other ages.
        /// </summary>
        public static bool IsAvailableForAge(this ClothesIntention intention, AgeGroup age) =>
            age == AgeGroup.Baby ? intention is not (ClothesIntention.Workout or ClothesIntention.Swimwear or ClothesIntention.Work) : true;

        /// <summary>
        /// Day 0 maps to DayOfWeek.Sunday, since that enum starts at 0. Day 8 gives 8 % 7 = 1,
        /// which is Monday.
        /// </summary>
        public static DayOfWeek Weekday(this TimeSpan time) => (DayOfWeek)(time.Days % 7);

        /// <summary>
        /// Picks the button's cell in the UI sprite sheet. All four directions of a thumbstick
        /// share that stick's icon, and unknown buttons get cell (6, 4).
        /// </summary>
        public static TextureRegion Icon(this Buttons button) {
            var buttons = TextureHandler.UiTexture;
            return buttons[button switch {
                Buttons.A => new Point(16, 0),
                Buttons.B => new Point(17, 0),
                Buttons.X => new Point(18, 0),
                Buttons.Y => new Point(19, 0),
                Buttons.LeftShoulder => new Point(20, 0),
                Buttons.RightShoulder => new Point(21, 0),
                Buttons.LeftTrigger => new Point(22, 0),
                Buttons.RightTrigger => new Point(23, 0),
                Buttons.Start => new Point(24, 0),
                Buttons.Back => new Point(25, 0),
                Buttons.DPadLeft => new Point(26, 0),
                Buttons.DPadRight => new Point(27, 0),
                Buttons.DPadDown => new Point(28, 0),
                Buttons.DPadUp => new Point(29, 0),
                Buttons.LeftThumbstickLeft or Buttons.LeftThumbstickUp or Buttons.LeftThumbstickDown or Buttons.LeftThumbstickRight => new Point(30, 0),
                Buttons.RightThumbstickUp or Buttons.RightThumbstickDown or Buttons.RightThumbstickRight or Buttons.RightThumbstickLeft => new Point(31, 0),
                Buttons.LeftStick => new Point(30, 1),
                Buttons.RightStick => new Point(31, 1),
                _ => new Point(6, 4)
            }];
        }

        /// <summary>
        /// Same sheet and fallback cell as the gamepad icons. Mouse buttons sit on row 1, and
        /// column 19 is not used.
        /// </summary>
        public static TextureRegion Icon(this MouseButton button) {
            var buttons = TextureHandler.UiTexture;
            return buttons[button switch {
                MouseButton.Left => new Point(16, 1),
                MouseButton.Middle => new Point(17, 1),
                MouseButton.Right => new Point(18, 1),
                MouseButton.XButton1 => new Point(20, 1),
                MouseButton.XButton2 => new Point(21, 1),
                _ => new Point(6, 4)
            }];
        }

        /// <summary>
        /// Returns the diet personality that rejects a food with these intolerance flags. The
        /// checks run in the order Pescetarian, Vegetarian, Vegan. Without a person, the
        /// null-coalescing true makes the first flag present win. With a person, only a personality
        /// that person has can be returned, and null means none applies.
        /// </summary>
        public static PersonalityType GetPersonality(this FoodType.FoodIntolerance intolerance, Person person = null) {
            if (intolerance.HasFlag(FoodType.FoodIntolerance.NotPescetarian) && (person?.HasPersonality(PersonalityType.Pescetarian) ?? true))
                return PersonalityType.Pescetarian;
            if (intolerance.HasFlag(FoodType.FoodIntolerance.NotVegetarian) && (person?.HasPersonality(PersonalityType.Vegetarian) ?? true))
                return PersonalityType.Vegetarian;
            if (intolerance.HasFlag(FoodType.FoodIntolerance.NotVegan) && (person?.HasPersonality(PersonalityType.Vegan) ?? true))
                return PersonalityType.Vegan;
            return null;
        }

        /// <summary>
        /// Lazily yields one localized label per intention flag that is set, in the order of
        /// Clothes.AllIntentions. None is never listed, and when an age is given, intentions that
        /// age cannot use are left out.
        /// </summary>
        public static IEnumerable<string> GetDescription(this ClothesIntention intentions, AgeGroup? age = null) {
            foreach (var intention in Clothes.AllIntentions)
                if (intention != ClothesIntention.None && intentions.HasFlag(intention))
                    if (!age.HasValue || intention.IsAvailableForAge(age.Value))
                        yield return Localization.Get(LnCategory.Clothes, $"Intention{intention}");
        }

        /// <summary>
        /// Scales durations by life span, halving or doubling per step around Normal. Infinite has
        /// no case and throws, so callers must handle it first, as the two methods below do.
        /// </summary>
        public static float Multiplier(this LifeSpan lifeSpan) => lifeSpan switch {
            LifeSpan.VeryShort => 0.25f,
            LifeSpan.Short => 0.5f,
            LifeSpan.Normal => 1f,
            LifeSpan.Long => 2f,
            LifeSpan.VeryLong => 4,
            _ => throw new ArgumentOutOfRangeException(nameof(lifeSpan), lifeSpan, null)
        };

        /// <summary>
        /// Base of 72 hours, scaled and rounded up. Short gives 36, VeryLong gives 288, and
        /// Infinite keeps the base 72.
        /// </summary>
        public static int GetPregnancyHours(this LifeSpan lifeSpan) => (72 * (lifeSpan == LifeSpan.Infinite ? 1f : lifeSpan.Multiplier())).Ceil();

        /// <summary>
        /// Returns how many days the group stays before aging up. Infinite never ages, and
        /// int.MaxValue stands for that. Example: a Baby with VeryShort gives 7 * 0.25 = 1.75,
        /// which rounds up to 2 days. Groups other than Baby, Child and Adult throw.
        /// </summary>
        public static int GetDaysBeforeAging(this AgeGroup group, LifeSpan lifeSpan) {
            if (lifeSpan == LifeSpan.Infinite)
                return int.MaxValue;
            var multiplier = lifeSpan.Multiplier();
            var days = group switch {
                AgeGroup.Baby => 7,
                AgeGroup.Child => 14,
                AgeGroup.Adult => 28,
                _ => throw new ArgumentOutOfRangeException(nameof(group), group, null)
            };
            return (days * multiplier).Ceil();
        }

        /// <summary>
        /// Lets the right thumbstick scroll the panel, but only while its root is the active one.
        /// The contributions of all connected gamepads are added together. Pushing up gives a
        /// positive Y, which lowers the scroll value. Full deflection moves half a scroll step per
        /// update. A hint icon for the stick is added to the scroll bar.
        /// </summary>
        public static void AddGamepadScrolling(this Panel panel) {
            panel.OnUpdated += (element, _) => {
                if (!element.IsActiveRoot())
                    return;
                for (var i = 0; i < element.Controls.Input.ConnectedGamepads; i++) {
                    var pos = element.Controls.Input.GetGamepadState(i).ThumbSticks.Right;
                    panel.ScrollBar.CurrentValue -= panel.ScrollBar.StepPerScroll / 2 * pos.Y;
                }
            };

            panel.ScrollBar.AddChild(Menus.GamepadHint(Anchor.TopCenter, _ => Buttons.RightThumbstickUp, Vector2.Zero, new Vector2(8), null));
        }

        /// <summary>
        /// Adds three hidden arrow images that show how fast a value is changing. Each update, the
        /// change since the previous update is divided by the game speed. Arrow i is shown when the
        /// absolute rate exceeds minDelta + deltaPerArrow * i. Example: minDelta 0.01,
        /// deltaPerArrow 0.02 and rate 0.04 show arrows 0 and 1, since their thresholds are 0.01
        /// and 0.03, and hide arrow 2, whose threshold is 0.05. All arrows flip horizontally when
        /// the value falls.
        /// </summary>
        public static (Group arrows, Image[] images) AddProgressArrows(this Element element, Func<float> getValue, Func<float> minDelta, Func<float> deltaPerArrow, Func<Color> color) {
            var arrows = element.AddChild<Group>(new Group(Anchor.Center, Vector2.One) { SetWidthBasedOnChildren = true, CanAutoAnchorsAttach = false});
            var images = Enumerable.Range(0, 3).Select(_ => arrows.AddChild<Image>(new Image(Anchor.AutoInlineIgnoreOverflow, new Vector2(8), TextureHandler.UiTexture[new Point(1, 0)]){IsHidden = true})).ToArray();
            var lastValue = getValue();
            var lastSpeed = GameImpl.Instance.Speed;
            arrows.OnUpdated += (_, _) => {
                var newValue = getValue();
                var speed = GameImpl.Instance.Speed;
                // Arrows are left as they were while paused, and for the single update in which
                // the speed changes, so that a jump in the speed divisor does not show as a spike.
                if (speed == lastSpeed && speed != GameSpeed.Paused) {
                    var delta = (newValue - lastValue) / (int)speed;
                    for (var i = 0; i < images.Length; i++) {
                        var arrow = images[i];
                        arrow.IsHidden = Math.Abs(delta) <= minDelta() + deltaPerArrow() * i;
                        arrow.ImageEffects = delta > 0 ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                        arrow.Color = color();
                    }
                }
                // Always updated, even when the arrows were not refreshed, so the next delta
                // covers only one update.
                lastValue = newValue;
                lastSpeed = speed;
            };
            return (arrows, images);
        }

        /// <summary>
        /// Adds the span to the default DateTime and formats it with the current culture's short
        /// time pattern. Whole days do not appear in the output, so 1 day 14:30 shows the same as
        /// 14:30.
        /// </summary>
        public static string ToTimestampString(this TimeSpan timeSpan) {
            var time = default(DateTime);
            time = time.Add(timeSpan);
            return time.ToString("t");
        }

        /// <summary>
        /// Tests an hour against a schedule where start is included and end is excluded. If end is
        /// before start, the schedule wraps past midnight. Example: (22, 6) includes 23 and 3 but
        /// not 6. When start equals end, the range is empty and the result is always false.
        /// </summary>
        public static bool IsBetween(this (int start, int end) schedule, int time) {
            if (schedule.end < schedule.start) {
                return time < schedule.end || time >= schedule.start;
            }
            return time >= schedule.start && time < schedule.end;
        }

        /// <summary>
        /// Length in hours, following the same wrap rule: (22, 6) gives 24 - 22 + 6 = 8, (9, 17)
        /// gives 8, and equal ends give 0.
        /// </summary>
        public static int Length(this (int start, int end) schedule) => schedule.end < schedule.start ? 24 - schedule.start + schedule.end : schedule.end - schedule.start;

        /// <summary>
        /// Each ability maps to one style, and any other ability maps to Neutral.
        /// </summary>
        public static StylePreference GetMostFittingStyle(this PregnancyAbility ability) => ability switch {
            PregnancyAbility.GetOthersPregnant => StylePreference.Masculine,
            PregnancyAbility.GetPregnant => StylePreference.Feminine,
            _ => StylePreference.Neutral,
        };

        public static StylePreference GetMostFittingStyle(this VoiceStyle voice) => voice switch {
            VoiceStyle.Low => StylePreference.Masculine,
            VoiceStyle.High => StylePreference.Feminine,
            _ => StylePreference.Neutral
        };

        /// <summary>
        /// The second argument is center, not camera rotation, so the sound position still follows
        /// the rotated screen. The screen X and Y become the X and Z of a 3D position on a flat
        /// plane.
        /// </summary>
        internal static Vector3 ToSoundPos(this Vector2 worldPos, float floor) {
            var (x, y) = worldPos.ToScreenPos(floor, false);
            return new Vector3(x, 0, y);
        }

        /// <summary>
        /// True if any root has a visible TextField selected.
        /// </summary>
        internal static bool IsTextFieldSelected(this UiSystem system) => system.GetRootElements().Any(r => r.SelectedElement is TextField t && !t.IsHidden);

        /// <summary>
        /// Set icons sit on row 6 of the UI sheet, starting at column 16 for the enum's 0 value.
        /// </summary>
        internal static TextureRegion Icon(this Set set) => TextureHandler.UiTexture[new Point((int)set + 16, 6)];

        /// <summary>
        /// Returns a two-element object array for the set. Workout and ChildClothes share one
        /// entry, and sets without a case get two "???" strings.
        /// </summary>
        internal static object[] Creator(this Set set) => set switch {
            Set.Woodworking => new object[] {"pinewhistle", "https://pinewhistle.example/"},
            Set.Workout or Set.ChildClothes => new object[] {"Bramblecoat", "https://bramblecoat.example/"},
            Set.RetroFurniture => new object[] {"mossfinch", "https://mossfinch.example/"},
            _ => new object[] {"???", "???"}
        };

        /// <summary>
        /// Returns the sprite layout for a pose, age and facing direction: frame indices, row
        /// offsets for the body, bottom and hair, a bottom width, a timing value and a pivot. A
        /// final group sets whether tops and pants are drawn, whether arms animate and which row to
        /// mirror for the bottom. Pivots are stored in blocks of four per direction: standing-type
        /// poses use 0-3, sitting 4-7, laying 8-11 and ground sitting 12-15. Poses not listed
        /// throw.
        /// </summary>
        internal static (int[] frames, int height, int bottomHeight, int hairHeight, int bottomWidth, float time, Vector2 pos, (bool topsEnabled, bool pantsEnabled, bool animateArms, int bottomMirrorY) specialThings) GetAnimationInfo(this Pose pose, AgeGroup age, int dir) {
            // If an age has no pivot table, the first available table is used instead of failing.
            if (!Person.TexturePivots.TryGetValue(age, out var pivots))
                pivots = Person.TexturePivots.Values.First();
            int half, full, moving, back;
            bool armsOut;
            // Babies get their own bottom and hair offsets and no arms-out rows. Children and
            // adults share the same values.
            if (age == AgeGroup.Baby)
                (half, full, moving, back, armsOut) = (5, 7, 7, 6, false);
            else if (age == AgeGroup.Child)
                (half, full, moving, back, armsOut) = (0, 0, 0, -1, true);
            else
                (half, full, moving, back, armsOut) = (0, 0, 0, -1, true);
            // Single-frame poses use a one-element array, which holds frame 0, with a time of 1.
            // Walking, running and working poses list their frame sequence and a fractional time.
            // WalkingArmsOut falls back to plain walking rows when arms-out is not available,
            // which is the case for babies.
            return pose switch {
                Pose.Standing => (new int[1], 0, 0, 0, moving, 1, pivots[dir], (true, true, true, 0)), 
                Pose.Walking => (new[]{0, 1, 2, 3}, 0, 0, 0, 0, 0.15f, pivots[dir], (true, true, true, 0)),
                Pose.Sitting => (new int[1], 4, half, full, 4, 1, pivots[4 + dir], (true, true, true, 4)),
                Pose.SittingGround => (new int[1], 6, half, full, 5, 1, pivots[12 + dir], (true, true, true, 6)),
                Pose.WorkingStanding => (new[]{0, 1}, 7, half, 5, moving, 0.175f, pivots[dir], (false, true, false, 7)),
                Pose.WorkingSitting => (new[]{0, 1}, 9, half, 5, 4, 0.175f, pivots[4 + dir], (false, true, false, 7)),
                Pose.WorkingSittingGround => (new[]{0, 1}, 11, half, 5, 5, 0.175f, pivots[12 + dir], (false, true, false, 7)),
                Pose.Running => (new[]{0, 1, 1, 1, 2, 3, 3, 3}, 0, 0, 0, 0, 0.08f, pivots[dir], (true, true, true, 0)),
                Pose.StandingArmsOut => (new int[1], 8, half, 6, moving, 1, pivots[dir], (true, true, true, armsOut ? 9 : 8)),
                Pose.WalkingArmsOut => (new[]{0, 1, 2, 3}, armsOut ? 13 : 0, 0, armsOut ? 7 : 0, 0, 0.15f, pivots[dir], (true, true, true, armsOut ? 9 : 0)),
                Pose.Laying => (new int[1], 5, 4, 4, back, 1, pivots[8 + dir], (true, true, true, 5)),
                _ => throw new ArgumentOutOfRangeException(nameof(pose), pose, null)
            };
        }

        /// <summary>
        /// Chooses which animation row a clothes layer follows. Head items follow the hair row,
        /// Shirt and ArmAccessories follow tops, Pants and Shoes follow pants, and body layers use
        /// the main row and always animate.
        /// </summary>
        internal static (int layerY, bool animate) GetAnimationInfo(this ClothesLayer layer, int mainY, int hairY, int topsY, int pantsY, bool animateHair, bool animateTops, bool animatePants) => layer switch {
            ClothesLayer.Accessories => (hairY, animateHair),
            ClothesLayer.FacialHair => (hairY, animateHair),
            ClothesLayer.Hair => (hairY, animateHair),
            ClothesLayer.HeadAccessories => (hairY, animateHair),
            ClothesLayer.FaceAccessories => (hairY, animateHair),
            ClothesLayer.Shirt => (topsY, animateTops),
            ClothesLayer.Pants => (pantsY, animatePants),
            ClothesLayer.ArmAccessories => (topsY, animateTops),
            ClothesLayer.Shoes => (pantsY, animatePants),
            _ => (mainY, true)
        };

        /// <summary>
        /// Decomposes the text with NFKD, then deletes every non-word character and combining mark.
        /// Example: "Café Bar" splits the é into e plus an accent mark, then drops the mark and the
        /// space, giving "CafeBar". Letters, digits and underscores are kept.
        /// </summary>
        internal static string Slugify(this string name) => Regex.Replace(name.Normalize(NormalizationForm.FormKD), @"[\W\p{M}]", string.Empty);

    }
}
