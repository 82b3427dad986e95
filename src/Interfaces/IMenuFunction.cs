namespace HOPE5000.Interfaces
{
    /// <summary>
    /// The file tab commands the settings page hands on to the menu: add a file, select a tab,
    /// close a tab (the tab's CheckFileInfoModel).
    /// </summary>
    public interface IMenuFunction
    {
        void OnTabAdd();

        void OnTabChecked(object obj);

        void OnTabClose(object obj);
    }
}
