// Stand-in for the host's navigator search: the search interfaces a node implements, the criteria an instrument declares, and the text matcher. Written from what the XY plotter calls.
using System;
using System.Text.RegularExpressions;

namespace torneTec.Visualization.Searching
{
    public interface ISearchFullText
    {
        bool Search(string searchPhrase);
    }

    public interface ISearchFullText2 : ISearchFullText
    {
        bool Search(string searchPattern, bool withRegularExpressions);
    }

    public interface ISearchByVariableName
    {
        bool Search(string searchPhrase);
    }

    public interface ISearchByVariableName2 : ISearchByVariableName
    {
        bool Search(string searchPattern, bool withRegularExpressions);
    }

    public interface ISearchByUnconnected
    {
        bool Search();
    }

    public interface ISearchByInvalidConnection
    {
        bool Search();
    }

    public interface ISearchByUnresolvedMapping
    {
        bool Search();
    }

    public static class SearchHelper
    {
        /// <summary>
        /// True when <paramref name="pattern"/> occurs in <paramref name="text"/>, or, with
        /// <paramref name="withRegularExpressions"/>, when the regular expression matches it. An invalid
        /// expression matches nothing.
        /// </summary>
        public static bool Search(string text, string pattern, bool withRegularExpressions, bool ignoreCase)
        {
            if (text == null || pattern == null)
            {
                return false;
            }

            if (!withRegularExpressions)
            {
                return text.IndexOf(pattern, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
            }

            try
            {
                return Regex.IsMatch(text, pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }

    /// <summary>A kind of search the host's search dialog offers.</summary>
    public abstract class SearchCriterion
    {
    }

    public sealed class SearchCriterionFullText : SearchCriterion
    {
    }

    public sealed class SearchCriterionInstrumentName : SearchCriterion
    {
    }

    public sealed class SearchCriterionVariableName : SearchCriterion
    {
    }

    public sealed class SearchCriterionUnconnected : SearchCriterion
    {
    }

    public sealed class SearchCriterionInvalidConnection : SearchCriterion
    {
    }

    public sealed class SearchCriterionUnresolvedMapping : SearchCriterion
    {
    }

    /// <summary>The search criteria (SearchCriterion types) an instrument supports.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SupportedSearchCriteriaAttribute : Attribute
    {
        public SupportedSearchCriteriaAttribute(Type[] criteria)
        {
            this.Criteria = criteria;
        }

        public Type[] Criteria { get; }
    }
}
