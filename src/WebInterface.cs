/*
 * Builds the server's command-panel HTML page as one string, rebuilt from scratch on every
 * GetWebInterface call. The page has an info table and a screenshot, then optional player and game
 * tables, then a command table. Each command button navigates to
 * /cmd-<HeadlessCmdPassword>/<command>, optionally followed by a space and the value picked in a
 * dropdown whose id equals the command. WriteRow and WriteButton produce the rows and buttons, and
 * all builders are static fields that are cleared and reused on each call.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UnityEngine;

public class WebInterface
{
    private static bool inited;
    private static void Init()
    {
        if (inited) return;
        inited = true;
    }

    /// <summary>
    /// These builders are shared by every call: html holds the page, rowBuilder one row and
    /// dropdownBuilder one select element, and callers keep only the strings taken with ToString.
    /// </summary>
    private static StringBuilder html = new StringBuilder();
    private static StringBuilder rowBuilder = new StringBuilder();
    private static StringBuilder dropdownBuilder = new StringBuilder();

    /// <summary>
    /// Incremented on every page build and appended to the screenshot URL as a query string, such
    /// as ?0, ?1 or ?2, so each render requests a different URL for the image.
    /// </summary>
    static int screenshotCache = 0;
    public static string GetWebInterface()
    {
        Init();

        ServerInfo.Update();

        html.Clear();
        // On load, the script rewrites the address bar to the bare command path, so reloading asks
        // for the panel without repeating the last command. Backslashes and single quotes in the
        // host name are escaped for the JavaScript string before the whole name is HTML-encoded
        // for the attribute.
        html.AppendLine("<body onload=\"window.history.replaceState(null, null, '/cmd-" + Settings.HeadlessCmdPassword + "/'); document.title = '" + WebUtility.HtmlEncode(ServerInfo.sessionData.host_name.Replace("\\", "\\\\").Replace("'", "\\'")) + "';\">");

        html.AppendLine("<table border=\"1\" cellspacing=\"1\" cellpadding=\"3\" style=\"float: left;margin-right: 10px;\"><tbody><tr><th style=\"min-width: 400px;\" colspan=\"2\">Info</th></tr>");

        html.AppendLine(WriteRow("Host Name", WebUtility.HtmlEncode(ServerInfo.sessionData.host_name)));
        html.AppendLine(WriteRow("Address", WebUtility.HtmlEncode(ServerInfo.sessionData.room_code)));
        if (ServerInfo.sessionData.has_password)
            html.AppendLine(WriteRow("Has Password", "True"));
        html.AppendLine(WriteRow("Uptime (Session / Total)", $"{ServerInfo.sessionData.uptime.ToString("f1")} / {Mathf.RoundToInt(ServerInfo.persistentData.uptime)} hours"));
        if (ServerInfo.sessionData.max_players < 0)
            html.AppendLine(WriteRow("Players", ServerInfo.sessionData.player_count));
        else
            html.AppendLine(WriteRow("Players (Current / Max)", $"{ServerInfo.sessionData.player_count} / {ServerInfo.sessionData.max_players}"));
        html.AppendLine(WriteRow("Max Concurrent Players (Session / Total)", $"{ServerInfo.max_concurrent_players_session} / {ServerInfo.persistentData.max_concurrent_players}"));
        html.AppendLine(WriteRow("Visitors (72h / Session / Total)", $"{ServerInfo.recent_visitors_count} / {ServerInfo.visitors.Count} / {ServerInfo.persistentData.visitors_count}"));
        html.AppendLine(WriteRow("Time of Day", ServerInfo.time_of_day));
        html.AppendLine(WriteRow("Version", ServerInfo.sessionData.version));
        html.AppendLine("</table>");

        html.AppendLine($"<table border=\"1\" cellspacing=\"1\" cellpadding=\"3\"><tbody><tr><th>Screenshot</th></tr><tr><td height=\"256px\" width=\"384px\"><img src=\"/Saved Data/Cache/Local/server_screenshot.jpg?{screenshotCache++}\"></td></tr><tr><td>{WriteButton("Refresh (Needs at least 1 player)", "screenshot")}</td></tr></tbody></table>");

        html.AppendLine("<br style=\"clear: both;\">");

        // The table appears only when Players holds more than one entry. It lists only keys above
        // zero, in ascending order, and each row's Kick and Ban buttons carry that key, such as
        // 'kick 3'.
        if (NetworkPlayer.Players.Count > 1)
        {
            html.AppendLine("<table border=\"1\" cellspacing=\"1\" cellpadding=\"3\"><tbody><tr><th style=\"padding: 0.2em 0.8em;\">Player Name</th><th style=\"padding: 0.2em 0.8em;\">Matching Games</th><th colspan=\"2\"></th></tr>");
            foreach (int i in NetworkPlayer.Players.Keys.Where(key => key > 0).OrderBy(key => key))
            {
                html.AppendLine(WriteRow(WebUtility.HtmlEncode(NetworkPlayer.Players[i].playerName), GamesManager.PlayerMatchingGamesCount(i), WriteButton("Kick", $"kick {i}"), WriteButton("Ban", $"ban {i}")));
            }
            html.AppendLine("</table>");
        }

        if (ServerInfo.playing_games.Count > 0)
        {
            html.AppendLine("<br/><table border=\"1\" cellspacing=\"1\" cellpadding=\"3\"><tbody><tr><th style=\"min-width: 400px;\" colspan=\"4\">Games Being Played</th></tr>");
            html.AppendLine("<tr><th style=\"padding: 0.2em 0.8em;\">System</th><th>Title</th><th>CRC</th><th style=\"padding: 0.2em 0.8em;\">Players With Game</th></tr>");
            foreach (ServerInfo.Game g in ServerInfo.playing_games)
            {
                // The last cell compares the number of players who have this CRC with the
                // session's player count, such as 2 / 5.
                html.AppendLine(WriteRow(WebUtility.HtmlEncode(g.media), WebUtility.HtmlEncode(g.title), WebUtility.HtmlEncode(g.crc), $"{GamesManager.PlayersWithGame(g.crc)} / {ServerInfo.sessionData.player_count}"));
            }
            html.AppendLine("</table>");
        }

        int selected = Settings.AutoLoadLevel;
        dropdownBuilder.Clear();
        // {0} and {1} stay as string.Format placeholders. {0} becomes the select's name and id,
        // and it must equal the command given to WriteButton so that its script finds this
        // dropdown. {1} lands inside the Default Room option.
        dropdownBuilder.Append("<select style=\"width: 100%;\" name=\"{0}\" id=\"{0}\">");
        dropdownBuilder.Append("<option value=\"0\" {1}>Default Room</option>");
        for (int i = 1; i < 100; i++)
        {
            // Slots 1 to 99 follow, and the one equal to AutoLoadLevel is preselected. When
            // AutoLoadLevel is 0, none of them is marked, so the first option, Default Room,
            // shows.
            dropdownBuilder.Append($"<option value=\"{i}\"{(i == selected ? " selected" : "")}>{i.ToString("00")} {LevelSerializer.GetSlotDate(i)}</option>");
        }
        dropdownBuilder.Append("</select>");
        string slotsDropdown = dropdownBuilder.ToString();
        selected = SeasonManager.SavedSeason;
        // The list index is the option value sent with the command, so picking Winter requests
        // 'season 4'.
        List<string> seasons = new List<string> { "Auto", "Summer", "Fall", "Fall (Halloween)", "Winter", "Winter (Christmas)" };
        dropdownBuilder.Clear();
        dropdownBuilder.Append("<select style=\"width: 100%;\" name=\"season\" id=\"season\">");
        for (int i = 0; i < seasons.Count; i++)
        {
            dropdownBuilder.Append($"<option value=\"{i}\"{(i == selected ? " selected" : "")}>{seasons[i]}</option>");
        }
        dropdownBuilder.Append("</select>");
        string seasonDropdown = dropdownBuilder.ToString();

        dropdownBuilder.Clear();
        dropdownBuilder.Append("<select style=\"width: 100%;\" name=\"time\" id=\"time\">");
        for (int h = 0; h < 24; h++)
        {
            for (int q = 0; q < 4; q++)
            {
                // Builds 96 quarter-hour options and treats TimeManager.Time as a fraction of a
                // day, with t = h/24 + q/96. Every option at or before the current time is marked
                // selected, and a single select shows the last marked one. With Time 0.3, 07:00
                // (0.2917) is marked but 07:15 (0.3021) is not, so 07:00 shows.
                float t = (float)h / 24 + (float)q / 96;
                string time = h.ToString("00") + ":" + (q * 15).ToString("00");
                dropdownBuilder.Append("<option value=\"" + time + "\"" + (TimeManager.Time >= t ? " selected" : "") + ">" + time + "</option>");
            }
        }
        dropdownBuilder.Append("</select>");
        string timeDropdown = dropdownBuilder.ToString();

        html.AppendLine("<br/><table border=\"1\" cellspacing=\"1\" cellpadding=\"3\"><tbody><tr><th style=\"min-width: 400px;\" colspan=\"3\">Commands</th></tr>");

        html.AppendLine(WriteRow(WriteButton("Save", "save"), Settings.AutoLoadLevel > 0 ? Settings.AutoLoadLevel.ToString("00") : null, "Save room to current slot"));
        // Passing 'disabled' as {1} disables the Default Room option in both save dropdowns. The
        // load dropdowns pass null, which string.Format renders as empty, so Default Room stays
        // selectable there.
        html.AppendLine(WriteRow(WriteButton("Save", "save", true), string.Format(slotsDropdown, "save", "disabled"), "Save room to chosen slot number"));
        html.AppendLine(WriteRow(WriteButton("Quick Save", "qsave", true), string.Format(slotsDropdown, "qsave", "disabled"), "Save room to chosen slot number but do not assign as auto-loading"));
        html.AppendLine(WriteRow(WriteButton("Load", "load"), Settings.AutoLoadLevel > 0 ? Settings.AutoLoadLevel.ToString("00") : "Default Room", "Load room from current slot"));
        html.AppendLine(WriteRow(WriteButton("Load", "load", true), string.Format(slotsDropdown, "load", null), "Load room from chosen slot number"));
        html.AppendLine(WriteRow(WriteButton("Quick Load", "qload", true), string.Format(slotsDropdown, "qload", null), "Load room from chosen slot number but do not assign as auto-loading"));
        html.AppendLine(WriteRow(WriteButton("Set Season", "season", true), seasonDropdown, "Set season"));
        html.AppendLine(WriteRow(WriteButton("Set Time", "time", true), timeDropdown, "Set time of day"));
        html.AppendLine(WriteRow(WriteButton("Real Time Clock", "time real"), TimeManager.RealTime ? "On" : "Off", "Toggle real time clock mode"));
        html.AppendLine(WriteRow(WriteButton("Lights", "light"), FanController.Instance.LightEnabled ? "On" : "Off", "Switch lights"));
        html.AppendLine(WriteRow(WriteButton("Kill Games", "kill games"), null, "Turn off all consoles"));
        html.AppendLine(WriteRow(WriteButton("Kick All", "kick all"), null, "Kick all players"));
        html.AppendLine(WriteRow(WriteButton("List Visitors", "visitors"), null, "List all players who have visited you this session in the last 72 hours"));
        html.AppendLine(WriteRow(WriteButton("Restart Server", "restart"), null, "Restart server"));
        html.AppendLine(WriteRow(WriteButton("Shut down", "quit"), null, "Shut down server"));
        html.AppendLine("</table></body>");

        return html.ToString();
    }

    /// <summary>
    /// Wraps each argument in a td cell inside one tr. A null argument becomes an empty cell, and
    /// numbers use their default ToString.
    /// </summary>
    private static string WriteRow(params object[] list)
    {
        rowBuilder.Clear();
        rowBuilder.Append("<tr>");
        foreach (object o in list)
        {
            rowBuilder.Append($"<td>{o}</td>");
        }
        rowBuilder.Append("</tr>");
        return rowBuilder.ToString();
    }

    /// <summary>
    /// Without a dropdown, the button goes to /cmd-&lt;password&gt;/&lt;cmd&gt;. With one, it reads
    /// the select whose id is cmd and appends a space and the selected value, so slot 7 in the load
    /// dropdown requests 'load 7'.
    /// </summary>
    private static string WriteButton(string label, string cmd, bool hasDropdown = false)
    {
        if (hasDropdown)
            return "<button style=\"width: 100%;\" onclick=\"let drop = document.getElementById('" + cmd + "'); location.href='/cmd-" + Settings.HeadlessCmdPassword + "/" + cmd + " ' + drop.options[drop.selectedIndex].value;\" type=\"button\">" + label + "</button>";
        else
            return "<button style=\"width: 100%;\" onclick=\"location.href = '/cmd-" + Settings.HeadlessCmdPassword + "/" + cmd + "'\" type=\"button\">" + label + "</button>";
    }
}
