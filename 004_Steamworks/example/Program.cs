/*
 * Runs one pass through Steam features from the console: it initialises Steam, attaches handlers
 * to its events, then makes stats, leaderboard, cloud file, workshop and DLC requests before
 * calling Steam.Update a few times and shutting down. The handlers chain further requests, so
 * finding the leaderboards leads to a download of friends' scores, and a publish leads to a
 * listing of published files and then to each file's details. The handlers are attached before the
 * requests they answer and before Update is called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Steamworks;

namespace SteamworksExample
{
    /// <summary>
    /// A short run over Steam: a stat and an achievement, two leaderboards and a score, friends'
    /// scores, a cloud file, a workshop file and a DLC, calling Steam.Update each frame and
    /// printing what each event delivers.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The DLC app id whose install state is printed.
        /// </summary>
        const uint DlcAppId = 481;
        /// <summary>
        /// Number of Steam.Update calls made before Shutdown.
        /// </summary>
        const int Frames = 3;

        public static int Main(string[] args)
        {
            // Without Steam the program prints nothing and ends with exit code 1.
            if (!Steam.Initialize())
            {
                return 1;
            }
            Console.WriteLine("App " + Steam.GetAppID() + ": signed in as " + Steam.GetPlayersName() + " (" + Steam.GetUserAccountID() + "), " + Steam.GetFriendCount() + " friends");

            Steam.SteamUserStatsReceivedEvent += (sender, e) => Console.WriteLine("Stats received: game " + e.gameId + ", result " + e.resultCode + ", user " + e.steamUserId);
            Steam.SteamUserStatsStoredSuccessEvent += (sender, e) => Console.WriteLine("Stats stored: levels_completed = " + Steam.Stats.GetProgressStat("levels_completed") + ", FIRST_LEVEL earned = " + Steam.Stats.HasEarnedAchievement("FIRST_LEVEL"));
            Steam.SteamUserStatsStoredFailedEvent += (sender, e) => Console.WriteLine("Stats not stored");
            Steam.SteamLeaderboardInitalizationComplete += (sender, e) =>
            {
                // The boards listed are those looked up by BeginInitializeLeaderboards below.
                foreach (Leaderboard lb in Steam.Leaderboards.leaderboardInfoList)
                {
                    Console.WriteLine("Leaderboard " + lb.leaderboardName + " found: handle " + lb.hndle);
                }
                // Once the boards are ready, friends' scores for Level1 are requested; the score
                // download handler prints them.
                Steam.Leaderboards.DownloadFriendLeaderboardScores(new LeaderboardInfo("Level1", 0, 1, 0));
            };
            Steam.SteamLeaderboardCompletedScoreDownload += (sender, e) =>
            {
                Console.WriteLine("Friends' scores on " + e.requestData.leaderboardName + ":");
                foreach (PlayerScoreInfo score in Steam.Leaderboards.GetLeaderboardScoreList(e.requestData.leaderboardName))
                {
                    Console.WriteLine("  " + score.friendName + " (" + score.friendSteamID + "): " + score.score);
                }
            };
            Steam.SteamPublishedFileEvent += (sender, e) =>
            {
                Console.WriteLine("Workshop file published: result " + e.result + ", id " + e.fileID);
                // After a publish the user's published files are listed, and each listed id is
                // then asked for its details, which the last handler prints.
                Steam.SteamUGC.EnumeratePublishedFiles();
            };
            Steam.SteamEnumeratedFilesEvent += (sender, e) =>
            {
                Console.WriteLine("Published files: " + e.numFileIDs);
                for (int i = 0; i < e.numFileIDs; i++)
                {
                    Steam.SteamUGC.RequestUGCDetails(e.fileIDs[i]);
                }
            };
            Steam.SteamGotUGCDetailsEvent += (sender, e) => Console.WriteLine("Workshop file " + e.Details.m_nPublishedFileId + ": \"" + e.Details.m_rgchTitle + "\", file " + e.Details.m_pchFileName + ", tags " + e.Details.m_rgchTags + ", result " + e.Details.m_eResult);

            // Stats are requested, changed and committed together; the stored events report
            // whether the commit succeeded.
            Steam.Stats.RequestCurrentStats();
            Steam.Stats.SetProgressStat("levels_completed", 1);
            Steam.Stats.SetAchievement("FIRST_LEVEL");
            Steam.Stats.CommitStats();

            // The score is queued until Level1's board is found, then sent by Steam.Update.
            Steam.Leaderboards.UpdateScore("Level1", 4200, false);
            List<LeaderboardInfo> boards = new List<LeaderboardInfo>
            {
                new LeaderboardInfo("Level1", 0, 1, 0),
                new LeaderboardInfo("Level2", 0, 2, 0)
            };
            // The two boards to look up are passed by ref; the queued Level1 score waits on this
            // lookup.
            Steam.Leaderboards.BeginInitializeLeaderboards(ref boards);

            byte[] save = Encoding.ASCII.GetBytes("level=2;score=4200");
            Console.WriteLine("Cloud write save.txt: " + Steam.FileSystem.WriteFile("save.txt", save, save.Length));
            // The read buffer is sized from the file size the cloud reports, and only the count
            // ReadFile returns is decoded.
            byte[] read = new byte[Steam.FileSystem.GetFileSize("save.txt")];
            int count = Steam.FileSystem.ReadFile("save.txt", read, read.Length);
            Console.WriteLine("Cloud read save.txt: " + count + " bytes \"" + Encoding.ASCII.GetString(read, 0, count) + "\"");

            byte[] level = Encoding.ASCII.GetBytes("<Level name=\"My level\" />");
            // The level is written to cloud storage first, since PublishFile names that file.
            Steam.FileSystem.WriteFile("mylevel.xml", level, level.Length);
            Steam.SteamUGC.PublishFile(Steam.GetAppID(), "mylevel.xml", null, "My level", "A level from the editor", new string[] { "level", "coop" },
                EFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic, EFileType.k_EWorkshopFileTypeCommunity);

            Console.WriteLine("DLC " + DlcAppId + " installed: " + Steam.DLC.IsDLCInstalled(DlcAppId));

            for (int frame = 1; frame <= Frames; frame++)
            {
                Console.WriteLine("-- frame " + frame);
                Steam.Update();
            }
            // Steam is shut down after the last Update, and the program returns 0.
            Steam.Shutdown();
            return 0;
        }
    }
}
