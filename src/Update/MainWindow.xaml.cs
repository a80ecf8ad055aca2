/*
 * Runs an updater window: once it has loaded, it closes running launcher and game processes and
 * picks the first update server that answers a HEAD request. It then downloads a JSON list of
 * files with SHA-256 hashes and sizes, replaces each local file whose hash differs, starts
 * Launcher.exe and shuts the application down. FindWorkingDomain must run first, because
 * UPDATE_URL prefixes every later request. CheckForUpdates must precede PerformUpdateAsync, since
 * it fills updateList and totalBytes, which the download loop and the progress bar read. Local
 * paths come from TryGetLocalPath, which keeps them inside the executable's folder. The whole
 * sequence is retried up to three times, and each file download up to three more.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;

namespace Update
{
    /// <summary>
    /// Is the shape of update_list.json as deserialized by Newtonsoft.Json; the lowercase property
    /// names match the JSON keys.
    /// </summary>
    public class UpdateListData
    {
        public List<FileInfo> files { get; set; }
    }

    /// <summary>
    /// Is distinct from System.IO.FileInfo, which this file therefore names in full when it needs
    /// the file length. path is relative, both to the executable's folder and to UPDATE_URL; hash
    /// is hex SHA-256, compared case-insensitively; size is in bytes and feeds progress only.
    /// </summary>
    public class FileInfo
    {
        public string path { get; set; }
        public string hash { get; set; }
        public long size { get; set; }
    }

    public partial class MainWindow : Window
    {
        /// <summary>
        /// FindWorkingDomain tries these in array order. Each entry ends with "/" because list and
        /// file paths are appended to it directly.
        /// </summary>
        private static readonly string[] UPDATE_DOMAINS = new string[]
        {
            "https://game-portal.example/GameLauncher/update/",
            "https://www.game-portal.example/GameLauncher/update/",
            "https://game-mirror.example/GameLauncher/update/",
            "https://www.game-mirror.example/GameLauncher/update/",
            "https://game-mirror-online.example/GameLauncher/update/",
            "https://www.game-mirror-online.example/GameLauncher/update/",
            "https://game-backup.example/GameLauncher/update/",
            "https://www.game-backup.example/GameLauncher/update/"
        };
        /// <summary>
        /// Stays null until FindWorkingDomain succeeds, and is set again on each outer retry.
        /// </summary>
        private string UPDATE_URL;
        private const string UPDATE_LIST_FILE = "update_list.json";
        /// <summary>
        /// Is recomputed on every access from the running process's main module, so it always means
        /// the folder that holds this executable.
        /// </summary>
        private string CurrentExecutableDirectory => Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        private HttpClient httpClient;
        private UpdateListData updateList;
        /// <summary>
        /// totalBytes is the denominator of overall progress, summed by CheckForUpdates;
        /// downloadedBytes is its numerator, reset at the start of PerformUpdateAsync.
        /// </summary>
        private long totalBytes = 0;
        private long downloadedBytes = 0;
        private const string LAUNCHER_PROCESS_NAME = "Launcher";
        private const string LAUNCHER_EXE_NAME = "Launcher.exe";

        public MainWindow()
        {
            InitializeComponent();
            
            // One client serves every request in this window, so the timeout set next also applies
            // to the list fetch and the file GetAsync calls, not only to the server probes.
            httpClient = new HttpClient();
            
            httpClient.Timeout = TimeSpan.FromSeconds(10); // Сокращенный таймаут для ускорения проверки
            // The update starts only after the window has loaded, so the status texts it writes
            // are visible.
            this.Loaded += MainWindow_Loaded;
        }

        // Перетаскивание окна
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// An async void handler has no caller to observe exceptions; StartUpdateProcess catches
        /// failures from its own steps, shows them and still tries to launch.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await StartUpdateProcess();
        }

        /// <summary>
        /// Example: if the first attempt throws, retryCount becomes 1 and there is a 2 s pause; the
        /// next pass shows "1/3" and waits 1 s more. The third failure asks the user: No shuts down
        /// without launching, Yes breaks out and launches anyway. The outer catch handles anything
        /// thrown outside the inner try.
        /// </summary>
        private async Task StartUpdateProcess()
        {
            const int MAX_RETRIES = 3;
            int retryCount = 0;
            bool updateSuccess = false;

            try
            {
                // Runs once before any attempt, so files those processes hold open can be
                // overwritten during the update.
                CloseLauncherProcesses();
                
                while (!updateSuccess && retryCount < MAX_RETRIES)
                {
                    try
                    {
                        if (retryCount > 0)
                        {
                            StatusText.Text = $"Повторная попытка обновления ({retryCount}/{MAX_RETRIES})...";
                            await Task.Delay(1000);
                        }

                        // Ищем рабочий домен для обновления
                        bool foundDomain = await FindWorkingDomain();
                        if (!foundDomain)
                        {
                            throw new Exception("Не удалось подключиться ни к одному из серверов обновлений. Проверьте подключение к Интернету.");
                        }
                        
                        await CheckForUpdates();
                        await PerformUpdateAsync();
                        updateSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        retryCount++;
                        
                        if (retryCount >= MAX_RETRIES)
                        {
                            StatusText.Text = "Не удалось выполнить обновление после нескольких попыток.";
                            var result = MessageBox.Show(
                                $"Не удалось выполнить обновление после {MAX_RETRIES} попыток: {ex.Message}\n\nВсе равно продолжить запуск?",
                                "Ошибка обновления",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Warning);
                                
                            if (result == MessageBoxResult.No)
                            {
                                Application.Current.Shutdown();
                                return;
                            }
                            else
                            {
                                // Leaves the loop with updateSuccess still false and falls through
                                // to the launch below.
                                break;
                            }
                        }
                        else
                        {
                            StatusText.Text = $"Ошибка обновления. Повторная попытка {retryCount}/{MAX_RETRIES}...";
                            await Task.Delay(2000); 
                        }
                    }
                }
                
                await Task.Delay(1000);
                LaunchGame();
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ошибка обновления: {ex.Message}", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                
                try
                {
                    LaunchGame();
                }
                catch (Exception launchEx)
                {
                    MessageBox.Show($"Также не удалось запустить лаунчер: {launchEx.Message}\n\nПопробуйте запустить лаунчер вручную.", 
                        "Ошибка запуска", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Sends a HEAD request to each base URL in order, and the first success status wins.
        /// Timeouts, DNS and TLS errors are swallowed and the next URL is tried. It returns false
        /// only when no URL answers with success, and it leaves UPDATE_URL unchanged in that case.
        /// </summary>
        private async Task<bool> FindWorkingDomain()
        {
            StatusText.Text = "Проверка доступности серверов...";
            
            foreach (var domain in UPDATE_DOMAINS)
            {
                try
                {
                    var pingRequest = new HttpRequestMessage(HttpMethod.Head, domain);
                    var response = await httpClient.SendAsync(pingRequest);
                    
                    if (response.IsSuccessStatusCode)
                    {
                        UPDATE_URL = domain;
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            
            return false;
        }

        /// <summary>
        /// Targets both the launcher and a second process name. Each process is asked to close its
        /// main window, given 3 s, then killed. Errors for a single process, such as it having
        /// already exited, are ignored. The final 500 ms wait blocks the calling thread.
        /// </summary>
        private void CloseLauncherProcesses()
        {
            try
            {
                StatusText.Text = "Закрытие запущенных процессов...";
                
                var processes = Process.GetProcessesByName(LAUNCHER_PROCESS_NAME)
                    .Concat(Process.GetProcessesByName("CabalMain"))
                    .ToArray();
                    
                foreach (var process in processes)
                {
                    try
                    {
                        process.CloseMainWindow();
                        
                        if (!process.WaitForExit(3000))
                        {
                            process.Kill();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                
                Task.Delay(500).Wait();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills updateList, then sums the bytes that PerformUpdateAsync will count. The list file
        /// itself is skipped. Update.exe counts the running executable's length when its hash
        /// differs, because the update step copies that file rather than downloading. Launcher.exe
        /// counts when missing or different. Other files count when NeedsUpdateAsync says so, and
        /// paths outside the folder are skipped.
        /// </summary>
        private async Task CheckForUpdates()
        {
            StatusText.Text = "Загрузка информации об обновлении...";
            string updateListUrl = UPDATE_URL + UPDATE_LIST_FILE;

            string json = await httpClient.GetStringAsync(updateListUrl);
            updateList = JsonConvert.DeserializeObject<UpdateListData>(json);

            totalBytes = 0;
            
            string currentExePath = Process.GetCurrentProcess().MainModule.FileName;
            string currentUpdateHash = await CalculateFileHashAsync(currentExePath);
            
            string launcherPath = Path.Combine(CurrentExecutableDirectory, LAUNCHER_EXE_NAME);
            // An empty hash here means Launcher.exe is absent, and the check below then always
            // counts it.
            string currentLauncherHash = File.Exists(launcherPath) ? 
                await CalculateFileHashAsync(launcherPath) : string.Empty;
            
            foreach (var file in updateList.files)
            {
                if (file.path.Equals(UPDATE_LIST_FILE, StringComparison.OrdinalIgnoreCase))
                    continue;
                
                if (Path.GetFileName(file.path).Equals("Update.exe", StringComparison.OrdinalIgnoreCase))
                {
                    if (!currentUpdateHash.Equals(file.hash, StringComparison.OrdinalIgnoreCase))
                    {
                        totalBytes += new System.IO.FileInfo(currentExePath).Length;
                    }
                    continue;
                }
                
                if (Path.GetFileName(file.path).Equals(LAUNCHER_EXE_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(currentLauncherHash) || 
                        !currentLauncherHash.Equals(file.hash, StringComparison.OrdinalIgnoreCase))
                    {
                        totalBytes += file.size;
                    }
                    continue;
                }

                if (!TryGetLocalPath(file.path, out string filePath))
                    continue;

                // When the target directory is missing, the same relative directory is created
                // under the parent of the executable's folder; the one under the executable's
                // folder is created later by UpdateFileAsync.
                string directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    string rootDir = Directory.GetParent(CurrentExecutableDirectory)?.FullName;
                    if (rootDir != null)
                    {
                        string parentFilePath = Path.Combine(rootDir, file.path);
                        string parentDir = Path.GetDirectoryName(parentFilePath);
                        if (!string.IsNullOrEmpty(parentDir) && !Directory.Exists(parentDir))
                        {
                            Directory.CreateDirectory(parentDir);
                        }
                    }
                }
                
                // A file absent locally always counts as needing an update.
                bool needsUpdate = await NeedsUpdateAsync(filePath, file.hash);

                if (needsUpdate)
                {
                    totalBytes += file.size;
                }
            }
            
            StatusText.Text = "Начало обновления...";
        }

        /// <summary>
        /// Walks the list in the same order and with the same skips as CheckForUpdates. Only
        /// entries judged stale are downloaded, through UpdateFileAsync, whose exceptions propagate
        /// to the retry loop in StartUpdateProcess.
        /// </summary>
        private async Task PerformUpdateAsync()
        {
            downloadedBytes = 0;
            
            foreach (var file in updateList.files)
            {
                if (file.path.Equals(UPDATE_LIST_FILE, StringComparison.OrdinalIgnoreCase))
                    continue;

                // When the running executable's hash differs from the listed one, copies the
                // running file over the listed path and adds its length to progress; copy errors
                // are ignored, and nothing is downloaded for this entry.
                if (Path.GetFileName(file.path).Equals("Update.exe", StringComparison.OrdinalIgnoreCase))
                {
                    string currentExePath = Process.GetCurrentProcess().MainModule.FileName;
                    string currentFileHash = await CalculateFileHashAsync(currentExePath);
                    
                    if (!currentFileHash.Equals(file.hash, StringComparison.OrdinalIgnoreCase)
                        && TryGetLocalPath(file.path, out string localFilePath))
                    {
                        
                        try
                        {
                            string dir = Path.GetDirectoryName(localFilePath);
                            if (!Directory.Exists(dir) && !string.IsNullOrEmpty(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            
                            File.Copy(currentExePath, localFilePath, true);
                            downloadedBytes += new System.IO.FileInfo(currentExePath).Length;
                            UpdateProgress();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    continue;
                }
                
                // Skips the launcher only when it exists and matches, checked at a path built
                // without TryGetLocalPath; otherwise it falls through to the general download
                // below.
                if (Path.GetFileName(file.path).Equals(LAUNCHER_EXE_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    string launcherPath = Path.Combine(CurrentExecutableDirectory, file.path);
                    if (File.Exists(launcherPath))
                    {
                        string launcherHash = await CalculateFileHashAsync(launcherPath);
                        if (launcherHash.Equals(file.hash, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                    }
                }

                if (!TryGetLocalPath(file.path, out string filePath))
                    continue;
                bool needsUpdate = await NeedsUpdateAsync(filePath, file.hash);

                if (needsUpdate)
                {
                    await UpdateFileAsync(file);
                }
            }

            // Forces the display to 100% regardless of the byte counts, for example when nothing
            // needed updating and UpdateProgress never ran.
            StatusText.Text = "Обновление завершено!";
            UpdateProgressBar.Value = 100;
            ProgressText.Text = "100%";

            await Task.Delay(1000);
        }

        /// <summary>
        /// Returns lowercase hex without dashes, 64 characters for SHA-256, and an empty string
        /// when the file is missing or cannot be read. Hashing runs on the thread pool, so the
        /// window stays responsive.
        /// </summary>
        private async Task<string> CalculateFileHashAsync(string filePath)
        {
            if (!File.Exists(filePath))
                return string.Empty;

            return await Task.Run(() =>
            {
                try
                {
                    using (var sha256 = SHA256.Create())
                    using (var stream = File.OpenRead(filePath))
                    {
                        byte[] hash = sha256.ComputeHash(stream);
                        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            });
        }

        private async Task<bool> NeedsUpdateAsync(string filePath, string expectedHash)
        {
            if (!File.Exists(filePath))
            {
                return true;
            }

            string localFileHash = await CalculateFileHashAsync(filePath);
            return !localFileHash.Equals(expectedHash, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rejects empty and rooted paths, joins the rest to the executable's folder and normalises
        /// the result with GetFullPath, so ".." segments resolve. Example: "../x.dll" lands outside
        /// the base, so the call returns false. Exceptions from malformed paths also yield false,
        /// with fullPath left null.
        /// </summary>
        private bool TryGetLocalPath(string relativePath, out string fullPath)
        {
            fullPath = null;
            if (string.IsNullOrEmpty(relativePath))
                return false;

            try
            {
                if (Path.IsPathRooted(relativePath))
                    return false;

                string baseDir = Path.GetFullPath(CurrentExecutableDirectory);
                // The trailing separator keeps a sibling folder that shares the prefix, such as
                // "C:\AppData" against base "C:\App", from passing the StartsWith check.
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir += Path.DirectorySeparatorChar;

                string candidate = Path.GetFullPath(Path.Combine(baseDir, relativePath));
                if (!candidate.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    return false;

                fullPath = candidate;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads UPDATE_URL plus the listed path to the local path, with up to three attempts.
        /// Each attempt streams the body to disk in 8 KB chunks, updating per-file and overall
        /// progress, then checks the hash; a mismatch deletes the file and throws, which triggers
        /// the next attempt. The final failure throws with the file name.
        /// </summary>
        private async Task UpdateFileAsync(FileInfo file)
        {
            string fileUrl = UPDATE_URL + file.path;
            if (!TryGetLocalPath(file.path, out string localFilePath))
                throw new Exception($"Недопустимый путь файла: {file.path}");
            const int MAX_RETRIES = 3;
            int retryCount = 0;
            bool downloadSuccess = false;
            // Snapshot of overall progress, used to roll back the bytes of a failed attempt.
            long downloadedBeforeFile = downloadedBytes;
            
            StatusText.Text = $"Обновление: {Path.GetFileName(file.path)}";
            
            string directory = Path.GetDirectoryName(localFilePath);
            if (!Directory.Exists(directory) && !string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            while (!downloadSuccess && retryCount < MAX_RETRIES)
            {
                try
                {
                    if (retryCount > 0)
                    {
                        StatusText.Text = $"Повторная попытка ({retryCount}/{MAX_RETRIES}): {Path.GetFileName(file.path)}";
                        await Task.Delay(1000);
                    }
                    
                    // Tries the delete three times, closing launcher processes and waiting 500 ms
                    // between tries, because a running process may hold the file.
                    if (File.Exists(localFilePath))
                    {
                        for (int attempt = 0; attempt < 3; attempt++)
                        {
                            try
                            {
                                File.Delete(localFilePath);
                                break;
                            }
                            catch
                            {
                                if (attempt < 2)
                                {
                                    CloseLauncherProcesses();
                                    await Task.Delay(500);
                                }
                                else
                                {
                                    // Example: "data/x.dll" becomes "x_new.dll" in the same
                                    // directory. The new path stays in effect for the later
                                    // attempts of this file.
                                    localFilePath = Path.Combine(directory, 
                                        Path.GetFileNameWithoutExtension(file.path) + 
                                        "_new" + 
                                        Path.GetExtension(file.path));
                                }
                            }
                        }
                    }

                    using (var response = await httpClient.GetAsync(fileUrl, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();
                        
                        long? contentLength = response.Content.Headers.ContentLength;
                        // Falls back to the listed size when the server sends no Content-Length;
                        // this value feeds only the per-file percentage.
                        long fileSize = contentLength ?? file.size;
                        
                        StatusText.Text = "Загрузка файлов...";
                        
                        using (var contentStream = await response.Content.ReadAsStreamAsync())
                        using (var fileStream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            byte[] buffer = new byte[8192];
                            long totalBytesRead = 0;
                            int bytesRead;

                            while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                await fileStream.WriteAsync(buffer, 0, bytesRead);

                                downloadedBytes += bytesRead;
                                totalBytesRead += bytesRead;

                                // Example: 4096 of 16384 bytes read gives 25.
                                double fileProgress = (double)totalBytesRead / fileSize * 100;
                                UpdateFileDetails(Path.GetFileName(file.path), fileProgress, totalBytesRead, fileSize);
                                UpdateProgress();
                            }
                        }
                    }
                    
                    // Runs after the using blocks have closed the file, so the hash covers
                    // everything written.
                    string downloadedHash = await CalculateFileHashAsync(localFilePath);
                    if (!downloadedHash.Equals(file.hash, StringComparison.OrdinalIgnoreCase))
                    {
                        File.Delete(localFilePath);
                        throw new Exception("Контрольная сумма загруженного файла не совпадает.");
                    }

                    // Moves a verified fallback file onto its original name; if the delete or move
                    // fails, the "_new" file is left in place and the attempt still counts as a
                    // success.
                    if (localFilePath.Contains("_new") && File.Exists(localFilePath))
                    {
                        string originalPath = Path.Combine(CurrentExecutableDirectory, file.path);
                        if (!localFilePath.Equals(originalPath, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                if (File.Exists(originalPath))
                                    File.Delete(originalPath);
                                File.Move(localFilePath, originalPath);
                            }
                            catch
                            {
                            }
                        }
                    }
                    
                    downloadSuccess = true;
                }
                catch (Exception ex)
                {
                    // Bytes of the failed attempt are not counted, so the next attempt starts from
                    // the same overall progress.
                    downloadedBytes = downloadedBeforeFile;
                    // Only attempts that throw reach this point, and each one adds one count
                    // toward the limit.
                    retryCount++;
                    
                    if (retryCount >= MAX_RETRIES)
                    {
                        throw new Exception($"Ошибка обновления {Path.GetFileName(file.path)} после {MAX_RETRIES} попыток: {ex.Message}");
                    }
                    
                    await Task.Delay(1000);
                }
            }
        }

        /// <summary>
        /// Divides by 1024 until the value is under 1024 or the unit is TB; for example, 1536 gives
        /// "1.5 KB" and 500 gives "500 B".
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            double len = bytes;
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len /= 1024;
            }
            return $"{len:0.##} {sizes[order]}";
        }

        private void UpdateProgress()
        {
            // A zero total shows 0% instead of dividing by zero; Dispatcher.Invoke runs the
            // control updates on the window's thread.
            double progress = totalBytes > 0 ? (double)downloadedBytes / totalBytes * 100 : 0;

            this.Dispatcher.Invoke(() =>
            {
                UpdateProgressBar.Value = progress;
                ProgressText.Text = $"{progress:0.0}%";
            });
        }

        private void UpdateFileDetails(string fileName, double fileProgress, long bytesRead, long totalSize)
        {
            this.Dispatcher.Invoke(() =>
            {
                DetailsText.Text = $"{fileName} - {fileProgress:0}% ({FormatFileSize(bytesRead)}/{FormatFileSize(totalSize)})";
            });
        }

        /// <summary>
        /// Looks for Launcher.exe next to this executable, then in its parent folder, and starts it
        /// through the shell in its own directory. When Process.Start returns null, it asks
        /// explorer.exe to open the path instead. A missing file shows a warning, and any exception
        /// is shown in a message box rather than thrown.
        /// </summary>
        private void LaunchGame()
        {
            try
            {
                StatusText.Text = "Запуск лаунчера...";
                
                string launcherPath = Path.Combine(CurrentExecutableDirectory, LAUNCHER_EXE_NAME);
                
                if (!File.Exists(launcherPath))
                {
                    string? parentDir = Directory.GetParent(CurrentExecutableDirectory)?.FullName;
                    if (parentDir != null)
                    {
                        launcherPath = Path.Combine(parentDir, LAUNCHER_EXE_NAME);
                    }
                }

                if (File.Exists(launcherPath))
                {
                    var process = Process.Start(new ProcessStartInfo
                    {
                        FileName = launcherPath,
                        UseShellExecute = true,
                        WorkingDirectory = Path.GetDirectoryName(launcherPath)
                    });
                    
                    if (process == null)
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "explorer.exe",
                            Arguments = $"\"{launcherPath}\"",
                            UseShellExecute = true
                        });
                    }
                }
                else
                {
                    MessageBox.Show(
                        $"Не удалось найти файл лаунчера: {LAUNCHER_EXE_NAME}. Проверьте расположение файла в папке {CurrentExecutableDirectory}",
                        "Ошибка запуска",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Ошибка при запуске лаунчера: {ex.Message}",
                    "Ошибка запуска",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
