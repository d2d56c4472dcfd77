/*
 * Shows a detail dialog for one transfer job, where a job that is not yet complete can be removed
 * from the queue after confirmation. The rest holds shared label tables for pages, tabs, metrics,
 * providers, protocols and permission scopes, plus small helper types for options, locations and
 * file-picker ownership.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using Path = System.Windows.Shapes.Path;

namespace dramelio
{
    sealed partial class Shell : Window
    {
        // 传输任务详情
        void TaskDetail(Transfer job) {
            // The detail body stacks labelled fields, and the creation time is formatted down to
            // the minute.
            var body = Ui.Stack(FieldText("名称", job.Name), FieldText("来源", job.Source),
                FieldText("目标", job.Target), FieldText("类型与进度", job.Kind + "   ·   " + job.PercentLabel + "   ·   " + job.State),
                FieldText("创建时间", job.Created.ToString("yyyy-MM-dd HH:mm")));
            // The link and failure-reason fields are added only when a link exists and the reason
            // text is non-empty.
            if (job.RemoteLink != null) body.Children.Add(FieldText("任务链接", job.RemoteLink));
            if (job.Reason.Length > 0) body.Children.Add(FieldText("失败原因", job.Reason));
            // The remove button appears only while the state differs from the completed label, so
            // finished jobs cannot be removed here.
            if (job.State != "已完成") body.Children.Add(Ui.ActionButton("移除任务", () => {
                // The owner is looked up when the button is clicked, which finds the window
                // hosting this detail body so it can be closed afterwards.
                var owner = Window.GetWindow(body);
                // On confirmation the job is marked removed and Changed is raised before it leaves
                // data.Jobs. Setting DialogResult afterwards closes the detail dialog too.
                ShowForm("移除任务", "确认移除", FieldText("队列中的任务", job.Name),
                    () => { job.State = "已移除"; job.Changed(); data.Jobs.Remove(job); return null; }, () => { owner.DialogResult = true; Done("已从队列移除任务", "传输"); }, false, 460);
            }, "trash", "surface"));
            ReadDialog("任务详情", body);
        }
        static readonly string[] MemberTabs = new[] { "权益概览", "套餐与激活", "余额与推荐" };
        /// <summary>
        /// The three metric arrays are parallel and must stay the same length, with each index
        /// describing one metric; for example, index 1 pairs the memory label with MiB and Violet.
        /// </summary>
        static readonly string[] MetricNames = new[] { "CPU", "内存", "下载", "上传" };
        static readonly string[] MetricUnits = new[] { "%", "MiB", "MB/s", "MB/s" };
        static readonly string[] MetricHues = new[] { "Blue", "Violet", "Teal", "Gold" };
        static readonly string[] SinglePages = new[] { "我的文件", "我的星标", "本盘最近", "媒体库", "本盘搜索", "云下载", "我的分享", "回收站", "本盘传输", "网盘设置", "扩展" };
        static readonly string[] Categories = new[] { "全部", "文件夹", "视频", "音频", "图片", "文档", "应用", "压缩包", "其他" };
        static readonly string[] Providers = new[] { "百度网盘", "OneDrive", "阿里云盘", "115 网盘", "Google Drive", "天翼云盘", "迅雷云盘", "123 云盘" };
        static readonly string[] Protocols = new[] { "WebDAV", "S3", "SFTP", "FTP", "SMB", "CloudDrive", "本地文件夹" };
        /// <summary>
        /// Because this field is static, one dictionary is shared by every Shell instance.
        /// </summary>
        static readonly Dictionary<string, BitmapImage> previewImages = new Dictionary<string, BitmapImage>();
        static readonly string[] DavTabs = new[] { "访问配置", "WebDAV 用户" };
        /// <summary>
        /// An array of pairs keeps groups in their declared order, which Dictionary enumeration
        /// does not guarantee.
        /// </summary>
        static readonly KeyValuePair<string, string[]>[] ScopeGroups = new[] {
            new KeyValuePair<string, string[]>("文件", new[] { "读取文件列表", "读取文件内容", "创建文件", "修改文件", "删除文件" }),
            new KeyValuePair<string, string[]>("系统", new[] { "读取系统配置", "修改系统配置" }),
            new KeyValuePair<string, string[]>("网盘", new[] { "查看网盘", "管理连接", "管理挂载", "管理备份" }),
            new KeyValuePair<string, string[]>("账户", new[] { "读取账户资料", "修改账户资料" }) };
        static readonly string[] SettingGroups = new[] { "界面与媒体", "系统与缓存", "Web 服务器", "下载与上传", "日志设置", "Webhooks" };
        static readonly string[] ShareDurations = new[] { "1 天", "7 天", "30 天", "长期" };
        static readonly Dictionary<string, string> Pages = new Dictionary<string, string> { { "工作台", "home" }, { "文件浏览", "folder" }, { "最近文件", "recent" }, { "网盘账户", "cloud" }, { "传输队列", "tasks" }, { "挂载管理", "mount" }, { "备份计划", "backup" }, { "设置", "settings" }, { "日志", "log" }, { "会员中心", "crown" }, { "个人中心", "person" }, { "WebDAV", "server" }, { "API 令牌", "key" }, { "设备", "screen" }, { "性能监控", "pulse" }, { "关于", "info" } };
        /// <summary>
        /// Every entry here is also a key in Pages.
        /// </summary>
        static readonly string[] AdminPages = new[] { "设置", "日志", "会员中心", "个人中心", "WebDAV", "API 令牌", "设备", "性能监控", "关于" };
        /// <summary>
        /// Enum.Parse is case-sensitive, also accepts numeric strings, and throws ArgumentException
        /// for unknown names.
        /// </summary>
        internal static Severity ParseSeverity(string s) { return (Severity)Enum.Parse(typeof(Severity), s); }
        sealed class Option { public string Label, Value; public string[] Choices; public Func<string, string> Validate; public Action<string> Commit; public bool Multiline; }
        sealed class Location { public string Page, Query; public Entry Folder; }
        /// <summary>
        /// The window's native handle is read once in the constructor, so the window must already
        /// have one or the handle stays zero.
        /// </summary>
        sealed class PickerOwner : System.Windows.Forms.IWin32Window { public IntPtr Handle { get; } public PickerOwner(Window owner) { Handle = new System.Windows.Interop.WindowInteropHelper(owner).Handle; } }
    }
}
