/*************************************************
                      STEAM API
   Add any Steam functionality to this file.
*************************************************/
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Steamworks
{
	/// <summary>
	/// Static wrapper over the native library. Initialize hands the native side one managed
	/// callback per kind of notification, Update lets those callbacks run, and each On* handler
	/// turns a callback into a .NET event. The nested classes group the controller, cloud file,
	/// workshop, stats, leaderboard and DLC entry points, and Leaderboards holds the mutable state
	/// shared between its methods and the leaderboard callbacks.
	/// </summary>
	public static class Steam
	{
		/// <summary>
		/// Every DllImport in this class and its nested classes resolves its entry point from this
		/// one library name.
		/// </summary>
		const string nativeLibName = "SteamworksNative.dll";
		
		// Please feel free to add all the functions you will need in the .Net Framework
		// Some pre-made function are written in the #STEAM APIs# region below.
		#region STEAM APIs
		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Initialize")]
		private static extern bool INTERNAL_Initialize( ManagedOverlayStatusChangeDelegate overlayStatusChange,
														ManagedUserStatsReceivedDelegate userStatsReceived,
														ManagedUserStatsStoredDelegate userStatsStored,
														ManagedTextInputDismissedDelegate textInputDismissed,
														ManagedLeaderboardFoundDelegate leaderboardFound,
														ManagedLeaderboardInitializedDelegate leaderboardInitialized,
														ManagedLeaderboardFriendScoreDownloadedDelegate leadboardFriendScoreDownloaded,
														ManagedLeaderboardCompletedFriendScoreDownloadDelegate leaderboardCompletedFriendScoreDownload,
														ManagedSharedFileDelegate sharedFile,
														ManagedPublishedFileDelegate publishedFile,
														ManagedUpdatedFileDelegate updatedFile,
														ManagedDeletedFileDelegate deletedFile,
														ManagedEnumeratedFilesDelegate enumeratedPublishedFiles,
														ManagedEnumeratedFilesDelegate enumeratedSubscribedFiles,
														ManagedReceivedFileInfoDelegate receivedFileInfo,
														ManagedGotUGCDetailsDelegate gotUgcDetailsDelegate,
														ManagedGotUserPublishedItemVoteDetailsDelegate gotUserPublishedItemVoteDetailsDelegate
														);
		/// <summary>
		/// Private, so it runs only through Update, which also advances the leaderboard score
		/// queue.
		/// </summary>
		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RunCallbacks")]
		private static extern void RunCallbacks();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Shutdown")]
		public static extern void Shutdown();


		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetAppID")]
		public static extern uint GetAppID();

		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ActivateFriendsOverlay" )]
		public static extern void ActivateFriendsOverlay();

		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ActivateStatsOverlay" )]
		public static extern void ActivateStatsOverlay();

		/// <summary>
		/// The URL is marshalled as a null-terminated ANSI string; ShowGlobalLeaderboard builds one
		/// from a game name and a leaderboard handle.
		/// </summary>
		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ActivateWebPage" )]
		public static extern void ActivateWebPage( [In, MarshalAs(UnmanagedType.LPStr)] string URL );

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "OpenFullGameStorePage")]
		public static extern void OpenFullGameStorePage(uint appID);

		/// <summary>
		/// Fills resultArray with triplets of handle, score and friend account id. Its only caller
		/// is OnLeaderboardFriendScoreReceived, which passes a 300-slot buffer.
		/// </summary>
		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FillFriendResults")]
		private static extern void FillFriendResults(ulong[] resultArray, int numEntries);


		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "IsOverlayEnabled" )]
		public static extern bool IsOverlayEnabled();

		/// <summary>
		/// The typed text is not returned here; it arrives later through OnTextInputDismissed and
		/// SteamTextInputDismissedEvent.
		/// </summary>
		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ShowGamepadTextInput" )]
		public static extern bool ShowGamepadTextInput( bool passwordMode, bool multipleLines, [In, MarshalAs( UnmanagedType.LPStr)] string description, uint charMax );

		/// <summary>
		/// HasEarnedAchievement uses this id to check the current user's achievements.
		/// </summary>
		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetUserAccountID" )]
		public static extern uint GetUserAccountID();

		/// <summary>
		/// Returns a pointer to an ANSI string, which GetFriendNameByID copies into a managed
		/// string.
		/// </summary>
		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetFriendNameByID" )]
		private static extern IntPtr INTERNAL_GetFriendNameByID( uint friendSteamID );

		/// <summary>
		/// Public, but GetPlayersName already converts its pointer to a string.
		/// </summary>
		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetPlayersName" )]
		public static extern IntPtr INTERNAL_GetPlayersName();

		/// <summary>
		/// GetFriendArray sizes its array from this count.
		/// </summary>
		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetFriendCount" )]
		public static extern uint GetFriendCount();

		/// <summary>
		/// Valid indexes run from 0 to GetFriendCount() - 1, and the returned id feeds
		/// GetFriendNameByID.
		/// </summary>
		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetFriendByIndex" )]
		private static extern uint GetFriendByIndex( int index );

		/// <summary>
		/// The three avatar calls return a uint image id of the kind that GetImageSize and
		/// GetImageRGBA take.
		/// </summary>
		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetSmallFriendAvatar" )]
		public static extern uint GetSmallFriendAvatar( uint friendSteamID );

		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetMediumFriendAvatar" )]
		public static extern uint GetMediumFriendAvatar( uint friendSteamID );

		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetLargeFriendAvatar" )]
		public static extern uint GetLargeFriendAvatar( uint friendSteamID );

		/// <summary>
		/// Both out values are marshalled as 4-byte integers into the uint parameters.
		/// </summary>
		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetImageSize" )]
		public static extern bool GetImageSize( uint iImage, [MarshalAs( UnmanagedType.I4 )] out uint pnWidth, [MarshalAs( UnmanagedType.I4 )] out uint pnHeight );

		/// <summary>
		/// The buffer holds 4 bytes per pixel, so nDestBufferSize should be width × height × 4 as
		/// reported by GetImageSize. For example, a 32 × 32 image needs 4096 bytes.
		/// </summary>
		[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetImageRGBA" )]
		public static extern bool GetImageRGBA( uint iImage, byte[] pubDest, uint nDestBufferSize );

		/// <summary>
		/// GetCurrentGameLanguage wraps this and does the string conversion.
		/// </summary>
		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetCurrentGameLanguage")]
		private static extern IntPtr INTERNAL_GetCurrentGameLanguage();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetNextRequestID")]
		public static extern long GetNextRequestID();
		#endregion

		// To make things easier for you, you can use #delegate functions#
		// The following are all delegate functions, and also have a pre-made event handler

		#region EVENTS
		public static event EventHandler SteamOverlayOnEvent;
		/// <summary>
		/// The plain EventHandler events in this region are raised with a null sender and null
		/// EventArgs, so handlers must not read either argument.
		/// </summary>
		public static event EventHandler SteamOverlayOffEvent;

		/// <summary>
		/// Raised with the game id, result code and user id exactly as the native callback passed
		/// them, with no check of the result code.
		/// </summary>
		public static event EventHandler<StatsReceivedEventArgs> SteamUserStatsReceivedEvent;
		/// <summary>
		/// OnUserStatsStored raises exactly one of this event or the failed event below, chosen by
		/// the native success flag.
		/// </summary>
		public static event EventHandler SteamUserStatsStoredSuccessEvent;
		public static event EventHandler SteamUserStatsStoredFailedEvent;

		/// <summary>
		/// OnTextInputDismissed raises this only when text was submitted, so the submitted flag in
		/// its args is always true.
		/// </summary>
		public static event EventHandler<GamepadTextInputEventArgs> SteamTextInputDismissedEvent;

		/// <summary>
		/// Only a successful Initialize sets this to true. Nothing here sets it back to false,
		/// including Shutdown.
		/// </summary>
		public static bool HasInitialized = false;
		public static event EventHandler SteamLeaderboardFound;
		/// <summary>
		/// Raised once, when ProcessNextLeaderboard moves past the last queued name.
		/// </summary>
		public static event EventHandler SteamLeaderboardInitalizationComplete;
		/// <summary>
		/// Raised by OnLeaderboardCompletedDownload. Its args are null when no entry matches the
		/// download's handle.
		/// </summary>
		public static event EventHandler<LeaderboardEventArgs> SteamLeaderboardCompletedScoreDownload;


		public static event EventHandler<EventArgsWithSuccess>							SteamSharedFileEvent;
		public static event EventHandler<PublishedFileEventArgs>						SteamPublishedFileEvent;
		public static event EventHandler<UpdatedFileEventArgs>							SteamUpdatedFileEvent;
		public static event EventHandler<EventArgsWithSuccess>							SteamDeletedFileEvent;
		/// <summary>
		/// Published-file and subscribed-file enumerations both feed this one event, and its args
		/// do not say which request they answer.
		/// </summary>
		public static event EventHandler<EnumeratedFilesEventArgs>						SteamEnumeratedFilesEvent;
		/// <summary>
		/// Carries only the file id and name. On failure it carries id 0 and a null name.
		/// </summary>
		public static event EventHandler<ReceivedFileInfoEventArgs>						SteamReceivedFileInfoEvent;
		public static event EventHandler<GotUGCDetailsEventArgs>						SteamGotUGCDetailsEvent;
		public static event EventHandler<GotUserPublishedItemVoteDetailsEventArgs>		SteamGotUserPublishedItemVoteDetailsEvent;
		#endregion

		/// <summary>
		/// Each delegate stays in a static field for the life of the class. This keeps the object
		/// behind the function pointer handed to the native side reachable, so the garbage
		/// collector does not reclaim it while native code may still call it.
		/// </summary>
		private static ManagedOverlayStatusChangeDelegate INTERNAL_overlayStatusChanged = new ManagedOverlayStatusChangeDelegate( OnOverlayStatusChange );
		private static ManagedUserStatsReceivedDelegate INTERNAL_userStatsReceived = new ManagedUserStatsReceivedDelegate( OnUserStatsReceived );
		private static ManagedUserStatsStoredDelegate INTERNAL_userStatsStored = new ManagedUserStatsStoredDelegate( OnUserStatsStored );
		private static ManagedTextInputDismissedDelegate INTERNAL_textInputDismissed = new ManagedTextInputDismissedDelegate( OnTextInputDismissed );

		private static ManagedLeaderboardFoundDelegate						INTERNAL_leaderboardFound						= new ManagedLeaderboardFoundDelegate(OnLeaderboardFound);
		private static ManagedLeaderboardInitializedDelegate				INTERNAL_leaderboardInitialized					= new ManagedLeaderboardInitializedDelegate(OnLeaderboardInitialized);
		private static ManagedLeaderboardFriendScoreDownloadedDelegate		INTERNAL_leadboardFriendScoreDownloaded			= new ManagedLeaderboardFriendScoreDownloadedDelegate(OnLeaderboardFriendScoreReceived);
		private static ManagedLeaderboardCompletedFriendScoreDownloadDelegate INTERNAL_leaderboardCompletedFriendScoreDownload	= new ManagedLeaderboardCompletedFriendScoreDownloadDelegate ( OnLeaderboardCompletedDownload );



		private static ManagedSharedFileDelegate							INTERNAL_sharedFile								= new ManagedSharedFileDelegate(OnSharedFile);
		private static ManagedPublishedFileDelegate							INTERNAL_publishedFile							= new ManagedPublishedFileDelegate(OnPublishedFile);
		private static ManagedUpdatedFileDelegate							INTERNAL_updatedFile							= new ManagedUpdatedFileDelegate(OnUpdatedFile);
		private static ManagedDeletedFileDelegate							INTERNAL_deletedFile							= new ManagedDeletedFileDelegate(OnDeletedFile);
		/// <summary>
		/// This field and the next wrap the same handler, OnEnumeratedFiles, so both enumeration
		/// results arrive the same way.
		/// </summary>
		private static unsafe ManagedEnumeratedFilesDelegate				INTERNAL_enumeratedPublishedFiles				= new ManagedEnumeratedFilesDelegate(OnEnumeratedFiles);
		private static unsafe ManagedEnumeratedFilesDelegate				INTERNAL_enumeratedSubscribedFiles				= new ManagedEnumeratedFilesDelegate(OnEnumeratedFiles);
		private static ManagedReceivedFileInfoDelegate						INTERNAL_receivedFileInfo						= new ManagedReceivedFileInfoDelegate(OnReceivedFileInfo);
		private static ManagedGotUGCDetailsDelegate							INTERNAL_gotUGCDetails							= new ManagedGotUGCDetailsDelegate(OnGotUGCDetails);
		private static ManagedGotUserPublishedItemVoteDetailsDelegate		INTERNAL_gotUserPublishedItemVoteDetails		= new ManagedGotUserPublishedItemVoteDetailsDelegate (OnGotUserPublishedItemVoteDetails);

		/// <summary>
		/// Registers all seventeen callback delegates in one native call, logs the outcome to the
		/// console and returns it. HasInitialized is set only when the call succeeds.
		/// </summary>
		public static bool Initialize( )
		{
			// The arguments are matched by position, so their order must follow the parameter
			// order of INTERNAL_Initialize and the native Initialize.
			if (INTERNAL_Initialize(INTERNAL_overlayStatusChanged, 
				INTERNAL_userStatsReceived, 
				INTERNAL_userStatsStored, 
				INTERNAL_textInputDismissed,
				INTERNAL_leaderboardFound,
				INTERNAL_leaderboardInitialized,
				INTERNAL_leadboardFriendScoreDownloaded,
				INTERNAL_leaderboardCompletedFriendScoreDownload,
				INTERNAL_sharedFile,
				INTERNAL_publishedFile,
				INTERNAL_updatedFile,
				INTERNAL_deletedFile,
				INTERNAL_enumeratedPublishedFiles,
				INTERNAL_enumeratedSubscribedFiles,
				INTERNAL_receivedFileInfo,
				INTERNAL_gotUGCDetails,
				INTERNAL_gotUserPublishedItemVoteDetails))
			{
				Console.WriteLine("SUCCESS: SteamAPI_Init()");
				HasInitialized = true;
				return true;
			}
			else
			{			   
				Console.WriteLine("FAILED: SteamAPI_Init()");
				return false;
			}
		}

		/// <summary>
		/// Call once per frame after Initialize. RunCallbacks lets pending native callbacks run,
		/// and they raise this class's events. Leaderboards.Update then sends at most one queued
		/// score.
		/// </summary>
		public static void Update( )
		{			
			RunCallbacks();
			Steam.Leaderboards.Update();
		}
		/// <summary>
		/// Looks up the board's handle by name and opens its community leaderboard page. If several
		/// entries share the name, the last one's handle wins. A handle of 0 means the name is
		/// unknown or its lookup has not reported yet, and then only a console message is written.
		/// </summary>
		public static void ShowGlobalLeaderboard(string gameName, string leaderboardName)
		{
			ulong hndle = 0;
			if (Steam.Leaderboards.leaderboardInfoList != null)
			{
				int listLength = Steam.Leaderboards.leaderboardInfoList.Count;
				for (int i = 0; i < listLength; ++i)
				{
					if (Steam.Leaderboards.leaderboardInfoList[i].leaderboardName == leaderboardName)
					{
						hndle = Steam.Leaderboards.leaderboardInfoList[i].hndle;
					}
				}
			}
			if (hndle != 0)
			{
				// The page address joins gameName with the handle, which string concatenation
				// formats as a decimal number.
				Steam.ActivateWebPage("http://steamcommunity.com/stats/" + gameName + "/leaderboards/" +  hndle);
			}
			else {
				Console.WriteLine(leaderboardName + " not yet initialized");
			}
		}

		#region CALLBACKS
		/// <summary>
		/// A single native flag picks which of two events fires: true raises the overlay-on event
		/// and false the overlay-off event.
		/// </summary>
		public static void OnOverlayStatusChange( bool isActive )
		{
			if( isActive )
			{
				if( SteamOverlayOnEvent != null )
					SteamOverlayOnEvent( null, null );
			}
			else
			{
				if( SteamOverlayOffEvent != null )
					SteamOverlayOffEvent( null, null );
			}
		}

		public static void OnUserStatsReceived( ulong gameId, int resultCode, uint steamUserId )
		{
			if( SteamUserStatsReceivedEvent != null )
				SteamUserStatsReceivedEvent( null, new StatsReceivedEventArgs( gameId, resultCode, steamUserId ) );
		}

		public static void OnUserStatsStored( bool isSuccess )
		{
			if( isSuccess )
			{
				if( SteamUserStatsStoredSuccessEvent != null )
					SteamUserStatsStoredSuccessEvent( null, null );
			}
			else
			{
				if( SteamUserStatsStoredFailedEvent != null )
					SteamUserStatsStoredFailedEvent( null, null );
			}
		}

		/// <summary>
		/// Converts the native text only when submitted is true. A cancelled dialog just logs and
		/// raises no event, so subscribers never learn of dismissals without text.
		/// </summary>
		public static void OnTextInputDismissed( bool submitted, IntPtr submittedText )
		{
			if ( submitted )
			{
				// PtrToStringAnsi copies up to the terminating zero and returns null for a zero
				// pointer.
				string textString = Marshal.PtrToStringAnsi(submittedText);
				
				if ( SteamTextInputDismissedEvent != null )
					SteamTextInputDismissedEvent( null, new GamepadTextInputEventArgs( textString, submitted ) );
			}
			else{
				Console.WriteLine("SUBMISSION FAILED");
			}

		}

		/// <summary>
		/// Forwards the native notification with a null sender and null args.
		/// </summary>
		public static void OnLeaderboardFound( )
		{
			if(SteamLeaderboardFound != null )
			{
				SteamLeaderboardFound( null, null );
			}
		}

		/// <summary>
		/// externID is the entry's index in leaderboardInfoList, passed to FindLeaderboard by
		/// ProcessNextLeaderboard; the next lookup is started only after this one reports, so
		/// lookups run one at a time in list order.
		/// </summary>
		public static void OnLeaderboardInitialized( int externID , ulong hndle )
		{
			// The handle is stored before the next lookup starts. When the last lookup reports,
			// ProcessNextLeaderboard raises the completion event, so subscribers see every handle
			// already filled in.
			Leaderboards.UpdateLeaderboardInfo( externID, hndle );
			Leaderboards.ProcessNextLeaderboard();
		}

		/// <summary>
		/// Reads up to 100 triplets of handle, score and friend id from a zero-filled 300-slot
		/// buffer, stopping at the first slot whose handle is 0. For example, with numEntries 2 the
		/// native side fills slots 0–5, slot 6 is still 0, and two AddFriendScore calls are made.
		/// </summary>
		public static void OnLeaderboardFriendScoreReceived( int numEntries )
		{
			ulong[] resultArray = new ulong[ 100 * 3 ];
			FillFriendResults( resultArray, numEntries );
			for( int i = 0; i < ( 100 * 3 ); i += 3 )
			{
				if ( resultArray[ i ] != 0 )
					Leaderboards.AddFriendScore( resultArray[ i ], ( int )resultArray[i + 1], (uint)resultArray[ i + 2 ] );
				else
					break;
			}

		}

		/// <summary>
		/// Matches the finished download to its board through lbHndle, which
		/// DownloadFriendLeaderboardScores set. lbHndle is cleared first so a later download starts
		/// from 0. Entries whose handle is still 0 are skipped with a console note. The first match
		/// raises the event with that Leaderboard and returns; if nothing matches, the event is
		/// raised with null args.
		/// </summary>
		public static void OnLeaderboardCompletedDownload( )
		{
			ulong tempHndle = Steam.Leaderboards.lbHndle;
			Steam.Leaderboards.lbHndle = 0;

			if (Steam.Leaderboards.leaderboardInfoList != null)
			{
				int listLength = Steam.Leaderboards.leaderboardInfoList.Count;
				for (int i = 0; i < listLength; ++i)
				{

					if (Steam.Leaderboards.leaderboardInfoList[i].hndle != 0)
					{
						if (Steam.Leaderboards.leaderboardInfoList[i].hndle == tempHndle)
						{
							Leaderboard lb = Steam.Leaderboards.leaderboardInfoList[i];
							if (SteamLeaderboardCompletedScoreDownload != null)
								SteamLeaderboardCompletedScoreDownload.Invoke( null, new LeaderboardEventArgs( lb ) );
							return;
						}
					}
					else
					{
						Console.WriteLine("NULL Handle");
					}
				}
			}
			if (SteamLeaderboardCompletedScoreDownload != null)
				SteamLeaderboardCompletedScoreDownload.Invoke( null, null );
		}


		#endregion

		/// <summary>
		/// Wraps only the success flag. OnDeletedFile below does the same.
		/// </summary>
		public static void OnSharedFile(bool isSuccess)
		{
			if (SteamSharedFileEvent != null)
				SteamSharedFileEvent(null, new EventArgsWithSuccess(isSuccess));
		}

		/// <summary>
		/// isSuccess is not passed on; subscribers see only the EResult and the new file id.
		/// </summary>
		public static void OnPublishedFile(bool isSuccess, EResult result, ulong fileID)
		{
			if (SteamPublishedFileEvent != null)
				SteamPublishedFileEvent(null, new PublishedFileEventArgs (result, fileID));
		}

		/// <summary>
		/// Only the EResult reaches subscribers.
		/// </summary>
		public static void OnUpdatedFile(bool isSuccess, EResult result)
		{
			if (SteamUpdatedFileEvent != null)
				SteamUpdatedFileEvent(null, new UpdatedFileEventArgs( result ) );
		}

		public static void OnDeletedFile(bool isSuccess)
		{
			if (SteamDeletedFileEvent != null)
				SteamDeletedFileEvent(null, new EventArgsWithSuccess(isSuccess));
		}

		/// <summary>
		/// Copies the file ids out of the native buffer into a managed array before raising the
		/// event, so subscribers hold no pointer into native memory. The copy is skipped when no
		/// one has subscribed. On failure the args carry a null array and a count of 0.
		/// </summary>
		public static unsafe void OnEnumeratedFiles(bool isSuccess, ulong *pFileIDs, int numFileIDs)
		{
			if (SteamEnumeratedFilesEvent != null)
			{
				ulong[] fileIDs = null;
				if (isSuccess)
				{
					fileIDs = new ulong[numFileIDs];
					// Reads exactly numFileIDs ulongs from pFileIDs.
					for (int i = 0; i < numFileIDs; ++i)
					{
						fileIDs[i] = pFileIDs[i];
					}
				}
				SteamEnumeratedFilesEvent(null, new EnumeratedFilesEventArgs(fileIDs, isSuccess ? numFileIDs : 0));
			}
		}

		/// <summary>
		/// Only the name pointer is converted; description and tags are not passed on. A failed
		/// request still raises the event, with file id 0 and a null name.
		/// </summary>
		public static void OnReceivedFileInfo(bool isSuccess, ulong fileID, IntPtr name, IntPtr description, IntPtr tags)
		{
			if (isSuccess)
			{
				if (SteamReceivedFileInfoEvent != null)
					SteamReceivedFileInfoEvent(null, new ReceivedFileInfoEventArgs(fileID, Marshal.PtrToStringAnsi(name)));
			}
			else
			{
				if (SteamReceivedFileInfoEvent != null)
					SteamReceivedFileInfoEvent(null, new ReceivedFileInfoEventArgs(0, null));
			}
		}

		/// <summary>
		/// Converts every string pointer before raising the event, turning a zero pointer into
		/// null. The args are built even when no one has subscribed.
		/// </summary>
		public static void OnGotUGCDetails(EResult result,
											ulong publishedFileId,
											IntPtr title,
											IntPtr description,
											IntPtr tags,
											uint timeUpdated,
											ulong file,
											IntPtr fileName,
											IntPtr URL)
		{
			GotUGCDetailsEventArgs args = new GotUGCDetailsEventArgs(result, 
												publishedFileId, 
												Marshal.PtrToStringAnsi(title),
												Marshal.PtrToStringAnsi(description),
												Marshal.PtrToStringAnsi(tags),
												timeUpdated,
												file,
												Marshal.PtrToStringAnsi(fileName),
												Marshal.PtrToStringAnsi(URL));
			if (SteamGotUGCDetailsEvent != null)
				SteamGotUGCDetailsEvent(null, args);
		}

		/// <summary>
		/// Forwards the file id and vote unchanged.
		/// </summary>
		public static void OnGotUserPublishedItemVoteDetails(ulong publishedFileId, EWorkshopVote vote)
		{
			if (SteamGotUserPublishedItemVoteDetailsEvent != null)
				SteamGotUserPublishedItemVoteDetailsEvent(null, new GotUserPublishedItemVoteDetailsEventArgs(publishedFileId, vote));
		}

		/// <summary>
		/// These are the managed shapes of the native callbacks. Each signature must match what the
		/// native side calls through the function pointer it was given, because a mismatch corrupts
		/// the arguments.
		/// </summary>
		private delegate void ManagedDeletedFileDelegate(bool isSuccess);
		/// <summary>
		/// Marked unsafe because the ids arrive as a raw ulong pointer, which OnEnumeratedFiles
		/// copies.
		/// </summary>
		private unsafe delegate void ManagedEnumeratedFilesDelegate(bool isSuccess, ulong* fileIDs, int numFileIDs);
		/// <summary>
		/// Strings arrive as IntPtr, and OnGotUGCDetails converts them.
		/// </summary>
		private delegate void ManagedGotUGCDetailsDelegate(EResult result, ulong publishedFileId, IntPtr title, IntPtr description, IntPtr tags, uint timeUpdated, ulong file, IntPtr fileName, IntPtr URL);
		private delegate void ManagedGotUserPublishedItemVoteDetailsDelegate(ulong publishedFileId, EWorkshopVote vote);
		private delegate void ManagedLeaderboardCompletedFriendScoreDownloadDelegate();
		private delegate void ManagedLeaderboardFoundDelegate();
		private delegate void ManagedLeaderboardFriendScoreDownloadedDelegate(int numEntries);
		private delegate void ManagedLeaderboardInitializedDelegate(int externID, ulong hndle);
		private delegate void ManagedOverlayStatusChangeDelegate(bool isActive);
		private delegate void ManagedPublishedFileDelegate(bool isSuccess, EResult result, ulong fileID);
		private delegate void ManagedReceivedFileInfoDelegate(bool isSuccess, ulong fileID, IntPtr title, IntPtr description, IntPtr tags);
		private delegate void ManagedSharedFileDelegate(bool isSuccess);
		private delegate void ManagedTextInputDismissedDelegate(bool submitted, IntPtr submittedText);
		private delegate void ManagedUpdatedFileDelegate(bool isSuccess, EResult result);
		private delegate void ManagedUserStatsReceivedDelegate(ulong gameId, int resultCode, uint steamUserId);
		private delegate void ManagedUserStatsStoredDelegate(bool isSuccess);

		/// <summary>
		/// Controller entry points plus button bit masks for reading controller state.
		/// </summary>
		public static class SteamController
		{
			/// <summary>
			/// Each mask is a single bit of a 64-bit button value, so masks combine with | and are
			/// tested with &amp;. For example, RIGHT_TRIGGER (bit 0) | BUTTON_0 (bit 4) = 0x11, and
			/// (buttons &amp; STEAM_BUTTON_0_MASK) != 0 means button 0 is down.
			/// </summary>
			public const ulong STEAM_RIGHT_TRIGGER_MASK = 0x0000000000000001;
			public const ulong STEAM_LEFT_TRIGGER_MASK = 0x0000000000000002;
			public const ulong STEAM_RIGHT_BUMPER_MASK = 0x0000000000000004;
			public const ulong STEAM_LEFT_BUMPER_MASK = 0x0000000000000008;
			public const ulong STEAM_BUTTON_0_MASK = 0x0000000000000010;
			public const ulong STEAM_BUTTON_1_MASK = 0x0000000000000020;
			public const ulong STEAM_BUTTON_2_MASK = 0x0000000000000040;
			public const ulong STEAM_BUTTON_3_MASK = 0x0000000000000080;
			public const ulong STEAM_TOUCH_0_MASK = 0x0000000000000100;
			public const ulong STEAM_TOUCH_1_MASK = 0x0000000000000200;
			public const ulong STEAM_TOUCH_2_MASK = 0x0000000000000400;
			public const ulong STEAM_TOUCH_3_MASK = 0x0000000000000800;
			public const ulong STEAM_BUTTON_MENU_MASK = 0x0000000000001000;
			public const ulong STEAM_BUTTON_STEAM_MASK = 0x0000000000002000;
			public const ulong STEAM_BUTTON_ESCAPE_MASK = 0x0000000000004000;
			public const ulong STEAM_BUTTON_BACK_LEFT_MASK = 0x0000000000008000;
			public const ulong STEAM_BUTTON_BACK_RIGHT_MASK = 0x0000000000010000;
			public const ulong STEAM_BUTTON_LEFTPAD_CLICKED_MASK = 0x0000000000020000;
			public const ulong STEAM_BUTTON_RIGHTPAD_CLICKED_MASK = 0x0000000000040000;
			public const ulong STEAM_LEFTPAD_FINGERDOWN_MASK = 0x0000000000080000;
			public const ulong STEAM_RIGHTPAD_FINGERDOWN_MASK = 0x0000000000100000;

			/// <summary>
			/// Takes an absolute path to a controller VDF configuration file, marshalled as ANSI.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ControllerInit")]
			public static extern bool Init([In, MarshalAs(UnmanagedType.LPStr)] string absolutePathToControllerConfigVDF);

			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ControllerShutdown")]
			public static extern bool Shutdown();
			
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ControllerRunFrame")]
			public static extern void RunFrame();

			/// <summary>
			/// state is passed by ref, so the native side writes into the caller's struct. The bool
			/// reports whether a state was read.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetControllerState")]
			public static extern bool GetControllerState(uint controllerIndex, ref SteamControllerState state);
			
			/// <summary>
			/// The duration is in microseconds and held in a ushort, so one pulse lasts at most
			/// 65535 µs, about 65 ms.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TriggerHapticPulse")]
			public static extern void TriggerHapticPulse(uint controllerIndex, ESteamControllerPad targetPad, ushort durationMicroSec);

			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetOverrideMode")]
			public static extern void SetOverrideMode([In, MarshalAs(UnmanagedType.LPStr)] string mode);
			
		}

		/// <summary>
		/// Cloud storage file operations, keyed by file name.
		/// </summary>
		public static class FileSystem
		{
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "IsCloudEnabled")]
			public static extern bool IsCloudEnabled();

			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetFileSize")]
			public static extern int GetFileSize([In, MarshalAs(UnmanagedType.LPStr)] string fileName);
			
			/// <summary>
			/// Writes the first byteCount bytes of pData, so byteCount must not exceed
			/// pData.Length.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "WriteFile")]
			public static extern bool WriteFile([In, MarshalAs(UnmanagedType.LPStr)] string fileName, byte[] pData, int byteCount);
			
			/// <summary>
			/// pData must hold at least byteCount bytes; GetFileSize gives the size to allocate.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReadFile")]
			public static extern int ReadFile([In, MarshalAs(UnmanagedType.LPStr)] string fileName, byte[] pData, int byteCount);
			
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DeleteFile")]
			public static extern bool DeleteFile([In, MarshalAs(UnmanagedType.LPStr)] string fileName);
			
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ShareFile")]
			public static extern void ShareFile([In, MarshalAs(UnmanagedType.LPStr)] string fileName);
			
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FileExists")]
			public static extern bool FileExists([In, MarshalAs(UnmanagedType.LPStr)] string fileName);
			
			/// <summary>
			/// Fills both quota values in bytes through the out parameters.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetByteQuota")]
			public static extern bool GetByteQuota(out int total, out int available);

			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetUserDataFolder")]
			public static extern IntPtr INTERNAL_GetUserDataFolder();
			/// <summary>
			/// Converts the native ANSI path to a managed string; a zero pointer gives null.
			/// </summary>
			public static string GetUserDataFolder()
			{
				return Marshal.PtrToStringAnsi(INTERNAL_GetUserDataFolder());
			}
		}

		/// <summary>
		/// Workshop operations. Their results come back later through the callbacks registered in
		/// Initialize and the matching Steam*File events.
		/// </summary>
		public static class SteamUGC
		{
			/// <summary>
			/// Tags arrive as a pointer to a native string array built by SteamParamStringArray.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PublishFile")]
			static extern void INTERNAL_PublishFile(uint appId, [In, MarshalAs(UnmanagedType.LPStr)] string name, [In, MarshalAs(UnmanagedType.LPStr)] string previewName, [In, MarshalAs(UnmanagedType.LPStr)] string title, [In, MarshalAs(UnmanagedType.LPStr)] string description, IntPtr tags, EFileVisibility visibility, EFileType fileType);
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "UpdatePublishedFile")]
			static extern void INTERNAL_UpdatePublishedFile(ulong fileID, [In, MarshalAs(UnmanagedType.LPStr)] string name, [In, MarshalAs(UnmanagedType.LPStr)] string previewName, [In, MarshalAs(UnmanagedType.LPStr)] string title, [In, MarshalAs(UnmanagedType.LPStr)] string description, IntPtr tags, EFileVisibility visibility);
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DeletePublishedFile")]
			public static extern void DeletePublishedFile(ulong publishedFileID);
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "EnumeratePublishedFiles")]
			public static extern void EnumeratePublishedFiles();
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "EnumerateSubscribedFiles")]
			public static extern void EnumerateSubscribedFiles();
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetPublishedFileInfo")]
			public static extern void GetPublishedFileInfo(ulong publishedFileID, uint secondsOld);
			/// <summary>
			/// The details arrive later through OnGotUGCDetails and SteamGotUGCDetailsEvent.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RequestUGCDetails")]
			public static extern void RequestUGCDetails(ulong publishedFileId);
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "UGCDownloadToLocation")]
			public static extern void UGCDownloadToLocation(ulong ugcHandle, [In, MarshalAs(UnmanagedType.LPStr)] string destinationPath, uint priority);
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetUGCDownloadProgress")]
			public static extern void GetUGCDownloadProgress(ulong ugcHandle, out int bytesDownloaded, out int bytesExpected);
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "UnsubscribePublishedFile")]
			public static extern void UnsubscribePublishedFile(ulong publishedFileId);
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetUserPublishedFileAction")]
			public static extern void SetUserPublishedFileAction(ulong publishedFileId, EWorkshopFileAction action);
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "UpdateUserPublishedItemVote")]
			public static extern void UpdateUserPublishedItemVote(ulong publishedFileId, int voteUp);
			/// <summary>
			/// The answer arrives through OnGotUserPublishedItemVoteDetails and its event.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetUserPublishedItemVoteDetails")]
			public static extern void GetUserPublishedItemVoteDetails(ulong publishedFileId);

			/// <summary>
			/// Wraps tags in a native string array for the call. The using block disposes that
			/// array as soon as the native call returns, so its pointer is valid only during the
			/// call. The outcome arrives later through SteamPublishedFileEvent.
			/// </summary>
			public static void PublishFile(uint appId, string name, string previewName, string title, string description, string[] tags, EFileVisibility visibility, EFileType fileType)
			{
				using (SteamParamStringArray tagsArray = new SteamParamStringArray(tags))
				{
					INTERNAL_PublishFile(appId, name, previewName, title, description, tagsArray.Pointer, visibility, fileType);
				}
			}
			/// <summary>
			/// Same pattern as PublishFile; the outcome arrives through SteamUpdatedFileEvent.
			/// </summary>
			public static void UpdatePublishedFile(ulong fileID, string name, string previewName, string title, string description, string[] tags, EFileVisibility visibility)
			{
				using (SteamParamStringArray tagsArray = new SteamParamStringArray(tags))
				{
					INTERNAL_UpdatePublishedFile(fileID, name, previewName, title, description, tagsArray.Pointer, visibility);
				}
			}
		}

		/// <summary>
		/// Stat and achievement calls, keyed by ANSI id strings.
		/// </summary>
		public static class Stats
		{
			/// <summary>
			/// Success or failure of the store comes back through OnUserStatsStored, which raises
			/// one of the two stored events.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CommitStats")]
			public static extern void CommitStats();

			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RequestCurrentStats" )]
			public static extern bool RequestCurrentStats();
			
			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RequestGlobalStats" )]
			public static extern bool RequestGlobalStats( int days );
			
			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetGlobalStatLong" )]
			public static extern long GetGlobalStatLong( [In, MarshalAs( UnmanagedType.LPStr )] string statID );

			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetProgressStat" )]
			public static extern int GetProgressStat([In, MarshalAs(UnmanagedType.LPStr)] string statID);

			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetTimeStat" )]
			public static extern float GetTimeStat( [In, MarshalAs( UnmanagedType.LPStr )] string statID );

			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetProgressStat" )]
			public static extern void SetProgressStat( [In, MarshalAs( UnmanagedType.LPStr )] string statID, int newValue );
			
			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetTimeStat" )]
			public static extern void SetTimeStat( [In, MarshalAs(UnmanagedType.LPStr)] string statID, float minutesPlayed );
			
			/// <summary>
			/// Passing true resets achievements as well as stats.
			/// </summary>
			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ResetAllStats" )]
			public static extern void ResetAllStats( bool achievementsToo );

			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetAchievement" )]
			public static extern void SetAchievement( [In, MarshalAs( UnmanagedType.LPStr )] string achivementID );

			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ClearAchievement" )]
			public static extern void ClearAchievement( [In, MarshalAs( UnmanagedType.LPStr )] string achivementID );

			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "IndicateAchievementProgress" )]
			public static extern bool IndicateAchievementProgress( [In, MarshalAs( UnmanagedType.LPStr )] string achivementID, uint curProgress, uint maxProgress );

			[DllImport( nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetAchievementAndUnlockTime" )]
			public static extern bool GetAchievementAndUnlockTime( [In, MarshalAs( UnmanagedType.LPStr )] string achivementID, [Out]out bool achieved, [Out]out uint unlockTime );

			/// <summary>
			/// Under the Steamworks model, another user's stats must be requested before
			/// GetUserAchievement can report on them.
			/// </summary>
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RequestUserStats")]
			public static extern void RequestUserStats(uint userAccountId);
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetUserAchievement")]
			public static extern bool GetUserAchievement(uint userAccountId, [In, MarshalAs(UnmanagedType.LPStr)] string achievementName, [Out, MarshalAs(UnmanagedType.Bool)]out bool pbAchieved);

			/// <summary>
			/// achieved starts false, and only the out flag is returned. The bool that
			/// GetUserAchievement returns is not checked.
			/// </summary>
			public static bool UserHasAchievement(uint userAccountId, string achievementName)
			{
				bool achieved = false;
				GetUserAchievement(userAccountId, achievementName, out achieved);
				return achieved;
			}

			/// <summary>
			/// Checks the current user by passing the id from GetUserAccountID.
			/// </summary>
			public static bool HasEarnedAchievement(string achievementId)
            {
                return UserHasAchievement(Steam.GetUserAccountID(), achievementId);
            }

		}
		/// <summary>
		/// Keeps the names waiting for lookup, one Leaderboard entry per known board with its
		/// handle and friend scores, and a queue of scores for boards without a handle yet. Lookups
		/// run one at a time through ProcessNextLeaderboard and OnLeaderboardInitialized, and
		/// Update drains the queue once handles arrive.
		/// </summary>
		public static class Leaderboards
		{


			/// <summary>
			/// This is the same list object the caller passed to BeginInitializeLeaderboards, and
			/// it is emptied when all lookups finish.
			/// </summary>
			private static List<LeaderboardInfo> leaderboardNameList = null;
			/// <summary>
			/// Created when the first score is queued. Scores leave in first-in, first-out order.
			/// </summary>
			private static Queue<LeaderboardScore> scoreQueue = null;
			/// <summary>
			/// Position in leaderboardNameList of the lookup in flight; it is -1 before the first
			/// one.
			/// </summary>
			private static int currentLeaderboardIndex = -1;
			/// <summary>
			/// Handle of the friend-score download in flight. DownloadFriendLeaderboardScores sets
			/// it, and OnLeaderboardCompletedDownload reads and clears it.
			/// </summary>
			public static ulong lbHndle = 0;
			/// <summary>
			/// Entries are only ever added. Each hndle stays 0 until its lookup reports, and an
			/// entry's index here is the externID its lookup carries.
			/// </summary>
			public static List<Leaderboard> leaderboardInfoList = null;

			public static List<LeaderboardRequestData> requestDataList = null;

			/// <summary>
			/// True from BeginInitializeLeaderboards until ProcessNextLeaderboard passes the last
			/// name.
			/// </summary>
			public static bool initializingLeaderboards = false;

			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "UploadLeaderboardScore")]
			private static extern void UploadLeaderboardScore(UInt64 handle, Int32 score, bool forceUpdate);

			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetFriendLeaderboardScores")]
			private static extern void GetFriendLeaderboardScores(UInt64 handle);

			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FindLeaderboard")]
			private static extern void FindLeaderboard([In, MarshalAs(UnmanagedType.LPStr)] string leaderboardName, int externID, bool initializingLeaderboard);

			/// <summary>
			/// Adds entries for new names, resets the cursor and starts the first lookup; each
			/// later lookup is started by OnLeaderboardInitialized. With an empty name list, the
			/// completion event fires during this call.
			/// </summary>
			public static void BeginInitializeLeaderboards(ref List<LeaderboardInfo> leaderboardNameList)
			{
				Steam.Leaderboards.leaderboardNameList = leaderboardNameList;
				// Both values are taken before this call adds anything, so the duplicate check
				// below sees only entries from earlier calls.
				bool leaderboardInfoListNeedsSetup  = leaderboardInfoList == null;
				int infoListCount = 0;
				if (leaderboardInfoList == null)
				{
					leaderboardInfoList = new List<Leaderboard>();
				}
				else
				{
					infoListCount = leaderboardInfoList.Count;
				}
				int listLength = Steam.Leaderboards.leaderboardNameList.Count;
				for (int i = 0; i < listLength; ++i)
				{
					bool newLeaderboard = true;
					// An entry is added for each name that no earlier call has added.
					if (!leaderboardInfoListNeedsSetup)
					{
						// Only entries that existed before this call are compared, so a name
						// repeated within leaderboardNameList gets one entry per repetition.
						for (int j = 0; j < infoListCount; ++j)
						{
							if (leaderboardInfoList[j].leaderboardName == leaderboardNameList[i].leaderboardName)
							{
								newLeaderboard = false;
							}
						}
					}

					if (newLeaderboard)
					{
						Leaderboard lbData = new Leaderboard();
						lbData.leaderboardName = leaderboardNameList[i].leaderboardName;
						lbData.levelNum = leaderboardNameList[i].levelNum;
						lbData.campaignType = leaderboardNameList[i].campaignType;

						leaderboardInfoList.Add(lbData);
					}
				}


				// Set to -1 because ProcessNextLeaderboard increments before use, which makes the
				// first lookup index 0.
				initializingLeaderboards = true;
				currentLeaderboardIndex = -1;
				ProcessNextLeaderboard( );
			}

			/// <summary>
			/// leaderboardInfoList must already exist, because it is read without a null check.
			/// Returns the friend scores of the first entry with that name, or null if the name is
			/// unknown or no friend score has been added.
			/// </summary>
			public static List<PlayerScoreInfo> GetLeaderboardScoreList( string leaderboardName )
			{
				int listLength = leaderboardInfoList.Count;
				for ( int i = 0; i < listLength; ++i )
				{
					if ( leaderboardInfoList[ i ].leaderboardName == leaderboardName )
					{
						return leaderboardInfoList[ i ].friendScoreList;
					}

				}

				return null;
			}

			/// <summary>
			/// Looks at the head of the queue on each call and removes it only once its board has a
			/// handle. A score for an unresolved board therefore holds back the ones behind it, and
			/// at most one score is uploaded per call.
			/// </summary>
			public static void Update()
			{
				if(scoreQueue != null && scoreQueue.Count > 0)
				{
					LeaderboardScore newScore = scoreQueue.Peek();
					ulong hndle = GetLeaderboardHandleByName(newScore.leaderboardName);
					if(hndle != 0)
					{
						newScore = scoreQueue.Dequeue();
						// UpdateScore stored the score as ulong, and the cast brings it back to
						// int. Because the handle is now known, UpdateScore uploads instead of
						// queueing again.
						UpdateScore(newScore.leaderboardName, (int)newScore.score, newScore.forceUpdate);
					}
				}
			}

			/// <summary>
			/// externID indexes leaderboardInfoList directly, so it must be in range.
			/// </summary>
			public static void UpdateLeaderboardInfo( int externID, UInt64 hndle )
			{
				Leaderboard lb = leaderboardInfoList[ externID ];
				lb.hndle = hndle;

				// The entry is written back after the change so the new handle shows in the list
				// even when Leaderboard is a value type.
				leaderboardInfoList[ externID ] = lb;
			}

			/// <summary>
			/// Uploads at once when the board has a handle. Otherwise the score is queued, and
			/// Update calls this method again after the handle arrives.
			/// </summary>
			public static void UpdateScore( string leaderboardName, int score, bool forceUpdate )
			{
				ulong hndle = GetLeaderboardHandleByName( leaderboardName );

				if ( hndle != 0 )
				{
					UploadLeaderboardScore( hndle, score, forceUpdate );
				}
				else
				{
					if(hndle == 0)
					{
						LeaderboardScore newScore = new LeaderboardScore();
						newScore.leaderboardName = leaderboardName;
						newScore.score = (ulong)score;
						newScore.forceUpdate = forceUpdate;
						if(scoreQueue == null){
							scoreQueue = new Queue<LeaderboardScore>();
						}
						scoreQueue.Enqueue(newScore);
					}
				}
			}

			/// <summary>
			/// Records the handle in the shared lbHndle before the request. A second call before
			/// completion overwrites it, so only one download should be in flight at a time.
			/// Returns false and sends nothing when the board has no handle yet.
			/// </summary>
			public static bool DownloadFriendLeaderboardScores( LeaderboardInfo leaderboardInfo )
			{
				lbHndle = GetLeaderboardHandleByName( leaderboardInfo.leaderboardName );
				if ( lbHndle != 0 )
				{
					GetFriendLeaderboardScores( lbHndle );
					return true;
				}
				else
				{
					Console.WriteLine( "DOWNLOAD ABORTED: " + leaderboardInfo.leaderboardName + " not initialized." );				  
					return false;
				}
			}

			/// <summary>
			/// Finds the board by handle, then either updates that friend's score or appends a new
			/// entry. An unknown handle only writes to the console.
			/// </summary>
			public static void AddFriendScore( ulong hndle , int score , uint friendSteamID )
			{
				int lbIndex = GetLeaderboardIndexByHandle( hndle );
				if ( lbIndex >= 0 )
				{
					int friendScoreListIndex = GetLeaderboardFriendIndexByAccount( lbIndex, friendSteamID );
					if ( friendScoreListIndex >= 0 ) // Friend score is already in the list, just update score 
					{
						Leaderboard lb = leaderboardInfoList[ lbIndex ];
						PlayerScoreInfo pScore = lb.friendScoreList[ friendScoreListIndex ];
						pScore.score = score;
						// Writing pScore back into the list makes the new score visible even if
						// PlayerScoreInfo is a value type.
						lb.friendScoreList[ friendScoreListIndex ] = pScore;
					}
					else // Account not yet added to list, add to leaderboardInfo's friendScoreList
					{
						PlayerScoreInfo pScore = new PlayerScoreInfo();
						pScore.hndle = hndle;
						pScore.friendSteamID = friendSteamID;
						// The friend's name is fetched from native code only the first time that
						// friend is seen on this board.
						pScore.friendName = GetFriendNameByID( friendSteamID );
						pScore.score = score;
						Leaderboard lb = leaderboardInfoList[ lbIndex ];
						if ( lb.friendScoreList == null )
						{
							lb.friendScoreList = new List<PlayerScoreInfo>( );
						}
						lb.friendScoreList.Add( pScore );
						// The entry is stored back so a newly created friendScoreList stays
						// attached to the list element.
						leaderboardInfoList[ lbIndex ] = lb;
					}
				}
				else
				{
					Console.WriteLine( "TEST MESSAGE: LB NOT FOUND: " + hndle );
				}

			}

			/// <summary>
			/// Advances the cursor. While names remain, it finds the matching entry and calls
			/// FindLeaderboard with that entry's index as externID, and the answer returns through
			/// OnLeaderboardInitialized, which calls this again. With three names, calls at cursor
			/// 0, 1 and 2 start lookups, and the call at cursor 3 clears the names, resets the flag
			/// and raises the completion event.
			/// </summary>
			public static void ProcessNextLeaderboard( )
			{
				currentLeaderboardIndex++;
				if ( currentLeaderboardIndex < leaderboardNameList.Count )
				{
					LeaderboardInfo lbInfo = Steam.Leaderboards.leaderboardNameList[ currentLeaderboardIndex ];
					// The lookup carries the index of the board's entry in leaderboardInfoList.
					int infoIndex = 0;
					// The loop ends because BeginInitializeLeaderboards added an entry for every
					// name in the list.
					while ( leaderboardInfoList[ infoIndex ].leaderboardName != lbInfo.leaderboardName )
						++infoIndex;
					FindLeaderboard( lbInfo.leaderboardName , infoIndex, true );
				}
				else
				{
					Steam.Leaderboards.leaderboardNameList.Clear();
					initializingLeaderboards = false;
					
					if( Steam.SteamLeaderboardInitalizationComplete != null )
						Steam.SteamLeaderboardInitalizationComplete( null , null );
				}
			}

			/// <summary>
			/// Returns the handle of the first entry with that name. It returns 0 both for an
			/// unknown name and for a board whose lookup has not reported.
			/// </summary>
			public static UInt64 GetLeaderboardHandleByName( string leaderboardName )
			{
				if (leaderboardInfoList != null)
				{
					int listLength = leaderboardInfoList.Count;
					for ( int i = 0; i < listLength; ++i )
					{
						if ( leaderboardInfoList[ i ].leaderboardName == leaderboardName )
						{
							return leaderboardInfoList[ i ].hndle;
						}
					}
				}
				return 0;
			}

			/// <summary>
			/// Returns -1 when no entry matches. A handle of 0 would match the first unresolved
			/// entry, but AddFriendScore receives only nonzero handles because the results loop
			/// stops at 0.
			/// </summary>
			public static int GetLeaderboardIndexByHandle( ulong hndle )
			{
				if (leaderboardInfoList != null)
				{
					int listLength = leaderboardInfoList.Count;
					for ( int i = 0; i < listLength; ++i )
					{
						if ( leaderboardInfoList[ i ].hndle == hndle )
						{
							return i;
						}
					}
				}

				return -1;
			}

			/// <summary>
			/// Returns the first matching position, or -1 when the friend is absent or the board
			/// has no friend list yet. In that case AddFriendScore creates the list and stores it
			/// back itself.
			/// </summary>
			public static int GetLeaderboardFriendIndexByAccount( int lbIndex , uint friendSteamID )
			{
				if ( leaderboardInfoList[ lbIndex ].friendScoreList == null )
				{
					Leaderboard lb = leaderboardInfoList[ lbIndex ];
					lb.friendScoreList = new List<PlayerScoreInfo>( );
					return -1;
				}

				int listLength = leaderboardInfoList[ lbIndex ].friendScoreList.Count;
				for ( int i = 0; i < listLength; ++i )
				{
					if ( leaderboardInfoList[ lbIndex ].friendScoreList[ i ].friendSteamID == friendSteamID )
					{
						return i;
					}
				}
				return -1;

			}
		}
		/// <summary>
		/// Reports whether the DLC with the given app id is installed.
		/// </summary>
		public static class DLC
		{
			[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "IsDLCInstalled")]
			public static extern bool IsDLCInstalled(uint appID);
		}
		/// <summary>
		/// Copies the native ANSI name into a managed string; a zero pointer gives null.
		/// </summary>
		public static string GetFriendNameByID( uint friendSteamID )
		{
			IntPtr hGlobal = INTERNAL_GetFriendNameByID( friendSteamID );
			return Marshal.PtrToStringAnsi( hGlobal );
		}

		public static string GetPlayersName()
		{
			IntPtr hGlobal = INTERNAL_GetPlayersName();
			return Marshal.PtrToStringAnsi( hGlobal );
		}

		/// <summary>
		/// Returns null when the friend count is 0. Otherwise it returns one element per friend,
		/// with only friendName filled in. GetFriendCount is called twice, once for the check and
		/// once for the size.
		/// </summary>
		public static Friend[] GetFriendArray()
		{
			if ( GetFriendCount() != 0 )
			{
				Friend[] friendArray = new Friend[ ( int )GetFriendCount() ];
				for ( int i = 0; i < friendArray.Length; ++i )
				{
					friendArray[ i ].friendName = Steam.GetFriendNameByID( Steam.GetFriendByIndex( i ) );
				}
				return friendArray;
			}

			return null;
		}

		/// <summary>
		/// Copies the native ANSI language string into a managed string; a zero pointer gives null.
		/// </summary>
		public static string GetCurrentGameLanguage()
		{
			IntPtr hGlobal = INTERNAL_GetCurrentGameLanguage();
			return Marshal.PtrToStringAnsi(hGlobal);
		}
	}
}
