/*
 * Request and response shapes for a search API. A request holds a list of query bodies, each with
 * entity types, fields, a query string and paging values. A response nests values, then hit
 * containers with totals and a more-results flag, then hits whose resource carries IDs, a parent
 * reference and fields.
 */
using System.Collections.Generic;

namespace LANLALOR.CDM.Models
{
    public class SearchAPIRequest
    {
        public List<SearchAPIRequestBody> requests { get; set; }
    }

    public class SearchAPIRequestBody
    {
        /// <summary>
        /// The page argument is stored unchanged in from: new SearchAPIRequestBody(3, 50) gives
        /// from = 3 and size = 50, and the defaults give from = 0 and size = 100. entityTypes,
        /// query and fields stay null until set.
        /// </summary>
        public SearchAPIRequestBody(int page = 0, int size = 100)
        {
            this.size = size;
            this.from = page;
        }
        public List<string> entityTypes { get; set; }
        public SearchAPIRequestQuery query { get; set; }
        public List<string> fields { get; set; }
        public int from { get; set; }
        public int size { get; set; }
    }

    public class SearchAPIRequestQuery
    {
        public string querystring { get; set; }
    }

    public class SearchAPIResponse
    {
        public List<SearchAPIResponseValue> value { get; set; }
    }

    public class SearchAPIResponseValue
    {
        public List<SearchAPIResponseHitsContainer> hitsContainers { get; set; }
    }

    public class SearchAPIResponseHitsContainer
    {
        public int total { get; set; }
        /// <summary>
        /// Together with total, this lets a caller decide whether to request another page.
        /// </summary>
        public bool moreResultsAvailable { get; set; }
        public List<SearchAPIResponseHits> hits { get; set; }
    }

    public class SearchAPIResponseHits
    {
        public SearchAPIResponseResource resource { get; set; }
    }

    public class SearchAPIResponseResource
    {
        public string id { get; set; }
        public string webUrl { get; set; }
        public SearchAPIResponseSharepointIds sharepoindIds { get; set; }
        public SearchAPIResponseParentReference parentReference { get; set; }
        public SearchAPIResponseFields fields { get; set; }
    }

    public class SearchAPIResponseSharepointIds
    {
        public string listId { get; set; }
        public string listItemId { get; set; }
    }

    public class SearchAPIResponseParentReference
    {
        public string id { get; set; }
        public string siteId { get; set; }
    }

    public class SearchAPIResponseFields
    {
        public string title { get; set; }
        public string parentid { get; set; }
        public string path { get; set; }
        public string contentType { get; set; }
        public string listid { get; set; }
        public string uniqueid { get; set; }
        public string id { get; set; }
        public int internalFileType { get; set; }
        public string fileType { get; set; }
    }
}
