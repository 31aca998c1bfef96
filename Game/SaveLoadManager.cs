/*
 * Saves and loads the game's data as binary-formatted files, some of them wrapped in a
 * single-entry zip archive, and sends that data over the network. Player progress, achievements,
 * player data packs and level data are written unzipped under SavePath. Replays (under the user's
 * documents folder) and marathon data are zipped. Batch loading lists a folder, deserializes files
 * two at a time into a shared array, and callers read the result back through GetLoadedDatas or
 * GetLoadedLocalReplays. A per-folder cache of write time and requested end index lets repeated
 * batch requests skip re-listing. Downloaded bytes go through a formatter whose binder limits the
 * types it will build, while local files use an unrestricted one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;

using Ionic.Zip;

using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;


/// <summary>
/// One shared instance comes from GenericSingleton; its Init seeds the folder listings for levels
/// and replays before any batch load uses them.
/// </summary>
public class SaveLoadManager : GenericSingleton<SaveLoadManager>
{
    public const string SaveMountName           = "saveData";
    /// <summary>
    /// In each path template, "{0}" is replaced by a data object's ToString, sometimes followed by
    /// a custom name.
    /// </summary>
    public const string PlayerSavePath          = "/CyberHook/GameData.shd";
    public const string LevelSaveFullPath       = "/CyberHook/Levels/{0}.shl";
    public const string ReplaySaveFullPath      = "/CyberHook/Levels/Replays/{0}.shr";
    public const string MarathonSaveFullPath    = "/CyberHook/MarathonData.shm";
    /// <summary>
    /// Root for every save except replays; it is also the folder that NukeAllData empties.
    /// </summary>
    public static string SavePath => Application.dataPath;
    [NonSerialized]
    public string PDP_SaveLocation = "/CyberHook/";

    /// <summary>
    /// Replays are kept apart from the other saves, under the user's documents folder.
    /// </summary>
    public static string ReplaySaveRoot => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    [NonSerialized]
    private LevelData[] _asyncLevelDatasLoaded;
    [NonSerialized]
    private ReplayData[] _asyncReplayDatasLoaded;
    private byte[] tempByteArray;
    private int indexLoaded;

    /// <summary>
    /// The split is at the last '/', so the folder part stops just before the file template, and
    /// LevelNameString keeps the leading slash ("/{0}.shl"); callers append it directly to a folder
    /// path.
    /// </summary>
    public static string LevelSaveFolderPath    => LevelSaveFullPath.Substring(0, LevelSaveFullPath.LastIndexOf("/"));
    public static string LevelNameString        => LevelSaveFullPath.Substring(LevelSaveFullPath.LastIndexOf("/"), LevelSaveFullPath.Length - LevelSaveFullPath.LastIndexOf("/"));

    public static string ReplaySaveFolderPath   => ReplaySaveFullPath.Substring(0, ReplaySaveFullPath.LastIndexOf("/"));
    public static string ReplayNameString       => ReplaySaveFullPath.Substring(ReplaySaveFullPath.LastIndexOf("/"), ReplaySaveFullPath.Length - ReplaySaveFullPath.LastIndexOf("/"));

    public static string MarathonSaveFolderPath => MarathonSaveFullPath.Substring(0, MarathonSaveFullPath.LastIndexOf("/"));
    public static string MarathonNameString     => MarathonSaveFullPath.Substring(MarathonSaveFullPath.LastIndexOf("/"), MarathonSaveFullPath.Length - MarathonSaveFullPath.LastIndexOf("/"));

    /// <summary>
    /// Keyed by full folder path; each list holds the file paths found on the last listing of that
    /// folder.
    /// </summary>
    private Dictionary<string, List<string>> _levelDatasPathFound    = new Dictionary<string, List<string>>();
    private Dictionary<string, List<string>> _replayDatasPathFound   = new Dictionary<string, List<string>>();
    /// <summary>
    /// These two caches work as a pair: the folder's last write time at listing and the end index
    /// requested then, read by GetLastLoadPathIsValid.
    /// </summary>
    private Dictionary<string, DateTime>     _directoryLastAccessTime= new Dictionary<string, DateTime>();
    private Dictionary<string, int>          _loadedFilesIndex       = new Dictionary<string, int>();


    /// <summary>
    /// Returns how many level files the last listing found, or -1 when the level folder was never
    /// listed.
    /// </summary>
    public int MaxLevelDataAtPath()
    {
        if (_levelDatasPathFound.ContainsKey(SavePath + LevelSaveFolderPath)) 
            return _levelDatasPathFound[SavePath + LevelSaveFolderPath].Count;
        
        return -1;
    }

    /// <summary>
    /// Same as MaxLevelDataAtPath, but for the replay folder under ReplaySaveRoot.
    /// </summary>
    public int MaxReplayDataAtPath()
    {
        if (_replayDatasPathFound.ContainsKey(ReplaySaveRoot + ReplaySaveFolderPath)) 
            return _replayDatasPathFound[ReplaySaveRoot + ReplaySaveFolderPath].Count;
        
        return -1;
    }
    
    /// <summary>
    /// Lists both folders with end index 0, which fills the caches; any later batch load asking for
    /// an end index above 0 therefore lists the folder again.
    /// </summary>
    protected override void Init() {
        _levelDatasPathFound.Add(
            SavePath + LevelSaveFolderPath, 
            new List<string>(CheckIfNeedReloadDataPath(SavePath + LevelSaveFolderPath, 0, "*.shl"))
        );
        
        _replayDatasPathFound.Add(
            ReplaySaveRoot + ReplaySaveFolderPath,
            new List<string>(CheckIfNeedReloadDataPath(ReplaySaveRoot + ReplaySaveFolderPath, 0, "*.shr"))
        );
        CountriesFlags.LoadSpriteAtlas();
    }


    #region BinaryFormatting

    /// <summary>
    /// Unrestricted formatter shared by every local read and write of level, replay, marathon and
    /// player pack files.
    /// </summary>
    private static BinaryFormatter _binFormat = new BinaryFormatter();

    // Resolves only the types the game's data is made of: its own and the engine's, primitives, strings, dates,
    // and arrays and generic collections of them; a downloaded file naming any other type is refused.
    private sealed class SaveDataBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Builds the assembly-qualified name from the two parts; if Type.GetType cannot resolve
        /// it, the null result fails the check and deserialization aborts with the exception below.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (IsSaveDataType(type)) return type;
            throw new System.Runtime.Serialization.SerializationException("Type not allowed in downloaded data: " + typeName);
        }

        /// <summary>
        /// Works recursively, and delegate types are refused before any other test. For example,
        /// List&lt;int[]&gt; passes: generic from System.Collections.Generic, then int[] is an
        /// array, then int is primitive. A Dictionary&lt;string, Action&gt; fails on Action.
        /// </summary>
        private static bool IsSaveDataType(Type type) =>
            type != null && !typeof(Delegate).IsAssignableFrom(type) &&
            (type.IsArray ? IsSaveDataType(type.GetElementType())
            : type.IsGenericType && type.Namespace == "System.Collections.Generic" ? Array.TrueForAll(type.GetGenericArguments(), IsSaveDataType)
            : type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
              || type.Assembly == typeof(SaveLoadManager).Assembly || type.Assembly == typeof(Vector3).Assembly);
    }

    /// <summary>
    /// Used only on downloaded bytes, in DownloadFromBCCoroutine and DownloadFileFromGSCoroutine.
    /// </summary>
    private static BinaryFormatter _downloadFormat = new BinaryFormatter { Binder = new SaveDataBinder() };

    /// <typeparam name="T">Type of object you want to convert to ByteArray</typeparam>
    public static byte[] ConvertToByteArray<T>(T obj)
    {
        byte[] data;
        BinaryFormatter bf = new BinaryFormatter();

        using (MemoryStream ms = new MemoryStream())
        {
            bf.Serialize(ms, obj);
            data = ms.ToArray();
        }
        return data;
    }

    /// <summary>
    /// Try to parse an array of byte that should be related to type "T"
    /// </summary>
    /// <param name="targetArray">Array of Bytes to deserialize </param>
    public static T ParseByteArray<T>(byte[] targetArray) where T : class {
        
        // Callers such as LoadFromByteArray pass a missing file through as null, so it ends here
        // rather than throwing.
        if (targetArray == null) {
            Debug.Log("Byte array is null, aborting parseByteArray");
            return null;
        }

        // After the write, the stream position sits at the end; the seek back to 0 lets
        // Deserialize read from the first byte.
        using (MemoryStream memStream = new MemoryStream()) {
            try {
                BinaryFormatter binFormat = new BinaryFormatter();

                memStream.Write(targetArray, 0, targetArray.Length);
                memStream.Seek(0, SeekOrigin.Begin);

                // A payload of another type throws InvalidCastException, which the general catch
                // turns into null. Callers therefore see null for missing, corrupt and mismatched
                // data alike.
                T obj = (T)binFormat.Deserialize(memStream);
                return obj;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // This exception wraps one thrown by code run during deserialization, so its inner
                // messages are the ones that explain the failure.
                Debug.LogError("TargetInvocationException: " + ex.InnerException.Message);
                if (ex.InnerException.InnerException != null) Debug.Log(ex.InnerException.InnerException.Message);
                return null;
            }
            catch (Exception ex) {
                Debug.LogError(ex.Message);
                return null;
            }
        }
    }


    /// <summary>
    /// Try to serialize the object and save it in a BINARY file
    /// <br></br>
    /// If there is already any data saved on this location, it will be overridden. 
    /// </summary>
    /// <param name="filePath">Path to file</param>
    /// <param name="arrayToSave">Byte array that hold the data</param>
    public static void SaveByteArray(string filePath, byte[] arrayToSave, long targetLength = -1L) {
        // Turning backslashes into '/' lets the LastIndexOf("/") below find the folder part on any
        // separator style.
        filePath = filePath.Replace('\\', '/'); // In order to access fullName !  https://learn.microsoft.com/fr-fr/dotnet/api/system.io.fileinfo.fullname?redirectedfrom=MSDN&view=net-7.0#System_IO_FileInfo_FullName

        // Creates the file's folder first; Mathf.Max keeps the Substring length from going
        // negative when there is no '/'.
        if (!Directory.Exists(filePath.Substring(0, Mathf.Max(0, filePath.LastIndexOf("/")))))
            Directory.CreateDirectory(filePath.Substring(0, Mathf.Max(0, filePath.LastIndexOf("/"))));

        // if the file already exists, delete and override it
        if (File.Exists(filePath))
            File.Delete(filePath);
        File.WriteAllBytes(filePath, arrayToSave);
    }
    
    /// <summary>
    /// In a nutshell, this call <see cref="ConvertToByteArray{T}"/> then call <see cref="SaveByteArray"/>
    /// </summary>
    /// <param name="filePath">Path to file</param>
    /// <param name="objectToSave">Object to serialize and save</param>
    public static void SaveAsByteArray(string filePath, object objectToSave, long targetLength = -1L) {
        // The value is serialized as object, and the formatter records its runtime type, so it
        // reads back as that type.
        SaveByteArray(filePath, ConvertToByteArray<object>(objectToSave), targetLength);
    }
    
    /// <summary>
    /// In a nutshell, this call <see cref="LoadByteArray"/> then call <see cref="ParseByteArray{T}"/>
    /// </summary>
    /// <param name="filePath">Path to file</param>
    public static T LoadFromByteArray<T>(string filePath, long targetLength = -1L) where T : class {
        return ParseByteArray<T>(LoadByteArray(filePath, targetLength));
    }
    
    /// <summary>
    /// Load a file from desired path
    /// </summary>
    /// <param name="filePath">Path to the file</param>
    public static byte[] LoadByteArray(string filePath, long forceFileSize = -1L) {

        // A missing file gives null instead of an exception; ParseByteArray then logs it and also
        // returns null.
        if (!File.Exists(filePath)) {
            return null;
        }
        return File.ReadAllBytes(filePath);
    }

    /// <summary>
    /// Allocates a buffer the size of the file and fills it with one asynchronous read; a missing
    /// file gives null.
    /// </summary>
    public static async Task<byte[]> LoadByteArrayAsync(string filePath, long forceFileSize = -1L) {
        if (!File.Exists(filePath)) return null;
        byte[] result;
        
        using(FileStream SourceStream = File.Open(filePath, FileMode.Open)) 
        {
            result = new byte[SourceStream.Length];
            await SourceStream.ReadAsync(result, 0, (int)SourceStream.Length);
        }
        return result;
    }

    #endregion

    #region GameData
    public static void SaveGameDataToDisk(GameData dataToSave)
    {
        // The pre-save callback runs first, so whatever it prepares on the object is part of the
        // serialized bytes.
        dataToSave.PreSaveCallback();

        // Takes the folder part of PlayerSavePath (everything before its last '/') and creates it
        // under SavePath when absent.
        var dirPath = PlayerSavePath.Substring(0, Mathf.Max(0, PlayerSavePath.LastIndexOf("/")));
        if (!DirectoryExistsOverride(SavePath + dirPath)) CreateDirectoryOverride(SavePath + dirPath);

        // The server update happens only when its manager exists and the display name is flagged
        // dirty, and it happens before the disk write.
        if (BrainCloudManager.IsInstantiated && dataToSave.DisplayNameIsDirty) BrainCloudManager.Instance.SendGameDataToServer();
        
        SaveByteArray(SavePath + PlayerSavePath, ConvertToByteArray(dataToSave), GameData.FileSize);
        
        Debug.Log("GameData saved");

    }

    /// <summary>
    /// Returns a fresh GameData with the system default language when the file is missing or
    /// unreadable. PostLoadCallback runs on both the loaded and the fresh object.
    /// </summary>
    public static GameData LoadGameDataFromDisk()
    {
        // Can't use LoadFromByteArray due to various problems that are next to impossible to overcome for such small amount of data to parse,
        // so we load the byte array manually
        GameData data = ParseByteArray<GameData>(LoadByteArray(SavePath + PlayerSavePath, -1L));

        if (data == null)
        {
            Debug.LogWarning("Failed to deserialize GameData @" + SavePath + PlayerSavePath + "!\nCreating a new one.");

            data = new GameData();
            data.LanguageEnum = LanguageInitializer.systemDefault;
        }

        data.PostLoadCallback();
        return data; 
    }

    #endregion
    
    #region LevelData
    /// <summary>
    /// The overloads take a root folder; the level folder and the "/{0}.shl" name are appended in
    /// turn. For example, a LevelData whose ToString is "L12" saved with no custom name lands at
    /// SavePath + level folder + "/L12.shl".
    /// </summary>
    public static void SaveLevelData(LevelData dataToSave) 
        => SaveLevelData(dataToSave, SavePath);
    public static void SaveLevelData(LevelData dataToSave, string customPath) 
        => SaveLevelDataAs(dataToSave,"",customPath + LevelSaveFolderPath);
    public static void SaveLevelDataAs(LevelData dataToSave, string customName, string customPath) {
        if (dataToSave == null) {
            Debug.Log("Level data is null, can't save it.");
            return;
        }

        if (!DirectoryExistsOverride(customPath)) CreateDirectoryOverride(customPath);

        // FileMode.Create truncates an existing file. Level files are left unzipped, matching the
        // plain Deserialize in LoadLevelData, DeserializeData and CopyDataAtPath.
        using var saveStream = GetStreamOverride(customPath + LevelNameString.Replace("{0}", dataToSave + customName), FileMode.Create, FileAccess.ReadWrite);
        _binFormat.Serialize(saveStream, dataToSave); // File written here
    }
    
    /// <returns>Path to the newly saved replay !</returns>
    public string SaveReplayData(ReplayData dataToSave) 
        => SaveReplayData(dataToSave, ReplaySaveRoot);

    public string SaveReplayData(ReplayData dataToSave, string customPath) 
        => SaveReplayDataAs(dataToSave, "", customPath + ReplaySaveFolderPath);
    
    /// <summary>
    /// Returns the written file's path, or an empty string for null input. Unlike level data,
    /// replays are zipped through ZipObject, so they must be read back with UnZipStream.
    /// </summary>
    public string SaveReplayDataAs(ReplayData dataToSave, string customName, string customPath) {
        if (dataToSave == null) {
            Debug.Log("Level data is null, can't save it.");
            return "";
        }

        if (!DirectoryExistsOverride(customPath)) CreateDirectoryOverride(customPath);

        using var saveStream = GetStreamOverride(customPath + ReplayNameString.Replace("{0}", dataToSave + customName), FileMode.Create, FileAccess.ReadWrite);
        var objToWrite = ZipObject(dataToSave);
        saveStream.Write(objToWrite, 0, objToWrite.Length); // File written here

        // Rebuilt from the same pieces as the stream path, so it names exactly the file written
        // above.
        return customPath + ReplayNameString.Replace("{0}", dataToSave + customName);
    }

    /// <summary>
    /// Does not touch disk: a level counts as having a replay whenever its UploadURL is not blank.
    /// </summary>
    public bool FindReplayDataForLevel(LevelData targetLevel)
    {
        return !String.IsNullOrWhiteSpace(targetLevel.UploadURL);
    }

    /// <summary>
    /// Deletes the file named by the object's ToString under SavePath, which matches what
    /// SaveLevelData writes with no custom name and the default root.
    /// </summary>
    public static void DeleteLevelData(LevelData dataToDelete) {
        if (dataToDelete == null) {
            Debug.LogError("Level data is null, can't remove anything.");
            return;
        }

        var lastSeparatorIndex = LevelSaveFullPath.LastIndexOf("/");
        var directory          = LevelSaveFullPath;

        if (lastSeparatorIndex > 0) {
            directory = LevelSaveFullPath.Substring(0, lastSeparatorIndex);
        }

        if (!DirectoryExistsOverride(SavePath + directory)) {
            Debug.LogError("Directory => " + SavePath + directory + " doesn't exist, can't remove anything.");
            return;
        }

        if (FileExistsOverride(SavePath + LevelSaveFullPath.Replace("{0}", dataToDelete.ToString())))
            FileDeleteOverride(SavePath + LevelSaveFullPath.Replace("{0}", dataToDelete.ToString()));
        else
            Debug.Log("Data not found @ => " + SavePath + LevelSaveFullPath.Replace("{0}", dataToDelete.ToString()));
    }

    /// <summary>
    /// Removes the replay file named by the object's ToString under ReplaySaveRoot. It logs and
    /// returns when the replay folder is missing.
    /// </summary>
    public void DeleteReplayData(ReplayData dataToDelete)
    {
        if (dataToDelete == null) {
            Debug.LogError("Level data is null, can't remove anything.");
            return;
        }
        
        if (!DirectoryExistsOverride(ReplaySaveRoot + ReplaySaveFolderPath)) {
            Debug.LogError("Directory => " + ReplaySaveRoot + ReplaySaveFolderPath + " doesn't exist, can't remove anything.");
            return;
        }

        if (FileExistsOverride(ReplaySaveRoot + ReplaySaveFullPath.Replace("{0}", dataToDelete.ToString())))
            FileDeleteOverride(ReplaySaveRoot + ReplaySaveFullPath.Replace("{0}", dataToDelete.ToString()));
        else
            Debug.Log("Data not found @ => " + ReplaySaveRoot + ReplaySaveFullPath.Replace("{0}", dataToDelete.ToString()));
    }
    

    
    /// <summary>
    /// Loads a level's saved file into its SerializedData, or creates and saves fresh data, with
    /// the unlocked flag taken from IsAlwaysUnlocked. Levels of the override subtype are skipped.
    /// </summary>
    public void LoadLevelData(SO_Level targetLevel) {
        if (targetLevel is SO_Level_Override)
        {
            if (Debug.isDebugBuild || Application.isEditor)
                Debug.LogFormat("Skipping leveldata {0} because it's an override", targetLevel);
            return;
        }
        
        bool resaveData = false;
        
        // The file name comes from LevelData.LevelDataString, while SaveLevelData names files by
        // LevelData's ToString; an existing file is found only when the two give the same text.
        string filePath = (SavePath + LevelSaveFullPath.Replace("{0}",LevelData.LevelDataString(targetLevel.LevelUniqueID)));

        LevelData dataToSave;
        if (FileExistsOverride(filePath)) 
        {
            using (var fileStream = GetStreamOverride(filePath, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    dataToSave = _binFormat.Deserialize(fileStream) as LevelData;
                }
                catch (Exception ex)
                {
                    // A file that fails to deserialize is replaced by fresh data, and resaveData
                    // makes sure the bad file is overwritten at the end.
                    Debug.Log(ex.Message);
                    Debug.LogError("Failed to deserialize LevelData!\nCreating a new one.");
                    dataToSave              = new LevelData(targetLevel);
                    dataToSave.IsUnlocked = targetLevel.IsAlwaysUnlocked;
                    resaveData              = true;
                }
            }

            if (targetLevel != null) {
                targetLevel.SerializedData = dataToSave;
            }
            else {
                Debug.LogFormat("GameManager doesn't have a level with ID => {0}, deleting", targetLevel);
                FileDeleteOverride(filePath);
            }
        }
        else {
            if (targetLevel == null) targetLevel = new SO_Level();
            
            // With no file yet, fresh data is created and saved, so the next load finds a file.
            targetLevel.SerializedData              = new LevelData(targetLevel);
            targetLevel.SerializedData.IsUnlocked   = targetLevel.IsAlwaysUnlocked;

            resaveData = true;
        }
        
        // The resave always goes through the default SavePath root, so it writes exactly where
        // filePath pointed.
        if (resaveData) {
            SaveLevelData(targetLevel.SerializedData);
        }
    }
    
    #endregion
    
    
    #region Achievements

    /// <summary>
    /// Load the AchievementData and returns it. 
    /// </summary>
    /// <returns><see cref="AchievementData"/> saved on disk., A new object if we couldn't find one or it got corrupted</returns>
    public AchievementData LoadAchievementDataFromDisk()
    {
        // The catch here only sees errors raised while reading the file. ParseByteArray already
        // turns bad content into null, which the ?? then replaces with a new object.
        AchievementData achievementData;
        var filePath = SavePath + AchievementData.GetSerializationPath();
        if (FileExistsOverride(filePath))
        {
            try
            {
                achievementData = ParseByteArray<AchievementData>(LoadByteArray(filePath, -1L)) ?? new AchievementData();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
                Debug.LogError("Failed to deserialize AchievementData !\nCreating a new one.");
                achievementData = new AchievementData();
            }
        }
        else
        {
            Debug.Log("No AchievementData in " + filePath + " - Creating a new one.");
            achievementData = new AchievementData();
        }

        return achievementData;
    }


    /// <summary>
    /// Call this to save the <see cref="AchievementData.Instance"/> to disk. 
    /// </summary>
    public static void SaveAchievementDataToDisk()
    {
        var filePath = SavePath + AchievementData.GetSerializationPath();
        var dirPath  = filePath.Substring(0, Mathf.Max(0, filePath.LastIndexOf("/")));

        if (!DirectoryExistsOverride(dirPath)) CreateDirectoryOverride(dirPath);

        var dataToSave = ConvertToByteArray(AchievementData.Instance);
        
        SaveByteArray(filePath, dataToSave, -1L);

        Debug.Log("AchievementData saved");
    }
    
    #endregion
    

    #region Replays

    /// <summary>
    /// Here UploadURL is treated as a download address; the result reaches the callback later, from
    /// a coroutine, and is null on any failure.
    /// </summary>
    public void LoadReplayAsync(LevelData targetData, System.Action<ReplayData> callback)
    {
        DownloadFileFromBC(targetData.UploadURL, callback);
    }
    
    /// <summary>
    /// Here UploadURL is read as a local file path to a zipped replay. The callback runs
    /// synchronously, and receives null when HasLocalReplay is false or the file is gone.
    /// </summary>
    public void LoadReplayAsync_Local(LevelData targetData, System.Action<ReplayData> callback) {
        if (!targetData.HasLocalReplay) {
            Debug.Log("targetdata " + targetData + " is not local, cannot load async");
            callback?.Invoke(null);
            return;
        }

        var filePath = targetData.UploadURL;
        if (FileExistsOverride(filePath)) 
        {
            using var fileStream = GetStreamOverride(filePath, FileMode.Open, FileAccess.Read);
            var newData = UnZipStream<ReplayData>(fileStream);
            callback?.Invoke(newData);
        }
        else callback?.Invoke(null);
    }
    #endregion


    #region Marathon

    public static string SaveMarathonData(MarathonSerializer dataToSave) 
        => SaveMarathonData(dataToSave, SavePath);

    public static string SaveMarathonData(MarathonSerializer dataToSave, string customPath) 
        => SaveMarathonDataAs(dataToSave, "", customPath + MarathonSaveFolderPath);
    
    /// <summary>
    /// Always writes the single marathon file name in the given folder, zipped, replacing any
    /// earlier file, and returns that path (empty for null input).
    /// </summary>
    public static string SaveMarathonDataAs(MarathonSerializer dataToSave, string customName, string customPath) {
        if (dataToSave == null) {
            Debug.Log("Marathon data is null, can't save it.");
            return "";
        }

        if (!DirectoryExistsOverride(customPath)) CreateDirectoryOverride(customPath);

        using var saveStream = GetStreamOverride(customPath + MarathonNameString, FileMode.Create, FileAccess.ReadWrite);
        var objToWrite = ZipObject(dataToSave);
        saveStream.Write(objToWrite, 0, objToWrite.Length); // File written here

        return customPath + MarathonNameString;
    }
    
    /// <summary>
    /// Reads the zipped marathon file and returns its array of entries, or null when no file
    /// exists.
    /// </summary>
    public static MarathonSerializedData[] LoadMarathonData() {
        string filePath = (SavePath + MarathonSaveFullPath);

        if (FileExistsOverride(filePath)) 
        {
            using var fileStream = GetStreamOverride(filePath, FileMode.Open, FileAccess.Read);
            var dataToRet = UnZipStream<MarathonSerializer>(fileStream);
            
            Debug.Log("Loaded MarathonData");
            return dataToRet.AllSerializedData;
        }
        
        Debug.LogWarning("MarathonData not found @" + filePath);
        return null;
    }
    #endregion
    /// <summary>
    /// Walks the listed paths, counting every path until startIndex is reached. After that only
    /// accepted paths advance the index, so endIndex caps the number of files loaded. When
    /// containing is not empty, a path must contain it and must not contain NOTcontaining (if that
    /// is given). Files are deserialized two at a time: each pair is awaited, then a 25 ms pause
    /// follows. The loop stops early if play mode ends.
    /// </summary>
    private async Task LoadDataPack(
        IEnumerable<string> filePaths,
        int                 startIndex = 0, int endIndex = 1000, bool isLevelData = true,
        string              containing = "",string NOTcontaining = "") 
    {
        List<Task> allActiveTasks = new List<Task>();
        int activeIndex = 0;
        foreach (string path in filePaths) {
            if (activeIndex < startIndex)
            {
                activeIndex++;
                continue;
            }

            if (activeIndex >= endIndex) break;
            if (!Application.isPlaying) return;
            
            if (containing.Length == 0 ||
                path.Contains(containing) &&
                (NOTcontaining.Length == 0 || !path.Contains(NOTcontaining))) {
                allActiveTasks.Add(DeserializeData(path, isLevelData));
                
                if (allActiveTasks.Count == 2) {
                    await Task.WhenAll(allActiveTasks);
                    for (int i = 0; i < allActiveTasks.Count; i++) {
                        allActiveTasks[i].Dispose();
                    }
                    allActiveTasks.Clear();
                    await Task.Delay(25);
                }
                
                activeIndex++;
            }
        }

        // An odd file left over from the last pair is awaited here, so every started task is
        // finished before the caller's next step.
        if (allActiveTasks.Count != 0) await Task.WhenAll(allActiveTasks);
        for (int i = 0; i < allActiveTasks.Count; i++) {
            allActiveTasks[i].Dispose();
        }
        allActiveTasks.Clear();
    }

    /// <summary>
    /// Fills a fresh replay slot array sized endIndex - startIndex; for example 10 to 20 gives 10
    /// slots. When the cache reports no change, CheckIfNeedReloadDataPath returns null and the
    /// method returns early, keeping the previously loaded array.
    /// </summary>
    public async Task LoadLocalReplayDataPack(int startIndex, int endIndex, string containing = "", string NOTcontaining = "") {
        string path = ReplaySaveRoot + ReplaySaveFolderPath;
        Debug.Log("Start for path => " + path);

        if (!DirectoryExistsOverride(path)) {
            Debug.LogWarning("Folder doesn't exist => " + path);
            return;
        }

        IEnumerable<string> filePaths = CheckIfNeedReloadDataPath(path, endIndex, "*.shr");

        if (filePaths == null) return;

       // Slots are filled by DeserializeData in completion order, not in listing order.
       _asyncReplayDatasLoaded = null;
       _asyncReplayDatasLoaded = new ReplayData[endIndex - startIndex];
        

        await LoadDataPack(filePaths, startIndex, endIndex,false, containing, NOTcontaining);
        // filePaths is a lazy directory enumeration, so AddRange lists the folder again to rebuild
        // the cached path list.
        if (_replayDatasPathFound.ContainsKey(path)) _replayDatasPathFound[path].Clear();
        _replayDatasPathFound[path].AddRange(filePaths);

        Debug.Log("End for path => " + path);
    }


    /// <summary>
    /// Same flow as LoadLocalReplayDataPack, but for level files under SavePath, deserialized
    /// without unzipping.
    /// </summary>
    public async Task LoadLevelDataPack(int startIndex, int endIndex, string containing = "", string NOTcontaining = "") {
        var path = SavePath + LevelSaveFolderPath;
        Debug.Log("start for path => " + path);
        

        if (!DirectoryExistsOverride(path)) {
            Debug.LogWarning("Folder doesn't exist => " + path);
            return;
        }

        IEnumerable<string> filePaths = CheckIfNeedReloadDataPath(path, endIndex, "*.shl");

        if (filePaths == null) return;

        _asyncLevelDatasLoaded = null;
        _asyncLevelDatasLoaded = new LevelData[endIndex - startIndex];

        await LoadDataPack(filePaths, startIndex, endIndex, true, containing, NOTcontaining);
        if (_levelDatasPathFound.ContainsKey(path)) _levelDatasPathFound[path].Clear();
        _levelDatasPathFound[path].AddRange(filePaths);

        Debug.Log("End for path => " + path);
    }
    
    /// <summary>
    /// Reads the whole file into memory, then stores the object in the first empty slot after the
    /// last filled one in the shared array.
    /// </summary>
    private async Task DeserializeData(string path, bool isLevelData = true) {
        using Stream asyncStream = GetStreamOverride(path, FileMode.Open, FileAccess.Read);
        using var memStream = new MemoryStream();
        try {
            // The buffer size passed is the file's length, so the copy takes a single pass.
            Task copyTask = asyncStream.CopyToAsync(memStream, (int)asyncStream.Length);
        
            // wait for the task to finish
            await copyTask;
            copyTask.Dispose();
        
            // safe to now process the text in the memory stream
            memStream.Seek(0, SeekOrigin.Begin);
        }
        catch (Exception ex) {
            Debug.LogError(ex.Message);
        }
        
        // Both arrays hold reference types, so array covariance lets either one be handled as
        // object[].
        object[] targetArray = isLevelData ? 
            (object[])_asyncLevelDatasLoaded : 
            _asyncReplayDatasLoaded;

        try {
            // Scans from the end for the last filled slot and writes just after it. For example,
            // [A, B, null, null] stops at i = 1 and writes slot 2. When the last slot is already
            // filled, the file is dropped with a log. When no slot is filled, the scan reaches i =
            // 0 and writes slot 0.
            for (int i = targetArray.Length - 1; i >= 0; i--) {
                if (targetArray[i] != null) {
                    if (i == (targetArray.Length - 1)) {
                        Debug.Log("Max array length reached");
                    }
                    else {
                        if (isLevelData) {
                            targetArray[i + 1] = _binFormat.Deserialize(memStream) as LevelData;
                            return;
                        }

                        targetArray[i + 1] = UnZipStream<ReplayData>(memStream);
                        return;
                    }
                }

                if (i == 0) {
                    if (isLevelData) targetArray[i] = _binFormat.Deserialize(memStream) as LevelData;
                    else targetArray[i] = UnZipStream<ReplayData>(memStream);
                }
            }
        }
        catch (Exception ex) {
            UnityEngine.Debug.LogError(ex.Message);
        }
    }
    
    
    
    /// <summary>
    /// Empties both caches, so the next batch load lists its folder again whatever the write time.
    /// </summary>
    public void ClearDirectoryLastTimeAccess()
    {
        _directoryLastAccessTime.Clear();
        _loadedFilesIndex.Clear();
    }

    /// <summary>
    /// Returns null when the cache says the folder is unchanged and already covered. Otherwise it
    /// records the current write time and end index, creates the folder if needed, and returns a
    /// lazy list of matching files in the folder and all its subfolders.
    /// </summary>
    IEnumerable<string> CheckIfNeedReloadDataPath(string path, int endIndexToLoad, string extensionToSearch = "*.shl") {
        if (!GetLastLoadPathIsValid(path, endIndexToLoad)) {
            _loadedFilesIndex.Remove(path);
            _directoryLastAccessTime.Remove(path);

            _directoryLastAccessTime.Add(path, GetLastWriteTimeOverride(path));
            _loadedFilesIndex.Add(path, endIndexToLoad);

            if (!DirectoryExistsOverride(path)) {
                Debug.Log("Creating directory at path => " + path);
                CreateDirectoryOverride(path);
            }

            var levelPaths = DirectoryEnumerateOverride(path, extensionToSearch);
            return levelPaths;
        }
        
        return null;
    }
    
    /// <summary>
    /// Reports whether a new listing can be skipped: an entry must exist, the write time must be
    /// unchanged, and the request must not go past the recorded end index. For example, with 20
    /// recorded, a request for 10 is skipped and a request for 30 lists again.
    /// </summary>
    public bool GetLastLoadPathIsValid(string path, int endIndexToLoad)
    {
        if (_directoryLastAccessTime.ContainsKey(path) &&
            (_directoryLastAccessTime[path] == GetLastWriteTimeOverride(path)) && 
            endIndexToLoad <= _loadedFilesIndex[path]) 
        {
            Debug.LogWarning("Aborted LoadAllLevelData(); No changes detected");
            return true;
        }
        return false;
    }
    
    #region overridable functions to mock file system

    /// <summary>
    /// Thin static wrappers around System.IO; every path in this class that uses them goes through
    /// these single points.
    /// </summary>
    public static DateTime GetLastWriteTimeOverride(string path) => Directory.GetLastWriteTime(path);

    public static void CreateDirectoryOverride(string path) => Directory.CreateDirectory(path);

    public static IEnumerable<string> DirectoryEnumerateOverride(string path, string extensionToSearch = "*") => Directory.EnumerateFiles(path, extensionToSearch, SearchOption.AllDirectories);
    
    public static bool FileExistsOverride(string path) => File.Exists(path);
    public static bool DirectoryExistsOverride(string path) => Directory.Exists(path);
    public static void FileDeleteOverride(string path) => File.Delete(path);
    
    public static Stream GetStreamOverride(string path, FileMode mode, FileAccess access ) {
        return new FileStream(path, mode, access);
    }

    #endregion

    /// <summary>
    /// Null before any level batch load and after ClearLoadedData; slots that got no file stay
    /// null.
    /// </summary>
    public LevelData[] GetLoadedDatas() {
        return _asyncLevelDatasLoaded;
    }

    public ReplayData[] GetLoadedLocalReplays() {
        return _asyncReplayDatasLoaded;
    }
    
    /// <summary>
    /// Drops both loaded arrays and then forces a collection, so the released data is reclaimed
    /// right away.
    /// </summary>
    public void ClearLoadedData()
    {
        _asyncReplayDatasLoaded = null;
        _asyncLevelDatasLoaded = null;
        System.GC.Collect(); 
    }


    /// <summary>
    /// Takes the file name from the last backslash in PathFrom, keeping that backslash, and appends
    /// it to PathTo. For example, "C:\a\L1.shl" copied to "D:/b" becomes "D:/b\L1.shl". The content
    /// is deserialized and re-serialized as LevelData, not copied byte for byte.
    /// </summary>
    public void CopyDataAtPath(string PathFrom, string PathTo) {
        if (!FileExistsOverride(PathFrom)) {
            Debug.LogWarning("Folder doesn't exist => " + PathFrom);
            return;
        }

        if (!DirectoryExistsOverride(PathTo)) CreateDirectoryOverride(PathTo);

        using (Stream destinationStream = GetStreamOverride(PathTo + PathFrom.Substring(PathFrom.LastIndexOf("\\"), PathFrom.Length - PathFrom.LastIndexOf("\\")), FileMode.Create, FileAccess.Write))
        using (Stream sourceStream = GetStreamOverride(PathFrom, FileMode.Open, FileAccess.Read)) 
        {
            _binFormat.Serialize(destinationStream, 
                _binFormat.Deserialize(sourceStream) as LevelData);
        }

        Debug.Log("Copied " + PathFrom + " to => " + PathTo);
    }


    #region PlayerDataPack

    /// <summary>
    /// Writes the pack unzipped as customName + ".pdp" in PDP_SaveLocation under SavePath; in
    /// convention mode nothing is written.
    /// </summary>
    public void SavePDP(PlayerDataPack dataToSave, string customName) {
        if (MainManager.CONVENTION_MODE) {
            Debug.Log("Cancel pdp save <= convention mode");
            return;
        }

        if (dataToSave == null) {
            Debug.Log("PlayerPathDataPack is null, can't save it.");
            return;
        }
        
        if (!DirectoryExistsOverride(SavePath + PDP_SaveLocation))  CreateDirectoryOverride(SavePath + PDP_SaveLocation);

        using var saveStream = GetStreamOverride(SavePath + PDP_SaveLocation + customName + ".pdp", FileMode.Create, FileAccess.ReadWrite);
        _binFormat.Serialize(saveStream, dataToSave); // File written here
        saveStream.Close();

        Debug.Log("Saved PDP to => " + SavePath + PDP_SaveLocation + customName);
    }


    /// <summary>
    /// The local pack's file is named after the operating system user. An unreadable file returns
    /// the empty pack created before the try.
    /// </summary>
    public PlayerDataPack LoadLocalPDP() {
        string filePath = SavePath + PDP_SaveLocation + Environment.UserName + ".pdp";

        if (FileExistsOverride(filePath)) {
            using Stream fileStream = GetStreamOverride(filePath, FileMode.Open, FileAccess.Read);
            var data = new PlayerDataPack();
            try
            {
                data = (PlayerDataPack)_binFormat.Deserialize(fileStream);
            }
            catch (Exception readException)
            {
                Debug.LogWarning(readException.Message);
            }
            return data;
        }
        Debug.Log("No LoadLocalPDP found, creating an empty one.");
        return new PlayerDataPack();
    }

    /// <summary>
    /// SaveSessionPDP runs before the listing, so any file it writes is among those read. Only the
    /// top folder is listed, and at most maxFiles packs are read; a file that throws takes no slot.
    /// For example, maxFiles 10 with three files, one of them corrupt, returns an array of 2.
    /// </summary>
    public async Task<PlayerDataPack[]> LoadAllPDP(int maxFiles = 10) {
        PlayerDataPack.SaveSessionPDP();

        IEnumerable<string> paths       = Directory.EnumerateFiles(SavePath + PDP_SaveLocation, "*.pdp");
        PlayerDataPack[] foundPDPs      = new PlayerDataPack[maxFiles];
        int foundPDPIndex               = 0;

        foreach (string name in paths) {
            if (foundPDPIndex == maxFiles) break;
            using FileStream asyncStream = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 512, true);
            using var memStream = new MemoryStream();
            try {
                Task copyTask = asyncStream.CopyToAsync(memStream, (int)asyncStream.Length);

                // wait for the task to finish
                await copyTask;
                copyTask.Dispose();

                // safe to now process the text in the memory stream
                memStream.Seek(0, SeekOrigin.Begin);
                foundPDPs[foundPDPIndex] = _binFormat.Deserialize(memStream) as PlayerDataPack;
                foundPDPIndex++;
            }
            catch (Exception ex) {
                Debug.LogError(ex.Message);
            }
        }
        Array.Resize(ref foundPDPs, foundPDPIndex);
        return foundPDPs;
    }

    #endregion

    #region Debug purposes

    /// <summary>
    /// Deletes each listed level's saved file by its SerializedData name, skipping null entries,
    /// then removes the Failed subfolder with everything in it.
    /// </summary>
    public static void RemoveAllLevelData() {
        List<SO_Level> levelList = new List<SO_Level>();
        levelList.AddRange(GameManager.Instance.LevelPack.GetLevelList);
        for (int i = 0; i < levelList.Count; i++) {
            if (levelList[i] == null) {
                continue;
            }

            DeleteLevelData(levelList[i].SerializedData);
        }

        if (DirectoryExistsOverride(SavePath + LevelSaveFolderPath + "/Failed")) {
            Directory.Delete(SavePath + LevelSaveFolderPath + "/Failed", true);
        }

        Debug.Log("Removed all Leveldata from " + SavePath + LevelSaveFolderPath);
    }
    
    /// <summary>
    /// Deletes the whole replay folder and blanks every level's UploadURL, children included, in
    /// memory only; the replay menu panel is cleared when it exists.
    /// </summary>
    public static void RemoveAllReplays() {
        if (DirectoryExistsOverride(ReplaySaveRoot + ReplaySaveFolderPath)) {
            Directory.Delete(ReplaySaveRoot + ReplaySaveFolderPath, true);
        }

        Levelpack levelPack = GameManager.Instance.LevelPack;
        for (int i = 0; i < levelPack.GetLevelListWithChildren.Count; i++) {
            levelPack.GetLevelListWithChildren[i].SerializedData.UploadURL = "";
        }

        Debug.LogWarning("Replays uploadID have been removed locally, need to send info to server !");
        
        if (MenuPanel.GetMenuPanel("Replay Menu") != null) {
            MenuPanel.GetMenuPanel("Replay Menu").Clear();
        }
        
        Debug.Log("Cleared replays");
    }

    #endregion

    /// <summary>
    /// Deletes every file and subfolder directly under SavePath, not only the ones this class
    /// wrote.
    /// </summary>
    public static void NukeAllData() {
        DirectoryInfo di = new DirectoryInfo(SavePath);

        foreach (FileInfo file in di.GetFiles()) {
            file.Delete();
        }

        foreach (DirectoryInfo dir in di.GetDirectories()) {
            dir.Delete(true);
        }
        Debug.Log("Nuked everything !");
    }
    /// <summary>
    /// Zip up an entire directory using ionic.zip
    /// </summary>
    /// <param name="destinationPath">Where to write the archive too</param>
    /// <param name="archiveName">Name of the archive</param>
    /// <param name="filePathsToZip">List of files to zip</param>
    /// <param name="directoriesToZip">List of directories to include in archive</param>
    public void ZipPackFiles(string destinationPath, string archiveName, string[] filePathsToZip, string[] directoriesToZip) {
        // The ZipFile's name only labels the archive; the bytes go to this stream, which is closed
        // after the archive is saved and disposed.
        Stream destinationStream = GetStreamOverride(destinationPath + archiveName, FileMode.Create, FileAccess.ReadWrite);
        using ( ZipFile zip = new ZipFile(archiveName) )
        {
            // With ZipOption.AsNecessary, DotNetZip switches an entry name to the alternate UTF-8
            // encoding only when the default encoding cannot represent it.
            zip.AlternateEncoding            = Encoding.UTF8;
            zip.ProvisionalAlternateEncoding = Encoding.GetEncoding(System.Console.OutputEncoding.CodePage);
            zip.AlternateEncodingUsage       = ZipOption.AsNecessary;
            
            
            // Add the files that were given ! Can be left out
            if (filePathsToZip != null) {
                for (int i = 0; i < filePathsToZip.Length; i++) {
                    zip.AddFile(filePathsToZip[i]);
                }
            }

            // Add directories in the archive. Can be left out
            if (directoriesToZip != null) {
                for (int i = 0; i < directoriesToZip.Length; i++) {
                    zip.AddDirectory(directoriesToZip[i]);
                }
            }

            // Save can be also used to write the zip file to a stream
            zip.Save(destinationStream);
        }
        Debug.Log("Saved playtest package to => " + destinationPath + archiveName);
        destinationStream.Close();
    }

    /// <summary>
    /// Coroutine that zips the object in the same format as replay files and posts it as the
    /// multipart field "file". It ends after logging on a request error, and otherwise logs the
    /// response code.
    /// </summary>
    public IEnumerator UploadFileToGS(string uploadUrl, string fileName, object binaryObjectToUpload) {
        if (binaryObjectToUpload == null) {
            Debug.LogError("object to Upload is null. # File name is => " + fileName);
            yield break;
        }
        
        
        WWWForm wwwData = new WWWForm();
        byte[] data;
        using (MemoryStream ms = new MemoryStream()) {
            data = ZipObject(binaryObjectToUpload);
            
            wwwData.AddBinaryData("file", data, fileName, "application/octet-stream");
            
        }

        UnityWebRequest webRequest = UnityWebRequest.Post(uploadUrl, wwwData);
        yield return webRequest.SendWebRequest();

        yield return new WaitUntil(() => webRequest.isDone);

        if (webRequest.error != null) {
            Debug.LogError("Error uploading file");
            Debug.LogError(webRequest.error);
            yield break;
        }

        Debug.Log("Uploaded file with code => " + webRequest.responseCode);
    }

    /// <summary>
    /// Starts the download on this behaviour's coroutine runner, so the callback fires in a later
    /// frame.
    /// </summary>
    public void DownloadFileFromBC<T>(string fileURL, Action<T> callback) where T : class
    {
        StartCoroutine(DownloadFromBCCoroutine(fileURL, callback));
    }
    
    /// <summary>
    /// Expects an unzipped binary payload and deserializes it with the restricted formatter. Any
    /// exception, including a refused type or a wrong cast to T, is logged and the callback gets
    /// null.
    /// </summary>
    IEnumerator DownloadFromBCCoroutine<T>(string downloadURL, Action<T> callback) where T : class
    {
        //Download the data
        UnityWebRequest downloadFile = UnityWebRequest.Get(downloadURL);
        yield return downloadFile.SendWebRequest();
        try
        {
            using (MemoryStream memory = new MemoryStream(downloadFile.downloadHandler.data))
            {
                callback.Invoke((T)_downloadFormat.Deserialize(memory));
                yield break;
            }

        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            callback.Invoke(null);
        }
    }
    

    /// <summary>
    /// Blank URLs return null at once. The payload is expected zipped, and is unpacked and
    /// deserialized with the restricted formatter.
    /// </summary>
    IEnumerator DownloadFileFromGSCoroutine<T>(string downloadUrl, Action<T> callback) where T : class {
        if (string.IsNullOrWhiteSpace(downloadUrl))
        {
            callback?.Invoke(null);
            yield break; 
        }
        UnityWebRequest webRequest = UnityWebRequest.Get(downloadUrl);
        yield return webRequest.SendWebRequest();

        try {
            using (MemoryStream memory = new MemoryStream(webRequest.downloadHandler.data)) {
                var objectUnzipped = UnZipStream<T>(memory, _downloadFormat);
                
                callback.Invoke(objectUnzipped);
                yield break;
            }
        }
        catch (Exception e) {
            Debug.LogError(e);
            callback.Invoke(null);
        }
    }

    /// <summary>
    /// Serializes with the shared formatter and stores the bytes as one zip entry named by the
    /// object's ToString; UnZipStream later ignores that name.
    /// </summary>
    private static byte[] ZipObject(object objToZip) {
        var data = new byte[] { };
        using ( MemoryStream ms1 = new MemoryStream() ) {

            _binFormat.Serialize(ms1, objToZip);
                    
            using (MemoryStream ms = new MemoryStream()) {
                using (ZipFile zip = new ZipFile()) {
                    // In DotNetZip, -1 turns off parallel deflate, so compression runs on one
                    // thread.
                    zip.ParallelDeflateThreshold     = -1;
                    zip.AlternateEncoding            = Encoding.UTF8;
                    zip.ProvisionalAlternateEncoding = Encoding.GetEncoding(System.Console.OutputEncoding.CodePage);
                    zip.AlternateEncodingUsage       = ZipOption.AsNecessary;
                    
                    zip.AddEntry(objToZip.ToString(), ms1.ToArray());
                    zip.Save(ms);
                }

                data = ms.ToArray();
            }
        }
        return data;
    }
    

    /// <summary>
    /// Extracts every entry, one after another, into one memory stream, rewinds it and deserializes
    /// a single object; with one entry, as ZipObject writes, that is the whole payload. The
    /// formatter defaults to the shared one, and the download path passes the restricted one
    /// instead.
    /// </summary>
    private static T UnZipStream<T>(Stream zipStream, BinaryFormatter formatter = null) where T : class
    {
        // Reading Length needs a seekable stream; an empty stream returns null without opening the
        // archive.
        if (zipStream.Length == 0)
        {
            Debug.Log("ZipStream is empty, cancelling unzip");
            return null; 
        }
        
        try {
            using (MemoryStream ms = new MemoryStream()) {
                var zip = Ionic.Zip.ZipFile.Read(zipStream);
                zip.ParallelDeflateThreshold     = -1;
                foreach (var zipEntry in zip.Entries)
                {
                    zipEntry.Extract(ms);
                }

                ms.Position = 0;

                try
                {
                    return (formatter ?? _binFormat).Deserialize(ms) as T;
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.Message);
                    return null;
                }
            }
        }
        catch (Exception ex) {
            Debug.LogError("Error Unzipping file => " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// fullPath must use '/' separators, since the folder part is cut at the last '/'. Setting
    /// compress gives the zipped format, which must be read back with OpenFile and decompress set.
    /// </summary>
    public void SaveFileTo(string fullPath, object objToSave, bool compress = false) {
        if (!DirectoryExistsOverride(fullPath.Substring(0, fullPath.LastIndexOf("/")))) {
            CreateDirectoryOverride(fullPath.Substring(0, fullPath.LastIndexOf("/")));
        }

        using var saveStream = GetStreamOverride(fullPath, FileMode.Create, FileAccess.ReadWrite);
        if (compress) {
            var objToWrite = ZipObject(objToSave);
            saveStream.Write(objToWrite, 0, objToWrite.Length); // File written here
        }
        else _binFormat.Serialize(saveStream, objToSave); // File written here
    }

    // Specify decompress to true if the path you want to load is compressed.
    public T OpenFile<T>(string fullPath, bool decompress = false) where T : class {
        using (Stream fileStream = GetStreamOverride(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite)) {
            if (decompress) {
                var objectDecompressed = UnZipStream<T>(fileStream);
                return objectDecompressed;
            }

            try {
                var objectDecompressed = (T)_binFormat.Deserialize(fileStream);
                return objectDecompressed;
            }
            catch (Exception ex) {
                Debug.Log(ex.Message);
                return null;
            }
        }
    }
    
    /// <summary>
    /// Moves the save folder from Application.dataPath to SavePath: it copies everything and then
    /// deletes the source. This runs only when the two roots differ and the old folder exists.
    /// </summary>
    public static void TryCopyOldGameData() {
        if (SavePath != Application.dataPath && Directory.Exists(Application.dataPath + "/CyberHook")) {
            Debug.Log("Found old save directory => copying files");
            DirectoryCopy(Application.dataPath + "/CyberHook", SavePath + "/CyberHook", true);
            Directory.Delete(Application.dataPath + "/CyberHook", true);
            return;
        }
        Debug.Log("No old save directory found, ok");
    }

    /// <summary>
    /// Copies files without overwriting, so an existing destination file throws IOException.
    /// Subfolders are copied recursively when copySubDirs is set.
    /// </summary>
    static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs) {
        // Get the subdirectories for the specified directory.
        DirectoryInfo dir = new DirectoryInfo(sourceDirName);

        if (!dir.Exists) {
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        DirectoryInfo[] dirs = dir.GetDirectories();
        // If the destination directory doesn't exist, create it.
        if (!Directory.Exists(destDirName)) {
            Directory.CreateDirectory(destDirName);
        }

        // Get the files in the directory and copy them to the new location.
        FileInfo[] files = dir.GetFiles();
        foreach (FileInfo file in files) {
            string temppath = Path.Combine(destDirName, file.Name);
            file.CopyTo(temppath, false);
        }

        // If copying subdirectories, copy them and their contents to new location.
        if (copySubDirs) {
            foreach (DirectoryInfo subdir in dirs) {
                string temppath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, temppath, copySubDirs);
            }
        }
    }

    /// <summary>
    /// Drops the loaded level array and the level path cache, then forces a full collection and
    /// waits for pending finalizers.
    /// </summary>
    private void OnDestroy()
    {
        _asyncLevelDatasLoaded = null;
        _levelDatasPathFound.Clear();
        _levelDatasPathFound = null;
        
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
    }
}
