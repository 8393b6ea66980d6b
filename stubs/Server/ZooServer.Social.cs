// Stand-in for the game's server: the social commands (visits, friends and leaderboards, social
// accounts), the saved zoos and the administration of the user store.
using System;
using System.Collections.Generic;
using Game;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Network;

public partial class ZooServer
{
    private const int ListSize = 50;

    private readonly Dictionary<Guid, ZooUser> _savedZoos = new Dictionary<Guid, ZooUser>();

    #region Visits
    protected override int DoCommandGetForeignerBoard(string strUserGuid, string strForeignerGuid, out string strBoard)
    {
        strBoard = null;
        ZooUser user = Find(strUserGuid);
        ZooUser foreigner = Find(strForeignerGuid);
        if (user == null || foreigner == null || foreigner == user)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        // Each zoo once a day, up to the day's visit limit.
        VisitInfo visits = Visits(user);
        if (visits.IsUserVisited(foreigner.User.UserGuid))
        {
            return Fail(NetworkConstantsZoo.k_Result_ZooAlreadyVisited);
        }
        if (visits.UsersVisitedCount >= (int)_content.Zoo.GlobalParams[GameConstants.StrVisitLimitPerDay])
        {
            return Fail(NetworkConstantsZoo.k_Result_MaxVisitsReached);
        }
        user.Visiting = foreigner.User.UserGuid;
        user.VisitPhotos = 0;
        strBoard = Write(foreigner.Board);
        return Ok;
    }

    protected override int DoCommandEndVisit(string strUserGuid, out VisitInfo visitInfo, out ZooStats statsChanged)
    {
        visitInfo = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        if (user == null || user.Visiting == Guid.Empty)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        visitInfo = Visits(user);
        visitInfo.UsersVisited.Add(user.Visiting);
        visitInfo.LastZooVisitDate = DateTime.UtcNow;
        user.Visiting = Guid.Empty;
        return Ok;
    }

    /// <summary>
    /// The user's visits of today; a new day starts an empty list.
    /// </summary>
    private static VisitInfo Visits(ZooUser user)
    {
        VisitInfo visits = user.User.VisitInformation ?? new VisitInfo();
        if (visits.UsersVisited == null || visits.LastZooVisitDate.Date < DateTime.UtcNow.Date)
        {
            visits.UsersVisited = new List<Guid>();
            visits.LastZooVisitDate = DateTime.UtcNow;
        }
        user.User.VisitInformation = visits;
        return visits;
    }

    /// <summary>
    /// A visitor's photo of a friend's full habitat pays coins by the visitor's level, a few per
    /// visit.
    /// </summary>
    private int VisitReward(ZooUser user, Guid foreignerGuid, string strHabitatGuid, Currency reward)
    {
        ZooUser foreigner = Find(foreignerGuid.ToString());
        if (foreigner == null || user.Visiting != foreignerGuid || Instance<HabitatInstance>(foreigner, strHabitatGuid) == null)
        {
            return Fail(foreigner == null ? NetworkConstantsZoo.k_Result_DataNotPresent : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        if (user.VisitPhotos >= (int)Param(GameConstants.StrPhotosPerVisit))
        {
            return Fail(NetworkConstantsZoo.k_Result_MaxVisitsReached);
        }
        user.VisitPhotos++;
        int min = (int)Param(GameConstants.StrZooVisitCoinsMinReward);
        int max = (int)Param(GameConstants.StrZooVisitCoinsMaxReward);
        reward.Coins = (max - min) / Math.Max(1, (int)Param(GameConstants.StrMaxLevel)) * user.User.Level + min;
        return Ok;
    }
    #endregion

    #region Friends and leaderboards
    protected override int DoCommandGetSocialGeneral(string strUserGuid, out FriendsInformationResponse response)
    {
        response = new FriendsInformationResponse();
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        List<ZooUser> ranked = Ranked(LeaderboardRewards.LeaderboardType.Exp, _users.Values);
        response.Ranking = ranked.IndexOf(user) + 1;
        ranked.Remove(user);
        response.FriendsInformation = ranked.GetRange(0, Math.Min(ListSize, ranked.Count)).ConvertAll(Info);
        return Ok;
    }

    protected override int DoCommandGetSocialFriends(string strUserGuid, FriendsInformationRequest request, out FriendsInformationResponse response)
    {
        response = new FriendsInformationResponse();
        ZooUser user = Find(strUserGuid);
        if (user == null || request == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        response.FriendsInformation = Ranked(LeaderboardRewards.LeaderboardType.Exp, Friends(user, request)).ConvertAll(Info);
        return Ok;
    }

    protected override int DoCommandGetLeaderboardGeneral(string strUserGuid, LeaderboardRewards.LeaderboardType typeLeaderboard, out FriendsInformationResponse response, out bool hasRewardsUnclaimed, out int nextFinishLeaderboards)
    {
        response = new FriendsInformationResponse();
        hasRewardsUnclaimed = false;
        nextFinishLeaderboards = 0;
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        List<ZooUser> ranked = Ranked(typeLeaderboard, _users.Values);
        response.Ranking = ranked.IndexOf(user) + 1;
        response.FriendsInformation = ranked.GetRange(0, Math.Min(ListSize, ranked.Count)).ConvertAll(Info);
        hasRewardsUnclaimed = user.User.LeaderboardRewardsPending;
        // A period ends each Monday at midnight (UTC); this is the time left, in seconds.
        DateTime now = DateTime.UtcNow;
        int days = ((int)DayOfWeek.Monday - (int)now.DayOfWeek + 7) % 7;
        nextFinishLeaderboards = (int)(now.Date.AddDays(days == 0 ? 7 : days) - now).TotalSeconds;
        return Ok;
    }

    protected override int DoCommandGetLeaderboardFriends(string strUserGuid, FriendsInformationRequest request, out FriendsInformationResponse response)
    {
        response = new FriendsInformationResponse();
        ZooUser user = Find(strUserGuid);
        if (user == null || request == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        List<ZooUser> players = Friends(user, request);
        players.Add(user);
        List<ZooUser> ranked = Ranked(LeaderboardRewards.LeaderboardType.Exp, players);
        response.Ranking = ranked.IndexOf(user) + 1;
        response.FriendsInformation = ranked.ConvertAll(Info);
        return Ok;
    }

    /// <summary>
    /// The other players whose Facebook, Google Play or Game Center id the request lists.
    /// </summary>
    private List<ZooUser> Friends(ZooUser user, FriendsInformationRequest request)
    {
        List<ZooUser> friends = new List<ZooUser>();
        foreach (ZooUser other in _users.Values)
        {
            if (other != user && (Listed(request.FacebookIDs, other.User.FacebookID) || Listed(request.GooglePlayIDs, other.User.GooglePlusID) || Listed(request.GameCenterIDs, other.User.GameCenterID)))
            {
                friends.Add(other);
            }
        }
        return friends;
    }

    private static bool Listed(List<string> ids, string id)
    {
        return ids != null && !string.IsNullOrEmpty(id) && ids.Contains(id);
    }

    /// <summary>
    /// Players by their score on the board, best first.
    /// </summary>
    private static List<ZooUser> Ranked(LeaderboardRewards.LeaderboardType type, IEnumerable<ZooUser> players)
    {
        List<ZooUser> ranked = new List<ZooUser>(players);
        ranked.Sort((a, b) => Score(b, type).CompareTo(Score(a, type)));
        return ranked;
    }

    private static float Score(ZooUser user, LeaderboardRewards.LeaderboardType type)
    {
        return type == LeaderboardRewards.LeaderboardType.Exp ? user.User.XP
             : type == LeaderboardRewards.LeaderboardType.CoinsEarned ? user.User.CoinsGenerated
             : user.User.AnimalsReleased;
    }

    private static UserInfo Info(ZooUser user)
    {
        GameUser u = user.User;
        return new UserInfo(u.UserGuid, u.FacebookID, u.GooglePlusID, u.GameCenterID, u.UserName, u.Level, string.Empty, u.Currency, u.AnimalsReleased, u.CoinsGenerated);
    }
    #endregion

    #region Social accounts
    protected override int DoCommandSocialSetInfo(string strUserGuid, string strDeviceID, SocialSetInfoRequest request, out SocialSetInfoResponse response)
    {
        response = new SocialSetInfoResponse();
        ZooUser user = Find(strUserGuid);
        if (user == null || request == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        ZooUser linked = null;
        foreach (ZooUser other in _users.Values)
        {
            linked = other != user && !string.IsNullOrEmpty(request.Value) && other.User.FacebookID == request.Value ? other : linked;
        }
        switch (request.Type)
        {
            case SocialSetInfoRequest.RequestType.ZooName:
                if (string.IsNullOrEmpty(request.Name))
                {
                    return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
                }
                user.Board.ZooName = request.Name;
                user.User.UserName = request.Name;
                break;
            case SocialSetInfoRequest.RequestType.FacebookID:
                // An account already linked to another zoo is offered to the player to restore.
                if (linked != null)
                {
                    response.AlreadyExistingProgress = linked.User;
                    return Fail(NetworkConstantsZoo.k_Result_SocialAccountAlreadyExists);
                }
                user.User.FacebookID = request.Value ?? string.Empty;
                break;
            case SocialSetInfoRequest.RequestType.FacebookID_Override:
                if (linked != null)
                {
                    linked.User.FacebookID = string.Empty;
                }
                user.User.FacebookID = request.Value ?? string.Empty;
                break;
            case SocialSetInfoRequest.RequestType.FacebookID_Revert:
                // The device goes over to the zoo the account is linked to.
                if (linked == null)
                {
                    return Fail(NetworkConstantsZoo.k_Result_SocialAccountDoesNotExist);
                }
                linked.User.DeviceID = strDeviceID ?? string.Empty;
                response.AlreadyExistingProgress = linked.User;
                break;
            default:
                return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        response.IsOK = true;
        return Ok;
    }
    #endregion

    #region Saved zoos
    protected override int DoCommandSaveZoo(string strUserGuid, string strNewUserName, out string strSavedUserGuid)
    {
        strSavedUserGuid = string.Empty;
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        ZooUser saved = Copy(user, strNewUserName);
        _savedZoos.Add(saved.User.UserGuid, saved);
        user.SavedZoos.Add(saved.User.UserGuid, strNewUserName);
        strSavedUserGuid = saved.User.UserGuid.ToString();
        return Ok;
    }

    /// <summary>
    /// Loading duplicates the saved zoo into a new player, which the client then logs in as.
    /// </summary>
    protected override int DoCommandLoadZoo(string strUserGuid, string strLoadZooUserGuid, out string strLoadedUserGuid)
    {
        strLoadedUserGuid = string.Empty;
        ZooUser user = Find(strUserGuid);
        Guid savedGuid;
        ZooUser saved;
        if (user == null || !Guid.TryParse(strLoadZooUserGuid, out savedGuid) || !user.SavedZoos.ContainsKey(savedGuid) || !_savedZoos.TryGetValue(savedGuid, out saved))
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        ZooUser loaded = Copy(saved, null);
        loaded.SavedZoos = new Dictionary<Guid, string>(user.SavedZoos);
        _users.Add(loaded.User.UserGuid, loaded);
        strLoadedUserGuid = loaded.User.UserGuid.ToString();
        return Ok;
    }

    protected override int DoCommandDeleteZoo(string strUserGuid, string strDeleteZooUserGuid)
    {
        ZooUser user = Find(strUserGuid);
        Guid savedGuid;
        if (user == null || !Guid.TryParse(strDeleteZooUserGuid, out savedGuid) || !user.SavedZoos.Remove(savedGuid))
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        _savedZoos.Remove(savedGuid);
        return Ok;
    }

    protected override int DoCommandGetSavedZoos(string strUserGuid, out SavedZooData savedZoos)
    {
        ZooUser user = Find(strUserGuid);
        savedZoos = new SavedZooData { Zoos = user == null ? new Dictionary<Guid, string>() : user.SavedZoos };
        return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : Ok);
    }

    /// <summary>
    /// A copy of the player's documents under a new guid (and the given name, if any).
    /// </summary>
    private static ZooUser Copy(ZooUser source, string name)
    {
        ZooUser copy = new ZooUser { User = Clone(source.User), Board = Clone(source.Board), Missions = Clone(source.Missions), Stats = Clone(source.Stats), Options = Clone(source.Options) };
        copy.User.UserGuid = Guid.NewGuid();
        copy.User.UserName = name ?? copy.User.UserName;
        copy.Adn = Clone(source.Adn);
        return copy;
    }
    #endregion

    #region Administration
    protected override int DoCommandGetLevelsCount(DateTime lastLogin, out Dictionary<int, int> levelsCount)
    {
        levelsCount = new Dictionary<int, int>();
        foreach (ZooUser user in _users.Values)
        {
            if (user.User.LastLoginDate >= lastLogin)
            {
                int count;
                levelsCount.TryGetValue(user.User.Level, out count);
                levelsCount[user.User.Level] = count + 1;
            }
        }
        return Ok;
    }

    protected override int DoCommandRemoveUsersByDate(DateTime limitDate, int level)
    {
        foreach (ZooUser user in new List<ZooUser>(_users.Values))
        {
            if (user.User.LastLoginDate < limitDate && user.User.Level <= level)
            {
                _users.Remove(user.User.UserGuid);
            }
        }
        return Ok;
    }

    protected override int DoCommandRemoveUsersByList(List<string> users)
    {
        if (users == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        foreach (string strGuid in users)
        {
            ZooUser user = Find(strGuid);
            if (user != null)
            {
                _users.Remove(user.User.UserGuid);
            }
        }
        return Ok;
    }
    #endregion
}
