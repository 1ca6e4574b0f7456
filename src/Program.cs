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
                sets = JsonConvert.DeserializeObject<BotSettings>(File.ReadAllText("./settings.json"));

            }
            catch
            {
                Console.WriteLine("There is an error in settings.json. Check it and try again!");
                Console.ReadKey(true);
                Environment.Exit(1);
                // Never reached after Exit; it only gives the variable a definite value so the
                // code compiles.
                sets = new BotSettings();
            }
            Console.WriteLine("Application started");

            VK2DiscordWebHook bot = new VK2DiscordWebHook(sets.UserAccessToken,sets.FromID,sets.DiscordWebHookID,sets.DiscordWebHookToken);
            // Hard-coded 1800000 ms; the RefreshInterval setting is not read here.
            bot.StartWithInterval(1800000); // 30 Minutes
        }
    }
}
