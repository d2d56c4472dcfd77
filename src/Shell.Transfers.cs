/*
 * Builds the shell's modal forms and its transfer-related pages: connecting drives, adding mounts
 * and backup plans, queueing a backup run, the account list and the transfer queue. ShowForm is
 * the shared dialog. Each caller passes a body of fields and an accept function that validates and
 * commits, returning an error message or null, plus an optional after action. The page builders
 * read shared state such as data, page, taskFilter and taskKind. Their click handlers change that
 * state and call Refresh so the page is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

namespace dramelio
{
    internal sealed partial class Shell : Window
    {
        /// <summary>
        /// Shows a borderless modal form and blocks until it closes. A non-null string from accept
        /// keeps the form open and shows that string as an error. Null closes it with success, and
        /// only then does after run. infoOnly drops the cancel button. formWidth is capped at the
        /// shell's width minus 32.
        /// </summary>
        private void ShowForm(string title, string affirmative, FrameworkElement body, Func<string> accept, Action after = null, bool infoOnly = false, double formWidth = 460)
        {
            // The owner is the last active window other than the shell that owns no windows,
            // falling back to the shell, so a form opened from another dialog sits on top of it.
            // MaxHeight is the shell height minus 32, clamped to 360..680. A 500-high shell gives
            // 468, and a 300-high shell still gives 360.
            Window dialog = new Window
            {
                Title = title,
                Owner = Application.Current.Windows.OfType<Window>().LastOrDefault(w => w != this && w.IsActive && w.OwnedWindows.Count == 0) ?? this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.Height,
                MaxHeight = Math.Max(360, Math.Min(680, ActualHeight - 32)),
                Width = Math.Min(formWidth, ActualWidth - 32),
                FontFamily = FontFamily,
                Foreground = Ui.BrushOf("Text"),
                Background = Ui.BrushOf("Card"),
                UseLayoutRounding = true
            };
            // The 44-pixel caption strip is the drag area. Zero resize borders and no system
            // caption buttons leave the close button in the heading as the only chrome control.
            WindowChrome.SetWindowChrome(dialog, new WindowChrome
            {
                CaptionHeight = 44,
                GlassFrameThickness = new Thickness(0),
                ResizeBorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(0),
                UseAeroCaptionButtons = false
            });

            // There is one column and four rows: heading, scrolling body, error line and footer.
            // Only the body row takes the leftover height, so long bodies scroll inside the
            // MaxHeight cap.
            Grid layout = Ui.Grid("*", "Auto,*,Auto,Auto");
            Button close = Ui.IconButton("关闭对话框", "close", delegate { dialog.DialogResult = false; }, "Muted");
            // The close button sits inside the caption strip and would act as a drag handle
            // without this flag.
            WindowChrome.SetIsHitTestVisibleInChrome(close, true);
            Ui.Put(layout, Ui.Gap(Ui.Heading(title, close, 21), 20, 13, 14, 10), 0, 0);
            ScrollViewer scroll = Ui.Scroll(Ui.Gap(body, 21, 4, 21, 4));
            Ui.Put(layout, scroll, 0, 1);

            TextBlock error = Ui.Text("", 12, "Danger", false);
            error.TextWrapping = TextWrapping.Wrap;
            error.Visibility = Visibility.Collapsed;
            // The handlers sit on the body, so routed text and selection changes from any nested
            // field hide a stale error as soon as the user edits.
            body.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) => error.Visibility = Visibility.Collapsed));
            body.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler((s, e) => error.Visibility = Visibility.Collapsed));
            Ui.Put(layout, Ui.Gap(error, 21, 3, 21, 8), 0, 2);

            // Calls accept once per click. A message keeps the dialog open and shows it. Null sets
            // DialogResult to true, which ends ShowDialog.
            Action submit = delegate
            {
                string message = accept();
                if (message != null)
                {
                    error.Text = message;
                    error.Visibility = Visibility.Visible;
                    return;
                }
                dialog.DialogResult = true;
            };

            StackPanel buttons = Ui.Row();
            // Info-only forms have just the affirmative button, which still goes through accept.
            if (!infoOnly)
            {
                Button cancel = Ui.ActionButton("取消", delegate { dialog.DialogResult = false; }, null, "surface");
                cancel.MinWidth = 74;
                // IsCancel lets Escape click this button, and IsDefault on the OK button lets
                // Enter run submit.
                cancel.IsCancel = true;
                buttons.Children.Add(cancel);
            }
            Button ok = Ui.ActionButton(affirmative, submit, null, "primary");
            ok.MinWidth = 85;
            ok.IsDefault = true;
            buttons.Children.Add(Ui.Gap(ok, 8, 0, 0, 0));
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            Border footer = Ui.Box(buttons, "Soft", null, 0, 0);
            footer.Padding = new Thickness(16, 11, 16, 11);
            Ui.Put(layout, footer, 0, 3);

            dialog.Content = Ui.Box(layout, "Card", "Line", 0, 7);
            // Escape is handled in the preview phase, so it closes the form even in info-only
            // forms that have no cancel button. It also works when the focused control would
            // otherwise swallow the key.
            dialog.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    dialog.DialogResult = false;
                    e.Handled = true;
                }
            };
            // Focus waits for the first render because FirstField walks the visual tree. That tree
            // is not built before then.
            dialog.ContentRendered += (s, e) =>
            {
                Control field = FirstField(body);
                if (field != null)
                {
                    field.Focus();
                    return;
                }
                ok.Focus();
            };
            // Reaching this line means the dialog has closed. A false or null result skips after.
            if (dialog.ShowDialog() == true && after != null) after();
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first TextBox or ComboBox, or null. A
        /// ComboBox is returned before its own template children are visited.
        /// </summary>
        private Control FirstField(DependencyObject root)
        {
            if (root is TextBox || root is ComboBox) return (Control)root;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                Control found = FirstField(VisualTreeHelper.GetChild(root, i));
                if (found != null) return found;
            }
            return null;
        }

        private void ConnectDrive()
        {
            // The plan limit is checked before any form is built. At the limit, the first member
            // tab opens instead.
            if (data.Drives.Count >= Account.Plan.DriveLimit)
            {
                OpenMemberTab(MemberTabs[0]);
                Notify("已达到当前方案的网盘数量上限");
                return;
            }
            ComboBox kind = Pick("连接类型", new[] { "云盘服务", "协议与本地" }, x => x, null);
            ComboBox provider = Pick("服务商或协议", Providers, x => x, null);
            TextBox name = Input("显示名称", Providers[0]);
            // The provider handler is attached before ConnectChoicesChanged runs. Clearing and
            // refilling the provider list then already goes through it, and the name stays in
            // step.
            provider.SelectionChanged += (s, e) => ConnectProviderChanged(kind, provider, name);
            kind.SelectionChanged += (s, e) => ConnectKindChanged(kind, provider, name);
            // Fills the provider list to match the initially selected kind. Before this call it
            // holds the cloud providers whatever the kind.
            ConnectChoicesChanged(kind, provider, name);
            // Accept validates and adds the drive while the form is open. The after action only
            // shows the success notice.
            ShowForm("连接网盘", "添加演示连接",
                Ui.Stack(Field("连接类型", kind), Field("服务商或协议", provider), Field("显示名称", name),
                    Hint("在当前演示工作区添加一个空网盘，可用于浏览文件、挂载和跨盘复制。")),
                () => AcceptConnect(kind, provider, name),
                () => ConnectAdded(kind, provider, name));
        }

        /// <summary>
        /// Lists the cloud providers or the protocols, by the chosen kind, and names the
        /// connection after the first of them.
        /// </summary>
        private void ConnectChoicesChanged(ComboBox kind, ComboBox provider, TextBox name)
        {
            // Any kind other than the first label gets the protocol list. Both arrays must be
            // non-empty, because choices[0] is read below.
            string[] choices = Picked<string>(kind) == "云盘服务" ? Providers : Protocols;
            provider.Items.Clear();
            foreach (string choice in choices) provider.Items.Add(new ComboBoxItem { Content = choice, Tag = choice, ToolTip = choice });
            // Selecting index 0 raises the provider handler, which already sets the name. The next
            // line sets it directly as well, so the result does not depend on a handler being
            // attached.
            provider.SelectedIndex = 0;
            name.Text = choices[0];
        }

        /// <summary>
        /// Changing the kind rebuilds the provider list, and through it resets the name, so a typed
        /// display name is replaced.
        /// </summary>
        private void ConnectKindChanged(ComboBox kind, ComboBox provider, TextBox name) { ConnectChoicesChanged(kind, provider, name); }

        /// <summary>
        /// Clearing the list also raises this, with nothing selected.
        /// </summary>
        private void ConnectProviderChanged(ComboBox kind, ComboBox provider, TextBox name) { if (provider.SelectedItem != null) name.Text = Picked<string>(provider); }

        /// <summary>
        /// The name is required and unique ignoring case, and the plan limit is checked again.
        /// The new drive is empty and takes the next hue in turn.
        /// </summary>
        private string AcceptConnect(ComboBox kind, ComboBox provider, TextBox name)
        {
            // Trimming makes a whitespace-only name count as empty. The trimmed value is what gets
            // stored and compared.
            string value = name.Text.Trim();
            if (value == "") return "请输入显示名称。";
            if (data.Drives.Any(d => d.Name.Equals(value, StringComparison.OrdinalIgnoreCase))) return "已有同名网盘连接。";
            if (data.Drives.Count >= Account.Plan.DriveLimit) return "已达到当前方案的网盘数量上限。";
            // The hue index is the drive count before adding, modulo 4. With 5 drives the index is
            // 1, giving Teal, and the sixth drive gets Violet.
            data.AddDrive(value, Picked<string>(provider), Picked<string>(kind), new[] { "Blue", "Teal", "Violet", "Gold" }[data.Drives.Count % 4]);
            return null;
        }

        /// <summary>
        /// Re-reads the text after the dialog has closed. It is the same text accept trimmed and
        /// saved.
        /// </summary>
        private void ConnectAdded(ComboBox kind, ComboBox provider, TextBox name) { Done("已连接网盘 · " + name.Text.Trim(), "网盘"); }

        private void AddMount()
        {
            // Same limit gate as drives, using the mount limit.
            if (data.Mounts.Count >= Account.Plan.MountLimit)
            {
                OpenMemberTab(MemberTabs[0]);
                Notify("已达到当前方案的挂载点上限");
                return;
            }
            // The folder list is fixed when the form opens, and so is the letter list below.
            List<Entry> folders = data.Folders.ToList();
            TextBox name = Input("挂载名称", "");
            ComboBox source = Pick("源目录", folders, x => x.Path, null);
            // Character codes 68 through 90 give the letters D: through Z:, 23 in all. Letters
            // already used by a mount are dropped.
            string[] letters = Enumerable.Range(68, 23)
                .Select(c => ((char)c).ToString() + ":")
                .Where(l => !data.Mounts.Any(m => m.Letter == l))
                .ToArray();
            // With no free letter the form is never shown.
            if (letters.Length == 0)
            {
                Notify("演示盘符已全部使用");
                return;
            }
            ComboBox letter = Pick("目标盘符", letters, x => x, null);
            ComboBox type = Pick("驱动器类型", new[] { "网络驱动器", "本地磁盘" }, x => x, null);
            CheckBox readOnly = new CheckBox { Content = "以只读方式挂载", Foreground = Ui.BrushOf("Text") };
            CheckBox auto = new CheckBox { Content = "启动时自动挂载", IsChecked = true, Foreground = Ui.BrushOf("Text") };
            Grid pair = Ui.Grid("*,12,*", "*");
            Ui.Put(pair, Field("目标盘符", letter), 0, 0);
            Ui.Put(pair, Field("驱动器类型", type), 2, 0);
            ShowForm("添加挂载点", "添加挂载点",
                Ui.Stack(Field("挂载名称", name), Field("源目录", source), pair,
                    Ui.Gap(readOnly, 0, 0, 0, 8), Ui.Gap(auto, 0, 0, 0, 12),
                    Hint("盘符用于预览挂载配置，仅在当前演示中生效。")),
                delegate
                {
                    // Only the name is checked at submit: it is required and must be unique among
                    // mounts, ignoring case. The new mount starts active.
                    string n = name.Text.Trim();
                    if (n == "") return "请输入挂载名称。";
                    if (data.Mounts.Any(m => m.Name.Equals(n, StringComparison.OrdinalIgnoreCase))) return "已有同名挂载点。";
                    data.Mounts.Add(new Mount
                    {
                        Name = n,
                        Source = Picked<Entry>(source),
                        Letter = Picked<string>(letter),
                        Type = Picked<string>(type),
                        ReadOnly = readOnly.IsChecked == true,
                        Auto = auto.IsChecked == true,
                        Active = true
                    });
                    data.Log("已添加挂载点 · " + n, Severity.Info, "挂载");
                    return null;
                },
                delegate
                {
                    // Refresh runs after the dialog has closed, so the page shows the added mount.
                    Refresh(true);
                    Notify("已添加演示挂载点");
                });
        }

        private void AddBackup()
        {
            if (data.Plans.Count >= Account.Plan.BackupLimit)
            {
                OpenMemberTab(MemberTabs[0]);
                Notify("已达到当前方案的备份计划上限");
                return;
            }
            List<Entry> dirs = data.Folders.ToList();
            TextBox name = Input("计划名称", "");
            ComboBox source = Pick("源目录", dirs, x => x.Path, null);
            // The preselected target is the first folder whose drive differs from the first
            // folder's drive, or null when every folder shares that drive.
            ComboBox target = Pick("目标目录", dirs, x => x.Path, dirs.FirstOrDefault(x => x.Drive != dirs[0].Drive));
            ComboBox times = Pick("执行时间", new[] { "每天 21:00", "每周五 18:00", "仅手动执行" }, x => x, null);
            ShowForm("新建备份计划", "创建计划",
                Ui.Stack(Field("计划名称", name), Field("源目录", source), Field("目标目录", target), Field("执行时间", times),
                    Hint("可以通过“立即备份”演示一次执行过程。")),
                delegate
                {
                    string n = name.Text.Trim();
                    if (n == "") return "请输入计划名称。";
                    if (data.Plans.Any(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase))) return "已有同名计划。";
                    Entry from = Picked<Entry>(source);
                    Entry to = Picked<Entry>(target);
                    // Rejects a target that the source folder contains, as the message states.
                    if (from.Contains(to)) return "目标目录不能是源目录本身或它的子目录。";
                    // LastRun holds this placeholder until a queued run completes its delegate.
                    data.Plans.Add(new Backup { Name = n, Source = from, Target = to, Schedule = Picked<string>(times), LastRun = "尚未运行" });
                    data.Log("已添加备份计划 · " + n, Severity.Info, "备份");
                    return null;
                },
                delegate
                {
                    Refresh(true);
                    Notify("已创建演示备份计划");
                });
        }

        private void RunBackup(Backup plan)
        {
            // A running or paused job for this plan blocks a second run and just opens the queue.
            // A failed or completed job lets a new one start.
            if (plan.ActiveJob != null && (plan.ActiveJob.State == "进行中" || plan.ActiveJob.State == "已暂停"))
            {
                Navigate("传输队列", null, "", true);
                return;
            }
            // The job carries the plan's source size. The delegate uses the same convention as
            // form accept functions: a message on failure, null on success.
            plan.ActiveJob = data.Enqueue(plan.Name, "备份", plan.Source.Path, plan.Target.Path, plan.Source.BytesMB, 7, 0, "进行中", delegate
            {
                // Both folders are checked again when the delegate runs, not when the job was
                // queued. A removed or moved folder turns into a failure message instead of a
                // copy.
                if (!data.Folders.Contains(plan.Source) || !data.Folders.Contains(plan.Target)) return "备份目录已移除，请还原后重试。";
                if (plan.Source.Contains(plan.Target)) return "目标已移至源目录内，请选择其他目标。";
                // The copy folder is named after the plan plus a timestamp. If that name exists, "
                // (2)", then " (3)" and so on are appended until a free name is found.
                string baseName = plan.Name + " " + DateTime.Now.ToString("yyyyMMdd-HHmmss");
                string folderName = baseName;
                int suffix = 2;
                while (plan.Target.Has(folderName, null))
                {
                    folderName = baseName + " (" + suffix + ")";
                    suffix++;
                }
                Entry copy = plan.Target.Add(folderName, true, 0);
                // Children are copied from a snapshot array, so the loop runs over a fixed set
                // even if the collection changes during copying.
                foreach (Entry child in plan.Source.Children.ToArray())
                    child.CopyInto(copy);
                // LastRun changes only on the success path, after every child has been copied.
                plan.LastRun = When(DateTime.Now);
                return null;
            });
            data.Log("已运行备份 · " + plan.Name, Severity.Info, "备份");
            // Both filters are reset so the newly queued backup is visible in the queue view.
            taskFilter = "全部";
            taskKind = "所有类型";
            Navigate("传输队列", null, "", true);
            Notify("备份已加入队列");
        }

        private FrameworkElement AccountsPage()
        {
            StackPanel panel = Ui.Stack(Ui.Heading("网盘账户", Ui.ActionButton("连接网盘", ConnectDrive, "plus", "primary"), 28));
            // Only drives with a positive Total count as having reported capacity.
            int withCapacity = data.Drives.Count(d => d.Total > 0);
            panel.Children.Add(Ui.Gap(Ui.Text(data.Drives.Count + " 个连接  ·  " + withCapacity + " 个网盘已提供容量", 13, "Muted", false), 0, 7, 0, 19));
            foreach (Drive d in data.Drives)
            {
                Grid row = Ui.Grid("Auto,1.15*,1.15*,Auto", "*");
                Ui.Put(row, Art.Account(d.Hue, 43), 0, 0);
                Ui.Put(row, Ui.Gap(Ui.Stack(Ui.Text(d.Name, 16, "Text", true), Ui.Gap(Ui.Text(d.Role, 12, "Muted", false), 0, 3, 0, 0)), 13, 0, 10, 0), 1, 0);
                StackPanel usage = Ui.Stack();
                // A zero Total shows a placeholder text and a zero bar. This also keeps the
                // percentage from dividing by zero. With 1 TB used of 4 TB, the bar reads 100 * 1
                // / 4 = 25.
                usage.Children.Add(Ui.Text(d.Total > 0 ? d.Used.ToString("0.00") + " TB / " + d.Total.ToString("0.00") + " TB" : "容量待获取", 12, "Muted", false));
                ProgressBar bar = Ui.Progress(d.Hue, 4);
                bar.Value = d.Total > 0 ? 100 * d.Used / d.Total : 0;
                Ui.Name(bar, d.Name + " 容量");
                usage.Children.Add(Ui.Gap(bar, 0, 7, 0, 0));
                usage.VerticalAlignment = VerticalAlignment.Center;
                Ui.Put(row, Ui.Gap(usage, 4, 0, 25, 0), 2, 0);
                // Browsing opens the file view at this drive's root.
                Ui.Put(row, Ui.ActionButton("浏览文件", delegate { Navigate("我的文件", d.Root, "", true); }, "folder", "surface"), 3, 0);
                panel.Children.Add(Ui.Gap(Ui.Box(row, "Card", "Line", 16, 8), 0, 0, 0, 9));
            }
            return Scrolling(panel);
        }

        private FrameworkElement TransfersPage()
        {
            StackPanel content = Ui.Stack();
            // The search query filters jobs only in the single-drive view. In every other view all
            // scoped jobs are kept.
            List<Transfer> jobs = ScopedJobs()
                .Where(j => !IsSingle || query.Length == 0 || HasText(j.Name, query) || HasText(j.Route, query))
                .ToList();
            // bulk uses the same kind and state filters as the shown rows. It drives the
            // toggle-all button and the queue tools, so both act only on what the list displays.
            List<Transfer> bulk = jobs
                .Where(j => (taskKind == "所有类型" || j.Kind == taskKind) && (taskFilter == "全部" || j.State == taskFilter))
                .ToList();
            // The mode is fixed when the page is built. If any visible job is running, the button
            // pauses every running one. Otherwise it resumes every paused one.
            bool running = bulk.Any(j => j.State == "进行中");
            Button toggleAll = Ui.ActionButton(running ? "全部暂停" : "全部继续", delegate
            {
                foreach (Transfer job in bulk.Where(j => j.State == (running ? "进行中" : "已暂停")).ToArray())
                {
                    job.State = running ? "已暂停" : "进行中";
                    job.Changed();
                }
                data.Log(running ? "已暂停当前视图中的任务" : "已继续当前视图中的任务", Severity.Info, "传输");
                Refresh(true);
            }, running ? "pause" : "play", "surface");
            // The button is disabled when there is nothing visible to pause or resume.
            toggleAll.IsEnabled = running || bulk.Any(x => x.State == "已暂停");
            StackPanel actions = Ui.Row(toggleAll);
            // The variable is declared first so the click handler can pass the button itself to
            // QueueTools.
            Button more = null;
            more = Ui.IconButton("队列操作", "more", delegate { QueueTools(more, bulk); }, "Muted");
            actions.Children.Add(more);
            if (page == "云下载")
                actions.Children.Insert(0, Ui.Gap(Ui.ActionButton("新建云下载", CreateRemote, "plus", "primary"), 0, 0, 6, 0));
            content.Children.Add(Ui.Heading(page, actions, 28));
            if (IsSingle)
                content.Children.Add(Ui.Gap(Ui.Text(ActiveDrive.Name + (page == "云下载" ? "  /  云端获取文件并存入网盘" : "  /  本机与这个网盘之间的上传和下载"), 13, "Muted", false), 0, 6, 0, 0));
            // A drive without cloud tasks gets the Unsupported view for this page instead of the
            // list.
            if (page == "云下载" && !ActiveDrive.CloudTasks) return Unsupported("云下载");

            Grid filters = Ui.Grid("*,Auto", "*");
            WrapPanel states = new WrapPanel();
            foreach (string filter in new[] { "全部", "进行中", "已暂停", "失败", "已完成" })
            {
                // Chip counts apply only the kind filter and ignore the current state filter. With
                // kind 上传, "进行中 3" means three running uploads, even while another state chip is
                // selected.
                int count = jobs.Count(j => (filter == "全部" || j.State == filter) && (taskKind == "所有类型" || j.Kind == taskKind));
                Button chip = Ui.ActionButton(filter + " " + count, delegate
                {
                    taskFilter = filter;
                    Refresh(false);
                }, null, taskFilter == filter ? "selected" : "plain");
                chip.Padding = new Thickness(8, 4, 8, 4);
                chip.Margin = new Thickness(0, 1, 2, 1);
                states.Children.Add(chip);
            }
            Ui.Put(filters, states, 0, 0);
            // The 本盘传输 page offers only download and upload. The current taskKind is preselected.
            ComboBox types = Pick("按任务类型筛选",
                page == "本盘传输" ? new[] { "所有类型", "下载", "上传" } : new[] { "所有类型", "复制", "移动", "上传", "下载", "备份", "云下载" },
                x => x, taskKind);
            types.MinWidth = 108;
            // The handler is attached after Pick has made its preselection, so only user changes
            // trigger a rebuild.
            types.SelectionChanged += (s, e) =>
            {
                taskKind = Picked<string>(types);
                Refresh(false);
            };
            // The cloud-download page shows no type picker, though taskKind still filters its
            // rows.
            if (page != "云下载") Ui.Put(filters, types, 1, 0);
            content.Children.Add(Ui.Gap(filters, 0, 15, 0, 12));

            StackPanel list = Ui.Stack();
            List<Transfer> shown = jobs
                .Where(x => (taskFilter == "全部" || x.State == taskFilter) && (taskKind == "所有类型" || x.Kind == taskKind))
                .ToList();
            // Panes narrower than 740 pixels drop the type column, giving 4 columns instead of 5.
            // The header titles follow the same choice.
            bool compact = PaneWidth < 740;
            string columns = compact ? "2.1*,.95*,65,63" : "2.2*,.62*,1.15*,78,76";
            Grid header = Ui.Grid(columns, "*");
            header.Height = 32;
            int column = 0;
            foreach (string title in compact ? new[] { "任务 / 路径", "进度", "状态", "操作" } : new[] { "任务 / 路径", "类型", "进度", "状态", "操作" })
                Ui.Put(header, Ui.Text(title, 11.5, "Muted", false), column++, 0);
            list.Children.Add(Ui.Pad(Ui.Box(header, "Soft", null, 0, 0), 15, 0));

            foreach (Transfer job in shown)
            {
                Grid row = Ui.Grid(columns, "*");
                row.MinHeight = 71;
                Grid info = Ui.Grid("Auto,*", "*");
                // Backup jobs get a folder icon. Every other kind gets a file icon from the job
                // name.
                Ui.Put(info, Art.File(new Entry { Name = job.Name, IsFolder = job.Kind == "备份" }, 33), 0, 0);
                StackPanel text = Ui.Stack(Ui.Text(job.Name, 14, "Text", true), Ui.Gap(Ui.Text(job.Route, 11.5, "Muted", false), 0, 4, 0, 0));
                text.VerticalAlignment = VerticalAlignment.Center;
                text.ToolTip = job.Route;
                Ui.Put(info, Ui.Gap(text, 10, 0, 8, 0), 1, 0);
                // The whole name and route cell is one hit target that opens the task details.
                Button detail = Ui.Hit("任务详情 " + job.Name, info, delegate { TaskDetail(job); });
                detail.ToolTip = "查看任务详情";
                Ui.Put(row, detail, 0, 0);
                // The cell index advances with each placed column, so the same code fills either 4
                // or 5 columns.
                int cell = 1;
                if (!compact) Ui.Put(row, Ui.Text(job.Kind, 12, "Muted", false), cell++, 0);

                Grid progressHead = Ui.Grid("Auto,*,Auto", "*");
                TextBlock percent = Ui.Text(job.PercentLabel, 12, "Text", true);
                // The percent text, speed and bar are bound to the job, so they follow its
                // property changes without a page rebuild. State-based choices such as colours and
                // labels are fixed until the next rebuild.
                Ui.Bind(percent, TextBlock.TextProperty, job, "PercentLabel");
                Ui.Put(progressHead, percent, 0, 0);
                if (job.State == "进行中" && !compact)
                {
                    TextBlock speed = Ui.Text(job.SpeedLabel, 11.5, "Muted", false);
                    Ui.Bind(speed, TextBlock.TextProperty, job, "SpeedLabel");
                    Ui.Put(progressHead, speed, 2, 0);
                }
                ProgressBar bar = Ui.Progress(job.State == "失败" ? "Danger" : job.State == "已完成" ? "Good" : "Blue", 4);
                Ui.Bind(bar, RangeBase.ValueProperty, job, "Percent");
                NameBar(bar, job.Name);
                StackPanel progress = Ui.Stack(progressHead, Ui.Gap(bar, 0, 6, 0, 0));
                progress.VerticalAlignment = VerticalAlignment.Center;
                Ui.Put(row, Ui.Gap(progress, 0, 0, 15, 0), cell++, 0);

                string tone = job.State == "失败" ? "Danger" : job.State == "已完成" ? "Good" : job.State == "已暂停" ? "Gold" : "Blue";
                Border badge = Ui.Badge(job.State, tone);
                badge.HorizontalAlignment = HorizontalAlignment.Left;
                badge.VerticalAlignment = VerticalAlignment.Center;
                Ui.Put(row, badge, cell++, 0);

                // Running jobs offer pause, paused jobs offer resume, and failed jobs offer retry,
                // all through ToggleTask. A completed job shows a view-file link only when it has
                // both a remote link and a target drive, and a check mark otherwise.
                if (job.State != "已完成")
                {
                    string label = job.State == "进行中" ? "暂停" : job.State == "已暂停" ? "继续" : "重试";
                    Button action = Ui.ActionButton(label, delegate { ToggleTask(job); },
                        label == "暂停" ? "pause" : label == "继续" ? "play" : "retry", "link");
                    action.Padding = new Thickness(3);
                    Ui.Put(row, action, cell, 0);
                }
                else if (job.RemoteLink != null && job.TargetDrive != null)
                {
                    Ui.Put(row, Ui.ActionButton("查看文件", delegate { RevealRemote(job); }, null, "link"), cell, 0);
                }
                else
                {
                    Ui.Put(row, Ui.Glyph("check", 18, "Good"), cell, 0);
                }

                list.Children.Add(Ui.Rule());
                list.Children.Add(Ui.Gap(row, 15, 0, 15, 0));
                // Failed jobs get their reason on an extra line under the row, indented past the
                // icon.
                if (job.State == "失败")
                {
                    TextBlock reason = Ui.Text(job.Reason, 12, "Danger", false);
                    reason.TextWrapping = TextWrapping.Wrap;
                    list.Children.Add(Ui.Gap(reason, 58, 0, 16, 10));
                }
            }
            if (shown.Count == 0)
                list.Children.Add(Ui.Empty("tasks", "此分类没有任务", "可以切换筛选条件，或从文件浏览器发起传输。", null));
            content.Children.Add(Ui.Box(list, "Card", "Line", 0, 8));
            return Scrolling(content);
        }

        private void ToggleTask(Transfer job)
        {
            // Retrying a failed upload first checks the target drive's upload budget for the job
            // size. A returned reason is shown and the job stays failed.
            if (job.State == "失败" && job.Kind == "上传" && job.TargetDrive != null)
            {
                string reason = UploadBudget(job.TargetDrive, job.SizeMB);
                if (reason != null)
                {
                    Notify(reason);
                    return;
                }
            }
            // Running becomes paused, and any other state, paused or failed, becomes running. The
            // old failure reason is cleared.
            job.State = job.State == "进行中" ? "已暂停" : "进行中";
            job.Reason = "";
            job.Changed();
            data.Log(job.Name + " · " + job.State, Severity.Info, "传输");
            Refresh(true);
        }
    }
}
