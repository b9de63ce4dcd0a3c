namespace VallaNo.Dialogs
{
    public enum TaskDialogIcons
    {
        None = 0,
        /// <summary>
        /// These values fill the low 16 bits, i.e. 0xFFFC to 0xFFFF, and stay positive ints.
        /// </summary>
        Error = unchecked((int)0xFFFE),
        Information = unchecked((int)0xFFFD),
        Shield = unchecked((int)0xFFFC),
        Warning = unchecked((int)0xFFFF)
    }

    public enum MessageBoxButtons
    {
        /// <summary>
        /// The numeric values here differ from both InteractionResult and TaskDialogButtons, so map
        /// them explicitly rather than by casting.
        /// </summary>
        Ok = 0, 
        OkCancel = 1, 
        OK = Ok,
        OKCancel = OkCancel,
        YesNo = 2, 
        YesNoCancel = 3,
    }

    public enum InteractionResult
    {
        None = 0, 
        Ok = 1, 
        OK = Ok,
        No = 2, 
        Yes = 3,
        Cancel = 4,
    }

    /// <summary>
    /// Bitflag indicating the choice of standard buttons for a task 
    /// dialog. 
    /// </summary>
    public enum TaskDialogButtons
    {
        /// <summary>
        /// Use no buttons.
        /// </summary>
        None = 0,

        /// <summary>
        /// An OK button.
        /// </summary>
        Ok = 0x0001,

        /// <summary>
        /// A Yes button.
        /// </summary>
        Yes = 0x0002,

        /// <summary>
        /// A No button.
        /// </summary>
        No = 0x0004,

        /// <summary>
        /// A Cancel button.
        /// </summary>
        Cancel = 0x0008,

        /// <summary>
        /// A Retry button.
        /// </summary>
        Retry = 0x0010,

        /// <summary>
        /// A Close button.
        /// </summary>
        Close = 0x0020,

        YesNo = Yes | No,

        OkCancel = Ok | Cancel,

        RetryCancel = Retry | Cancel,
    }
}
