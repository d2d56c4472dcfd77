/*
 * Builds the Devices, About and Settings pages of the shell window, and holds the handlers their
 * controls call. Each page method returns a fresh element tree built from the current values in
 * `data.Admin`, `data.Preferences` and a few shell fields such as `settingsTab`, `theme` and
 * `compactRows`. Handlers change that state directly or through form callbacks, then call
 * `Refresh`, `Done` or `Navigate` so the page is rebuilt with the new values. Startup preferences
 * reach disk only through `SavePreferences` and `SaveLastFolder`; every other setting here lives
 * only in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace dramelio
{
    internal sealed partial class Shell : Window
    {
        /// <summary>
        /// Builds one card per entry in `Admin.Devices`, in list order, under an info band. The
        /// card header shows the icon, name and platform line, and a badge that marks the current
        /// device. Below a divider sit the address and the action buttons.
        /// </summary>
        private FrameworkElement DevicesPage()
        {
            var list = Ui.Stack(InfoBand("此列表使用示例设备。网络地址默认隐藏。", "info"));
            foreach (var d in Admin.Devices)
            {
                var row = Ui.Grid("Auto,*,Auto", "*");
                // The current device gets blue colours and every other device gets teal, so the
                // icon and the badge match.
                Ui.Put(row, Ui.Box(Ui.Glyph("screen", 23, d.Current ? "Blue" : "Teal"), d.Current ? "BlueSoft" : "TealSoft", null, 9, 7), 0);
                Ui.Put(row, Ui.Gap(Ui.Stack(Ui.Text(d.Name, 16, "Text", true), Ui.Gap(Ui.Text(d.Platform + "   ·   dramelio " + d.Version, 12, "Muted"), 0, 2, 0, 0)), 12, 0, 0, 0), 1);
                Ui.Put(row, Ui.Badge(d.Current ? "本设备" : "其他设备", d.Current ? "Blue" : "Teal"), 2);
                // The reveal button flips `Revealed` on that device object and rebuilds the page,
                // so the label and the address text below follow the new value.
                StackPanel actions = Ui.Row(
                    Ui.ActionButton(d.Revealed ? "隐藏地址" : "显示地址", delegate { d.Revealed = !d.Revealed; Refresh(true); }, "eye"),
                    Ui.Gap(Ui.ActionButton("设备属性", delegate { ReadDevice(d); }, "info"), 6, 0, 0, 0));
                // The remove button is added only for other devices, so the current device can
                // never be removed from this page.
                if (!d.Current) actions.Children.Add(Ui.Gap(Ui.ActionButton("移除设备", delegate { RemoveDevice(d); }, "close", "plain"), 4, 0, 0, 0));
                // The real address is shown only while `Revealed` is set; otherwise a fixed masked
                // string takes its place.
                var address = Ui.Text(d.Revealed ? d.Address : "192.0.2.••", 13, "Muted");
                var content = Ui.Stack(row, Ui.Gap(Ui.Rule(), 0, 12, 0, 8), HeadingInline(address, actions));
                list.Children.Add(Ui.Gap(Ui.Box(content, "Card", "Line", 14, 8), 0, 0, 0, 9));
            }
            // The count badge is read when the page is built, so it changes after a removal only
            // because the page is rebuilt.
            return AdminPage("设备", Ui.Badge(Admin.Devices.Count + " 台设备", "Blue"), null, list);
        }

        /// <summary>
        /// Opens a read-only dialog with the device's fields. The address follows the same
        /// `Revealed` rule as the card, and the last-seen time is formatted to the minute, for
        /// example "2024-05-01 09:30".
        /// </summary>
        private void ReadDevice(ClientDevice d)
        {
            ReadDialog("设备属性", Ui.Stack(
                FieldText("设备名称", d.Name),
                FieldText("平台 / 版本", d.Platform + " / " + d.Version),
                FieldText("示例网络地址", d.Revealed ? d.Address : "已隐藏"),
                FieldText("最近活动", d.Seen.ToString("yyyy-MM-dd HH:mm")),
                FieldText("设备关系", d.Current ? "本设备" : "其他演示设备")));
        }

        /// <summary>
        /// This repeats the current-device check from `DevicesPage`, so a call from elsewhere still
        /// cannot remove the current device. The list item is removed only when the form is
        /// confirmed, and the page is then rebuilt through `Done`.
        /// </summary>
        private void RemoveDevice(ClientDevice d)
        {
            if (d.Current) return;
            ShowForm("移除设备", "确认移除", FieldText("将移除的演示设备", d.Name), delegate { Admin.Devices.Remove(d); return null; }, delegate { Done("已移除演示设备", "设备"); });
        }

        /// <summary>
        /// Builds the static About page. Its only live values are the update channel, and a button
        /// that opens the System and Cache settings tab through `OpenSettings`.
        /// </summary>
        private FrameworkElement AboutPage()
        {
            StackPanel id = Ui.Row(
                Art.Logo(58),
                Ui.Gap(Ui.Stack(Ui.Text("dramelio", 27, "Text", true), Ui.Text("多网盘桌面工作区", 13, "Muted")), 16, 0, 0, 0));
            StackPanel card = Ui.Stack(
                Ui.Gap(Ui.Box(id, "Card", "Line", 17, 8), 0, 0, 0, 15),
                Group("应用信息",
                    ItemRow("桌面原型", "版本 2.0.0   ·   Windows / WPF", Ui.Badge("本地运行", "Teal")),
                    ItemRow("更新通道", Admin.Channel, Ui.ActionButton("更新设置", delegate { OpenSettings("系统与缓存"); }, "settings"))),
                Group("版本记录",
                    ItemRow("2.0 · 单盘空间", "增加单盘浏览、云下载、分享转存与回收站。", Ui.ActionButton("查看版本记录", delegate { ReadDialog("版本记录", Ui.Stack(FieldText("2.0 · 单盘空间", "按网盘能力提供文件、媒体、分享与回收站，任务汇总到全局队列。"), FieldText("1.1 · 管理中心", "新增九个管理入口、六类设置、实时与归档日志，以及演示账户和方案联动。"), FieldText("1.0 · 工作区", "工作台、文件浏览、网盘连接、传输、挂载和备份。"))); }, "history"))),
                InfoBand("网盘连接、服务和账户使用本地示例。启动偏好由你选择保存，日志文件由你选择导出。", "info"));
            return AdminPage("关于 dramelio", null, null, card);
        }

        /// <summary>
        /// `Pref` and `Admin` are shortcuts into `data`. Changes made through them act on the
        /// shared objects the rest of the shell reads.
        /// </summary>
        private DesktopPreferences Pref { get { return data.Preferences; } }
        private AdminState Admin { get { return data.Admin; } }

        /// <summary>
        /// The tab must be stored before `Navigate` runs, because `SettingsPage` reads
        /// `settingsTab` when it builds the page.
        /// </summary>
        private void OpenSettings(string category)
        {
            settingsTab = category;
            Navigate("设置", null, string.Empty, true);
        }

        /// <summary>
        /// Picks the tab body by exact string match on `settingsTab`. Any value that matches no
        /// label, including null, falls through to the desktop settings.
        /// </summary>
        private FrameworkElement SettingsPage()
        {
            FrameworkElement content;
            if (settingsTab == "系统与缓存") content = SystemSettings();
            else if (settingsTab == "Web 服务器") content = WebSettings();
            else if (settingsTab == "下载与上传") content = TransferSettings();
            else if (settingsTab == "日志设置") content = LoggingSettings();
            else if (settingsTab == "Webhooks") content = WebhookSettings();
            else content = DesktopSettings();
            // Switching tabs stores the new label and calls `Refresh(false)`, so the next build
            // takes a different branch above.
            FrameworkElement tabs = Tabs(SettingGroups, settingsTab, delegate(string group) { settingsTab = group; Refresh(false); });
            // The save button appears only while the active tab equals the first entry of
            // `SettingGroups`.
            UIElement action = settingsTab == SettingGroups[0] ? Ui.ActionButton("保存启动偏好", SavePreferences, "check", "primary") : null;
            return AdminPage("设置", action, tabs, content);
        }

        /// <summary>
        /// Copies the session theme and row density into the preferences object before writing it.
        /// `LastFolder` is stored only when remembering folders is on; otherwise it is cleared to
        /// an empty string.
        /// </summary>
        private void SavePreferences()
        {
            Pref.Theme = theme;
            Pref.Compact = compactRows;
            // A missing `lastDirectory` also gives an empty string, so `LastFolder` is never null
            // here.
            Pref.LastFolder = Pref.RememberFolder ? lastDirectory?.Path ?? string.Empty : string.Empty;
            try
            {
                // `preferencesSaved` is set and the log entry written only after `Write` returns.
                // A failed write leaves both untouched.
                Pref.Write(preferencesFile);
                preferencesSaved = true;
                data.Log("已保存桌面启动偏好", Severity.Info, "设置");
                Notify("已保存，下次启动时使用这些界面偏好");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException) { Notify("无法保存偏好，当前会话仍可使用"); }
        }

        /// <summary>
        /// Reads the preferences file again instead of using the in-memory `Pref`, so unsaved
        /// changes made this session are not written along with the folder.
        /// </summary>
        private void SaveLastFolder()
        {
            try
            {
                DesktopPreferences saved = DesktopPreferences.Read(preferencesFile);
                // The `RememberFolder` flag in the saved file decides, not the current switch. If
                // the file has it off, nothing is written.
                if (!saved.RememberFolder) return;
                saved.LastFolder = lastDirectory?.Path ?? string.Empty;
                saved.Write(preferencesFile);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException) { }
        }

        /// <summary>
        /// Builds the Desktop tab. Most controls write straight into `Pref` or into shell fields;
        /// they reach disk only when the save button calls `SavePreferences`.
        /// </summary>
        private FrameworkElement DesktopSettings()
        {
            // The local `theme` control shadows the field, so `this.theme` is needed to read the
            // current theme value.
            var theme = Choice("窗口主题", new[] { "跟随系统", "浅色", "深色" }, this.theme, ChangeTheme);
            var language = Ui.Text("简体中文", 13, "Text");
            // Density changes only `compactRows`. `SavePreferences` later copies it into
            // `Pref.Compact`.
            var density = Choice("文件列表密度", new[] { "标准", "紧凑" }, compactRows ? "紧凑" : "标准", delegate(string value) { compactRows = value == "紧凑"; });
            var launch = Choice("启动页面", new[] { "我的文件", "工作台", "文件浏览" }, Pref.LaunchPage, delegate(string value) { Pref.LaunchPage = value; });
            // `int.Parse` cannot fail here, because the choices are fixed numeric strings. The
            // page index is reset because an index valid at one page size can point past the end
            // at another: page 9 at 50 per page covers items 450 to 499, but with 500 items at 500
            // per page only page 0 exists.
            var pageSize = Choice("每页文件数", new[] { "50", "100", "200", "500", "1000" }, Pref.PageSize.ToString(), delegate(string value) { Pref.PageSize = int.Parse(value); filePageIndex = 0; });
            return Ui.Stack(
                Group("外观",
                    ItemRow("窗口主题", "窗口、列表和对话框使用相同主题。", theme),
                    ItemRow("界面语言", "当前原型提供的显示语言。", language),
                    ItemRow("列表密度", "标准行高 44 DIP，紧凑行高 34 DIP。", density)),
                Group("启动与文件浏览",
                    ItemRow("启动页面", "保存启动偏好后，下次打开应用时生效。", launch),
                    ItemRow("记住上次目录", "从我的文件或文件浏览启动时，返回上次访问的示例目录。", Switch("记住上次目录", Pref.RememberFolder, delegate(bool value) { Pref.RememberFolder = value; })),
                    ItemRow("记录最近文件", "关闭后暂停记录，并隐藏最近打开的文件。", Switch("记录最近文件", Pref.RecentEnabled, delegate(bool value) { Pref.RecentEnabled = value; })),
                    ItemRow("最多保留的最近文件", "超出数量时移除最早的打开记录。", Choice("最近文件上限", new[] { "20", "50", "100", "200", "500" }, Pref.RecentLimit.ToString(), delegate(string value) { Pref.RecentLimit = int.Parse(value); data.TrimRecent(); })),
                    ItemRow("每页文件数", "适用于目录和跨网盘搜索结果。", pageSize)),
                Group("媒体",
                    ItemRow("视频缩略图", "在演示视频的网格视图中显示样例封面。", Switch("视频缩略图", Pref.VideoThumbnails, delegate(bool value) { Pref.VideoThumbnails = value; })),
                    ItemRow("幻灯片与字幕", Pref.SlideSeconds + " 秒 / 张   ·   " + (Pref.LoopSlides ? "循环" : "单次") + "   ·   " + Pref.SubtitleEncoding, Edit("播放设置", EditMedia)),
                    ItemRow("幻灯片预览", "通过演示封面查看切换间隔和循环方式。", Ui.ActionButton("预览播放", PreviewSlides, "play"))),
                Group("界面状态",
                    ItemRow("目录读取失败", "预览失败提示，并在原目录重试。", Ui.ActionButton("预览重试", delegate { failedFolder = data.Drives[0].Root; Navigate("文件浏览", failedFolder, string.Empty, true); }, "retry"))));
        }

        /// <summary>
        /// Edits the slide interval, which is limited to 1 to 3600 seconds, along with the loop
        /// mode and the subtitle encoding. Loop mode is stored as a bool, true only when the
        /// looping option is picked.
        /// </summary>
        private void EditMedia()
        {
            EditOptions("播放设置", "设置",
                Number("幻灯片间隔（秒）", Pref.SlideSeconds, 1, 3600, delegate(int value) { Pref.SlideSeconds = value; }),
                OneOf("播放到最后一项", Pref.LoopSlides ? "循环播放" : "停止播放", new[] { "停止播放", "循环播放" }, delegate(string value) { Pref.LoopSlides = value == "循环播放"; }),
                OneOf("默认字幕编码", Pref.SubtitleEncoding, new[] { "gb18030", "gbk", "gb2312", "big5", "shift_jis", "euc-jp", "euc-kr", "windows-1252", "iso-8859-1" }, delegate(string value) { Pref.SubtitleEncoding = value; }));
        }

        /// <summary>
        /// Shows a fixed set of three covers in a dialog. A `DispatcherTimer` advances them at the
        /// `Pref.SlideSeconds` interval, honouring `Pref.LoopSlides`.
        /// </summary>
        private void PreviewSlides()
        {
            string[] titles = { "海岸线", "山野短片", "品牌配色参考" };
            string[] hues = { "Teal", "Violet", "Blue" };
            int index = 0;
            TextBlock title = Ui.Text(string.Empty, 16, "Text", true);
            ContentControl panel = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch };
            // `show` replaces the cover and the caption together, so the two always refer to the
            // same slide.
            Action<int> show = delegate(int value)
            {
                panel.Content = MediaCover(hues[value], titles[value], 300);
                title.Text = titles[value];
            };
            // The interval is read once, when the preview opens, so changing it during the preview
            // has no effect until the next one.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Pref.SlideSeconds) };
            timer.Tick += delegate
            {
                // With three slides and no loop, the index goes 0, 1, 2, then stays at 2 and the
                // timer stops. With loop on, 2 + 1 = 3 and 3 % 3 = 0 wraps back to the first
                // slide. `LoopSlides` is read on each tick.
                index = index + 1 >= titles.Length && !Pref.LoopSlides ? titles.Length - 1 : (index + 1) % titles.Length;
                show(index);
                if (index == titles.Length - 1 && !Pref.LoopSlides) timer.Stop();
            };
            show(index);
            timer.Start();
            // The "next" button stops automatic advancing for good and clamps at the last slide,
            // so repeated presses stay on slide 2 and never wrap.
            try { ReadDialog("幻灯片预览", Ui.Stack(panel, Ui.Gap(title, 0, 10, 0, 0), Ui.Gap(Ui.ActionButton("下一张", delegate { timer.Stop(); index = Math.Min(index + 1, titles.Length - 1); show(index); }, "right"), 0, 8, 0, 0))); }
            finally { timer.Stop(); }
        }

        /// <summary>
        /// Renders a landscape picture that fills and crops to a bordered box of the given height.
        /// The NaN width and height clear the image's fixed size so it can follow the border.
        /// `ClipToBounds` cuts off the part that `UniformToFill` pushes outside the box.
        /// </summary>
        private FrameworkElement MediaCover(string hue, string name, double height)
        {
            Image image = Art.Landscape(hue, 160);
            image.Stretch = Stretch.UniformToFill;
            image.Width = Double.NaN;
            image.Height = Double.NaN;
            Border border = Ui.Box(image, hue + "Soft", null, 0, 4);
            border.Height = height;
            border.ClipToBounds = true;
            border.ToolTip = "样例封面 · " + name;
            return border;
        }

        /// <summary>
        /// Builds the System and Cache tab. Summary texts are computed when the page is built, and
        /// each edit dialog writes into `Admin` through its callbacks.
        /// </summary>
        private FrameworkElement SystemSettings()
        {
            // A cache time of 0 is shown as never expiring; any other value is shown in seconds,
            // for example 300 becomes "300 秒".
            string cache = Admin.CacheSeconds == 0 ? "永不过期" : Admin.CacheSeconds + " 秒";
            return Ui.Stack(
                Group("主机与启动",
                    ItemRow("设备名称与启动延迟", Admin.DeviceName + "   ·   " + Admin.StartDelay + " 秒", Edit("编辑主机", delegate
                    {
                        // The setter also renames the device marked `Current`. `First` throws if
                        // no device has `Current` set.
                        Option name = Word("设备名称", Admin.DeviceName, delegate(string value) { Admin.DeviceName = value; Admin.Devices.First(delegate(ClientDevice d) { return d.Current; }).Name = value; }, false, false);
                        // The validator rejects empty names and names longer than 32 characters.
                        // It returns an error message, or null when the name is accepted.
                        name.Validate = delegate(string value) { return value.Length == 0 || value.Length > 32 ? "设备名称须为 1 至 32 个字符。" : null; };
                        EditOptions("主机设置", "设置",
                            name,
                            Number("启动延迟（秒）", Admin.StartDelay, 0, 3600, delegate(int value) { Admin.StartDelay = value; }));
                    })),
                    ItemRow("临时文件位置", Admin.TempPath, Edit("编辑位置", delegate { EditOptions("临时文件位置", "设置", Word("暂存目录", Admin.TempPath, delegate(string value) { Admin.TempPath = value; }, false, false)); }))),
                Group("缓存",
                    ItemRow("目录缓存", cache + "   ·   " + (Admin.PersistCache ? "持久化已选" : "会话缓存"), Edit("目录缓存设置", delegate
                    {
                        // The cache time range runs from 0 up to 2592000 seconds, which is 30
                        // days; 0 keeps the never-expires meaning used in the summary.
                        EditOptions("目录缓存", "设置",
                            Number("缓存有效期（秒，0 为不限）", Admin.CacheSeconds, 0, 2592000, delegate(int value) { Admin.CacheSeconds = value; }),
                            OneOf("缓存策略", Admin.PersistCache ? "持久化" : "仅当前会话", new[] { "仅当前会话", "持久化" }, delegate(string value) { Admin.PersistCache = value == "持久化"; }));
                    })),
                    ItemRow("文件缓冲磁盘缓存", Admin.CachePath + "   ·   " + (Admin.CacheGB == 0 ? "不限" : Admin.CacheGB + " GB") + "   ·   " + Admin.Eviction, Edit("磁盘缓存设置", delegate
                    {
                        EditOptions("文件缓冲磁盘缓存", "设置",
                            Word("缓存目录", Admin.CachePath, delegate(string value) { Admin.CachePath = value; }, false, false),
                            Number("最大容量（GB，0 为不限）", Admin.CacheGB, 0, 100000, delegate(int value) { Admin.CacheGB = value; }),
                            OneOf("淘汰策略", Admin.Eviction, new[] { "最近最少使用", "最先写入" }, delegate(string value) { Admin.Eviction = value; }));
                    })),
                    ItemRow("已配置缓存的目录", cachedFolders.Count + " 个目录", Ui.ActionButton("管理目录", ConfigureCache, "folder"))),
                Group("访问与更新",
                    ItemRow("进程黑名单", string.IsNullOrWhiteSpace(Admin.BlockedApps) ? "尚未配置进程" : Admin.BlockedApps.Replace("\n", "、"), Edit("编辑进程", delegate { EditOptions("进程黑名单", "设置", Word("进程名称（每行一个）", Admin.BlockedApps, delegate(string value) { Admin.BlockedApps = value; }, true, true)); })),
                    ItemRow("更新通道", Admin.Channel + "   ·   " + (Admin.UpdateProxy == "" ? "直连" : "已配置代理"), Edit("更新设置", delegate
                    {
                        EditOptions("更新设置", "设置",
                            OneOf("通道", Admin.Channel, new[] { "正式版", "测试版" }, delegate(string value) { Admin.Channel = value; }),
                            Word("更新代理（可留空）", Admin.UpdateProxy, delegate(string value) { Admin.UpdateProxy = value; }, true, false));
                    }))),
                Hint("系统和缓存配置用于本次会话的界面演示。"));
        }

        /// <summary>
        /// Lists every folder in `data.Folders` as a checkbox, ticked if it is already in
        /// `cachedFolders`, and keeps each folder paired with its box.
        /// </summary>
        private void ConfigureCache()
        {
            var list = Ui.Stack();
            var boxes = new List<Tuple<Entry, CheckBox>>();
            foreach (Entry f in data.Folders)
            {
                CheckBox box = new CheckBox { Content = f.Path, IsChecked = cachedFolders.Contains(f), Foreground = Ui.BrushOf("Text") };
                boxes.Add(Tuple.Create(f, box));
                list.Children.Add(Ui.Gap(box, 0, 0, 0, 5));
            }
            ShowForm("缓存目录", "保存", list, delegate
            {
                // On save the set is cleared and rebuilt from the ticked boxes only. Folders that
                // were cached but are no longer in `data.Folders` are dropped as well.
                cachedFolders.Clear();
                // `IsChecked` is a nullable bool, so comparing with `true` treats both false and
                // null as unticked.
                foreach (Tuple<Entry, CheckBox> item in boxes.Where(delegate(Tuple<Entry, CheckBox> x) { return x.Item2.IsChecked == true; })) cachedFolders.Add(item.Item1);
                return null;
            }, delegate { Done("已保存缓存目录", "缓存"); });
        }

        /// <summary>
        /// Builds the Web Server tab. Port numbers are limited to 1 to 65535, the range of valid
        /// TCP ports.
        /// </summary>
        private FrameworkElement WebSettings()
        {
            return Ui.Stack(
                Group("Web 服务器",
                    ItemRow("服务端口", Admin.ServerPort.ToString(), Edit("编辑端口", delegate { EditOptions("服务端口", "设置", Number("端口", Admin.ServerPort, 1, 65535, delegate(int value) { Admin.ServerPort = value; })); })),
                    ItemRow("HTTPS", "在配置预览中使用加密连接。", Switch("启用 HTTPS", Admin.Https, delegate(bool value) { Admin.Https = value; Done("已更新 HTTPS 配置", "设置"); }))),
                Group("TLS 证书",
                    ItemRow("证书来源", Admin.CertSource, Choice("证书来源", new[] { "证书文件", "PEM 配置示例", "自签名示例" }, Admin.CertSource, delegate(string value) { Admin.CertSource = value; Refresh(true); })),
                    ItemRow("证书配置", Admin.CertSource == "证书文件" ? Admin.CertificateLabel + "   ·   " + Admin.PrivateKeyLabel : "查看此方式的示例配置", Admin.CertSource == "证书文件" ? Edit("编辑文件引用", delegate { EditOptions("证书文件引用", "设置", Word("证书文件名", Admin.CertificateLabel, delegate(string value) { Admin.CertificateLabel = value; }, false, false), Word("私钥文件名", Admin.PrivateKeyLabel, delegate(string value) { Admin.PrivateKeyLabel = value; }, false, false)); }) : Ui.ActionButton("查看示例", delegate { ReadDialog("证书配置示例", FieldText("配置方式", Admin.CertSource == "自签名示例" ? "预览自签名证书配置，证书签发由正式服务处理。" : "部署时由服务端读取证书与私钥。本原型使用预设示例引用。")); }, "info"))),
                Group("恢复配置",
                    ItemRow("恢复 Web 服务器默认值", "将本次会话的端口、HTTPS 与证书引用恢复为初始设置。", Ui.ActionButton("恢复默认值", ResetWebSettings, "retry"))),
                InfoBand("服务配置只更新本地演示状态。", "info"));
        }

        /// <summary>
        /// After a confirmation form, this restores port 19798, plain HTTP, the file-based
        /// certificate source and the starting certificate and key names. `Done` runs only after
        /// the form's action has been applied.
        /// </summary>
        private void ResetWebSettings()
        {
            ShowForm("恢复 Web 服务器默认值", "恢复默认值", Hint("演示服务将使用 HTTP、19798 端口和初始证书文件名。"), delegate
            {
                Admin.ServerPort = 19798;
                Admin.Https = false;
                Admin.CertSource = "证书文件";
                Admin.CertificateLabel = "演示证书.pem";
                Admin.PrivateKeyLabel = "演示密钥.key";
                return null;
            }, delegate { Done("已恢复 Web 服务器默认配置", "设置"); });
        }

        /// <summary>
        /// Builds the Transfer tab: bandwidth limits, task limits, ignored extensions, and the
        /// upload priority list, which has move buttons on each row.
        /// </summary>
        private FrameworkElement TransferSettings()
        {
            // 0 is shown as unlimited, and any other value as a rate, for example 20 becomes "20
            // MB/s".
            Func<int, string> rate = delegate(int value) { return value == 0 ? "不限速" : value + " MB/s"; };
            StackPanel priority = Ui.Stack();
            for (int i = 0; i < Admin.Priority.Count; i++)
            {
                // Each row gets its own copy of `i`, because a C# `for` loop shares one variable
                // across iterations. Without it, every button would see the final value.
                int index = i;
                StackPanel actions = Ui.Row();
                var up = Ui.IconButton(Admin.Priority[i] + "上移", "up", delegate { MovePriority(index, -1); });
                // The first row's up button and the last row's down button are disabled, so
                // `MovePriority` never gets an offset that leaves the list.
                up.IsEnabled = i > 0;
                var down = Ui.IconButton(Admin.Priority[i] + "下移", "down", delegate { MovePriority(index, 1); });
                down.IsEnabled = i < Admin.Priority.Count - 1;
                actions.Children.Add(up);
                actions.Children.Add(down);
                priority.Children.Add(ItemRow((i + 1) + "   " + Admin.Priority[i], string.Empty, actions));
                // Dividers go only between rows, not after the last one.
                if (i < Admin.Priority.Count - 1) priority.Children.Add(Ui.Rule());
            }
            return Ui.Stack(
                Group("带宽",
                    ItemRow("下载与上传上限", "下载 " + rate(Admin.DownloadLimit) + "   ·   上传 " + rate(Admin.UploadLimit), Edit("编辑限速", delegate { EditOptions("带宽限制", "传输", Number("下载上限（MB/s，0 为不限）", Admin.DownloadLimit, 0, 100000, delegate(int value) { Admin.DownloadLimit = value; }), Number("上传上限（MB/s，0 为不限）", Admin.UploadLimit, 0, 100000, delegate(int value) { Admin.UploadLimit = value; })); }))),
                Group("任务调度",
                    ItemRow("任务限制", Admin.MaxUploads + " 项并发上传   ·   " + Admin.MaxPreprocess + " 项预处理   ·   延迟 " + Admin.UploadDelay + " 秒", Edit("编辑任务限制", delegate { EditOptions("任务限制", "传输", Number("最大预处理任务数", Admin.MaxPreprocess, 1, 64, delegate(int value) { Admin.MaxPreprocess = value; }), Number("最大上传任务数", Admin.MaxUploads, 1, 64, delegate(int value) { Admin.MaxUploads = value; }), Number("上传延迟（秒）", Admin.UploadDelay, 0, 3600, delegate(int value) { Admin.UploadDelay = value; })); })),
                    ItemRow("忽略的上传扩展名", Admin.Ignored.Length == 0 ? "未设置" : Admin.Ignored, Edit("编辑扩展名", delegate { EditOptions("忽略的上传扩展名", "传输", Word("扩展名，用逗号分隔", Admin.Ignored, delegate(string value) { Admin.Ignored = value; }, true, false)); }))),
                Ui.Gap(Ui.Text("上传操作优先级", 16, "Text", true), 0, 0, 0, 7),
                Ui.Box(priority, "Card", "Line", 0, 8));
        }

        /// <summary>
        /// Removes the item, then inserts it at `index + offset`. For [A, B, C] with index 1 and
        /// offset -1: removing B gives [A, C], and inserting at 0 gives [B, A, C]. With offset +1,
        /// inserting at 2 gives [A, C, B].
        /// </summary>
        private void MovePriority(int index, int offset)
        {
            string value = Admin.Priority[index];
            Admin.Priority.RemoveAt(index);
            Admin.Priority.Insert(index + offset, value);
            Done("已更新上传优先级", "传输");
        }

        /// <summary>
        /// Builds the Logging tab around `data.Journal`. The level lists come from the `Severity`
        /// enum names, so `Enum.Parse` always turns a picked name back into a valid level.
        /// </summary>
        private FrameworkElement LoggingSettings()
        {
            Journal j = data.Journal;
            string[] levels = Enum.GetNames(typeof(Severity));
            // One editor serves both outputs. The `backup` flag picks which journal fields it
            // shows and writes, with size limited to 1 to 1024 MB and count to 1 to 100.
            Action<bool> editFile = delegate(bool backup)
            {
                EditOptions(backup ? "备份日志输出" : "文件日志输出", "日志",
                    OneOf("最低输出级别", (backup ? j.BackupLevel : j.FileLevel).ToString(), levels, delegate(string value) { if (backup) j.BackupLevel = (Severity)Enum.Parse(typeof(Severity), value); else j.FileLevel = (Severity)Enum.Parse(typeof(Severity), value); }),
                    Number("单文件上限（MB）", backup ? j.BackupMB : j.FileMB, 1, 1024, delegate(int value) { if (backup) j.BackupMB = value; else j.FileMB = value; }),
                    Number("保留文件数", backup ? j.BackupCount : j.FileCount, 1, 100, delegate(int value) { j.SetRetention(backup, value); }));
            };
            return Ui.Stack(
                Group("输出目标",
                    ItemRow("文件日志", j.FileLevel + " 及以上   ·   " + j.FileMB + " MB / 文件   ·   保留 " + j.FileCount + " 份", Edit("编辑文件日志", delegate { editFile(false); })),
                    ItemRow("实时终端", "新事件须达到此级别才进入实时流。", Choice("终端最低级别", levels, j.TerminalLevel.ToString(), delegate(string value) { j.TerminalLevel = (Severity)Enum.Parse(typeof(Severity), value); data.Log("已调整终端输出级别", Severity.Info, "日志"); })),
                    ItemRow("备份日志", j.BackupLevel + " 及以上   ·   " + j.BackupMB + " MB / 文件   ·   保留 " + j.BackupCount + " 份", Edit("编辑备份日志", delegate { editFile(true); }))),
                Group("日志文件", ItemRow("归档列表", "查看文件大小、最近写入时间、内容和导出操作。", Ui.ActionButton("打开日志文件", delegate { logTab = "日志文件"; Navigate("日志", null, string.Empty, true); }, "log"))));
        }
    }
}
