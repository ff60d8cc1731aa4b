/*
 * Table shape for SharePoint search results: rows of cells, each cell a key with its value and
 * value type, all kept as strings.
 */
using System.Collections.Generic;

namespace LANLALOR.CDM.Models
{
    public class SharepointSearchResultTable
    {
        public List<SharepointSearchResultRow> Rows { get; set; }
    }

    public class SharepointSearchResultRow
    {
        public List<SharepointSearchProperty> Cells { get; set; }
    }

    public class SharepointSearchProperty
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string ValueType { get; set; }
    }
}
