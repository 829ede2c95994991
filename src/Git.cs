/*
 * Checks a remote version file and retries file deletion in the background. NotCurrentVersion
 * downloads a repository archive into the user's Downloads folder under unused names and extracts
 * it with BasaltyVersion helpers. It compares the version.txt inside with the given string and
 * then deletes both the archive and the folder. The download helpers here show errors and do not
 * rethrow.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Basalty_WPF
{
    public class Git
    {
        /// <summary>
        /// Fire-and-forget: callers cannot await it. After a first attempt, it keeps retrying every
        /// 500 ms for as long as the file exists. This covers a file that stays locked for a while,
        /// such as the renamed executable of a process that is still exiting.
        /// </summary>
        public static async void TryDelete(string path)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch { }
                while (File.Exists(path))
                {
                    Thread.Sleep(500);
                    try
                    {
                        File.Delete(path);
                    }
                    catch { }
                }
            });
        }

        /// <summary>
        /// Проверяет, совпадет ли версия с указанной в файле на Git-репозитории
        /// </summary>
        /// <param name="version">Current version</param>
        /// <returns></returns>
        public static bool NotCurrentVersion(string version)
        {
            string userLoad = BasaltyVersion.GetValidLink($"C:\\Users\\{Environment.UserName}\\Downloads");
            string unusedFileNameZip = BasaltyVersion.GetUnusedFileName("git.zip", userLoad);
            string pathToZip = userLoad + unusedFileNameZip;
            string pathToDirectory = BasaltyVersion.GetValidLink(BasaltyVersion.GetUnusedDirectoryName(userLoad + "folder"));
            DownloadNumberVersion(userLoad, unusedFileNameZip);
            BasaltyVersion.ZipExtract(pathToZip, pathToDirectory);
            // True only when the file exists and differs exactly, whitespace included. For
            // example, a current "2" against a remote "3" gives true. A failed download or
            // extraction leaves no file, so the result is false and no update is reported.
            bool result = File.Exists($@"{pathToDirectory}check-version-main\version.txt") &&
                !version.Equals(File.ReadAllText($@"{pathToDirectory}check-version-main\version.txt"));
            BasaltyVersion.DeleteUploaded(pathToZip, pathToDirectory);
            return result;
        }
        /// <summary>
        /// Errors are only shown, so NotCurrentVersion continues and simply finds no version file.
        /// </summary>
        private static void DownloadNumberVersion(string pathLoad, string fileName)
        {
            string url =
                "https://github.com/quaveto/check-version/archive/refs/heads/main.zip";
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.DownloadFile(new Uri(url), pathLoad + fileName);
                }
                catch (Exception e)
                {
                    MessageBox.Show($"Ошибка при проверке версии установщика.\n\n{e}");
                }
            }
        }

        public static void DownloadVersion(string pathLoad, string fileName)
        {
            string url =
                "https://github.com/quaveto/last-version/archive/refs/heads/main.zip";
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.DownloadFile(new Uri(url), pathLoad + fileName);
                }
                catch (Exception e)
                {
                    MessageBox.Show($"Ошибка при скачивании версии установщика.\n\n{e}");
                }
            }
        }
    }
}
