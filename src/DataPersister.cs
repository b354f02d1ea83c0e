using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class DataPersister
{
    private string _json;
    public PersistedData _data;
    public PersistedDataLog _log;

    private event Action<PersistedData> _onDataLoaded;

    private event Action _beforeDataLoaded;

    public bool _loadedData;

    public bool _blockFromSaving = false;

    public const int GAME_VERSION = 6;
    public const string STRING_VERSION = "1.28";

    public static DataPersister instance;

    public DataPersister()
    {
        instance = this;
    }

    public int _VersionNumberRequired
    {
        get
        {
            return _log.version;
        }
    }

    public int _VersionNumberOptional
    {
        get
        {
            return _log.versionOptional;
        }
    }

    public string _FirstName
    {
        get
        {
            if (!String.IsNullOrEmpty(_log.firstName))
            {
                return _log.firstName;
            }

            return null;
        }
    }

    public string _TangoUserId
    {
        get
        {
            if (_data != null)
            {
                return _data.tangoUserId;
            }

            return null;
        }
        set
        {
            _data.tangoUserId = value;
			
			PushNotificationsAndroid.SetGuid();
        }
    }

    public void AddOnDataLoadedCallback(Action<PersistedData> cb)
    {
        _onDataLoaded += cb;
        if (_loadedData)
        {
            cb.Invoke(_data);
        }
    }

    public void RemoveOnDataLoadedCallback(Action<PersistedData> cb)
    {
        _onDataLoaded -= cb;
    }

    public void AddBeforeDataLoadedCallback(Action cb)
    {
        _beforeDataLoaded += cb;
        if (_loadedData)
        {
            cb.Invoke();
        }
    }

    public void Start()
    {
        bool foundLogFile = false;

            foundLogFile = TryLoadingLogFile();



        if (foundLogFile)
        {
            PersistedDataLog.RunMigrations(_log);
            foundLogFile = TryLoadingDataFile(_log.fileId);

        }

        if (!foundLogFile)
        {
            _log = new PersistedDataLog();
            _log.numActions = 0;
            _log.fileId = 0;
            
            //try to load all recorded data saves and see which has the most amount of actions. get the highest
            ConsoleLog.instance.AddMessage("loading all possible data files to check for best one.");
            int mostActions = 0;
            PersistedData usableData = null;
            while (_log.numActions < 5)
            {
                foundLogFile = TryLoadingDataFile(_log.numActions);

                if (foundLogFile && _data.numActions > mostActions)
                {
                    usableData = _data;
                    mostActions = _data.numActions;
                }

                _log.numActions++;
            }

            if (usableData != null)
            {
                _data = usableData;
                ConsoleLog.instance.AddMessage("found a working data file with actions(" + mostActions + ")");
                foundLogFile = true;
            }
        }

        if (foundLogFile)
        {
            ConsoleLog.instance.AddMessage("complete success. loaded file id " + GetFilename(_log.fileId));
            ConsoleLog.instance.AddMessage("checking version required: " + _log.version + " vs " + GAME_VERSION);
            ConsoleLog.instance.AddMessage("checking version optional: " + _log.versionOptional + " vs " + GAME_VERSION);
        }
        else
        {
            SetupNewData();
        }
        
        OnDataLoaded();
    }

    public bool ReplaceDataWithDownloadedSave(string json, Action cb = null)
    {
        string previousJson = _json;
        bool loadedNewSave = false;
        
        if (json != null && json != "null" && json != String.Empty)
        {
            loadedNewSave = TryLoadingDataFile(-1, json);
        }
        
        if (!loadedNewSave)
        {
            ConsoleLog.instance.AddMessage("error loading downloaded save");
            bool loadedData = TryLoadingDataFile(-1, previousJson, false);
            
            if (!loadedData)
            {
                ConsoleLog.instance.AddMessage("error loading 'working' json too. creating new data");
                
                SetupNewData();
                _data.numSessions -= 1;
                loadedNewSave = true;
            }
            else
            {
                ConsoleLog.instance.AddMessage("################ reverted to 'working' json #####################");
                
                loadedNewSave = true;
            }
        }
        else
        {
            ConsoleLog.instance.AddMessage("loaded ##remote## save successfully");
        }
        
        _data.numSessions += 1;
        
        OnDataLoaded();
        
        if (cb != null)
        {
            cb.Invoke();
        }
        
        return loadedNewSave;
    }
    
    private bool TryLoadingLogFile()
    {
        bool success = false;
        string name = GetLogFilename();
        
        
        if (File.Exists(name))
        {
            StreamReader sr = new StreamReader(name);
            string jsonData = sr.ReadToEnd();
            sr.Close();
            
            if (jsonData.Length > 0)
            {
                try
                {
                    _log = JsonFx.Json.JsonReader.Deserialize<PersistedDataLog>(jsonData);
                }
                catch (Exception e)
                {
                    success = false;
                    
                    ConsoleLog.instance.AddMessage(e.ToString());
                    ConsoleLog.instance.AddMessage(jsonData);
                    ConsoleLog.instance.AddMessageError("failed parsing log file json: JsonFx exception");
                }
                
                if (_log != null)
                {
                    success = true;
                    
                    ConsoleLog.instance.AddMessage("loaded log file successfully");
                }
                else
                {
                    success = false;
                    
                    ConsoleLog.instance.AddMessage(jsonData);
                    ConsoleLog.instance.AddMessageError("failed parsing log file json: _log is null");
                }
            }
            else
            {
                success = false;
                
                ConsoleLog.instance.AddMessage("read data from log file but it was empty");
            }
        }
        else
        {
            success = false;
            ConsoleLog.instance.AddMessage("no saved log file data");
        }
        
        return success;
    }
    
    private bool TryLoadingDataFile(int fileId, string json = null, bool runChecksum = true)
    {
        bool success = true;
        
        if (json != null && json != "null" && json != String.Empty)
        {
            _json = json;
        } else
        {
            string name = GetFilename(fileId);
            
            if (File.Exists(name))
            {
                StreamReader sr = new StreamReader(name);
                _json = sr.ReadToEnd();
                sr.Close();
            }
            else
            {
                success = false;
                
                ConsoleLog.instance.AddMessage("no saved data.");
            }
        }
        
        if (success && _json.Length > 0)
        {
            
            try
            {
                // hack because we added fields and they are not compatible with our json lib
                if (_log.version == 4)
                {
                    ConsoleLog.instance.AddMessage("upgrading data from version " + _log.version + " to " + DataPersister.GAME_VERSION, true);
                    PersistedData_2012_10_03 pd = JsonFx.Json.JsonReader.Deserialize<PersistedData_2012_10_03>(_json);
                    _data = new PersistedData();
                    pd.CopyToLatestPersistedData(_data);
                    ConsoleLog.instance.AddMessage("successful upgrade.", true);
                    // we must turn off the data verification when we change anything
                    // the hash will not be correct. after the upgrade, you can turn it back on
                    // to prevent backward combatibility. currently not possible
                    runChecksum = false;
                    success = true;
                }
                else if (_log.version == 5)
                {
                    ConsoleLog.instance.AddMessage("upgrading data from version " + _log.version + " to " + DataPersister.GAME_VERSION, true);
                    _data = JsonFx.Json.JsonReader.Deserialize<PersistedData>(_json);
                    ConsoleLog.instance.AddMessage("successful upgrade.", true);
                    // we must turn off the data verification when we change anything
                    // the hash will not be correct. after the upgrade, you can turn it back on
                    // to prevent backward combatibility. currently not possible
                    runChecksum = false;
                    success = true;
                }
                else
                {
                    _data = JsonFx.Json.JsonReader.Deserialize<PersistedData>(_json);
                }
            }
            catch(Exception e)
            {
                success = false;
                _data = null;
                
                ConsoleLog.instance.AddMessage(e.ToString());
                ConsoleLog.instance.AddMessage(_json);
                ConsoleLog.instance.AddMessage("failed parsing json: JsonFx exception");
            }
            
            if (_data != null)
            {
                success = true;
                
                ConsoleLog.instance.AddMessage("loaded data successfully");
            }
            else
            {
                success = false;
                
                ConsoleLog.instance.AddMessage(_json);
                ConsoleLog.instance.AddMessage("failed parsing json: _data is null");
            }
        }
        else
        {
            success = false;
            
            ConsoleLog.instance.AddMessage("read data from data file but it was empty");
        }
        
        if (success && runChecksum && !_data.ValidateMessage())
        {
            success = false;
        }
        
        if (success)
        {
            if (_data.guid == null || _data.guid == String.Empty)
            {
                ConsoleLog.instance.AddMessage("loaded save succesfully but the guid was null so not going to use it.");
                success = false;
            }
        }
        
        return success;
    }

    public void OnDataLoaded()
    {
        _log.version = GAME_VERSION;
        _log.versionOptional = GAME_VERSION;

        if (_beforeDataLoaded != null)
        {
            _beforeDataLoaded.Invoke();
        }

        if (_onDataLoaded != null)
        {
            _onDataLoaded.Invoke(_data);
        }

        ConsoleLog.instance.AddMessage("_onDataLoaded done");

        _loadedData = true;
        
        if (!_log.uploadedUserData)
        {
            CDServer.instance.UploadUserTrackingData();
        }
    }

    public void SetPlatform()
    {
#if UNITY_ANDROID
        _data.platform = (int)PlatformType.Android;
#elif UNITY_IPHONE
		_data.platform = (int)PlatformType.iOS;
#endif
    }

    public void SetupNewData()
    {
        ConsoleLog.instance.AddMessage("SetupNewData");

        _log = new PersistedDataLog();

        _data = new PersistedData();
        _data.guid = System.Convert.ToBase64String(System.Guid.NewGuid().ToByteArray());
        _data.deviceId = HelperMethods.DeviceId;
        _data.connectedToTango = false;
        _log.version = GAME_VERSION;
        _log.versionOptional = GAME_VERSION;

        SetPlatform();

        _data.startedDate = DateTime.UtcNow;
        _data.numSessions = 1;

        _data.music = true;
        _data.sounds = true;

        _data.DeleteGame(CDGameScene.GameMode.Normal);
        _data.DeleteGame(CDGameScene.GameMode.Challenge);

        _data.prizeData = null;

        _data.upgradeData = null;

        _data.tutorialPopupData = null;
        _data.lastSaveFileUpdate = DateTime.UtcNow;

        _data.timeForBeginCoinRefillOffline = DateTime.UtcNow;

        _data.challengeTauntTimestamp = new Dictionary<string, string>();
        _data.challengeRewardClaimed = new Dictionary<string, int>();
    }

    private string GetFilename(int id)
    {
        return String.Format("{0}/Save_{1}.exe", Application.persistentDataPath, id);
    }

    private string GetLogFilename()
    {
        return String.Format("{0}/Save_Log.exe", Application.persistentDataPath);
    }

    public void WriteData(bool forceUploadSave = false, bool writeData = true) //writes log and versioned save file. only save games updates actions.
    {
        if (!_loadedData)
        {
            return;
        }

        int fileId = _data.numActions % 5;

        StreamWriter sw = null;

        _log.fileId = fileId;
        _log.numActions = _data.numActions;

        try
        {
            sw = File.CreateText(GetLogFilename());

            if (sw == null)
            {
                ConsoleLog.instance.AddMessageError("WriteData() opening file for writing failed: " + GetLogFilename());
            }

            ConsoleLog.instance.AddMessage(GetLogFilename() + "==========");
            sw.Write(JsonFx.Json.JsonWriter.Serialize(_log));

            sw.Close();
        }
        catch (System.IO.IOException e)
        {
            if (e.ToString().Contains("Disk full"))
            {
                CDServer.instance.UploadUserError("saving_data", "device out of storage space", 0);
            }
            else
            {
                ConsoleLog.instance.AddMessage(e.ToString());
                CDServer.instance.UploadLogDump(ConsoleLog.instance.GetLogDump(), true);
                CDServer.instance.UploadUserError("saving_data", e.ToString().Substring(0, 200), 0);
            }
        }


        if (writeData)
        {
            _data.numActions++;

            if (_data.numActions % 5 == 0)
            {
                ConsoleLog.instance.AddMessage("Unloading Unused assets");
                Resources.UnloadUnusedAssets();
            }

            _data.gameVersion = GAME_VERSION;
            _data.SetHash();

            ConsoleLog.instance.AddMessage("Creating JsonData");
            CreateJsonData();
            string name = GetFilename(fileId);
            ConsoleLog.instance.AddMessage(name + "==========");


            try
            {
                sw = File.CreateText(name);

                if (sw == null)
                {
                    ConsoleLog.instance.AddMessageError("WriteData() opening file for writing failed: " + name);
                }

                sw.Write(_json);

                sw.Close();
            }
            catch (System.IO.IOException e)
            {
                if (e.ToString().Contains("Disk full"))
                {
                    CDServer.instance.UploadUserError("saving_data", "device out of storage space", 0);
                }
                else
                {
                    ConsoleLog.instance.AddMessage(e.ToString());
                    CDServer.instance.UploadLogDump(ConsoleLog.instance.GetLogDump(), true);
                    CDServer.instance.UploadUserError("saving_data", e.ToString().Substring(0, 200), 0);
                }
            }
        }
    }

    public void DeleteAllLocalData()
    {
        string logName = GetLogFilename();

        File.Delete(logName);

        for (int i = 0; i < 5; i++)
        {
            logName = GetFilename(i);
            File.Delete(logName);
        }
    }

    public void SaveData(bool forceUploadSave = false, bool saveGame = true)
    {
        if (!_loadedData || _blockFromSaving)
        {
            return;
        }

        if (saveGame)
        {
            _data.SaveGame();
        }

        WriteData(forceUploadSave);
    }

    public void CreateJsonData()
    {
        try
        {
            _json = JsonFx.Json.JsonWriter.Serialize(_data);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    public double DaysSinceStartedPlaying
    {
        get
        {

            return DateTime.UtcNow.Subtract(_data.startedDate).TotalDays;
        }
    }
}
