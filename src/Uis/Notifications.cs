/*
 * Shows timed notification popups and keeps a capped history of them for each save. Add puts every
 * notification into both the active list and the history. The group from CreateContent polls the
 * active list on each update and slides in a panel for any notification it has not shown yet. Live
 * panels count down while not hovered, then slide out and leave the active list, either when time
 * runs out or when pressed. CreateButton opens a game-pausing history view, newest first.
 * LoadHistory and SaveHistory move the history to and from a JSON file in the save directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Coroutine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using Newtonsoft.Json;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;
using static TinyLife.Utilities.Extensions;

namespace TinyLife.Uis {
	public static class Notifications {

		/// <summary>
		/// Upper bound on the history; once it is exceeded, the oldest entries are dropped.
		/// </summary>
		public const int MaxHistoryLength = 512;

		/// <summary>
		/// Named icons that notifications can refer to; Dictionary.Add throws if the same name is
		/// registered twice.
		/// </summary>
		private static readonly Dictionary<string, TextureRegion> Icons = new Dictionary<string, TextureRegion>();
		private static readonly List<Notification> History = new List<Notification>();
		/// <summary>
		/// Notifications still on screen; an entry is removed only once its slide-out finishes.
		/// </summary>
		private static readonly List<Notification> Active = new List<Notification>();

		/// <summary>
		/// Registers the built-in icons before any notification can look them up by name.
		/// </summary>
		static Notifications() {
			RegisterIcon("Cheats", TextureHandler.UiTexture[4, 3]);
			RegisterIcon("Debug", TextureHandler.UiTexture[0, 2]);
			RegisterIcon("Error", TextureHandler.UiTexture[10, 3]);
			RegisterIcon("Mail", TextureHandler.UiTexture[12, 6]);
			RegisterIcon("Job", TextureHandler.UiTexture[4, 4]);
			RegisterIcon("Newspaper", TextureHandler.UiTexture[10, 15]);
			RegisterIcon("Bills", TextureHandler.UiTexture[13, 3]);
			RegisterIcon("Achievement", TextureHandler.UiTexture[16, 3]);
			RegisterIcon("Death", TextureHandler.UiTexture[14, 11]);
			RegisterIcon("Steam", TextureHandler.UiTexture[0, 1]);
			RegisterIcon("Wrench", TextureHandler.UiTexture[5, 3]);
			RegisterIcon("Speech", TextureHandler.UiTexture[3, 4]);
		}

		/// <summary>
		/// Stores only the object's id, so the icon is resolved again on every draw and falls back
		/// to other icons once the object is gone.
		/// </summary>
		public static void Add(MapObject obj, string content, NotifType type = NotifType.Info) => Add(new Notification(type, null, obj.Id, content));

		public static void Add(string icon, string content, NotifType type = NotifType.Info) => Add(new Notification(type, icon, System.Guid.Empty, content));

		public static void RegisterIcon(string name, TextureRegion texture) {
			SaveHandler.EnsureModdedName(name);
			Icons.Add(name, texture);
		}

		internal static Group CreateContent() {
			// Tracks which notifications this group has already shown, so each appears once per
			// group; the class does not override Equals, so matching is by reference.
			HashSet<Notification> alreadyDisplayed = new HashSet<Notification>();

			Group root = new Group(Anchor.AutoRight, new Vector2(90)) {
				CanBeMoused = false,
				OnUpdated = (e, a) => Update(e),
			};

			// Runs once right away so notifications that are already active appear without waiting
			// for the first update.
			Update(root);
			void Update(Element e) {
				foreach (var notif in Active)
					if (!alreadyDisplayed.Contains(notif)) {
						// Inserting at index 0 puts the newest popup at the top.
						SlideNotification(e.AddChild(notif.CreatePanel(true), 0), Easings.ReverseOutput(Easings.OutBack));
						alreadyDisplayed.Add(notif);
					}
			};

			return root;
		}

		internal static Button CreateButton() {
			var button = new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(14), null, Localization.Get(LnCategory.Ui, "NotificationHistory")) {
				ChildPadding = new Padding(2),
				OnPressed = (e) => {
					var covering = new CoveringGroup(true, null, true, true);
					var panel = covering.AddChild(new Panel(Anchor.Center, new Vector2(107), Vector2.Zero, true, false, true));
					// The pause is only requested when the system returns the added root.
					e.System.Add("NotificationHistory", covering)?.SetPauseGame(true);

					var lines = panel.AddChild(new Panel(Anchor.AutoLeft, new Vector2(1, 150), Vector2.Zero, false, true, false) {
						ChildPadding = new Padding(0, 1, 0, 0),
						ScrollBarOffset = 0,
						Texture = null,
					});
					lines.AddGamepadScrolling();

					Notification lastNotif = null;
					// Walks newest to oldest and inserts a weekday heading when the weekday
					// changes between neighbours. For example, Mon a, Tue b, Tue c shows c, b, the
					// Monday heading, then a; the newest day gets no heading.
					for (int i = History.Count - 1; i >= 0; i--) {
						var notif = History[i];
						if (lastNotif != null && notif.Timestamp.Weekday() != lastNotif.Timestamp.Weekday())
							lines.AddChild(new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, notif.Timestamp.Weekday().ToString()), true) {
								Padding = new Padding(0, 0, 2, 1)
							});

						lines.AddChild(notif.CreatePanel(false));

						lastNotif = notif;
					}

					panel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Ui, "ClearNotifications"), null) {
						PositionOffset = new Vector2(0, 2),
						OnPressed = (_) => {
							// Only the history is cleared; popups that are still active stay on
							// screen.
							History.Clear();
							covering.Close(true);
						},
					});
				},
				CanBeSelected = false,
				OnUpdated = (e, t) => {
					// Gamepad shortcut: holding the left trigger and pressing X opens the history
					// while this button's root is active.
					if (e.IsActiveRoot() && e.Controls.Input.IsDown(Options.Instance.LeftTrigger) && e.Controls.Input.IsPressed(Options.Instance.XButton))
						e.OnPressed(e);
				},
			};
			button.AddChild(new Image(Anchor.Center, Vector2.One, TextureHandler.UiTexture[15, 2]));
			button.AddChild(Menus.GamepadHint(Anchor.TopRight, o => o.XButton, new Vector2(-3, -4), Vector2.One * 8));
			button.AddChild(Menus.GamepadHint(Anchor.TopRight, o => o.LeftTrigger, new Vector2(2, -4), Vector2.One * 8));
			return button;
		}

		/// <summary>
		/// Appends to whatever history is already loaded; on any read or parse failure it logs and
		/// keeps the current contents.
		/// </summary>
		internal static void LoadHistory(string save) {
			var info = GetNotificationFile(save);
			if (info.Exists) {
				try {
					History.AddRange(JsonConvert.DeserializeObject<List<Notification>>(File.ReadAllText(info.FullName)));
				} catch (System.Exception ex) {
					ProgramConfig.Logger.Error("Failed to load notification history", ex);
				}
			}
		}

		internal static void SaveHistory(string save) {
			// Entries stamped with TimeSpan.MinValue, which were created outside a running game,
			// are not saved.
			File.WriteAllText(GetNotificationFile(save).FullName, JsonConvert.SerializeObject(History.Where(n => n.Timestamp != System.TimeSpan.MinValue).ToList()));
		}

		internal static void Dispose() {
			History.Clear();
			Active.Clear();
		}

		/// <summary>
		/// Trims from the front, so the oldest entries go first; at 513 entries, one is removed.
		/// </summary>
		private static void Add(Notification notif) {
			Active.Add(notif);
			History.Add(notif);
			if (History.Count > MaxHistoryLength)
				History.RemoveRange(0, History.Count - MaxHistoryLength);
		}

		private static FileInfo GetNotificationFile(string name) => new FileInfo(Path.Combine(SaveHandler.GetSaveDir(name).FullName, "NotificationHistory.dat"));

		private static void SlideNotification(Element panel, Easings.Easing easing, System.Action onDone = null) {
			// Without animations the panel never moves, and onDone is deferred to the next update
			// instead of running immediately.
			if (!Options.Instance.UiAnimations) {
				if (onDone != null)
					CoroutineHandler.InvokeLater(CoroutineEvents.Update, onDone);
				return;
			}

			// The timer advances 2 per second, so a slide lasts half a second, shifting the panel
			// by easing(timer) times its width. While the panel is detached the timer does not
			// advance. At the end the transform is reset and onDone runs once; after that the
			// handler does nothing.
			float timer = 0;
			panel.OnUpdated += (_, time) => {
				if (timer < 1) {
					if (panel.System == null)
						return;
					panel.Transform = Matrix.CreateTranslation(easing(timer) * panel.DisplayArea.Width, 0, 0);
					timer += (float)time.ElapsedGameTime.TotalSeconds * 2f;
					if (timer >= 1f) {
						panel.Transform = Matrix.Identity;
						onDone?.Invoke();
					}
				}
			};
		}

		[DataContract]
		private class Notification {

			[DataMember] public readonly NotifType Type;
			[System.Runtime.Serialization.DataMember]
			public readonly System.TimeSpan Timestamp;
			[System.Runtime.Serialization.DataMember]
			public readonly System.Guid IconObject;
			[System.Runtime.Serialization.DataMember]
			public readonly string Content;
			[System.Runtime.Serialization.DataMember]
			public readonly string Icon;
			/// <summary>
			/// Remaining display time; it is not serialized and is counted down by live panels.
			/// </summary>
			public System.TimeSpan OnScreenTime;

			public Notification(NotifType type, string icon, System.Guid iconObject, string content) {
				this.Type = type;
				// Notifications created at the main menu or earlier get MinValue, which hides
				// their time and excludes them from saving.
				this.Timestamp = GameImpl.Instance.Mode > GameImpl.GameMode.MainMenu ? GameImpl.Instance.CurrentGlobalTime : System.TimeSpan.MinValue;
				this.Icon = icon;
				this.IconObject = iconObject;
				this.Content = content;
				// For example, a VeryImportant notification with longer notifications enabled
				// lasts 20 × 2 = 40 seconds, while Info lasts 10.
				this.OnScreenTime = System.TimeSpan.FromSeconds(type == NotifType.VeryImportant || type == NotifType.VeryPositive ? 20 : 10) * (Options.Instance.LongerNotifications ? 2 : 1);
			}

			/// <summary>
			/// A live panel is an on-screen popup; a non-live panel is a static row in the history
			/// view.
			/// </summary>
			public Panel CreatePanel(bool live) {
				var panel = new Panel(Anchor.AutoRight, new Vector2(90), Vector2.Zero, true, false, true) {
					Padding = new Padding(0, 1, 1, 0),
					ChildPadding = new Padding(3, 5, 3, 3),
					OnUpdated = (e, time) => {
						if (!live)
							return;
						// Hovering pauses the countdown.
						if (e.IsMouseOver)
							return;
						if (this.OnScreenTime > System.TimeSpan.Zero) {
							this.OnScreenTime -= time.ElapsedGameTime;
							// Expiry follows the same dismissal path as a press.
							if (this.OnScreenTime <= System.TimeSpan.Zero)
								OnPressed(e);
						}
					},
					DrawColor = this.Type switch {
						NotifType.Warning => ColorHelper.FromHexRgb(0xFFD278),
						NotifType.VeryImportant => ColorHelper.FromHexRgb(0xFF6E6E),
						NotifType.VeryPositive => ColorHelper.FromHexRgb(0x6AEB81),
						NotifType.Debug => ColorHelper.FromHexRgb(0x92EAF0),
						_ => Color.White
					},
				};

				if (live)
					panel.OnPressed += OnPressed;
				panel.AddChild(new Group(Anchor.TopLeft, new Vector2(12)) {
					Padding = new Padding(1),
					OnDrawn = (e, time, batch, a) => {
						// Searches every loaded map for the object. Furniture draws itself, a
						// person shows their portrait, and otherwise the named icon or a default
						// is used.
						var maps = GameImpl.Instance.CurrentMaps;
						var obj = maps?.Values.Select(m => m.GetObject<MapObject>(this.IconObject)).FirstOrDefault(o => o != null);
						if (obj is Furniture f) {
							f.DrawUi(time, batch, e, 0.7f, f.Colors);
						} else if (obj is Person p) {
							batch.Draw(p.Portrait, e.DisplayArea, Color.White);
						} else if (this.Icon != null && Icons.TryGetValue(this.Icon, out var icon))
							batch.Draw(icon, e.DisplayArea, Color.White);
						else
							batch.Draw(TextureHandler.UiTexture[6, 4], e.DisplayArea, Color.White);
					},
				});
				panel.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 1, Content, false) {
					AutoSizeAddedAbsolute = new Vector2(-12, 0),
					TextScale = 0.05F,
					OnChildAdded = (_, o) => o.CanBeSelected = !live,
				});
				if (Timestamp != System.TimeSpan.MinValue)
					panel.AddChild(new Paragraph(Anchor.AutoRight, 1, $"{Localization.Get(LnCategory.Ui, Timestamp.Weekday().ToString())} {Timestamp.ToTimestampString()}", true) { TextScale = 0.04f });

				return panel;
			}

			private void OnPressed(Element element) {
				// Blocks further presses from starting a second slide-out. Once it finishes, the
				// panel and the notification are removed. The content group's displayed set still
				// holds the notification, so it is not shown again.
				element.CanBePressed = false;
				SlideNotification(element, Easings.InBack, () => {
					element.Parent.RemoveChild(element);
					Active.Remove(this);
				});
			}

		}
	}
}
