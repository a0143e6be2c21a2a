/*
 * Exercises the Steamworks wrapper against the native SteamworksNative library, which reads its
 * settings from a file in a temporary folder. SteamFolder is a class fixture, so one folder serves
 * every test in SteamTests. When the fixture is disposed, Steam is shut down and the folder is
 * deleted. The SteamTests constructor runs before each test: it clears the leaderboard list and
 * signs Player in again, with Alice and Bob as friends. Results arrive during Steam.Update, which
 * Frames calls. Tests therefore subscribe to Steam's static events, pump frames, unsubscribe and
 * then assert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace Steamworks.Tests
{
    /// <summary>
    /// A temporary folder for the stand-in's settings and cloud files, removed after the tests.
    /// </summary>
    public sealed class SteamFolder : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps separate runs from sharing a folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "SteamworksTests-" + Guid.NewGuid().ToString("N"));

        public SteamFolder()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            // Steam is shut down before the folder is removed, because the settings file and the
            // remote files live inside it.
            Steam.Shutdown();
            // The recursive delete also removes the "remote" subfolder that the cloud-file tests
            // write into.
            Directory.Delete(Folder, true);
        }
    }

    public class SteamTests : IClassFixture<SteamFolder>
    {
        /// <summary>
        /// Account IDs for the user and friend lines of the settings file, and the app ID of the
        /// DLC that DLC_IsNotInstalledUntilBought buys.
        /// </summary>
        const uint Player = 10001, Alice = 10002, Bob = 10003, Dlc = 481;

        // Test-only exports of the stand-in: settings from a file of the test's, and a bought DLC.
        [DllImport("SteamworksNative.dll")]
        static extern void TestUseSettingsFile(string path);

        [DllImport("SteamworksNative.dll")]
        static extern void TestBuyDLC(uint appId);

        readonly string folder;

        public SteamTests(SteamFolder steamFolder)
        {
            folder = steamFolder.Folder;
            // Nulling the list drops any boards found by an earlier test, so each test starts with
            // no leaderboards.
            Steam.Leaderboards.leaderboardInfoList = null;
            SignIn(Player + " Player", Alice + " Alice", Bob + " Bob");
        }

        /// <summary>
        /// Each argument has the form "&lt;account id&gt; &lt;name&gt;"; the first is the signed-in
        /// user and the rest become friend lines.
        /// </summary>
        void SignIn(string user, params string[] friends)
        {
            string settings = Path.Combine(folder, "settings.ini");
            // For example, SignIn("10001 Player", "10002 Alice") writes appid=480, user=10001
            // Player, friend=10002 Alice, language=english, quota=65536 and folder=<temp folder>.
            // With no friends, string.Join gives "" and a single empty friend= line remains.
            File.WriteAllText(settings, "appid=480\nuser=" + user + "\nfriend=" + string.Join("\nfriend=", friends) + "\nlanguage=english\nquota=65536\nfolder=" + folder + "\n");
            TestUseSettingsFile(settings);
            // Initialize is called again on every sign-in, with no Shutdown in between, and it
            // must report success each time.
            Assert.True(Steam.Initialize());
        }

        /// <summary>
        /// Pumps Steam.Update count times. Asynchronous results arrive during these calls: the
        /// stats test sees 0 stored events before Frames(1) and 1 after.
        /// </summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Steam.Update();
            }
        }

        static void InitializeBoards(params string[] names)
        {
            List<LeaderboardInfo> boards = new List<LeaderboardInfo>();
            foreach (string name in names)
            {
                // Every board gets the same values (0, 1, 0); only the name differs.
                boards.Add(new LeaderboardInfo(name, 0, 1, 0));
            }
            // This only begins the lookups; handles stay 0 until later frames, as the queued-score
            // test checks.
            Steam.Leaderboards.BeginInitializeLeaderboards(ref boards);
        }

        [Fact]
        public void Initialize_SignsInTheUserOfTheSettings()
        {
            Assert.True(Steam.HasInitialized);
            Assert.Equal(480u, Steam.GetAppID());
            Assert.Equal(Player, Steam.GetUserAccountID());
            Assert.Equal("Player", Steam.GetPlayersName());
            // Friends come back in the order of the settings file's friend lines.
            Assert.Equal(new[] { "Alice", "Bob" }, Array.ConvertAll(Steam.GetFriendArray(), f => f.friendName));
        }

        [Fact]
        public void Stats_AndAchievementsAreKeptAndCommitted()
        {
            int stored = 0;
            EventHandler onStored = (sender, e) => stored++;
            Steam.SteamUserStatsStoredSuccessEvent += onStored;
            Steam.Stats.SetProgressStat("kills", 7);
            Steam.Stats.SetTimeStat("minutes", 2.5f);
            Steam.Stats.SetAchievement("ACH_WIN");
            Steam.Stats.CommitStats();
            // CommitStats alone raises nothing; the stored event fires during the next Update.
            Assert.Equal(0, stored);
            Frames(1);
            // The handler is removed because Steam's events are static and would otherwise keep
            // counting during later tests.
            Steam.SteamUserStatsStoredSuccessEvent -= onStored;

            Assert.Equal(1, stored);
            Assert.Equal(7, Steam.Stats.GetProgressStat("kills"));
            Assert.Equal(2.5f, Steam.Stats.GetTimeStat("minutes"));
            Assert.True(Steam.Stats.HasEarnedAchievement("ACH_WIN"));
            Assert.False(Steam.Stats.HasEarnedAchievement("ACH_LOSE"));
        }

        [Fact]
        public void Leaderboards_SendAScoreQueuedBeforeItsBoardIsFound()
        {
            int completed = 0;
            EventHandler onCompleted = (sender, e) => completed++;
            Steam.SteamLeaderboardInitalizationComplete += onCompleted;
            // The score is given before any board is known, so it must be held back and sent once
            // "Queued" is found.
            Steam.Leaderboards.UpdateScore("Queued", 900, false);
            InitializeBoards("Queued", "Other");
            // Right after the lookups begin the handle is still 0. Two frames later the completion
            // event has fired exactly once for both boards.
            Assert.Equal(0ul, Steam.Leaderboards.GetLeaderboardHandleByName("Queued"));
            Frames(2);
            Steam.SteamLeaderboardInitalizationComplete -= onCompleted;
            Assert.Equal(1, completed);
            Assert.NotEqual(0ul, Steam.Leaderboards.GetLeaderboardHandleByName("Other"));

            // Downloading afterwards shows that the held 900 reached the board and is its only
            // entry.
            Assert.True(Steam.Leaderboards.DownloadFriendLeaderboardScores(new LeaderboardInfo("Queued", 0, 1, 0)));
            Frames(1);
            Assert.Equal(900, Assert.Single(Steam.Leaderboards.GetLeaderboardScoreList("Queued")).score);
        }

        [Fact]
        public void Leaderboards_ASecondInitializationAddsItsNewBoardsAndKeepsTheFoundOnes()
        {
            InitializeBoards("First", "Second");
            Frames(2);
            ulong first = Steam.Leaderboards.GetLeaderboardHandleByName("First");
            ulong second = Steam.Leaderboards.GetLeaderboardHandleByName("Second");

            // "Second" is asked for again and "Third" is new. The list must stay in first-found
            // order without a duplicate, and the earlier handles must keep their values.
            InitializeBoards("Second", "Third");
            Frames(2);

            Assert.Equal(new[] { "First", "Second", "Third" }, Steam.Leaderboards.leaderboardInfoList.ConvertAll(lb => lb.leaderboardName));
            Assert.Equal(first, Steam.Leaderboards.GetLeaderboardHandleByName("First"));
            Assert.Equal(second, Steam.Leaderboards.GetLeaderboardHandleByName("Second"));
            Assert.NotEqual(0ul, Steam.Leaderboards.GetLeaderboardHandleByName("Third"));
        }

        [Fact]
        public void FriendScores_ReachGetLeaderboardScoreList()
        {
            // Alice signs in and posts 700, then Player signs back in and posts 500. Each lists
            // the other as a friend, so the friend download must return exactly those two entries;
            // Bob never posted.
            SignIn(Alice + " Alice", Player + " Player");
            InitializeBoards("Friends");
            Frames(1);
            Steam.Leaderboards.UpdateScore("Friends", 700, false);
            SignIn(Player + " Player", Alice + " Alice", Bob + " Bob");
            Steam.Leaderboards.UpdateScore("Friends", 500, false);
            LeaderboardEventArgs downloaded = null;
            EventHandler<LeaderboardEventArgs> onDownloaded = (sender, e) => downloaded = e;
            Steam.SteamLeaderboardCompletedScoreDownload += onDownloaded;
            Steam.Leaderboards.DownloadFriendLeaderboardScores(new LeaderboardInfo("Friends", 0, 1, 0));
            Frames(1);
            Steam.SteamLeaderboardCompletedScoreDownload -= onDownloaded;

            // The download event carries the request it answers.
            Assert.Equal("Friends", downloaded.requestData.leaderboardName);
            List<PlayerScoreInfo> scores = Steam.Leaderboards.GetLeaderboardScoreList("Friends");
            Assert.Equal(2, scores.Count);
            PlayerScoreInfo alice = scores.Find(s => s.friendSteamID == Alice);
            Assert.Equal("Alice", alice.friendName);
            Assert.Equal(700, alice.score);
            Assert.Equal(500, scores.Find(s => s.friendSteamID == Player).score);
        }

        [Fact]
        public void CloudFiles_AreWrittenAndReadBackAsRealFiles()
        {
            byte[] data = Encoding.ASCII.GetBytes("saved game");
            Assert.True(Steam.FileSystem.WriteFile("save.dat", data, data.Length));
            // WriteFile stores the file under "remote" in the settings folder, so the bytes can be
            // checked directly on disk.
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "remote", "save.dat")));
            // The buffer is sized from GetFileSize, and ReadFile returns the number of bytes it
            // read.
            byte[] read = new byte[Steam.FileSystem.GetFileSize("save.dat")];
            Assert.Equal(data.Length, Steam.FileSystem.ReadFile("save.dat", read, read.Length));
            Assert.Equal(data, read);
            Assert.True(Steam.FileSystem.DeleteFile("save.dat"));
            Assert.False(Steam.FileSystem.FileExists("save.dat"));
        }

        [Fact]
        public void Workshop_PublishesAFileAndEnumeratesIt()
        {
            PublishedFileEventArgs published = null;
            EnumeratedFilesEventArgs enumerated = null;
            GotUGCDetailsEventArgs details = null;
            EventHandler<PublishedFileEventArgs> onPublished = (sender, e) => published = e;
            EventHandler<EnumeratedFilesEventArgs> onEnumerated = (sender, e) => enumerated = e;
            EventHandler<GotUGCDetailsEventArgs> onDetails = (sender, e) => details = e;
            Steam.SteamPublishedFileEvent += onPublished;
            Steam.SteamEnumeratedFilesEvent += onEnumerated;
            Steam.SteamGotUGCDetailsEvent += onDetails;
            byte[] level = Encoding.ASCII.GetBytes("<Level />");
            Steam.FileSystem.WriteFile("level.xml", level, level.Length);
            // The tags go in as an array and come back as one comma-joined string.
            Steam.SteamUGC.PublishFile(480, "level.xml", null, "A level", "Made in a test", new string[] { "level", "coop" },
                EFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic, EFileType.k_EWorkshopFileTypeCommunity);
            Frames(1);
            // RequestUGCDetails needs published.fileID, so the earlier Frames(1) must deliver the
            // publish result first. Enumeration and details then share one frame.
            Steam.SteamUGC.EnumeratePublishedFiles();
            Steam.SteamUGC.RequestUGCDetails(published.fileID);
            Frames(1);
            Steam.SteamPublishedFileEvent -= onPublished;
            Steam.SteamEnumeratedFilesEvent -= onEnumerated;
            Steam.SteamGotUGCDetailsEvent -= onDetails;

            Assert.Equal(EResult.k_EResultOK, published.result);
            Assert.Contains(published.fileID, enumerated.fileIDs);
            Assert.Equal("A level", details.Details.m_rgchTitle);
            Assert.Equal("level.xml", details.Details.m_pchFileName);
            Assert.Equal("level,coop", details.Details.m_rgchTags);
        }

        [Fact]
        public void DLC_IsNotInstalledUntilBought()
        {
            Assert.False(Steam.DLC.IsDLCInstalled(Dlc));
            // Buying takes effect at once, with no frame in between.
            TestBuyDLC(Dlc);
            Assert.True(Steam.DLC.IsDLCInstalled(Dlc));
        }

        [Fact]
        public void SteamParamStringArray_NullArrayGivesAnEmptyBlock()
        {
            // The block holds a pointer to the string slots, followed at offset IntPtr.Size by an
            // Int32 count. A null array still yields a block, with a zero pointer and a count of
            // 0.
            SteamParamStringArray array = new SteamParamStringArray(null);
            Assert.NotEqual(IntPtr.Zero, array.Pointer);
            Assert.Equal(IntPtr.Zero, Marshal.ReadIntPtr(array.Pointer));
            Assert.Equal(0, Marshal.ReadInt32(array.Pointer, IntPtr.Size));
            array.Dispose();
        }

        [Fact]
        public void SteamParamStringArray_NullEntryBecomesANullSlot()
        {
            // Two slots are kept: "a" is read back as an ANSI string, and the null entry stays
            // IntPtr.Zero.
            SteamParamStringArray array = new SteamParamStringArray(new string[] { "a", null });
            IntPtr strings = Marshal.ReadIntPtr(array.Pointer);
            Assert.Equal(2, Marshal.ReadInt32(array.Pointer, IntPtr.Size));
            Assert.Equal("a", Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(strings)));
            Assert.Equal(IntPtr.Zero, Marshal.ReadIntPtr(strings, IntPtr.Size));
            array.Dispose();
        }

        [Fact]
        public void ShowGlobalLeaderboard_BeforeTheBoardIsFound_SaysNotYetInitialized()
        {
            InitializeBoards("Unfound");
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Output is captured only around the call and restored before Frames runs, so the
            // message has to be written during the call itself, while the board's handle is still
            // 0.
            Console.SetOut(output);
            Steam.ShowGlobalLeaderboard("Quasatia", "Unfound");
            Console.SetOut(console);
            Frames(1);

            Assert.Contains("Unfound not yet initialized", output.ToString());
        }

        [Fact]
        public void OnLeaderboardCompletedDownload_WithNoMatchingBoard_RaisesTheEventWithoutArguments()
        {
            bool raised = false;
            LeaderboardEventArgs args = null;
            EventHandler<LeaderboardEventArgs> onDownloaded = (sender, e) => { raised = true; args = e; };
            Steam.SteamLeaderboardCompletedScoreDownload += onDownloaded;
            // The only board has handle 1 while the completed download's handle is 2, so no board
            // matches.
            Steam.Leaderboards.leaderboardInfoList = new List<Leaderboard> { new Leaderboard { leaderboardName = "Other", hndle = 1 } };
            Steam.Leaderboards.lbHndle = 2;
            Steam.OnLeaderboardCompletedDownload();
            Steam.SteamLeaderboardCompletedScoreDownload -= onDownloaded;

            Assert.True(raised);
            Assert.Null(args);
            // lbHndle is reset to 0 even when no board matched.
            Assert.Equal(0ul, Steam.Leaderboards.lbHndle);
        }
    }
}
