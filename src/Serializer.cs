/*
 * Saves the account, word filter, balloon choice and sort order from Program's static fields as
 * four lines of settings.txt under Program.PATH, and reads them back by position in the same
 * order.
 */
using System;
using System.Collections;
using System.IO;

namespace StreamNotifier
{
    static class Serializer
    {
        private const string FILE = "settings.txt";

        public static void Serialize()
        {
            File.WriteAllLines(Program.PATH + FILE, new string[] {
                Program.twitchAccount,
                String.Join(" ", (string[])Program.streamfilters.ToArray(typeof(string))),
                Program.displayBalloon.ToString(),
                Program.sortAlpha.ToString() });
        }

        public static void Deserialize()
        {
            // Without the file, every field keeps its current value.
            if (!File.Exists(Program.PATH + FILE))
            {
                return;
            }
            string[] lines = File.ReadAllLines(Program.PATH + FILE);
            Program.twitchAccount = lines[0];
            // Filters are stored space-joined, and RemoveEmptyEntries drops blanks, so "a  b "
            // reads back as two words.
            Program.streamfilters = new ArrayList(lines[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            Program.displayBalloon = Convert.ToBoolean(lines[2]);
            Program.sortAlpha = Convert.ToBoolean(lines[3]);
        }
    }
}
