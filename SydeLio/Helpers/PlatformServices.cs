namespace SydeLio
{
    // Platform services the shared code gets from DependencyService; the platform project
    // registers the implementations.

    public interface IStatusBarStyleManager
    {
        void SetDarkTheme();
        void SetLightTheme();
    }

    public interface IDirDB
    {
        /// <summary>
        /// Folder for the databases when they are kept outside the app's own storage.
        /// </summary>
        string GetDirDB();
    }
}
