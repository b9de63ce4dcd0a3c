using System.Media;

namespace VallaNo.Windows.Media
{
    /// <summary>
    /// Plays the system sound of an identifier; Click and Hover have none and stay silent.
    /// </summary>
    public static class SoundManager
    {
        public static void PlaySound(SoundIdentifiers sound)
        {
            if (sound == SoundIdentifiers.Alert) { SystemSounds.Exclamation.Play(); }
            else if (sound == SoundIdentifiers.Error) { SystemSounds.Hand.Play(); }
        }
    }
}
