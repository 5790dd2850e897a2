/*
 * Creates two tables in the dbo schema: Retentions, keyed by the pair (Date, Number), and Users,
 * keyed by a 64-bit Id. Every column is a non-null integer. Down drops both tables again.
 */
namespace Obravel.UserRetention.DAL.Repository.NpgsqlEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Retentions",
                c => new
                    {
                        Date = c.Int(nullable: false),
                        Number = c.Int(nullable: false),
                        Count = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Date, t.Number });
            
            CreateTable(
                "dbo.Users",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        CreatedAt = c.Int(nullable: false),
                        CreatedAtDay = c.Int(nullable: false),
                        LastLoginedAt = c.Int(nullable: false),
                        LastLoginedAtDay = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.Users");
            DropTable("dbo.Retentions");
        }
    }
}
