/*
 * Downloads a content archive, unpacks it into a download folder and copies its mods and resource
 * packs into a game folder, while reporting each failure in a message box. Update clears the
 * previous archive and folder, picks free names, downloads and extracts, then deletes the archive.
 * DeleteOldMods, AddMods, DeleteOldResource and AddResource then run in that order, because the
 * copy steps never overwrite. Deletion must come first so that new files can take the old names.
 * The list helpers fill a ListBox with one checked CheckBox per file name. The file names on those
 * boxes are the keys that later pick out descriptions and exclusions.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace Basalty_WPF
{
    public class BasaltyVersion
    {
        /// <summary>
        /// Скачать версию
        /// </summary>
        /// <param name="pathLoad">Папка "Загрузки"</param>
        public static void Update(string pathLoad)
        {
            // Clears the previous download first, so the free-name lookups below normally return
            // "lastBasalty.zip" and "folder" again. If a delete fails, they fall back to names
            // such as "lastBasalty(1).zip" and "folder(1)".
            DeleteUploaded(pathLoad + "lastBasalty.zip", pathLoad + "folder");
            string unusedFileNameZip = GetUnusedFileName("lastBasalty.zip",pathLoad);
            string pathToZip = pathLoad + unusedFileNameZip;
            string pathToDirectory = GetUnusedDirectoryName(pathLoad + "folder");
            // This check comes after the name lookups, and both of those only probe for files
            // under pathLoad.
            if (!Directory.Exists(pathLoad))
            {
                MessageBox.Show("Указан неверный путь!");
                return;
            }
            // Download shows its error and rethrows, so a failed download never reaches extraction
            // and the exception goes up to the caller.
            Download(pathLoad, unusedFileNameZip);
            ZipExtract(pathToZip, pathToDirectory);
            // The archive is removed only after extraction has been attempted. If extraction
            // failed, the folder may be missing while the zip is still deleted.
            if (File.Exists(pathToZip))
            {
                File.Delete(pathToZip);
            }
        }

        /// <summary>
        /// Trims the input and makes sure it ends in a backslash, so callers can append names
        /// directly. The input must be non-blank, because Last needs at least one character.
        /// </summary>
        public static string GetValidLink(string pathLoad)
        {
            pathLoad = pathLoad.Trim();
            return pathLoad.Last() != '\\' ? pathLoad + "\\" : pathLoad;
        }

        /// <summary>
        /// Deletes the archive and the folder with its contents. Any failure, such as a file held
        /// open by Explorer, becomes a message instead of an exception.
        /// </summary>
        public static void DeleteUploaded(string pathZip, string pathDirectory)
        {
            try
            {
                if (File.Exists(pathZip))
                {
                    File.Delete(pathZip);
                }
                if (Directory.Exists(pathDirectory))
                {
                    Directory.Delete(pathDirectory, true);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show($"Ошибка, необходимо выйти из папки загрузки в проводнике.\n\n{e}");
            }
        }

        /// <summary>
        /// ExtractToDirectory fails when target files already exist, which is why callers pass a
        /// freshly chosen unused folder name. Errors are shown and not rethrown.
        /// </summary>
        public static void ZipExtract(string pathZip, string pathDirectory)
        {
            try
            {
                ZipFile.ExtractToDirectory(pathZip, pathDirectory);
            }
            catch (Exception e)
            {
                MessageBox.Show($"Ошибка при распаковке версии.\n\n{e}");
            }
        }

        /// <summary>
        /// The fixed repository archive is saved to pathLoad + fileName, so pathLoad must already
        /// end with a separator.
        /// </summary>
        public static void Download(string pathLoad, string fileName)
        {
            string url =
                "https://github.com/Drabeno/last-version/archive/refs/heads/main.zip";
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.DownloadFile(new Uri(url), pathLoad + fileName);
                }
                catch (Exception e)
                {
                    MessageBox.Show($"Ошибка при скачивании версии.\n\n{e}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the name unchanged when no file of that name exists in path, and otherwise a
        /// numbered variant.
        /// </summary>
        public static string GetUnusedFileName(string preliminaryFileName, string path)
        {
            return File.Exists(path + preliminaryFileName) ?
                AddSuffixToFileName(preliminaryFileName, path) : preliminaryFileName;
        }

        /// <summary>
        /// Counts up from 1 until no file matches. For example, if "git.zip" and "git(1).zip"
        /// exist, the result is "git(2).zip". The name must contain a dot, or LastIndexOf gives -1
        /// and Remove throws.
        /// </summary>
        private static string AddSuffixToFileName(string preliminaryFileName, string path)
        {
            int number = 0;
            string name = preliminaryFileName.Remove(preliminaryFileName.LastIndexOf('.'));
            string extension = preliminaryFileName.Substring(preliminaryFileName.LastIndexOf('.'));
            do
            {
                number++;
            } while (File.Exists($"{path + name}({number}){extension}"));
            return $"{name}({number}){extension}";
        }

        public static string GetUnusedDirectoryName(string path)
        {
            return Directory.Exists(path) ?
                AddSuffixToDirectoryName(path) : path;
        }

        /// <summary>
        /// Works like the file version but appends the number to the full path. If "...\folder" and
        /// "...\folder(1)" exist, it returns "...\folder(2)".
        /// </summary>
        private static string AddSuffixToDirectoryName(string path)
        {
            int number = 0;
            do
            {
                number++;
            } while (Directory.Exists($"{path}({number})"));
            return $"{path}({number})";
        }

        /// <summary>
        /// Each line of mods.txt in the download folder names a file to remove from the game's mods
        /// folder. A missing mods.txt throws, because it is read outside the try. A failure on a
        /// single line is shown, and the loop goes on.
        /// </summary>
        public static void DeleteOldMods(string pathLoad, string pathMinecraft)
        {
            string[] lines = File.ReadAllLines($@"{pathLoad}\mods.txt");
            foreach (string line in lines)
            {
                try
                {
                    if (File.Exists($@"{pathMinecraft}\mods\{line}"))
                    {
                        File.Delete($@"{pathMinecraft}\mods\{line}");
                    }
                }
                catch(Exception ex)
                {
                    MessageBox.Show("Неожиданная ошибка при установке" + ex);
                }
            }
        }

        /// <summary>
        /// Copies every file from the download's mods folder into the game's mods folder unless its
        /// name is in notAddMods. File.Copy does not overwrite, and its errors are swallowed, so a
        /// same-named file already there is silently kept.
        /// </summary>
        public static void AddMods(string pathLoad, string pathMinecraft, List<string> notAddMods)
        {
            List<string> mods = new List<string>();
            if (!Directory.Exists(pathMinecraft + @"\mods\"))
            {
                Directory.CreateDirectory(pathMinecraft + @"\mods\");
            }
            Directory.GetFiles(pathLoad + @"\mods\").ToList().ForEach(f => {
                mods.Add(Path.GetFileName(f));
            });
            foreach (string name in mods)
            {
                try
                {
                    if (!notAddMods.Contains(name))
                    {
                        File.Copy($@"{pathLoad}\mods\{name}", $@"{pathMinecraft}\mods\{name}");
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Same as DeleteOldMods, but for the names listed in resoursepacks.txt and the
        /// resourcepacks folder.
        /// </summary>
        public static void DeleteOldResource(string pathLoad, string pathMinecraft)
        {
            string[] lines = File.ReadAllLines($@"{pathLoad}\resoursepacks.txt");
            foreach (string line in lines)
            {
                try
                {
                    if (File.Exists($@"{pathMinecraft}\resourcepacks\{line}"))
                    {
                        File.Delete($@"{pathMinecraft}\resourcepacks\{line}");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Неожиданная ошибка при установке" + ex);
                }
            }
        }
        /// <summary>
        /// Same as AddMods, but for resource packs and the notAddRes exclusion list.
        /// </summary>
        public static void AddResource(string pathLoad, string pathMinecraft, List<string> notAddRes)
        {
            List<string> resourcepacks = new List<string>();
            if (!Directory.Exists(pathMinecraft + @"\resourcepacks\"))
            {
                Directory.CreateDirectory(pathMinecraft + @"\resourcepacks\");
            }
            Directory.GetFiles(pathLoad + @"\resourcepacks\").ToList().ForEach(f =>
            {
                resourcepacks.Add(Path.GetFileName(f));
            });
            foreach (string name in resourcepacks)
            {
                try
                {
                    if (!notAddRes.Contains(name))
                    {
                        File.Copy($@"{pathLoad}\resourcepacks\{name}", $@"{pathMinecraft}\resourcepacks\{name}");
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Parses the mods in the folder and adds them to the list
        /// </summary>
        /// <param name="listBox"></param>
        /// <param name="directory">downloads folder</param>
        public static void AddModsInList(ListBox listBox, string directory)
        {
            // The directory must end with a backslash, since "mods\\" is appended directly. Each
            // file name becomes the Content of a checked CheckBox, and later code reads that text
            // back as the file's name.
            List<string> mods = new List<string>();
            Directory.GetFiles($"{directory}mods\\").ToList().ForEach(f =>
            {
                mods.Add(Path.GetFileName(f));
            });
            foreach (string mod in mods)
            {
                listBox.Items.Add(new CheckBox() { Content = mod, IsChecked = true});
            }
        }
        /// <summary>
        /// Parses the resoursepacks in the folder and adds them to the list
        /// </summary>
        /// <param name="listBox"></param>
        /// <param name="directory">downloads folder</param>
        public static void AddResourcesInList(ListBox listBox, string directory)
        {
            List<string> resources = new List<string>();
            Directory.GetFiles($"{directory}resourcepacks\\").ToList().ForEach(f =>
            {
                resources.Add(Path.GetFileName(f));
            });
            foreach (string res in resources)
            {
                listBox.Items.Add(new CheckBox() { Content = res, IsChecked = true});
            }
        }

        /// <summary>
        /// Each line of the file is parsed as name%flag%description and applied to the CheckBox
        /// whose Content equals the name. If the file is missing, the list is left as it is. A
        /// disabled box keeps its checked state, so the user cannot exclude that file.
        /// </summary>
        public static void AddTooltipAndIsEnable(string path, ListBox listBox)
        {
            if (!File.Exists(path))
            {
                return;
            }
            string[] lines = File.ReadAllLines(path);
            List<FileDescription> list = new List<FileDescription>();
            foreach (string line in lines)
            {
                list.Add(new FileDescription(line));
            }
            foreach (FileDescription fileFromList in list)
            {
                foreach (var item in listBox.Items)
                {
                    // Lines that failed to parse leave name null and are skipped. Every item is
                    // cast to CheckBox, which the list builders above guarantee.
                    if (fileFromList.name != null && fileFromList.name.Equals((item as CheckBox).Content))
                    {
                        (item as CheckBox).IsEnabled = fileFromList.enable;
                        (item as CheckBox).ToolTip = fileFromList.description;
                    }
                }
            }
        }

        /// <summary>
        /// Проверяет, имеет ли пользователь нужную версию Minecraft
        /// </summary>
        /// <param name="pathMinecraft">path to dir Minecraft</param>
        /// <returns></returns>
        public static bool HaventVersion(string pathMinecraft)
        {
            // True when no subfolder of versions ends in "\1.18.1". GetDirectories throws if the
            // versions folder does not exist.
            return !Directory.GetDirectories($@"{pathMinecraft}\versions\").ToList().Any(f => f.EndsWith("\\1.18.1"));
        }

        /// <summary>
        /// Проверяет, имеет ли пользователь загрузчик Fabric
        /// </summary>
        /// <param name="pathMinecraft">path to dir Minecraft</param>
        /// <returns></returns>
        public static bool HaventFabric(string pathMinecraft)
        {
            // True when the versions folder is missing or no subfolder path matches the
            // case-sensitive pattern. For example, "...\versions\fabric-loader-0.14-1.19.2" counts
            // as a match.
            return !Directory.Exists($@"{pathMinecraft}\versions\") || !Directory.GetDirectories($@"{pathMinecraft}\versions\").ToList().Any(f => Regex.IsMatch(f, @".*fabric.*1\.19"));
        }
    }
}
