using dramelio;
using Xunit;

public class TransferTests
{
    /// <summary>
    /// What the window's timer does each second: grant bandwidth, then advance every job.
    /// </summary>
    internal static bool Finish(Workspace data, Transfer job)
    {
        for (var i = 0; i < 1000; i++)
        {
            data.AllocateBandwidth();
            if (job.Advance(60)) return true;
        }
        return false;
    }

    static Drive DriveNamed(Workspace data, string name) => data.Drives.Single(d => d.Name == name);

    [Fact]
    public void SeededWorkspaceHasFourDrivesAndSixJobs()
    {
        var data = new Workspace();
        Assert.Equal(new[] { "百度网盘", "OneDrive", "阿里云盘", "115 素材库" }, data.Drives.Select(d => d.Name));
        Assert.Equal(new[] { false, false, false, true }, data.Drives.Select(d => d.CloudTasks && d.Sharing));
        Assert.Equal(6, data.Jobs.Count);
        Assert.Equal(2, data.Jobs.Count(j => j.TargetDrive == data.Studio));
        Assert.Equal("coast-guide", Assert.Single(data.Shares).Id);
    }

    [Fact]
    public void QueuedCopyLandsInItsTargetAndDownloadsFinish()
    {
        var data = new Workspace();
        var copy = data.Jobs.Single(j => j.Kind == "复制");
        var office = DriveNamed(data, "OneDrive").Root;

        Assert.True(Finish(data, copy));
        Assert.Equal("已完成", copy.State);
        Assert.True(office.Has("品牌素材包.zip"));
        Assert.True(DriveNamed(data, "百度网盘").Root.Has("品牌素材包.zip"));
        Assert.False(copy.Advance(60));

        var download = data.Jobs.Single(j => j.Kind == "下载");
        Assert.True(Finish(data, download));
        Assert.Equal("已完成", download.State);
    }

    [Fact]
    public void RetriedUploadLandsAndCountsTowardToday()
    {
        var data = new Workspace();
        var upload = data.Jobs.Single(j => j.State == "失败");
        var footage = DriveNamed(data, "阿里云盘");
        upload.State = "进行中";

        Assert.True(Finish(data, upload));
        Assert.True(footage.Root.Has("配音分轨.wav"));
        Assert.Equal(86, data.UploadedOn(footage, DateTime.Now));
        Assert.Equal(0, data.UploadedOn(footage, DateTime.Today.AddDays(-1)));
    }

    [Fact]
    public void RejectedUploadFailsWithItsReasonAndDoesNotCount()
    {
        var data = new Workspace();
        var inbox = data.Studio.Root.Children.Single(f => f.Name == "云端收件箱");
        var upload = data.Jobs.Single(j => j.Name == "样张索引.csv");
        upload.State = "进行中";
        data.Recycle(inbox);

        Assert.True(Finish(data, upload));
        Assert.Equal("失败", upload.State);
        Assert.Equal("目标目录已变化。", upload.Reason);
        Assert.Equal(0, data.UploadedOn(data.Studio, DateTime.Today));
    }

    [Fact]
    public void CloudDownloadSavesTheFileInItsFolder()
    {
        var data = new Workspace();
        var inbox = data.Options(data.Studio).RemoteFolder;
        var job = data.QueueRemote("https://media.example.test/coast%20session.zip", inbox);

        Assert.Equal("coast session.zip", job.Name);
        Assert.Same(data.Studio, job.TargetDrive);
        Assert.True(Finish(data, job));
        Assert.True(inbox.Has("coast session.zip"));
    }

    [Fact]
    public void CloudDownloadNamesAvoidFilesAndUnfinishedJobs()
    {
        var data = new Workspace();
        var inbox = data.Options(data.Studio).RemoteFolder;

        inbox.Add("X.PNG", false);

        Assert.Equal("外景记录 (2).zip", data.QueueRemote("https://a.example.test/外景记录.zip", inbox).Name);
        Assert.Equal("x (2).png", data.QueueRemote("ftp://a.example.test/x.png", inbox).Name);
        Assert.Equal("clip.mkv", data.QueueRemote("ed2k://|file|clip.mkv|1024|0123456789abcdef0123456789abcdef|/", inbox).Name);
        Assert.Matches("^云端文件-[0-9a-f]{6}\\.bin$", data.QueueRemote("magnet:?xt=urn:btih:abc", inbox).Name);
    }

    [Fact]
    public void CloudDownloadFailsWhenItsFolderMovedToAnotherDrive()
    {
        var data = new Workspace();
        var inbox = data.Options(data.Studio).RemoteFolder;
        var job = data.QueueRemote("https://a.example.test/new.zip", inbox);
        data.Studio.Root.Children.Remove(inbox);
        data.Drives[0].Root.Add(inbox);

        Assert.True(Finish(data, job));
        Assert.Equal("失败", job.State);
        Assert.StartsWith("保存目录已移除", job.Reason);
    }

    [Fact]
    public void EnqueueMatchesDrivesByNameOrSeparatorPrefix()
    {
        var data = new Workspace();
        var one = data.AddDrive("One", "WebDAV", "协议与本地", "Blue");
        var job = data.Enqueue("a", "复制", "One / 文档", "OneDrive / 项目文档", 1, 1);

        Assert.Same(one, job.SourceDrive);
        Assert.Equal("OneDrive", job.TargetDrive.Name);
        Assert.Null(data.Enqueue("b", "下载", "Ones / x", "本机", 1, 1).SourceDrive);
        Assert.Equal("One / 文档", one.Root.Add("文档", true).Path);
    }

    [Fact]
    public void BandwidthFollowsDelayLimitsPriorityAndSlots()
    {
        var data = new Workspace();
        data.Jobs.Clear();
        data.Admin.UploadDelay = 60;
        var held = data.Enqueue("held", "上传", "本机", "OneDrive", 10, 5);
        data.Admin.UploadDelay = 0;
        var copy = data.Enqueue("copy", "复制", "百度网盘", "OneDrive", 10, 4);
        var backup = data.Enqueue("backup", "备份", "百度网盘", "阿里云盘", 10, 4);
        var first = data.Enqueue("d1", "下载", "百度网盘", "本机", 10, 4);
        var second = data.Enqueue("d2", "下载", "百度网盘", "本机", 10, 4);
        var cloud = data.Enqueue("c", "云下载", "云端", "115 素材库", 10, 12);
        data.Admin.DownloadLimit = 6;
        data.Admin.UploadLimit = 4;
        data.Admin.MaxUploads = 1;

        data.AllocateBandwidth();
        Assert.Equal(0, held.GrantedRate);
        Assert.Equal("排队中", held.SpeedLabel);
        Assert.Equal(4, backup.GrantedRate);
        Assert.Equal(0, copy.GrantedRate);
        Assert.Equal(new[] { 3.0, 3.0, 12.0 }, new[] { first, second, cloud }.Select(j => j.GrantedRate));

        data.Admin.MaxUploads = 3;
        data.Admin.DownloadLimit = 0;
        data.AllocateBandwidth();
        Assert.Equal(new[] { 2.0, 2.0, 4.0 }, new[] { backup, copy, first }.Select(j => j.GrantedRate));
        Assert.False(held.Advance(60));
    }

    [Fact]
    public void PausedJobsStayWhereTheyAre()
    {
        var data = new Workspace();
        var paused = data.Jobs.Single(j => j.RemoteLink != null);
        data.AllocateBandwidth();

        Assert.False(paused.Advance(60));
        Assert.Equal(36, paused.Percent);
        Assert.Equal("36%", paused.PercentLabel);
        Assert.Equal("", paused.SpeedLabel);
    }
}
