namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DbContextSchema : IDbContextSchema
    {
        public DbContextSchema(string name)
        {
            Name = name;
        }
        public string Name { get; }
    }
}
