// Stand-in for the SmartFoxServer 2X client's user and room entities, written for this game's calls.
namespace Sfs2X.Entities
{
    public class User
    {
        public User(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class Room
    {
        public Room(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
