using gardaNix.Common.Helpers;

namespace gardaNix.Common.Static
{
    /// <summary>
    /// Hands each window command on to the registered IAppManager.
    /// </summary>
    public static class AppManager
    {
        private static Interfaces.IAppManager.IAppManager Manager => IoC.Get<Interfaces.IAppManager.IAppManager>();

        public static void Show() => Manager.Show();

        public static void Hide() => Manager.Hide();

        public static void Close() => Manager.Close();

        public static void Minimize() => Manager.Minimize();

        public static void DragMove() => Manager.DragMove();
    }
}
