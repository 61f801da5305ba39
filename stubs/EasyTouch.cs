// Stand-in for EasyTouch's Gesture: the type alone.
namespace HedgehogTeam.EasyTouch
{
    public class Gesture { }
}
