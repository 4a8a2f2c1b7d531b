using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SQLite;

namespace SolmeVel
{
    // A setting kept on the phone: read back with its Value, or null when it was never set.
    public class DBSettingModel : SolmeVelWebApiSharedModel.StringModel
    {
        [PrimaryKey]
        public string Key { get; set; }
    }

    // A cached recommendation value, kept apart from the settings.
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

        // Stamps the recommendations of every exercise kept here one day back, both set styles, as
        // an exercise's own settings page does for that exercise: the pages ask the web API again.
        public void ResetReco()
        {
            var stamps = db.Table<DBReco>().Where(r => r.Key.StartsWith("NbRepsGeneratedTime")).ToList();
            var dayBack = DateTime.Now.AddDays(-1).ToString();
            foreach (var id in stamps.Select(r => Regex.Match(r.Key, @"^NbRepsGeneratedTime(-?\d+)")).Where(m => m.Success).Select(m => m.Groups[1].Value).Distinct())
            {
                SetDBReco("NbRepsGeneratedTime" + id + "Normal", dayBack);
                SetDBReco("NbRepsGeneratedTime" + id + "RestPause", dayBack);
            }
        }

        // Forgets every setting and recommendation (a log-out).
        public void Clear()
        {
            db.DeleteAll<DBSettingModel>();
            db.DeleteAll<DBReco>();
        }
    }
}
