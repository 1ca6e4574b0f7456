using System.Linq;
using VkNet;
using VkNet.Model;
using VkNet.Model.Attachments;
using VkNet.Model.RequestParams;

namespace VK2DiscordWHook
{
    class VKBot
    {
        private VkApi api;

        public VKBot(string UserAcessToken)
        {

            this.api = new VkApi();
            api.Authorize(new ApiAuthParams
            {
                AccessToken = UserAcessToken
            });

        }
        public WallGetObject GetPosts(int OwnerId, ulong Count)
        {     
            // Count limits how many posts come back; the newest come first.
            return this.api.Wall.Get(new WallGetParams { OwnerId = OwnerId, Count = Count });
        }
        public Post GetLastPost(int OwnerId)
        {
            // A pinned post comes first whatever its age, so takes the newer of the first two;
            // an empty wall has no post and throws.
            return this.GetPosts(OwnerId, 2).WallPosts.OrderByDescending(post => post.Id).First();
        }
    }
}
