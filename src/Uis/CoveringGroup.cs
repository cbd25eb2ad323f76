using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Utilities;

namespace TinyLife.Uis {
	/// <summary>
	/// Similar to a <see cref="Panel"/>, but covers the entire screen.
	/// <br/>
	/// Can handle being closed using a fade and scale effect automatically.
	/// </summary>
	public class CoveringGroup : Group {

		private readonly Func<CoveringGroup, bool> exitCondition;
		private readonly bool hasBackground;
		private float backgroundAlpha;

		/// <param name="hasBackground">Whether the screen behind the content is darkened.</param>
		/// <param name="exitCondition">Decides whether <see cref="TryClose"/> may close the group; <c>null</c> always allows it.</param>
		/// <param name="autoClose">Whether pressing the background around the content, escape or the back button tries to close the group.</param>
		/// <param name="autoScale">Whether the content opens with the scale effect that closing uses.</param>
		/// <param name="updateActiveState">Whether the group's root becomes the active one, so the UI below stops taking input, even without selectable content.</param>
		public CoveringGroup(bool hasBackground = true, Func<CoveringGroup, bool> exitCondition = null, bool autoClose = true, bool autoScale = true, bool updateActiveState = false) : base(Anchor.TopLeft, Vector2.One, false) {
			this.hasBackground = hasBackground;
			this.exitCondition = exitCondition;
			this.backgroundAlpha = 1;
			if (autoClose) {
				this.OnPressed += _ => this.TryClose();
				this.OnUpdated += (e, _) => {
					if (e.IsActiveRoot() && e.Controls.Input.IsAnyPressed(Keys.Escape, Options.Instance.BButton))
						this.TryClose();
				};
			}
			if (autoScale && Options.Instance.UiAnimations) {
				float timer = 0;
				this.OnUpdated += (e, time) => {
					if (timer >= 1)
						return;
					timer = Math.Min(1, timer + (float)time.ElapsedGameTime.TotalSeconds * 4);
					e.ScaleTransform(Easings.OutBack(0.1f + timer * 0.9f));
				};
			}
			if (updateActiveState)
				this.OnAddedToUi += e => e.Root.CanBeActive = true;
		}

		public override void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
			if (this.hasBackground && this.backgroundAlpha > 0) {
				// The display area is mapped back through the inverse transform, so the backdrop
				// still covers the full area while the element is scaled down.
				Vector2 topLeft = this.TransformInverse(this.DisplayArea.Location);
				Vector2 bottomRight = this.TransformInverse(new Vector2(this.DisplayArea.Right, this.DisplayArea.Bottom));
				batch.Draw(batch.GetBlankTexture(), new RectangleF(topLeft, bottomRight-topLeft), Color.Black*0.5f*this.backgroundAlpha);
			}
			base.Draw(time, batch, alpha, context);
		}

		/// <summary>
		/// Sets the enabled state of the element to false, when its <see cref="exitCondition">exit condition</see> allows it (if there is one).
		/// </summary>
		public void TryClose(bool closeFancy = true) {
			if (this.exitCondition is not null && !this.exitCondition(this))
				return;
			this.Close(closeFancy);
		}

		/// <summary>
		/// Fully closes this element and all its children.
		/// </summary>
		public void Close(bool closeFancy = true) {
			if (closeFancy && Options.Instance.UiAnimations) {
				// Children are disabled during the animation so they cannot be used while closing;
				// they are re-enabled once the element is removed.
				Menus.DisableElements(this.GetChildren(null, true), out Action reenable);

				// close animations
				float timer = 0;
				this.OnUpdated += (e, time) => {
					if (this.System is null)
						return;
					if (timer < 1) {
						// The scale eases from 1 toward 0.1 as the timer goes from 0 to 1.
						e.ScaleTransform(Easings.OutBack(0.1f + (1 - timer) * 0.9f));
						// Multiplying by 4 makes the animation last a quarter of a second
						// regardless of frame rate.
						timer += (float)time.ElapsedGameTime.TotalSeconds * 4;
						if (timer >= 1) {
							// Removal happens once, on the frame the timer reaches 1; the System
							// check above makes later updates do nothing.
							this.System.Remove(this.Root.Name);
							reenable?.Invoke();
						}
					}
				};

				if (this.hasBackground) {
					float alpha = 1;
					this.OnUpdated += (_, _) => {
						if (this.System is null)
							return;
						if (alpha > 0) {
							// The fade is per update, not per second, so it takes about 17 updates
							// to reach zero and its speed depends on frame rate.
							alpha -= 0.06f;
							this.backgroundAlpha = Math.Max(0, alpha);
						}
					};
				}
			} else {
				// Removal is deferred to the next update rather than done immediately, which
				// avoids changing the UI system while it may be iterating its elements.
				Coroutine.CoroutineHandler.InvokeLater(MLEM.Startup.CoroutineEvents.Update, () => this.System?.Remove(this.Root.Name));
			}
		}
	}
}
