using System;
using System.IO;
using SQLite;

namespace SolmeVel
{
    // A setting kept on the phone: read back with its Value, or null when it was never set.
    public class DBSettingModel : SolmeVelWebApiSharedModel.StringModel
    {
        [PrimaryKey]
        public string Key { get; set; }
    }

    // A cached recommendation value, kept apart from the settings so ResetReco can clear them all.
    public class DBReco
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
    }

    // The app's settings and recommendation cache, in SQLite in the app's data folder.
    public class LocalDBManager
    {
        static LocalDBManager instance;
        readonly SQLiteConnection db;

        public static LocalDBManager Instance => instance ?? (instance = new LocalDBManager());

        LocalDBManager()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            db = new SQLiteConnection(Path.Combine(folder, "solmevel.db3"));
            db.CreateTable<DBSettingModel>();
            db.CreateTable<DBReco>();
        }

        public DBSettingModel GetDBSetting(string key) => db.Find<DBSettingModel>(key);

        public void SetDBSetting(string key, string value) => db.InsertOrReplace(new DBSettingModel { Key = key, Value = value });

        public DBReco GetDBReco(string key) => db.Find<DBReco>(key);

        public void SetDBReco(string key, string value) => db.InsertOrReplace(new DBReco { Key = key, Value = value });

        public void ResetReco() => db.DeleteAll<DBReco>();

        // Forgets every setting and recommendation (a log-out).
        public void Clear()
        {
            db.DeleteAll<DBSettingModel>();
            ResetReco();
        }
    }
}
