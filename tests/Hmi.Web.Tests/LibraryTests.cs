/*
 * Exercises the library provider directly over an in-memory file store. xUnit makes a new instance
 * per test, so each test has its own provider, store and random content type. Items are built by a
 * helper, saved one call each, and read back through the list and single-item calls for users made
 * by the fake authorization provider. The tests cover cascading delete, private items, orphaned
 * children, import reporting, saves whose file time does not move forward, and saves and imports
 * racing on two threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Framework.Web.Types.Library;
using Hmi.Web.Library;
using Xunit;

namespace Hmi.Web.Tests
{
    public class LibraryTests
    {
        private readonly Guid _contentType = Guid.NewGuid();
        private readonly WebLibraryProvider _library = new WebLibraryProvider(new FakeLogger(), new MemoryFileAccessor());

        /// <summary>
        /// Builds a plain item of this test's content type owned by "owner". Giving a parent sets
        /// ParentId to that parent's id, which is how the tree is linked.
        /// </summary>
        private LibraryContentItemModel Item(string name, LibraryContentItemModel parent = null, string owner = "owner", bool isPrivate = false)
        {
            return new LibraryContentItemModel
            {
                ItemId = Guid.NewGuid(),
                ParentId = parent?.ItemId,
                ContentType = _contentType,
                ItemType = LibraryContentItemType.Item,
                DisplayName = name,
                OwnerId = owner,
                IsPrivate = isPrivate
            };
        }

        /// <summary>
        /// Saves each item with its own call and fails the test at once if any save returns false.
        /// </summary>
        private void Save(params LibraryContentItemModel[] items)
        {
            foreach (var item in items)
            {
                Assert.True(_library.SaveSingleLibraryItemAndChildren(item));
            }
        }

        [Fact]
        public void DeleteTakesTheDescendants()
        {
            var folder = Item("folder");
            folder.ItemType = LibraryContentItemType.Folder;
            var subfolder = Item("subfolder", folder);
            subfolder.ItemType = LibraryContentItemType.Folder;
            var leaf = Item("leaf", subfolder);
            // "other" is a separate root that must survive the delete.
            Save(folder, subfolder, leaf, Item("other"));

            // Deleting the top folder also removes the subfolder and the leaf, so only "other"
            // remains and the leaf can no longer be fetched by id.
            Assert.True(_library.DeleteSingleLibraryItem(folder.ItemId));

            var owner = FakeAuthorizationProvider.User("owner");
            Assert.Equal(new[] { "other" }, _library.GetLibraryItemList(_contentType, owner, false, false).Select(i => i.DisplayName));
            Assert.Null(_library.GetSingleLibraryItem(leaf.ItemId, owner, false));
        }

        [Fact]
        public void PrivateItemIsHiddenFromOtherUsersButNotFromItsOwner()
        {
            var secret = Item("secret", isPrivate: true);
            Save(secret);
            var owner = FakeAuthorizationProvider.User("owner");
            var other = FakeAuthorizationProvider.User("other");

            // Another user neither finds the private item by id nor sees it in the list, while the
            // owner sees it and may edit it.
            Assert.Null(_library.GetSingleLibraryItem(secret.ItemId, other, false));
            Assert.Empty(_library.GetLibraryItemList(_contentType, other, false, false));
            Assert.True(_library.GetSingleLibraryItem(secret.ItemId, owner, false).Permissions.Edit);
            Assert.Single(_library.GetLibraryItemList(_contentType, owner, false, false));
        }

        [Fact]
        public void ChildWhoseParentIsMissingBecomesARoot()
        {
            var orphan = Item("orphan");
            // The parent id points at an item that was never saved.
            orphan.ParentId = Guid.NewGuid();
            Save(orphan);

            var root = _library.GetLibraryItemList(_contentType, FakeAuthorizationProvider.User("owner"), false, false).Single();
            Assert.Equal(orphan.ItemId, root.ItemId);
            // The orphan comes back as a root, with its ParentId cleared to null in the result.
            Assert.Null(root.ParentId);
        }

        [Fact]
        public void ImportOnANewSite_ThenReportsTheItemsAlreadyThere()
        {
            var first = Item("first");
            var second = Item("second");

            // The first import finds nothing already there and returns an empty map. The second
            // import reports "first" by id and display name.
            Assert.Empty(_library.ImportMenu(new Dictionary<Guid, LibraryContentItemModel> { { first.ItemId, first } }));

            var already = _library.ImportMenu(new Dictionary<Guid, LibraryContentItemModel> { { first.ItemId, first }, { second.ItemId, second } });
            Assert.Equal(first.ItemId, already.Single().Key);
            Assert.Equal("first", already.Single().Value);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TwoSavesOnANewLibraryBothStay_WhenTheFileTimeIsNoLaterThanTheRead(bool emptyFile)
        {
            var files = new MemoryFileAccessor();
            if (emptyFile)
            {
                files.WriteAllText("Library", "Library.json", "");
            }

            // The store stamps each write one second before now, so the file time never looks
            // newer than the last read. With or without an empty file at the start, both saves
            // must still end up stored.
            files.WriteTimeOffset = TimeSpan.FromSeconds(-1);
            var library = new WebLibraryProvider(new FakeLogger(), files);
            var first = Item("first");
            var second = Item("second");

            Assert.True(library.SaveSingleLibraryItemAndChildren(first));
            Assert.True(library.SaveSingleLibraryItemAndChildren(second));

            var owner = FakeAuthorizationProvider.User("owner");
            Assert.Equal(new[] { "first", "second" }, library.GetLibraryItemList(_contentType, owner, false, false).Select(i => i.DisplayName).OrderBy(n => n));
            Assert.Contains(first.ItemId.ToString(), files.ReadAllText("Library", "Library.json"));
        }

        [Fact]
        public void SavesAndImportsOnTwoThreadsAtOnceAllStay()
        {
            // 200 items are split in half: 100 saved and 100 imported one by one, on two tasks at
            // once. All 200 must be listed afterwards.
            var items = Enumerable.Range(0, 200).Select(i => Item("item" + i)).ToList();
            var saves = Task.Run(() => items.Take(100).ToList().ForEach(item => Save(item)));
            var imports = Task.Run(() => items.Skip(100).ToList().ForEach(item => _library.ImportMenu(new Dictionary<Guid, LibraryContentItemModel> { { item.ItemId, item } })));
            Task.WaitAll(saves, imports);

            Assert.Equal(200, _library.GetLibraryItemList(_contentType, FakeAuthorizationProvider.User("owner"), false, false).Count());
        }

        [Fact]
        public void ApplicationName_UnknownGuidGivesEmpty_TextThatIsNotAGuidThrows()
        {
            // The lookup accepts a GUID as text or as a Guid. An unknown GUID gives an empty
            // string, and text that does not parse as a GUID throws ArgumentException.
            Assert.Equal("Dashboard", LibraryContentType.GetApplicationName("DA54B0AD-1133-452F-8FBF-6969FFC3F27D"));
            Assert.Equal("", LibraryContentType.GetApplicationName(Guid.NewGuid()));
            Assert.Throws<ArgumentException>(() => LibraryContentType.GetApplicationName("dashboard"));
        }
    }
}
