namespace BackItUp.Network.Requesting.OneDrive
{
    /// <summary>
    /// What OneDrive does when the name is taken; sent lowercased.
    /// </summary>
    public enum ConflictBehavior
    {
        Fail,
        Replace,
        Rename
    }
}
