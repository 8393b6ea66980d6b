/*
 * Groups the values of a login result: document payloads as strings, the server time as a string,
 * daily and leaderboard reward counters, maintenance settings, reset flags and an optional info
 * popup. It only stores values through plain properties; nothing here parses the strings or
 * applies the flags.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Framework.IO.DocumentService;

[Serializable]
public class LoginResult
{
    /// <summary>
    /// Each Doc field holds one document as a string, but only some are set to string.Empty by the
    /// constructor, so DocZooStats, the three leaderboard reward documents, DocPlayerOptions,
    /// DocLeaderboards, DocIAP, DocAnimal and DocZooMailOffice start as null.
    /// </summary>
    private string _docArchetypes;
    private string _docZooDB;
    private string _docGameUser;
    private string _docZooBoard;
    private string _docMissionManager;
    private string _docZooStats;
	private string _docDailyRewards;
	private string _docExpLeaderboardRewards;
    private string _docAnimalsReleasedLeaderboardRewards;
    private string _docCoinsGeneratedLeaderboardRewards;
    private string _docPlayerOptions;
    private string _docLeaderboards;
    private string _docIAP;
	private string _docAnimal;
    private string _docZooMailOffice;

    /// <summary>
    /// Kept as a string and null until set, since the constructor gives it no value.
    /// </summary>
    private string _dateTimeServer;

	/// <summary>
	/// The day and month counters start at -1 in the constructor, while _leaderboardRewardsPending
	/// starts at 0.
	/// </summary>
	private int _dailyRewardDayRewarded;
	private int _dailyRewardMonthRewarded;
    private int _leaderboardRewardsPending;

    /// <summary>
    /// Defaults to false, like the other bool flags, since the constructor leaves it unset.
    /// </summary>
    private bool _resetDailyMissions;

    private bool _maintenanceIcon;
    /// <summary>
    /// Both are plain ints with no unit or range enforced here, and both default to 0.
    /// </summary>
    private int _maintenanceStart;
    private int _maintenanceEnd;
    private bool _resetRoads;

    private bool _showInfoPopup;
    /// <summary>
    /// Both maps are keyed and valued by strings and are created empty by the constructor, so
    /// reading them gives a non-null map unless a setter assigns null.
    /// </summary>
    private Dictionary<string, string> _serverInfoPopupTitle;
    private Dictionary<string, string> _serverInfoPopupText;

    /// <summary>
    /// Fields not assigned here keep the C# default of null, false or 0.
    /// </summary>
    public LoginResult()
    {
        _docArchetypes = string.Empty;
        _docZooDB = string.Empty;
        _docGameUser = string.Empty;
        _docZooBoard = string.Empty;
        _docMissionManager = string.Empty;
        _docDailyRewards = string.Empty;
        _dailyRewardDayRewarded = -1;
        _dailyRewardMonthRewarded = -1;
        _leaderboardRewardsPending = 0;
        _serverInfoPopupTitle = new Dictionary<string, string>();
        _serverInfoPopupText = new Dictionary<string, string>();
    }

    /// <summary>
    /// The properties read and write their fields directly, with no checks, so a setter may store
    /// null.
    /// </summary>
    public string DocArchetypes { get { return _docArchetypes; } set { _docArchetypes = value; } }
    public string DocZooDB { get { return _docZooDB; } set { _docZooDB = value; } }
    public string DocGameUser { get { return _docGameUser; } set { _docGameUser = value; } }
    public string DocZooBoard { get { return _docZooBoard; } set { _docZooBoard = value; } }
    public string DocMissionManager { get { return _docMissionManager; } set { _docMissionManager = value; } }
    public string DocZooStats { get { return _docZooStats; } set { _docZooStats = value; } }
	public string DocDailyRewards { get { return _docDailyRewards; } set { _docDailyRewards = value; } }
	public string DocExpLeaderboardRewards { get { return _docExpLeaderboardRewards; } set { _docExpLeaderboardRewards = value; } }
    public string DocAnimalsReleasedLeaderboardRewards { get { return _docAnimalsReleasedLeaderboardRewards; } set { _docAnimalsReleasedLeaderboardRewards = value; } }
    public string DocCoinsGeneratedLeaderboardRewards { get { return _docCoinsGeneratedLeaderboardRewards; } set { _docCoinsGeneratedLeaderboardRewards = value; } }
    public string DocPlayerOptions { get { return _docPlayerOptions; } set { _docPlayerOptions = value; } }
    public string DocLeaderboards { get { return _docLeaderboards; } set { _docLeaderboards = value; } }
    public string DocIAP { get { return _docIAP; } set { _docIAP = value; } }
    public string DocAnimal { get { return _docAnimal; } set { _docAnimal = value; } }
    public string DocZooMailOffice { get { return _docZooMailOffice; } set { _docZooMailOffice = value; } }

    public string DateTimeServer { get{ return _dateTimeServer; } set{ _dateTimeServer = value; } }

    public bool ResetDailyMissions { get { return _resetDailyMissions; } set { _resetDailyMissions = value; } }

    public bool MaintenanceIcon { get { return _maintenanceIcon; } set { _maintenanceIcon = value; } }
    public int MaintenanceStart { get { return _maintenanceStart; } set { _maintenanceStart = value; } }
    public int MaintenanceEnd { get { return _maintenanceEnd; } set { _maintenanceEnd = value; } }

	public int DailyRewardDayRewarded { get { return _dailyRewardDayRewarded; } set { _dailyRewardDayRewarded = value; } }
	public int DailyRewardMonthRewarded { get { return _dailyRewardMonthRewarded; } set { _dailyRewardMonthRewarded = value; } }
    public int LeaderboardRewardsPending { get { return _leaderboardRewardsPending; } set { _leaderboardRewardsPending = value; } }

    public bool ResetRoads { get { return _resetRoads; } set { _resetRoads = value; } }

    public bool ShowInfoPopup { get { return _showInfoPopup; } set { _showInfoPopup = value; } }
    public Dictionary<string, string> ServerInfoPopupTitle { get { return _serverInfoPopupTitle; } set { _serverInfoPopupTitle = value; } }
    public Dictionary<string, string> ServerInfoPopupText { get { return _serverInfoPopupText; } set { _serverInfoPopupText = value; } }
}
