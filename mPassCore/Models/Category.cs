/*
 * Category data with value equality based on its name within a module.
 */
namespace mPassCore.Models
{
    public class Category
    {
        public string Id { get; set; }
        public string Name { get; set; } = "Uncategorized";
        public string Icon { get; set; }
        public string Color { get; set; }
        public string ModuleName { get; set; }
        public string UserEmail { get; set; }
        public int Count { get; set; }

        /// <summary>
        /// Only Name and ModuleName are compared, so two categories that differ in Id or Count
        /// still match in sets and lookups.
        /// </summary>
        public override bool Equals(object obj) => obj is Category c && c.Name == Name && c.ModuleName == ModuleName;

        public override int GetHashCode() => (Name + "|" + ModuleName).GetHashCode();
    }
}
