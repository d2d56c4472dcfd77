/*
 * Keeps an in-memory model of cloud drives, each with a tree of entries, along with shares, a
 * trash list, mounts, backup plans and a queue of transfer jobs. The constructor and
 * SeedDriveSpace fill it with sample data. Enqueue works out each job's drives from its path
 * prefixes and wraps upload commits so that each day's upload volume is counted. AllocateBandwidth
 * sets GrantedRate for running jobs, and Transfer.Advance uses that rate to move Percent and runs
 * Commit at 100 %. Commits check again that their folder is still in Folders, because the tree can
 * change while a job waits.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;

namespace dramelio
{
    /// <summary>
    /// A file or folder. Paths join names with " / " and a root's path is its name, because
    /// Workspace.Enqueue matches drives by that prefix. Sizes are decimal MB.
    /// </summary>
    sealed class Entry
    {
        public string Name, Note = "", Sample;
        public Entry Parent;
        public Drive RootDrive;
        public readonly List<Entry> Children = new();
        public readonly List<string> Tags = new();
        public bool IsFolder, Starred, Pinned, Hidden;
        public int LockHours;
        public double SizeMB;
        public DateTime Modified = DateTime.Now;
        public DateTime? Opened;
        /// <summary>
        /// Only a root has RootDrive set, by AddDrive or Publish, so every other entry finds its
        /// drive by walking up through Parent.
        /// </summary>
        public Drive Drive => Parent == null ? RootDrive : Parent.Drive;
        /// <summary>
        /// For example, a folder "项目文档" under the root "OneDrive" gives "OneDrive / 项目文档".
        /// </summary>
        public string Path => Parent == null ? Name : Parent.Path + " / " + Name;
        /// <summary>
        /// Recursive, so an empty folder gives 0.
        /// </summary>
        public double BytesMB => IsFolder ? Children.Sum(c => c.BytesMB) : SizeMB;
        /// <summary>
        /// For example, 84.2 gives "84.2 MB" and 1860 gives "1.86 GB".
        /// </summary>
        public string Size => FormatSize(BytesMB);
        /// <summary>
        /// The extension is upper case without its dot, for example "a.mp4" gives "MP4", and
        /// Category matches on it; a name with no extension gives "".
        /// </summary>
        public string Extension => IsFolder ? "" : System.IO.Path.GetExtension(Name).TrimStart('.').ToUpperInvariant();
        public string Kind => Workspace.Category(this);
        /// <summary>
        /// 1 GB is 1000 MB; below 1 MB the size shows in KB.
        /// </summary>
        public static string FormatSize(double mb) => mb >= 1000 ? (mb / 1000).ToString("0.##") + " GB" : mb >= 1 ? mb.ToString("0.#") + " MB" : Math.Ceiling(mb * 1000) + " KB";
        /// <summary>
        /// A folder keeps its whole name; a file loses its extension.
        /// </summary>
        public static string Stem(Entry entry) => entry.IsFolder ? entry.Name : System.IO.Path.GetFileNameWithoutExtension(entry.Name);
        /// <summary>
        /// Names compare without regard to case; except is left out, so an item never clashes with
        /// itself.
        /// </summary>
        public bool Has(string name, Entry except = null) => Children.Any(c => c != except && c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        public Entry Add(string name, bool folder, double size = 0) => Add(new Entry { Name = name, IsFolder = folder, SizeMB = size });
        /// <summary>
        /// This does not check for clashing names; callers check with Has or AvailableName first.
        /// </summary>
        public Entry Add(Entry entry) { entry.Parent = this; Children.Add(entry); return entry; }
        /// <summary>
        /// Copies the content (name, size, sample, tags, note, time) of the whole tree, but not the
        /// user's marks such as stars, pins, locks or the opened time.
        /// </summary>
        public Entry CopyInto(Entry parent)
        {
            // The copy is attached before its children are copied, so each child copy lands under
            // it. It gets no RootDrive and so takes its drive from the new parent.
            var copy = parent.Add(new Entry { Name = Name, IsFolder = IsFolder, SizeMB = SizeMB, Sample = Sample, Note = Note, Modified = Modified });
            copy.Tags.AddRange(Tags);
            foreach (var child in Children) child.CopyInto(copy);
            return copy;
        }
        /// <summary>
        /// True for the entry itself and for anything below it.
        /// </summary>
        public bool Contains(Entry entry) { for (var e = entry; e != null; e = e.Parent) if (e == this) return true; return false; }
        /// <summary>
        /// Depth first, each folder before its contents.
        /// </summary>
        public IEnumerable<Entry> Descendants() => Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
        /// <summary>
        /// Comparison is case sensitive, so "A" and "a" are kept as two tags.
        /// </summary>
        public void Label(string tag) { if (!Tags.Contains(tag)) Tags.Add(tag); }
        public void Unlabel(string tag) => Tags.Remove(tag);
        /// <summary>
        /// This does not check for clashes with siblings; callers use Has with except for that.
        /// </summary>
        public void Rename(string name) { Name = name; Modified = DateTime.Now; }
    }
    /// <summary>
    /// Capacity is in TB, and 1 TB is 1,000,000 MB. Only the 115 provider offers cloud downloads
    /// and sharing.
    /// </summary>
    sealed class Drive
    {
        public string Name, Provider, Role, Hue;
        /// <summary>
        /// In TB; SpaceMB and UsedMB turn them into MB, for example a Total of 5 gives 5,000,000
        /// MB.
        /// </summary>
        public double Used, Total;
        public Entry Root;
        /// <summary>
        /// Both flags test the same provider string, so a drive has both or neither.
        /// </summary>
        public bool CloudTasks => Provider == "115 网盘";
        public bool Sharing => Provider == "115 网盘";
        public double SpaceMB => Total * 1_000_000;
        public double UsedMB => Used * 1_000_000;
    }
    /// <summary>
    /// A queued job. The pages bind Percent, PercentLabel and SpeedLabel, and Changed tells them
    /// to read again.
    /// </summary>
    sealed class Transfer : INotifyPropertyChanged
    {
        public string Name, Kind, Source, Target, State, Reason = "", RemoteLink;
        /// <summary>
        /// Rate is the job's own top speed in MB/s. GrantedRate is what AllocateBandwidth last
        /// allowed, and it is the only rate Advance uses.
        /// </summary>
        public double SizeMB, Rate, GrantedRate;
        /// <summary>
        /// For uploads, ReadyAt is the enqueue time plus Admin.UploadDelay; every other kind gets
        /// DateTime.MinValue and so is ready at once.
        /// </summary>
        public DateTime ReadyAt, Created = DateTime.Now;
        /// <summary>
        /// Runs at 100 %: null means success, any other string is the rejection.
        /// </summary>
        public Func<string> Commit;
        /// <summary>
        /// Set by Enqueue from path prefixes; a local side such as "本机" matches no drive and stays
        /// null.
        /// </summary>
        public Drive SourceDrive, TargetDrive;
        /// <summary>
        /// Set by QueueRemote so that later remote jobs into the same folder can avoid this job's
        /// name.
        /// </summary>
        public Entry Destination;
        public double Percent { get; set; }
        public string Route => Source + " → " + Target;
        public string PercentLabel => Percent.ToString("0") + "%";
        /// <summary>
        /// A running job without bandwidth waits for its upload delay or for a free upload slot.
        /// </summary>
        public string SpeedLabel => State != "进行中" ? "" : GrantedRate > 0 ? GrantedRate.ToString("0.#") + " MB/s" : "排队中";
        public event PropertyChangedEventHandler PropertyChanged;
        public void Changed() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
        /// <summary>
        /// Moves a running job by GrantedRate × seconds. True only on the call that finishes it.
        /// </summary>
        public bool Advance(double seconds)
        {
            if (State != "进行中" || GrantedRate <= 0) return false;
            // For example, 220 MB at 12 MB/s for one second adds 12 × 1 × 100 / 220 ≈ 5.45 points,
            // and the total is capped at 100.
            Percent = Math.Min(100, Percent + GrantedRate * seconds * 100 / SizeMB);
            if (Percent < 100) { Changed(); return false; }
            // A null Commit gives an empty Reason and so succeeds. Commit runs once, because the
            // state set next stops the check at the top from passing again.
            Reason = Commit?.Invoke() ?? "";
            State = Reason.Length == 0 ? "已完成" : "失败";
            Changed();
            return true;
        }
    }
    sealed class Mount { public string Name, Letter, Type; public Entry Source; public bool Active, Auto, ReadOnly; }
    /// <summary>
    /// ActiveJob links the plan to its running transfer, if one has been set.
    /// </summary>
    sealed class Backup { public string Name, Schedule, LastRun; public Entry Source, Target; public Transfer ActiveJob; }
    /// <summary>
    /// Path is the parent's path at deletion, kept for display; OriginalParent is what Restore
    /// tries first.
    /// </summary>
    sealed class RemovedFile { public Entry File, OriginalParent; public Drive Drive; public string Path; public DateTime Deleted = DateTime.Now; }
    /// <summary>
    /// Uploaded maps a day's midnight to the MB uploaded that day; Enqueue writes it and UploadedOn
    /// reads it.
    /// </summary>
    sealed class DriveOptions { public int DailyUploadGB; public readonly Dictionary<DateTime, double> Uploaded = new(); public string ShareDays = "7 天"; public bool SkipDuplicate = true; public Entry RemoteFolder; }
    sealed class Workspace
    {
        public readonly List<Share> Shares = new();
        public readonly List<RemovedFile> Trash = new();
        /// <summary>
        /// Filled lazily by Options, so each drive gets its options on first use.
        /// </summary>
        readonly Dictionary<Drive, DriveOptions> driveOptions = new();
        public Drive Studio { get; private set; }
        /// <summary>
        /// day.Date drops the time, so any moment in a day finds that day's total; days with no
        /// entry give 0.
        /// </summary>
        public double UploadedOn(Drive d, DateTime day) => Options(d).Uploaded.TryGetValue(day.Date, out var v) ? v : 0;
        public DriveOptions Options(Drive drive) { if (!driveOptions.TryGetValue(drive, out var o)) driveOptions.Add(drive, o = new()); return o; }
        public readonly List<Drive> Drives = new();
        public readonly List<Transfer> Jobs = new();
        public readonly List<Mount> Mounts = new();
        public readonly List<Backup> Plans = new();
        public readonly Journal Journal = new();
        public readonly AdminState Admin = new();
        public DesktopPreferences Preferences = new();
        /// <summary>
        /// Anything that is not a folder and whose extension is not listed, including a file with
        /// no extension, falls to the last group.
        /// </summary>
        public static string Category(Entry f)
        {
            if (f.IsFolder) return "文件夹";
            return f.Extension switch
            {
                "MP4" or "WMV" or "MKV" or "MOV" => "视频",
                "WAV" or "MP3" or "M4A" or "FLAC" => "音频",
                "PNG" or "JPG" or "JPEG" or "WEBP" => "图片",
                "PDF" or "DOC" or "TXT" or "DOCX" or "XLSX" or "MD" => "文档",
                "EXE" or "MSI" or "APK" or "MSIX" => "应用",
                "ZIP" or "RAR" or "7Z" => "压缩包",
                _ => "其他"
            };
        }
        /// <summary>
        /// Returns name if it is free, otherwise adds " (2)", " (3)" and so on before the
        /// extension. For example, with "a.png" taken the result is "a (2).png". Names in pending
        /// count as taken, and like Has the comparison ignores case. A folder keeps its whole name
        /// as the stem, so a folder "v1.0" becomes "v1.0 (2)".
        /// </summary>
        public static string AvailableName(Entry parent, string name, bool directory, IEnumerable<string> pending = null)
        {
            string ext = directory ? "" : System.IO.Path.GetExtension(name), stem = name.Substring(0, name.Length - ext.Length), result = name;
            var used = new HashSet<string>(pending ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            for (int i = 2; parent.Has(result) || used.Contains(result); i++) result = stem + " (" + i + ")" + ext;
            return result;
        }
        public Share Publish(Drive drive, IList<Entry> files, string code, string duration)
        {
            // A separate root bound to the drive holds copies, so later edits to the originals do
            // not change the share.
            var root = new Entry { Name = "分享内容", IsFolder = true, RootDrive = drive };
            foreach (var file in files) file.CopyInto(root);
            // files must hold at least one entry, since files[0] names the share; more entries add
            // a count. The Id is the first 12 hex digits of a new GUID.
            Share share = new() { Drive = drive, Contents = root, Id = Guid.NewGuid().ToString("N").Substring(0, 12), Code = code, Name = files[0].Name + (files.Count > 1 ? " 等 " + files.Count + " 项" : "") };
            share.Expires = Expiry(duration);
            // Added at the front, so the newest share is first.
            Shares.Insert(0, share);
            return share;
        }
        /// <summary>
        /// "长期" gives no expiry, "30 天" gives 30 days, "1 天" gives 1 day, and any other value gives
        /// 7 days.
        /// </summary>
        public static DateTime? Expiry(string days) => days == "长期" ? null : DateTime.Now.AddDays(days == "30 天" ? 30 : days == "1 天" ? 1 : 7);
        /// <summary>
        /// Roots, and entries their parent does not list, are ignored. Parent is left set, so
        /// f.Drive and OriginalParent still resolve after removal.
        /// </summary>
        public void Recycle(Entry f) { if (f.Parent == null || !f.Parent.Children.Remove(f)) return; Trash.Insert(0, new() { File = f, OriginalParent = f.Parent, Path = f.Parent.Path, Drive = f.Drive }); }
        /// <summary>
        /// The file goes back to its old folder only if that folder is still in Folders and on the
        /// same drive; otherwise it goes to the drive root. It is renamed there if its name
        /// clashes.
        /// </summary>
        public Entry Restore(RemovedFile item) { var parent = Folders.Contains(item.OriginalParent) && item.OriginalParent.Drive == item.Drive ? item.OriginalParent : item.Drive.Root; item.File.Name = AvailableName(parent, item.File.Name, item.File.IsFolder); item.File.Parent = parent; parent.Children.Add(item.File); Trash.Remove(item); return parent; }
        public Transfer QueueRemote(string link, Entry target, string displayName = null)
        {
            var targetDrive = target.Drive;
            string name = displayName;
            if (name == null && link.StartsWith("ed2k://|file|", StringComparison.OrdinalIgnoreCase)) name = Uri.UnescapeDataString(link.Split('|')[2]);
            else if (name == null && Uri.TryCreate(link, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https" || uri.Scheme == "ftp")) name = Uri.UnescapeDataString(uri.Segments.LastOrDefault() ?? "");
            // An empty name, a trailing dot or an invalid character, such as the '/' left by a URL
            // that ends in a slash, falls back to a random .bin name.
            if (string.IsNullOrWhiteSpace(name) || name.EndsWith(".") || name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0) name = "云端文件-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".bin";
            // Names held by unfinished jobs into the same folder, including paused and failed
            // ones, count as taken, so two queued downloads cannot pick the same name.
            name = AvailableName(target, name, false, Jobs.Where(j => j.Destination == target && j.State != "已完成").Select(j => j.Name));
            // Remote downloads use a fixed 220 MB size and 12 MB/s, and start running at 0 %.
            var job = Enqueue(name, "云下载", "云端", target.Path, 220, 12, 0, "进行中", () =>
            {
                // targetDrive was captured at queue time, so a folder that was recycled or moved
                // to another drive is rejected.
                if (!Folders.Contains(target) || target.Drive != targetDrive) return "保存目录已移除或移至另一账号，请还原目录后重试。";
                // The name is checked again because something else may have taken it while the job
                // ran; the commit does not rename.
                if (target.Has(name)) return "保存目录已有同名项目，请先调整名称，再重试。";
                target.Add(name, false, 220); return null;
            }); job.RemoteLink = link; job.Destination = target; return job;
        }
        /// <summary>
        /// Builds the sample 115 drive with folders, files, a share, a trashed file, upload history
        /// and two paused jobs.
        /// </summary>
        void SeedDriveSpace()
        {
            Studio = AddDrive("115 素材库", "115 网盘", "创作空间", "Blue", 2.36, 5);
            var root = Studio.Root; var project = root.Add("项目交付", true); var media = root.Add("影像素材", true); var inbox = root.Add("云端收件箱", true); project.Pinned = media.Pinned = inbox.Pinned = true; project.Tags.Add("交付"); media.Tags.Add("素材");
            var poster = root.Add("潮汐观测海报.png", false, 4.8); poster.Sample = "tide.png"; poster.Tags.Add("定稿"); poster.Starred = true;
            var video = root.Add("岸线观测短片.mp4", false, 84.2); video.Sample = "shore.mp4"; video.Tags.Add("素材");
            var guide = root.Add("海岸采集手册.pdf", false, 2.6); guide.Sample = "guide"; guide.Tags.Add("交付"); guide.Starred = true;
            var sound = root.Add("潮汐提示音.wav", false, 0.38); sound.Sample = "tide.wav"; sound.Tags.Add("素材"); root.Add("拍摄日程.txt", false, .004).Sample = "notes"; root.Add("交付归档.zip", false, 36.2);
            // The copies get the current time for now; the loop below sets new times for
            // everything.
            guide.CopyInto(project); poster.CopyInto(project); video.CopyInto(media); sound.CopyInto(media);
            // Added and then recycled, so the trash starts with one item whose OriginalParent is
            // inbox.
            var old = inbox.Add("上一版封面.png", false, 3.2); old.Sample = "tide.png"; Recycle(old);
            // i / 4 and i++ both read the same i. Every four entries in depth-first order step
            // back one day from yesterday, at 16:28, 16:11, 15:54 and 15:37. For example, i = 5
            // gives two days ago at 16:11.
            int i = 0; foreach (var f in root.Descendants()) { f.Modified = DateTime.Today.AddDays(-1 - i / 4).AddHours(16).AddMinutes(28 - i++ % 4 * 17); }
            // The fixed Id replaces the random one. The upload history records 184.5 MB two days
            // ago and 620 MB yesterday.
            Publish(Studio, new[] { guide }, "", "7 天").Id = "coast-guide"; Options(Studio).RemoteFolder = inbox; Options(Studio).Uploaded[DateTime.Today.AddDays(-2)] = 184.5; Options(Studio).Uploaded[DateTime.Today.AddDays(-1)] = 620;
            // Opened 15, 55 and 95 minutes ago.
            foreach (var (f, order) in new[] { (guide, 0), (poster, 1), (video, 2) }) f.Opened = DateTime.Now.AddMinutes(-15 - order * 40);
            var queued = QueueRemote("https://media.example.test/field-notes.zip", inbox, "外景记录.zip"); queued.Percent = 36; queued.State = "已暂停";
            // The path starts with the Studio drive's name, so Enqueue finds the drive and wraps
            // this commit to count 15 MB when it succeeds.
            Enqueue("样张索引.csv", "上传", "本机", inbox.Path, 15, 3, 62, "已暂停", () => { if (!Folders.Contains(inbox) || inbox.Has("样张索引.csv")) return "目标目录已变化。"; inbox.Add("样张索引.csv", false, 15); return null; }).TargetDrive = Studio;
        }
        /// <summary>
        /// Yields every entry below each root, folders included and roots left out; recycled
        /// entries are detached and so are absent.
        /// </summary>
        public IEnumerable<Entry> Files => Drives.SelectMany(d => d.Root.Descendants());
        /// <summary>
        /// Roots plus every folder below them. Commits and Restore use it to test whether a folder
        /// is still attached.
        /// </summary>
        public IEnumerable<Entry> Folders => Drives.SelectMany(d => new[] { d.Root }.Concat(d.Root.Descendants().Where(f => f.IsFolder)));
        /// <summary>
        /// Empty when recents are off; otherwise files with an open time, newest first, up to
        /// RecentLimit.
        /// </summary>
        public IEnumerable<Entry> Recent => !Preferences.RecentEnabled ? Enumerable.Empty<Entry>() : Files.Where(f => !f.IsFolder && f.Opened.HasValue).OrderByDescending(f => f.Opened).Take(Preferences.RecentLimit);
        /// <summary>
        /// TrimRecent runs afterwards, so at most RecentLimit entries keep an open time.
        /// </summary>
        public void RecordOpen(Entry file) { if (!Preferences.RecentEnabled) return; file.Opened = DateTime.Now; TrimRecent(); }
        /// <summary>
        /// The filter does not exclude folders, so any entry with an open time counts toward the
        /// limit.
        /// </summary>
        public void TrimRecent() { foreach (var old in Files.Where(f => f.Opened.HasValue).OrderByDescending(f => f.Opened).Skip(Preferences.RecentLimit)) old.Opened = null; }
        public int Running => Jobs.Count(j => j.State == "进行中");
        /// <summary>
        /// The root takes the drive's name, so every path under it starts with that name, and
        /// Enqueue relies on this.
        /// </summary>
        public Drive AddDrive(string name, string provider, string role, string hue, double used = 0, double total = 0)
        {
            Drive drive = new() { Name = name, Provider = provider, Role = role, Hue = hue, Used = used, Total = total };
            drive.Root = new Entry { Name = name, IsFolder = true, RootDrive = drive };
            Drives.Add(drive); return drive;
        }
        public Transfer Enqueue(string name, string kind, string source, string target, double size, double rate, double percent = 0, string state = "进行中", Func<string> commit = null)
        {
            var job = new Transfer { Name = name, Kind = kind, Source = source, Target = target, SizeMB = size, Rate = rate, GrantedRate = rate, ReadyAt = kind == "上传" ? DateTime.Now.AddSeconds(Admin.UploadDelay) : DateTime.MinValue, State = state, Percent = percent, Commit = commit };
            // A path matches a drive only if it is the exact name or the name followed by " / ",
            // so "OneDrive2 / x" does not match "OneDrive". The first match wins.
            job.SourceDrive = Drives.FirstOrDefault(d => source == d.Name || source.StartsWith(d.Name + " / ", StringComparison.Ordinal));
            job.TargetDrive = Drives.FirstOrDefault(d => target == d.Name || target.StartsWith(d.Name + " / ", StringComparison.Ordinal));
            if (kind == "上传" && job.TargetDrive is { } drive)
            {
                // An upload created already done counts at once. Otherwise the wrapped commit adds
                // size to the total for the day it succeeds, and only when the inner commit
                // returns null.
                if (state == "已完成") Options(drive).Uploaded[DateTime.Today] = UploadedOn(drive, DateTime.Today) + size;
                else job.Commit = () => { var rejection = commit?.Invoke(); if (rejection == null) Options(drive).Uploaded[DateTime.Today] = UploadedOn(drive, DateTime.Today) + size; return rejection; };
            }
            // Newest job first; AllocateBandwidth reverses the list to serve the oldest first.
            Jobs.Insert(0, job);
            return job;
        }
        public void Log(string message, Severity level = Severity.Info, string module = "工作区") { Journal.Add(message, level, module); }
        public void AllocateBandwidth()
        {
            // Every running job starts at 0, so one that gets no share below shows as queued.
            var active = Jobs.Where(j => j.State == "进行中").ToList(); foreach (var job in active) job.GrantedRate = 0;
            // Cloud downloads always get their full Rate, outside both limits.
            var downloads = active.Where(j => j.Kind == "下载").ToList(); foreach (var job in active.Where(j => j.Kind == "云下载")) job.GrantedRate = job.Rate;
            // All other kinds are writers and need a ReadyAt that has passed. They are taken
            // oldest first, sorted by their kind's place in Admin.Priority, and only the first
            // MaxUploads are kept. A kind missing from Priority gets index -1 and sorts first;
            // OrderBy keeps age order within a tie.
            var writers = active.AsEnumerable().Reverse().Where(j => j.Kind != "云下载" && j.Kind != "下载" && j.ReadyAt <= DateTime.Now).OrderBy(j => Admin.Priority.IndexOf(j.Kind == "备份" ? "备份" : j.Kind == "上传" ? "远程上传" : "复制任务")).Take(Admin.MaxUploads).ToList();
            // A limit of 0 means no cap. Otherwise downloads split the limit evenly, each capped
            // at its own Rate; for example, a limit of 4 with two 3.2 MB/s downloads gives each 2.
            foreach (var job in downloads) job.GrantedRate = Admin.DownloadLimit == 0 ? job.Rate : Math.Min(job.Rate, (double)Admin.DownloadLimit / downloads.Count);
            // For example, an UploadLimit of 10 with writers at 3 and 4.8 MB/s caps each at 5, so
            // they keep 3 and 4.8.
            foreach (var job in writers) job.GrantedRate = Admin.UploadLimit == 0 ? job.Rate : Math.Min(job.Rate, (double)Admin.UploadLimit / writers.Count);
            foreach (var job in active) job.Changed();
        }
        /// <summary>
        /// Builds three sample drives and their trees, sets their times, queues four jobs, adds
        /// mounts and a backup plan, and then adds the 115 drive.
        /// </summary>
        public Workspace()
        {
            var personal = AddDrive("百度网盘", "百度网盘", "个人空间", "Blue", 1.46, 2).Root;
            var office = AddDrive("OneDrive", "OneDrive", "工作资料", "Teal", .82, 1).Root;
            var footage = AddDrive("阿里云盘", "阿里云盘", "影像归档", "Violet", .56, 2).Root;

            var design = personal.Add("品牌设计", true);
            var photos = personal.Add("摄影素材", true);
            var work = office.Add("项目文档", true);
            var media = footage.Add("影像素材", true);
            var archive = footage.Add("备份归档", true);

            var brief = design.Add("秋季品牌手册.pdf", false, 18.6);
            var sheet = work.Add("项目交付清单.xlsx", false, .842);
            var video = media.Add("山野短片.mp4", false, 1860);
            var logo = design.Add("标志设计源稿.ai", false, 24.8);
            design.Add("品牌配色参考.png", false, 3.7);
            design.Add("印刷交付说明.docx", false, .92);
            design.Add("横版封面排版.pdf", false, 9.4);
            var image = photos.Add("海岸线.jpg", false, 6.2);
            var kit = personal.Add("品牌素材包.zip", false, 2400);
            personal.Add("归档说明.txt", false, .008);
            office.Add("协作会议纪要.docx", false, .86);
            design.Add("交付文件", true);
            media.Add("分镜脚本.pdf", false, 4.8);
            var day = DateTime.Today.AddDays(-1).AddHours(15);
            // Every entry, folders included, starts at yesterday 15:20.
            foreach (var f in Files) f.Modified = day.AddMinutes(20);
            var now = DateTime.Now;
            int i = 0;
            foreach (var f in new[] { brief, sheet, video, logo, image, kit })
            {
                // Opened 18, 61, 104 minutes ago and so on, each modified two hours before it was
                // opened.
                f.Opened = now.AddMinutes(-18 - 43 * i++);
                f.Modified = f.Opened.Value.AddHours(-2);
            }

            // Enqueued already done, so its 12 MB counts at once toward today's upload total for
            // the personal drive.
            Enqueue("封面初稿.pdf", "上传", "本机", personal.Name, 12, 3, 100, "已完成");
            // The commit adds the file only if it is missing; the Reason shown for the failure is
            // set after enqueueing.
            Enqueue("配音分轨.wav", "上传", "本机", footage.Name, 86, 2.6, 46, "失败",
                () => { if (!footage.Has("配音分轨.wav")) footage.Add("配音分轨.wav", false, 86); return null; }).Reason = "连接中断。可以从上次进度继续。";
            // The source resolves to the footage drive, and the local target resolves to no drive.
            Enqueue(video.Name, "下载", footage.Name, "本机", video.SizeMB, 3.2, 32);
            // The copy is rejected if the office root already has an entry with that name.
            Enqueue(kit.Name, "复制", personal.Name, office.Name, kit.SizeMB, 4.8, 64,
                commit: () => { if (office.Has(kit.Name)) return "目标位置已有同名文件。"; kit.CopyInto(office); return null; });

            Mounts.Add(new Mount { Name = "工作文件", Source = work, Letter = "W:", Type = "网络驱动器", Active = true, Auto = true });
            Mounts.Add(new Mount { Name = "影像资料库", Source = media, Letter = "V:", Type = "本地磁盘", Active = true, ReadOnly = true });
            Plans.Add(new Backup { Name = "品牌资料备份", Source = design, Target = archive, Schedule = "每天 21:00", LastRun = "昨天 21:00" });
            // Runs last, so the Studio drive comes after the three sample drives in Drives.
            SeedDriveSpace();
            Log("已载入示例网盘和任务");
        }
    }
}
