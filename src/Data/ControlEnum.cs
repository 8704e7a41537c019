namespace DormeVex.Data
{
    /// <summary>
    /// Different types of GUI control visibility.
    /// </summary>
    public enum ControlEnum
    {
        /// <summary>
        /// Value 0, so an unassigned ControlEnum field reads as Undefined.
        /// </summary>
        Undefined,
        Invisible,
        Calibrate,
        Downloadall,
    }
}
