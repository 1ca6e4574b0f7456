/*
 * Loads settings.json into BotSettings, then hands its values to VK2DiscordWebHook and runs its
 * polling loop, which never returns.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VK2DiscordWHook
{
    class Program
    {
        static void Main(string[] args)
        {
            BotSettings sets;
            try
            {
                // A missing settings.json goes on with empty settings, so VK2DiscordWebHook writes the template.
                sets = File.Exists("./settings.json") ? JsonConvert.DeserializeObject<BotSettings>(File.ReadAllText("./settings.json")) ?? throw new JsonException() : new BotSettings();

            }
            catch
            {
                // Unreadable JSON, a read error, or a file holding only null ends the process with
                // code 1 after a keypress.
                Console.WriteLine("There is an error in settings.json. Check it and try again!");
                Console.ReadKey(true);
                Environment.Exit(1);
                // Never reached at run time; it only gives sets a value on every path, as the
                // language's definite-assignment rule requires.
                sets = new BotSettings();
            }
            Console.WriteLine("Application started");

            VK2DiscordWebHook bot = new VK2DiscordWebHook(sets.UserAccessToken,sets.FromID,sets.DiscordWebHookID,sets.DiscordWebHookToken);
            bot.StartWithInterval(sets.RefreshInterval);
        }
    }
}
