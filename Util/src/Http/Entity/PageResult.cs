using System.Collections.Generic;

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
