using System.Collections.Generic;

// Declared in Util.Http.Entity, where its callers look for it; it lives here beside the DAO that fills it.
namespace Util.Http.Entity
{
    /// <summary>
    /// One page of records.
    /// </summary>
    public class PageResult<T>
    {
        public List<T> Records { get; set; }
    }
}
