/*
 * Main window that drives the download, self-update and install flow, using static paths shared
 * across its handlers. The constructor shows the paths and fills the mod and resource-pack lists
 * if extracted content exists. It also starts deleting the old executable, loads the saved game
 * path and reflects the autostart registry value. Update_Click downloads new content and swaps in
 * the new executable, then restarts. Install_Click closes running processes and copies the checked
 * files. pathMinecraft follows the path text box, and its contents are saved when the window
 * closes.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Basalty_WPF
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    // "C:\Users\Name\Downloads\Basalty"
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Compared exactly with the remote version.txt and also shown in the title, giving
        /// "v2.8.2".
        /// </summary>
        private readonly string version = "2";
        /// <summary>
        /// Ends with a backslash, which the plain concatenations below rely on.
        /// </summary>
        private static string pathLoad = 
            BasaltyVersion.GetValidLink($"C:\\Users\\{Environment.UserName}\\Downloads\\Basalty");
        /// <summary>
        /// The "folder" name matches what BasaltyVersion.Update extracts into when no earlier
        /// folder is left behind.
        /// </summary>
        private static string pathDirectory = $@"{pathLoad}folder\last-version-main\";
        /// <summary>
        /// Null until GetPathMinecraft finishes or the path text changes.
        /// </summary>
        private static string pathMinecraft;
        private readonly string oldName = "oldBasalty.exe";
        private readonly string runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Reads the saved path off the UI thread, falling back to the default roaming folder, then
        /// updates the text box on the UI thread after the await.
        /// </summary>
        private async void GetPathMinecraft()
        {
            await Task.Run(() =>
            {
                pathMinecraft = Check.ReadPathMinecraft(pathLoad, BasaltyVersion.GetValidLink($"C:\\Users\\{Environment.UserName}\\AppData\\Roaming\\.minecraft"));
            });
            UI_pathMinecraft.Text = pathMinecraft;
        }
        public MainWindow()
        {
            InitializeComponent();
            Check.Java();
            UI_MainWindow.Title += $" v2.8.{version}";
            UI_pathLoad.Text = pathLoad;
            UI_pathMinecraft.Text = $"C:\\Users\\{Environment.UserName}\\AppData\\Roaming\\.minecraft\\";
            // Receives pathMinecraft as it is at this point, before GetPathMinecraft has run.
            CheckStartDirectory(pathDirectory, pathMinecraft);
            Git.TryDelete(oldName);
            GetPathMinecraft();
            // The null-conditional handles a missing Run key, in which case the box is left
            // unchecked.
            checkUpdateWithWindows.IsChecked = Registry.CurrentUser.OpenSubKey(runKey)?.GetValue("Basalty") != null;
        }

        private void Fabric_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            try
            {
                if (BasaltyVersion.HaventVersion(pathMinecraft))
                {
                    MessageBox.Show("Пожалуйста, установите и запустите версию Minecraft 1.18.1", "Не найдена необходимая версия для Fabric", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    (sender as Button).IsEnabled = true;
                    return;
                }
                // Starting a .jar relies on the shell's file association, and failures land in the
                // catch below.
                Process.Start($@"{pathDirectory}\install\installer.jar");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Скорее всего, у вас неправильно указан путь.\n\n{ex}", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            (sender as Button).IsEnabled = true;
        }

        /// <summary>
        /// With no extracted folder, it disables both install buttons and asks for a download.
        /// Otherwise, the lists must be filled before the descriptions are applied, because
        /// descriptions only match items already present.
        /// </summary>
        public void CheckStartDirectory(string locPathDirectory, string locPathMinecraft)
        {
            if (!Directory.Exists(locPathDirectory))
            {
                UI_InstallButton.IsEnabled = false;
                UI_installFabric.IsEnabled = false;
                MessageBox.Show($"Пожалуйста, скачайте файлы в окне, которое откроется далее, используя кнопку \"{UI_UpdateButton.Content}\"");
                return;
            }
            if (BasaltyVersion.HaventFabric(locPathMinecraft) || BasaltyVersion.HaventVersion(locPathMinecraft))
            {
                UI_InstallButton.IsEnabled = false;
            }
            if (Git.NotCurrentVersion(version))
            {
                MessageBox.Show($"Вышла новая версия! Нажмите на кнопку \"{UI_UpdateButton.Content}\", для установки");
            }
            BasaltyVersion.AddModsInList(modsListBox, locPathDirectory);
            BasaltyVersion.AddTooltipAndIsEnable(locPathDirectory + "\\mods description.txt", modsListBox);
            BasaltyVersion.AddResourcesInList(resourcepacksListBox, locPathDirectory);
            BasaltyVersion.AddTooltipAndIsEnable(locPathDirectory + "\\resoursepacks description.txt", resourcepacksListBox);
        }
        /// <summary>
        /// Downloads when the remote version differs or no extracted folder exists, then replaces
        /// the running executable and restarts it.
        /// </summary>
        private async void Update_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            try
            {
                if (!Directory.Exists(pathLoad))
                {
                    if (MessageBox.Show("Указанной папки загрузки не существует. Вы хотите её создать?", "Заданный каталог не найден", MessageBoxButton.YesNo,MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        Directory.CreateDirectory(pathLoad);
                    }
                    else
                    {
                        (sender as Button).IsEnabled = true;
                        return;
                    }
                }
                if (Git.NotCurrentVersion(version) || !Directory.Exists(pathDirectory))
                {
                    textAboveCheckVersion.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    textAboveCheckVersion.Text = "Загрузка...";
                    UI_InstallButton.IsEnabled = false;
                    await Task.Run(() =>
                    {
                        BasaltyVersion.Update(pathLoad);
                        // File.Copy does not overwrite, so the current executable is renamed to
                        // oldName first to free its name. The next launch deletes it through
                        // Git.TryDelete.
                        File.Move("Basalty.exe", oldName);
                        File.Copy(pathDirectory + "Basalty.exe", "Basalty.exe");
                    });
                    UI_MainWindow.Topmost = true;
                    textAboveCheckVersion.Text = "Ожидание согласия на перезагрузку";
                    UI_MainWindow.Activate();
                    System.Windows.Forms.MessageBox.Show("Перезапустите программу");
                    Process.Start(pathDirectory + "Basalty.exe");
                    Close();
                }
                textAboveCheckVersion.Foreground = new SolidColorBrush(Color.FromRgb(50, 195, 105));
                textAboveCheckVersion.Text = "Установлена актуальная версия!";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Скорее всего, у вас неправильно указан путь.\n\n{ex}", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            (sender as Button).IsEnabled = true;
            // Re-enabled whether or not the update succeeded.
            UI_InstallButton.IsEnabled = true;
        }
        /// <summary>
        /// Choosing Cancel skips installation entirely.
        /// </summary>
        private async void Install_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            
            if (MessageBox.Show("Закрыть Minecraft перед установкой?", "Внимание!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                try
                {
                    foreach (var process in Process.GetProcessesByName("javaw"))
                    {
                        process.Kill();
                    }
                    foreach (var process in Process.GetProcessesByName("MinecraftLauncher"))
                    {
                        process.Kill();
                    }
                }
                catch(Exception ex)
                {
                    MessageBox.Show("Возникла ошибка при автоматическом закрытии Minecraft \n\n" + ex.Message);
                }
                // Blocks the UI thread for two seconds so the killed processes can release their
                // files before copying starts.
                Thread.Sleep(2000);
                try
                {
                    // The checkboxes are read here on the UI thread, and only the plain name lists
                    // are passed to the background task.
                    List<string> notAddMods = new List<string>();
                    foreach (var item in modsListBox.Items)
                    {
                        if ((item as CheckBox).IsChecked == false)
                        {
                            notAddMods.Add((item as CheckBox).Content.ToString());
                        }
                    }
                    List<string> notAddRes = new List<string>();
                    foreach (var item in resourcepacksListBox.Items)
                    {
                        if ((item as CheckBox).IsChecked == false)
                        {
                            notAddRes.Add((item as CheckBox).Content.ToString());
                        }
                    }
                    // Order matters: stale files are deleted before copying, because the add
                    // methods never overwrite.
                    await Task.Run(() => 
                    {
                        BasaltyVersion.DeleteOldMods(pathDirectory, pathMinecraft);
                        BasaltyVersion.AddMods(pathDirectory, pathMinecraft, notAddMods);
                        BasaltyVersion.DeleteOldResource(pathDirectory, pathMinecraft);
                        BasaltyVersion.AddResource(pathDirectory, pathMinecraft, notAddRes);
                    });
                    textAboveCheckVersion.Foreground = new SolidColorBrush(Color.FromRgb(50, 195, 105));
                    textAboveCheckVersion.Text = "Установка завершена!";
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"У вас неправильно указан путь или открыт Minecraft.\n\n{ex}", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            (sender as Button).IsEnabled = true;
        }

        private void UI_pathMinecraft_TextChanged(object sender, TextChangedEventArgs e)
        {
            pathMinecraft = UI_pathMinecraft.Text;
        }

        /// <summary>
        /// Saved through WritePathMinecraft, which adds the trailing backslash. GetPathMinecraft
        /// reads it back on the next start.
        /// </summary>
        private void UI_MainWindow_Closed(object sender, EventArgs e)
        {
            Check.WritePathMinecraft(pathLoad, UI_pathMinecraft.Text);
        }

        /// <summary>
        /// Adds or removes the per-user autostart value that holds this executable's path. Passing
        /// false to DeleteValue avoids an exception when the value is absent.
        /// </summary>
        private void checkUpdateWithWindows_Click(object sender, RoutedEventArgs e)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(runKey))
            {
                if (checkUpdateWithWindows.IsChecked == true)
                {
                    key.SetValue("Basalty", Process.GetCurrentProcess().MainModule.FileName);
                }
                else
                {
                    key.DeleteValue("Basalty", false);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                UI_pathMinecraft.Text = BasaltyVersion.GetValidLink(folderBrowserDialog.SelectedPath);
            }
        }
    }
}
