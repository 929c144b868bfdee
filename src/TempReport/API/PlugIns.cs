/*
 * Exposes four shared service objects through static properties, each created on its first read
 * and cached in a private static field. Auto-update and backup come from PlugIn.GetImplementation,
 * which scans the DLLs beside the executing assembly and creates an instance of the first type it
 * finds that implements the interface. Database and user settings are built directly from fixed
 * classes.
 */
using System;

namespace TempReport.API
{
    public static class PlugIns
    {
        static PlugIns()
        {
        }

        public static IAutoUpdate AutoUpdate
        {
            get
            {
                if (_AutoUpdate == null)
                {
                    // If no matching type can be found and created, null is returned and the field
                    // stays null, so every later read repeats the directory scan.
                    _AutoUpdate = PlugIn.GetImplementation<IAutoUpdate>();
                }
                return _AutoUpdate;
            }
        }
        private static IAutoUpdate _AutoUpdate = null;

        public static IDatabase Database
        {
            get
            {
                if (_Database == null)
                {
                    // No assembly scan happens here, so a different database implementation
                    // requires changing this construction.
                    _Database = new DummyDBCl();
                    if (_Database == null)
                    {
                        throw new Exception("Database plug-in not found.");
                    }
                }
                return _Database;
            }
        }
        private static IDatabase _Database = null;

        public static IUserSettings UserSettings
        {
            get
            {
                if (_UserSettings == null)
                {
                    _UserSettings = new DummyUserSettingsCl();
                    if (_UserSettings == null)
                    {
                        throw new Exception("UserSettings plug-in not found.");
                    }
                }
                return _UserSettings;
            }
        }
        private static IUserSettings _UserSettings = null;

        public static IBackup Backup
        {
            get
            {
                if (_Backup == null)
                {
                    _Backup = PlugIn.GetImplementation<IBackup>();
                }
                return _Backup;
            }
        }
        private static IBackup _Backup = null;
    }
}
