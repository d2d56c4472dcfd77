/*
 * Defines the main borderless window: it loads desktop preferences, builds the title bar, sidebar
 * and page host, navigates to the launch page, and wires timers, key handling, layout and theme
 * events. BuildShell recreates the whole visual tree and runs on start, on theme changes and on
 * layout-class changes, each followed by Refresh. The rest of the file holds the webhook settings
 * list and editor, the share workflow (create, list, view, change code, renew, revoke, bulk import
 * from links), and cloud-download task creation. Every action form follows the same
 * validator-then-Done pattern. Most actions work on ActiveDrive and return early when that drive
 * lacks the feature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Shell;
using System.Windows.Threading;

namespace dramelio
{
internal sealed partial class Shell : Window
{
    private readonly Workspace data = new Workspace();
    private readonly MonitorSeries monitor = new MonitorSeries();
    /// <summary>
    /// The page and filter strings double as keys for what is shown, so a value changes the view
    /// only when it matches a label exactly.
    /// </summary>
    private string page = "工作台", query = "", theme = "跟随系统";
    private string sort = "名称", taskFilter = "全部", taskKind = "所有类型";
    private string lastAdminPage = "设置";
    private readonly DispatcherTimer clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
    private readonly DispatcherTimer noticeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
    private readonly List<Entry> selection = new List<Entry>();
    private readonly List<Location> history = new List<Location>();
    /// <summary>
    /// -1 marks an empty navigation history.
    /// </summary>
    private int historyIndex = -1;
    /// <summary>
    /// Starts at -1, which no computed class can equal, so the first SizeChanged always rebuilds
    /// the layout.
    /// </summary>
    private int layoutClass = -1;
    private string memberTab = "权益概览";
    private string logTab = "实时日志", logFilter = "Info", logKeyword = "";
    private string archiveFilter = "全部";
    private bool autoScroll = true;
    /// <summary>
    /// Maps each drive to a folder entry, keyed by Drive reference.
    /// </summary>
    private readonly Dictionary<Drive, Entry> remembered = new Dictionary<Drive, Entry>();
    private string category = "全部", tagFilter = "";
    private readonly List<Entry> recentDestinations = new List<Entry>();
    private string davTab = "访问配置", settingsTab = "界面与媒体";
    private readonly HashSet<Entry> cachedFolders = new HashSet<Entry>();
    private string shareFilter = "全部";

    /// <summary>
    /// Before the first layout pass ActualWidth is 0, so the requested Width is used instead.
    /// </summary>
    private double ViewWidth => ActualWidth > 0 ? ActualWidth : Width;
    private bool Rail => ViewWidth < 1020;
    /// <summary>
    /// The content width is the window minus the sidebar (66 on the rail, otherwise 206) minus 56
    /// more. For example a 1200-wide window gives 1200 − 206 − 56 = 938, and a 900-wide window is a
    /// rail and gives 900 − 66 − 56 = 778.
    /// </summary>
    private double PaneWidth => ViewWidth - (Rail ? 66 : 206) - 56;

    public Shell() : this(DesktopPreferences.DefaultPath) { }

    internal Shell(string preferencesPath)
    {
        preferencesFile = preferencesPath;
        // Records whether a preferences file already existed. The last folder is written back on
        // close only in that case, so closing does not create the file.
        preferencesSaved = File.Exists(preferencesPath);
        data.Preferences = DesktopPreferences.Read(preferencesFile);
        theme = data.Preferences.Theme;
        compactRows = data.Preferences.Compact;
        // FirstOrDefault leaves lastDirectory null when the remembered path no longer matches any
        // folder.
        if (data.Preferences.RememberFolder) lastDirectory = data.Folders.FirstOrDefault(d => d.Path == data.Preferences.LastFolder);

        Title = "dramelio · 多网盘管理";
        // The window is capped at 1312×852 but kept 24 pixels smaller than the work area on small
        // screens.
        Width = Math.Min(1312, SystemParameters.WorkArea.Width - 24);
        Height = Math.Min(852, SystemParameters.WorkArea.Height - 24);
        MinWidth = 760; MinHeight = 530;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.CanResize;
        UseLayoutRounding = true;
        FontFamily = (FontFamily)FindResource("Typeface");
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
        // WindowStyle.None combined with WindowChrome gives a custom title area 49 pixels high
        // that still drags and resizes through a 6-pixel border.
        WindowChrome.SetWindowChrome(this, new WindowChrome { CaptionHeight = 49, ResizeBorderThickness = new Thickness(6), GlassFrameThickness = new Thickness(0), CornerRadius = new CornerRadius(0), UseAeroCaptionButtons = false });
        Ui.ApplyTheme(theme);
        Icon = Art.Logo(48).Source;
        BuildShell();
        // The workspace launch page opens without a folder; any other launch page starts in the
        // remembered directory, which may be null.
        Navigate(data.Preferences.LaunchPage, data.Preferences.LaunchPage == "工作台" ? null : lastDirectory, "", true);

        data.Journal.Added += OnJournalAdded;
        SizeChanged += (s, e) =>
        {
            // Encodes the layout as 10 for rail mode, plus 1 when the pane is under 890, plus 2
            // more when it is under 740. For example a 900-wide window gives 10 + 1 + 0 = 11. Only
            // a change of class triggers the costly rebuild.
            int next = (Rail ? 10 : 0) + (PaneWidth < 890 ? 1 : 0) + (PaneWidth < 740 ? 2 : 0);
            if (next == layoutClass) return;
            layoutClass = next; BuildShell(); Refresh(true);
        };
        StateChanged += (s, e) =>
        {
            // The same maximized margin is applied in BuildShell, so a rebuild while maximized
            // keeps it.
            shellGrid.Margin = WindowState == WindowState.Maximized ? new Thickness(6) : new Thickness(0);
            BuildTitle();
        };
        PreviewKeyDown += Keys;
        Loaded += (s, e) => { lastTick = DateTime.UtcNow; clock.Start(); };
        clock.Tick += TimerTick;
        // Any notice hides itself 4 seconds after the timer is started.
        noticeTimer.Tick += (s, e) => { notice.Visibility = Visibility.Collapsed; noticeTimer.Stop(); };
        Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemPreferenceChanged;
        // SystemEvents is static and keeps its handlers alive, so the handler is removed on close
        // along with the journal subscription and the timers.
        Closed += (s, e) =>
        {
            clock.Stop();
            noticeTimer.Stop();
            monitor.Dispose();
            data.Journal.Added -= OnJournalAdded;
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemPreferenceChanged;
            if (preferencesSaved && data.Preferences.RememberFolder) SaveLastFolder();
        };
    }

    private void SystemPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
    {
        // The theme is re-applied when it follows the system, or on any accessibility change
        // whatever the chosen theme.
        if (theme != "跟随系统" && e.Category != Microsoft.Win32.UserPreferenceCategory.Accessibility) return;
        // SystemEvents may raise the event outside the UI thread, so the rebuild is posted to the
        // window's dispatcher.
        Dispatcher.BeginInvoke(new Action(() => ChangeTheme(theme)));
    }

    private void ChangeTheme(string value)
    {
        theme = value;
        Ui.ApplyTheme(theme);
        BuildShell();
        Refresh(true);
    }

    private void BuildShell()
    {
        // Replaces the old tree and all field references to it. Callers must follow with Refresh
        // to fill the new pageHost.
        shellGrid = Ui.Grid("*", "50,*");
        shellGrid.Margin = WindowState == WindowState.Maximized ? new Thickness(6) : new Thickness(0);
        shellGrid.Background = Ui.BrushOf("ShellBg");

        titleGrid = Ui.Put(shellGrid, Ui.Grid(Rail ? "Auto,*,Auto" : "206,*,Auto", "*"), 0, 0);
        BuildTitle();
        bodyGrid = Ui.Put(shellGrid, Ui.Grid(Rail ? "66,*" : "206,*", "*"), 0, 1);
        sidebar = Ui.Put(bodyGrid, new Border(), 0, 0);
        pageHost = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
        var content = Ui.Box(pageHost, "Surface", "Line", 0, 0);
        content.CornerRadius = new CornerRadius(10, 0, 0, 0);
        content.BorderThickness = new Thickness(1, 1, 0, 0);
        Ui.Put(bodyGrid, content, 1, 0);

        noticeText = Ui.Text("", 13, "Text", false);
        notice = Ui.Box(Ui.Row(Ui.Glyph("info", 17, "Accent"), Ui.Gap(noticeText, 8, 0, 0, 0)), "Card", "Line", 11, 7);
        notice.HorizontalAlignment = HorizontalAlignment.Center;
        notice.VerticalAlignment = VerticalAlignment.Bottom;
        notice.Margin = new Thickness(12, 0, 12, 16);
        notice.Visibility = Visibility.Collapsed;
        // The notice shares the grid cell with the content and sits at its bottom, so it overlays
        // the page. Its new instance starts collapsed.
        Ui.Put(bodyGrid, notice, 1, 0);

        Content = shellGrid;
    }

    private FrameworkElement WebhookSettings()
    {
        var list = Ui.Stack();
        // With no hooks only an empty-state card with an add button is shown. Otherwise a
        // right-aligned add button precedes one card per hook.
        if (Admin.Hooks.Count == 0)
        {
            list.Children.Add(Ui.Box(Ui.Empty("hook", "尚未配置 Webhook", "添加一份事件通知配置，可在会话中编辑或停用。", Ui.ActionButton("添加 Webhook", () => EditHook(null), "plus", "primary")), "Card", "Line", 0, 8));
        }
        else
        {
            var add = Ui.ActionButton("添加 Webhook", () => EditHook(null), "plus", "primary");
            add.HorizontalAlignment = HorizontalAlignment.Right;
            list.Children.Add(Ui.Gap(add, 0, 0, 0, 10));
            foreach (var hook in Admin.Hooks)
            {
                var actions = Ui.Row(
                    Switch(hook.Name + " 启用", hook.Enabled, v => { hook.Enabled = v; Done("已更新 Webhook 状态", "Webhooks"); }),
                    Edit("编辑配置", () => EditHook(hook)),
                    Ui.ActionButton("移除", () => ShowForm("移除 Webhook", "移除", FieldText("配置文件", hook.Name), () => { Admin.Hooks.Remove(hook); return null; }, () => Done("已移除 Webhook", "Webhooks"), false, 460), null, "plain"));
                list.Children.Add(Ui.Gap(Ui.Box(ItemRow(hook.Name, hook.Enabled ? "事件通知配置已启用" : "已停用", actions), "Card", "Line", 0, 8), 0, 0, 0, 8));
            }
        }
        list.Children.Add(Ui.Gap(Hint("配置文本保存在本次会话，不会向外部地址发送事件。"), 0, 9, 0, 0));
        return list;
    }

    /// <summary>
    /// A null hook means a new one: the fields get sample defaults, and the new Hook is added only
    /// after validation passes. An existing hook is edited in place.
    /// </summary>
    private void EditHook(Hook hook)
    {
        var filename = Input("文件名", hook?.Name ?? "file-events.yaml");
        var config = Input("配置文本", hook?.Config ?? "events:\n  - file.created\n  - file.renamed\nendpoint: https://hooks.example.test/files");
        config.MaxLength = 8192;
        config.MinHeight = 135;
        config.TextWrapping = TextWrapping.Wrap;
        config.AcceptsReturn = true;
        config.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        ShowForm(hook == null ? "添加 Webhook" : "编辑 Webhook", "保存", Ui.Stack(Field("文件名", filename), Field("配置文本", config)), () =>
        {
            string name = filename.Text.Trim();
            // Checks run in order: the file-name rules of InvalidName, then a name unique without
            // regard to case (ignoring the hook being edited, so saving unchanged passes), then
            // non-blank text.
            if (InvalidName(name) != null) return "请输入有效的配置文件名。";
            if (Admin.Hooks.Any(h => !ReferenceEquals(h, hook) && h.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) return "已有同名配置。";
            if (string.IsNullOrWhiteSpace(config.Text)) return "请填写配置文本。";
            var target = hook ?? new Hook();
            target.Name = name;
            target.Config = config.Text;
            if (hook == null) Admin.Hooks.Add(target);
            return null;
        }, () => Done("已保存 Webhook 配置", "Webhooks"), false, 460);
    }

    private static string CodeError(string code)
    {
        // An empty code is allowed and means no code. Otherwise it must be 4 to 8 ASCII letters or
        // digits, so "ab12" passes and "abc" is rejected.
        if (code.Length != 0 && !Regex.IsMatch(code, "^[a-zA-Z0-9]{4,8}$")) return "访问码需为 4 至 8 位字母或数字，也可以留空。";
        return null;
    }

    private void CreateShare()
    {
        // Entries without a parent cannot be shared, and the action does nothing on a drive
        // without sharing.
        var items = selection.Where(f => f.Parent != null).ToArray();
        if (items.Length == 0 || !ActiveDrive.Sharing) return;
        // Drops any selected entry that is inside another selected entry. Selecting a folder and a
        // file within it therefore shares just the folder.
        items = items.Where(f => !items.Any(p => !ReferenceEquals(p, f) && p.Contains(f))).ToArray();
        // Top-level names must be distinct without regard to case, because the share holds them
        // side by side.
        if (items.Select(f => f.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count() != items.Length)
        {
            Notify("分享内有同名项目，请分开创建");
            return;
        }
        // The drive is captured once, so the form publishes to the same drive even if ActiveDrive
        // changes while it is open.
        var d = ActiveDrive;
        var days = Pick("有效期", ShareDurations, x => x, data.Options(d).ShareDays);
        var code = Input("访问码", "");
        ShowForm("创建分享", "生成演示链接", Ui.Stack(FieldText("分享内容", string.Join("、", items.Select(f => f.Name))), Field("有效期", days), Field("访问码（可选）", code)), () =>
        {
            string error = CodeError(code.Text.Trim());
            if (error != null) return error;
            data.Publish(d, items, code.Text.Trim(), Picked<string>(days));
            return null;
        }, () =>
        {
            // The filter is reset to all so the new share is visible on the page opened next.
            shareFilter = "全部";
            Navigate("我的分享", d.Root, "", true);
            Done("已生成演示分享链接", "分享");
        }, false, 460);
    }

    private FrameworkElement SharesPage()
    {
        if (!ActiveDrive.Sharing) return Unsupported("我的分享");
        // Lists only shares of the active drive that match the status tab and whose name or URL
        // contains the search query.
        var shares = data.Shares.Where(s => ReferenceEquals(s.Drive, ActiveDrive) && (shareFilter == "全部" || s.Status == shareFilter) && (HasText(s.Name, query) || HasText(s.Url, query))).ToArray();
        var list = Ui.Stack();
        foreach (var share in shares)
        {
            var row = Ui.Grid("Auto,*,Auto", "*");
            Ui.Put(row, Ui.Box(Ui.Glyph("link", 20, "Blue"), "BlueSoft", null, 10, 8), 0, 0);
            var text = Ui.Stack(Ui.Text(share.Name, 15, "Text", true), Ui.Gap(Ui.Text(share.Url + "   ·   " + (share.Expires.HasValue ? share.Expires.Value.ToString("yyyy-MM-dd") + " 到期" : "长期有效"), 12, "Muted", false), 0, 5, 0, 0));
            Ui.Put(row, Ui.Gap(text, 12, 0, 8, 0), 1, 0);
            var actions = Ui.Row(Ui.Badge(share.Status, share.Status == "有效" ? "Good" : "Gold"));
            // ShareActions copies the link with its code and ShareMenu builds the row's menu.
            var links = new ShareActions { share = share, shell = this };
            var copy = Ui.ActionButton("复制链接", links.CopyLink, "copy", "surface");
            // Copying is offered only for shares with the valid status; expired or revoked ones
            // keep the button disabled.
            copy.IsEnabled = share.Status == "有效";
            actions.Children.Add(Ui.Gap(copy, 7, 0, 0, 0));
            var tools = new ShareMenu { actions = links };
            tools.more = Ui.IconButton("分享操作", "more", tools.Open, "Muted");
            actions.Children.Add(tools.more);
            Ui.Put(row, actions, 2, 0);
            list.Children.Add(Ui.Gap(Ui.Box(row, "Card", "Line", 13, 8), 0, 0, 0, 7));
        }
        if (shares.Length == 0)
            list.Children.Add(Ui.Box(Ui.Empty("link", "当前没有分享", "可在我的文件中选择一个或多个项目，再创建分享。", null), "Card", "Line", 0, 8));
        return AdminPage("我的分享", Ui.ActionButton("批量转存", ImportShares, "download", "primary"),
            Ui.Stack(Ui.Gap(Ui.Text(ActiveDrive.Name, 13, "Muted", false), 0, 0, 0, 9), Tabs(new[] { "全部", "有效", "已过期", "已撤销" }, shareFilter, x => { shareFilter = x; Refresh(true); })),
            list, true);
    }

    private void ShareDetails(Share share)
    {
        ReadDialog("分享详情", Ui.Stack(
            FieldText("内容", string.Join("、", share.Contents.Children.Select(f => f.Name))),
            FieldText("链接", share.Url),
            FieldText("访问码", share.Code.Length == 0 ? "无" : share.Code),
            FieldText("状态", share.Status)));
    }

    private void ShareCode(Share share)
    {
        var code = Input("访问码", share.Code);
        ShowForm("修改访问码", "保存", Field("访问码", code), () =>
        {
            string error = CodeError(code.Text.Trim());
            // The code is stored only when valid, but the error is returned either way so the form
            // can show it.
            if (error == null) share.Code = code.Text.Trim();
            return error;
        }, () => Done("已修改分享访问码", "分享"), false, 460);
    }

    private void RenewShare(Share share)
    {
        var days = Pick("有效期", ShareDurations, x => x, data.Options(share.Drive).ShareDays);
        ShowForm("分享续期", "续期", Field("有效期", days), () =>
        {
            // The new expiry is computed from the chosen duration by Workspace.Expiry.
            share.Expires = Workspace.Expiry(Picked<string>(days));
            return null;
        }, () => Done("已更新有效期", "分享"), false, 460);
    }

    private void RevokeShare(Share share)
    {
        // Revoking only sets the flag, so the share stays listed under its new status.
        ShowForm("撤销分享", "撤销", FieldText("分享", share.Name), () => { share.Revoked = true; return null; }, () => Done("已撤销分享", "分享"), false, 460);
    }

    private void ImportShares()
    {
        var d = ActiveDrive;
        if (!d.Sharing) return;
        var input = LinesInput("分享链接", "", 90);
        var folders = data.Folders.Where(f => ReferenceEquals(f.Drive, d)).ToList();
        // Defaults to the open folder when it belongs to this drive, otherwise to the drive root.
        var pick = Pick("保存目录", folders, f => f.Path, folder != null && ReferenceEquals(folder.Drive, d) ? folder : d.Root);
        var check = Ui.Text("", 12, "Muted", false);
        check.TextWrapping = TextWrapping.Wrap;
        var sample = Ui.ActionButton("填入示例", () => input.Text = "https://dramelio.example.test/s/coast-guide", "link", "link");
        var body = Ui.Stack(
            Field("分享链接 · 每行一条", input),
            Ui.Row(sample, Ui.Gap(Hint("有访问码时，在链接后加空格和 #访问码。"), 5, 0, 0, 0)),
            Ui.Gap(DestinationField("保存目录", pick), 0, 12, 0, 0),
            check);
        input.TextChanged += (s, e) => check.Text = "待检查 " + Lines(input.Text).Length + " 条链接";
        ShowForm("批量转存分享", "开始转存", body, () =>
        {
            var lines = Lines(input.Text);
            if (lines.Length == 0) return "请先输入分享链接。";
            var found = new List<Share>();
            var errors = new List<string>();
            for (int i = 0; i < lines.Length; i++)
            {
                // The first token of each line is the URL, and an optional second token is the
                // code with or without a leading '#'. For example "…/s/x #ab12" gives the code
                // "ab12".
                var tokens = Regex.Split(lines[i], "\\s+");
                // The URL is matched without regard to case against local shares. Missing or
                // non-valid shares and code mismatches are collected as errors rather than
                // stopping at the first one.
                var share = data.Shares.FirstOrDefault(sh => sh.Url.Equals(tokens[0], StringComparison.OrdinalIgnoreCase));
                if (share == null || share.Status != "有效")
                {
                    errors.Add("第 " + LineNumber(input.Text, lines[i]) + " 行没有有效的本地分享");
                    continue;
                }
                if (share.Code != "" && (tokens.Length < 2 || tokens[1].TrimStart('#') != share.Code))
                {
                    errors.Add("第 " + LineNumber(input.Text, lines[i]) + " 行的访问码不匹配");
                    continue;
                }
                // The same share given twice with different line text is imported only once.
                if (!found.Contains(share)) found.Add(share);
            }
            // Nothing is copied unless every line passed. At most three errors are shown.
            if (errors.Count != 0) return string.Join("；", errors.Take(3)) + "。";
            var target = Picked<Entry>(pick);
            // The chosen folder may have been removed while the form was open, so it is checked
            // again before copying.
            if (!data.Folders.Contains(target)) return "目标目录已移除。";
            foreach (var share in found)
                foreach (var item in share.Contents.Children)
                {
                    // Each copy is renamed by Workspace.AvailableName, so it never clashes with an
                    // item already in the target folder.
                    string name = Workspace.AvailableName(target, item.Name, item.IsFolder, null);
                    item.CopyInto(target).Name = name;
                }
            return null;
        }, () =>
        {
            Navigate("我的文件", Picked<Entry>(pick), "", true);
            Done("分享内容已存入目标目录", "分享");
        }, false, 600);
    }

    private static string[] Lines(string text)
    {
        // Splits on CR and LF, trims, drops blank lines and removes exact duplicates in order. For
        // example "a\n\n a \nb\na" gives ["a", "b"].
        return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length != 0).Distinct(StringComparer.Ordinal).ToArray();
    }

    // A line of Lines() by its number in the user's own text, blank and repeated lines counted.
    private static int LineNumber(string text, string line)
    {
        return Array.FindIndex(text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None), s => s.Trim() == line) + 1;
    }

    private static bool ValidRemote(string value)
    {
        if (value.StartsWith("ed2k://|file|", StringComparison.OrdinalIgnoreCase))
        {
            var parts = value.Split('|');
            return parts.Length >= 6 && parts[2].Length > 0 && long.TryParse(parts[3], out long size) && size >= 0 && Regex.IsMatch(parts[4], "^[a-fA-F0-9]{32}$");
        }
        if (!Uri.TryCreate(value, UriKind.Absolute, out Uri uri)) return false;
        // A magnet link must carry an "xt=urn:" parameter. Other URIs must be http, https or ftp
        // with a host.
        if (uri.Scheme == "magnet") return value.IndexOf("xt=urn:", StringComparison.OrdinalIgnoreCase) >= 0;
        return (uri.Scheme == "https" || uri.Scheme == "http" || uri.Scheme == "ftp") && uri.Host.Length > 0;
    }

    private void CreateRemote()
    {
        var d = ActiveDrive;
        if (!d.CloudTasks) return;
        var opts = data.Options(d);
        var folders = data.Folders.Where(f => ReferenceEquals(f.Drive, d)).ToList();
        // Defaults to the drive's saved remote folder when it still exists among this drive's
        // folders, otherwise to the root.
        var pick = Pick("保存目录", folders, f => f.Path, folders.Contains(opts.RemoteFolder) ? opts.RemoteFolder : d.Root);
        var links = LinesInput("任务链接", "", 110);
        var sample = Ui.ActionButton("填入示例", () => links.Text = "https://media.example.test/coast-session.zip", "link", "link");
        // Set inside the validator and read by the follow-up to build the completion message.
        int count = 0, skipped = 0;
        ShowForm("新建云下载", "创建任务", Ui.Stack(
            Field("任务链接 · 每行一条", links),
            Ui.Row(sample, Ui.Gap(Hint("支持 HTTP、HTTPS、FTP、Magnet 和 ED2K。"), 6, 0, 0, 0)),
            Ui.Gap(DestinationField("保存目录", pick), 0, 14, 0, 0)), () =>
        {
            var lines = Lines(links.Text);
            if (lines.Length == 0) return "请输入至少一个链接。";
            for (int i = 0; i < lines.Length; i++)
                if (!ValidRemote(lines[i])) return "第 " + LineNumber(links.Text, lines[i]) + " 行不是支持的任务链接。";
            var target = Picked<Entry>(pick);
            if (!data.Folders.Contains(target)) return "目标目录已移除。";
            // With SkipDuplicate on, a link is skipped when a cloud-download job for the same link
            // on this drive exists in any state except failed. For three links with one already
            // queued, two tasks are created and one is counted as skipped.
            var fresh = lines.Where(l => !opts.SkipDuplicate || !data.Jobs.Any(j => j.Kind == "云下载" && ReferenceEquals(j.TargetDrive, d) && j.RemoteLink == l && j.State != "失败")).ToArray();
            // When every link is a duplicate the form stays open with a message instead of
            // creating nothing.
            if (fresh.Length == 0) return "这些链接已有任务。可以在任务列表继续或重试。";
            foreach (var link in fresh) data.QueueRemote(link, target, null);
            count = fresh.Length;
            skipped = lines.Length - count;
            return null;
        }, () =>
        {
            Navigate("云下载", d.Root, "", true);
            Done("已创建 " + count + " 个云下载任务" + (skipped > 0 ? "，跳过重复 " + skipped + " 个" : ""), "云下载");
        }, false, 590);
    }
}
}
