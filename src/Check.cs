using System.Windows;
using System.IO;

namespace Basalty_WPF
{
    /// <summary>
    /// Startup checks, plus small text files in the download folder that keep the installer version
    /// and the game path between runs.
    /// </summary>
    public class Check
    {
        /// <summary>
        /// Проверяет, установлена ди java на устройстве
        /// </summary>
        public static void Java()
        {
            // Only this one fixed folder is checked. Failing the check produces a warning, and
            // startup continues.
            if (!Directory.Exists("C:\\Program Files\\Java"))
            {
                MessageBox.Show("Установите Java 18, если у вас её нет", "Установщик не нашел Java!");
            }
        }
        /// <summary>
        /// Записывает версию установщика
        /// </summary>
        /// <param name="pathLoad">Папка "Загрузки"</param>
        /// <param name="version">Текущая версия</param>
        public static void WriteVersion(string pathLoad, string version)
        {
            // Nothing is written when the folder is absent, and the folder is not created.
            if (Directory.Exists(pathLoad))
            {
                File.WriteAllText(BasaltyVersion.GetValidLink(pathLoad) + "Version.txt", version);
            }
        }
        /// <summary>
        /// Считывает версию установщика
        /// </summary>
        /// <param name="pathLoad">Папка "Загрузки"</param>
        /// <param name="version">Текущая версия</param>
        /// <returns></returns>
        public static string ReadVersion(string pathLoad, string version)
        {
            // pathLoad must already end with a backslash here, because this method does not
            // normalize it. The given version is returned when the file is missing.
            if (Directory.Exists(pathLoad) && File.Exists(pathLoad + "Version.txt"))
            {
                version = File.ReadAllText(pathLoad + "Version.txt");
            }
            return version;
        }


        /// <summary>
        /// Записывает путь до Minecraft
        /// </summary>
        /// <param name="pathLoad">Папка "Загрузки"</param>
        /// <param name="pathMinecraft">Текущий путь</param>
        public static void WritePathMinecraft(string pathLoad, string pathMinecraft)
        {
            if (Directory.Exists(pathLoad))
            {
                // Both paths are stored with a trailing backslash, so a value read back can have
                // names appended to it directly.
                File.WriteAllText(BasaltyVersion.GetValidLink(pathLoad) + "pathMinecraft.txt", BasaltyVersion.GetValidLink(pathMinecraft));
            }
        }
        /// <summary>
        /// Считывает путь до Minecraft
        /// </summary>
        /// <param name="pathLoad">Папка "Загрузки"</param>
        /// <param name="pathMinecraft">Текущий путь</param>
        /// <returns></returns>
        public static string ReadPathMinecraft(string pathLoad, string pathMinecraft)
        {
            // Returns the given default when the folder or the file is missing. File contents are
            // used exactly as read.
            if (Directory.Exists(pathLoad) && File.Exists(pathLoad + "pathMinecraft.txt"))
            {
                pathMinecraft = File.ReadAllText(pathLoad + "pathMinecraft.txt");
            }
            return pathMinecraft;
        }
    }
}
