/*
 * Works out the log folder and the daily log file name, then creates both and keeps the folder
 * bounded. The constructor sets the folder, process name, UTC date stamp and file name, and
 * CreateAppLogFile and the rotation methods rebuild paths from them. Creating a new file triggers
 * removal of files older than 30 days. An existing file of 1048576 bytes or more is shifted into a
 * numbered chain by RotateLogFiles and ReNameFiles and replaced by an empty one. Errors from the
 * file-system steps are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PrivoDor.Logging
{
    internal class PrivoDorLogConfig
    {
        public const string LogFolderName = "BrimeTec";
        public const int LogDateRotation = 30;
        /// <summary>
        /// Size limit in bytes (1 MiB), compared with FileInfo.Length in ValidateFileSize.
        /// </summary>
        public const int LogFileSizeRotation = 1048576;
        /// <summary>
        /// Highest numbered suffix kept; with rotation the chain settles at the base file plus _1
        /// to _9.
        /// </summary>
        public const int LogFileRotation = 10;

        public string LogFileName;

        private string ProcessName;

        private bool IsSdkProcess;

        public string AppLocalLogFolderPath { get; private set; }

        /// <summary>
        /// Set once per instance as the UTC date in yyyyMMdd form, so an instance keeps one file
        /// name however long it runs.
        /// </summary>
        public string Timestamp = DateTime.UtcNow.ToString("yyyyMMdd");

        public PrivoDorLogConfig(bool IsSdkProcess = false)
        {
            try
            {
                this.IsSdkProcess = IsSdkProcess;
                // Packaged apps log under the package's local app-data folder, others under the
                // current working directory; if anything here throws, the path stays null or empty
                // and construction goes on.
                AppLocalLogFolderPath = DesktopBridgeHelper.IsRunningAsStoreApp()
                    ? System.IO.Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, LogFolderName)
                    : System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), LogFolderName);
                if (string.IsNullOrEmpty(AppLocalLogFolderPath))
                {
                    throw new ArgumentException("AppData Local Folder path cannot be null or empty", nameof(this.AppLocalLogFolderPath));
                }
            }
            catch (Exception)
            {
                // Ignoring for non store app
            }

            ProcessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // For process App and date stamp T this gives <folder>\Log -App.exe -T.log; rotation
            // rebuilds the same name with _n before .log.
            LogFileName = $@"{AppLocalLogFolderPath}\Log -{ProcessName}.exe -{Timestamp}.log";
            
            if(IsSdkProcess)
            {
                // The SDK process log uses the IxbeTra name in place of the process name.
                LogFileName = AppLocalLogFolderPath + @"\Log -IxbeTra -" + Timestamp + ".log";
            }

            // Folder creation must come first, or File.Create in CreateAppLogFile fails for a
            // missing directory.
            InitializeConfig(AppLocalLogFolderPath);

            CreateAppLogFile();
        }

        private void InitializeConfig(string AppPath)
        {
            try
            {
                if (!Directory.Exists(AppLocalLogFolderPath))
                {
                    Directory.CreateDirectory(AppLocalLogFolderPath);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// This method will create the log file, If date exceeds more than 30 days, earlier date files will be removed, on reaching the filesize 1 MB, it will be splitted and new file will be created
        /// </summary>
        public string CreateAppLogFile()
        {
            try
            {
                // Old-file cleanup runs only on this branch, when the current file name is first
                // created.
                if (!File.Exists(LogFileName))
                {
                    // Disposed at once, so no handle stays open on the file for later appends.
                    FileStream fs = File.Create(LogFileName);
                    if (fs != null)
                    {
                        fs.Dispose();
                    }

                    DeleteOldLogFiles(LogDateRotation);
                }
                else
                {
                    // Size is checked only when this method runs, not on each write, so a file can
                    // grow past the limit until the next call.
                    if (ValidateFileSize(LogFileName, LogFileSizeRotation))
                    {
                        // Turns the path into a wildcard: <folder>\Log -App.exe -T.log becomes Log
                        // -App.exe -T*, with the last four characters, .log, cut off.
                        int index = LogFileName.LastIndexOf("\\") + 1;
                        string file = LogFileName.Substring(index, LogFileName.Length - index);
                        file = file.Substring(0, file.Length - 4) + "*";

                        // Counts the base file and its numbered copies; AllDirectories also counts
                        // matches in subfolders.
                        int logFileCount = Directory.GetFiles(AppLocalLogFolderPath, file, SearchOption.AllDirectories).Length;
                        RotateLogFiles(logFileCount, file);

                        // Recreates the base name that the shift has just moved to _1; if the
                        // shift was skipped, File.Create overwrites the existing file.
                        FileStream fs = File.Create(LogFileName);
                        if (fs != null)
                        {
                            fs.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            { }
            return LogFileName;
        }

        /// <summary>
        /// This method will delete the old log file earlier based on the creation date.
        /// </summary>
        public void DeleteOldLogFiles(int OlderLogFiledays)
        {
            try
            {
                // Every file directly in the folder is judged by creation time alone, whatever its
                // name.
                string[] files = Directory.GetFiles(AppLocalLogFolderPath);
                if (files.Length > 0)
                {
                    foreach (var file in files)
                    {
                        FileInfo fileInfo = new FileInfo(file);

                        if (fileInfo.CreationTime < DateTime.UtcNow.AddDays(-OlderLogFiledays))
                            fileInfo.Delete();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The limit is in bytes; the result is true at or above it, and false below it or when the
        /// file cannot be read, for example when it is missing.
        /// </summary>
        public bool ValidateFileSize(string filePath, Int64 fileSizeinMB)
        {
            try
            {
                FileInfo fileinfo = new FileInfo(filePath);
                if (fileinfo.Length >= fileSizeinMB)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This method will rotate the log files, This method will rename the log files with incremental numbers, when the count reaches 10, this method will delete the oldest log file.
        /// </summary>
        public void RotateLogFiles(int logFileCount, string searchFile)
        {
            try
            {
                // Counts up to ten shift every file up one suffix; at exactly ten, base and _1 to
                // _9 become _1 to _10, and _10 is then deleted. Above ten, nothing is renamed.
                if (logFileCount <= LogFileRotation)
                {
                    ReNameFiles(searchFile);
                }
                if (logFileCount == LogFileRotation)
                {
                    string filenPattern = string.Format("{0}.log", searchFile);
                    string[] fileEntries = Directory.GetFiles(AppLocalLogFolderPath, filenPattern,
                                                     SearchOption.TopDirectoryOnly);

                    if (IsSdkProcess)
                    {
                        File.Delete(AppLocalLogFolderPath + @"\Log -IxbeTra -" + Timestamp + $"_{LogFileRotation}.log");
                    }
                    else
                    {
                        File.Delete($@"{AppLocalLogFolderPath}\Log -{ProcessName}.exe -{Timestamp}_{LogFileRotation}.log");
                    }
                }
            }
            catch (Exception) { }
        }

        public void ReNameFiles(string searchFile)
        {
            try
            {
                // A pattern such as Log -App.exe -T*.log matches the base file and every numbered
                // copy.
                string filenPattern = string.Format("{0}.log", searchFile);
                string[] fileEntries = Directory.GetFiles(AppLocalLogFolderPath, filenPattern,
                                                     SearchOption.TopDirectoryOnly);
                if (fileEntries.Length > 0)
                {
                    Array.Sort(fileEntries, 0, fileEntries.Length);
                    // More than ten matches leave every file where it is.
                    if (fileEntries.Length <= LogFileRotation)
                    {
                        fileEntries = Directory.GetFiles(AppLocalLogFolderPath, filenPattern,
                                                    SearchOption.TopDirectoryOnly);

                        // Walking from the highest index down frees each target before it is used:
                        // with base, _1 and _2 it moves _2 to _3, _1 to _2, then base to _1. Index
                        // i stands for suffix i, so the chain must have no gaps, and a failing
                        // move ends the loop through the catch.
                        for (int i = fileEntries.Length - 1; i >= 0; i--)
                        {
                            if (IsSdkProcess)
                            {
                                if (i > 0)
                                {
                                    File.Move($@"{AppLocalLogFolderPath}\Log -IxbeTra -{Timestamp}_{i}.log",
                                        $@"{AppLocalLogFolderPath}\Log -IxbeTra -{Timestamp}_{i + 1}.log");
                                }
                                else
                                {
                                    File.Move(AppLocalLogFolderPath + @"\Log -IxbeTra -" + Timestamp + ".log",
                                        $@"{AppLocalLogFolderPath}\Log -IxbeTra -{Timestamp}_{i + 1}.log");
                                }
                            }
                            else
                            {
                                if (i > 0)
                                {
                                    File.Move($@"{AppLocalLogFolderPath}\Log -{ProcessName}.exe -{Timestamp}_{i}.log",
                                                    $@"{AppLocalLogFolderPath}\Log -{ProcessName}.exe -{Timestamp}_{i + 1}.log");
                                }
                                else
                                {
                                    File.Move($@"{AppLocalLogFolderPath}\Log -{ProcessName}.exe -{Timestamp}.log",
                                        $@"{AppLocalLogFolderPath}\Log -{ProcessName}.exe -{Timestamp}_{i + 1}.log");
                                }
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception) { }
        }
    }
}
