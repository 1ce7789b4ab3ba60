/*
 * Carries a search query and a flag for whether to show results, as event data for
 * SearchEventHandler. Both values are set once in the constructor and exposed through read-only
 * properties.
 */
using System;

namespace GUI
{
    public class SearchEventArgs : EventArgs
    {
        private string m_query;
        private bool m_showResults;

        public string Query { get { return m_query; } }

        public bool ShowResults { get { return m_showResults; } }

        public SearchEventArgs(string query, bool showResults)
        {
            m_query = query;
            m_showResults = showResults;
        }
    }
}
