namespace HOPE5000.Data
{
    /// <summary>
    /// What a project page asks the menu to do: make a new project for an IC, or open a file.
    /// </summary>
    public enum ProjectAction
    {
        New,
        Open
    }
}
