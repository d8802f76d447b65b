/*
 * Runs an installer window: the user picks a folder, an injected install delegate runs (or a
 * simulated preview when none is given), and progress feeds an animated bar with sparks before a
 * finish panel offers a shortcut and launch. The same window shows a news panel fetched from the
 * site with localized titles, guide and community links, looping music copied from an embedded
 * resource to a temp file, and a portrait, flame and meteor animation driven by
 * CompositionTarget.Rendering. The current language drives every label through RefreshLanguage,
 * which ends in RefreshCommunityLanguage and a news refetch or redraw. The busy flag and
 * installAttempt gate progress callbacks and closing. OnLoaded starts music and news, and OnClosed
 * tears them down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;

namespace JaldaRo;

public partial class InstallerWindow : Window
{
    /// <summary>
    /// Cached feed; once fetched, RefreshNews reuses it and refetches only the localized titles for
    /// a new language.
    /// </summary>
    private InstallerNews.Feed? newsFeed;
    /// <summary>
    /// Maps a site URL's absolute path to its translated title; null while a request runs, so rows
    /// fall back to the feed titles.
    /// </summary>
    private IReadOnlyDictionary<string, string>? localizedNews;
    /// <summary>
    /// Source of the in-flight news request; a newer refresh or closing the window cancels it.
    /// </summary>
    private CancellationTokenSource? newsRefresh;
    /// <summary>
    /// Set by the first RefreshNews; until then DrawNews shows the loading text and language
    /// changes only redraw.
    /// </summary>
    private bool newsStarted;
    private bool newsLoading;
    private Button? hoveredCommunityLink;
    /// <summary>
    /// Rendering time of the last applied portrait frame; reset to null while hidden so the next
    /// frame measures zero elapsed time.
    /// </summary>
    private TimeSpan? lastPortraitFrame;
    /// <summary>
    /// Animation clock in seconds, shared by the portrait, flame and meteors; it advances at most
    /// 0.1 s per frame.
    /// </summary>
    private double portraitTime;
    private MediaPlayer? player;
    /// <summary>
    /// Temp copy of the music track that StopMusic deletes.
    /// </summary>
    private string? trackPath;
    /// <summary>
    /// True from MediaOpened until StopMusic; the music buttons are enabled only while this is set.
    /// </summary>
    private bool musicReady;
    private bool musicPaused;
    /// <summary>
    /// Once set it stays set, so the tooltip keeps showing the unavailable text.
    /// </summary>
    private bool musicFailed;
    private DispatcherTimer? sparkTimer;
    /// <summary>
    /// Fill width at the last spark emission, so sparks appear only when the bar edge moves.
    /// </summary>
    private double lastSparkPosition;
    /// <summary>
    /// Highest percent shown in the current attempt; ShowPercent never lowers it.
    /// </summary>
    private double installPercent;
    private readonly Func<string, IProgress<InstallationProgress>, Task> install;
    /// <summary>
    /// True when no install delegate was passed: progress text is generic and the finish step skips
    /// the shortcut and launch.
    /// </summary>
    private readonly bool preview;
    private LanguageOption language;
    private bool invalidPath;
    /// <summary>
    /// Set after a successful install; it blocks further installs and is the folder FinishClick
    /// uses.
    /// </summary>
    private string? completedTarget;
    /// <summary>
    /// Incremented per install so progress posted by an earlier attempt is ignored.
    /// </summary>
    private long installAttempt;
    /// <summary>
    /// True while installing; it blocks closing, re-entry and stale progress.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Either "all" or a value compared with article.Category, taken from the clicked tab's Tag.
    /// </summary>
    private string newsCategory = "all";
    /// <summary>
    /// The key serves both as the label lookup and as the feed link key; Href holds the art file
    /// name and Path is the fallback link.
    /// </summary>
    private static readonly (string Key, string Href, string Path)[] GuideItems =
    [
        ("newbie", "GuideNewbie.png", "/guide/c/newbie"),
        ("drops", "GuideDrops.png", "/codex"),
        ("guide", "GuideStrategy.png", "/guide"),
        ("install", "GuideInstall.png", "/download")
    ];
    /// <summary>
    /// An entry with null art is drawn as a star glyph instead of an image.
    /// </summary>
    private static readonly (string Key, string? Href, string Path)[] CommunityItems =
    [
        ("home", "ForumIcon.png", "/"),
        ("qq", "QQIcon.png", "https://qq-group.example/invite"),
        ("discord", "DiscordIcon.png", "https://discord-invite.example/invite"),
        ("forum", "WebsiteIcon.png", "/forum"),
        ("market", null, "/market")
    ];

    /// <summary>
    /// The order must match every array in CommunityLabels, because labels are looked up by index
    /// into this list.
    /// </summary>
    private static readonly string[] CommunityKeys =
    [
        "all", "game", "event", "announce", "pinned", "version", "loading", "empty", "failed", "more",
        "newbie", "drops", "guide", "install", "home", "qq", "discord", "forum", "market"
    ];

    /// <summary>
    /// Each language's array has the same length and order as CommunityKeys; language.Code must be
    /// one of these keys or the lookup throws.
    /// </summary>
    private static readonly Dictionary<string, string[]> CommunityLabels = new()
    {
        ["zh"] = ["所有新闻", "游戏新闻", "活动新闻", "系统公告", "置顶", "最新版本", "正在读取官网新闻…", "这一栏暂时没有稿件。", "暂时无法连接官网新闻。", "向下查看更多新闻",
            "萌新必读", "掉落查询", "攻略专区", "安装问题", "神灵官网", "玩家QQ群", "Discord", "论坛", "珍宝阁"],
        ["en"] = ["All News", "Game News", "Events", "Announcements", "Pinned", "Version", "Loading site news…", "Nothing in this tab yet.", "Could not load site news.", "Scroll for more news",
            "New Player", "Drops", "Guides", "Setup Q&A", "Official website", "Player QQ group", "Discord", "Forum", "Market"],
        ["ja"] = ["すべてのニュース", "ゲーム情報", "イベント", "お知らせ", "固定", "バージョン", "公式ニュースを読み込み中…", "この欄にはまだ記事がありません。", "公式ニュースに接続できません。", "下にスクロールしてニュースを表示",
            "初心者", "ドロップ", "攻略", "導入FAQ", "公式サイト", "プレイヤーQQグループ", "Discord", "掲示板", "宝物庫"],
        ["ko"] = ["전체 뉴스", "게임 소식", "이벤트", "공지사항", "고정", "버전", "공식 뉴스를 불러오는 중…", "이 탭에 아직 글이 없습니다.", "공식 뉴스에 연결할 수 없습니다.", "아래로 스크롤하여 뉴스 더 보기",
            "초보 가이드", "드롭 조회", "공략", "설치 FAQ", "공식 홈페이지", "플레이어 QQ 그룹", "Discord", "포럼", "진보각"]
    };

    /// <summary>
    /// A key missing from CommunityKeys gives index -1, and indexing with it throws.
    /// </summary>
    private string CommunityLabel(string key) =>
        CommunityLabels[language.Code][Array.IndexOf(CommunityKeys, key)];

    /// <summary>
    /// Pack URI into the Art folder of the assembly's resources.
    /// </summary>
    private static BitmapImage CommunityArt(string? art) =>
        new(new("pack://application:,,,/JaldaRo;component/Art/" + art));

    /// <summary>
    /// Builds the guide strips and the mini community links. Their labels come from
    /// RefreshCommunityLanguage; a click opens the feed's link for the key, else the built-in path.
    /// </summary>
    private void InitializeCommunity()
    {
        foreach (var (key, art, path) in GuideItems)
        {
            // Tag keeps the key so RefreshCommunityLanguage can relabel the strip later.
            var strip = new Button
            {
                Tag = key, Width = 139, Height = 64, Margin = new(0, 0, 8, 0), Foreground = Brushes.White,
                FontWeight = FontWeights.Bold, Background = new ImageBrush(CommunityArt(art)) { Stretch = Stretch.UniformToFill }
            };
            // The deconstructed foreach variables are fresh per iteration, so each handler keeps
            // its own key and path.
            strip.Click += (_, _) => OpenCommunityLink(key, path);
            GuideStrips.Children.Add(strip);
        }

        foreach (var (key, art, path) in CommunityItems)
        {
            // An entry with no art shows a text glyph instead.
            var link = new Button
            {
                Tag = key, Height = 32, Margin = new(0, 0, 6, 0),
                Content = art is null ? new TextBlock { Text = "★", FontSize = 16 } : new Image { Source = CommunityArt(art), Width = 20, Height = 20 }
            };
            link.Click += (_, _) => OpenCommunityLink(key, path);
            link.MouseEnter += (_, _) => ShowCommunityHint(link);
            link.MouseLeave += (_, _) => HideCommunityHint();
            MiniLinks.Children.Add(link);
        }
    }

    /// <summary>
    /// Relabels every RadioButton next to FirstNewsTab (each needs a string Tag listed in
    /// CommunityKeys) and the guide strips. Icon-only mini links get only automation names. The
    /// hint is hidden because its text would be stale. If news has started, titles are refetched in
    /// the new language; otherwise the view is only redrawn with the loading text.
    /// </summary>
    private void RefreshCommunityLanguage()
    {
        foreach (var tab in ((Panel)FirstNewsTab.Parent).Children.OfType<RadioButton>())
            tab.Content = CommunityLabel((string)tab.Tag);
        foreach (var button in GuideStrips.Children.OfType<Button>())
            button.Content = CommunityLabel((string)button.Tag);
        foreach (var button in MiniLinks.Children.OfType<Button>())
            AutomationProperties.SetName(button, CommunityLabel((string)button.Tag));
        AutomationProperties.SetName(NewsMoreHint, CommunityLabel("more"));
        HideCommunityHint();

        if (newsStarted) RefreshNews();
        else DrawNews();
    }

    /// <summary>
    /// Each call cancels the previous request and owns a new token source, disposed when the method
    /// ends. The feed is fetched only if none is cached, while the localized titles are fetched on
    /// every call, both running in parallel.
    /// </summary>
    private async void RefreshNews()
    {
        newsStarted = true;
        newsRefresh?.Cancel();
        using var request = new CancellationTokenSource();
        newsRefresh = request;
        // Cleared first so a cached feed redraws with its original titles while the new titles
        // load.
        localizedNews = null;
        newsLoading = true;
        // Draws at once: a cached feed shows untranslated, otherwise the loading text appears.
        DrawNews();

        try
        {
            var feedTask = newsFeed is null
                ? InstallerNews.FetchAsync(request.Token)
                : Task.FromResult(newsFeed);

            var titlesTask = LocalizedNews.FetchAsync(InstallerNews.Site, language.Code, request.Token);
            await Task.WhenAll(feedTask, titlesTask);
            // A newer refresh may have cancelled this one while it waited; returning leaves the
            // newer request's state untouched.
            if (request.IsCancellationRequested) return;
            newsFeed = await feedTask;
            localizedNews = await titlesTask;
            newsLoading = false;
            DrawNews();
        }
        catch (OperationCanceledException) when (request.IsCancellationRequested)
        {
            return;
        }
        finally
        {
            // Clears the field only if no newer request has replaced it.
            if (newsRefresh == request) newsRefresh = null;
        }
    }

    /// <summary>
    /// The tab's Tag becomes the filter; the list is rebuilt and scrolled back to the top.
    /// </summary>
    private void CategoryClick(object sender, RoutedEventArgs e)
    {
        newsCategory = (string)((RadioButton)sender).Tag;
        DrawNews();
        NewsViewport.ScrollToTop();
    }

    /// <summary>
    /// Rebuilds the list from scratch. The first article that passes the filter becomes the
    /// headline and the rest become rows. Articles are skipped when null, untitled, in another
    /// category, or when their Href does not form a link.
    /// </summary>
    private void DrawNews()
    {
        NewsHeadline.Content = null;
        NewsList.Children.Clear();
        foreach (var article in newsFeed?.News ?? [])
        {
            if (article is null || string.IsNullOrWhiteSpace(article.Title) ||
                newsCategory != "all" && article.Category != newsCategory ||
                InstallerNews.Link(article.Href) is not { } link)
                continue;
            // Translations are used only for links on the site's own host and are matched by path,
            // e.g. a link to the site's "/news/12" uses localizedNews["/news/12"] when present.
            var title = link.Host == InstallerNews.Site.Host &&
                        localizedNews?.TryGetValue(link.AbsolutePath, out var translated) == true
                            ? translated
                            : article.Title;
            // Pinned overrides the category badge; any unrecognized category is shown as game
            // news.
            var badge = article.Pinned ? CommunityLabel("pinned") :
                article.Category switch { "version" => CommunityLabel("version"), "event" => CommunityLabel("event"), "announce" => CommunityLabel("announce"), _ => CommunityLabel("game") };
            // Parsed with the invariant culture, assumed UTC when no offset is given, and shown as
            // a local yyyy-MM-dd date; an unparseable value gives an empty date.
            var date = DateTimeOffset.TryParse(article.PublishedAt, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal, out var published)
                    ? published.ToLocalTime().ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)
                    : "";
            var feature = NewsHeadline.Content is null;
            var row = NewsButton(title, badge, date, feature);
            row.Click += (_, _) => OpenLink(link);
            if (feature) NewsHeadline.Content = row;
            else NewsList.Children.Add(row);
        }

        var anyNews = NewsHeadline.Content is not null;
        NewsContent.Visibility = anyNews ? Visibility.Visible : Visibility.Collapsed;
        EmptyNews.Visibility = anyNews ? Visibility.Collapsed : Visibility.Visible;
        // Loading text while loading or before the first refresh, failed when no feed came back,
        // otherwise empty because the filter left nothing.
        EmptyNews.Text = CommunityLabel(newsLoading || !newsStarted ? "loading" : newsFeed is null ? "failed" : "empty");
    }

    /// <summary>
    /// A feature puts the badge and date on one line above a larger title. A row uses three
    /// columns: badge (at least 62 wide), a star column with the title trimmed by an ellipsis, and
    /// a fixed 82-wide date. The title doubles as the automation name.
    /// </summary>
    private Button NewsButton(string title, string category, string date, bool feature)
    {
        var heading = new TextBlock { Text = title, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
        var tag = new TextBlock { FontSize = 11, Foreground = (System.Windows.Media.Brush)FindResource("Accent"), Text = category, VerticalAlignment = VerticalAlignment.Center };
        FrameworkElement content;
        if (feature)
        {
            // With no date the badge stands alone, without the separator.
            tag.Text = date.Length == 0 ? category : category + "  ·  " + date;
            heading.FontSize = 19;
            heading.FontWeight = FontWeights.Medium;
            heading.Margin = new(0, 4, 0, 0);
            content = new StackPanel { Children = { tag, heading } };
        }
        else
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto, MinWidth = 62 },
                    new ColumnDefinition { Width = new(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new(82) }
                }
            };
            tag.Margin = new(0, 0, 10, 0);
            var dateText = new TextBlock
            {
                Text = date, FontSize = 12, Foreground = (System.Windows.Media.Brush)FindResource("Muted"),
                VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(heading, 1);
            Grid.SetColumn(dateText, 2);
            grid.Children.Add(tag);
            grid.Children.Add(heading);
            grid.Children.Add(dateText);
            content = grid;
        }

        var button = new Button { Content = content, Height = feature ? 61 : 32, HorizontalContentAlignment = HorizontalAlignment.Stretch, Padding = feature ? new(12, 7, 15, 7) : new(10, 4, 10, 4), Style = (Style)FindResource(feature ? "FeatureNews" : "NewsRow") };
        AutomationProperties.SetName(button, title);
        return button;
    }

    private void NewsMoreClick(object sender, RoutedEventArgs e)
    {
        // Two line steps per click make the hint scroll a visible amount.
        NewsViewport.LineDown();
        NewsViewport.LineDown();
    }

    private void NewsScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // The hint shows while there is more below; the 0.01 tolerance absorbs fractional offsets
        // at the bottom.
        var visibility = NewsViewport.VerticalOffset < NewsViewport.ScrollableHeight - 0.01
            ? Visibility.Visible : Visibility.Hidden;
        // Returning early keeps scroll events from restarting the bob animation; passing null
        // removes it when hidden.
        if (NewsMoreHint.Visibility == visibility) return;
        NewsMoreHint.Visibility = visibility;
        NewsHintOffset.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, visibility == Visibility.Visible && SystemParameters.ClientAreaAnimation
            ? new System.Windows.Media.Animation.DoubleAnimation(-1.5, 2, TimeSpan.FromMilliseconds(640))
            {
                AutoReverse = true,
                RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever
            }
            : null);
    }

    /// <summary>
    /// Positions the hint centred above the hovered button on LauncherCanvas, 3 px above it.
    /// </summary>
    private void ShowCommunityHint(Button button)
    {
        hoveredCommunityLink = button;
        CommunityHintLabel.Text = CommunityLabel((string)button.Tag);
        CommunityHint.Visibility = Visibility.Visible;
        // Measured with unbounded size so DesiredSize is valid now rather than after layout.
        CommunityHint.Measure(new(double.PositiveInfinity, double.PositiveInfinity));
        var origin = button.TranslatePoint(default, LauncherCanvas);
        // Example: a button at x=100 with width 32 and a hint width of 80 gives left = 100 + (32 −
        // 80) / 2 = 76.
        Canvas.SetLeft(CommunityHint, origin.X + (button.ActualWidth - CommunityHint.DesiredSize.Width) / 2);
        Canvas.SetTop(CommunityHint, origin.Y - CommunityHint.DesiredSize.Height - 3);
    }

    private void HideCommunityHint()
    {
        hoveredCommunityLink = null;
        CommunityHint.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Prefers the link the feed supplies for this key and falls back to the built-in path; if
    /// neither forms a Uri, nothing opens.
    /// </summary>
    private void OpenCommunityLink(string key, string fallback)
    {
        if (InstallerNews.Link(newsFeed?.Links?.GetValueOrDefault(key)) is { } link)
            OpenLink(link);
        else if (InstallerNews.Link(fallback) is { } fallbackLink)
            OpenLink(fallbackLink);
    }

    /// <summary>
    /// Shell execution hands the URI to the default handler; a Win32Exception, e.g. when no handler
    /// exists, is ignored.
    /// </summary>
    private static void OpenLink(Uri href)
    {
        try { Process.Start(new ProcessStartInfo(href.AbsoluteUri) { UseShellExecute = true }); }
        catch (Win32Exception) { }
    }

    // Compute the portrait's visible state from synchronized time rather than from animation objects.
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Effects are swapped in only when animations are enabled and not already applied, so a
        // repeated Loaded does not subscribe to Rendering twice.
        if (SystemParameters.ClientAreaAnimation
            && WhiteHairedPortrait.Effect is not PortraitMotion)
        {
            WhiteHairedPortrait.Source = new BitmapImage(new("pack://application:,,,/JaldaRo;component/Art/PortraitBody.png"));
            PortraitStaffLayer.Visibility = Visibility.Visible;
            WhiteHairedPortrait.Effect = new PortraitMotion();
            BackgroundFlameLayer.Effect = new BackgroundFlameMotion();
            CompositionTarget.Rendering += AnimatePortrait;
        }
        // Music and the first news fetch both start once the window is shown.
        StartMusic();
        RefreshNews();
    }

    /// <summary>
    /// Rendering is a static event, so unsubscribing is needed to release the window; stopping
    /// music also deletes the temp track.
    /// </summary>
    private void OnClosed(object? sender, EventArgs e)
    {
        CompositionTarget.Rendering -= AnimatePortrait;
        newsRefresh?.Cancel();
        StopProgressVisual();
        StopMusic();
    }

    /// <summary>
    /// Throttles updates to about 32 per second and clamps each step, so after a stall the clock
    /// moves at most 0.1 s. Example: frames at 0, 16 and 33 ms apply only the first and last,
    /// advancing 0.033 s.
    /// </summary>
    private void AnimatePortrait(object? sender, EventArgs e)
    {
        // Stops driving the animation if the portrait effect has been replaced.
        if (e is not RenderingEventArgs { RenderingTime: var frameTime } || WhiteHairedPortrait.Effect is not PortraitMotion portrait) return;
        if (WindowState == WindowState.Minimized || !IsVisible)
        {
            lastPortraitFrame = null;
            return;
        }
        // On the first frame, or after a minimize, elapsed is zero, so the clock does not jump.
        var elapsed = frameTime - (lastPortraitFrame ?? frameTime);
        if (lastPortraitFrame is not null && elapsed.TotalMilliseconds < 31) return;
        lastPortraitFrame = frameTime;
        portraitTime += Math.Clamp(elapsed.TotalSeconds, 0, 0.1);
        SetPortraitPose(portrait, portraitTime);
        if (BackgroundFlameLayer.Effect is BackgroundFlameMotion background) background.SetTime(portraitTime);
        UpdateMeteor(portraitTime);
    }

    /// <summary>
    /// Runs a 6-second cycle: the staff sways ±0.55° and lifts up to 0.65 px. Example: at time 1.5
    /// the phase is π/2, giving an angle of 0.55 and a lift of −0.325; at time 3 the phase is π,
    /// giving an angle of 0 and a lift of −0.65.
    /// </summary>
    private void SetPortraitPose(PortraitMotion portrait, double time)
    {
        portrait.SetTime(time);
        var phase = 2 * Math.PI * (time % 6) / 6;
        StaffRotation.Angle = .55 * Math.Sin(phase);
        StaffLift.Y = -.65 * (1 - Math.Cos(phase)) / 2;
    }

    /// <summary>
    /// BeginsAt and Duration are in portraitTime seconds.
    /// </summary>
    private sealed record MeteorFlight(Canvas Visual, MatrixTransform Transform, Point Origin, Vector Travel, double BeginsAt, double Duration);

    private readonly List<MeteorFlight> meteors = [];
    /// <summary>
    /// The first burst comes 1.8 to 3.8 s into the animation clock.
    /// </summary>
    private double nextMeteorAt = 1.8 + Random.Shared.NextDouble() * 2;
    /// <summary>
    /// These are the cosine and sine of 160°, so the meteor moves left and down along the same
    /// heading the visual is rotated to.
    /// </summary>
    private static readonly Vector MeteorDirection = new(-0.9396926, 0.3420201);
    private const double MeteorAngle = 160;

    /// <summary>
    /// Schedules one comet: head at (102, 5) of its own canvas with the tail to the left, started
    /// near the top right and flown along MeteorDirection for about a second. It stays invisible
    /// until UpdateMeteor places it.
    /// </summary>
    private void AddMeteor(double beginsAt)
    {
        // The tail tapers from 3 px tall at the head (x=102) to a point at x=0, with a gradient
        // that is transparent at the point.
        var tail = new System.Windows.Shapes.Polygon
        {
            Points = { new(0, 5), new(102, 3.5), new(102, 6.5) },
            Fill = new LinearGradientBrush(Colors.Transparent, Colors.White, 0)
        };
        var head = new System.Windows.Shapes.Ellipse { Width = 6, Height = 6, Fill = Brushes.White };
        Canvas.SetLeft(head, 99);
        Canvas.SetTop(head, 2);
        var transform = new MatrixTransform();
        // Opacity starts at 0 so a pending meteor stays hidden until its start time.
        var visual = new Canvas { Width = 108, Height = 10, Opacity = 0, RenderTransform = transform, Children = { tail, head } };
        // Starts 820 to 1240 px across and 10 to 150 px down, then travels 420 to 680 px over 0.9
        // to 1.3 s.
        var origin = new Point(820 + Random.Shared.NextDouble() * 420, 10 + Random.Shared.NextDouble() * 140);
        var travel = MeteorDirection * (420 + Random.Shared.NextDouble() * 260);
        var duration = .9 + Random.Shared.NextDouble() * .4;
        MeteorLayer.Children.Add(visual);
        meteors.Add(new MeteorFlight(visual, transform, origin, travel, beginsAt, duration));
    }

    private void UpdateMeteor(double now)
    {
        // A burst holds 1, 2 or 3 meteors with probabilities .52, .34 and .14, each staggered 0.1
        // to 0.23 s after the previous; the next burst comes 3.5 to 7 s later.
        if (now >= nextMeteorAt)
        {
            var count = Random.Shared.NextDouble() switch { < .52 => 1, < .86 => 2, _ => 3 };
            for (var i = 0; i < count; i++) AddMeteor(now + i * (.1 + Random.Shared.NextDouble() * .13));
            nextMeteorAt = now + 3.5 + Random.Shared.NextDouble() * 3.5;
        }

        // Iterating backwards lets RemoveAt drop finished meteors without skipping any.
        for (var i = meteors.Count - 1; i >= 0; i--)
        {
            var flight = meteors[i];
            var progress = (now - flight.BeginsAt) / flight.Duration;
            if (progress < 0) continue;
            if (progress >= 1)
            {
                MeteorLayer.Children.Remove(flight.Visual);
                meteors.RemoveAt(i);
                continue;
            }

            var center = flight.Origin + flight.Travel * progress;
            var placement = Matrix.Identity;
            placement.Translate(-102, -5); // Rotate around the comet asset's start, not its geometric center.
            // The rotation is applied after the head has been moved to the origin, so it turns
            // about the head before the final move to the current point.
            placement.Rotate(MeteorAngle);
            placement.Translate(center.X, center.Y);
            flight.Transform.Matrix = placement;
            // Fades in over the first 20% and out over the last 38%, peaking at .73. Example:
            // progress .1 gives .365, .5 gives .73, and .9 gives about .19.
            flight.Visual.Opacity = .73 * Math.Min(Math.Min(progress / .2, (1 - progress) / .38), 1);
        }
    }

    // Keep playback entirely in-process rather than delegating to shell file associations or a child player process.
    private void StartMusic()
    {
        // Starting again while a player exists does nothing.
        if (player is not null) return;
        try
        {
            // MediaPlayer opens a URI rather than a stream, so the resource is copied to a temp
            // file named with a GUID, which CreateNew requires to be new.
            using var source = typeof(InstallerWindow).Assembly.GetManifestResourceStream("Setup.Kristell_memory.mp3")
                ?? throw new IOException("Embedded music resource is missing.");
            trackPath = Path.Combine(Path.GetTempPath(), $"Elvavo-Setup-{Guid.NewGuid():N}.mp3");
            using (var destination = new FileStream(trackPath, FileMode.CreateNew, FileAccess.Write))
                source.CopyTo(destination);
            player = new() { Volume = .5 };
            player.MediaOpened += MusicOpened;
            player.MediaEnded += MusicEnded;
            player.MediaFailed += MusicFailed;
            player.Open(new(trackPath));
            player.Play();
        }
        catch (IOException) { MusicFailed(this, null!); }
        catch (UnauthorizedAccessException) { MusicFailed(this, null!); }
    }

    /// <summary>
    /// Enables the buttons and spins the badge only if the user has not paused in the meantime.
    /// </summary>
    private void MusicOpened(object? sender, EventArgs e)
    {
        musicReady = true;
        UpdateMusicButton();
        if (!musicPaused) StartBadgeSpin();
    }

    private void MusicEnded(object? sender, EventArgs e)
    {
        // WPF has no LoopEnabled property.
        if (musicPaused || player is null) return;
        // Rewinding and playing again loops the track unless it was paused or stopped.
        player.Position = TimeSpan.Zero;
        player.Play();
    }

    /// <summary>
    /// Marks music as unavailable for good, releases the player and file, and sets the badge
    /// upright.
    /// </summary>
    private void MusicFailed(object? sender, ExceptionEventArgs e)
    {
        musicFailed = true;
        StopMusic();
        ReturnBadgeUpright();
        UpdateMusicButton();
    }

    /// <summary>
    /// Clears the fields before closing so repeated calls do nothing, and unhooks the handlers so
    /// the closed player raises none of them. A locked temp file is left behind without error.
    /// </summary>
    private void StopMusic()
    {
        musicReady = false;
        var activePlayer = player;
        if (activePlayer is not null)
        {
            player = null;
            activePlayer.MediaOpened -= MusicOpened;
            activePlayer.MediaEnded -= MusicEnded;
            activePlayer.MediaFailed -= MusicFailed;
            activePlayer.Close();
        }
        var path = trackPath;
        if (path is null) return;
        trackPath = null;
        try { File.Delete(path); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Ignored until media has opened; it flips pause, moves the badge, and refreshes the button
    /// state.
    /// </summary>
    private void ToggleMusic(object sender, RoutedEventArgs e)
    {
        if (!musicReady || player is null) return;
        musicPaused = !musicPaused;
        if (musicPaused)
        {
            player.Pause();
            ReturnBadgeUpright();
        }
        else
        {
            player.Play();
            StartBadgeSpin();
        }
        UpdateMusicButton();
    }

    // Preserve continuous rotation by reading the live angle at
    // toggle time and starting from it. Stopping any animation is required before setting the local
    // value: WPF would otherwise keep applying the animated composition value and ignore the new Angle.
    private void StartBadgeSpin()
    {
        if (!SystemParameters.ClientAreaAnimation) return;
        // The modulo keeps the starting angle within one turn, so repeated toggles do not keep
        // growing it.
        var start = BadgeSpin.Angle % 360;
        BadgeSpin.BeginAnimation(RotateTransform.AngleProperty, null);
        BadgeSpin.Angle = start;
        BadgeSpin.BeginAnimation(RotateTransform.AngleProperty,
            new System.Windows.Media.Animation.DoubleAnimation(start, start + 360, TimeSpan.FromSeconds(18))
            { RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever });
    }

    // Glide the disk from its current orientation to the nearest upright pose, taking the short
    // arc; the new local value is set first so the animation ends on (never reverts to) any
    // animation-only composition value.
    private void ReturnBadgeUpright()
    {
        // IEEERemainder maps the angle into [−180, 180] to take the short arc; e.g. 270 becomes
        // −90 and animates from −90 to 0.
        var current = Math.IEEERemainder(BadgeSpin.Angle, 360);
        BadgeSpin.BeginAnimation(RotateTransform.AngleProperty, null);
        BadgeSpin.Angle = 0;
        // A badge that is already upright skips the animation.
        if (Math.Abs(current) < .05) return;
        BadgeSpin.BeginAnimation(RotateTransform.AngleProperty,
            new System.Windows.Media.Animation.DoubleAnimation(current, 0, TimeSpan.FromMilliseconds(350))
            { EasingFunction = new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }, FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop });
    }

    /// <summary>
    /// Both music buttons share one enabled state and one name; failure takes priority over the
    /// pause or resume text.
    /// </summary>
    private void UpdateMusicButton()
    {
        MusicButton.IsEnabled = BadgeMusicButton.IsEnabled = musicReady;
        var playing = musicReady && !musicPaused;
        MusicWaves.Visibility = playing ? Visibility.Visible : Visibility.Collapsed;
        MusicMuteMark.Visibility = playing ? Visibility.Collapsed : Visibility.Visible;
        var name = language[musicFailed ? TextKey.MusicUnavailable : playing ? TextKey.PauseMusic : TextKey.ResumeMusic];
        MusicButton.ToolTip = BadgeMusicButton.ToolTip = name;
        AutomationProperties.SetName(MusicButton, name);
        AutomationProperties.SetName(BadgeMusicButton, name);
    }

    /// <summary>
    /// Resets the bar, label and percent to zero; the sweep and sparks start only when animations
    /// are enabled.
    /// </summary>
    private void StartProgressVisual()
    {
        StopProgressVisual();
        installPercent = 0;
        lastSparkPosition = 0;
        ProgressFill.BeginAnimation(WidthProperty, null);
        ProgressFill.Width = 0;
        PercentLabel.Text = "0%";
        if (!SystemParameters.ClientAreaAnimation) return;
        StartProgressSweep();
        sparkTimer = new() { Interval = TimeSpan.FromMilliseconds(80) };
        sparkTimer.Tick += SparkTick;
        sparkTimer.Start();
    }

    // Unsubscribe so every reference is released instead of leaving a disabled timer rooted by its Tick delegate.
    private void StopProgressVisual()
    {
        if (sparkTimer is not null)
        {
            sparkTimer.Stop();
            sparkTimer.Tick -= SparkTick;
            sparkTimer = null;
        }
        // Removing the animation stops the sweep; clearing the canvas drops any sparks still
        // fading.
        ProgressSweep.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, null);
        ProgressStars.Children.Clear();
    }

    /// <summary>
    /// Non-finite values are ignored, and others are clamped to 0–100 and never lowered. Example:
    /// 40 then 35 stays at 40, and 120 shows 100.
    /// </summary>
    private void ShowPercent(double value)
    {
        if (!double.IsFinite(value)) return;
        installPercent = Math.Max(installPercent, Math.Clamp(value, 0, 100));
        PercentLabel.Text = installPercent.ToString("0") + '%';
        SetFillWidth(SystemParameters.ClientAreaAnimation);
    }

    /// <summary>
    /// After a resize the fill snaps to the new width and the sweep restarts across the new track
    /// width.
    /// </summary>
    private void ProgressTrackSizeChanged(object sender, SizeChangedEventArgs e)
    {
        SetFillWidth(false);
        StartProgressSweep();
    }

    private void StartProgressSweep()
    {
        // The sweep runs from −64 to the track's width every 1.7 s and needs a measured width.
        if (!SystemParameters.ClientAreaAnimation || ProgressTrack.ActualWidth <= 0) return;
        ProgressSweep.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty,
            new System.Windows.Media.Animation.DoubleAnimation(-64, ProgressTrack.ActualWidth, TimeSpan.FromSeconds(1.7))
            { RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever });
    }

    /// <summary>
    /// The target is the track width less 2, scaled by percent; e.g. a 302-wide track at 50% gives
    /// 150. The local value is set first so the FillBehavior.Stop animation ends on it, and changes
    /// under 0.5 px snap without animating.
    /// </summary>
    private void SetFillWidth(bool animated)
    {
        var from = ProgressFill.ActualWidth;
        var target = Math.Max(0, ProgressTrack.ActualWidth - 2) * installPercent / 100;
        ProgressFill.BeginAnimation(WidthProperty, null);
        ProgressFill.Width = target;
        if (animated && Math.Abs(from - target) > .5)
            ProgressFill.BeginAnimation(WidthProperty, new System.Windows.Media.Animation.DoubleAnimation(from, target, TimeSpan.FromMilliseconds(240))
            { EasingFunction = new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }, FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop });
    }

    /// <summary>
    /// Every 80 ms a spark is emitted at the fill's rendered edge, which follows the width
    /// animation, but only once the edge has moved 0.8 px; 35% of emissions add a second spark.
    /// </summary>
    private void SparkTick(object? sender, EventArgs e)
    {
        var position = ProgressFill.ActualWidth;
        if (position - lastSparkPosition < .8) return;
        lastSparkPosition = position;
        AddSpark(position);
        if (Random.Shared.NextDouble() < .35) AddSpark(position);
    }
    /// <summary>
    /// A four-point star in a 10×10 box, scaled to each spark's size by Uniform stretch.
    /// </summary>
    private static readonly Geometry StarShape = Geometry.Parse("M5,0 L6.25,3.75 L10,5 L6.25,6.25 L5,10 L3.75,6.25 L0,5 L3.75,3.75 Z");

    /// <summary>
    /// Each spark is 4 to 9 px, sits near the vertical middle ±3 px, drifts −9 to 18 px sideways
    /// and rises 10 to 28 px while fading over 360 to 700 ms. It is removed when the fade
    /// completes.
    /// </summary>
    private void AddSpark(double x)
    {
        var size = 4 + Random.Shared.NextDouble() * 5;
        var y = ProgressStars.ActualHeight / 2 - size / 2 + Random.Shared.NextDouble() * 6 - 3;
        var duration = TimeSpan.FromMilliseconds(360 + Random.Shared.NextDouble() * 340);
        var star = new System.Windows.Shapes.Path
        {
            Data = StarShape,
            Fill = System.Windows.Media.Brushes.White,
            Stretch = System.Windows.Media.Stretch.Uniform,
            Width = size,
            Height = size,
            RenderTransform = new System.Windows.Media.TranslateTransform(),
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = System.Windows.Media.Color.FromRgb(174, 95, 255),
                BlurRadius = 13,
                ShadowDepth = 0,
                Opacity = 1
            }
        };
        // The x position is clamped to the canvas width so sparks never spawn past its right edge.
        Canvas.SetLeft(star, Math.Min(x, ProgressStars.ActualWidth) - size / 2);
        Canvas.SetTop(star, y);
        ProgressStars.Children.Add(star);
        var offset = (System.Windows.Media.TranslateTransform)star.RenderTransform;
        offset.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty,
            new System.Windows.Media.Animation.DoubleAnimation(0, -9 + Random.Shared.NextDouble() * 27, duration));
        offset.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty,
            new System.Windows.Media.Animation.DoubleAnimation(0, -(10 + Random.Shared.NextDouble() * 18), duration));
        var fade = new System.Windows.Media.Animation.DoubleAnimation(1, 0, duration);
        fade.Completed += (_, _) => ProgressStars.Children.Remove(star);
        star.BeginAnimation(OpacityProperty, fade);
    }

    public string InterfaceLanguageCode => language.Code;

    /// <summary>
    /// Optional mapping applied after the path is validated; its result is written back into the
    /// folder box.
    /// </summary>
    public Func<string, string>? ResolveTarget { get; set; }

    public InstallerWindow() : this(null)
    {
    }

    /// <summary>
    /// A null delegate puts the window in preview mode with PreviewAsync. The window is scaled down
    /// to fit the work area less 16 px and is never enlarged; e.g. a 1200×800 window on a 1280×720
    /// area gets min(1, 1.053, 0.88) = 0.88. InitializeComponent must run before
    /// InitializeCommunity, which fills its named panels.
    /// </summary>
    public InstallerWindow(Func<string, IProgress<InstallationProgress>, Task>? install)
    {
        preview = install is null;
        this.install = install ?? PreviewAsync;
        language = InstallerLanguage.Load();
        InitializeComponent();
        InitializeCommunity();
        var area = SystemParameters.WorkArea;
        var scale = Math.Min(1, Math.Min((area.Width - 16) / Width, (area.Height - 16) / Height));
        Width *= scale;
        Height *= scale;
        InterfaceLanguage.ItemsSource = InstallerLanguage.Options;
        // Setting the selection may raise SelectionChanged, but the handler returns because the
        // choice equals the current language.
        InterfaceLanguage.SelectedItem = language;
        RefreshLanguage();
    }

    /// <summary>
    /// Cancels any close request while an install is running, including system close.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        if (busy) e.Cancel = true;
    }

    private void FolderChanged(object sender, TextChangedEventArgs e)
    {
        // TextChanged can fire while XAML is loading, before InstallButton exists.
        if (InstallButton is null) return;
        InstallButton.IsEnabled = !busy && !string.IsNullOrWhiteSpace(Folder.Text);
        // Editing the path drops the invalid-path state, so a language change will not bring the
        // message back.
        invalidPath = false;
        if (PathError is not null) PathError.Text = "";
    }

    private void BrowseClick(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog { Title = language[TextKey.Picker] };
        // The picker starts in the typed folder only if it exists.
        if (Directory.Exists(Folder.Text)) dialog.InitialDirectory = Folder.Text;
        if (dialog.ShowDialog(this) == true) Folder.Text = dialog.FolderName;
    }

    /// <summary>
    /// Requires a fully qualified path (drive or UNC root): "D:\Games" passes, "Games\X" is
    /// rejected and the error stays flagged for re-translation. The attempt id is captured for the
    /// progress callback, which runs on the UI thread and ignores updates once busy is cleared or a
    /// newer attempt has begun.
    /// </summary>
    private async void InstallClick(object sender, RoutedEventArgs e)
    {
        if (busy || completedTarget is not null) return;
        var target = Folder.Text.Trim();
        if (!Path.IsPathFullyQualified(target))
        {
            invalidPath = true;
            PathError.Text = language[TextKey.InvalidPath];
            return;
        }
        if (ResolveTarget is not null)
        {
            target = ResolveTarget(target);
            Folder.Text = target;
        }

        busy = true;
        var activeAttempt = ++installAttempt;
        Folder.IsEnabled = BrowseButton.IsEnabled = InstallButton.IsEnabled = CloseButton.IsEnabled = false;
        PathError.Text = "";
        PathPanel.Visibility = Visibility.Collapsed;
        ProgressPanel.Visibility = Visibility.Visible;
        ProgressStatus.Text = language[TextKey.Preparing];
        StartProgressVisual();
        var progress = new Progress<InstallationProgress>(update =>
        {
            if (!busy || activeAttempt != installAttempt) return;
            // Preview mode shows generic text because PreviewAsync reports empty messages.
            ProgressStatus.Text = preview ? language[TextKey.Progress] : update.Message;
            ShowPercent(update.Percent);
        });

        try
        {
            await install(target, progress);
            // Forces 100% and then, when animated, waits longer than the 240 ms fill animation so
            // the full bar is seen before the finish panel.
            ShowPercent(100);
            if (SystemParameters.ClientAreaAnimation) await Task.Delay(420);
            completedTarget = target;
            ProgressPanel.Visibility = Visibility.Collapsed;
            FinishPanel.Visibility = Visibility.Visible;
            FinishButton.Focus();
        }
        catch (Exception error)
        {
            ProgressPanel.Visibility = Visibility.Collapsed;
            PathPanel.Visibility = Visibility.Visible;
            PathError.Text = error.Message;
        }
        finally
        {
            busy = false;
            StopProgressVisual();
            Folder.IsEnabled = BrowseButton.IsEnabled = CloseButton.IsEnabled = true;
            // After success the install button stays disabled, since completedTarget blocks
            // another run.
            InstallButton.IsEnabled = completedTarget is null && !string.IsNullOrWhiteSpace(Folder.Text);
        }
    }

    /// <summary>
    /// Sends 21 reports from 0 to 100 in steps of 5, 115 ms apart, about 2.4 s in all.
    /// </summary>
    private static async Task PreviewAsync(string target, IProgress<InstallationProgress> progress)
    {
        for (var percent = 0; percent <= 100; percent += 5)
        {
            progress.Report(new InstallationProgress(percent, ""));
            await Task.Delay(115);
        }
    }

    private void InterfaceLanguageChanged(object sender, SelectionChangedEventArgs e)
    {
        // Persists the new choice and relabels everything, including a refetch of news titles.
        if (InterfaceLanguage.SelectedItem is not LanguageOption selected || selected == language) return;
        language = selected;
        InstallerLanguage.Save(selected);
        RefreshLanguage();
    }

    /// <summary>
    /// The path error and the preview status are re-translated only while they are showing; music
    /// and community labels are refreshed last.
    /// </summary>
    private void RefreshLanguage()
    {
        Title = language[preview ? TextKey.PreviewWindow : TextKey.Window];
        Heading.Text = language[TextKey.Heading];
        Description.Text = language[TextKey.Description];
        BrowseButton.Content = language[TextKey.Browse];
        ActionLabel.Text = language[TextKey.Install];
        ProgressHeading.Text = language[TextKey.Installing];
        FinishHeading.Text = language[TextKey.Complete];
        ShortcutOption.Content = language[TextKey.Shortcut];
        LaunchOption.Content = language[TextKey.Launch];
        RegisterButton.Content = language[TextKey.Register];
        FinishButton.Content = language[TextKey.Finish];
        AutomationProperties.SetName(InterfaceLanguage, language[TextKey.Language]);
        AutomationProperties.SetName(Folder, language[TextKey.Path]);
        AutomationProperties.SetName(MinimizeButton, language[TextKey.Minimize]);
        AutomationProperties.SetName(CloseButton, language[TextKey.Close]);
        if (invalidPath) PathError.Text = language[TextKey.InvalidPath];
        if (preview && busy) ProgressStatus.Text = language[TextKey.Progress];
        UpdateMusicButton();
        RefreshCommunityLanguage();
    }

    private void RegisterClick(object sender, RoutedEventArgs e) => OpenLink(InstallerNews.Site);

    /// <summary>
    /// In preview it only closes. Otherwise it creates the shortcut and starts the launcher in the
    /// installed folder as checked, naming the shortcut by language. Any error keeps the window
    /// open and shows the formatted message.
    /// </summary>
    private void FinishClick(object sender, RoutedEventArgs e)
    {
        if (busy || completedTarget is null) return;
        try
        {
            if (!preview)
            {
                var launcher = Path.Combine(completedTarget, "神灵洛奇登陆器.exe");
                if (ShortcutOption.IsChecked == true)
                    InstallerDesktop.CreateShortcut(launcher, language.Code == "zh" ? "神灵洛奇" : "ElvaVoMabinogi", null);
                if (LaunchOption.IsChecked == true)
                    InstallerDesktop.OpenLauncher(launcher);
            }
            Close();
        }
        catch (Exception error)
        {
            FinishError.Text = string.Format(language[TextKey.FinishFailed], error.Message);
        }
    }

    private void DragHeader(object sender, MouseButtonEventArgs e)
    {
        // DragMove needs the left button still held, so the check guards against a release racing
        // the event.
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }

    private void MinimizeClick(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

    /// <summary>
    /// Close still passes through OnClosing, which refuses while busy.
    /// </summary>
    private void CloseClick(object sender, RoutedEventArgs e) => Close();
}
