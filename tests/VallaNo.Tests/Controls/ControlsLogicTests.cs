/*
 * Tests of the control-side logic, checked through expected results only. Each test builds its own
 * objects, so no state passes between them. Ranges list every step from minimum to maximum and
 * rebuild when a bound changes. Enum collections give each value one spaced name, and their items
 * raise change notices. Text modes check and filter typed input. Connection point keys read a
 * "shape.point" string and compare by value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VallaNo.StoreOnce.Data;
using VallaNo.Text;
using VallaNo.Windows.Controls;
using VallaNo.Windows.Controls.Diagrams;
using VallaNo.Windows.Data;
using VallaNo.Windows.Text;
using Xunit;

namespace VallaNo.Tests.Controls
{
    public class ControlsLogicTests
    {
        /// <summary>
        /// FirstValue has a multi-word name, which checks that names are spaced.
        /// </summary>
        public enum Sample { FirstValue, Second }

        [Fact]
        public void RangesListEveryStepAndRebuildOnChange()
        {
            // 0 to 1 in steps of 0.25 gives five values, 0, 0.25, 0.5, 0.75 and 1, which are named
            // as percents.
            var percent = new PercentageRange(0, 1, 0.25);
            Assert.Equal(new[] { "0%", "25%", "50%", "75%", "100%" }, percent.Items.Select(i => i.Name));
            // With the maximum lowered to 0.5, only 0, 25% and 50% remain, so the items are
            // expected to be rebuilt after the change.
            percent.Maximum = 0.5;
            Assert.Equal(3, percent.Items.Count);

            var doubles = new DoubleRange(0, 1, 0.5, 0);
            // Decimals is set after construction, and the names are expected to follow it.
            doubles.Decimals = 1;
            Assert.Equal(new[] { "0", "0.5", "1" }, doubles.Items.Select(i => i.Name));

            // An object initializer sets the bounds before the interval.
            var build = Task.Run(() => new Int32Range { Minimum = 0, Maximum = 10, Interval = 5 });
            // The wait has a time limit, so a build that never finishes fails the test rather than
            // hanging it.
            Assert.True(build.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "0", "5", "10" }, build.Result.Items.Select(i => i.Name));
        }

        [Fact]
        public void EnumCollectionListsEachValueOnceUnderItsFirstName()
        {
            var types = new EnumCollection<BackupDataTypes>();
            Assert.Equal(16, types.Count);
            Assert.Equal("Oracle", types.Single(i => i.Value == BackupDataTypes.Oracle).Name);
            var targets = new[] { "VTL", "NAS_CIFS", "NAS_NFS", "CatalystLowBand", "CatalystHighBand", "StoreOnceSystem", "B24ELRBucket", "B24Tape", "B10Bucket", "B10Tape", "B24Bucket" };
            // The expected names are the emulation names run through Spacify, in this order.
            Assert.Equal(targets.Select(TextUtility.Spacify), new EnumCollection<TargetEmulation>().Select(i => i.Name));
        }

        [Fact]
        public void EnumCollectionSpacesNamesAndItemsNotify()
        {
            var items = new EnumCollection<Sample>();
            Assert.Equal(new[] { "First Value", "Second" }, items.Select(i => i.Name));

            var changed = new System.Collections.Generic.List<string>();
            items[0].PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Setting Value and then Name should raise one notice each, in that order.
            items[0].Value = Sample.Second;
            items[0].Name = "Other";
            Assert.Equal(new[] { "Value", "Name" }, changed);
        }

        [Fact]
        public void EnumItemsWithTheSameValueMatchInHashedSets()
        {
            var selected = new System.Collections.Generic.HashSet<EnumItem<Sample>> { new EnumItem<Sample>(Sample.Second, "Other") };
            // The item named "Other" matches the collection's "Second" item, so equality and
            // hashing go by value alone.
            Assert.True(selected.Contains(new EnumCollection<Sample>()[1]));
        }

        [Fact]
        public void TextModesValidateAndFilter()
        {
            Assert.True(TextAdapter.IsValidText(TextModes.Integral, "-12"));
            // The third argument set to false rejects a minus sign that the default accepts.
            Assert.False(TextAdapter.IsValidText(TextModes.Integral, "-12", false));
            Assert.False(TextAdapter.IsValidText(TextModes.Percentage, "101"));
            Assert.True(TextAdapter.IsValidText(TextModes.Any, "x"));

            Assert.Equal("1000", TextAdapter.FilterText(TextModes.Integral, "1,000"));
            Assert.Equal("1.5", TextAdapter.FilterText(TextModes.Decimal, "-1.5 TB", false));
            // Filtering clamps a percentage above 100 down to 100, and a lone "-" becomes "0".
            Assert.Equal("100", TextAdapter.FilterText(TextModes.Percentage, "250%"));
            Assert.Equal("0", TextAdapter.FilterText(TextModes.Percentage, "-"));
        }

        [Fact]
        public void ConnectionPointKeyParsesShapeAndPoint()
        {
            // Only the first two dot-separated parts are kept, so "extra" is dropped from the key
            // and from ToString.
            var key = new ConnectionPointKey("node1.O.extra");
            Assert.Equal("node1", key.ShapeId);
            Assert.Equal("O", key.ConnectionPointId);
            Assert.Equal("node1.O", key.ToString());
            Assert.Equal(new ConnectionPointKey("node1.O"), key);
            // A key with no point part is invalid.
            Assert.False(new ConnectionPointKey("node1").IsValid);
        }

        [Fact]
        public void EqualConnectionPointKeysFindEachOtherInAHashSet()
        {
            var keys = new System.Collections.Generic.HashSet<ConnectionPointKey> { new ConnectionPointKey("node1.O") };
            Assert.True(keys.Contains(new ConnectionPointKey("node1.O")));
        }
    }
}
