/*
 * Builds the window's title bar and sidebar, switches pages, and runs the periodic job tick and
 * the global keyboard shortcuts. Navigate is the central path for changing location. It saves the
 * outgoing multi-drive location, resets list controls, records history, rebuilds the title and
 * then calls Refresh. Refresh rebuilds the sidebar and picks a page builder by name. Travel
 * replays history entries through Navigate without recording them. Local folder uploads are
 * inventoried, checked against a per-drive daily quota, and queued with a commit step that runs
 * only when the job finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;

namespace dramelio;

internal sealed partial class Shell : Window
{
    /// <summary>
    /// Clears and rebuilds the whole title grid from current state, so it must run after page,
    /// query or mode change. The search field is replaced by a new TextBox on every call, so code
    /// that held the previous box holds a control no longer shown.
    /// </summary>
    private void BuildTitle()
    {
        titleGrid.Children.Clear();
        var brand = Ui.Row(Art.Logo(29), Ui.Gap(Ui.Text("dramelio", 17, "Text", true), 8, 0, 0, 0));
        // In the compact rail the separator and subtitle are left out to save width.
        if (!Rail)
        {
            brand.Children.Add(Ui.Gap(new Border { Width = 1, Height = 14, Background = Ui.BrushOf("Line") }, 12, 0, 10, 0));
            brand.Children.Add(Ui.Text("多网盘管理", 11.5, "Muted"));
        }
        Ui.Put(titleGrid, Ui.Gap(brand, 17, 0, 14, 0), 0);
        var inner = Ui.Grid("Auto,*,Auto");
        Ui.Put(inner, Ui.Glyph("search", 16, "Muted"), 0);
        // The box shows the current query only on search pages or during record search; every
        // other page starts with an empty box.
        search = new TextBox
        {
            BorderThickness = new Thickness(0), Background = Brushes.Transparent, Foreground = Ui.BrushOf("Text"), CaretBrush = Ui.BrushOf("Text"), MinHeight = 24, Padding = new Thickness(0),
            FontSize = 12.5, VerticalContentAlignment = VerticalAlignment.Center,
            Text = page == "搜索结果" || page == "本盘搜索" || RecordSearch ? query : ""
        };
        var hint = IsSingle ? $"搜索 {ActiveDrive.Name} 中的文件或标签" : "搜索所有网盘中的文件";
        // Record search overrides the drive hint, with wording chosen by the current page.
        if (RecordSearch) hint = "搜索本账号的" + (page == "我的分享" ? "分享或链接" : page == "回收站" ? "回收项目" : "任务");
        Ui.Name(search, hint);
        // The placeholder sits in the same single-cell grid as the box and ignores hit tests, so
        // clicks on it reach the TextBox underneath.
        var placeholder = Ui.Text(hint, 12.5, "Muted");
        placeholder.IsHitTestVisible = false;
        placeholder.Visibility = search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        var layers = Ui.Grid("*");
        Ui.Put(layers, search, 0);
        Ui.Put(layers, placeholder, 0);
        Ui.Put(inner, Ui.Gap(layers, 9, 0, 7, 0), 1);
        // The same empty-text rule used at build time is reapplied on every edit, so the
        // placeholder stays in step with typed text.
        search.TextChanged += (_, _) => placeholder.Visibility = search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        var kbd = Ui.Pad(Ui.Box(Ui.Text("Ctrl K", 10.5, "Muted"), "Soft", null, 0, 3), 5, 1);
        kbd.VerticalAlignment = VerticalAlignment.Center;
        Ui.Put(inner, kbd, 2);
        var frame = Ui.Pad(Ui.Box(inner, "Card", "Line", 0, 5), 10, 0);
        frame.HorizontalAlignment = HorizontalAlignment.Center; frame.Width = Rail ? 290 : 360; frame.Height = 32;
        frame.VerticalAlignment = VerticalAlignment.Center;
        search.GotKeyboardFocus += (_, _) => frame.BorderBrush = Ui.BrushOf("Accent");
        search.LostKeyboardFocus += (_, _) => frame.BorderBrush = Ui.BrushOf("Line");
        // Inside WindowChrome the title area would otherwise take the mouse as caption space;
        // marking the frame hit-testable lets the search box receive clicks.
        WindowChrome.SetIsHitTestVisibleInChrome(frame, true);
        Ui.Put(titleGrid, frame, 1);
        // The maximize button's label and icon are read from WindowState when the title is built,
        // while its action checks WindowState again at click time.
        var controls = Ui.Row(
            Caption("最小化", "min", () => SystemCommands.MinimizeWindow(this)),
            Caption(WindowState == WindowState.Maximized ? "还原" : "最大化", WindowState == WindowState.Maximized ? "restore" : "max",
                () => { if (WindowState == WindowState.Maximized) SystemCommands.RestoreWindow(this); else SystemCommands.MaximizeWindow(this); }),
            Caption("关闭", "close", Close));
        WindowChrome.SetIsHitTestVisibleInChrome(controls, true);
        Ui.Put(titleGrid, controls, 2);
    }

    private Button Caption(string label, string icon, Action a)
    {
        var b = Ui.IconButton(label, icon, a, "Muted"); b.Width = 43; b.Height = 40; return b;
    }

    /// <summary>
    /// Rebuilds the sidebar as three rows: the mode tabs, a scrolling page list, and a footer dock.
    /// Which list and footer appear depends on IsSingle and on whether the current page is an admin
    /// page.
    /// </summary>
    private void BuildNav()
    {
        bool admin = AdminPages.Contains(page);
        var root = Ui.Grid("*", "Auto,*,Auto");
        // The rail stacks the three tabs in one column of three rows; the wide layout puts them
        // side by side in one row.
        var tabs = Ui.Grid(Rail ? "*" : "*,*,*", Rail ? "Auto,Auto,Auto" : "Auto");
        // Each mode returns to where it was last left. Single goes to LastSingleFolder, multi
        // restores lastGlobal or falls back to "工作台" with no folder and an empty query, and admin
        // reopens lastAdminPage. Multi shows as active only when the page is neither single nor
        // admin.
        var modes = new[]
        {
            ModeButton("单盘", "folder", IsSingle, () => Navigate("我的文件", LastSingleFolder())),
            ModeButton("多盘", "storage", !admin && !IsSingle,
                () => Navigate(lastGlobal?.Page ?? "工作台", lastGlobal?.Folder, lastGlobal?.Query ?? "")),
            ModeButton("管理", "settings", admin, () => Navigate(lastAdminPage))
        };
        for (int i = 0; i < modes.Length; i++) Ui.Put(tabs, modes[i], Rail ? 0 : i, Rail ? i : 0);
        var shell = Ui.Box(tabs, "Soft", "Line", 2, 6);
        Ui.Put(root, Ui.Gap(shell, Rail ? 7 : 10, 5, Rail ? 7 : 10, 3), 0, 0);
        var list = Ui.Stack();
        list.Margin = new Thickness(Rail ? 7 : 10, 6, Rail ? 7 : 10, 0);
        // Adds one NavItem per page name, with the icon looked up in Pages. "文件浏览" is marked
        // current only when no folder is open, because a folder view highlights its drive entry
        // below instead. Only "传输队列" gets a badge, and only while data.Running is above zero.
        void Items(string[] names)
        {
            foreach (var item in names)
                list.Children.Add(NavItem(item, Pages[item], () => Navigate(item),
                    page == item && (item != "文件浏览" || folder == null), null,
                    item == "传输队列" && data.Running > 0 ? data.Running.ToString() : null));
        }
        if (IsSingle)
        {
            BuildDriveNav(list);
        }
        else if (!admin)
        {
            GroupLabel(list, "浏览", 3);
            Items(["工作台", "文件浏览", "最近文件"]);
            GroupLabel(list, "管理", 17);
            Items(["网盘账户", "传输队列", "挂载管理", "备份计划"]);
            GroupLabel(list, "已连接网盘", 18);
            // Adds one entry per connected drive, using the drive's hue avatar as the icon. It is
            // current when the file browser is showing a folder on that drive.
            foreach (var d in data.Drives)
                list.Children.Add(NavItem(d.Name, null, () => Navigate("我的文件", d.Root),
                    page == "文件浏览" && folder?.Drive == d, Art.Account(d.Hue, 23)));
        }
        else
        {
            GroupLabel(list, "服务管理", 3);
            Items(["WebDAV", "API 令牌", "设备"]);
            GroupLabel(list, "诊断与维护", 14);
            Items(["性能监控", "日志", "设置", "关于"]);
            GroupLabel(list, "账户", 14);
            Items(["会员中心", "个人中心"]);
        }
        Ui.Put(root, Ui.Scroll(list), 0, 1);
        var dock = Ui.Stack();
        dock.Margin = new Thickness(Rail ? 7 : 10, 6, Rail ? 7 : 10, 12);
        dock.Children.Add(Ui.Gap(Ui.Rule(), 5, 0, 5, 7));
        if (IsSingle)
        {
            DriveFooter(dock);
        }
        else if (!admin)
        {
            // The rail shows icon-only items, one per row. The wide layout puts the same four
            // destinations in a two-by-two grid of text buttons.
            if (Rail)
            {
                foreach (var dest in new[] { "日志", "设置", "会员中心", "个人中心" })
                    dock.Children.Add(NavItem(dest, Pages[dest], () => Navigate(dest), false));
            }
            else
            {
                var link = Ui.Grid("*,*", "Auto,Auto");
                var items = new[] { "日志", "设置", "会员中心", "个人中心" };
                for (int i = 0; i < items.Length; i++)
                {
                    string dest = items[i];
                    var b = Ui.ActionButton(dest, () => Navigate(dest), Pages[dest], "plain");
                    b.HorizontalContentAlignment = HorizontalAlignment.Left; b.Padding = new Thickness(6, 2, 0, 2);
                    // Column is i % 2 and row is i / 2, so i = 3 lands in column 1, row 1.
                    Ui.Put(link, b, i % 2, i / 2);
                }
                dock.Children.Add(link);
            }
        }
        var local = Ui.Row(Ui.Dot("Teal", 6), Ui.Gap(Ui.Text("本地演示工作区", 11.5, "Muted"), 8, 0, 0, 0));
        if (!Rail) dock.Children.Add(Ui.Gap(local, 14, 12, 0, 2));
        Ui.Put(root, dock, 0, 2);
        sidebar.Child = root;
    }

    /// <summary>
    /// Builds an icon button in the rail or a text button otherwise. The active mode is shown both
    /// by the Card background and by an automation status, so assistive tools see the same
    /// selection.
    /// </summary>
    private Button ModeButton(string label, string icon, bool active, Action action)
    {
        var button = Rail ? Ui.IconButton(label, icon, action, "Muted")
            : Ui.ActionButton(label, action, null, "plain");
        button.MinHeight = 28; button.Padding = new Thickness(4, 2, 4, 2);
        button.Background = active ? Ui.BrushOf("Card") : Brushes.Transparent;
        button.ToolTip = label;
        AutomationStatus(button, active ? "已选中" : "未选中");
        return button;
    }

    /// <summary>
    /// The margin argument is the label's top margin. In the rail, every group except "工作区" is
    /// marked by a rule instead.
    /// </summary>
    private void GroupLabel(StackPanel panel, string label, int margin)
    {
        if (!Rail) panel.Children.Add(Ui.Gap(Ui.Text(label, 11.5, "Muted", true), 12, margin, 0, 6));
        // In the compact rail, groups are separated by a rule instead of a label.
        else if (label != "工作区") panel.Children.Add(Ui.Gap(Ui.Rule(), 6, 10, 6, 8));
    }

    /// <summary>
    /// A custom element, such as a drive avatar, replaces the glyph. In the rail only the icon
    /// column is built, so the label survives only as tooltip and hit name, and the count badge is
    /// not shown.
    /// </summary>
    private Button NavItem(string label, string icon, Action action, bool current,
        UIElement custom = null, string count = null)
    {
        var g = Ui.Grid(Rail ? "*" : "39,*,Auto");
        var glyph = custom ?? Ui.Glyph(icon, 18, current ? "Accent" : "Muted");
        var iconHost = new ContentControl
        {
            Content = glyph, HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        Ui.Put(g, iconHost, 0);
        if (!Rail)
        {
            Ui.Put(g, Ui.Text(label, 13.5, current ? "Accent" : "Text", current), 1);
            if (count != null)
            {
                Ui.Put(g, Ui.Gap(Ui.Badge(count, "Blue"), 0, 0, 10, 0), 2);
            }
        }
        var content = Ui.Box(g, current ? "Selected" : null, null, 0, 5);
        var layers = Ui.Grid("*");
        Ui.Put(layers, content, 0);
        // The current item gets a 3-pixel accent bar at its left edge, laid over the content in
        // the same grid cell.
        if (current)
        {
            var rule = new Border
            {
                Width = 3, Height = 16, CornerRadius = new CornerRadius(2),
                Background = Ui.BrushOf("Accent"), HorizontalAlignment = HorizontalAlignment.Left
            };
            Ui.Put(layers, rule, 0);
        }
        var b = Ui.Hit(label, layers, action);
        b.Height = 36; b.ToolTip = label; b.Margin = new Thickness(0, 1, 0, 1);
        return b;
    }

    /// <summary>
    /// Changes location and rebuilds the UI. The comparisons below read page, folder and query
    /// before they are overwritten at the end. Passing remember as false leaves history untouched.
    /// </summary>
    private void Navigate(string destination, Entry dir = null, string term = "", bool remember = true)
    {
        // The outgoing location is saved only if it is a multi-drive page, so the multi mode tab
        // can return there later.
        if (!SinglePages.Contains(page) && !AdminPages.Contains(page)) lastGlobal = new Location { Page = page, Folder = folder, Query = query };
        if (SinglePages.Contains(destination))
        {
            // A missing folder falls back to the last single-drive folder. A folder no longer in
            // data.Folders falls back to its drive's root.
            dir ??= LastSingleFolder();
            if (!data.Folders.Contains(dir)) dir = dir.Drive.Root;
            if (activeDrive != dir.Drive || page != destination || folder != dir || query != term)
            {
                // A different location resets list controls. Reselecting the same
                // location, such as clicking the drive again, keeps those controls.
                category = "全部"; filterStar = false; deepFilter = false; tagFilter = "";
            }
            activeDrive = dir.Drive;
            // "我的文件" remembers the folder per drive and as the last directory. Other single-drive
            // pages change neither.
            if (destination == "我的文件") remembered[activeDrive] = dir;
            if (destination == "我的文件") lastDirectory = dir;
        }
        // Transfer pages reset their task filters on every visit, including revisiting the same
        // page.
        if (destination is "本盘传输" or "云下载" or "传输队列")
        {
            taskFilter = "全部"; taskKind = "所有类型";
        }
        if (AdminPages.Contains(destination)) lastAdminPage = destination;
        if (destination == "文件浏览") lastDirectory = dir;
        filePageIndex = 0;
        if (remember)
        {
            // Navigating to a new location clears forward history, as a browser
            // does: the current location remains the last entry.
            if (historyIndex < 0 || page != destination || folder != dir || query != term)
            {
                if (historyIndex < history.Count - 1) history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
                history.Add(new Location { Page = destination, Folder = dir, Query = term });
                historyIndex = history.Count - 1;
            }
        }
        // A null term is normalised to an empty query. Selection is always cleared, even when the
        // location is unchanged.
        page = destination; folder = dir; query = term ?? ""; selected = null; selection.Clear();
        // The title is rebuilt before Refresh, so the search box reflects the new page and query.
        BuildTitle(); Refresh(false);
    }

    // Back and forward keep ordinary navigation alongside keyboard shortcuts.
    private void Travel(int step)
    {
        // Out-of-range steps are ignored. The index moves before Navigate is called, and Navigate
        // with remember false does not rewrite history, although it still updates lastGlobal and
        // the other per-mode state.
        int next = historyIndex + step;
        if (next < 0 || next >= history.Count) return;
        historyIndex = next;
        var item = history[next];
        Navigate(item.Page, item.Folder, item.Query, remember: false);
    }

    private void Refresh(bool keepScroll = true)
    {
        // The scroll offset is read before the references are cleared. Each page builder then sets
        // only the references its page uses, so the tick and key handlers cannot act on controls
        // from the previous page.
        double offset = keepScroll && pageScroll != null ? pageScroll.VerticalOffset : 0;
        pageScroll = null; fileList = null; fileBody = null; selectionBar = null; detailHost = null; liveLogHost = null; perfUpdate = null;
        BuildNav();
        // Any page name not listed here throws, so each new page needs a case.
        FrameworkElement content = page switch
        {
            "我的文件" or "我的星标" or "本盘最近" or "本盘搜索" or "媒体库" => ExplorerPage(),
            "本盘传输" or "云下载" => TransfersPage(),
            "我的分享" => SharesPage(),
            "回收站" => TrashPage(),
            "网盘设置" => DriveSettings(),
            "扩展" => ExtensionPage(),
            "工作台" => OverviewPage(),
            "最近文件" or "文件浏览" or "搜索结果" => ExplorerPage(),
            "网盘账户" => AccountsPage(),
            "传输队列" => TransfersPage(),
            "挂载管理" => MountsPage(),
            "备份计划" => BackupsPage(),
            "设置" => SettingsPage(),
            "日志" => LogsPage(),
            "会员中心" => MembershipPage(),
            "个人中心" => ProfilePage(),
            "WebDAV" => WebDavPage(),
            "API 令牌" => TokensPage(),
            "设备" => DevicesPage(),
            "性能监控" => PerformancePage(),
            "关于" => AboutPage(),
            _ => throw new InvalidOperationException("未知页面 " + page)
        };
        content.Margin = new Thickness(Rail ? 21 : 27, 20, Rail ? 21 : 27, 16);
        pageHost.Content = content;
        // The offset is restored only if the new page registered a scroll viewer through
        // Scrolling.
        if (offset > 0 && pageScroll != null) pageScroll.ScrollToVerticalOffset(offset);
    }

    /// <summary>
    /// Page builders wrap their content here so Refresh can find the viewer and restore its offset.
    /// </summary>
    private FrameworkElement Scrolling(UIElement content)
    {
        pageScroll = Ui.Scroll(content);
        return pageScroll;
    }

    private void Notify(string message)
    {
        noticeText.Text = message; notice.Visibility = Visibility.Visible;
        // Stopping and then starting restarts noticeTimer's interval from this call, for each new
        // message.
        noticeTimer.Stop(); noticeTimer.Start();
    }

    private void TimerTick(object sender, EventArgs e)
    {
        var now = DateTime.UtcNow;
        // The elapsed time is capped at 3 seconds, so after a 10-second stall jobs advance only 3
        // seconds' worth.
        var step = Math.Min(3, (now - lastTick).TotalSeconds); lastTick = now;
        bool done = false;
        data.AllocateBandwidth();
        if (!monitor.Paused)
        {
            // Sampling and the page's perfUpdate callback are skipped entirely while the monitor
            // is paused.
            monitor.Sample(data.Jobs);
            perfUpdate?.Invoke();
        }
        // Iterates a snapshot, so Jobs can change during the loop without breaking the
        // enumeration. A true result from Advance is logged, at Error level when the state is
        // "失败", under "备份" or "传输".
        foreach (var item in data.Jobs.ToArray())
        {
            if (item.Advance(step))
            {
                done = true;
                data.Log(item.Name + " · " + item.State, item.State == "失败" ? Severity.Error : Severity.Info,
                    item.Kind == "备份" ? "备份" : "传输");
            }
        }
        // After a finished job, pages that list jobs are fully rebuilt, file pages get
        // RefreshFilesAfterJob, and any other page rebuilds only the sidebar to update the running
        // badge.
        if (done)
        {
            if (page == "工作台" || page == "传输队列" || page == "备份计划" || page == "本盘传输" || page == "云下载") Refresh();
            else if (fileBody != null) RefreshFilesAfterJob();
            else BuildNav();
        }
    }

    // Global keyboard shortcuts handled in the shell so they work from any page.
    private void Keys(object sender, KeyEventArgs e)
    {
        // Ctrl+K focuses the search box and selects its text, so typing replaces the old query.
        if (e.Key == Key.K && Keyboard.Modifiers == ModifierKeys.Control)
        { search.Focus(); search.SelectAll(); e.Handled = true; return; }
        // Back and forward use Alt+arrows without clashing with caret
        // movement, which owns the arrows when the search field is focused.
        if (e.Key == Key.System && Keyboard.Modifiers == ModifierKeys.Alt
            && (e.SystemKey == Key.Left || e.SystemKey == Key.Right))
        { Travel(e.SystemKey == Key.Left ? -1 : 1); e.Handled = true; return; }
        // While the search box has focus only Enter and Escape are handled. Every other key
        // returns here, so file shortcuts such as Backspace or Delete cannot fire while typing.
        if (search.IsKeyboardFocusWithin)
        {
            if (e.Key == Key.Enter)
            {
                var q = search.Text.Trim();
                // An empty query is ignored, except in record search, where it clears the filter.
                if (q.Length > 0 || RecordSearch)
                {
                    // Record search stays on the current page. Single-drive search goes to "本盘搜索"
                    // scoped to the drive root, and multi-drive search goes to "搜索结果" with no
                    // folder.
                    Navigate(RecordSearch ? page : IsSingle ? "本盘搜索" : "搜索结果",
                        IsSingle ? ActiveDrive.Root : null, q);
                    fileList?.Focus();
                }
                e.Handled = true;
            }
            if (e.Key == Key.Escape)
            {
                search.Clear();
                // Escape clears the box. It reloads a record page with an empty query, steps back
                // out of a search page, or otherwise just drops focus.
                if (RecordSearch && query.Length > 0) Navigate(page, ActiveDrive.Root);
                else if (page == "搜索结果" || page == "本盘搜索") Travel(-1);
                else Keyboard.ClearFocus();
                e.Handled = true;
            }
            return;
        }
        if (fileList != null && fileList.IsKeyboardFocusWithin)
        {
            // File shortcuts act on the selected entry.
            if (e.Key == Key.Return && selected != null)
            { OpenEntry(selected); e.Handled = true; }
            // Rename needs exactly one selected entry that has a parent, so entries without a
            // parent cannot be renamed from the keyboard.
            if (e.Key == Key.F2 && selection.Count == 1 && selected?.Parent != null)
            { Rename(selected); e.Handled = true; }
            // Delete moves the selection to the trash only in single-drive mode.
            if (e.Key == Key.Delete && IsSingle && selection.Count > 0)
            { TrashSelection(); e.Handled = true; }
            // Backspace opens the parent folder. In single-drive mode it stops at the drive root;
            // in multi-drive mode a root's null parent leads to the browser with no folder.
            if (e.Key == Key.Back && (page == "文件浏览" || page == "我的文件") && folder != null
                && (!IsSingle || folder.Parent != null))
            { Navigate(IsSingle ? "我的文件" : "文件浏览", folder.Parent); e.Handled = true; }
        }
    }

    /// <summary>
    /// Needs an open folder as the target. The drive is captured now so the commit can detect that
    /// the folder has since moved.
    /// </summary>
    private void UploadFolder()
    {
        var target = folder; if (target == null) return;
        var targetDrive = target.Drive;
        using var picker = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = "选择加入演示上传队列的文件夹",
            ShowNewFolderButton = false
        };
        if (picker.ShowDialog(new PickerOwner(this)) != System.Windows.Forms.DialogResult.OK) return;
        try
        {
            var root = new DirectoryInfo(picker.SelectedPath);
            // Drive roots, which have no parent, and reparse points are rejected.
            if (root.Parent == null || root.Attributes.HasFlag(FileAttributes.ReparsePoint)) { Notify("请选择普通文件夹"); return; }
            // Only names, folder structure and sizes are recorded; no file
            // contents are copied.
            var ignored = Admin.Ignored.Split([',', '，', ';', ' '], StringSplitOptions.RemoveEmptyEntries).Select(x => "." + x.Trim().TrimStart('.')).ToArray();
            // The ignored list above splits Admin.Ignored on commas, full-width commas, semicolons
            // and spaces, then adds a dot to each entry, so "tmp，.log" becomes ".tmp" and ".log".
            var tree = new Entry { Name = root.Name, IsFolder = true };
            // Walks the tree recursively in name order and skips reparse points at every level.
            // Files are kept only if their extension is not ignored and their size is at most
            // MaxMB times 1,048,576 bytes; a negative MaxMB counts as 0.
            void Inventory(DirectoryInfo directory, Entry parent)
            {
                foreach (var item in directory.EnumerateFileSystemInfos().OrderBy(x => x.Name))
                {
                    if ((item.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                    // A file's size in MB is bytes divided by 10485.76, rounded up, then divided
                    // by 100. For example, 1,500,000 bytes gives 143.05…, rounded up to 144, which
                    // is 1.44. An empty file counts as 0.01.
                    if (item is DirectoryInfo sub)
                    {
                        var node = new Entry { Name = sub.Name, IsFolder = true };
                        parent.Add(node); Inventory(sub, node);
                    }
                    else if (item is FileInfo file && !ignored.Contains(file.Extension, StringComparer.OrdinalIgnoreCase)
                             && file.Length <= Math.Max(0, Admin.MaxMB) * 1048576L)
                        // Sizes are in MB, rounded up to two decimals.
                        parent.Add(new Entry { Name = file.Name, SizeMB = file.Length == 0 ? .01 : Math.Ceiling(file.Length / 10485.76) / 100 });
                }
            }
            Inventory(root, tree);
            // A name clash is caught here before queueing, and checked again when the job commits.
            if (target.Has(tree.Name)) { Notify("目标目录已有同名项目"); return; }
            // The whole tree's size is checked against the drive's daily quota before the form
            // opens.
            var blocked = UploadBudget(target.Drive, tree.BytesMB);
            if (blocked != null) { Notify(blocked); return; }
            ShowForm("上传文件夹", "加入上传队列", Ui.Stack(
                FieldText("文件夹", tree.Name),
                FieldText("目标", target.Path),
                FieldText("内容", tree.Descendants().Count(f => !f.IsFolder) + " 个文件   ·   " + Entry.FormatSize(tree.BytesMB)),
                Hint("演示队列只使用名称、目录结构与大小。")),
                () =>
                {
                    // Nothing touches the target until the job completes. Its commit checks again
                    // that the folder is still on the same drive and the name still free, and
                    // only then copies the tree in.
                    data.Enqueue(tree.Name, "上传", "本机", target.Path, tree.BytesMB, 6, 0, "进行中", () =>
                    {
                        // Returns an error text instead of copying if the folder was removed,
                        // moved to another drive, or has gained an item with the same name.
                        if (!data.Folders.Contains(target) || target.Drive != targetDrive || target.Has(tree.Name)) return "目标目录已变化。";
                        tree.CopyInto(target); return null;
                    });
                    return null;
                }, () => { Notify("已加入上传队列"); Navigate(page, folder, query); });
        }
        catch (IOException) { Notify("无法读取文件夹中的部分文件"); }
        catch (UnauthorizedAccessException) { Notify("无法访问文件夹中的部分项目"); }
    }

    // Checks a new upload against the drive's daily upload quota.
    private string UploadBudget(Drive drive, double size)
    {
        // Returns a message when the upload would exceed the quota, or null when it is allowed. A
        // limit of 0 means unlimited. The GB limit is compared in MB times 1000: with a limit of
        // 5, 3200 uploaded today, 1500 queued and a 400 upload, 5100 > 5000, so it is blocked.
        int limit = data.Options(drive).DailyUploadGB;
        if (limit == 0) return null;
        double today = data.UploadedOn(drive, DateTime.Today);
        // Paused and running uploads to this drive count toward the quota.
        double queued = data.Jobs.Where(j => j.TargetDrive == drive && j.Kind == "上传"
            && (j.State is "已暂停" or "进行中")).Sum(j => j.SizeMB);
        return today + queued + size > limit * 1000
            ? "加上待传文件后将超过此账号的每日上传额度。" : null;
    }

    // Per-drive daily upload quota.
    private void TrafficDialog()
    {
        // The drive and its options are captured when the dialog opens, so the save applies to
        // that drive even if the active drive changes.
        var drive = ActiveDrive; var opt = data.Options(drive);
        var limit = Input("每日上传额度", opt.DailyUploadGB.ToString());
        var history = Ui.ActionButton("最近 30 天", () => TrafficHistory(drive), "calendar", "surface");
        ShowForm("每日上传流量", "保存额度",
            Ui.Stack(FieldText("当前网盘", drive.Name), FieldText("今日已完成上传", Entry.FormatSize(data.UploadedOn(drive, DateTime.Today))),
                Field("每日上传额度（GB）", limit), Hint("0 表示不限。新增或重试上传时计入已完成和已排队的文件。"),
                Ui.Gap(history, 0, 12, 0, 0)),
            () =>
            {
                // Only whole numbers from 0 to 100000 are accepted. The option changes only when
                // validation passes.
                if (!int.TryParse(limit.Text, out var gb) || gb < 0 || gb > 100000) return "请输入 0 至 100000 的整数。";
                opt.DailyUploadGB = gb;
                return null;
            }, () => Done("已保存此网盘的上传额度", "传输"));
    }

    private void TrafficHistory(Drive drive)
    {
        var list = new ListBox { Height = 220 };
        // Lists today first (i = 0) back through 29 days ago, one line per day.
        for (int i = 0; i < 30; i++)
        {
            var day = DateTime.Today.AddDays(-i);
            list.Items.Add(day.ToString("yyyy-MM-dd") + "      " + Entry.FormatSize(data.UploadedOn(drive, day)));
        }
        ReadDialog("最近 30 天", Ui.Stack(FieldText("网盘", drive.Name), Field("日期 / 已完成上传", list)));
    }

    // Queue actions menu for the transfer pages.
    private void QueueTools(Button anchor, IList<Transfer> visible)
    {
        // The menu opens below the anchor. The quota item is offered only on "本盘传输".
        var menu = new ContextMenu { PlacementTarget = anchor, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
        if (page == "本盘传输") AddMenu(menu, "每日上传流量", TrafficDialog);
        AddMenu(menu, "清除已完成记录", () =>
        {
            // Only completed jobs in the view passed when the menu opened are counted. Nothing is
            // removed from data.Jobs until the form is confirmed.
            var done = visible.Where(j => j.State == "已完成").ToList();
            if (done.Count == 0) { Notify("当前视图没有已完成的记录"); return; }
            ShowForm("清除已完成记录", "清除记录", Hint("将清除当前视图中 " + done.Count + " 条已完成记录。已保存的文件仍可在目录中找到。"),
                () => { foreach (var job in done) data.Jobs.Remove(job); return null; }, () => Done("已清除已完成记录", "传输"));
        });
        // Setting IsOpen shows the menu immediately.
        menu.IsOpen = true;
    }
}
