namespace DORNEVIK.G1000.XPControl
{
    /// <summary>
    /// Diagnostic sink handed to the gauges and the audio panel.
    /// </summary>
    public delegate void Logger(string message);
}
