/*
 * Builds the account area of the shell window: the membership centre with its benefits, plans and
 * balance tabs, and the profile page with name, e-mail, password, two-factor and sign-out actions.
 * All of these read and write the one account object exposed through Admin.Account. Each action
 * opens a form through ShowForm. Its validator delegate returns a message to reject the input, or
 * null once it has changed the account, and its follow-up delegate usually calls Done to log,
 * rebuild and show a notice. Both pages check SignedIn first and fall back to AccountGate. The
 * lower half holds layout and option helpers that the other shell pages also use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;

namespace dramelio {
    sealed partial class Shell : Window {
        /// <summary>
        /// SampleCode is the single verification code accepted by sign-in, e-mail change and
        /// two-factor changes. AnnualCode is the only code ActivateDemo accepts, compared without
        /// regard to case.
        /// </summary>
        const string SampleCode = "246810", AnnualCode = "DRAMELIO-DEMO-YEAR";
        ContentControl liveLogHost;
        ScrollViewer logScroll;
        TextBlock logCount;
        int clearedThrough, metric;
        Action perfUpdate;
        Drive activeDrive;
        bool filterStar, deepFilter;
        readonly string preferencesFile;
        Location lastGlobal;
        Entry lastDirectory;
        bool preferencesSaved;
        int filePageIndex;
        bool tiles, compactRows, detailsShown = true, treeShown, descending;
        Entry folder, selected, failedFolder;
        Grid shellGrid, titleGrid, bodyGrid;
        TextBox search;
        Border sidebar;
        Border notice;
        ContentControl pageHost;
        TextBlock noticeText;
        ScrollViewer pageScroll;
        DateTime lastTick;
        ListBox fileList;
        Grid fileBody;
        ContentControl selectionBar, detailHost;
        /// <summary>
        /// Every page and form reads this same shared object, so a change made in one form shows on
        /// all pages after the next refresh.
        /// </summary>
        DemoAccount Account { get { return Admin.Account; } }

        /// <summary>
        /// Shown in place of a page whenever the account is signed out. Its only action is
        /// SignInDemo, which sets SignedIn back to true.
        /// </summary>
        FrameworkElement AccountGate(string title) { return AdminPage(title, null, null, Ui.Empty("person", "已退出演示账户", "重新进入后可以继续查看这次会话的账户资料和权益。", Ui.ActionButton("进入演示账户", SignInDemo, "person", "primary")), true); }

        /// <summary>
        /// The password check runs first and the code check second. The code field is added to the
        /// form only when TwoFactor is on, and its text is ignored otherwise.
        /// </summary>
        void SignInDemo() {
            PasswordBox password = SecretEntry("演示密码");
            TextBox code = Input("演示验证码", "");
            // The hint depends on PasswordChanged: once ChangePassword has stored a timestamp, the
            // initial sample password is no longer the one CheckPassword accepts.
            StackPanel body = Ui.Stack(FieldText("演示邮箱", Account.Email), Field("演示密码", password), Hint(Account.PasswordChanged.HasValue ? "使用本次会话中设置的演示密码。" : "初始演示密码为 dramelio-Demo-01。"));
            if (Account.TwoFactor) {
                body.Children.Add(Ui.Gap(Field("演示验证码", code), 0, 12, 0, 0));
                body.Children.Add(Hint("本次演示的第二步验证码为 246810。"));
            }
            ShowForm("进入演示账户", "进入", body, delegate {
                if (!Account.CheckPassword(password.Password)) {
                    return "演示密码有误。";
                }

                // The entered code is trimmed, so surrounding spaces still match SampleCode.
                if (Account.TwoFactor && code.Text.Trim() != SampleCode) {
                    return "演示验证码有误。";
                }

                Account.SignedIn = true;
                return null;
            }, delegate { Done("已进入演示账户", "账户"); });
        }

        /// <summary>
        /// The tab is set before navigating so that MembershipPage builds the requested tab
        /// straight away.
        /// </summary>
        void OpenMemberTab(string tab) { memberTab = tab; Navigate("会员中心"); }

        FrameworkElement MembershipPage() {
            if (!Account.SignedIn) {
                return AccountGate("会员中心");
            }

            // A tab click stores the choice in memberTab and rebuilds, so the selection survives
            // later refreshes and navigation.
            FrameworkElement tabs = Tabs(MemberTabs, memberTab, delegate(string tab) { memberTab = tab; Refresh(false); });
            // Dispatch is by position in MemberTabs: index 0 gives Benefits, index 1 gives Plans,
            // and any other value falls through to BalanceAndReferral.
            FrameworkElement content = memberTab == MemberTabs[0] ? Benefits() : memberTab == MemberTabs[1] ? Plans() : BalanceAndReferral();
            return AdminPage("会员中心", Ui.Badge("演示账户", "Violet"), tabs, content);
        }

        /// <summary>
        /// The hero card shows the current plan with a button that jumps to the plans tab. Below
        /// it, three quota cards compare the workspace's live drive, mount and backup-plan counts
        /// with the plan's limits, followed by a list of benefits.
        /// </summary>
        FrameworkElement Benefits() {
            PlanOption plan = Account.Plan;
            Grid hero = Ui.Grid("Auto,*,Auto", "*");
            Ui.Put(hero, Ui.Box(Ui.Glyph("crown", 31, "Violet"), "Card", null, 13, 10), 0, 0);
            Ui.Put(hero, Ui.Gap(Ui.Stack(Ui.Text("当前方案", 12, "Muted"), Ui.Text(plan.Title, 25, "Text", true), Ui.Gap(Ui.Text(Account.ExpiryText, 12.5, "Muted"), 0, 2, 0, 0)), 14, 0, 0, 0), 1, 0);
            Button view = Ui.ActionButton("查看套餐", delegate { OpenMemberTab(MemberTabs[1]); }, "right", "surface");
            // The local helper turns each benefit's boolean from the plan into an included or
            // not-included badge.
            FrameworkElement benefit(string name, string description, bool available) {
                return ItemRow(name, description, Ui.Badge(available ? "已包含" : "未包含", available ? "Good" : "Violet"));
            }

            view.VerticalAlignment = VerticalAlignment.Center;
            Ui.Put(hero, view, 2, 0);
            // Each QuotaCard receives the current count against the plan limit. After switching to
            // a smaller plan the count can exceed the limit, and the card then reports the
            // overflow.
            Grid quotas = Columns(QuotaCard("网盘连接", data.Drives.Count, plan.DriveLimit, "cloud", "Blue"), QuotaCard("本地挂载", data.Mounts.Count, plan.MountLimit, "mount", "Teal"), QuotaCard("备份计划", data.Plans.Count, plan.BackupLimit, "backup", "Violet"));
            return Ui.Stack(Ui.Gap(Ui.Box(hero, "VioletSoft", "Line", 18, 8), 0, 0, 0, 12), Ui.Gap(quotas, 0, 0, 0, 16), Group("方案权益", benefit("文件与挂载", "网盘浏览、本地挂载，以及基础备份管理。", true), benefit("传输与文件事件", "高级传输、文件变动订阅及带宽控制。", plan.CloudPro), benefit("缓存与访问", "目录缓存持久化、进程黑名单及 WebDAV 用户管理。", plan.CloudPro), benefit("加密与直链", "加密文件夹和文件直链的方案权益。", plan.CloudPro), benefit("App 专业功能", "桌面与移动端的专业版授权。", plan.AppPro)));
        }

        FrameworkElement Plans() {
            StackPanel panel = Ui.Stack(Group("激活码", ItemRow("使用激活码", "检查示例激活码，预览将获得的权益。", Ui.ActionButton("检查激活码", ActivateDemo, "key", "surface"))), Ui.Gap(Ui.Text("可选方案", 16, "Text", true), 0, 0, 0, 6), Ui.Gap(Hint("价格和配额为本原型的样例。应用方案后可直接查看权益变化。"), 0, 0, 0, 9));
            PlanOption[] options = DemoAccount.Plans;
            // Plans are laid out two per row, so the loop reads options[index + 1] and relies on
            // DemoAccount.Plans having an even number of entries.
            for (int index = 0; index < options.Length; index += 2) {
                panel.Children.Add(Ui.Gap(Columns(PlanCard(options[index]), PlanCard(options[index + 1])), 0, 0, 0, 9));
            }

            return panel;
        }

        FrameworkElement PlanCard(PlanOption plan) {
            // Uses reference equality, so a plan counts as current only when Account.Plan holds
            // this very PlanOption instance. PresentPlan makes the same check.
            bool current = Account.Plan == plan;
            Grid heading = Ui.Heading(plan.Title, Ui.Badge(current ? "当前方案" : plan.Term, current ? "Violet" : "Blue"), 17);
            // Price uses "0.##", which drops trailing zeros (19.90 shows as ¥19.9). Zero shows as
            // the free label.
            TextBlock price = Ui.Text(plan.Price == 0 ? "免费" : "¥" + plan.Price.ToString("0.##"), 21, "Text", true);
            Button open = Ui.ActionButton("查看" + plan.Title, delegate { PresentPlan(plan); }, "right", "surface");
            return Ui.Box(Ui.Stack(heading, Ui.Gap(Hint(plan.Summary), 0, 4, 0, 12), HeadingInline(price, open)), current ? "VioletSoft" : "Card", "Line", 13, 8);
        }

        /// <summary>
        /// Places left in the star column and right in an auto column, vertically centred, so the
        /// right-hand element keeps its natural width.
        /// </summary>
        Grid HeadingInline(FrameworkElement left, FrameworkElement right) {
            Grid grid = Ui.Grid("*,Auto", "*");
            Ui.Put(grid, left, 0, 0);
            right.VerticalAlignment = VerticalAlignment.Center;
            Ui.Put(grid, right, 1, 0);
            return grid;
        }

        void PresentPlan(PlanOption plan) {
            // Unlike PlanCard, this dialog formats the price with "0.00", so 19.9 reads ¥19.90,
            // followed by the term.
            StackPanel body = Ui.Stack(FieldText("包含权益", plan.Summary), FieldText("使用额度", plan.DriveLimit + " 个网盘连接 / " + plan.MountLimit + " 个挂载 / " + plan.BackupLimit + " 个备份计划"), FieldText("示例价格", plan.Price == 0 ? "免费" : "¥" + plan.Price.ToString("0.00") + " · " + plan.Term), Hint("方案变更仅在本次演示中生效。超出新额度的现有项目仍可查看。"));
            // The current plan opens read-only because there is nothing to apply. Any other plan
            // opens a confirming form whose validator calls Account.Apply.
            if (object.ReferenceEquals(Account.Plan, plan)) {
                ReadDialog(plan.Title, body);
                return;
            }

            // After applying, the member tab is reset to the benefits tab so the refreshed page
            // shows the new entitlements.
            ShowForm(plan.Title, "应用演示方案", body, delegate { Account.Apply(plan); return null; }, delegate { memberTab = MemberTabs[0]; Done("演示方案已切换为" + plan.Title, "会员"); });
        }

        /// <summary>
        /// Works in two steps. The first form only validates the code; its follow-up opens a second
        /// confirmation form, and only that second form marks the code redeemed and applies
        /// Plans[2]. Cancelling the second form therefore leaves the code unused.
        /// </summary>
        void ActivateDemo() {
            TextBox code = Input("激活码", "");
            ShowForm("检查激活码", "检查", Ui.Stack(Field("激活码", code), Hint("可使用年度方案样例 " + AnnualCode + "。")), delegate {
                // Redeemed is checked before the code itself, so after one activation even the
                // correct code is refused for the rest of the session.
                if (Account.Redeemed) {
                    return "该演示激活码在本次会话中已使用。";
                }

                if (!string.Equals(code.Text.Trim(), AnnualCode, StringComparison.OrdinalIgnoreCase)) {
                    return "未找到这个演示激活码。";
                }

                return null;
            }, delegate {
                // The granted plan is fixed as DemoAccount.Plans[2]. Its title is shown next to
                // the current plan before anything changes.
                ShowForm("确认激活", "应用演示激活", Ui.Stack(FieldText("将获得", DemoAccount.Plans[2].Title + " · 365 天"), FieldText("当前方案", Account.Plan.Title), Hint("激活后立即更新演示账户权益。")), delegate {
                    Account.Redeemed = true;
                    Account.Apply(DemoAccount.Plans[2]);
                    return null;
                }, delegate { memberTab = MemberTabs[0]; Done("年度演示权益已激活", "会员"); });
            });
        }

        /// <summary>
        /// Builds the balance card with a transfer button, the ledger and the referral row. The
        /// referral button either creates the code or copies it, depending on ReferralCreated.
        /// </summary>
        FrameworkElement BalanceAndReferral() {
            Border balance = Ui.Box(HeadingInline(Ui.Stack(Ui.Text("可用演示余额", 12, "Muted"), Ui.Gap(Ui.Text("¥" + Account.Balance.ToString("0.00"), 27, "Text", true), 0, 3, 0, 0)), Ui.ActionButton("模拟转账", TransferBalance, "wallet", "surface")), "GoldSoft", "Line", 18, 8);
            // Ledger entries are appended by TransferBalance, so reversing the list shows the
            // newest transfer first.
            FrameworkElement[] ledger = Account.Ledger.AsEnumerable().Reverse().Select(delegate(string value) { return ItemRow(value, "", GlyphHost("history")); }).ToArray();
            // Creating the referral code only flips ReferralCreated. Done then rebuilds the page,
            // so the button turns into the copy action.
            Button referral = Account.ReferralCreated ? Ui.ActionButton("复制推荐码", delegate { CopyDemo("DRAMELIO-STUDIO", "推荐码"); }, "copy", "surface") : Ui.ActionButton("生成推荐码", delegate { Account.ReferralCreated = true; Done("已生成演示推荐码", "会员"); }, "plus", "surface");
            return Ui.Stack(Ui.Gap(balance, 0, 0, 0, 15), Group("余额记录", ledger), Group("推荐与活动", ItemRow("我的推荐码", Account.ReferralCreated ? "DRAMELIO-STUDIO" : "生成后可复制演示账户的推荐码。", referral), ItemRow("合作优惠", "查看活动条件与适用方案。", Ui.ActionButton("活动说明", delegate { ReadDialog("合作优惠", Ui.Stack(FieldText("演示活动", "组合套餐配套的客户端试用权益。"), Hint("此处用于呈现活动条件、期限和合作方说明。"))); }, "info", "surface"))));
        }

        void TransferBalance() {
            TextBox amount = Input("转账金额", "");
            ShowForm("模拟余额转账", "确认模拟转账", Ui.Stack(FieldText("演示收款方", "归档工作室 · archive@example.test"), Field("转账金额（元）", amount), Hint("可用余额 ¥" + Account.Balance.ToString("0.00") + "，记录保存在当前会话。")), delegate {
                decimal value;
                // Only digits with a decimal point are accepted, in invariant culture, with no
                // sign or thousands separators. The value must be positive, must not exceed the
                // balance, and must have at most two decimals. For example "12.345" rounds to
                // 12.35, which differs from the input, so it is rejected, while "12.50" passes.
                if (!decimal.TryParse(amount.Text.Trim(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value) || value <= 0 || value > Account.Balance || decimal.Round(value, 2) != value) {
                    return "请输入大于零、最多两位小数且不超过余额的金额。";
                }

                // The balance is debited before the ledger line is written, so the line records
                // the remaining balance after the transfer.
                Account.Balance -= value;
                Account.Ledger.Add(DateTime.Now.ToString("HH:mm") + "  转给归档工作室    −" + value.ToString("0.00") + "    余额 ¥" + Account.Balance.ToString("0.00"));
                return null;
            }, delegate { Done("已记录演示余额转账", "会员"); });
        }

        /// <summary>
        /// Clipboard.SetText throws ExternalException when the clipboard cannot be opened, for
        /// instance while another process holds it. The user then gets a notice instead of an
        /// unhandled error.
        /// </summary>
        void CopyDemo(string value, string label) {
            try {
                Clipboard.SetText(value);
                Notify(label + "已复制");
            }
            catch (ExternalException) {
                Notify("剪贴板暂时不可用");
            }
        }

        /// <summary>
        /// Lays out the identity card followed by three groups: profile data, security and session.
        /// Each row's button opens the matching form or jumps to a membership tab through
        /// OpenMemberTab.
        /// </summary>
        FrameworkElement ProfilePage() {
            if (!Account.SignedIn) {
                return AccountGate("个人中心");
            }

            Grid identity = Ui.Grid("Auto,*,Auto", "*");
            Ui.Put(identity, Ui.Box(Ui.Glyph("person", 34, "Blue"), "BlueSoft", null, 14, 28), 0, 0);
            Ui.Put(identity, Ui.Gap(Ui.Stack(Ui.Text(Account.Nickname, 23, "Text", true), Ui.Gap(Ui.Text(Account.Email, 13, "Muted"), 0, 4, 0, 0)), 15, 0, 0, 0), 1, 0);
            // The badge text follows Verified, which ChangeEmail sets to true.
            Ui.Put(identity, Ui.Badge(Account.Verified ? "邮箱已验证" : "待验证", "Good"), 2, 0);
            return AdminPage("个人中心", Ui.ActionButton("刷新资料", delegate { Refresh(true); Notify("已刷新本地演示资料"); }, "retry", "surface"), null, Ui.Stack(Ui.Gap(Ui.Box(identity, "Card", "Line", 18, 8), 0, 0, 0, 14), Group("账户资料", ItemRow("显示名称", Account.Nickname, Edit("编辑名称", EditNickname)), ItemRow("会员方案", Account.Plan.Title + "   ·   " + Account.ExpiryText, Ui.ActionButton("查看权益", delegate { OpenMemberTab(MemberTabs[0]); }, "crown", "surface")), ItemRow("账户余额", "¥" + Account.Balance.ToString("0.00") + " 演示余额", Ui.ActionButton("余额记录", delegate { OpenMemberTab(MemberTabs[2]); }, "wallet", "surface"))), Group("账户安全", ItemRow("登录邮箱", Account.Email, Edit("更换邮箱", ChangeEmail)), ItemRow("账户密码", Account.PasswordChanged.HasValue ? "最近修改于 " + Account.PasswordChanged.Value.ToString("HH:mm") : "使用演示账户密码。", Edit("修改密码", ChangePassword)), ItemRow("双因素认证", Account.TwoFactor ? "已启用演示验证。" : "启用前先检查一次演示验证码。", Ui.ActionButton(Account.TwoFactor ? "关闭双因素认证" : "启用双因素认证", ConfigureTwoFactor, "backup", "surface"))), Group("会话", ItemRow("当前登录", "dramelio · 本地演示账户", Ui.ActionButton("退出演示账户", SignOut, "person", "surface")))), true);
        }

        void EditNickname() {
            // Word's default validator would only demand non-blank text. The next line replaces
            // it, so the only rule is a length of 1 to 32 characters.
            Option name = Word("显示名称", Account.Nickname, delegate(string value) { Account.Nickname = value; });
            name.Validate = delegate(string value) { return value.Length > 0 && value.Length <= 32 ? null : "请输入 1 至 32 个字符。"; };
            EditOptions("显示名称", "账户", name);
        }

        void ChangeEmail() {
            TextBox address = Input("新邮箱", "");
            TextBox code = Input("演示验证码", "");
            ShowForm("更换邮箱", "验证并保存", Ui.Stack(Field("新邮箱", address), Field("演示验证码", code), Hint("演示验证码为 246810。可使用任意 example.test 样例邮箱。")), delegate {
                string value = address.Text.Trim();
                try {
                    var parsed = new MailAddress(value);
                    if (parsed.Address != value || !value.Contains("@")) {
                        return "请输入有效邮箱地址。";
                    }
                }
                catch (FormatException) {
                    return "请输入有效邮箱地址。";
                }
                catch (ArgumentException) {
                    return "请输入有效邮箱地址。";
                }

                // The code is checked only after the address is valid, so a bad address is always
                // reported first.
                if (code.Text.Trim() != SampleCode) {
                    return "演示验证码有误。";
                }

                Account.Email = value;
                Account.Verified = true;
                return null;
            }, delegate { Done("已验证并更新演示邮箱", "账户"); });
        }

        /// <summary>
        /// Builds a themed password field limited to 100 characters. SignInDemo and ChangePassword
        /// use it for every password entry.
        /// </summary>
        PasswordBox SecretEntry(string label) {
            PasswordBox box = new PasswordBox();
            Ui.Name(box, label);
            box.MaxLength = 100;
            box.MinHeight = 33;
            box.Padding = new Thickness(8, 5, 8, 5);
            box.Background = Ui.BrushOf("Card");
            box.Foreground = Ui.BrushOf("Text");
            box.BorderBrush = Ui.BrushOf("Line");
            return box;
        }

        void ChangePassword() {
            PasswordBox old = SecretEntry("当前演示密码"), next = SecretEntry("新演示密码"), confirm = SecretEntry("确认新密码");
            ShowForm("修改演示密码", "保存密码", Ui.Stack(Field("当前演示密码", old), Field("新演示密码", next), Field("确认新密码", confirm), Hint(Account.PasswordChanged.HasValue ? "输入本次会话中上次设置的演示密码。" : "初始演示密码为 dramelio-Demo-01。请使用样例内容。")), delegate {
                // The checks run in order: current password, then a minimum of 8 characters, then
                // confirmation. Only the first failure is reported.
                if (!Account.CheckPassword(old.Password)) {
                    return "当前演示密码有误。";
                }

                if (next.Password.Length < 8) {
                    return "新演示密码至少需要 8 个字符。";
                }

                if (next.Password != confirm.Password) {
                    return "两次输入的新密码不同。";
                }

                Account.SetPassword(next.Password);
                // Storing the time changes the hints in SignInDemo and ChangePassword and the
                // profile's password row, which shows it as HH:mm.
                Account.PasswordChanged = DateTime.Now;
                return null;
            }, delegate { Done("已更新演示密码", "账户"); });
        }

        void ConfigureTwoFactor() {
            TextBox code = Input("演示验证码", "");
            // The direction is captured when the form opens, so confirming always applies the
            // change the title announced.
            bool enable = !Account.TwoFactor;
            ShowForm(enable ? "启用双因素认证" : "关闭双因素认证", "确认", Ui.Stack(Field("演示验证码", code), Hint("输入本地演示验证码 246810 以确认变更。")), delegate {
                if (code.Text.Trim() != SampleCode) {
                    return "演示验证码有误。";
                }

                Account.TwoFactor = enable;
                return null;
            }, delegate { Done(enable ? "已启用演示双因素认证" : "已关闭演示双因素认证", "账户"); });
        }

        void SignOut() {
            // Only SignedIn is cleared. Every other account field stays, so signing in again shows
            // the same data.
            ShowForm("退出演示账户", "退出", Hint("本次会话的样例资料会保留，重新进入后可继续使用。"), delegate { Account.SignedIn = false; return null; }, delegate { Done("已退出演示账户", "账户"); });
        }

        /// <summary>
        /// Each tab is a button whose surface has a text row and a 3-pixel row below it. Only the
        /// selected tab draws an accent bar in that lower row and reports its selected state to UI
        /// automation.
        /// </summary>
        FrameworkElement Tabs(string[] names, string selectedTab, Action<string> select) {
            WrapPanel row = new WrapPanel();
            foreach (string name in names) {
                bool selected = name == selectedTab;
                Grid surface = Ui.Grid("*", "Auto,3");
                Ui.Put(surface, Ui.Gap(Ui.Text(name, 13.5, selected ? "Accent" : "Muted", selected), 11, 6, 11, 6), 0, 0);
                if (selected) {
                    Ui.Put(surface, Ui.Box(null, "Accent", null, 0, 1.5), 0, 1);
                }

                // The loop variable is captured per iteration, so each button passes its own name
                // to select.
                Button tab = Ui.Hit(name, surface, delegate { select(name); });
                AutomationStatus(tab, selected ? "已选中" : "未选中");
                row.Children.Add(tab);
            }

            return Ui.Stack(row, Ui.Rule());
        }

        /// <summary>
        /// The grid stacks heading, optional tabs and body. Without tabs, the body gets a 16-pixel
        /// top margin instead of the gap the tab row would have given.
        /// </summary>
        FrameworkElement AdminPage(string title, UIElement command, UIElement tabs, FrameworkElement body, bool scroll = true) {
            Grid page = Ui.Grid("*", "Auto,Auto,*");
            Ui.Put(page, Ui.Heading(title, command, 28), 0, 0);
            if (tabs != null) {
                Ui.Put(page, Ui.Gap((FrameworkElement)tabs, 0, 12, 0, 12), 0, 1);
            } else {
                body.Margin = new Thickness(0, 16, 0, 0);
            }

            Ui.Put(page, scroll ? Scrolling(body) : body, 0, 2);
            return page;
        }

        /// <summary>
        /// The detail line is added only when detail is non-empty, so ledger rows built with ""
        /// show just the name.
        /// </summary>
        FrameworkElement ItemRow(string name, string detail, FrameworkElement control) {
            Grid row = Ui.Grid("*,Auto", "*");
            TextBlock note = Ui.Text(detail, 12, "Muted", false);
            note.TextWrapping = TextWrapping.Wrap;
            StackPanel text = Ui.Stack(Ui.Text(name, 14, "Text", true));
            if (!string.IsNullOrEmpty(detail)) {
                text.Children.Add(Ui.Gap(note, 0, 3, 0, 0));
            }

            Ui.Put(row, Ui.Gap(text, 0, 0, 15, 0), 0, 0);
            control.VerticalAlignment = VerticalAlignment.Center;
            Ui.Put(row, control, 1, 0);
            return Ui.Gap(row, 14, 10, 14, 10);
        }

        /// <summary>
        /// A rule separator goes between rows but never before the first one. An empty rows array
        /// yields a titled, empty card.
        /// </summary>
        FrameworkElement Group(string title, params FrameworkElement[] rows) {
            StackPanel rowsPanel = Ui.Stack();
            foreach (FrameworkElement row in rows) {
                if (rowsPanel.Children.Count > 0) {
                    rowsPanel.Children.Add(Ui.Rule());
                }

                rowsPanel.Children.Add(row);
            }

            return Ui.Gap(Ui.Stack(Ui.Gap(Ui.Text(title, 16, "Text", true), 0, 0, 0, 7), Ui.Box(rowsPanel, "Card", "Line", 0, 8)), 0, 0, 0, 14);
        }

        FrameworkElement Choice(string label, string[] values, string current, Action<string> update, double width = 152) {
            ComboBox box = Pick(label, values, delegate(string value) { return value; }, current);
            box.Width = width;
            // SelectionChanged also fires when the selection is cleared (index -1). The guard
            // keeps update from receiving that non-value.
            box.SelectionChanged += delegate {
                if (box.SelectedIndex >= 0) {
                    update(Picked<string>(box));
                }
            };
            return box;
        }

        CheckBox Switch(string name, bool enabled, Action<bool> apply) {
            CheckBox toggle = new CheckBox();
            Ui.Name(toggle, name);
            toggle.IsChecked = enabled;
            toggle.Style = (Style)FindResource("FluentSwitch");
            toggle.ToolTip = name;
            // Click fires only on user interaction, not when IsChecked is set above. A null
            // IsChecked counts as false.
            toggle.Click += delegate { apply(toggle.IsChecked.GetValueOrDefault()); };
            return toggle;
        }

        Button Edit(string label, Action go) { return Ui.ActionButton(label, go, "rename", "surface"); }

        FrameworkElement InfoBand(string text, string icon = "info") {
            Grid grid = Ui.Grid("Auto,*", "*");
            Ui.Put(grid, Ui.Glyph(icon, 16, "Accent"), 0, 0);
            TextBlock note = Ui.Text(text, 12, "Muted", false);
            note.TextWrapping = TextWrapping.Wrap;
            Ui.Put(grid, Ui.Gap(note, 9, 0, 0, 0), 1, 0);
            return Ui.Gap(Ui.Box(grid, "BlueSoft", null, 10, 5), 0, 0, 0, 12);
        }

        /// <summary>
        /// The bar fills as used/limit capped at 100, and turns Gold when the limit is reached. For
        /// example 3 of 5 gives 60 and "还可添加 2 项", while 6 of 5 caps at 100 and reports 1 over the
        /// limit.
        /// </summary>
        FrameworkElement QuotaCard(string title, int used, int limit, string icon, string hue = "Blue") {
            ProgressBar progress = Ui.Progress(used >= limit ? "Gold" : hue, 4);
            progress.Value = Math.Min(100.0, 100.0 * used / limit);
            Ui.Name(progress, title + "使用比例");
            string remainder = used > limit ? "超出当前额度 " + (used - limit) + " 项" : used == limit ? "已达到上限" : "还可添加 " + (limit - used) + " 项";
            return Ui.Box(Ui.Stack(Ui.Row(Ui.Glyph(icon, 16, hue), Ui.Gap(Ui.Text(title, 12, "Muted"), 6, 0, 0, 0)), Ui.Gap(Ui.Text(used + " / " + limit, 22, "Text", true), 0, 5, 0, 0), Ui.Gap(progress, 0, 7, 0, 0), Ui.Gap(Ui.Text(remainder, 11.5, "Muted"), 0, 5, 0, 0)), "Card", "Line", 13, 8);
        }

        /// <summary>
        /// Creates one star column per element, so all columns get equal width. Neighbours are
        /// separated by 5 pixels on each inner side; for three elements the margins are right 5,
        /// both 5, and left 5.
        /// </summary>
        Grid Columns(params FrameworkElement[] elements) {
            Grid grid = Ui.Grid(string.Join(",", elements.Select(delegate(FrameworkElement element) { return "*"; })), "*");
            for (int index = 0; index < elements.Length; index++) {
                Ui.Put(grid, Ui.Gap(elements[index], index == 0 ? 0 : 5, 0, index == elements.Length - 1 ? 0 : 5, 0), index, 0);
            }

            return grid;
        }

        /// <summary>
        /// A form whose validator always accepts and which has no follow-up, used for read-only
        /// dialogs.
        /// </summary>
        void ReadDialog(string title, FrameworkElement body) { ShowForm(title, "完成", body, delegate { return null; }, null, true); }

        /// <summary>
        /// The order matters: the message is logged first, the page is rebuilt so it shows the new
        /// state, and the notice comes last because the rebuild does not keep a visible notice.
        /// </summary>
        void Done(string message, string module) {
            data.Log(message, Severity.Info, module);
            Refresh(true);
            Notify(message);
        }

        /// <summary>
        /// Builds a text option whose default validator rejects blank or whitespace-only input
        /// unless optional is true. Callers may overwrite Validate, as EditNickname does.
        /// </summary>
        Option Word(string label, string value, Action<string> put, bool optional = false, bool multi = false) {
            Option option = new Option();
            option.Label = label;
            option.Value = value;
            option.Commit = put;
            option.Multiline = multi;
            option.Validate = delegate(string text) { return optional || !string.IsNullOrWhiteSpace(text) ? null : "请填写" + label + "。"; };
            return option;
        }

        Option Number(string label, int value, int min, int max, Action<int> put) {
            Option option = new Option();
            option.Label = label;
            option.Value = value.ToString();
            // Rejects non-integers and values outside the inclusive range min..max. Commit calls
            // int.Parse directly, so it depends on Validate having accepted the text first.
            option.Validate = delegate(string text) { int number; return int.TryParse(text, out number) && number >= min && number <= max ? null : label + "须为 " + min + " 至 " + max + " 的整数。"; };
            option.Commit = delegate(string text) { put(int.Parse(text)); };
            return option;
        }
    }
}
