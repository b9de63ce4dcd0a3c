/*
 * Turns an enclosure key of the form "model#number" into the pack URI of an array picture.
 * GetImagePath splits the key on '#' and takes the first part as the model and the last part as a
 * number. The model selects an image family. The number picks that family's second image only when
 * it equals 2. An unknown or empty model gives null, which the converter that calls this turns
 * into an unset value.
 */
using System.Linq;

namespace VallaNo.Modules.Nimble.Converters
{
    public static class ImageReferences
    {
        private const string CS_1 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/CS_1.png";
        private const string CS_2 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/CS_2.png";
        private const string CS1H_1 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/CS1H_1.png";
        private const string CS1H_2 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/CS1H_2.png";

        private const string AFA_1 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/AFA_1.png";
        private const string AFA_2 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/AFA_2.png";

        private const string AF20Q = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/af20q-1.png";
        private const string AF_G5_1 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/af-gen5-1.png";
        private const string AF_G5_2 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/af-gen5-2.png";

        private const string HF20H_1 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/hf20h.png";
        private const string HF20H_2 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/hf20h-3.png";
        private const string HF20H_3 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/hf20h-2.png";

        private const string HF_G5_1 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/hf-gen5-1.png";
        private const string HF_G5_2 = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Arrays/hf-gen5-2.png";

        public static string GetImagePath(string enclosureKey)
        {
            // The key must not be null, since Split is called on it directly. Empty pieces are
            // dropped, so "AF40##2" still gives ["AF40", "2"], and an empty key gives an empty
            // array.
            var parts = enclosureKey.Split(new[] { '#' }, System.StringSplitOptions.RemoveEmptyEntries);
            // An empty array makes model null, which the IsNullOrEmpty check below turns into a
            // null result.
            var model = parts.FirstOrDefault();
            // The parse result is ignored, so buOrder stays 0 on failure. For "AF40" alone the
            // last part is "AF40", the parse fails and the first image is chosen; for "AF40#2"
            // buOrder is 2 and AF_G5_2 is returned.
            int.TryParse(parts.LastOrDefault(), out var buOrder);

            if (!string.IsNullOrEmpty(model))
            {
                // Model names are matched exactly and with case, so "af40" gives null.
                switch (model)
                {
                    case "AF1000":
                    case "AF3000":
                    case "AF5000":
                    case "AF7000":
                    case "AF9000":
                    case "AFS2":
                        // Every number except 2, including 0 from a failed parse and values such
                        // as 1 or 3, gives the first image.
                        return buOrder != 2 ? AFA_1 : AFA_2;

                    case "CS1000H":
                        return buOrder != 2 ? CS1H_1 : CS1H_2;

                    case "CS1000":
                    case "CS3000":
                    case "CS5000":
                    case "CS7000":
                    case "SF100":
                    case "SF300":
                    case "ES2":
                        return buOrder != 2 ? CS_1 : CS_2;

                    case "AF20Q":
                        // AF20Q returns a single image whatever the number is.
                        return AF20Q; // 20Q has no BU here

                    case "AF20":
                    case "AF40":
                    case "AF60":
                    case "AF80":
                    case "AFS3":
                        return buOrder != 2 ? AF_G5_1 : AF_G5_2;

                    case "HF20H":
                        // For 2 this returns HF20H_2, whose file is hf20h-3.png.
                        return buOrder != 2 ? HF20H_1 : HF20H_2;

                    case "HF20":
                    case "HF20C":
                    case "HF40":
                    case "HF60":
                    case "HF40C":
                    case "HF60C":
                    case "ES3":
                        return buOrder != 2 ? HF_G5_1 : HF_G5_2;
                }
            }

            // Reached for an empty key, a key of only '#' characters, or a model not listed above.
            return null;
        }
    }
}
