/*
 * Applies one catalogue model onto a clone of another through an ActionManager. A single Undo must
 * restore name, SKU and price together and leave nothing more to undo, and Redo must reapply the
 * change.
 */
using System.Linq;
using GuiLabs.Undo;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using Xunit;

namespace VallaNo.Tests.StoreOnce
{
    [Collection("StoreOnce")]
    public class UndoTests
    {
        [Fact]
        public void AppliedModelIsUndoneAsOneTransactionAndRedone()
        {
            _ = DataRepository.Instance;
            var models = DataModel.Current.Models;
            var source = models.First();
            var target = models.Last().Clone();
            var before = (target.Name, target.SKU, target.Price);
            var manager = new ActionManager();

            source.ApplyTo(target, manager);
            Assert.Equal((source.Name, source.SKU, source.Price), (target.Name, target.SKU, target.Price));

            manager.Undo();
            Assert.Equal(before, (target.Name, target.SKU, target.Price));
            Assert.False(manager.CanUndo);

            manager.Redo();
            Assert.Equal(source.SKU, target.SKU);
        }
    }
}
