// Stand-in for the Unity engine API (Social and UnityEngine.SocialPlatforms: the built-in platform never signs in), written for this game's calls.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
        bool hidden { get; }
        DateTime lastReportedDate { get; }
    }

    // The platform used when none is set: no service behind it, so the user is never signed in.
    internal sealed class LocalPlatform : ISocialPlatform
    {
        private sealed class User : ILocalUser
        {
            public bool authenticated
            {
                get { return false; }
            }
        }

        private readonly ILocalUser m_User = new User();

        public ILocalUser localUser
        {
            get { return m_User; }
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform s_Active;

        public static ISocialPlatform Active
        {
            get { return s_Active ?? (s_Active = new LocalPlatform()); }
            set { s_Active = value; }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }
    }
}
