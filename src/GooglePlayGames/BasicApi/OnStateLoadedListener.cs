namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Callback executed when saved game data is loaded.
    /// </summary>
    public interface OnStateLoadedListener
    {
        /// <summary>
        /// Called when a conflict is detected between the local copy of saved game data
        /// and the conflicting data provided in the parameters.  This method returns a
        /// buffer of state data that is resolved from the conflicting data.
        /// </summary>
        /// <returns>The state conflict.</returns>
        /// <param name="slot">The numeric identifier of the slot.</param>
        /// <param name="localData">Local copy of data that is in conflict.</param>
        /// <param name="serverData">Server copy of data that is in conflict.</param>
        byte[] OnStateConflict(int slot, byte[] localData, byte[] serverData);

        /// <summary>
        /// Callback when state has been loaded, onSuccess true if saved game
        /// client tells us the state loaded successfully. If false, the state data
        /// should be ignored.
        /// </summary>
        /// <param name="success">Whether the state was loaded or not.</param>
        /// <param name="slot">The numeric identifier of the slot.</param>
        /// <param name="data">Buffer of loaded state.</param>
        void OnStateLoaded(bool success, int slot, byte[] data);

        /// <summary>
        /// Callback when the state was saved to the cloud.
        /// </summary>
        /// <param name="success">Whether state was saved or not.</param>
        /// <param name="slot">The numeric identifier of the slot.</param>
        void OnStateSaved(bool success, int slot);
    }
}
