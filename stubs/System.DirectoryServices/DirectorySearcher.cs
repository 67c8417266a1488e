// Stand-in for System.DirectoryServices.DirectorySearcher (an ADSI search of Active Directory) on non-Windows hosts:
// a subtree search below the search root, sent to the LDAP server of SCANWIN_LDAP_SERVER (see DirectoryServer.cs and
// stubs/README.md). Only the members ScanWin calls.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.DirectoryServices.Protocols;

namespace System.DirectoryServices
{
    public class DirectorySearcher : IDisposable
    {
        private readonly DirectoryEntry _searchRoot;
        private readonly string _filter;

        #region Properties

        /// <summary>
        /// The attributes to return; empty returns all.
        /// </summary>
        public StringCollection PropertiesToLoad { get; private set; }

        /// <summary>
        /// Above 0 the search is paged (LDAP paged results), so it returns more than the server's size limit.
        /// </summary>
        public int PageSize { get; set; }

        #endregion

        #region Constructors

        public DirectorySearcher(DirectoryEntry searchRoot, string filter)
        {
            _searchRoot = searchRoot;
            _filter = filter;
            PropertiesToLoad = new StringCollection();
        }

        #endregion

        #region Methods

        public SearchResultCollection FindAll()
        {
            var results = new List<SearchResult>();
            var attributes = new string[PropertiesToLoad.Count];
            PropertiesToLoad.CopyTo(attributes, 0);

            DirectoryServer.ParsePath(_searchRoot.Path, out var server, out _);

            using (var connection = DirectoryServer.Connect(_searchRoot.Username, _searchRoot.Password))
            {
                var request = new SearchRequest(_searchRoot.GetDistinguishedName(connection), _filter, Protocols.SearchScope.Subtree,
                    attributes.Length == 0 ? null : attributes);
                var paging = new PageResultRequestControl(PageSize);
                if (PageSize > 0)
                {
                    request.Controls.Add(paging);
                }

                try
                {
                    while (true)
                    {
                        var response = (SearchResponse)connection.SendRequest(request);
                        foreach (SearchResultEntry entry in response.Entries)
                        {
                            results.Add(new SearchResult(DirectoryServer.MakePath(server, entry.DistinguishedName), entry, _searchRoot));
                        }

                        // the next page, while the server hands back a cookie
                        var cookie = PageSize > 0 ? GetCookie(response) : null;
                        if (cookie == null || cookie.Length == 0)
                        {
                            break;
                        }
                        paging.Cookie = cookie;
                    }
                }
                catch (DirectoryOperationException ex)
                {
                    throw DirectoryServer.Translate(ex);
                }
            }

            return new SearchResultCollection(results);
        }

        private static byte[] GetCookie(SearchResponse response)
        {
            foreach (var control in response.Controls)
            {
                if (control is PageResultResponseControl pageResponse)
                {
                    return pageResponse.Cookie;
                }
            }
            return null;
        }

        public void Dispose()
        {
            PropertiesToLoad.Clear();
        }

        #endregion
    }
}
