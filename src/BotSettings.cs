/*
 * Holds the values Program reads from settings.json; the empty constructor also yields the
 * template's null and zero fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace VK2DiscordWHook
{
    class BotSettings
    {
        public string UserAccessToken;
        public int FromID;
        public ulong DiscordWebHookID;
        public string DiscordWebHookToken;
        public int RefreshInterval;
        public BotSettings() { }
    }
}
