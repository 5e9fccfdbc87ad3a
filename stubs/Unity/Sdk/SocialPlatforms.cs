// A plain stand-in for Unity's social platform API (UnityEngine.SocialPlatforms): the user profile interfaces the sign-in stand-ins answer with.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile { }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}

namespace UnityEngine
{
    /// <summary>The platform that Activate made active; its local user.</summary>
    public static class Social
    {
        public static SocialPlatforms.ISocialPlatform Active { get; set; }
        public static SocialPlatforms.ILocalUser localUser => Active?.localUser;
    }
}
