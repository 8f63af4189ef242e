/*
 * Base HAL representation for one page of a list. It holds the page's items and counters, and when
 * hypermedia is generated it fills one shared URI template to produce self, previous, next and
 * index links. Subclasses pass in the template and any extra template parameters through the
 * constructor.
 */
using System.Collections.Generic;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi
{
    public abstract class PagedRepresentation<TResource> : Representation
    {
        /// <summary>
        /// Every link built in CreateHypermedia uses this URI template, and the index link uses its
        /// unfilled Href.
        /// </summary>
        private readonly Link _uriTemplate;

        protected PagedRepresentation(IList<TResource> items, int totalResults, int totalPages, int pageNumber, int pageSize, Link uriTemplate, object uriTemplateParameters = null)
        {
            Items = items;
            _uriTemplate = uriTemplate;

            TotalResults = totalResults;
            TotalPages = totalPages;
            PageNumber = pageNumber;
            PageSize = pageSize;
            UriTemplateParams = uriTemplateParameters;
        }

        public int TotalResults { get; set; }

        public int TotalPages { get; set; }

        public int PageNumber { get; set; }

        public int PageSize { get; set; }

        public IList<TResource> Items { get; set; }

        /// <summary>
        /// These values are merged with the page values for the self, previous and next links, and
        /// null means the page values are used alone.
        /// </summary>
        protected object UriTemplateParams { get; set; }

        protected override void CreateHypermedia()
        {
            var templateArgs = new List<object>
            {
                new
                {
                    pageNumber = PageNumber,
                    pageSize = PageSize
                }
            };

            if (UriTemplateParams != null) templateArgs.Add(UriTemplateParams);

            // An Href set beforehand is kept. Otherwise the self URI is filled from pageNumber,
            // pageSize and any extra parameters.
            Href = Href ?? _uriTemplate.CreateLink(templateArgs.ToArray()).Href;
            Links.Add(new Link { Href = Href, Rel = "self" });

            // For example, PageNumber 1 with TotalPages 3 yields self, next (page 2) and index
            // links but no previous link.
            if (PageNumber > 1)
            {
                var previousPageLink = UriTemplateParams == null
                    ? _uriTemplate.CreateLink("previousPage", new
                    {
                        pageNumber = PageNumber - 1,
                        pageSize = PageSize
                    })
                    : _uriTemplate.CreateLink("previousPage", UriTemplateParams, new
                    {
                        pageNumber = PageNumber - 1,
                        pageSize = PageSize
                    });
                Links.Add(previousPageLink);
            }

            // On the last page, or when TotalPages is 0, no next link is added.
            if (PageNumber < TotalPages)
            {
                var nextPageLink = UriTemplateParams == null
                    ? _uriTemplate.CreateLink("nextPage", new
                    {
                        pageNumber = PageNumber + 1,
                        pageSize = PageSize
                    })
                    : _uriTemplate.CreateLink("nextPage", UriTemplateParams, new
                    {
                        pageNumber = PageNumber + 1,
                        pageSize = PageSize
                    });
                Links.Add(nextPageLink);
            }

            Links.Add(new Link("index", _uriTemplate.Href));
        }
    }

}
