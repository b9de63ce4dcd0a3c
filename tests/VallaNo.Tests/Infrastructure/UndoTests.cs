using System.Collections.ObjectModel;
using GuiLabs.Undo;
using Xunit;

namespace VallaNo.Tests.Infrastructure
{
    public class UndoTests
    {
        public class Item { public string Name { get; set; } public int Count { get; set; } }

        [Fact]
        public void SetPropertyUndoesAndRedoes()
        {
            var item = new Item { Name = "a" };
            var manager = new ActionManager();
            int changes = 0;
            manager.CollectionChanged += (s, e) => changes++;

            manager.SetProperty(item, "Name", "b");
            Assert.Equal("b", item.Name);
            manager.Undo();
            Assert.Equal("a", item.Name);
            Assert.True(manager.CanRedo);
            manager.Redo();
            Assert.Equal("b", item.Name);
            Assert.Equal(3, changes);
        }

        [Fact]
        public void TransactionIsUndoneAsOneStep()
        {
            var item = new Item { Name = "a", Count = 1 };
            var list = new ObservableCollection<string> { "x", "y", "z" };
            var manager = new ActionManager();

            using (Transaction.Create(manager))
            {
                manager.SetProperty(item, "Name", "b");
                manager.SetProperty(item, "Count", 2);
                manager.RemoveItem(list, "y");
                Assert.False(manager.CanUndo);
            }
            manager.AddItem(list, "w");

            manager.Undo();
            Assert.Equal(new[] { "x", "z" }, list);
            manager.Undo();
            Assert.Equal(("a", 1), (item.Name, item.Count));
            Assert.Equal(new[] { "x", "y", "z" }, list);
            Assert.False(manager.CanUndo);

            manager.Redo();
            Assert.Equal(("b", 2), (item.Name, item.Count));
            Assert.Equal(new[] { "x", "z" }, list);
        }

        [Fact]
        public void NewActionAfterUndoDropsRedo()
        {
            var item = new Item { Name = "a" };
            var manager = new ActionManager();
            manager.SetProperty(item, "Name", "b");
            manager.Undo();
            manager.SetProperty(item, "Name", "c");
            Assert.False(manager.CanRedo);
            manager.Undo();
            Assert.Equal("a", item.Name);
        }
    }
}
