using System.Collections.Generic;
using System.Linq;

namespace BookCore.Entity
{
    /// <summary>
    /// One table-of-contents node, built from a bookmark; Page is the 0-based document page.
    /// </summary>
    public class Catalog
    {
        public string Title { get; set; }
        public int Page { get; set; }
        public List<Catalog> Children { get; set; } = new List<Catalog>();

        /// <summary>
        /// A copy with copied children, so the cached tree stays as built.
        /// </summary>
        public Catalog Clone()
        {
            return new Catalog { Title = Title, Page = Page, Children = Children.Select(c => c.Clone()).ToList() };
        }
    }
}
