/*
 * Reads commands from standard input, runs each against a Scheduler plug-in and prints the result.
 * Main builds an Agent, adds a CentralDataStore and then the Scheduler to its plug-in list, prints
 * the plug-in info and starts the plug-in. It then loops until input ends or "quit" arrives, and
 * stops the plug-in after the loop. Run sends each split line to the scheduler, to the agent's
 * event raising, to the event log, or to the data store's busy flag and alert list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Diagnostics.Eventing.Reader;
using System.ServiceProcess;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Example
{
    /// <summary>
    /// Plays the agent: loads the Scheduler plug-in and calls it, one command a line.
    /// </summary>
    public static class Program
    {
        private const string Usage = "commands: register|update <event> <expiryHours> <json>, unregister <event>, deleteall, check <event>, notify, " +
            "session <SessionChangeReason>, eventlog <logName> <eventId> <message>, busy <true|false>, alerts <json list>, quit";

        /// <summary>
        /// Lets the JSON of requests and alerts give enum values by name as well as by number.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };

        public static void Main()
        {
            // The plug-in's database is a path relative to the working directory: run in the output folder.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var agent = new Agent();
            var centralDataStore = new CentralDataStore();
            agent.Plugins.Add(centralDataStore);
            var scheduler = new Scheduler(agent);
            agent.Plugins.Add(scheduler);

            var info = scheduler.GetAgentPluginInfo();
            Console.WriteLine($"{info.PluginName} {info.PluginVersion} {info.PluginGuid} ({info.PluginDescription}), service type {scheduler.GetServiceTypeAsync().Result}");
            scheduler.OnStartPlugin();
            Console.WriteLine(Usage);

            string line;
            // Stops at end of input as well as on "quit", even when "quit" has spaces around it.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // At most four pieces, so the fourth keeps the rest of the line with its spaces.
                // For example, "register backup 2 {"A": 1}" splits into "register", "backup", "2"
                // and "{"A": 1}", so a request's JSON or an event log message may contain spaces.
                string[] words = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    Console.WriteLine(Run(words, scheduler, agent, centralDataStore));
                }
                catch (Exception ex) when (ex is IndexOutOfRangeException or FormatException or JsonException or ArgumentException)
                {
                    Console.WriteLine($"error: {ex.Message}");
                }
            }
            scheduler.OnStopPlugin();
        }

        /// <summary>
        /// Runs one command and returns what it printed.
        /// </summary>
        private static string Run(string[] words, Scheduler scheduler, Agent agent, CentralDataStore centralDataStore)
        {
            // An empty line splits into no words and falls through to the usage text.
            switch (words.Length > 0 ? words[0] : string.Empty)
            {
                case "register":
                case "update":
                    var request = JsonSerializer.Deserialize<SchedulerConfiguration>(words[3], JsonOptions);
                    // The same call serves both commands. Only the first word decides the final
                    // flag, and the expiry is parsed as a decimal, such as "1.5".
                    return Text(scheduler.RegisterOrUpdateAsync(request, words[1], decimal.Parse(words[2]), words[0] == "update").Result);
                case "unregister":
                    return Text(scheduler.UnRegisterAsync(words[1]).Result);
                case "deleteall":
                    return Text(scheduler.DeleteAllAsync().Result);
                case "check":
                    return Text(scheduler.IsScheduledCriteriaAvailableAsync(words[1]).Result);
                case "notify":
                    scheduler.NotifyAsync(new BaseCommand()).Wait();
                    scheduler.NotifyAsync(new MessageResponse()).Wait();
                    return "notified";
                case "session":
                    // The reason must be a SessionChangeReason member name, or Enum.Parse throws
                    // an ArgumentException.
                    agent.RaiseEvent("OnUserSessionChange", agent, new EventManagerArgs(Enum.Parse<SessionChangeReason>(words[1])), false);
                    return "session changed";
                case "eventlog":
                    EventLogWatcher.WriteRecord(words[1], int.Parse(words[2]), words[3]);
                    return "record written";
                case "busy":
                    centralDataStore.IsBusy = bool.Parse(words[1]);
                    return Text(centralDataStore.IsBusy);
                case "alerts":
                    // The split leaves the list in up to three pieces, so they are joined back
                    // with spaces. For example, "alerts [ {} ]" becomes "[ {} ]".
                    centralDataStore.Alerts = JsonSerializer.Deserialize<List<AlertDetails>>(string.Join(' ', words[1..]), JsonOptions);
                    return $"{centralDataStore.Alerts.Count} alerts";
                default:
                    return Usage;
            }
        }

        /// <summary>
        /// Prints lower-case, unlike bool.ToString, which gives "True" or "False".
        /// </summary>
        private static string Text(bool result) => result ? "true" : "false";
    }
}
