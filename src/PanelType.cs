namespace DORNEVIK.G1000.XPControl
{
    /// <summary>
    /// Which display bezel a ProcessPanel pass is for.
    /// </summary>
    public enum PanelType
    {
        PFD,
        MFD
    }
}
