/*
 * Wraps one Discord webhook client. GenerateEmbed builds a titled, linked embed from text, and
 * Send posts it and blocks until the request finishes. Disposing the instance disposes the client,
 * so each caller disposes it when done.
 */
using System;
using Discord;
using Discord.Net.Rest;
using Discord.Rest;
using Discord.Webhook;
using System.Collections.Generic;

namespace VK2DiscordWHook
{
    class DiscordBot : IDisposable
    {
        private readonly DiscordWebhookClient dsWebHook;
        private readonly ulong webHookid;
        private readonly string webHookToken;

        public DiscordBot(ulong WebHookID, string WebHookToken)
        {
            this.webHookid = WebHookID;
            this.webHookToken = WebHookToken;
            this.dsWebHook = new DiscordWebhookClient(WebHookID,webHookToken, new DiscordRestConfig
            {
                // DISCORD_API_URL points the client at another server; unset, it talks to Discord.
                RestClientProvider = url => DefaultRestClientProvider.Instance(Environment.GetEnvironmentVariable("DISCORD_API_URL") ?? url)
            });

        }



        public Embed GenerateEmbed(string text, string title, string postURL)
        {
        
            EmbedBuilder eb = new EmbedBuilder();
            // Text longer than the embed description limit is cut to its first
            // MaxDescriptionLength characters, so the builder does not reject it for length.
            eb.Description = text.Length > EmbedBuilder.MaxDescriptionLength ? text.Substring(0, EmbedBuilder.MaxDescriptionLength) : text;
            eb.Title = title;
            eb.Url = postURL;
            return eb.Build();
        }

        public  void Send(Embed embed)
        {
            List<Embed> elist = new List<Embed>();
            elist.Add(embed);

            // Wait blocks the caller until the webhook request ends, and a failed request surfaces
            // here as an exception.
            dsWebHook.SendMessageAsync(embeds: elist
            ).Wait();

        }

        public void Dispose() { dsWebHook.Dispose(); }


    }
}
