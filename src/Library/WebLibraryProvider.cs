/*
 * Keeps library folders and items, keyed by GUID, in one JSON file that is read and written
 * through IFileAccessor. A static dictionary, its read timestamp and a static lock are shared by
 * every instance, so all instances see one cache and one file. Each public operation takes the
 * lock and gets the dictionary from LoadLibraryItemsFromPermanentStorage. That method returns the
 * cache unless the file has been written since the last read. The operation then queries or
 * changes the dictionary and writes the whole of it back through SaveToPermanentStorage. Reads
 * hand out clones carrying permissions from LibrarySupport, and list reads rebuild the
 * parent/child tree from parent ids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Framework.Dependencies;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Library;
using Framework.Web.Types.Logging;
using Hmi.Web.Configuration.Interfaces;
using Hmi.Web.Logging;
using Newtonsoft.Json;

namespace Hmi.Web.Library
{
    /// <summary>
    /// Only the logger and the file accessor belong to an instance; the cached library, its
    /// timestamp, the lock and the authorization provider are static.
    /// </summary>
    [FactoryProductionTarget(typeof(IWebLibraryProvider))]
    public class WebLibraryProvider : IWebLibraryProvider
    {
        #region Constructors

        /// <summary>
        /// The default constructor builds a Logger under this class's logging category and resolves
        /// the file accessor from ObjectFactory.
        /// </summary>
        public WebLibraryProvider() : this(new Logger(loggingCategory).Instance, ObjectFactory.Resolve<IFileAccessor>())
        {
        }

        /// <summary>
        /// Both dependencies are required, and a null for either throws at construction rather than
        /// on first use.
        /// </summary>
        public WebLibraryProvider(IWebLogger webLogger, IFileAccessor fileAccessor)
        {
            _webLogger = webLogger ?? throw new ArgumentNullException(nameof(webLogger));
            _fileAccessor = fileAccessor ?? throw new ArgumentNullException(nameof(fileAccessor));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The lookup itself lives in LibraryContentType; this wrapper only adds an information log
        /// when the GUID is unknown, and still returns the empty name.
        /// </summary>
        public string GetApplicationName(Guid applicationId)
        {
            var applicationName = LibraryContentType.GetApplicationName(applicationId);

            if (string.IsNullOrWhiteSpace(applicationName))
            {
                _webLogger.LogInformation(loggingCategory, $"Could not find an application associated with GUID {applicationId:D}");
            }

            return applicationName;
        }

        public bool DeleteSingleLibraryItem(Guid itemId)
        {
            try
            {
                // The lock spans the load, the descendant walk and the delete. The helper that
                // deletes loads again inside the same lock, which Monitor allows on the same
                // thread, and gets the cached dictionary back.
                lock (_lock)
                {
                    var library = LoadLibraryItemsFromPermanentStorage();

                    // Deleting an item that is not stored counts as success, so repeated deletes
                    // of one id all return true.
                    if (!library.ContainsKey(itemId))
                    {
                        return true;
                    }

                    var itemIds = new List<Guid>();
                    // The id list starts with the item itself followed by all of its descendants,
                    // so deleting a folder removes its whole subtree in a single write.
                    itemIds.AddRange(GetAllDescendantItemIds(library, library[itemId]));

                    return DeleteSingleLibraryItemsFromPermanentStorage(itemIds);
                }
            }
            catch (Exception exception)
            {
                _webLogger.LogError(loggingCategory, $"An error occurred in {nameof(DeleteSingleLibraryItem)} for item {itemId}.", exception);

                throw;
            }
        }

        /// <summary>
        /// Returns null both when the item is missing and when it is private and the user may not
        /// see it, so callers cannot tell the two cases apart.
        /// </summary>
        public LibraryContentItemModel GetSingleLibraryItem(Guid itemId, IWebUser asUser, bool checkLicenses)
        {
            try
            {
                lock (_lock)
                {
                    var library = LoadLibraryItemsFromPermanentStorage();
                    return GetSingleLibraryItem(library, asUser, itemId);
                }
            }
            catch (Exception exception)
            {
                _webLogger.LogError(loggingCategory, $"An error occurred in {nameof(GetSingleLibraryItem)} for item {itemId}.", exception);

                throw;
            }
        }

        public IEnumerable<LibraryContentItemModel> GetLibraryItemList(Guid contentType, IWebUser asUser, bool includeSharedItems, bool checkLicenses)
        {
            try
            {
                lock (_lock)
                {
                    var library = LoadLibraryItemsFromPermanentStorage();
                    // Tags are gathered for every stored item, not just those of the requested
                    // content type, and a null tag list is stored as an empty one.
                    var tags = new Dictionary<Guid, List<LibraryContentItemTag>>();

                    foreach (var item in library.Values)
                    {
                        tags.Add(item.ItemId, item.Tags ?? new List<LibraryContentItemTag>());
                    }

                    // The includeSharedItems flag is passed on as teamModeIsEnabled, where it only
                    // affects the share permission. ReadContentItemList returns a fully built
                    // list, so the work is finished before the lock is released.
                    return ReadContentItemList(library.Values.Where(l => l.ContentType == contentType), tags, asUser, includeSharedItems, checkLicenses);
                }
            }
            catch (Exception exception)
            {
                _webLogger.LogError(loggingCategory, $"An error occurred in {nameof(GetLibraryItemList)}.", exception);

                throw;
            }
        }

        /// <summary>
        /// Saves the model and then, depth-first, each of its children. The first false or
        /// exception stops the walk.
        /// </summary>
        public bool SaveSingleLibraryItemAndChildren(LibraryContentItemModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            try
            {
                // Each item is loaded, changed and written on its own, under the lock, so a
                // failure partway through a folder leaves the items before it already saved.
                if (!SaveSingleItem(model))
                {
                    return false;
                }

                // Check if the model has children and if it does then save the children (also their children).
                if (model.ItemType == LibraryContentItemType.Folder && model.Children != null)
                {
                    foreach (var child in model.Children)
                    {
                        if (!SaveSingleLibraryItemAndChildren(child))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                _webLogger.LogError(loggingCategory, $"An error occurred in {nameof(SaveSingleLibraryItemAndChildren)} for library item {model.ItemId}.", exception);

                throw;
            }
        }

        /// <summary>
        /// A null team array throws, but an empty one is accepted and clears the sharing. An item
        /// that is not stored is skipped silently without writing.
        /// </summary>
        public void UpdateShareInformation(Guid itemId, string nameWhenShared, Guid[] teamsSharedWith)
        {
            if (teamsSharedWith == null)
            {
                throw new ArgumentNullException(nameof(teamsSharedWith));
            }

            try
            {
                lock (_lock)
                {
                    var library = LoadLibraryItemsFromPermanentStorage();

                    if (!library.ContainsKey(itemId))
                    {
                        return;
                    }

                    var item = library[itemId];
                    // The stored item is changed in place. When the load came from cache this is
                    // the cached dictionary itself; if the write fails, the next load reads the
                    // file again.
                    item.SharedWithTeamIds = teamsSharedWith;
                    item.NameWhenShared = nameWhenShared;

                    SaveToPermanentStorage(library);
                }
            }
            catch (Exception exception)
            {
                _webLogger.LogError(loggingCategory, $"An error occurred in {nameof(UpdateShareInformation)} for library item {itemId}.", exception);

                throw;
            }
        }

        /// <summary>
        /// Merges the given items into the stored library and returns, for each incoming key that
        /// was already present, the stored item's ItemId mapped to the incoming DisplayName. For
        /// example, importing key K over a stored entry with the same key overwrites that entry and
        /// adds a pair to the result.
        /// </summary>
        public Dictionary<Guid, string> ImportMenu(Dictionary<Guid, LibraryContentItemModel> libraryItems)
        {
            var itemsAlreadyInLibrary = new Dictionary<Guid, string>();

            string content;

            try
            {
                // This reads the file directly, skipping the cache check, under the lock that the
                // other library operations take.
                lock (_lock)
                {
                    // An empty file leaves _library as whatever the cache held before, so the
                    // merge then applies on top of the cached dictionary.
                    content = _fileAccessor.ReadAllText(LibraryFolderName, LibraryFileName);

                    if (!string.IsNullOrEmpty(content))
                    {
                        _library = JsonConvert.DeserializeObject<Dictionary<Guid, LibraryContentItemModel>>(content);
                    }

                    if (libraryItems != null)
                    {
                        foreach (var item in libraryItems)
                        {
                            if (_library.ContainsKey(item.Key))
                            {
                                itemsAlreadyInLibrary.Add(_library[item.Key].ItemId, item.Value.DisplayName);
                            }

                            // Incoming items always win: an existing entry with the same key is
                            // replaced in full, not merged field by field.
                            _library[item.Key] = item.Value;
                        }
                    }

                    // _libraryLastReadUtc is not moved forward after this write, so the file is
                    // normally newer than the cache stamp and the next load reads it again.
                    var json = JsonConvert.SerializeObject(_library, Formatting.Indented);

                    _fileAccessor.WriteAllText(LibraryFolderName, LibraryFileName, json);

                    return itemsAlreadyInLibrary;
                }
            }
            catch (Exception exception)
            {
                _webLogger.LogError(loggingCategory, "There was an issue writing to the library repository.", exception);
                // A failed read, parse or write resets the stamp so that the next load reads the
                // file rather than trusting a cache that may hold the partial merge.
                _libraryLastReadUtc = DateTime.MinValue;
                throw;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Runs inside the caller's lock. A null list counts as success, ids that are not stored
        /// are ignored, and the file is written only when at least one entry was removed.
        /// </summary>
        private bool DeleteSingleLibraryItemsFromPermanentStorage(IEnumerable<Guid> itemIds)
        {
            if (itemIds == null)
            {
                return true;
            }

            var library = LoadLibraryItemsFromPermanentStorage();
            var changesWereMade = false;

            foreach (var id in itemIds)
            {
                if (library.ContainsKey(id))
                {
                    library.Remove(id);
                    changesWereMade = true;
                }
            }

            if (changesWereMade)
            {
                SaveToPermanentStorage(library);
            }

            return true;
        }

        /// <summary>
        /// Works on an already loaded dictionary. Folders are always returned, while a private item
        /// is returned only to its owner or to a user who can edit it.
        /// </summary>
        private static LibraryContentItemModel GetSingleLibraryItem(IDictionary<Guid, LibraryContentItemModel> items, IWebUser user, Guid itemId)
        {
            if (!items.ContainsKey(itemId))
            {
                return null;
            }

            var item = items[itemId];

            // View is always granted to whoever gets the item, and Move below simply mirrors Edit.
            // Team mode is passed as false here, unlike in the list read.
            var canView = true;
            var canCopy = LibrarySupport.CanOwnItem(item.ContentType, user);
            var canEdit = LibrarySupport.CanEditItem(item.ContentType, user, item.OwnerId);
            var canDelete = LibrarySupport.CanDeleteItem(item.ContentType, user, item.OwnerId);
            var canShare = LibrarySupport.CanShareItem(item.ContentType, user, item.OwnerId, false);

            // Don't return a private item for any user that isn't the owner
            if (item.ItemType == LibraryContentItemType.Item)
            {
                if (item.IsPrivate &&
                    !_webAuthorizationProvider.AreEqual(item.OwnerId, AuthorizationSupport.IdentityId(user)) &&
                    !canEdit)
                {
                    return null; // No permission
                }
            }

            // The stored item is not handed out itself; the permissions are set on the clone.
            var clone = item.Clone(false, false);

            clone.Permissions = new LibraryItemPermissions
            {
                View = canView,
                Copy = canCopy,
                Edit = canEdit,
                Move = canEdit,
                Delete = canDelete,
                Share = canShare
            };

            return clone;
        }

        /// <summary>
        /// Stores one item under its ItemId, adding or replacing it, and writes the whole library.
        /// In the code shown it returns true or throws.
        /// </summary>
        private bool SaveSingleItem(LibraryContentItemModel contentItem)
        {
            lock (_lock)
            {
                var library = LoadLibraryItemsFromPermanentStorage();
                var currentChildren = contentItem.Children;
                // Children are null while the dictionary is serialized, so the written entry holds
                // no nested children; those are written as their own entries by the recursive
                // caller.
                contentItem.Children = null;

                if (library.ContainsKey(contentItem.ItemId))
                {
                    library[contentItem.ItemId] = contentItem;
                }
                else
                {
                    library.Add(contentItem.ItemId, contentItem);
                }

                SaveToPermanentStorage(library);

                // The caller's children are put back after the write so that the recursion in
                // SaveSingleLibraryItemAndChildren can still walk them.
                contentItem.Children = currentChildren;

                return true;
            }
        }

        /// <summary>
        /// Serializes the entire dictionary and overwrites the file. The tag ItemIds are stamped
        /// first, which changes the tag objects held in the dictionary.
        /// </summary>
        private void SaveToPermanentStorage(Dictionary<Guid, LibraryContentItemModel> libraryItems)
        {
            // Set all the ItemIds for the tags
            foreach (var item in libraryItems.Values.Where(i => i.Tags != null))
            {
                foreach (var tag in item.Tags)
                {
                    tag.ItemId = item.ItemId;
                }
            }

            // In a pipe we should keep the read and the write that follows within a lock context
            // But for performance reasons I decided to move the whole serialization/deserialization
            // Out of the lock. You will probably not get a corrupt file.
            var json = JsonConvert.SerializeObject(libraryItems, Formatting.Indented);

            try
            {
                // This method neither takes the lock nor updates _libraryLastReadUtc. Every caller
                // shown already holds the lock, and the newer file write time makes the next load
                // read the file.
                _fileAccessor.WriteAllText(LibraryFolderName, LibraryFileName, json);
            }
            catch (Exception exception)
            {
                _webLogger.LogError(loggingCategory, "There was an issue writing to the library repository.", exception);

                // The cache may hold changes that were not written, so the next load reads the file.
                _libraryLastReadUtc = DateTime.MinValue;
                throw;
            }
        }

        /// <summary>
        /// The cache is used only while its read time is later than the file's last write time. For
        /// example, a read at 10:00:00.5 against a write at 10:00:00.2 reuses the cache, but a
        /// write at 10:00:01 forces a new read.
        /// </summary>
        private Dictionary<Guid, LibraryContentItemModel> LoadLibraryItemsFromPermanentStorage()
        {
            if (_library != null && _libraryLastReadUtc > _fileAccessor.GetLastWriteTimeUtc(LibraryFolderName, LibraryFileName))
            {
                return _library;
            }

            string content;
            // The time is taken before the read, so a write landing during the read makes the file
            // newer than the stamp and the next load reads it again.
            var timeRead = DateTime.UtcNow;

            // We do not want to create the file or the folders
            // Just because we read the library
            if (!_fileAccessor.FileExists(LibraryFolderName, LibraryFileName))
            {
                // A missing file yields an empty, cached dictionary; the first save creates the
                // file.
                _webLogger.LogDebug(loggingCategory, $"The library file {LibraryFileName} does not exist. Returning an empty library.");
                _libraryLastReadUtc = timeRead;
                return _library = new Dictionary<Guid, LibraryContentItemModel>();
            }

            try
            {
                content = _fileAccessor.ReadAllText(LibraryFolderName, LibraryFileName);
            }
            catch (Exception exception)
            {
                // A failed read is logged and rethrown, leaving both the previous cache and its
                // stamp as they were.
                _webLogger.LogError(loggingCategory, "There was an issue reading from the library repository.", exception);
                throw;
            }

            // An empty file gives a fresh empty dictionary, kept as the cached library like one read
            // from the file.
            if (string.IsNullOrEmpty(content))
            {
                _libraryLastReadUtc = timeRead;
                return _library = new Dictionary<Guid, LibraryContentItemModel>();
            }
            try
            {
                // If parsing throws, _library and the stamp keep their old values because both are
                // assigned only after a successful parse.
                _library = JsonConvert.DeserializeObject<Dictionary<Guid, LibraryContentItemModel>>(content);
                _libraryLastReadUtc = timeRead;
                return _library;
            }
            catch (Exception exception)
            {
                _webLogger.LogError(loggingCategory, "There was an issue deserializing the library repository.", exception);
                throw;
            }
        }

        /// <summary>
        /// Collects the root and then, recursively, every item whose ParentId equals a collected
        /// id. Each level scans all stored values, so a deep tree is walked many times.
        /// </summary>
        private static IEnumerable<Guid> GetAllDescendantItemIds(Dictionary<Guid, LibraryContentItemModel> library, LibraryContentItemModel rootItem)
        {
            var ids = new List<Guid> { rootItem.ItemId };

            foreach (var item in library.Values)
            {
                if (item.ParentId == rootItem.ItemId)
                {
                    ids.AddRange(GetAllDescendantItemIds(library, item));
                }
            }

            return ids;
        }

        /// <summary>
        /// Two passes: the first clones, filters and decorates each item into a dictionary, and the
        /// second links each clone under its parent. Clones whose parent did not survive become
        /// roots.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "checkLicenses", Justification = "This should be implemented at a later point. Leaving it in the API.")]
        private static IEnumerable<LibraryContentItemModel> ReadContentItemList(IEnumerable<LibraryContentItemModel> libraryItems,
            Dictionary<Guid, List<LibraryContentItemTag>> tagsForAllLibraryItems, IWebUser asUser, bool teamModeIsEnabled, bool checkLicenses)
        {
            List<LibraryContentItemModel> sortedItems = new List<LibraryContentItemModel>();
            var items = new Dictionary<Guid, LibraryContentItemModel>();

            //*************************************************
            // Prepare library items and add them to a dictionary
            //*************************************************
            foreach (var libraryItem in libraryItems)
            {
                // Item type aside, it could be a folder, these are permissions whose value should be consistent throughout the item list
                var canCopy = LibrarySupport.CanOwnItem(libraryItem.ContentType, asUser);
                var canEdit = LibrarySupport.CanEditItem(libraryItem.ContentType, asUser, libraryItem.OwnerId);
                var canDelete = LibrarySupport.CanDeleteItem(libraryItem.ContentType, asUser, libraryItem.OwnerId);
                var canShare = LibrarySupport.CanShareItem(libraryItem.ContentType, asUser, libraryItem.OwnerId, teamModeIsEnabled);

                // Strip out everything we don't want to send across the wire
                var clone = libraryItem.Clone(false, false);
                // A fresh List is given to every clone because the second pass casts Children to
                // List to append to it.
                clone.Children = new List<LibraryContentItemModel>();

                clone.Permissions = new LibraryItemPermissions
                {
                    View = true,
                    Copy = canCopy,
                    Edit = canEdit,
                    Move = canEdit,
                    Delete = canDelete,
                    Share = canShare
                };

                // Don't return private items for any user that isn't the owner
                if (clone.ItemType == LibraryContentItemType.Item && asUser != null && clone.IsPrivate && !clone.Permissions.Edit)
                {
                    continue;
                }

                LibrarySupport.SetLibraryItemTags(clone, tagsForAllLibraryItems);

                // Update library item share details
                LibrarySupport.SetLibraryItemShareDetails(clone);

                items.Add(clone.ItemId, clone);
            }

            //*************************************************
            // Build the list of children based on items parent id
            // there may be a more efficient way to do this
            //*************************************************
            foreach (var item in items.Values)
            {
                // A parent that is missing from the filtered set, for example one of another
                // content type or a hidden item, turns the child into a root with its ParentId
                // cleared. Root order follows dictionary enumeration.
                if (item.ParentId != null && items.ContainsKey(item.ParentId.Value))
                {
                    ((List<LibraryContentItemModel>)items[item.ParentId.Value].Children).Add(item);
                }
                else
                {
                    item.ParentId = null;
                    sortedItems.Add(item);
                }
            }
            return sortedItems;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The stamp starts at DateTime.MinValue, so the first load in the process always goes to
        /// the file even though _library starts non-null.
        /// </summary>
        private static DateTime _libraryLastReadUtc = DateTime.MinValue;
        private static Dictionary<Guid, LibraryContentItemModel> _library = new Dictionary<Guid, LibraryContentItemModel>();
        private static readonly object _lock = new object();
        /// <summary>
        /// Resolved once when the type is initialized and then shared by every instance.
        /// </summary>
        private static readonly IWebAuthorizationProvider _webAuthorizationProvider = ObjectFactory.Resolve<IWebAuthorizationProvider>();
        private readonly IWebLogger _webLogger;
        private readonly IFileAccessor _fileAccessor;
        private const string loggingCategory = "WebLibraryProvider";
        private const string LibraryFolderName = "Library";
        private const string LibraryFileName = "Library.json";
        private const string LoggingSource = "WebLibraryProvider";
        #endregion
    }
}
