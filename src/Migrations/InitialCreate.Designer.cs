namespace SelraNor.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.5.1")]
    public sealed partial class InitialCreate : IMigrationMetadata
    {
        /// <summary>
        /// The resource set is looked up by this class's full type name, so a matching compiled
        /// resource file must contain a string named "Target" or Target returns null.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(InitialCreate));
        
        string IMigrationMetadata.Id
        {
            // Entity Framework records this id in its migrations history table, so changing it
            // makes the migration look unapplied.
            get { return "202512260917514_InitialCreate"; }
        }
        
        string IMigrationMetadata.Source
        {
            // A null Source means no model snapshot is stored for the state before this migration.
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
