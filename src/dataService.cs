using UnityEngine;
using SQLite;
using System.IO;

public class dataService : MonoBehaviour {
    public static SQLiteConnection db;
    public static dataService instance;

    /// <summary>
    /// Copies the bundled database out of the APK into persistent storage on first run, because
    /// SQLite needs a real file path.
    /// </summary>
    public dataService(string DatabaseName) {
        var dbPath = string.Format(@"{0}/{1}", Application.persistentDataPath, DatabaseName); //Path to database

        #region AdjustPath
        if (!File.Exists(dbPath)) //If database not in path
        {
            Debug.Log("Database not in Persistent path");
            WWW loadDB = new WWW("jar:file://" + Application.dataPath + "!/assets/" + DatabaseName);  //ANDROID

            // Busy-waits on the main thread until the bundled file has been read.
            while (!loadDB.isDone) { }  //Preventing error when loading database (making sure that it has loaded the database)
            File.WriteAllBytes(dbPath, loadDB.bytes);   //Create db file(write converted database to storage)
            Debug.Log("Database written");
        }
        #endregion

        db = new SQLiteConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        Debug.Log(string.Format("Final PATH: {0}", dbPath));
    }

    void Awake() {
        instance = this;
    }

    // Use this for initialization
    void Start() {
        // The constructor opens the static connection; instance stays the component from Awake.
        new dataService("lisping_cat");
        // Seeds the tables only once, keyed on mr.is_db_created.
        if (mr.is_db_created == 0) {
            instance.initializeDatabase();
            mr.is_db_created = 1;
        }

        mr.scene.lisping_cat_panel.SetActive(true);
    }

    public void dropDatabase() {
        db.DropTable<mr.MRFood>();
    }

    /// <summary>
    /// Recreates the food table and fills it with one row per non-empty line of the starter list in
    /// the current language. The photo table is created only if it is missing.
    /// </summary>
    public void initializeDatabase() {
        dropDatabase();
        db.CreateTable<mr.MRFood>();
        db.CreateTable<mr.MRPhoto>();

        TextAsset foodList_zh = Resources.Load<TextAsset>("food_list_zh");
        TextAsset foodList_en = Resources.Load<TextAsset>("food_list_en");

        string[] foods;

        if (mr.getLanguage() == mr.language.ZH)
            foods = foodList_zh.text.Split(new[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        else
            foods = foodList_en.text.Split(new[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < foods.Length; i++) {
            var _food = new mr.MRFood();
            _food.food_name = foods[i];
            _food.food_description = string.Empty;
            _food.created_time = System.DateTime.Now;
            db.Insert(_food);
        }
    }
}
