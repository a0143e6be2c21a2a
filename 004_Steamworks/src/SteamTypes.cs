using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Steamworks
{
    /// <summary>
    /// The enums below mirror the Steam API's enums with its names and numbers, since the native
    /// side passes the numbers. EResult holds only the results the wrapper's users meet.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultFileNotFound = 9,
    }

    public enum EWorkshopVote
    {
        k_EWorkshopVoteUnvoted = 0,
        k_EWorkshopVoteFor = 1,
        k_EWorkshopVoteAgainst = 2,
        k_EWorkshopVoteLater = 3,
    }

    public enum ESteamControllerPad
    {
        k_ESteamControllerPad_Left = 0,
        k_ESteamControllerPad_Right = 1,
    }

    /// <summary>
    /// Steam's ERemoteStoragePublishedFileVisibility.
    /// </summary>
    public enum EFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPublic = 0,
        k_ERemoteStoragePublishedFileVisibilityFriendsOnly = 1,
        k_ERemoteStoragePublishedFileVisibilityPrivate = 2,
    }

    /// <summary>
    /// Steam's EWorkshopFileType.
    /// </summary>
    public enum EFileType
    {
        k_EWorkshopFileTypeCommunity = 0,
        k_EWorkshopFileTypeMicrotransaction = 1,
        k_EWorkshopFileTypeCollection = 2,
        k_EWorkshopFileTypeArt = 3,
        k_EWorkshopFileTypeVideo = 4,
        k_EWorkshopFileTypeScreenshot = 5,
        k_EWorkshopFileTypeGame = 6,
        k_EWorkshopFileTypeSoftware = 7,
        k_EWorkshopFileTypeConcept = 8,
        k_EWorkshopFileTypeWebGuide = 9,
        k_EWorkshopFileTypeIntegratedGuide = 10,
        k_EWorkshopFileTypeMerch = 11,
        k_EWorkshopFileTypeControllerBinding = 12,
        k_EWorkshopFileTypeSteamworksAccessInvite = 13,
        k_EWorkshopFileTypeSteamVideo = 14,
        k_EWorkshopFileTypeGameManagedItem = 15,
    }

    public enum EWorkshopFileAction
    {
        k_EWorkshopFileActionPlayed = 0,
        k_EWorkshopFileActionCompleted = 1,
    }

    /// <summary>
    /// The details of a published file, as GotUGCDetailsEventArgs builds them from the native
    /// callback.
    /// </summary>
    public struct UGCDetails
    {
        public EResult m_eResult;
        public ulong m_nPublishedFileId;
        public string m_rgchTitle;
        public string m_rgchDescription;
        public string m_rgchTags;
        public uint m_rtimeUpdated;
        public ulong m_hFile;
        public string m_pchFileName;
        public string m_rgchURL;
    }

    /// <summary>
    /// A value type: Steam.Leaderboards copies an entry out of leaderboardInfoList, changes it and
    /// writes it back.
    /// </summary>
    public struct Leaderboard
    {
        public string leaderboardName;
        public uint levelNum;
        public uint campaignType;
        public ulong hndle;
        public List<PlayerScoreInfo> friendScoreList;
    }

    public struct LeaderboardScore
    {
        public string leaderboardName;
        public ulong score;
        public bool forceUpdate;
    }

    public struct PlayerScoreInfo
    {
        public ulong hndle;
        public uint friendSteamID;
        public string friendName;
        public int score;
    }

    /// <summary>
    /// Only named as the element type of Steam.Leaderboards.requestDataList; nothing reads or writes
    /// one, so it holds nothing.
    /// </summary>
    public struct LeaderboardRequestData
    {
    }

    /// <summary>
    /// A value type: GetFriendArray sets friendName on the elements of a fresh array.
    /// </summary>
    public struct Friend
    {
        public string friendName;
    }

    /// <summary>
    /// Laid out as the Steam API's SteamControllerState_t (packed to one byte), which
    /// GetControllerState fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteamControllerState
    {
        public uint unPacketNum;
        public ulong ulButtons;
        public short sLeftPadX;
        public short sLeftPadY;
        public short sRightPadX;
        public short sRightPadY;
    }
}
