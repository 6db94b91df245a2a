// Windows 以外でのビルド用の代用品: Windows Script Host Object Model (IWshRuntimeLibrary) の
// RegisterToStartMenu が呼ぶメンバーだけを持つ。Save はバイナリの .lnk ではなく、
// 設定された内容をプレーンテキストで指定のパスに書き出す。
using System.IO;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// CreateShortcut only stores the path, so unlike Windows it loads no existing shortcut's
    /// properties; Save then writes the three properties there.
    /// </summary>
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string path)
        {
            return new WshShortcut(path);
        }
    }

    public class WshShortcut : IWshShortcut
    {
        string Location;

        public WshShortcut(string path)
        {
            Location = path;
        }

        public string TargetPath { get; set; }
        public int WindowStyle { get; set; }
        public string Description { get; set; }

        public void Save()
        {
            File.WriteAllLines(Location, new[] { "TargetPath=" + TargetPath, "WindowStyle=" + WindowStyle, "Description=" + Description });
        }
    }
}
