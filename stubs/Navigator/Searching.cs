// Stand-in for the host's navigator search: the search interfaces a node implements, the criteria an instrument declares, and the text matcher. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using torneTec.Visualization.Navigator;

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

    /// <summary>The host's search: walks an instrument's navigator nodes and asks each one for the chosen criterion.</summary>
    public static class NavigatorSearch
    {
        /// <summary>
        /// The nodes of the instrument that match: criterion is a SearchCriterion type the instrument declares
        /// (otherwise nothing matches); pattern is used by the text criteria.
        /// </summary>
        public static List<INavigatorInfo> Search(InstrumentCore instrument, Type criterion, string pattern = null, bool withRegularExpressions = false)
        {
            var result = new List<INavigatorInfo>();
            var supported = (SupportedSearchCriteriaAttribute)Attribute.GetCustomAttribute(instrument.GetType(), typeof(SupportedSearchCriteriaAttribute));
            if (supported == null || !supported.Criteria.Contains(criterion))
            {
                return result;
            }
            if (criterion == typeof(SearchCriterionInstrumentName))
            {
                if (SearchHelper.Search(instrument.Name, pattern, withRegularExpressions, true))
                {
                    result.Add(instrument.NavigatorInfo);
                }
                return result;
            }
            Collect(instrument.NavigatorInfo, criterion, pattern, withRegularExpressions, result);
            return result;
        }

        private static void Collect(INavigatorInfo info, Type criterion, string pattern, bool regex, List<INavigatorInfo> result)
        {
            if (info == null)
            {
                return;
            }
            if (Matches(info, criterion, pattern, regex))
            {
                result.Add(info);
            }
            INavigatorInfos children = info.Children;
            for (int i = 0; children != null && i < children.Count; i++)
            {
                Collect(children[i], criterion, pattern, regex, result);
            }
        }

        private static bool Matches(INavigatorInfo info, Type criterion, string pattern, bool regex)
        {
            if (criterion == typeof(SearchCriterionFullText))
            {
                return info is ISearchFullText2 fullText2 ? fullText2.Search(pattern, regex) : info is ISearchFullText fullText && fullText.Search(pattern);
            }
            if (criterion == typeof(SearchCriterionVariableName))
            {
                return info is ISearchByVariableName2 name2 ? name2.Search(pattern, regex) : info is ISearchByVariableName name && name.Search(pattern);
            }
            if (criterion == typeof(SearchCriterionUnconnected))
            {
                return info is ISearchByUnconnected unconnected && unconnected.Search();
            }
            if (criterion == typeof(SearchCriterionInvalidConnection))
            {
                return info is ISearchByInvalidConnection invalid && invalid.Search();
            }
            if (criterion == typeof(SearchCriterionUnresolvedMapping))
            {
                return info is ISearchByUnresolvedMapping unresolved && unresolved.Search();
            }
            return false;
        }
    }
}
