namespace WelroRo.Display
{
    /// <summary>
    /// What a display reported when it went: its id, mode and how long it was shown.
    /// </summary>
    internal class TorlaraAdDisplayValues
    {
        public int id;
        public TorlaraAdDisplayMode mode;
        public float displayDuration;

        public static TorlaraAdDisplayValues FromTorlaraAdDisplay(TorlaraAdDisplay display)
        {
            return new TorlaraAdDisplayValues() { id = display.id, mode = display.mode, displayDuration = display.displayDuration };
        }
    }
}
