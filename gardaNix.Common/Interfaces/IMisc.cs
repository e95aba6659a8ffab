using System;

namespace gardaNix.Common.Interfaces.IDispatcher
{
    public interface IDispatcher
    {
        /// <summary>
        /// Runs the action on the UI thread and returns when it is done.
        /// </summary>
        void Invoke(Action action);
    }
}

namespace gardaNix.Common.Interfaces.IAppManager
{
    public interface IAppManager
    {
        void Show();
        void Hide();
        void Close();
        void Minimize();
        void DragMove();
    }
}

namespace gardaNix.Common.Interfaces.IFileInfo
{
    public interface IFileDialog
    {
        /// <summary>
        /// Asks for a file; null when none is chosen.
        /// </summary>
        IFileInfo Launch(string title, bool checkFileExists, string filter, string initialFolder);
    }

    public interface IFileInfo
    {
        string FilePath { get; }
        string FileDescription { get; }
        object FileIcon { get; }
    }
}
