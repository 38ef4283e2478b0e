// Stand-in for the Java base types of Mono.Android (Java.Lang.Object, Java.IO.File).
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.Directory.Exists(Path) || System.IO.File.Exists(Path);
        public bool Mkdirs() => !Exists() && System.IO.Directory.CreateDirectory(Path).Exists;
    }
}
