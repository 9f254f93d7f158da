namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventUser
    {
        public string Id { get; private set; }
        public string Name { get; private set; }

        public DomainEventUser(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
