using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VK2DiscordWHook
{
    // Runs the built program and stand-in server as processes in a fresh temp folder.
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private int port;

        private Process Start(string dll, string arguments = "")
        {
            // The arguments are appended with no separator, so a non-empty value must begin with a
            // space, as the server's does.
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll) + arguments)
            {
                WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            info.Environment["VK_API_URL"] = $"http://127.0.0.1:{port}/method/";
            info.Environment["DISCORD_API_URL"] = $"http://127.0.0.1:{port}/api/v10/";
            return Process.Start(info);
        }

        private string InFolder(string name) => Path.Combine(folder, name);

        private string[] Messages() => File.ReadAllLines(InFolder("messages.txt"));

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds. The final assert fails the test
            // if the condition never held.
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// Writes posts newestId−1 (pinned) and newestId. For example, 45 gives pinned 44 plus 45,
        /// and the server lists the pinned one first. An id above 45 gets 5000 extra dots in its
        /// text, so post 46 has a text longer than 4096 characters.
        /// </summary>
        private void WriteWall(int newestId) => File.WriteAllText(InFolder("wall.json"), "[" + string.Join(",", new[] { newestId - 1, newestId }
            .Select(id => "{\"id\":" + id + (id < newestId ? ",\"is_pinned\":1" : "") + ",\"owner_id\":-123,\"from_id\":" + id + ",\"text\":\"Post " + id + new string('.', id > 45 ? 5000 : 0) + "\",\"likes\":{\"count\":3},"
                + "\"comments\":{\"count\":2},\"reposts\":{\"count\":1},\"attachments\":[{\"type\":\"photo\"}]}")) + "]");

        [Fact]
        public void PostsNewestPostOncePerIdEveryRefreshInterval()
        {
            // Binding port 0 lets the OS pick a free port. The listener is stopped again so the
            // server can bind that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            WriteWall(45);
            File.WriteAllText(InFolder("messages.txt"), "");
            File.WriteAllText(InFolder("settings.json"), "{\"UserAccessToken\":\"token\",\"FromID\":-123,"
                + "\"DiscordWebHookID\":111,\"DiscordWebHookToken\":\"abc\",\"RefreshInterval\":200}");
            using Process server = Start("ApiServer.dll", $" http://127.0.0.1:{port}/ wall.json messages.txt");
            // Waits for the server's "Listening on" line, so the bot's first request finds the
            // listener running.
            server.StandardOutput.ReadLine();
            using Process program = Start("VK2DiscordWHook.dll");
            try
            {
                WaitFor(() => Messages().Length == 1);
                var embed = JObject.Parse(Messages()[0])["embeds"][0];
                Assert.Equal("#Новости", (string)embed["title"]);
                Assert.Equal("https://vk.com/wall-123_45", (string)embed["url"]);
                Assert.Equal("Post 45\n\n❤ 3 💬 2 📢 1 **+ 1 вложений** ", (string)embed["description"]);
                Assert.Equal("45", File.ReadAllText(InFolder("last_post_id.txt")));

                // Later passes over the same newest post send nothing; a new post goes on a later pass.
                Thread.Sleep(1000);
                // With RefreshInterval 200, a one-second sleep spans several passes.
                Assert.Single(Messages());
                // A pass that fails (here on an empty wall) doesn't stop later passes.
                File.WriteAllText(InFolder("wall.json"), "[]");
                Thread.Sleep(500);
                WriteWall(46);
                WaitFor(() => Messages().Length == 2);
                embed = JObject.Parse(Messages()[1])["embeds"][0];
                Assert.Equal("https://vk.com/wall-123_46", (string)embed["url"]);
                // The long text of post 46 ends up as a description of exactly 4096 characters.
                Assert.Equal(4096, ((string)embed["description"]).Length);
                Assert.Equal("46", File.ReadAllText(InFolder("last_post_id.txt")));
            }
            finally
            {
                // Both processes are killed even when an assert throws. The bot's output is read
                // only after this.
                program.Kill();
                server.Kill();
            }
            // FromID is 45 because WriteWall sets from_id equal to the post id.
            Assert.Contains("Posted new post. Post ID: 45 FromID: 45", program.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void MissingSettingsGetTemplateAndBrokenSettingsAreLeftAlone()
        {
            // ReadToEnd returns only when the bot closes its output, so this run has to exit by
            // itself after writing the template.
            using (Process program = Start("VK2DiscordWHook.dll"))
                Assert.Contains("It looks like there is no settings.json file. I'll create it!", program.StandardOutput.ReadToEnd());
            string template = File.ReadAllText(InFolder("settings.json"));
            foreach (var field in typeof(BotSettings).GetFields())
                Assert.Contains(field.Name, template);
            Assert.Contains("//Parameters:", template);
            // The template contains // comment lines, which Newtonsoft.Json skips by default, so
            // it still deserializes.
            Assert.NotNull(JsonConvert.DeserializeObject<BotSettings>(template));

            File.WriteAllText(InFolder("settings.json"), "{\"FromID\":");
            using (Process program = Start("VK2DiscordWHook.dll"))
                Assert.Contains("There is an error in settings.json", program.StandardOutput.ReadToEnd());
            Assert.Equal("{\"FromID\":", File.ReadAllText(InFolder("settings.json")));
        }
    }
}
