/*
 * Shares the main window and the update list through static fields, and starts the application on
 * that window.
 */
using System;
using System.Windows.Forms;


namespace updater
{
    using controls;

    public static class Core
    {
        public static MainUpdater mainupdater;
        public static UpdateList updatelist;

        /// <summary>
        /// The state is stored on mainupdater, so reading or writing it before mainupdater is
        /// assigned throws.
        /// </summary>
        public static UpdateState state {
            get { return mainupdater.state; }
            set { mainupdater.state = value; }
        }
        
    }

    /// <summary>
    /// Fetching, Waiting, Updating and Done follow the order in which netupdater sets them.
    /// </summary>
    public enum UpdateState { Fetching, FetchingError, Waiting, Updating, Done }

    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new updater.MainUpdater());
        }



    }
}
