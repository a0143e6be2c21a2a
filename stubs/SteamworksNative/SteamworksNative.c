/*
 * Stand-in for SteamworksNative.dll, the native bridge between Steamworks.Steam (004_Steamworks)
 * and the Steam client. No Steam client can be had here, so this plain library exports the 70
 * entry points the wrapper imports and answers them from the calls made: stats, achievements,
 * leaderboard scores, workshop files and votes are kept in memory per account, cloud files are
 * real files in the stand-in's folder, and every answer the client would send later is queued
 * and delivered through the callbacks Initialize was handed, on the next RunCallbacks.
 * The signed-in user, the friends, the app id, the language, the cloud quota and the folder come
 * from SteamworksNative.ini beside this library. No controller is connected, the overlay is not
 * enabled and no DLC is bought (only the test-only TestBuyDLC marks one bought).
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

/* bool crosses P/Invoke as a 4-byte int; EResult numbers used here. */
enum { ResultOK = 1, ResultFail = 2, ResultFileNotFound = 9 };

typedef void (*IntCb)(int);
typedef void (*VoidCb)(void);
typedef void (*StatsReceivedCb)(uint64_t gameId, int result, uint32_t account);
typedef void (*TextInputCb)(int submitted, const char *text);
typedef void (*BoardInitializedCb)(int externId, uint64_t handle);
typedef void (*PublishedCb)(int ok, int result, uint64_t id);
typedef void (*UpdatedCb)(int ok, int result);
typedef void (*EnumeratedCb)(int ok, uint64_t *ids, int count);
typedef void (*FileInfoCb)(int ok, uint64_t id, const char *title, const char *description, const char *tags);
typedef void (*UgcDetailsCb)(int result, uint64_t id, const char *title, const char *description, const char *tags,
    uint32_t updated, uint64_t file, const char *fileName, const char *url);
typedef void (*VoteCb)(uint64_t id, int vote);

typedef struct
{
    const char **strings;
    int32_t count;
} SteamParamStringArray;

static struct
{
    IntCb overlay;
    StatsReceivedCb statsReceived;
    IntCb statsStored;
    TextInputCb textInput;
    VoidCb boardFound;
    BoardInitializedCb boardInitialized;
    IntCb friendScores;
    VoidCb friendScoresDone;
    IntCb shared;
    PublishedCb published;
    UpdatedCb updated;
    IntCb deleted;
    EnumeratedCb enumeratedPublished;
    EnumeratedCb enumeratedSubscribed;
    FileInfoCb fileInfo;
    UgcDetailsCb ugcDetails;
    VoteCb vote;
} cb;

/* Settings */
static char settingsPath[1024];
static uint32_t appId, userId, friendIds[32], quota;
static char userName[64], friendNames[32][64], language[32], remoteDir[1024], localDir[1024];
static int friendCount;

/* State kept from the calls */
typedef struct { uint32_t account; char name[128]; int value, stored; float time; } Stat;
typedef struct { uint32_t account; char name[128]; int achieved; uint32_t unlockTime; } Achievement;
typedef struct { uint64_t board; uint32_t account; int score; } Score;
typedef struct { uint32_t account; uint64_t id; int vote; } Vote;
typedef struct
{
    uint64_t id, file;
    uint32_t owner, updated;
    int visibility, type, downloaded;
    char fileName[260], path[1300], title[129], description[8000], tags[1025];
} PublishedFile;

static Stat stats[256];
static Achievement achievements[256];
static char boards[64][128];
static Score scores[1024];
static Vote votes[256];
static PublishedFile files[64];
static uint32_t boughtDlc[16];
static int statCount, achievementCount, boardCount, scoreCount, voteCount, fileCount, dlcCount;
static uint64_t nextFileId, friendResults[100 * 3];
static int friendResultCount;
static int64_t requestId;

/* Answers waiting for the next RunCallbacks */
enum { StatsReceived, StatsStored, BoardFound, FriendScores, Shared, Published, Updated, Deleted,
    EnumeratePublished, EnumerateSubscribed, FileInfo, UgcDetails, VoteDetails };
typedef struct { int kind, ok; int64_t a; uint64_t b; } Pending;
static Pending queue[256];
static int queued;

static void Post(int kind, int ok, int64_t a, uint64_t b)
{
    if (queued < 256)
    {
        queue[queued++] = (Pending){ kind, ok, a, b };
    }
}

static int MakeDirs(const char *path)
{
    char p[1024];
    struct stat st;
    snprintf(p, sizeof p, "%s", path);
    for (char *s = p + 1; *s; s++)
    {
        if (*s == '/')
        {
            *s = 0;
            mkdir(p, 0755);
            *s = '/';
        }
    }
    mkdir(p, 0755);
    return stat(p, &st) == 0 && S_ISDIR(st.st_mode);
}

/* "<account id> <persona name>" */
static uint32_t ParseAccount(char *value, char *name)
{
    char *end;
    uint32_t id = (uint32_t)strtoul(value, &end, 10);
    snprintf(name, 64, "%s", end + strspn(end, " \t"));
    return id;
}

static int LoadSettings(void)
{
    char path[1024], line[1200], folder[900] = "";
    FILE *f;
    Dl_info info;
    if (settingsPath[0])
    {
        snprintf(path, sizeof path, "%s", settingsPath);
    }
    else
    {
        dladdr((void *)LoadSettings, &info);
        snprintf(path, sizeof path - 32, "%s", info.dli_fname);
        strcpy(strrchr(path, '/') ? strrchr(path, '/') + 1 : path, "SteamworksNative.ini");
    }
    if (!(f = fopen(path, "r")))
    {
        return 0;
    }
    appId = userId = quota = 0;
    friendCount = 0;
    language[0] = 0;
    while (fgets(line, sizeof line, f))
    {
        char *value = strchr(line, '=');
        if (line[0] == '#' || !value)
        {
            continue;
        }
        *value++ = 0;
        value[strcspn(value, "\r\n")] = 0;
        if (!strcmp(line, "appid"))
            appId = (uint32_t)strtoul(value, NULL, 10);
        else if (!strcmp(line, "user"))
            userId = ParseAccount(value, userName);
        else if (!strcmp(line, "friend") && friendCount < 32)
            friendIds[friendCount] = ParseAccount(value, friendNames[friendCount]), friendCount++;
        else if (!strcmp(line, "language"))
            snprintf(language, sizeof language, "%s", value);
        else if (!strcmp(line, "quota"))
            quota = (uint32_t)strtoul(value, NULL, 10);
        else if (!strcmp(line, "folder"))
            snprintf(folder, sizeof folder, "%s", value);
    }
    fclose(f);
    if (!folder[0])
    {
        snprintf(folder, sizeof folder, "%s/.local/share/SteamworksNative/%u/%u",
            getenv("HOME") ? getenv("HOME") : "/tmp", userId, appId);
    }
    snprintf(remoteDir, sizeof remoteDir, "%s/remote", folder);
    snprintf(localDir, sizeof localDir, "%s/local", folder);
    return appId != 0 && userId != 0 && MakeDirs(remoteDir) && MakeDirs(localDir);
}

static int IsUserOrFriend(uint32_t account)
{
    for (int i = 0; i < friendCount; i++)
    {
        if (friendIds[i] == account)
            return 1;
    }
    return account == userId;
}

static Stat *FindStat(const char *name, int create)
{
    for (int i = 0; i < statCount; i++)
    {
        if (stats[i].account == userId && !strcmp(stats[i].name, name))
            return &stats[i];
    }
    if (!create || statCount == 256)
        return NULL;
    stats[statCount] = (Stat){ userId };
    snprintf(stats[statCount].name, sizeof stats[0].name, "%s", name);
    return &stats[statCount++];
}

static Achievement *FindAchievement(uint32_t account, const char *name, int create)
{
    for (int i = 0; i < achievementCount; i++)
    {
        if (achievements[i].account == account && !strcmp(achievements[i].name, name))
            return &achievements[i];
    }
    if (!create || achievementCount == 256)
        return NULL;
    achievements[achievementCount] = (Achievement){ account };
    snprintf(achievements[achievementCount].name, sizeof achievements[0].name, "%s", name);
    return &achievements[achievementCount++];
}

static PublishedFile *FindFile(uint64_t id, uint64_t file)
{
    for (int i = 0; i < fileCount; i++)
    {
        if ((id && files[i].id == id) || (file && files[i].file == file))
            return &files[i];
    }
    return NULL;
}

static const char *CloudPath(const char *name)
{
    static char path[1300];
    snprintf(path, sizeof path, "%s/%s", remoteDir, name);
    return path;
}

static int CloudBytesFree(void)
{
    long used = 0;
    struct dirent *e;
    struct stat st;
    DIR *d = opendir(remoteDir);
    while (d && (e = readdir(d)))
    {
        if (stat(CloudPath(e->d_name), &st) == 0 && S_ISREG(st.st_mode))
            used += st.st_size;
    }
    if (d)
        closedir(d);
    return (int)(quota - used);
}

/* Null strings leave a field as it was, so PublishFile and UpdatePublishedFile share this. */
static void SetFileFields(PublishedFile *f, const char *name, const char *title, const char *description,
    const SteamParamStringArray *tags, int visibility)
{
    if (name)
    {
        snprintf(f->fileName, sizeof f->fileName, "%s", name);
        snprintf(f->path, sizeof f->path, "%s", CloudPath(name));
    }
    if (title)
        snprintf(f->title, sizeof f->title, "%s", title);
    if (description)
        snprintf(f->description, sizeof f->description, "%s", description);
    if (tags && tags->strings)
    {
        f->tags[0] = 0;
        for (int i = 0; i < tags->count; i++)
        {
            if (tags->strings[i])
            {
                size_t n = strlen(f->tags);
                snprintf(f->tags + n, sizeof f->tags - n, "%s%s", n ? "," : "", tags->strings[i]);
            }
        }
    }
    f->visibility = visibility;
    f->updated = (uint32_t)time(NULL);
}

static void Deliver(const Pending *p)
{
    uint64_t ids[64];
    int n = 0;
    PublishedFile *f;
    switch (p->kind)
    {
    case StatsReceived:
        cb.statsReceived(appId, p->ok ? ResultOK : ResultFail, (uint32_t)p->a);
        break;
    case StatsStored:
        cb.statsStored(p->ok);
        break;
    case BoardFound:
        if (p->ok)
            cb.boardInitialized((int)p->a, p->b);
        else
            cb.boardFound();
        break;
    case FriendScores:
        friendResultCount = 0;
        for (int i = 0; i < scoreCount && friendResultCount < 100; i++)
        {
            if (scores[i].board == p->b && IsUserOrFriend(scores[i].account))
            {
                friendResults[friendResultCount * 3] = p->b;
                friendResults[friendResultCount * 3 + 1] = (uint64_t)(int64_t)scores[i].score;
                friendResults[friendResultCount * 3 + 2] = scores[i].account;
                friendResultCount++;
            }
        }
        cb.friendScores(friendResultCount);
        cb.friendScoresDone();
        break;
    case Shared:
        cb.shared(p->ok);
        break;
    case Published:
        cb.published(p->ok, p->ok ? ResultOK : ResultFileNotFound, p->b);
        break;
    case Updated:
        cb.updated(p->ok, p->ok ? ResultOK : ResultFileNotFound);
        break;
    case Deleted:
        cb.deleted(p->ok);
        break;
    case EnumeratePublished:
        for (int i = 0; i < fileCount && n < 64; i++)
        {
            if (files[i].id && files[i].owner == userId)
                ids[n++] = files[i].id;
        }
        cb.enumeratedPublished(1, ids, n);
        break;
    case EnumerateSubscribed:
        /* Nothing here subscribes to a file, so the list is empty. */
        cb.enumeratedSubscribed(1, ids, 0);
        break;
    case FileInfo:
        if ((f = FindFile(p->b, 0)))
            cb.fileInfo(1, f->id, f->title, f->description, f->tags);
        else
            cb.fileInfo(0, p->b, NULL, NULL, NULL);
        break;
    case UgcDetails:
        if ((f = FindFile(p->b, 0)))
            cb.ugcDetails(ResultOK, f->id, f->title, f->description, f->tags, f->updated, f->file, f->fileName, "");
        else
            cb.ugcDetails(ResultFileNotFound, p->b, "", "", "", 0, 0, "", "");
        break;
    case VoteDetails:
        for (int i = 0; i < voteCount; i++)
        {
            if (votes[i].account == userId && votes[i].id == p->b)
                n = votes[i].vote;
        }
        cb.vote(p->b, n);
        break;
    }
}

/* Steam client */

int Initialize(IntCb overlay, StatsReceivedCb statsReceived, IntCb statsStored, TextInputCb textInput,
    VoidCb boardFound, BoardInitializedCb boardInitialized, IntCb friendScores, VoidCb friendScoresDone,
    IntCb shared, PublishedCb published, UpdatedCb updated, IntCb deleted, EnumeratedCb enumeratedPublished,
    EnumeratedCb enumeratedSubscribed, FileInfoCb fileInfo, UgcDetailsCb ugcDetails, VoteCb vote)
{
    if (!LoadSettings())
        return 0;
    cb.overlay = overlay;
    cb.statsReceived = statsReceived;
    cb.statsStored = statsStored;
    cb.textInput = textInput;
    cb.boardFound = boardFound;
    cb.boardInitialized = boardInitialized;
    cb.friendScores = friendScores;
    cb.friendScoresDone = friendScoresDone;
    cb.shared = shared;
    cb.published = published;
    cb.updated = updated;
    cb.deleted = deleted;
    cb.enumeratedPublished = enumeratedPublished;
    cb.enumeratedSubscribed = enumeratedSubscribed;
    cb.fileInfo = fileInfo;
    cb.ugcDetails = ugcDetails;
    cb.vote = vote;
    queued = 0;
    return 1;
}

/* Answers posted while these run wait for the next call, as the client's would. */
void RunCallbacks(void)
{
    int count = queued;
    for (int i = 0; i < count; i++)
        Deliver(&queue[i]);
    /* A handler that shut down or signed in again has emptied the queue already. */
    if (queued > count)
        memmove(queue, queue + count, (queued - count) * sizeof(Pending));
    queued = queued > count ? queued - count : 0;
}

void Shutdown(void)
{
    queued = 0;
}

uint32_t GetAppID(void) { return appId; }
int64_t GetNextRequestID(void) { return ++requestId; }
const char *GetCurrentGameLanguage(void) { return language; }

/* Overlay: not enabled, so nothing opens and no text input is shown. */
int IsOverlayEnabled(void) { return 0; }
void ActivateFriendsOverlay(void) { }
void ActivateStatsOverlay(void) { }
void ActivateWebPage(const char *url) { }
void OpenFullGameStorePage(uint32_t app) { }
int ShowGamepadTextInput(int password, int multipleLines, const char *description, uint32_t charMax) { return 0; }

/* User and friends */

uint32_t GetUserAccountID(void) { return userId; }
const char *GetPlayersName(void) { return userName; }
uint32_t GetFriendCount(void) { return (uint32_t)friendCount; }

uint32_t GetFriendByIndex(int index)
{
    return index >= 0 && index < friendCount ? friendIds[index] : 0;
}

const char *GetFriendNameByID(uint32_t account)
{
    for (int i = 0; i < friendCount; i++)
    {
        if (friendIds[i] == account)
            return friendNames[i];
    }
    return account == userId ? userName : "";
}

/* No one has set an avatar, so there is no image. */
uint32_t GetSmallFriendAvatar(uint32_t account) { return 0; }
uint32_t GetMediumFriendAvatar(uint32_t account) { return 0; }
uint32_t GetLargeFriendAvatar(uint32_t account) { return 0; }

int GetImageSize(uint32_t image, uint32_t *width, uint32_t *height)
{
    *width = *height = 0;
    return 0;
}

int GetImageRGBA(uint32_t image, uint8_t *dest, uint32_t size) { return 0; }

/* Stats and achievements */

int RequestCurrentStats(void)
{
    Post(StatsReceived, 1, userId, 0);
    return 1;
}

void RequestUserStats(uint32_t account)
{
    Post(StatsReceived, IsUserOrFriend(account), account, 0);
}

/* Global stats are the sums of the committed values, which are always at hand here. */
int RequestGlobalStats(int days) { return 1; }

int64_t GetGlobalStatLong(const char *name)
{
    int64_t sum = 0;
    for (int i = 0; i < statCount; i++)
    {
        if (!strcmp(stats[i].name, name))
            sum += stats[i].stored;
    }
    return sum;
}

void CommitStats(void)
{
    for (int i = 0; i < statCount; i++)
    {
        if (stats[i].account == userId)
            stats[i].stored = stats[i].value;
    }
    Post(StatsStored, 1, 0, 0);
}

int GetProgressStat(const char *name)
{
    Stat *s = FindStat(name, 0);
    return s ? s->value : 0;
}

float GetTimeStat(const char *name)
{
    Stat *s = FindStat(name, 0);
    return s ? s->time : 0;
}

void SetProgressStat(const char *name, int value)
{
    Stat *s = FindStat(name, 1);
    if (s)
        s->value = value;
}

void SetTimeStat(const char *name, float minutes)
{
    Stat *s = FindStat(name, 1);
    if (s)
        s->time = minutes;
}

void ResetAllStats(int achievementsToo)
{
    for (int i = 0; i < statCount; i++)
    {
        if (stats[i].account == userId)
            stats[i].value = 0, stats[i].time = 0;
    }
    for (int i = 0; i < achievementCount && achievementsToo; i++)
    {
        if (achievements[i].account == userId)
            achievements[i].achieved = 0, achievements[i].unlockTime = 0;
    }
}

void SetAchievement(const char *name)
{
    Achievement *a = FindAchievement(userId, name, 1);
    if (a && !a->achieved)
        a->achieved = 1, a->unlockTime = (uint32_t)time(NULL);
}

void ClearAchievement(const char *name)
{
    Achievement *a = FindAchievement(userId, name, 0);
    if (a)
        a->achieved = 0, a->unlockTime = 0;
}

int IndicateAchievementProgress(const char *name, uint32_t current, uint32_t max)
{
    Achievement *a = FindAchievement(userId, name, 0);
    return !(a && a->achieved) && current < max;
}

int GetAchievementAndUnlockTime(const char *name, int *achieved, uint32_t *unlockTime)
{
    Achievement *a = FindAchievement(userId, name, 0);
    *achieved = a && a->achieved;
    *unlockTime = a ? a->unlockTime : 0;
    return 1;
}

/* Known only for the user and friends; a friend's are those set while signed in as that friend. */
int GetUserAchievement(uint32_t account, const char *name, int *achieved)
{
    Achievement *a = FindAchievement(account, name, 0);
    *achieved = a && a->achieved;
    return IsUserOrFriend(account);
}

/* Leaderboards */

/* A board comes into being when first asked for by name; its handle is its place plus one. */
void FindLeaderboard(const char *name, int externId, int initializing)
{
    int i = 0;
    while (i < boardCount && strcmp(boards[i], name))
        i++;
    if (i == boardCount && boardCount < 64)
        snprintf(boards[boardCount++], sizeof boards[0], "%s", name);
    Post(BoardFound, initializing, externId, (uint64_t)i + 1);
}

/* A board keeps each account's best (highest) score unless the upload forces an update. */
void UploadLeaderboardScore(uint64_t handle, int32_t score, int forceUpdate)
{
    int i = 0;
    while (i < scoreCount && !(scores[i].board == handle && scores[i].account == userId))
        i++;
    if (i == scoreCount && scoreCount < 1024)
        scores[scoreCount++] = (Score){ handle, userId, score };
    else if (i < scoreCount && (forceUpdate || score > scores[i].score))
        scores[i].score = score;
}

void GetFriendLeaderboardScores(uint64_t handle)
{
    Post(FriendScores, 1, 0, handle);
}

/* Triples of board handle, score and account, gathered when the download was answered. */
void FillFriendResults(uint64_t *results, int count)
{
    if (count > friendResultCount)
        count = friendResultCount;
    memcpy(results, friendResults, count * 3 * sizeof(uint64_t));
}

/* Cloud files: real files in the remote folder under the stand-in's folder. */

int IsCloudEnabled(void) { return remoteDir[0] != 0; }

int FileExists(const char *name) { return access(CloudPath(name), F_OK) == 0; }

int GetFileSize(const char *name)
{
    struct stat st;
    return stat(CloudPath(name), &st) == 0 ? (int)st.st_size : 0;
}

int WriteFile(const char *name, const void *data, int count)
{
    FILE *f;
    size_t written;
    if (count > CloudBytesFree() + GetFileSize(name) || !(f = fopen(CloudPath(name), "wb")))
        return 0;
    written = fwrite(data, 1, count, f);
    return fclose(f) == 0 && written == (size_t)count;
}

int ReadFile(const char *name, void *data, int count)
{
    FILE *f = fopen(CloudPath(name), "rb");
    int read = 0;
    if (f)
    {
        read = (int)fread(data, 1, count, f);
        fclose(f);
    }
    return read;
}

int DeleteFile(const char *name) { return unlink(CloudPath(name)) == 0; }

void ShareFile(const char *name) { Post(Shared, FileExists(name), 0, 0); }

int GetByteQuota(int *total, int *available)
{
    *total = (int)quota;
    *available = CloudBytesFree();
    return 1;
}

const char *GetUserDataFolder(void) { return localDir; }

/* Workshop */

void PublishFile(uint32_t app, const char *name, const char *preview, const char *title, const char *description,
    const SteamParamStringArray *tags, int visibility, int type)
{
    PublishedFile *f = &files[fileCount];
    if (fileCount == 64 || !name || !FileExists(name))
    {
        Post(Published, 0, 0, 0);
        return;
    }
    memset(f, 0, sizeof *f);
    f->id = ++nextFileId;
    f->file = ++nextFileId;
    f->owner = userId;
    f->type = type;
    SetFileFields(f, name, title, description, tags, visibility);
    fileCount++;
    Post(Published, 1, 0, f->id);
}

void UpdatePublishedFile(uint64_t id, const char *name, const char *preview, const char *title, const char *description,
    const SteamParamStringArray *tags, int visibility)
{
    PublishedFile *f = FindFile(id, 0);
    int ok = f && f->owner == userId && (!name || FileExists(name));
    if (ok)
        SetFileFields(f, name, title, description, tags, visibility);
    Post(Updated, ok, 0, 0);
}

void DeletePublishedFile(uint64_t id)
{
    PublishedFile *f = FindFile(id, 0);
    int ok = f && f->owner == userId;
    if (ok)
        f->id = f->file = 0;
    Post(Deleted, ok, 0, 0);
}

void EnumeratePublishedFiles(void) { Post(EnumeratePublished, 1, 0, 0); }
void EnumerateSubscribedFiles(void) { Post(EnumerateSubscribed, 1, 0, 0); }
void GetPublishedFileInfo(uint64_t id, uint32_t secondsOld) { Post(FileInfo, 1, 0, id); }
void RequestUGCDetails(uint64_t id) { Post(UgcDetails, 1, 0, id); }

void UGCDownloadToLocation(uint64_t file, const char *destination, uint32_t priority)
{
    PublishedFile *f = FindFile(0, file);
    FILE *in = f ? fopen(f->path, "rb") : NULL, *out = in ? fopen(destination, "wb") : NULL;
    char buffer[4096];
    size_t n;
    while (out && (n = fread(buffer, 1, sizeof buffer, in)) > 0)
        f->downloaded += (int)fwrite(buffer, 1, n, out);
    if (out)
        fclose(out);
    if (in)
        fclose(in);
}

void GetUGCDownloadProgress(uint64_t file, int *downloaded, int *expected)
{
    PublishedFile *f = FindFile(0, file);
    struct stat st;
    *downloaded = f ? f->downloaded : 0;
    *expected = f && stat(f->path, &st) == 0 ? (int)st.st_size : 0;
}

/* Nothing is subscribed, and the played/completed marks are never read back. */
void UnsubscribePublishedFile(uint64_t id) { }
void SetUserPublishedFileAction(uint64_t id, int action) { }

void UpdateUserPublishedItemVote(uint64_t id, int voteUp)
{
    int i = 0;
    while (i < voteCount && !(votes[i].account == userId && votes[i].id == id))
        i++;
    if (i < 256)
    {
        votes[i] = (Vote){ userId, id, voteUp ? 1 : 2 };
        voteCount += i == voteCount;
    }
}

void GetUserPublishedItemVoteDetails(uint64_t id) { Post(VoteDetails, 1, 0, id); }

/* Controller: none is connected. */

int ControllerInit(const char *configPath) { return 1; }
int ControllerShutdown(void) { return 1; }
void ControllerRunFrame(void) { }
int GetControllerState(uint32_t index, void *state) { return 0; }
void TriggerHapticPulse(uint32_t index, int pad, uint16_t durationMicroSec) { }
void SetOverrideMode(const char *mode) { }

/* DLC: none is bought. */

int IsDLCInstalled(uint32_t app)
{
    for (int i = 0; i < dlcCount; i++)
    {
        if (boughtDlc[i] == app)
            return 1;
    }
    return 0;
}

/* Test-only: read the settings from this file at the next Initialize, instead of the one beside the library. */
void TestUseSettingsFile(const char *path)
{
    snprintf(settingsPath, sizeof settingsPath, "%s", path ? path : "");
}

/* Test-only: marks a DLC bought, the one way IsDLCInstalled answers true. */
void TestBuyDLC(uint32_t app)
{
    if (dlcCount < 16)
        boughtDlc[dlcCount++] = app;
}
