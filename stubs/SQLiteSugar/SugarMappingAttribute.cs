// Stand-in for the SQLiteSugar ORM (not served by NuGet): the mapping attribute that names a class's
// table and a property's column.
using System;

namespace SQLiteSugar
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class SugarMappingAttribute : Attribute
    {
        public string TableName { get; set; }
        public string ColumnName { get; set; }
    }
}
