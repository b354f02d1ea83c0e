/*
 * Small record kept in its own log file. It tells DataPersister which of the five slot files was
 * written last (fileId) and at what numActions. Its version field chooses the upgrade path in
 * TryLoadingDataFile, and OnDataLoaded stamps it with GAME_VERSION.
 */
using System;
using System.Collections.Generic;

public class PersistedDataLog
{
    public int numActions;
    public int fileId;
    public int version;
    public int versionOptional;
    public int nextOptionalVersionForDialog;
    public int lastNotificationMessageType;
    public string firstName;
    public bool uploadedUserData;
    public List<string> lastPromoIdL;
    public List<DateTime> lastPromoSeenTimeL;
    public List<int> lastPromoSeenTimesL;
    public HashSet<string> purchasedPromos;


    public PersistedDataLog()
    {
    }

    public static void RunMigrations(PersistedDataLog log)
    {
        
    }
}
