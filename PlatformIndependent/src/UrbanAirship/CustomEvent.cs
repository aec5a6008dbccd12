// Stand-in for the Urban Airship plugin's CustomEvent (a named analytics event), written for this game's calls.
namespace UrbanAirship
{
    public class CustomEvent
    {
        public string EventName { get; set; }
    }
}
