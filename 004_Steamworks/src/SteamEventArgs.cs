/*
 * Defines the argument types that carry Steam callback results (stats, leaderboards, gamepad text
 * input, workshop file operations) to event handlers, along with a leaderboard description struct.
 * Each of these types only copies its constructor arguments into public fields.
 * SteamParamStringArray builds an unmanaged array of ANSI strings for native calls. Its
 * constructor allocates all the memory, and Dispose frees it. Pointer stays usable only until
 * Dispose is called.
 */
using System;
using System.Runtime.InteropServices;

namespace Steamworks
{
    public struct LeaderboardInfo
    {
        public string leaderboardName;
        public uint relativeIndex;
        public uint levelNum;
        public uint campaignType;
        public LeaderboardInfo(string leaderboardName, uint relativeIndex, uint levelNum, uint campaignType)
        {
            this.leaderboardName = leaderboardName;
            this.relativeIndex = relativeIndex;
            this.levelNum = levelNum;
            this.campaignType = campaignType;
        }
    };

    /// <summary>
    /// Carries only a pass/fail flag, for callbacks that report nothing else.
    /// </summary>
    public class EventArgsWithSuccess : EventArgs
    {
        public bool Succeeded;
        public EventArgsWithSuccess(bool succeeded)
        {
            Succeeded = succeeded;
        }
    }

    public class StatsReceivedEventArgs : EventArgs
    {
        public ulong gameId;
        public int resultCode;
        public uint steamUserId;
        public StatsReceivedEventArgs(ulong gameId, int resultCode, uint steamUserId)
        {
            this.gameId = gameId;
            this.resultCode = resultCode;
            this.steamUserId = steamUserId;
        }
    }

    public class LeaderboardEventArgs : EventArgs
    {
        public Leaderboard requestData;
        public LeaderboardEventArgs(Leaderboard requestData)
        {
            this.requestData = requestData;
        }
    }

    public class GamepadTextInputEventArgs : EventArgs
    {
        public string text;
        public bool submitted;
        public GamepadTextInputEventArgs(string input, bool submitted)
        {
            text = input;
            this.submitted = submitted;
        }
    }

    public class PublishedFileEventArgs : EventArgs
    {
        public EResult result;
        public ulong fileID;
        public PublishedFileEventArgs(EResult result, ulong fileID)
        {
            this.result = result;
            this.fileID = fileID;
        }
    }

    public class UpdatedFileEventArgs : EventArgs
    {
        public EResult result;
        public UpdatedFileEventArgs(EResult result)
        {
            this.result = result;
        }
    }

    public class EnumeratedFilesEventArgs : EventArgs
    {
        /// <summary>
        /// numFileIDs is stored separately from the array, and nothing here checks it against
        /// fileIDs.Length.
        /// </summary>
        public ulong[] fileIDs;
        public int numFileIDs;
        public EnumeratedFilesEventArgs(ulong[] fileIDs, int numFileIDs)
        {
            this.fileIDs = fileIDs;
            this.numFileIDs = numFileIDs;
        }
    }

    public class ReceivedFileInfoEventArgs : EventArgs
    {
        public ulong fileID;
        public string file;
        public ReceivedFileInfoEventArgs(ulong fileId, string file)
        {
            this.fileID = fileId;
            this.file = file;
        }
    }

    public class GotUGCDetailsEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the internal constructor, so only code in this assembly can create these
        /// arguments.
        /// </summary>
        public readonly UGCDetails Details;

        /// <summary>
        /// Each argument is copied straight into the matching UGCDetails field, with no conversion.
        /// </summary>
        internal GotUGCDetailsEventArgs(EResult result, ulong publishedFileId, string title, string description,
            string tags, uint timeUpdated, ulong file, string fileName, string URL)
        {
            this.Details = new UGCDetails()
                {
                    m_eResult = result,
                    m_nPublishedFileId = publishedFileId,
                    m_rgchTitle = title,
                    m_rgchDescription = description,
                    m_rgchTags = tags,
                    m_rtimeUpdated = timeUpdated,
                    m_hFile = file,
                    m_pchFileName = fileName,
                    m_rgchURL = URL
                };
        }
    }

    public class GotUserPublishedItemVoteDetailsEventArgs : EventArgs
    {
        public readonly ulong PublishedFileID;
        public readonly EWorkshopVote Vote;
        public GotUserPublishedItemVoteDetailsEventArgs(ulong publishedFileID, EWorkshopVote vote)
        {
            this.PublishedFileID = publishedFileID;
            this.Vote = vote;
        }
    }

    /// <summary>
    /// Owns every unmanaged block it allocates, so the caller must call Dispose once the native
    /// call no longer needs Pointer.
    /// </summary>
    public class SteamParamStringArray : IDisposable
    {
        public readonly int Length;
        public readonly IntPtr Pointer;
        /// <summary>
        /// Table of per-string pointers, kept so Dispose can find and free each string's block.
        /// </summary>
        private readonly unsafe byte** StringPointers;

        public unsafe SteamParamStringArray(string[] strings)
        {
            SteamParamStringArray_t stringArray;

            // A null input gives a zeroed struct with a null string pointer and a count of zero,
            // and Length stays 0.
            if (strings == null)
            {
                stringArray = new SteamParamStringArray_t{};
                StringPointers = null;
            }
            else
            {
                // The table holds one native pointer per string, so on a 64-bit process three
                // strings need 8 * 3 = 24 bytes.
                int size = Marshal.SizeOf(typeof(byte*)) * strings.Length;
                
                StringPointers = (byte**)Marshal.AllocHGlobal(size).ToPointer();
                Length = strings.Length;
                
                for(int i = 0;i < strings.Length;i++)
                {
                    string str = strings[i];
                    // A null entry becomes a null slot, which the native side sees as a null
                    // string and Dispose skips.
                    if (str != null)
                    {
                        // Each string is converted to the ANSI code page with a terminating zero
                        // and gets its own unmanaged block.
                        StringPointers[i] = (byte*)Marshal.StringToHGlobalAnsi(str).ToPointer();
                    }
                    else
                    {
                        StringPointers[i] = null;
                    }
                }

                stringArray = new SteamParamStringArray_t
                                            {
                                                m_ppStrings = StringPointers,
                                                m_numStrings = strings.Length
                                            };
            }

            // The struct itself goes into a separate unmanaged block, and Pointer is what gets
            // passed to native code. fDeleteOld is false because the block is new and holds
            // nothing to release.
            Pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SteamParamStringArray_t)));
            Marshal.StructureToPtr(stringArray, Pointer, false);
        }

        public unsafe void Dispose()
        {
            // Frees in reverse order of building: first each string, then the pointer table, then
            // the struct block.
            for(int i = 0;i < this.Length;i++)
            {
                byte* p = StringPointers[i];
                if(p != null)
                {
                    Marshal.FreeHGlobal(new IntPtr(p));
                }
            }

            Marshal.FreeHGlobal(new IntPtr(StringPointers));
            Marshal.FreeHGlobal(Pointer);
        }

        /// <summary>
        /// Laid out sequentially as a pointer to the string-pointer table followed by a 32-bit
        /// count, which is the layout written into Pointer.
        /// </summary>
        private unsafe struct SteamParamStringArray_t
        {
            public byte** m_ppStrings;
            public Int32 m_numStrings;
        };
    }
}
