/*
 * Parses one description line of the form name%flag%description, where a flag of "-" means the
 * entry stays enabled, and wraps long descriptions with line breaks.
 */
using System;
using System.Windows;

namespace Basalty_WPF
{
    public class FileDescription
    {
        public string name;
        public bool enable;
        public string description;
        public FileDescription(string str)
        {
            string[] words = str.Split('%');
            // With any other field count, the fields keep their defaults (name null), and
            // AddTooltipAndIsEnable skips such entries.
            if (words.Length != 3)
            {
                MessageBox.Show("Ошибка при создании описания файлов. \n\n " + str);
                return;
            }
            // The step is 121 to account for each inserted newline. A 250-character text gets
            // breaks at 120 and 241, giving 120-character lines.
            for (int i = 120; i < words[2].Length; i += 121)
            {
                words[2] = words[2].Insert(i, "\n");
            }
            name = words[0];
            enable = words[1].Equals("-");
            description = words[2];
        }
    }
}
