namespace BackgroundServices.LockScreenManagement
{
    /// <summary>
    /// Provide lock screen update data with the help of this interface
    /// </summary>
    public interface ILockScreenUpdateDataProvider
    {
        /// <summary>
        /// Returns the data used to refresh the lock screen.
        /// </summary>
        LockScreenUpdateData GetLockScreenUpdateData();
    }
}
