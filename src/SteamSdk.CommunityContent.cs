using Coroutine;
using MLEM.Startup;
using Steamworks.Ugc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TinyLife.Mods;
using TinyLife.Uis;
using TinyLife.World;

namespace TinyLife
{
    internal partial class SteamSdk
    {
        /// <summary>
        /// Keeps the custom content folders in line with the workshop subscriptions. Every subscribed item lives in a folder named after its id
        /// inside the custom content folder of its kind (its "Household", "Lot", "Map" or "Mod" tag), next to a SteamItem.dat.
        /// </summary>
        /// <param name="removeUnsubscribed">Whether item folders whose item is no longer subscribed are deleted.</param>
        /// <param name="addNew">Whether subscribed items that are missing or outdated locally are copied in from Steam's install folder.</param>
        /// <param name="notify">Whether each removed or copied item is announced with a notification.</param>
        private static async Task DownloadCommunityContent(bool removeUnsubscribed, bool addNew, bool notify)
        {
            Dictionary<ulong, Item> subscribed = new Dictionary<ulong, Item>();
            Query query = Query.Items.WhereUserSubscribed();
            for (int pageIndex = 1; ; pageIndex++)
            {
                ResultPage? page = await query.GetPageAsync(pageIndex);
                if (!page.HasValue || page.Value.ResultCount <= 0)
                {
                    break;
                }
                foreach (Item item in page.Value.Entries)
                {
                    subscribed[item.Id] = item;
                }
            }

            Dictionary<string, DirectoryInfo> folders = new Dictionary<string, DirectoryInfo>(StringComparer.OrdinalIgnoreCase)
            {
                { "Household", Household.GetCustomHouseholdsFolder() },
                { "Lot", Lot.GetCustomLotsFolder() },
                { "Map", Map.GetCustomMapsFolder() },
                { "Mod", ModLoader.GetModsFolder() }
            };
            HashSet<ulong> upToDate = new HashSet<ulong>();
            foreach (DirectoryInfo dir in folders.Values.SelectMany(f => f.EnumerateDirectories()))
            {
                ItemMetadata metadata = ItemMetadata.Load(dir.FullName);
                if (metadata == null)
                {
                    continue;
                }
                if (subscribed.TryGetValue(metadata.Id, out Item item))
                {
                    if (item.Updated <= metadata.Updated)
                    {
                        upToDate.Add(metadata.Id);
                    }
                }
                else if (removeUnsubscribed)
                {
                    dir.Delete(recursive: true);
                    ProgramConfig.Logger.Info($"Removed unsubscribed community item {metadata.Title} ({metadata.Id})");
                    if (notify)
                    {
                        Notify("SteamItemRemoved", metadata.Title);
                    }
                }
            }
            if (!addNew)
            {
                return;
            }

            foreach (Item item in subscribed.Values.Where(i => !upToDate.Contains(i.Id)))
            {
                DirectoryInfo folder = folders.FirstOrDefault(kv => item.Tags?.Contains(kv.Key, StringComparer.OrdinalIgnoreCase) == true).Value;
                if (folder == null || !item.IsInstalled && !await item.DownloadAsync())
                {
                    continue;
                }
                try
                {
                    DirectoryInfo target = new DirectoryInfo(Path.Combine(folder.FullName, item.Id.ToString()));
                    if (target.Exists)
                    {
                        target.Delete(recursive: true);
                    }
                    DirectoryInfo source = new DirectoryInfo(item.Directory);
                    foreach (FileInfo file in source.EnumerateFiles("*", SearchOption.AllDirectories))
                    {
                        FileInfo copy = new FileInfo(Path.Combine(target.FullName, Path.GetRelativePath(source.FullName, file.FullName)));
                        copy.Directory.Create();
                        file.CopyTo(copy.FullName);
                    }
                    new ItemMetadata(item.Id, item.Url, item.Owner.Name, item.Title) { Updated = item.Updated }.Save(target.FullName);
                    ProgramConfig.Logger.Info($"Copied community item {item.Title} ({item.Id}) to {target.FullName}");
                    if (notify)
                    {
                        Notify("SteamItemDownloaded", item.Title);
                    }
                }
                catch (Exception e)
                {
                    ProgramConfig.Logger.Error($"Couldn't copy community item {item.Title} ({item.Id})", e);
                }
            }

            // Notifications are part of the UI, so they are added on the game's update.
            static void Notify(string key, string title) => CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => Notifications.Add("Steam", Localization.Get(LnCategory.Ui, key, title)));
        }
    }
}
