/*
 * Queries the search endpoint in two ways. One is a GET through an injected HttpClient that
 * returns raw JSON elements. The other is a POST through the inherited request helper that sends a
 * filter and returns typed results. Neither result is cached.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Filters;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using MinoVan.Client.App.Interfaces;
using Xamarin.Forms;


namespace MinoVan.Client.App.Services
{
    public class SearchService : MinoVanService
    {
        private readonly HttpClient httpClient;
        private string _getSearchResultsUrl = $"/api/1.2.0/Search/GetFiltered";

        /// <summary>
        /// Only this constructor sets httpClient, which the parameterless GetSearchResults uses.
        /// </summary>
        public SearchService(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }
        public SearchService()
        {
        }


        public async Task<IEnumerable<JsonElement>> GetSearchResults()
        {
            // The absolute URL is built from the context's base URI, and the body is read and
            // deserialized whatever the status code.
            var response = await httpClient.GetAsync(MinoVanContext.Instance.BaseUri + _getSearchResultsUrl);

            var body = await response.Content.ReadAsStringAsync();
            IEnumerable<JsonElement> posts = Utilities.JsonSerializer.Deserialize<IEnumerable<JsonElement>>(body);
            return posts;
        }
        public async Task<IEnumerable<SearchResult>> GetSearchResults(SearchResultFilter searchResultFilter)
        {
            IEnumerable<SearchResult> retVal = null;

            if (searchResultFilter == null)
                throw new ArgumentNullException(nameof(searchResultFilter));

            var resultData = await PostRequest<IEnumerable<SearchResult>>(new PostRequestValues(_getSearchResultsUrl,searchResultFilter));

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;
                if (retVal != null)
                {
                }

            }
            else
            {
            }

            // Null when the filter request fails or the server returns no body.
            return retVal;
        }
    }

}
