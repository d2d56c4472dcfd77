/*
 * Holds the desktop app's XML-saved preferences, an in-memory journal that copies entries into log
 * archives rotated by size and date, and plain data records for admin features. Journal.Add gives
 * each entry an id and caps the entry list. It appends the entry's formatted line to the system
 * stream and, for backup-module entries, to the backup stream, and Append rolls to a new archive
 * while TrimArchives prunes old ones per stream. DesktopPreferences.Read clamps or resets bad
 * values after loading and returns defaults on read or parse errors, while Write stages its output
 * in a temp file before swapping it in.
 */
using System.Linq;

namespace dramelio {
/// <summary>
/// XmlSerializer writes these public fields, and elements missing from a saved file keep the
/// initializer defaults shown here.
/// </summary>
public sealed class DesktopPreferences {
  public string Theme = "跟随系统";
  public bool Compact;
  public string LaunchPage = "我的文件";
  public string LastFolder = "";
  public bool RememberFolder;
  public string SubtitleEncoding = "gb18030";
  public bool VideoThumbnails;
  public bool RecentEnabled = true;
  public int RecentLimit = 100;
  public int PageSize = 100;
  public bool LoopSlides;
  public int SlideSeconds = 5;
  public static string DefaultPath { get { return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "dramelio", "desktop.xml"); } }
  public static DesktopPreferences Read(string file) {
    // A missing file, an I/O or permission error, or malformed XML (which XmlSerializer reports as
    // InvalidOperationException) all make Read return a fresh default instance.
    try {
      if (System.IO.File.Exists(file)) {
        using (System.IO.FileStream f = System.IO.File.OpenRead(file)) {
          DesktopPreferences p = (DesktopPreferences)new System.Xml.Serialization.XmlSerializer(typeof(DesktopPreferences)).Deserialize(f);
          // An unknown theme or launch page string from a hand-edited file resets to the first
          // option instead of failing.
          if (!new[] { "跟随系统", "浅色", "深色" }.Contains(p.Theme)) {
            p.Theme = "跟随系统";
          }
          if (!new[] { "我的文件", "工作台", "文件浏览" }.Contains(p.LaunchPage)) {
            p.LaunchPage = "我的文件";
          }
          // Clamps to the ranges the UI expects, so a stored PageSize of 0 becomes 1 and 5000
          // becomes 1000.
          p.PageSize = System.Math.Max(1, System.Math.Min(1000, p.PageSize));
          p.RecentLimit = System.Math.Max(1, System.Math.Min(500, p.RecentLimit));
          p.SlideSeconds = System.Math.Max(1, System.Math.Min(3600, p.SlideSeconds));
          return p;
        }
      }
    } catch (System.IO.IOException) {
    } catch (System.UnauthorizedAccessException) {
    } catch (System.InvalidOperationException) {
    }
    return new DesktopPreferences();
  }
  public void Write(string file) {
    string directory = System.IO.Path.GetDirectoryName(file);
    System.IO.Directory.CreateDirectory(directory);
    // The temp file sits in the same directory, so Replace and Move stay on one volume; if
    // serialization throws, the previous file is left untouched.
    string temp = System.IO.Path.Combine(directory, System.Guid.NewGuid().ToString("N") + ".tmp");
    try {
      using (System.IO.FileStream f = System.IO.File.Create(temp)) {
        new System.Xml.Serialization.XmlSerializer(typeof(DesktopPreferences)).Serialize(f, this);
      }
      if (System.IO.File.Exists(file)) {
        System.IO.File.Replace(temp, file, null);
      } else {
        System.IO.File.Move(temp, file);
      }
    } finally {
      // After a successful Replace or Move the temp name no longer exists, so this deletes only a
      // leftover from a failed write.
      if (System.IO.File.Exists(temp)) {
        System.IO.File.Delete(temp);
      }
    }
  }
}
/// <summary>
/// Rising order: the filters compare levels with >=, and the pickers list Enum.GetNames in this
/// order.
/// </summary>
internal enum Severity { Trace, Debug, Info, Warn, Error }
internal sealed class JournalEntry {
  public int Id;
  public System.DateTime Time;
  public Severity Level;
  public bool Terminal;
  public string Module;
  public string Message;
  /// <summary>
  /// Archives store this exact string, so its UTF-8 length plus a newline is what Append counts
  /// toward rotation.
  /// </summary>
  public string Line { get { return Time.ToString("yyyy-MM-dd HH:mm:ss") + "  [" + Level.ToString() + "]  " + Module + "  " + Message; } }
}

internal sealed class LogArchive {
  public string Name;
  public string Stream;
  public System.DateTime LastWrite;
  public int Bytes;
  public readonly System.Collections.Generic.List<string> Lines = new System.Collections.Generic.List<string>();
  public void Export(string file) {
    // Writes UTF-8 with a byte order mark.
    System.IO.File.WriteAllLines(file, Lines, new System.Text.UTF8Encoding(true));
  }
}

/// <summary>
/// Archives are kept per stream, "系统" and "备份", but archiveId is shared, so archive numbers run
/// across both streams.
/// </summary>
internal sealed class Journal {
  private int lastId;
  private int archiveId;
  public event System.Action Added;
  public int LastId { get { return lastId; } }
  public readonly System.Collections.Generic.List<JournalEntry> Entries = new System.Collections.Generic.List<JournalEntry>();
  public readonly System.Collections.Generic.List<LogArchive> Archives = new System.Collections.Generic.List<LogArchive>();
  public Severity FileLevel = Severity.Info;
  public Severity TerminalLevel = Severity.Info;
  public Severity BackupLevel = Severity.Info;
  public int FileMB = 8;
  public int FileCount = 5;
  public int BackupMB = 4;
  public int BackupCount = 3;
  /// <summary>
  /// Field initializers run first, so the seed entries meet the default Info thresholds: the Debug
  /// cache entry reaches neither the terminal nor a file, the two entries dated yesterday are not
  /// marked Terminal, and the Warn backup entry lands in both streams.
  /// </summary>
  public Journal() {
    System.DateTime now = System.DateTime.Now;
    Add("上一次演示会话已结束", Severity.Warn, "系统", now.Date.AddDays(-1).AddHours(18));
    Add("备份快照已写入目标目录", Severity.Warn, "备份", now.Date.AddDays(-1).AddHours(21));
    Add("本地服务已就绪", Severity.Info, "系统", now.AddSeconds(-18));
    Add("已读取当前工作区的目录索引", Severity.Debug, "缓存", now.AddSeconds(-16));
    Add("三个网盘连接已载入", Severity.Info, "网盘", now.AddSeconds(-13));
    Add("已恢复两个演示挂载点", Severity.Info, "挂载", now.AddSeconds(-10));
    Add("传输队列中有一项任务等待重试", Severity.Warn, "传输", now.AddSeconds(-7));
    Add("配音分轨.wav 上传中断，可从队列重试", Severity.Error, "传输", now.AddSeconds(-4));
  }
  public void Add(string message, Severity level = Severity.Info, string module = "工作区", System.DateTime? at = null) {
    JournalEntry entry = new JournalEntry { Id = ++lastId, Time = at ?? System.DateTime.Now, Level = level, Module = module, Message = message };
    // Marks an entry at or above TerminalLevel that is live (no timestamp given) or timestamped
    // today.
    entry.Terminal = level >= TerminalLevel && (at == null || at.Value.Date == System.DateTime.Today);
    Entries.Add(entry);
    // Keeps at most 2000 entries by dropping the oldest.
    if (Entries.Count > 2000) {
      Entries.RemoveAt(0);
    }
    if (level >= FileLevel) {
      Append("系统", entry, FileMB, FileCount);
    }
    if (module == "备份" && level >= BackupLevel) {
      Append("备份", entry, BackupMB, BackupCount);
    }
    // Subscribers are notified only after the entry and its archive lines are recorded.
    Added?.Invoke();
  }
  private void Append(string stream, JournalEntry entry, int sizeMB, int keep) {
    int bytes = System.Text.Encoding.UTF8.GetByteCount(entry.Line + System.Environment.NewLine);
    LogArchive archive = Archives.LastOrDefault(f => f.Stream == stream);
    // Rolls over when the stream has no archive yet, the day changes, or the line would push it
    // past sizeMB decimal megabytes; with FileMB 8 the cap is 8,000,000 bytes.
    if (archive == null || archive.LastWrite.Date != entry.Time.Date || archive.Bytes + bytes > sizeMB * 1000000) {
      string prefix = stream == "备份" ? "backup" : "dramelio";
      // The counter is padded to two digits, so the first archive is named like
      // dramelio-yyyy-MM-dd-01.log; past 99 it simply grows wider.
      archive = new LogArchive { Name = prefix + "-" + entry.Time.ToString("yyyy-MM-dd") + "-" + (++archiveId).ToString("00") + ".log", Stream = stream };
      Archives.Add(archive);
      // Trimming runs after the new archive is added, so the new archive counts toward the keep
      // limit.
      TrimArchives(stream, keep);
    }
    archive.Lines.Add(entry.Line);
    archive.Bytes += bytes;
    archive.LastWrite = entry.Time;
  }
  /// <summary>
  /// Updates the matching count and prunes at once instead of waiting for the next rotation.
  /// </summary>
  public void SetRetention(bool backup, int count) {
    if (backup) {
      BackupCount = count;
    } else {
      FileCount = count;
    }
    TrimArchives(backup ? "备份" : "系统", count);
  }
  private void TrimArchives(string stream, int count) {
    // Reverse puts the newest first, so Skip(count) leaves only the oldest ones beyond the limit;
    // with six system archives and a count of 5, only the earliest is removed. ToArray takes a
    // snapshot before the list is changed.
    foreach (LogArchive old in Archives.Where(f => f.Stream == stream).Reverse().Skip(count).ToArray()) {
      Archives.Remove(old);
    }
  }
}
internal sealed class Hook {
  public string Name;
  public string Config;
  public bool Enabled = true;
}
internal sealed class DavUser {
  public string Name;
  public Entry Root;
  public bool ReadOnly = true;
}
internal sealed class ApiGrant {
  public string Name;
  public string Reference;
  public string[] Scopes;
  public System.DateTime? Expires;
  public bool RpcLog;
  public bool FileLog;
  /// <summary>
  /// Stamped when the object is constructed.
  /// </summary>
  public System.DateTime Created = System.DateTime.Now;
}
internal sealed class ClientDevice {
  public string Name;
  public string Platform;
  public string Address;
  public string Version;
  public System.DateTime Seen;
  public bool Current;
  public bool Revealed;
}
internal sealed class PlanOption {
  public string Title;
  public string Term;
  public string Summary;
  public int DriveLimit;
  public int MountLimit;
  public int BackupLimit;
  public int Days;
  public decimal Price;
  public bool CloudPro;
  public bool AppPro;
  /// <summary>
  /// The parameter order differs from the field order: days and price come before the three limits,
  /// and summary is last.
  /// </summary>
  public PlanOption(string title, string term, int days, decimal price, int drives, int mounts, int backups, bool cloud, bool app, string summary) {
    Title = title;
    Term = term;
    Days = days;
    Price = price;
    DriveLimit = drives;
    MountLimit = mounts;
    BackupLimit = backups;
    CloudPro = cloud;
    AppPro = app;
    Summary = summary;
  }
}
}
