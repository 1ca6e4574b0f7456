/*
 * Polls a VK wall and forwards its latest post to a Discord webhook as an embed. The constructor
 * prepares last_post_id.txt and, when settings.json is missing, writes a template and exits.
 * StartWithInterval then loops forever, comparing the newest post id with the one stored in
 * last_post_id.txt and sending only when they differ.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using VkNet;
using VkNet.Model.Attachments;
using VkNet.Model.RequestParams;

namespace VK2DiscordWHook
{
    class VK2DiscordWebHook
    {


        /// <summary>
        /// Pause between passes in milliseconds, set by StartWithInterval and read by Thread.Sleep
        /// on each pass.
        /// </summary>
        public int Interval;

        private readonly VKBot vk;
        private readonly int FromID;
        private readonly ulong DiscordWebHookID;
        private readonly string DiscordWebHookToken;
        public VK2DiscordWebHook(string UserAcessToken, int FromID, ulong DiscordWebHookID, string DiscordWebHookToken)
        {
            vk = new VKBot(UserAcessToken);
            this.FromID = FromID;
            this.DiscordWebHookID = DiscordWebHookID;
            this.DiscordWebHookToken = DiscordWebHookToken;

            if (!File.Exists("./last_post_id.txt"))
            {
                // An empty file matches no post id, so the first pass afterwards posts the current
                // latest post.
                File.Create("./last_post_id.txt").Close();
            }

            if (!File.Exists("./settings.json"))
            {
                Console.WriteLine("It looks like there is no settings.json file. I'll create it! Don't forget to configurate once!");
                File.Create("./settings.json").Close();
                // Serializing a fresh BotSettings writes every key with null or 0, leaving a
                // template for the user to fill in.
                File.WriteAllText("./settings.json", JsonConvert.SerializeObject(new BotSettings()));

                // Json.NET skips these appended comment lines when Program reads the file on the
                // next start.
                StreamWriter sw = File.AppendText("./settings.json");
                sw.WriteLine("\n//Parameters:\n//UserAcessToken is VK user Token. Could be get here: https://vkhost.github.io\n//FromID is community ID\n//DiscordWebHookID is Discord webhook id\n//DiscordWebHookToken is Discord webhook token\n//RefreshInterval is interval between checking new post in milliseconds\n//To restore default settings delete this file");
                sw.Close();
                Console.ReadKey(true);
                // Exits with code 0 after a keypress, so polling never starts with empty settings.
                Environment.Exit(0);

            }
        }

        public void StartWithInterval(int interval)
        {
            this.Interval = interval;

            while (true)
            {
                try
                {
                    Post post = vk.GetLastPost(FromID);
                    // Only inequality is checked: any id other than the stored one counts as new,
                    // even an older post that reappears after the newest is deleted.
                    if (File.ReadAllText("./last_post_id.txt") != post.Id.ToString())
                    {
                        // The id is stored before sending, so a send that fails is not retried on
                        // later passes.
                        File.WriteAllText("./last_post_id.txt", post.Id.ToString());

                        String text = post.Text;

                        // Appends the like, comment and repost counts, then the attachment count
                        // in bold; e.g. 3, 1, 0 and 2 give "❤ 3 💬 1 📢 0 **+ 2 вложений** ".
                        text += "\n\n❤ " + post.Likes.Count.ToString() + " 💬 " + post.Comments.Count.ToString() + " 📢 " + post.Reposts.Count.ToString() + " **+ " + post.Attachments.Count.ToString() + " вложений** ";
                        using DiscordBot db = new DiscordBot(DiscordWebHookID, DiscordWebHookToken);
                        // Link has the form wall{wall owner}_{Id}, e.g. wall-123_45 for post 45 of
                        // community -123, whoever wrote it.
                        db.Send(db.GenerateEmbed(text, "#Новости", "https://vk.com/wall" + FromID.ToString() + "_" + post.Id.ToString()));
                        Console.WriteLine("Posted new post. Post ID: " + post.Id.ToString() + " FromID: " + post.FromId.ToString());
                    }
                }
                catch (Exception e)
                {
                    // A failed pass (network or API error, empty wall) is printed and the next pass tries again.
                    Console.WriteLine("Error: " + e.Message);
                }
                // The pause follows every pass, whether it posted, found nothing new or failed.
                System.Threading.Thread.Sleep(Interval);



            }



        }
    }
}
