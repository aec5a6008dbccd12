/*
 * Abstract base for timeline nodes. Clone returns a shallow memberwise copy, so Frame, Duration
 * and ID are duplicated while subclass reference fields are shared.
 */
namespace Dalnorex.Interactions
{
    // For things like blocking/waiting/cinematics
    [Timeline]
    public abstract class TimelineNode
    {
        [Hidden]
        public int Frame { get; set; }
        [Hidden]
        public int Duration { get; set; }
        [Hidden]
        public int ID { get; set; }
        
        public TimelineNode Clone()
        {
            return this.MemberwiseClone() as TimelineNode;
        }
    }
}
