// Part of the PDF format provider stand-in, written for this project: finds TrueType files for
// PDFsharp in the system's font folders (Windows, Linux, macOS). A family without a file of its name
// gets a sans-serif face found there; bold and italic are simulated where no styled file exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace Telerik.Windows.Documents.Flow.FormatProviders.Pdf
{
    internal class FontFileResolver : IFontResolver
    {
        private static readonly string[] Fallbacks = { "arial", "liberationsans", "dejavusans", "freesans", "helvetica" };

        private readonly List<string> files;

        internal FontFileResolver()
        {
            var folders = new[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts"), "/Library/Fonts", "/System/Library/Fonts"
            };
            files = folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f))
                .SelectMany(f => Directory.EnumerateFiles(f, "*.ttf", SearchOption.AllDirectories)).ToList();
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var family = familyName.Replace(" ", string.Empty).ToLowerInvariant();
            foreach (var name in new[] { family }.Concat(Fallbacks))
            {
                var candidates = files.Where(f => Path.GetFileNameWithoutExtension(f).Replace(" ", string.Empty).ToLowerInvariant()
                    .Replace("-", string.Empty).StartsWith(name)).ToList();
                if (candidates.Count == 0) continue;
                var styled = candidates.FirstOrDefault(f => Styled(f, "bold") == bold && (Styled(f, "italic") || Styled(f, "oblique")) == italic && Plain(f, name, bold, italic));
                var file = styled ?? candidates.OrderBy(f => f.Length).First();
                return new FontResolverInfo(file, bold && styled == null, italic && styled == null);
            }
            return null;
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);

        private static bool Styled(string file, string style) => Path.GetFileNameWithoutExtension(file).ToLowerInvariant().Contains(style);

        /// <summary>True when the file name holds nothing beyond the family and the requested styles.</summary>
        private static bool Plain(string file, string family, bool bold, bool italic)
        {
            var rest = Path.GetFileNameWithoutExtension(file).Replace(" ", string.Empty).Replace("-", string.Empty).ToLowerInvariant().Substring(family.Length);
            foreach (var style in new[] { "bold", "italic", "oblique", "regular", "book" }) rest = rest.Replace(style, string.Empty);
            return rest.Length == 0;
        }
    }
}
