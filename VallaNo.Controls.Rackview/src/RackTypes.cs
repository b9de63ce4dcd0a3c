namespace RackViewer
{
    /// <summary>
    /// Rack height; the builders spell the 42U rack three ways, all one value.
    /// </summary>
    public enum RackSize
    {
        RS_19in_42U,
        Rack42U = RS_19in_42U,
        U42 = RS_19in_42U
    }

    /// <summary>
    /// Where blanking plates go: after the equipment, before it, or alternating (the default).
    /// </summary>
    public enum RackAlignment
    {
        RA_Distribute,
        RA_Left,
        RA_Right,
        Left = RA_Left,
        Right = RA_Right,
        MidPanelLFF = RA_Distribute
    }

    /// <summary>
    /// Kinds of rack items told apart by model name; Rack.NetUsedU leaves 1U fillers out.
    /// </summary>
    public enum RackItemType
    {
        Filler1U
    }
}
