namespace GaltaRa.Connector.View.Observers
{
    /// <summary>
    /// A camera in the simulator that can follow an object.
    /// </summary>
    public abstract class Observer
    {
        public string Name { get; protected set; }

        public abstract void FollowObject(uint objectID);

        public abstract void ZoomIn();

        public abstract void ZoomOut();
    }
}
