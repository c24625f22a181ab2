/*
 * Resolves the logo, window icon and tray icon for a WPF app. It prefers files in the Assets
 * folder beside the executable and falls back from one candidate to the next. When no bundled logo
 * exists, EnsureLogoAsync downloads a PNG once into a per-user local app data folder, and later
 * calls reuse that copy. WPF images are loaded fully and frozen, while tray icons are
 * System.Drawing icons at 32×32.
 */
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;

namespace ZendaTec;

public static class LogoCache
{
    /// <summary>
    /// Per-user cache folder under LocalApplicationData, created on demand by EnsureLogoAsync
    /// before anything is written into it.
    /// </summary>
    private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talvoza Monitor 360", "Alert Desk");
    private static readonly string PngPath = Path.Combine(Folder, "salixmonitor360.png");

    /// <summary>
    /// Frees the native icon handle that Bitmap.GetHicon allocates in IconFromPng.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool DestroyIcon(nint hIcon);

    /// <summary>
    /// A bundled PNG wins and decodes at 1400 px wide; otherwise the cached or freshly downloaded
    /// copy decodes at 900 px. Returns null when no file exists after the download step, and
    /// exceptions from the download propagate to the caller.
    /// </summary>
    public static async Task<BitmapImage?> LoadLogoImageAsync()
    {
        var bundledPng = LocalAssetPath("salixmonitor360.png");
        if (File.Exists(bundledPng))
        {
            return LoadBitmap(bundledPng, decodePixelWidth: 1400);
        }

        await EnsureLogoAsync();
        if (!File.Exists(PngPath))
        {
            return null;
        }

        return LoadBitmap(PngPath, decodePixelWidth: 900);
    }

    /// <summary>
    /// Tries the bundled .ico first, then two PNGs decoded at 64 px wide, and returns null if none
    /// exist; unlike the other loaders it never downloads.
    /// </summary>
    public static BitmapSource? LoadWindowIconImage()
    {
        var appIconPath = LocalAssetPath("zendatec.ico");
        if (File.Exists(appIconPath))
        {
            return LoadIconFrame(appIconPath, 32);
        }

        var taskbarIconPath = LocalAssetPath("windows-app-icon-transparent-256x256.png");
        if (File.Exists(taskbarIconPath))
        {
            return LoadBitmap(taskbarIconPath, decodePixelWidth: 64);
        }

        var legacyTaskbarIconPath = LocalAssetPath("zendatec-taskbar.png");
        return File.Exists(legacyTaskbarIconPath) ? LoadBitmap(legacyTaskbarIconPath, decodePixelWidth: 64) : null;
    }

    /// <summary>
    /// Checks four bundled candidates in order, then the downloaded logo, and falls back to the
    /// stock Information icon when the download leaves no file.
    /// </summary>
    public static async Task<System.Drawing.Icon?> LoadTrayIconAsync()
    {
        var trayIconPath = LocalAssetPath("zendatec-tray.ico");
        if (File.Exists(trayIconPath))
        {
            return new System.Drawing.Icon(trayIconPath, new System.Drawing.Size(32, 32));
        }

        var appIconPath = LocalAssetPath("zendatec.ico");
        if (File.Exists(appIconPath))
        {
            return new System.Drawing.Icon(appIconPath, new System.Drawing.Size(32, 32));
        }

        var trayIconPngPath = LocalAssetPath("windows-taskbar-tray-icon-transparent-64x64.png");
        if (File.Exists(trayIconPngPath))
        {
            return IconFromPng(trayIconPngPath);
        }

        var taskbarIconPath = LocalAssetPath("zendatec-taskbar.png");
        if (File.Exists(taskbarIconPath))
        {
            return IconFromPng(taskbarIconPath);
        }

        await EnsureLogoAsync();
        return !File.Exists(PngPath) ? System.Drawing.SystemIcons.Information : IconFromPng(PngPath);
    }

    /// <summary>
    /// Frames sort by distance from preferredSize, with ties going to the larger frame; for
    /// example, with frames of 16 and 48 and a preferred size of 32, both are 16 away, so 48 is
    /// chosen. An icon with no frames gives null.
    /// </summary>
    private static BitmapSource? LoadIconFrame(string iconPath, int preferredSize)
    {
        using var stream = File.OpenRead(iconPath);
        var decoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
        var frame = decoder.Frames
            .OrderBy(f => Math.Abs(f.PixelWidth - preferredSize))
            .ThenByDescending(f => f.PixelWidth)
            .FirstOrDefault();
        frame?.Freeze();
        return frame;
    }

    /// <summary>
    /// Stretches any PNG onto a transparent 32×32 ARGB canvas, so the aspect ratio is not kept.
    /// </summary>
    private static System.Drawing.Icon IconFromPng(string path)
    {
        using var bitmap = new System.Drawing.Bitmap(path);
        using var fitted = new System.Drawing.Bitmap(32, 32, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var graphics = System.Drawing.Graphics.FromImage(fitted))
        {
            graphics.Clear(System.Drawing.Color.Transparent);
            graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graphics.DrawImage(bitmap, new System.Drawing.Rectangle(0, 0, 32, 32));
        }
        // FromHandle does not take ownership of the handle, so the returned clone is kept and the
        // original handle is destroyed in the finally block.
        var iconHandle = fitted.GetHicon();
        try
        {
            return (System.Drawing.Icon)System.Drawing.Icon.FromHandle(iconHandle).Clone();
        }
        finally
        {
            DestroyIcon(iconHandle);
        }
    }

    /// <summary>
    /// The OnLoad cache option reads the whole file during EndInit, so the file is not held open
    /// afterward. Setting only DecodePixelWidth keeps the aspect ratio, and Freeze lets the image
    /// be used from other threads.
    /// </summary>
    private static BitmapImage LoadBitmap(string path, int? decodePixelWidth = null)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
        if (decodePixelWidth.HasValue)
        {
            image.DecodePixelWidth = decodePixelWidth.Value;
        }
        image.UriSource = new Uri(path, UriKind.Absolute);
        image.EndInit();
        image.Freeze();
        return image;
    }

    private static string LocalAssetPath(string fileName)
    {
        return Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
    }

    private static async Task EnsureLogoAsync()
    {
        Directory.CreateDirectory(Folder);
        // A cached file over 100 bytes counts as valid; a smaller one is downloaded again.
        if (File.Exists(PngPath) && new FileInfo(PngPath).Length > 100)
        {
            return;
        }

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        // The bytes are fully received before the write, so a failed or timed-out request leaves
        // any existing file untouched.
        await File.WriteAllBytesAsync(PngPath, await http.GetByteArrayAsync("https://downloads.vendor.example/logo.png"));
    }
}
