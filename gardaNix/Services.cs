using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using gardaNix.Common.Interfaces.IAppManager;
using gardaNix.Common.Interfaces.IDispatcher;
using gardaNix.Common.Interfaces.IFileInfo;

namespace gardaNix
{
    public class WpfDispatcher : IDispatcher
    {
        public void Invoke(Action action) => Application.Current.Dispatcher.Invoke(action);
    }

    /// <summary>
    /// The window commands, on the main window.
    /// </summary>
    public class WpfAppManager : IAppManager
    {
        private static Window Main => Application.Current.MainWindow;

        public void Show()
        {
            Main.Show();
            Main.WindowState = WindowState.Normal;
            Main.Activate();
        }

        public void Hide() => Main.Hide();

        public void Close() => Main.Close();

        public void Minimize() => Main.WindowState = WindowState.Minimized;

        public void DragMove() => Main.DragMove();
    }

    public class FileDialog : IFileDialog
    {
        public IFileInfo Launch(string title, bool checkFileExists, string filter, string initialFolder)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = title, CheckFileExists = checkFileExists, Filter = filter, InitialDirectory = initialFolder };
            return dialog.ShowDialog() == true ? new FileInfo(dialog.FileName) : null;
        }

        /// <summary>
        /// A program's path, its description (its file name where it has none) and its icon.
        /// </summary>
        private class FileInfo : IFileInfo
        {
            public FileInfo(string path)
            {
                FilePath = path;
                var description = FileVersionInfo.GetVersionInfo(path).FileDescription;
                FileDescription = string.IsNullOrWhiteSpace(description) ? System.IO.Path.GetFileNameWithoutExtension(path) : description;
                using (var icon = Icon.ExtractAssociatedIcon(path))
                {
                    FileIcon = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }

            public string FilePath { get; }
            public string FileDescription { get; }
            public object FileIcon { get; }
        }
    }
}
