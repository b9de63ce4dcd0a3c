/*
 * Pins how the enum helpers and converters pick text: the Display name or Description where a
 * member has one, else the member's own name. The enum has one member with both attributes, one
 * with none, and one whose Display attribute has a description but no name.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Xunit;

namespace VallaNo.Tests.Core
{
    public class EnumConverterTests
    {
        [TypeConverter(typeof(EnumDisplayTypeConverter))]
        public enum Media
        {
            [Display(Name = "Nearline SAS"), Description("7.2k rpm")] NL,
            SSD,
            [Display(Description = "no name")] FC,
        }

        [Fact]
        public void DisplayConverterUsesTheDisplayNameElseTheMember()
        {
            var converter = TypeDescriptor.GetConverter(typeof(Media));
            Assert.Equal("Nearline SAS", converter.ConvertToString(Media.NL));
            Assert.Equal("SSD", converter.ConvertToString(Media.SSD));
            // FC's Display attribute has no Name, so the converter falls back to the member name.
            Assert.Equal("FC", converter.ConvertToString(Media.FC));
            // 7 matches no member, and the converter gives an empty string for it.
            Assert.Equal(string.Empty, converter.ConvertToString((Media)7));
            Assert.Equal(Media.SSD, converter.ConvertFromString("SSD"));
        }

        [Fact]
        public void DescriptionConverterUsesTheDescriptionElseTheMember()
        {
            var converter = new EnumDescriptionTypeConverter(typeof(Media));
            Assert.Equal("7.2k rpm", converter.ConvertToString(Media.NL));
            Assert.Equal("SSD", converter.ConvertToString(Media.SSD));
        }

        [Fact]
        public void HelperNamesAndLooksUpByDisplayName()
        {
            Assert.Equal("Nearline SAS", Media.NL.ToDisplayName());
            // Unlike the converter, ToDisplayName gives null when the Display attribute has no
            // Name.
            Assert.Null(Media.FC.ToDisplayName());
            Assert.Equal("7.2k rpm", Media.NL.ToDescription());
            Assert.Equal("SSD", Media.SSD.ToDescription());
            Assert.Equal(Media.NL, EnumHelper<Media>.GetValueFromName("Nearline SAS"));
            Assert.Equal(Media.SSD, EnumHelper<Media>.GetValueFromName("SSD"));
            // Look-up goes by display name, so NL, whose display name is 'Nearline SAS', is not
            // found, while SSD, having none, is found by its own name.
            Assert.Throws<ArgumentOutOfRangeException>(() => EnumHelper<Media>.GetValueFromName("NL"));
            // A type argument that is not an enum is refused.
            Assert.Throws<InvalidOperationException>(() => EnumHelper<int>.GetValueFromName("1"));
        }
    }
}
