/*
 * Makes HTTP requests to the base URL in the TwitchApi setting and reads the replies with regular
 * expressions rather than a JSON parser. getFollowing returns the followed channels as a
 * comma-terminated list and updates Program.UserNotFound and the tray tooltip. getStreamInfo
 * returns a four-string record for a live channel, or null, and keeps FAILED current for Fetch's
 * retry passes. connLost clears every list and switches the timer to 30-second retries. The static
 * fields keep their values across polls.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;

namespace StreamNotifier
{
    class Twitch
    {
        /// <summary>
        /// Set by Fetch after the first poll that finds channels online, and cleared by connLost.
        /// </summary>
        public static bool FIRSTRUNCOMPLETED = false;
        /// <summary>
        /// Channels whose last request failed, each followed by a comma, as in "a,b,".
        /// </summary>
        public static String FAILED = "";
        public void connLost()
        {
            Program.menuStatus = "Connection failed: Retrying...";
            Program.streamers.Clear();
            Program.OLDstreamers.Clear();
            Program.tempstreamers.Clear();
            Program.following = "";
            Twitch.FIRSTRUNCOMPLETED = false;
            Tray.BuildMenu();
            Tray.timer.Interval = 30000;
            Tray.timer.Start();
        }
        public string getFollowing(string user)
        {
            string ret = "";
            Program.menuStatus = "";
            if (Program.streamers.Count > 0 && Program.menuStatus != "")
            {
                Tray.BuildMenu();
            }

            try
            {
                using (WebClient wc = new WebClient())
                {
                    // limit=9999 asks for all follows in one reply. The user's own streams reply
                    // is appended so that an error in either one is seen by the check below.
                    string s = wc.DownloadString(Properties.Settings.Default.TwitchApi + "users/" + user + "/follows/channels?limit=9999");

                    s += wc.DownloadString(Properties.Settings.Default.TwitchApi + "streams/" + user);

                    // With quotes removed, the patterns below can match key:value text directly.
                    s = s.Replace("\"", "");

                    if (s.Contains("error:Not Found") || s.Contains("Unprocessable Entity"))
                    {
                        Program.UserNotFound = true;
                    }
                    else
                    {
                        Program.UserNotFound = false;
                        // Each channel name is the text between follows/channels/ and the next
                        // "},"; for "/users/bob/follows/channels/alice}," it yields "alice".
                        Regex r = new Regex("/users/" + user + "/follows/channels/(?<Channel>.*?)},");

                        foreach (Match match in r.Matches(s))
                        {
                            ret += match.Groups["Channel"].Value + ",";
                        }

                    }

                }
            }
            catch (Exception e)
            {
                // WebException messages include the HTTP status: 404 or 422 mean the account is
                // unknown, and any other failure is treated as a lost connection.
                if (e.Message.Contains("404") || e.Message.Contains("422"))
                {
                    Program.UserNotFound = true;
                }
                else
                {
                    if (e.Message.Contains("resolve"))
                    {
                        Console.WriteLine("Can't connect");
                    }
                    connLost();
                }
            }

            if (ret != "" && !Twitch.FIRSTRUNCOMPLETED)
            {
                Tray.notifyIcon.Text = "Connected as " + Program.twitchAccount + ".\nRetrieving account information...";
            }

            if (ret == "" && Program.UserNotFound)
            {
                Tray.notifyIcon.Text = "Not connected.";
            }
            if (ret == "" && !Program.UserNotFound)
            {
                Tray.notifyIcon.Text = "Connected as " + Program.twitchAccount + ".\nNo streamers online.";
            }

            if (Program.streamers.Count == 0 && !Program.UserNotFound && Tray.notifyIcon.ContextMenu.MenuItems[0].Text.Contains("No streamers"))
            {
                Tray.notifyIcon.Text = "Connected as " + Program.twitchAccount + ".\nNo streamers online.";
            }
            return ret;
        }
        private static string DecodeEncodedNonAsciiCharacters(string value)
        {
                return Regex.Replace(
                    value,
                    @"\\u(?<Value>[a-zA-Z0-9]{4})",
                    m =>
                    {
                        return ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString();
                    });
        }
        /// <summary>
        /// Returns [viewers, display name, game, title] for a live channel and null for an offline
        /// one.
        /// </summary>
        public string[] getStreamInfo(string channel)
        {
            if (Program.following == "")
            {
                // When connLost has emptied following, the current thread is aborted, which ends
                // the poll instead of issuing further requests.
                System.Threading.Thread.CurrentThread.Abort();
            }
            string[] ret = new string[4];

            try
            {
                using (WebClient wc = new WebClient())
                {
                    try
                    {
                        string s = wc.DownloadString(Properties.Settings.Default.TwitchApi + "streams/" + channel);
                        if (!s.Contains("\"stream\":null"))
                        {
                            string json = s;
                            s = s.Replace("\"", "");

                            Regex r = new Regex(",viewers:(?<ViewerCount>\\d+),");
                            Match m = r.Match(s);
                            ret[0] = m.Groups["ViewerCount"].Value.Trim();

                            r = new Regex(",display_name:(?<DisplayName>.*?),");
                            m = r.Match(s);
                            ret[1] = DecodeEncodedNonAsciiCharacters(m.Groups["DisplayName"].Value.Trim());

                            // Game and title are matched on the original JSON. The lazy match
                            // stops at the first comma followed by a quote, so a plain comma
                            // inside a title does not end it.
                            r = new Regex("\"game\":\"?(?<GameName>.*?)\"?,\"");
                            m = r.Match(json);
                            ret[2] = DecodeEncodedNonAsciiCharacters(HttpUtility.HtmlDecode(m.Groups["GameName"].Value.Trim()));

                            r = new Regex("\"status\":\"?(?<StreamTitle>.*?)\"?,\"");
                            m = r.Match(json);
                            ret[3] = DecodeEncodedNonAsciiCharacters(HttpUtility.HtmlDecode(m.Groups["StreamTitle"].Value.Trim())).Replace("\\n"," ").Replace("\\r","");
                        }
                        else
                        {
                            ret = null;
                        }
                        // On success the channel is removed from FAILED: "a,b," becomes "a,," then
                        // "a,", and after a also succeeds it is ",", which Fetch treats as done.
                        Twitch.FAILED = Twitch.FAILED.Replace(channel, "").Replace(",,", ",");
                    }
                    catch (WebException e1)
                    {
                        // A connection failure resets everything through connLost. A 422 is
                        // neither retried nor reported, and any other web error queues the channel
                        // for the next pass.
                        if (e1.Message.Contains("to connect"))
                        {
                            Console.WriteLine("Can't connect Other");
                            connLost();
                        }
                        else if (!e1.Message.Contains("422"))
                        {
                            Twitch.FAILED += channel + ",";
                        }
                    }

                }
                if (ret != null)
                {
                    if (ret[0] == null || ret[1] == null || ret[2] == null || ret[3] == null)
                    {
                        ret = null;
                    }
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }
}
