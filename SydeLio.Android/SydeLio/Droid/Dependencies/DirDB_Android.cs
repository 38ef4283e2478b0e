using SydeLio.Droid.Dependencies;

[assembly: Xamarin.Forms.Dependency(typeof(DirDB_Android))]
namespace SydeLio.Droid.Dependencies
{
    /// <summary>
    /// The app's folder on the external storage, where the databases can be copied off the phone.
    /// </summary>
    public class DirDB_Android : IDirDB
    {
        public string GetDirDB() => Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
    }
}
