/*
 * Connects the game to Steam when the Steam client can be initialized, and otherwise leaves each
 * hook inert, because every hook first checks SteamClient.IsValid. Initialize registers Workshop
 * subscription handlers and the Steam Deck keyboard callback, and pulls cloud saves. Update pumps
 * Steam callbacks and, on a three-second timer, resyncs community content whenever a subscription
 * event has raised the shared subscriptionsChanged flag. The save hooks zip each save folder into
 * a Steam Cloud file named after the save. The UI hooks add Workshop buttons that lead into
 * CreateUploadMenuButton, which picks a new or existing Workshop item and submits the files from a
 * temporary folder.
 */
using Coroutine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using Steamworks;
using PublishedFileId = Steamworks.Data.PublishedFileId;
using Steamworks.Ugc;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using TextCopy;
using TinyLife;
using TinyLife.Goals;
using TinyLife.Mods;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife
{
    internal partial class SteamSdk : Sdk
    {
        /// <summary>
        /// Counts elapsed game time toward the three-second resync check in Update; it stops
        /// growing once it reaches three seconds and is reset to zero after the check.
        /// </summary>
        private TimeSpan subscriptionTimer;
        /// <summary>
        /// Completed by the gamepad-text-dismissed handler set up in Initialize;
        /// OpenOnScreenKeyboard replaces it on each call, so only the latest request gets the
        /// entered text.
        /// </summary>
        private TaskCompletionSource<string> gamepadTextInput;
        /// <summary>
        /// Starts true so that the first three-second check in Update runs a full download even if
        /// no subscription event has arrived yet.
        /// </summary>
        private bool subscriptionsChanged = true;

        /// <summary>
        /// Always returns true, so the game runs whether or not Steam is available; every other
        /// member guards its Steam calls with SteamClient.IsValid.
        /// </summary>
        public override bool Initialize()
        {
            // A failure here is only logged; SteamClient.IsValid then stays false and all later
            // Steam work is skipped.
            try
            {
                SteamClient.Init(1651490u);
                ProgramConfig.Logger.Info("Initialized Steam client");
            }
            catch (Exception e)
            {
                ProgramConfig.Logger.Warn("Couldn't initialize Steam client", e);
            }
            if (SteamClient.IsValid)
            {
                // Subscription events can report other apps, so only events for this game's AppId
                // mark the content as changed; Update does the actual resync.
                SteamUGC.OnItemSubscribed += delegate (AppId i, PublishedFileId _)
                {
                    if ((uint)i == SteamClient.AppId)
                    {
                        subscriptionsChanged = true;
                    }
                };
                SteamUGC.OnItemUnsubscribed += delegate (AppId i, PublishedFileId _)
                {
                    if ((uint)i == SteamClient.AppId)
                    {
                        subscriptionsChanged = true;
                    }
                };
                // Blocks startup until the download task completes, with removeUnsubscribed set
                // and addNew and notify cleared.
                DownloadCommunityContent(removeUnsubscribed: true, addNew: false, notify: false).Wait();
                // The gamepad text callback and automatic UI navigation are set up only on a Steam
                // Deck, which matches OpenOnScreenKeyboard returning null everywhere else.
                if (SteamUtils.IsRunningOnSteamDeck)
                {
                    SteamUtils.OnGamepadTextInputDismissed += delegate
                    {
                        gamepadTextInput?.SetResult(SteamUtils.GetEnteredGamepadText());
                    };
                    GameImpl.Instance.UiSystem.Controls.IsAutoNavMode = true;
                }
                // Runs each cloud file through UpdateFromCloud at startup; each cloud file name is
                // a save name, as written by CopyToCloud.
                if (SteamRemoteStorage.IsCloudEnabled)
                {
                    string[] files = SteamRemoteStorage.Files;
                    foreach (string save in files)
                    {
                        UpdateFromCloud(save);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Called every frame. Steam callbacks, including the subscription handlers from
        /// Initialize, only fire when RunCallbacks is pumped here.
        /// </summary>
        public override async void Update(GameTime time)
        {
            if (SteamClient.IsValid)
            {
                try
                {
                    SteamClient.RunCallbacks();
                }
                catch (Exception ex)
                {
                    ProgramConfig.Logger.Error("There was an error running Steam callbacks", ex);
                }
                // Once the timer reaches three seconds it stays there until the awaited download
                // finishes, so later frames skip this whole block and no second download starts
                // meanwhile. Example: at 60 fps the timer crosses 3.0 after about 180 frames, then
                // resets to zero whether or not a download ran.
                if (subscriptionTimer.TotalSeconds < 3.0)
                {
                    subscriptionTimer += time.ElapsedGameTime;
                    if (subscriptionTimer.TotalSeconds >= 3.0)
                    {
                        if (subscriptionsChanged)
                        {
                            await DownloadCommunityContent(removeUnsubscribed: true, addNew: true, notify: true);
                            subscriptionsChanged = false;
                        }
                        subscriptionTimer = TimeSpan.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Shuts Steam down only if Initialize succeeded; a shutdown error is logged rather than
        /// thrown.
        /// </summary>
        public override void Dispose()
        {
            if (SteamClient.IsValid)
            {
                try
                {
                    SteamClient.Shutdown();
                }
                catch (Exception e)
                {
                    ProgramConfig.Logger.Warn("Couldn't shut down Steam client", e);
                }
            }
        }

        /// <summary>
        /// Adds a cloud toggle icon beside a listed save, but only when Steam Cloud is enabled. The
        /// per-save "NoSteamCloud" flag is inverted: true means the save is excluded from the
        /// cloud.
        /// </summary>
        public override void OnSaveDisplayed(Group group, string save, PerSaveOptions options)
        {
            if (SteamClient.IsValid && SteamRemoteStorage.IsCloudEnabled)
            {
                Element e = group.AddChild(ElementHelper.ImageButton(Anchor.AutoInlineIgnoreOverflow, new Vector2(12f), TextureHandler.UiTexture[new Point(11, 3)]));
                e.AddTooltip((Paragraph _) => Localization.Get(LnCategory.Ui, "SteamCloud" + (options.GetData<bool>("NoSteamCloud") ? "Off" : "On")));
                e.PositionOffset = new Vector2(1f, 0f);
                // Recolors the icon every UI update so it always shows the current flag, gray for
                // off and green for on.
                e.OnUpdated = delegate (Element el, GameTime _)
                {
                    el.GetChildren<Image>().First().Color = (options.GetData<bool>("NoSteamCloud") ? Color.Gray : Color.Green);
                };
                e.OnPressed = async delegate
                {
                    // The option is saved before the cloud work starts. Turning sync off removes
                    // the cloud copy, and turning it on uploads the save at once. The file work
                    // runs on a thread-pool task.
                    bool turnedOff = !options.GetData<bool>("NoSteamCloud");
                    options.SetData("NoSteamCloud", turnedOff);
                    options.Save(save);
                    await Task.Run(delegate
                    {
                        if (turnedOff)
                        {
                            RemoveFromCloud(save);
                        }
                        else
                        {
                            CopyToCloud(save);
                        }
                    });
                };
            }
        }

        /// <summary>
        /// Uploads after each save unless the save opted out through "NoSteamCloud".
        /// </summary>
        public override void OnGameSaved(string save, PerSaveOptions options)
        {
            if (SteamClient.IsValid && SteamRemoteStorage.IsCloudEnabled && !options.GetData<bool>("NoSteamCloud"))
            {
                CopyToCloud(save);
            }
        }

        /// <summary>
        /// Removes the cloud copy without checking "NoSteamCloud"; RemoveFromCloud does nothing if
        /// no such cloud file exists.
        /// </summary>
        public override void OnSaveDeleted(string save)
        {
            if (SteamClient.IsValid && SteamRemoteStorage.IsCloudEnabled)
            {
                RemoveFromCloud(save);
            }
        }

        /// <summary>
        /// Returns a task already completed with null when Steam is invalid or not on a Steam Deck.
        /// Otherwise the title and description are shown as two lines with no length limit, and the
        /// task completes when the dismissed handler from Initialize supplies the entered text.
        /// </summary>
        public override Task<string> OpenOnScreenKeyboard(string title, string description, string defaultText, bool usePasswordMode)
        {
            if (!SteamClient.IsValid || !SteamUtils.IsRunningOnSteamDeck)
            {
                return Task.FromResult<string>(null);
            }
            SteamUtils.ShowGamepadTextInput(usePasswordMode ? GamepadTextInputMode.Password : GamepadTextInputMode.Normal, GamepadTextInputLineMode.MultipleLines, string.Join('\n', title, description), int.MaxValue, defaultText);
            gamepadTextInput = new TaskCompletionSource<string>();
            return gamepadTextInput.Task;
        }

        /// <summary>
        /// Returns true only when the link was handed to the Steam overlay on a Steam Deck; any
        /// exception from the overlay is swallowed and gives false, as do all other cases.
        /// </summary>
        public override bool OpenLinkOrFile(string link)
        {
            if (SteamClient.IsValid && SteamUtils.IsRunningOnSteamDeck)
            {
                try
                {
                    SteamFriends.OpenWebOverlay(link);
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// The Steam achievement is looked up by the achievement type's Name, so those names must
        /// match the achievement identifiers configured on Steam.
        /// </summary>
        public override void OnAchievementCompleted(Achievement achievement)
        {
            if (SteamClient.IsValid)
            {
                try
                {
                    new Steamworks.Data.Achievement(achievement.Type.Name).Trigger();
                }
                catch (Exception e)
                {
                    ProgramConfig.Logger.Error($"Couldn't mark Steam achievement {achievement} as completed", e);
                }
            }
        }

        /// <summary>
        /// Adds a share button under an export panel for households and lots; any other exported
        /// object throws ArgumentOutOfRangeException, even though Steam is valid. The upload list
        /// is just the one exported file.
        /// </summary>
        public override void OnItemExported(FileInfo file, object obj, Panel panel)
        {
            if (SteamClient.IsValid)
            {
                string name = Path.GetFileNameWithoutExtension(file.Name);
                IEnumerable<string> files = Enumerable.Repeat(file.FullName, 1);
                Button b;
                switch (obj)
                {
                    case ExportedHousehold hh:
                        b = CreateUploadMenuButton(Anchor.AutoCenter, name, "Household", hh.ExportedVersion, () => files, delegate
                        {
                            // Renders a 256 by 256 thumbnail: the target is cleared to a solid
                            // green, and the household preview is drawn at a vertical offset of 64
                            // with a width of 256.
                            SpriteBatch spriteBatch = GameImpl.Instance.SpriteBatch;
                            RenderTarget2D renderTarget = new RenderTarget2D(spriteBatch.GraphicsDevice, 256, 256);
                            using (spriteBatch.GraphicsDevice.WithRenderTarget(renderTarget))
                            {
                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp);
                                spriteBatch.GraphicsDevice.Clear(new Color(49, 101, 43));
                                Menus.CreateHouseholdPreview(file.FullName, async: false)((spriteBatch, new Vector2(0f, 64f), 256f, 5f));
                                spriteBatch.End();
                            }
                            return renderTarget;
                        });
                        break;
                    case ExportedLot lot:
                        // Lots use the existing lot preview at 256 by 256 with a transparent
                        // background, built synchronously so it is ready when the upload asks for
                        // it.
                        b = CreateUploadMenuButton(Anchor.AutoCenter, name, "Lot", lot.ExportedVersion, () => files, Menus.CreateLotPreview(GameImpl.Instance.CurrentMap, file.FullName, new Point(256), 1f, Color.Transparent, async: false));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("obj", obj, null);
                }
                b.PositionOffset = new Vector2(0f, 1f);
                panel.AddChild(b);
            }
        }

        /// <summary>
        /// Adds a button that opens this app's Workshop page in the Steam overlay, with the URL
        /// built from SteamClient.AppId.
        /// </summary>
        public override void OnImportMenuDisplayed(Element parent, Group buttonGroup)
        {
            if (SteamClient.IsValid)
            {
                Button getButton = buttonGroup.AddChild(ElementHelper.ImageButton(Anchor.AutoCenter, new Vector2(1f, 12f), TextureHandler.UiTexture[new Point(0, 1)], Localization.Get(LnCategory.Ui, "GetFromSteam")));
                getButton.OnPressed = delegate
                {
                    SteamFriends.OpenWebOverlay($"https://steamcommunity.com/app/{SteamClient.AppId}/workshop/");
                };
                getButton.PositionOffset = new Vector2(0f, 1f);
            }
        }

        /// <summary>
        /// Shows an info button only for content folders that hold a SteamItem.dat. Without Steam,
        /// the item URL opens through the platform instead of the overlay.
        /// </summary>
        public override void OnCustomContentItemDisplayed(Element parent, Anchor anchor, DirectoryInfo directory)
        {
            ItemMetadata itemMetadata = ItemMetadata.Load(directory.FullName);
            if (itemMetadata != null)
            {
                Button b = parent.AddChild(ElementHelper.ImageButton(anchor, new Vector2(12f), TextureHandler.UiTexture[new Point(0, 1)], null, Localization.Get(LnCategory.Ui, "SteamItemInfo", itemMetadata.Title, itemMetadata.Owner)));
                b.OnPressed += (Element _) =>
                {
                    if (!SteamClient.IsValid)
                    {
                        MlemPlatform.Current.OpenLinkOrFile(itemMetadata.Url);
                    }
                    else
                    {
                        SteamFriends.OpenWebOverlay(itemMetadata.Url);
                    }
                };
            }
        }

        /// <summary>
        /// Adds two buttons, one for maps and one for mods, each opening a scrolling list of local
        /// items that have no SteamItem.dat yet.
        /// </summary>
        public override void OnCustomContentMenuDisplayed(Panel ccPanel)
        {
            if (SteamClient.IsValid)
            {
                ccPanel.AddChild(new VerticalSpace(2f));
                Button uploadMapButton = ccPanel.AddChild(ElementHelper.ImageButton(Anchor.AutoLeft, new Vector2(1f, 12f), TextureHandler.UiTexture[new Point(0, 1)], Localization.Get(LnCategory.Ui, "SteamUploadMap")));
                uploadMapButton.PositionOffset = new Vector2(0f, 1f);
                uploadMapButton.OnPressed = delegate (Element e)
                {
                    CoveringGroup coveringGroup = new CoveringGroup(autoClose: true);
                    Panel panel = coveringGroup.AddChild(new Panel(Anchor.Center, new Vector2(160f), Vector2.Zero, setHeightBasedOnChildren: true, scrollOverflow: false, autoHideScrollbar: true));
                    panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "SteamUploadMapInfo", "https://links.example/maps")));
                    panel.AddChild(new VerticalSpace(5f));
                    Panel scroll = panel.AddChild(new Panel(Anchor.AutoLeft, new Vector2(1f, 120f), Vector2.Zero, setHeightBasedOnChildren: false, scrollOverflow: true, autoHideScrollbar: false)
                    {
                        ChildPadding = new Padding(0f),
                        Texture = null
                    });
                    // Skips built-in maps and maps whose folder already holds SteamItem.dat,
                    // leaving only custom maps that are not tied to a Workshop item.
                    foreach (var (path, _, _, isCustomContentMap) in Map.GetStaticMaps())
                    {
                        if (!isCustomContentMap || ItemMetadata.Load(Path.GetDirectoryName(path)) != null)
                        {
                            continue;
                        }
                        string name = Path.GetFileNameWithoutExtension(path);
                        Button button;
                        // Only .json and .zip map paths are expected; any other extension throws
                        // InvalidOperationException and aborts building the menu.
                        switch (Path.GetExtension(path))
                        {
                            case ".json":
                                // A .json map is uploaded together with its .txt and .png siblings
                                // that share the same base name. Its thumbnail is an optional
                                // "<name>SteamThumbnail.png" file in the same folder.
                                button = CreateUploadMenuButton(Anchor.AutoLeft, name, "Map", GameImpl.Version.ToString(), () => new string[3]
                                {
                                    path,
                                    Path.ChangeExtension(path, "txt"),
                                    Path.ChangeExtension(path, "png")
                                }, delegate
                                {
                                    string thumbnailPath = Path.Combine(Path.GetDirectoryName(path), name + "SteamThumbnail.png");
                                    return File.Exists(thumbnailPath) ? Texture2D.FromFile(GameImpl.Instance.GraphicsDevice, thumbnailPath) : null;
                                }, name);
                                break;
                            case ".zip":
                                button = CreateUploadMenuButton(Anchor.AutoLeft, name, "Map", GameImpl.Version.ToString(), () => new string[1]
                                {
                                    path
                                }, delegate
                                {
                                    using ZipArchive archive = ZipFile.OpenRead(path);
                                    ZipArchiveEntry entry = archive.GetEntry(name + "SteamThumbnail.png");
                                    if (entry != null)
                                    {
                                        using Stream stream = entry.Open();
                                        return Texture2D.FromStream(GameImpl.Instance.GraphicsDevice, stream);
                                    }
                                    return null;
                                }, name);
                                break;
                            default:
                                throw new InvalidOperationException();
                        }
                        button.PositionOffset = new Vector2(0f, 1f);
                        scroll.AddChild(button);
                    }
                    // The scroll panel's only child is its scrollbar when no map qualified, so
                    // that case shows the "NoCustomMapsCreated" text.
                    if (scroll.GetChildren().All((Element c) => c == scroll.ScrollBar))
                    {
                        scroll.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoCustomMapsCreated")));
                    }
                    e.System.Add("UploadMap", coveringGroup);
                };
                Button uploadModButton = ccPanel.AddChild(ElementHelper.ImageButton(Anchor.AutoLeft, new Vector2(1f, 12f), TextureHandler.UiTexture[new Point(0, 1)], Localization.Get(LnCategory.Ui, "SteamUploadMod")));
                uploadModButton.PositionOffset = new Vector2(0f, 1f);
                uploadModButton.OnPressed = delegate (Element e)
                {
                    CoveringGroup modGroup = new CoveringGroup(autoClose: true);
                    Panel modPanel = modGroup.AddChild(new Panel(Anchor.Center, new Vector2(160f), Vector2.Zero, setHeightBasedOnChildren: true, scrollOverflow: false, autoHideScrollbar: true));
                    modPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "SteamUploadModInfo", "https://links.example/publishmods")));
                    modPanel.AddChild(new VerticalSpace(5f));
                    Panel modScroll = modPanel.AddChild(new Panel(Anchor.AutoLeft, new Vector2(1f, 120f), Vector2.Zero, setHeightBasedOnChildren: false, scrollOverflow: true, autoHideScrollbar: false)
                    {
                        ChildPadding = new Padding(0f),
                        Texture = null
                    });
                    // Searches the whole mods folder recursively and offers every .zip whose
                    // folder has no SteamItem.dat. Two mods in one folder therefore share one
                    // metadata file.
                    foreach (FileInfo zip in ModLoader.GetModsFolder().EnumerateFiles("*.zip", SearchOption.AllDirectories))
                    {
                        if (ItemMetadata.Load(zip.DirectoryName) == null)
                        {
                            string modName = Path.GetFileNameWithoutExtension(zip.Name);
                            modScroll.AddChild(CreateUploadMenuButton(Anchor.AutoLeft, modName, "Mod", GameImpl.Version.ToString(), () => new string[1]
                            {
                                zip.FullName
                            }, delegate
                            {
                                using ZipArchive archive = ZipFile.OpenRead(zip.FullName);
                                // Mod thumbnails come from a fixed "SteamThumbnail.png" entry at
                                // the archive root, unlike the name-prefixed entry that maps use.
                                ZipArchiveEntry entry = archive.GetEntry("SteamThumbnail.png");
                                if (entry != null)
                                {
                                    using Stream stream = entry.Open();
                                    return Texture2D.FromStream(GameImpl.Instance.GraphicsDevice, stream);
                                }
                                return null;
                            }, modName)).PositionOffset = new Vector2(0f, 1f);
                        }
                    }
                    if (modScroll.GetChildren().All((Element c) => c == modScroll.ScrollBar))
                    {
                        modScroll.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoCustomModsCreated")));
                    }
                    e.System.Add("UploadMod", modGroup);
                };
            }
        }

        /// <summary>
        /// Describes a published Workshop item and is stored as JSON in a SteamItem.dat file inside
        /// the item's folder, using the SaveHandler serializer. The menus use its presence to mark
        /// a folder as already tied to Steam.
        /// </summary>
        public class ItemMetadata
        {
            public ulong Id;

            public string Url;

            public string Owner;

            public string Title;

            public DateTime Updated;

            public ItemMetadata(ulong id, string url, string owner, string title)
            {
                Id = id;
                Url = url;
                Owner = owner;
                Title = title;
            }

            /// <summary>
            /// Returns null when the folder has no SteamItem.dat; callers treat null as "not a
            /// Workshop item".
            /// </summary>
            public static ItemMetadata Load(string directory)
            {
                FileInfo fileInfo = new FileInfo(Path.Combine(directory, "SteamItem.dat"));
                if (!fileInfo.Exists)
                {
                    return null;
                }
                using JsonTextReader r = new JsonTextReader(fileInfo.OpenText());
                return SaveHandler.CreateSerializer().Deserialize<ItemMetadata>(r);
            }

            /// <summary>
            /// Overwrites any existing SteamItem.dat in the folder.
            /// </summary>
            public void Save(string directory)
            {
                using StreamWriter w = File.CreateText(Path.Combine(directory, "SteamItem.dat"));
                SaveHandler.CreateSerializer().Serialize(w, this);
            }
        }

        /// <summary>
        /// Builds a button that opens an upload picker: one choice creates a new item, and the rest
        /// update items this user already published under the same tag. filesToUpload and thumbnail
        /// are only invoked when an upload starts, so they read the files at that moment.
        /// </summary>
        private static Button CreateUploadMenuButton(Anchor anchor, string name, string tag, string version, Func<IEnumerable<string>> filesToUpload, Func<Texture2D> thumbnail, string buttonText = null)
        {
            // Shared by every closure below: while true, the picker cannot be closed, and all its
            // item buttons are disabled through AutoDisableCondition.
            bool uploading = false;
            Button b = ElementHelper.ImageButton(anchor, new Vector2(1f, 12f), TextureHandler.UiTexture[new Point(0, 1)], buttonText ?? Localization.Get(LnCategory.Ui, "ShareToSteam"));
            b.OnPressed = async delegate (Element pressed)
            {
                CoveringGroup group = new CoveringGroup(true, (CoveringGroup _) => !uploading);
                Panel panel = group.AddChild(new Panel(Anchor.Center, new Vector2(160f), Vector2.Zero, setHeightBasedOnChildren: true, scrollOverflow: false, autoHideScrollbar: true));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "SelectSteamItem")));
                panel.AddChild(new VerticalSpace(5f));
                Panel scroll = panel.AddChild(new Panel(Anchor.AutoLeft, new Vector2(1f, 120f), Vector2.Zero, setHeightBasedOnChildren: false, scrollOverflow: true, autoHideScrollbar: false)
                {
                    ChildPadding = new Padding(0f),
                    Texture = null
                });
                panel.AddChild(new VerticalSpace(5f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "SteamAgreement", "https://steamcommunity.com/sharedfiles/workshoplegalagreement", "https://links.example/policy")));
                pressed.System.Add("UploadButtonMenu", group);
                Button newButton = scroll.AddChild(new Button(Anchor.AutoLeft, new Vector2(1f, 12f), Localization.Get(LnCategory.Ui, "UploadNewItem")));
                newButton.OnPressed = async delegate
                {
                    // A new item gets the name as its title and both the category tag and the
                    // version string as tags.
                    await UploadTo(Editor.NewCommunityFile.WithTitle(name).WithTag(tag).WithTag(version), newButton);
                    CoroutineHandler.InvokeLater(CoroutineEvents.Update, delegate
                    {
                        group.Close(true);
                    });
                };
                newButton.AutoDisableCondition = (Button _) => uploading;
                scroll.AddChild(new VerticalSpace(4f));
                // Lists only the current user's published items that carry this tag, most recently
                // updated first.
                Query query = Query.Items.WhereUserPublished().WithTag(tag).SortByUpdateDate();
                int pageIndex = 1;
                // Steam pages are fetched from index 1 upward until a page is missing or empty.
                // Each page's buttons are added from the next Update event, so the UI changes
                // happen in the game loop and not where the await resumed.
                while (true)
                {
                    // page is declared inside the loop, so each deferred delegate captures its own
                    // page and not the last one fetched.
                    ResultPage? page = await query.GetPageAsync(pageIndex++);
                    if (!page.HasValue || page.Value.ResultCount <= 0)
                    {
                        break;
                    }
                    CoroutineHandler.InvokeLater(CoroutineEvents.Update, delegate
                    {
                        foreach (Item current in page.Value.Entries)
                        {
                            Button button = scroll.AddChild(new Button(Anchor.AutoLeft, new Vector2(1f, 12f), current.Title)
                            {
                                PositionOffset = new Vector2(0f, 1f)
                            });
                            button.OnPressed = async (Element _) =>
                            {
                                await UploadTo(new Editor(current.Id), button);
                                CoroutineHandler.InvokeLater(CoroutineEvents.Update, delegate
                                {
                                    group.Close(true);
                                });
                            };
                            button.AutoDisableCondition = (Button _) => uploading;
                        }
                    });
                }
                // Marks the upload as busy, stages the files, submits, and then reports the
                // result. The button text is restored and uploading is cleared at the end, which
                // re-enables the picker.
                async Task UploadTo(Editor editor, Button button)
                {
                    uploading = true;
                    string prevText = button.Text.Text;
                    button.Text.Text = Localization.Get(LnCategory.Ui, "SharingToSteam");
                    // The temp directory is named after the item, so two items with the same name
                    // share it. A file left there by an earlier failed upload is overwritten.
                    DirectoryInfo tempDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name));
                    foreach (string file in filesToUpload())
                    {
                        File.Copy(file, Path.Combine(tempDir.FullName, Path.GetFileName(file)), true);
                    }
                    // Steam uploads the whole folder, so the item's content is exactly the files
                    // copied in above.
                    editor.WithContent(tempDir);
                    FileInfo tempThumbnail = null;
                    // The thumbnail is written as a PNG named after the item in the temp folder,
                    // kept separate from the content folder, and attached as the preview only if a
                    // texture was produced.
                    Texture2D texture = thumbnail?.Invoke();
                    if (texture != null)
                    {
                        tempThumbnail = new FileInfo(Path.Combine(Path.GetTempPath(), name + ".png"));
                        FileStream fileStream = tempThumbnail.Create();
                        try
                        {
                            texture.SaveAsPng(fileStream, texture.Width, texture.Height);
                        }
                        finally
                        {
                            if (fileStream != null)
                            {
                                await fileStream.DisposeAsync();
                            }
                        }
                        editor.WithPreviewFile(tempThumbnail.FullName);
                    }
                    // Both temporary copies are deleted whether or not the submit succeeded.
                    PublishResult r = await editor.SubmitAsync();
                    tempDir.Delete(recursive: true);
                    tempThumbnail?.Delete();
                    if (r.Success)
                    {
                        ProgramConfig.Logger.Info($"Submitted {name} to community with result {r.Result}");
                        // The new or updated item is queried again to get its Workshop URL; if the
                        // query returns no item, no success dialog is shown.
                        Item? data = await SteamUGC.QueryFileAsync(r.FileId);
                        if (data.HasValue)
                        {
                            CoroutineHandler.InvokeLater(CoroutineEvents.Update, delegate
                            {
                                CoveringGroup successGroup = new CoveringGroup(autoClose: true);
                                Panel successPanel = successGroup.AddChild(new Panel(Anchor.Center, new Vector2(120f), Vector2.Zero, setHeightBasedOnChildren: true, scrollOverflow: false, autoHideScrollbar: true));
                                successPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "SteamUploadSuccess")));
                                Button openButton = successPanel.AddChild(new Button(Anchor.AutoCenter, new Vector2(1f, 12f), Localization.Get(LnCategory.Ui, "OpenSteamOverlay"))
                                {
                                    PositionOffset = new Vector2(0f, 3f),
                                    OnPressed = delegate
                                    {
                                        SteamFriends.OpenWebOverlay(data.Value.Url);
                                        successGroup.Close(true);
                                    }
                                });
                                successPanel.AddChild(new Button(Anchor.AutoCenter, new Vector2(1f, 12f), Localization.Get(LnCategory.Ui, "CopySteamLink"))
                                {
                                    PositionOffset = new Vector2(0f, 1f),
                                    OnPressed = delegate
                                    {
                                        // A clipboard failure is ignored, and the dialog closes
                                        // either way.
                                        try
                                        {
                                            ClipboardService.SetText(data.Value.Url);
                                        }
                                        catch
                                        {
                                        }
                                        successGroup.Close(true);
                                    }
                                });
                                button.System.Add("UploadSuccess", successGroup).SelectElement(openButton);
                            });
                        }
                    }
                    else
                    {
                        ProgramConfig.Logger.Error($"Failed to submit {name} with result {r.Result}");
                        CoroutineHandler.InvokeLater(CoroutineEvents.Update, delegate
                        {
                            // On failure the error dialog points at the current log file, where
                            // the failing result was just logged.
                            Menus.DisplayErrorInfo(Localization.Get(LnCategory.Ui, "SteamUploadFail"), ProgramConfig.DirectorySink.CurrentFile, "SubmitErrorInfo");
                        });
                    }
                    button.Text.Text = prevText;
                    uploading = false;
                }
            };
            return b;
        }

        /// <summary>
        /// Pulls one cloud save into the local save folder. A cloud name that contains a directory
        /// part is not a valid save name, so that cloud file is deleted instead.
        /// </summary>
        private static void UpdateFromCloud(string save)
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(save)))
            {
                RemoveFromCloud(save);
                return;
            }
            try
            {
                // Local data wins unless the cloud copy is more than one minute newer. Example:
                // local saved at 10:00:00 and cloud at 10:00:40 gives 10:01:00 >= 10:00:40, so
                // nothing changes; a cloud time of 10:02:00 makes the code download and extract
                // the archive over the save folder.
                TimeSpan timeSpan = TimeSpan.FromMinutes(1.0);
                if (SaveHandler.GetLastSaveTime(save, true) + timeSpan >= SteamRemoteStorage.FileTime(save))
                {
                    ProgramConfig.Logger.Trace("Not updating " + save + " from Steam cloud because our version is newer");
                    return;
                }
                string text = Path.Combine(Path.GetTempPath(), save);
                // The cloud file holds the zipped save folder written by CopyToCloud; it is staged
                // in the temp folder, extracted with overwrite, and then deleted.
                File.WriteAllBytes(text, SteamRemoteStorage.FileRead(save));
                ZipFile.ExtractToDirectory(text, SaveHandler.GetSaveDir(save).FullName, overwriteFiles: true);
                File.Delete(text);
                ProgramConfig.Logger.Trace("Updated " + save + " from Steam cloud");
            }
            catch (Exception e)
            {
                ProgramConfig.Logger.Error("Couldn't update save " + save + " from Steam cloud", e);
            }
        }

        /// <summary>
        /// Zips the whole save folder into the temp folder and stores the bytes as a cloud file
        /// named exactly like the save, which is the name Initialize and UpdateFromCloud read back.
        /// Errors are logged, not thrown.
        /// </summary>
        private static void CopyToCloud(string save)
        {
            try
            {
                string text = Path.Combine(Path.GetTempPath(), save);
                // CreateFromDirectory throws if the temp zip already exists, so one left behind by
                // a failed earlier run is deleted first.
                File.Delete(text);
                ZipFile.CreateFromDirectory(SaveHandler.GetSaveDir(save).FullName, text);
                SteamRemoteStorage.FileWrite(save, File.ReadAllBytes(text));
                File.Delete(text);
                ProgramConfig.Logger.Trace("Copied save " + save + " to Steam cloud");
            }
            catch (Exception e)
            {
                ProgramConfig.Logger.Error("Couldn't copy save " + save + " to Steam cloud", e);
            }
        }

        /// <summary>
        /// Does nothing when the cloud has no file by that name, so calling it for a save that was
        /// never uploaded is harmless.
        /// </summary>
        private static void RemoveFromCloud(string save)
        {
            if (!SteamRemoteStorage.FileExists(save))
            {
                return;
            }
            SteamRemoteStorage.FileDelete(save);
            ProgramConfig.Logger.Trace("Removed save " + save + " from Steam cloud");
        }
    }
}
