/*
 * Builds the per-file preview window and the admin pages for the demo WebDAV service and API
 * tokens, as members of Shell that read and write the shared Admin settings and the data
 * workspace. PreviewEntry picks a viewer from the entry's Sample key: paged or single images with
 * zoom, a MediaElement player fed from a temporary copy of the built-in sample, a fixed text card,
 * or a metadata placeholder. The WebDAV and token pages are rebuilt from Admin each time they
 * render. Their edit dialogs go through ShowForm, whose validator returns an error string or null
 * and changes Admin only after every check has passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using Forms = System.Windows.Forms;

namespace dramelio {
    internal sealed partial class Shell : Window {
        /// <summary>
        /// Opens one non-modal window per entry. Owned windows are matched by a Tag holding the
        /// same Entry reference, so a second request activates the existing window instead of
        /// building another.
        /// </summary>
        private void PreviewEntry(Entry file) {
            Window existing = OwnedWindows.OfType<Window>().FirstOrDefault(x => ReferenceEquals(x.Tag, file));
            if (existing != null) { existing.Activate(); return; }
            // The size is capped at 760×620 and kept 32 pixels inside the owner, so an owner 700
            // wide gives a width of 668. The minimum sizes still apply when the owner is smaller
            // than that.
            Window win = new Window { Title = file.Name + " · dramelio 预览", Tag = file, Owner = this, FontFamily = FontFamily, Icon = Art.Logo(32).Source, Background = Ui.BrushOf("Surface"), Foreground = Ui.BrushOf("Text"), Width = Math.Min(760, ActualWidth - 32), Height = Math.Min(620, ActualHeight - 32), MinWidth = 470, MinHeight = 350, WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false };
            // There are three rows: the title band (Auto), the viewer host (*) and the footer
            // (Auto).
            Grid root = Ui.Grid("*", "Auto,*,Auto"); root.Background = Ui.BrushOf("Surface");
            StackPanel title = Ui.Stack(Ui.Text(file.Name, 20, "Text", true), Ui.Gap(Ui.Text(file.Drive.Name + "   /   " + Workspace.Category(file) + "   ·   " + file.Size, 12, "Muted"), 0, 3, 0, 0));
            Grid titleBand = Ui.Grid("*,Auto", "*"); Ui.Put(titleBand, title, 0, 0);
            // The variable is declared before it is assigned so that the click lambda can relabel
            // this same button after the star state flips.
            Button star = null;
            star = Ui.ActionButton(file.Starred ? "取消星标" : "星标", () => {
                ToggleStar(file); star.Content = file.Starred ? "取消星标" : "星标";
            }, "star", "surface"); Ui.Put(titleBand, star, 1, 0);
            Ui.Put(root, Ui.Gap(titleBand, 16, 11, 16, 10), 0, 0);
            ContentControl host = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
            Ui.Put(root, Ui.Box(host, "Soft", "Line", 5, 6), 0, 1);
            Grid footer = Ui.Grid("*,Auto", "*");
            StackPanel controls = Ui.Row();
            Ui.Put(footer, controls, 0, 0);
            TextBlock status = Ui.Text("", 11.5, "Muted");
            Ui.Put(footer, status, 1, 0);
            Ui.Put(root, Ui.Gap(footer, 12, 8, 12, 8), 0, 2);
            // Every preview gets a timer, but only the media branch starts it, on MediaOpened. The
            // Closed handler stops it in every case.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(240) };
            // temp, media and play stay null unless the media branch fills them, and the key and
            // Closed handlers check for null before using them.
            string temp = null;
            MediaElement media = null;
            Button play = null;
            // The Sample key chooses the viewer. Any value not matched below falls through to the
            // metadata placeholder.
            if (file.Sample == "guide" || file.Sample == "tide.png") {
                bool isDoc = file.Sample == "guide";
                // index and zoom are captured by the closures below, so they keep their values
                // between renders and button clicks.
                int index = 1;
                double zoom = 1;
                Image image = new Image { Stretch = System.Windows.Media.Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                ScrollViewer scroll = new ScrollViewer { Content = image, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
                host.Content = scroll;
                // With reset true, the image is refitted to the viewport. Otherwise the current
                // zoom is kept and only clamped. For example, a 1600×1200 source in an 800×500
                // viewer gives min(0.5, 0.4167) = 0.4167, which shows as 42%.
                Action<bool> render = reset => {
                    // The page is clamped to 1–4 after the buttons change it, so pressing previous
                    // on page 1 sets index to 0 and the clamp returns it to 1.
                    if (isDoc) { index = Math.Max(1, Math.Min(4, index)); image.Source = SampleImage("page-" + index + ".png"); }
                    else image.Source = SampleImage("tide.png");
                    double width = image.Source.Width, height = image.Source.Height;
                    // Before layout, the viewer's actual size is 0, so the first call only sets
                    // the source and label. The SizeChanged handler fits the image once the host
                    // has been measured.
                    if (width > 0 && height > 0 && scroll.ActualWidth > 1 && scroll.ActualHeight > 1) {
                        if (reset) zoom = Math.Min(scroll.ActualWidth / width, scroll.ActualHeight / height);
                        // Zoom always stays between 25% and 400%, whether it was fitted or set by
                        // the buttons.
                        zoom = Math.Max(0.25, Math.Min(4, zoom));
                        image.Width = width * zoom; image.Height = height * zoom;
                    }
                    // The label is written after the fit, so it shows the zoom just applied.
                    status.Text = (isDoc ? "第 " + index + " 页 / 共 4 页   " : "比例 4:3   ") + Math.Round(zoom * 100) + "%";
                };
                // Changing pages refits the new page instead of keeping the previous zoom.
                if (isDoc) { controls.Children.Add(Ui.IconButton("上一页", "back", () => { index--; render(true); }, "Muted")); controls.Children.Add(Ui.IconButton("下一页", "forward", () => { index++; render(true); }, "Muted")); }
                // Each step multiplies or divides by 1.25, so two zoom-ins from 1.0 give 1.5625,
                // shown as 156%. render(false) keeps that value instead of refitting.
                controls.Children.Add(Ui.ActionButton("缩小", () => { zoom = Math.Max(0.25, zoom / 1.25); render(false); })); controls.Children.Add(Ui.ActionButton("放大", () => { zoom = Math.Min(4, zoom * 1.25); render(false); })); controls.Children.Add(Ui.ActionButton("适应窗口", () => render(true)));
                // The guide is exported as its PDF sample rather than as the page images shown
                // here.
                controls.Children.Add(Ui.ActionButton(isDoc ? "另存 PDF" : "另存图片", () => ExportSample(win, isDoc ? "guide.pdf" : file.Sample, isDoc ? "攻略手册.pdf" : "潮汐记录.png"), "download", "plain"));
                render(true);
                // Every resize of the host refits the image and discards any manual zoom.
                host.SizeChanged += (s, e) => render(true);
            } else if (file.Sample == "shore.mp4" || file.Sample == "tide.wav") {
                bool video = file.Sample == "shore.mp4";
                // dragging stops the timer from moving the thumb while the user holds it. syncing
                // marks the timer's own writes so that ValueChanged does not treat them as user
                // seeks.
                bool playing = false, ready = false, dragging = false, syncing = false;
                Grid stage = Ui.Grid("*", "*"); stage.Background = Ui.BrushOf("#142E38"); host.Content = stage;
                // The still image sits under the player, and the player stays transparent until
                // the first Play, so audio samples and unplayed video show the still.
                Ui.Put(stage, new Image { Source = SampleImage("tide.png"), Stretch = System.Windows.Media.Stretch.Uniform }, 0, 0);
                // Manual load and unload behaviour means the element only plays or pauses through
                // the explicit Play and Pause calls.
                media = new MediaElement { LoadedBehavior = MediaState.Manual, UnloadedBehavior = MediaState.Manual, Stretch = System.Windows.Media.Stretch.Uniform, Volume = 0.4 };
                Ui.Put(stage, media, 0, 0); media.Opacity = 0;
                TextBlock message = Ui.Text("就绪", 12, "Muted");
                play = Ui.ActionButton("播放", () => {
                    if (playing) { media.Pause(); playing = false; } else { media.Play(); playing = true; media.Opacity = 1; }
                    play.Content = playing ? "暂停" : "播放";
                }, null, "primary");
                // A maximum of 8 seconds is a placeholder range until MediaOpened replaces it with
                // the real duration.
                Slider seek = new Slider { Width = 128, Minimum = 0, Maximum = 8, IsMoveToPointEnabled = true }; Ui.Name(seek, "播放位置");
                seek.AddHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent, new System.Windows.Controls.Primitives.DragStartedEventHandler((s, e) => dragging = true));
                // While dragging, ValueChanged skips seeking, and this handler seeks once to the
                // value where the thumb was released.
                seek.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, new System.Windows.Controls.Primitives.DragCompletedEventHandler((s, e) => { dragging = false; media.Position = TimeSpan.FromSeconds(seek.Value); }));
                // Clicking the track jumps the thumb (IsMoveToPointEnabled) and seeks at once
                // through this handler.
                seek.ValueChanged += (s, e) => { if (!dragging && !syncing) media.Position = TimeSpan.FromSeconds(seek.Value); };
                TextBlock sub = Ui.Text("", 13, "OnPrimary", true);
                Border subtitle = Ui.Box(sub, "#BA142E38", null, 5, 4); subtitle.HorizontalAlignment = HorizontalAlignment.Center; subtitle.VerticalAlignment = VerticalAlignment.Bottom; subtitle.Margin = new Thickness(0, 0, 0, 13); subtitle.Visibility = System.Windows.Visibility.Collapsed; Ui.Put(stage, subtitle, 0, 0);
                bool captions = false;
                controls.Children.Add(play); controls.Children.Add(Ui.Gap(seek, 9, 0, 9, 0)); controls.Children.Add(message);
                if (video) controls.Children.Add(Ui.Gap(Ui.ActionButton("字幕", () => { captions = !captions; subtitle.Visibility = captions ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }), 5, 0, 0, 0));
                controls.Children.Add(Ui.ActionButton("另存样片", () => ExportSample(win, file.Sample, file.Sample == "shore.mp4" ? "岸线慢动作.mp4" : "水面环境声.wav"), "download", "plain"));
                // Every 240 ms the tick mirrors the playback position into the slider, the time
                // label and the caption text.
                timer.Tick += (s, e) => {
                    TimeSpan position = media.Position;
                    // syncing is raised around the timer's own assignment, so the ValueChanged
                    // handler treats it as display only.
                    if (!dragging && media.NaturalDuration.HasTimeSpan) syncing = true;
                    seek.Value = dragging ? seek.Value : position.TotalSeconds;
                    if (!dragging && media.NaturalDuration.HasTimeSpan) syncing = false;
                    // When no duration is known, the total shows as 0:08, matching the slider's
                    // default range.
                    status.Text = Clock(position) + " / " + Clock(media.NaturalDuration.HasTimeSpan ? media.NaturalDuration.TimeSpan : TimeSpan.FromSeconds(8));
                    // The caption switches at the 4-second mark.
                    sub.Text = position.TotalSeconds < 4 ? "近岸等深线" : "潮间带观测记录";
                };
                // Opening makes the real duration available, so the slider range is set and
                // position tracking starts here.
                media.MediaOpened += (s, e) => {
                    ready = true; seek.Maximum = media.NaturalDuration.HasTimeSpan ? media.NaturalDuration.TimeSpan.TotalSeconds : 8;
                    message.Text = video ? "视频就绪" : "音频就绪";
                    timer.Start();
                };
                // A sample that cannot be decoded disables Play, which also blocks the Space
                // shortcut because that shortcut checks IsEnabled.
                media.MediaFailed += (s, e) => { ready = false; play.IsEnabled = false; message.Text = "样片无法预览"; };
                // At the end, playback pauses, rewinds to the start and the button resets, so the
                // next Play begins from the beginning.
                media.MediaEnded += (s, e) => { playing = false; media.Pause(); play.Content = "播放"; media.Position = TimeSpan.Zero; };
                try {
                    // MediaElement takes a Uri, so the built-in sample stream is copied to a temp
                    // file with a unique GUID name that keeps the original extension.
                    temp = Path.Combine(Path.GetTempPath(), "dramelio-" + Guid.NewGuid().ToString("N") + Path.GetExtension(file.Sample));
                    using (Stream input = SampleStream(file.Sample)) using (FileStream output = File.Create(temp)) input.CopyTo(output);
                    // Play followed by Pause makes the element open the file, so MediaOpened can
                    // fill in the duration while the media stays paused at the start.
                    media.Source = new Uri(temp); media.Play(); media.Pause();
                } catch (IOException) { message.Text = "无法载入样片"; play.IsEnabled = false; }
            } else if (file.Sample == "notes") {
                // The notes sample has no controls and shows a fixed schedule card.
                host.Content = Ui.Box(Ui.Stack(Ui.Text("拍摄日程", 25, "Text", true), Ui.Gap(Ui.Text("09:00   岸线与潮位记录\n10:30   采集水面环境声\n14:00   整理样张与手册\n16:00   复制到归档网盘", 15, "Text"), 0, 25, 0, 0)), "Card", null, 28, 8); status.Text = "文本预览";
            }
            else { host.Content = Ui.Empty("file", "文件属性", file.Kind + "   ·   " + file.Size + "   ·   " + file.Path); status.Text = "此文件仅包含演示元数据"; }
            win.Content = root;
            // The preview handler sees keys before any focused control does, so Escape closes the
            // window from anywhere in it.
            win.PreviewKeyDown += (s, e) => {
                if (e.Key == Key.Escape) win.Close();
                // Space plays through the play button, so its state and label follow, and is
                // handled here so a focused button does not click again.
                else if (e.Key == Key.Space && play != null && play.IsEnabled && "播放".Equals(play.Content)) { play.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); e.Handled = true; }
            };
            // The source is cleared before the temp file is deleted so the player lets go of the
            // file. A failed delete is ignored and the file is left in the temp folder.
            win.Closed += (s, e) => { timer.Stop(); if (media != null) media.Source = null; if (temp != null) try { File.Delete(temp); } catch (IOException) { } };
            win.Show();
        }

        /// <summary>
        /// Stars or unstars the one previewed file, as ToggleStars does for the selection.
        /// </summary>
        private void ToggleStar(Entry file) {
            file.Starred = !file.Starred;
            Done(file.Starred ? "已加星标" : "已取消星标", "文件");
        }

        /// <summary>
        /// Formats the time as minutes and two-digit seconds, so 75 seconds becomes 1:15.
        /// </summary>
        private static string Clock(TimeSpan time) { return time.ToString("m\\:ss"); }

        /// <summary>
        /// Writes a built-in sample to a location the user picks. Cancelling the dialog does
        /// nothing, and write or permission errors are reported through Notify instead of being
        /// thrown.
        /// </summary>
        private void ExportSample(Window owner, string sample, string filename) {
            SaveFileDialog picker = new SaveFileDialog { FileName = filename, Title = "保存内置样例", OverwritePrompt = true };
            if (picker.ShowDialog(owner) != true) return;
            try {
                using (Stream input = SampleStream(sample)) using (FileStream output = File.Create(picker.FileName)) input.CopyTo(output);
                Notify("已保存样例文件");
            } catch (IOException) { Notify("无法写入所选位置"); }
            catch (UnauthorizedAccessException) { Notify("无法访问所选位置"); }
        }

        /// <summary>
        /// The scheme follows the Https setting and the port follows ServerPort, and the path
        /// always ends in /dav.
        /// </summary>
        private string Endpoint { get { return (Admin.Https ? "https" : "http") + "://dramelio.example.test:" + Admin.ServerPort + "/dav"; } }

        /// <summary>
        /// A null root means unrestricted access and is labelled as all drives.
        /// </summary>
        private static string AccessRoot(Entry root) { return root?.Path ?? "所有网盘"; }

        /// <summary>
        /// The second tab lists individual users, and every other tab shows the service settings.
        /// Switching tabs stores the choice in davTab and calls Refresh(false) so the page is
        /// rebuilt.
        /// </summary>
        private FrameworkElement WebDavPage() {
            FrameworkElement tabs = Tabs(DavTabs, davTab, x => { davTab = x; Refresh(false); });
            Border status = Ui.Badge(Admin.DavEnabled ? "演示服务已启用" : "演示服务已停用", Admin.DavEnabled ? "Good" : "Gold");
            if (davTab == DavTabs[1]) {
                StackPanel users = Ui.Stack(InfoBand("独立用户可限定到单个目录，并设置为只读。", "info"));
                if (Admin.DavUsers.Count == 0) users.Children.Add(Ui.Empty("person", "还没有 WebDAV 用户", "添加独立用户，分别指定访问目录与读写权限。", Ui.ActionButton("添加 WebDAV 用户", () => EditDavUser(null), "plus", "primary")));
                foreach (DavUser user in Admin.DavUsers) {
                    StackPanel actions = Ui.Row(Edit("编辑用户", () => EditDavUser(user)), Ui.Gap(Ui.ActionButton("移除", () => RemoveDavUser(user), "close", "plain"), 5, 0, 0, 0));
                    users.Children.Add(Ui.Gap(Ui.Box(ItemRow(user.Name, AccessRoot(user.Root) + "   ·   " + (user.ReadOnly ? "只读" : "读写"), actions), "Card", "Line", 0, 8), 0, 0, 0, 8));
                }
                if (Admin.DavUsers.Count > 0) users.Children.Add(Ui.ActionButton("添加 WebDAV 用户", () => EditDavUser(null), "plus", "surface"));
                return AdminPage("WebDAV", status, tabs, users);
            }
            // The page switches write to Admin immediately, with no confirm step, and report the
            // change through Done.
            StackPanel service = Ui.Stack(Group("服务", ItemRow("启用 WebDAV", "在本地演示中预览服务状态和目录访问。", Switch("启用 WebDAV", Admin.DavEnabled, x => { Admin.DavEnabled = x; Done(x ? "已启用演示 WebDAV" : "已停用演示 WebDAV", "WebDAV"); })), ItemRow("示例地址", Endpoint, Ui.ActionButton("复制地址", () => CopyDemo(Endpoint, "示例地址"), "copy", "surface"))), Group("访问权限", DavPolicy(false), DavPolicy(true)), Group("诊断", ItemRow("访问日志", "预览访问时，在实时日志中记录 WebDAV 事件。", Switch("WebDAV 访问日志", Admin.DavLog, x => { Admin.DavLog = x; Done("已更新 WebDAV 日志设置", "WebDAV"); })), ItemRow("预览访问结果", "选择一种身份，查看其可访问的根目录和条目。", Ui.ActionButton("预览访问", PreviewDav, "eye", "surface"))));
            return AdminPage("WebDAV", status, tabs, service);
        }

        /// <summary>
        /// Summarises either the guest or the account policy in one row, and the row's edit button
        /// opens EditDavPolicy for the same side.
        /// </summary>
        private FrameworkElement DavPolicy(bool guest) {
            string title = guest ? "匿名访问" : "账户访问";
            bool allowed = guest ? Admin.GuestAccess : Admin.AccountAccess;
            bool readOnly = guest ? Admin.GuestReadOnly : Admin.AccountReadOnly;
            Entry root = guest ? Admin.GuestRoot : Admin.AccountRoot;
            return ItemRow(title, (allowed ? "已允许" : "已停用") + "   ·   " + AccessRoot(root) + "   ·   " + (readOnly ? "只读" : "读写"), Edit("编辑" + title, () => EditDavPolicy(guest)));
        }

        /// <summary>
        /// The leading null entry is the all-drives option shown through AccessRoot, followed by
        /// every folder.
        /// </summary>
        private ComboBox RootPicker(Entry current) { return Pick("访问根目录", (new Entry[] { null }).Concat(data.Folders), AccessRoot, current); }

        private void EditDavPolicy(bool guest) {
            ComboBox root = RootPicker(guest ? Admin.GuestRoot : Admin.AccountRoot);
            // The switch callbacks do nothing. Their checked state is read only when the form is
            // applied, so cancelling leaves Admin unchanged.
            CheckBox allow = Switch("允许访问", guest ? Admin.GuestAccess : Admin.AccountAccess, x => {});
            CheckBox read = Switch("只读访问", guest ? Admin.GuestReadOnly : Admin.AccountReadOnly, x => {});
            string title = guest ? "匿名访问" : "账户访问";
            ShowForm("编辑" + title, "应用", Ui.Stack(Field("允许访问", allow), Field("访问根目录", root), Field("只读访问", read)), () => {
                if (guest) { Admin.GuestAccess = allow.IsChecked.GetValueOrDefault(); Admin.GuestReadOnly = read.IsChecked.GetValueOrDefault(); Admin.GuestRoot = Picked<Entry>(root); }
                else { Admin.AccountAccess = allow.IsChecked.GetValueOrDefault(); Admin.AccountReadOnly = read.IsChecked.GetValueOrDefault(); Admin.AccountRoot = Picked<Entry>(root); }
                return null;
            }, () => Done("已更新 WebDAV " + title, "WebDAV"));
        }

        private void EditDavUser(DavUser user) {
            TextBox name = Input("用户名", user?.Name ?? "");
            ComboBox root = RootPicker(user == null ? null : user.Root);
            // New users start as read-only, and existing users keep their current setting.
            CheckBox read = Switch("只读访问", user == null ? true : user.ReadOnly, x => {});
            ShowForm(user == null ? "添加 WebDAV 用户" : "编辑 WebDAV 用户", "保存用户", Ui.Stack(Field("用户名", name), Field("访问根目录", root), Field("只读访问", read)), () => {
                string value = name.Text.Trim();
                // The length check runs on the trimmed name, so a name made only of spaces is
                // rejected as empty.
                if (value.Length == 0 || value.Length > 32) return "用户名须为 1 至 32 个字符。";
                // The comparison ignores case and skips the user being edited, so renaming Ann to
                // ann passes while a new user named ANN would be rejected.
                if (Admin.DavUsers.Any(x => !ReferenceEquals(x, user) && x.Name.Equals(value, StringComparison.OrdinalIgnoreCase))) return "用户名已存在。";
                // Editing changes the existing DavUser object in place. Only a new user is
                // appended to the list.
                DavUser chosen = user ?? new DavUser();
                chosen.Name = value;
                chosen.Root = Picked<Entry>(root);
                chosen.ReadOnly = read.IsChecked.GetValueOrDefault();
                if (user == null) Admin.DavUsers.Add(chosen);
                return null;
            }, () => Done("已保存 WebDAV 用户", "WebDAV"));
        }

        /// <summary>
        /// Removal goes through a confirmation form, and the user is removed only when that form is
        /// applied.
        /// </summary>
        private void RemoveDavUser(DavUser user) { ShowForm("移除 WebDAV 用户", "移除用户", FieldText("将移除的演示用户", user.Name), () => { Admin.DavUsers.Remove(user); return null; }, () => Done("已移除 WebDAV 用户", "WebDAV")); }

        /// <summary>
        /// Lets an admin check what each identity would see. The choices are the account, anonymous
        /// access and one entry per individual user, each labelled with a fixed prefix.
        /// </summary>
        private void PreviewDav() {
            string[] identities = new[] { "账户", "匿名" }.Concat(Admin.DavUsers.Select(u => "独立用户 · " + u.Name)).ToArray();
            ComboBox identity = Pick("访问身份", identities, x => x, null);
            StackPanel result = Ui.Stack();
            Action query = null;
            query = () => {
                result.Children.Clear();
                string name = Picked<string>(identity);
                // Individual user labels begin with their own prefix, so they never match the
                // anonymous or account checks.
                bool guest = name.StartsWith("匿名");
                bool account = name.StartsWith("账户");
                // The user is found again by its full label, and chosen stays null when the
                // account or anonymous identity is picked.
                DavUser chosen = Admin.DavUsers.FirstOrDefault(u => ("独立用户 · " + u.Name) == name);
                // Individual users have no separate allow switch; existing in the list is enough
                // for access. The account identity also needs a signed-in account.
                bool allowed = guest ? Admin.GuestAccess : account ? Admin.AccountAccess && Account.SignedIn : chosen != null;
                // With 访问日志 on, each preview is logged: refused or disabled access as Error,
                // granted access as Warn.
                void log(string summary, Severity level) { if (Admin.DavLog) data.Log(name + " · " + summary, level, "WebDAV"); }
                // The service switch is checked before the identity's own permission, so a stopped
                // service is logged as stopped and not as refused.
                if (!Admin.DavEnabled) { result.Children.Add(Ui.Empty("lock", "服务已停用", "启用演示服务后可预览目录。")); log("服务已停用", Severity.Error); return; }
                if (!allowed) { result.Children.Add(Ui.Empty("lock", "该身份不可访问", "请先在目录权限中启用对应身份。")); log("访问被拒绝", Severity.Error); return; }
                // By this point allowed is true, so for an individual user chosen is not null.
                Entry root = guest ? Admin.GuestRoot : account ? Admin.AccountRoot : chosen.Root;
                bool readOnly = guest ? Admin.GuestReadOnly : account ? Admin.AccountReadOnly : chosen.ReadOnly;
                log(AccessRoot(root) + " · " + (readOnly ? "只读" : "读写"), Severity.Warn);
                result.Children.Add(InfoBand("访问根目录：" + AccessRoot(root) + "；权限：" + (readOnly ? "只读" : "读写") + "。"));
                int count = 0;
                // The " / " separator keeps a root named a from matching ab, while the root path
                // itself still matches. The listing stops after six entries.
                foreach (Entry file in data.Files.Where(f => root == null || f.Path == root.Path || f.Path.StartsWith(root.Path + " / ", StringComparison.Ordinal))) { result.Children.Add(Ui.Gap(ItemRow(file.Name, file.Path + "；" + Workspace.Category(file), Ui.Badge(readOnly ? "只读" : "读写", readOnly ? "Gold" : "Good")), 0, 0, 0, 7)); if (++count == 6) break; }
            };
            // Picking another identity clears and rebuilds the result panel below the picker.
            identity.SelectionChanged += (s, e) => query();
            query();
            ReadDialog("预览 WebDAV 访问", Ui.Stack(Field("访问身份", identity), result));
        }

        private FrameworkElement TokensPage() {
            // Without a signed-in account, the page shows the account gate instead of the token
            // list.
            if (!Account.SignedIn) return AccountGate("API 令牌");
            StackPanel list = Ui.Stack(InfoBand("演示令牌用于检查有效期、日志选项和权限范围。", "info"));
            if (Admin.Grants.Count == 0) list.Children.Add(Ui.Empty("key", "还没有 API 令牌", "为应用创建独立令牌，按需要授予文件、系统、网盘和账户权限。"));
            // Tokens are listed newest first by their Created time.
            foreach (ApiGrant grant in Admin.Grants.OrderByDescending(g => g.Created)) {
                StackPanel actions = Ui.Row(Ui.ActionButton("查看令牌", () => ReadGrant(grant), "eye", "surface"), Ui.Gap(Ui.ActionButton("撤销", () => RevokeGrant(grant), "close", "plain"), 5, 0, 0, 0));
                // A token with no expiry date is shown as never expiring.
                string expiry = grant.Expires.HasValue ? grant.Expires.Value.ToString("yyyy-MM-dd") + " 到期" : "永不过期";
                list.Children.Add(Ui.Gap(Ui.Box(ItemRow(grant.Name, grant.Scopes.Length + " 项权限   ·   " + expiry, actions), "Card", "Line", 0, 8), 0, 0, 0, 9));
            }
            return AdminPage("API 令牌", Ui.ActionButton("创建令牌", CreateGrant, "plus", "primary"), null, list);
        }

        private void CreateGrant() {
            TextBox name = Input("令牌名称", "");
            // The default period is 30 days, and the order of these labels must match the day
            // values used in the validator.
            ComboBox expiry = Pick("有效期", new[] { "7 天", "30 天", "90 天", "永不过期" }, x => x, "30 天");
            CheckBox rpc = Switch("gRPC 调用日志", false, x => {});
            CheckBox file = Switch("文件请求日志", false, x => {});
            StackPanel scopes = Ui.Stack(Field("令牌名称", name), Field("有效期", expiry), Ui.Gap(Ui.Text("权限范围", 14, "Text", true), 0, 0, 0, 5));
            List<CheckBox> choices = new List<CheckBox>();
            foreach (KeyValuePair<string, string[]> group in ScopeGroups) {
                WrapPanel wrap = new WrapPanel();
                // Only the file-list read scope starts checked. Each checkbox's Content is the
                // scope text that is later stored in the token.
                foreach (string scope in group.Value) { CheckBox check = new CheckBox { Content = scope, IsChecked = scope == "读取文件列表", Margin = new Thickness(0, 3, 12, 4), Foreground = Ui.BrushOf("Text") }; Ui.Name(check, scope); choices.Add(check); wrap.Children.Add(check); }
                scopes.Children.Add(Ui.Gap(Ui.Stack(Ui.Text(group.Key, 12, "Muted", true), wrap), 0, 0, 0, 7));
            }
            scopes.Children.Add(ItemRow("gRPC 调用日志", "", rpc)); scopes.Children.Add(ItemRow("文件请求日志", "", file));
            ApiGrant created = null;
            ShowForm("创建演示令牌", "创建", scopes, () => {
                string value = name.Text.Trim();
                if (value.Length == 0 || value.Length > 48) return "请输入 1 至 48 个字符的名称。";
                if (Admin.Grants.Any(g => g.Name.Equals(value, StringComparison.OrdinalIgnoreCase))) return "令牌名称已存在。";
                // A token needs at least one scope, and the scope names are taken straight from
                // the checkbox labels.
                string[] chosenScopes = choices.Where(c => c.IsChecked.GetValueOrDefault()).Select(c => (string)c.Content).ToArray(); if (chosenScopes.Length == 0) return "至少选择一项权限。";
                // The selected index maps to a number of days: index 2 (90 天) gives 90, and index
                // 3 (永不过期) gives 0, which becomes a null Expires.
                int[] values = { 7, 30, 90, 0 }; int days = values[expiry.SelectedIndex];
                // The demo reference is DEMO- followed by the first 12 hex characters of a new
                // GUID in upper case.
                created = new ApiGrant { Name = value, Reference = "DEMO-" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant(), Scopes = chosenScopes, Expires = days == 0 ? (DateTime?)null : DateTime.Now.AddDays(days), RpcLog = rpc.IsChecked.GetValueOrDefault(), FileLog = file.IsChecked.GetValueOrDefault() };
                Admin.Grants.Add(created);
                return null;
            }, () => Done("已创建演示 API 令牌", "API 令牌"));
        }

        /// <summary>
        /// Shows every stored property of the token read-only, and offers a button that copies its
        /// demo reference.
        /// </summary>
        private void ReadGrant(ApiGrant grant) {
            ReadDialog("令牌属性", Ui.Stack(FieldText("名称", grant.Name), FieldText("演示标识", grant.Reference), FieldText("创建时间", grant.Created.ToString("yyyy-MM-dd HH:mm")), FieldText("有效期", grant.Expires == null ? "永不过期" : grant.Expires.Value.ToString("yyyy-MM-dd HH:mm")), FieldText("授予的权限", string.Join("、", grant.Scopes)), FieldText("日志", "gRPC 调用 " + (grant.RpcLog ? "开启" : "关闭") + "   ·   文件请求 " + (grant.FileLog ? "开启" : "关闭")), Ui.ActionButton("复制演示标识", () => CopyDemo(grant.Reference, "演示标识"), "copy", "surface")));
        }

        /// <summary>
        /// Revoking removes the token from Admin.Grants only after the confirmation form is
        /// applied.
        /// </summary>
        private void RevokeGrant(ApiGrant grant) { ShowForm("撤销演示令牌", "确认撤销", FieldText("将撤销的令牌", grant.Name), () => { Admin.Grants.Remove(grant); return null; }, () => Done("已撤销演示 API 令牌", "API 令牌")); }
    }
}
