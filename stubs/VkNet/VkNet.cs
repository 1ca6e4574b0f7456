// Stand-in for the VkNet library, which the package registry does not serve: only the members
// this program calls. Wall.Get makes the real wall.get call to VK_API_URL (default: VK's API).
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VkNet.Model;
using VkNet.Model.Attachments;
using VkNet.Model.RequestParams;

namespace VkNet
{
    public class VkApi
    {
        public readonly WallCategory Wall;
        internal string AccessToken;

        public VkApi() { Wall = new WallCategory(this); }

        public void Authorize(ApiAuthParams authParams) { AccessToken = authParams.AccessToken; }
    }

    public class WallCategory
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly VkApi api;

        internal WallCategory(VkApi api) { this.api = api; }

        public WallGetObject Get(WallGetParams wallParams)
        {
            string url = (Environment.GetEnvironmentVariable("VK_API_URL") ?? "https://api.vk.com/method/")
                + "wall.get?owner_id=" + wallParams.OwnerId + "&count=" + wallParams.Count
                + "&access_token=" + Uri.EscapeDataString(api.AccessToken ?? "") + "&v=5.131";
            JObject answer = JObject.Parse(http.GetStringAsync(url).Result);
            // An error answer throws a plain Exception carrying error_msg here, whereas VkNet
            // throws its own VkApiException subclasses chosen by the error code.
            if (answer["error"] != null)
                throw new Exception((string)answer["error"]["error_msg"]);
            return answer["response"].ToObject<WallGetObject>();
        }
    }
}

namespace VkNet.Model
{
    public class ApiAuthParams { public string AccessToken; }

    public class WallGetObject
    {
        [JsonProperty("items")] public List<Post> WallPosts;
    }
}

namespace VkNet.Model.RequestParams
{
    public class WallGetParams
    {
        public long OwnerId;
        public ulong Count;
    }
}

namespace VkNet.Model.Attachments
{
    public class Post
    {
        public long Id;
        [JsonProperty("from_id")] public long FromId;
        public string Text;
        public List<JObject> Attachments = new List<JObject>();
        public Counter Likes = new Counter(), Comments = new Counter(), Reposts = new Counter();
    }

    public class Counter { public int Count; }
}
