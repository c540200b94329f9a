// Stand-in for the StandaloneFileBrowser plugin (SFB): a console file dialog. It prints its title and filter on stdout
// and reads one line as the answer: a path, several paths separated by ';', or an empty line (or end of input) to cancel.
using System;
using System.Linq;

namespace SFB
{
    public class StandaloneFileBrowser
    {
        private static string[] Ask(string kind, string title, string extension, string detail)
        {
            Console.Out.WriteLine($"[{kind}] {title} (filter: {(string.IsNullOrEmpty(extension) ? "*" : "*." + extension)}){detail}");
            Console.Out.Flush();
            string line = Console.In.ReadLine();
            return string.IsNullOrWhiteSpace(line)
                ? new string[0]
                : line.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        }

        /// <summary>The chosen paths; an empty array when cancelled. Without multiselect, only the first path is kept.</summary>
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            string[] paths = Ask("OpenFilePanel", title, extension, multiselect ? " [several paths separated by ';']" : "");
            return multiselect ? paths : paths.Take(1).ToArray();
        }

        /// <summary>The chosen path; "" when cancelled.</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) =>
            Ask("SaveFilePanel", title, extension, $" [default name: {defaultName}]").FirstOrDefault() ?? "";
    }
}
