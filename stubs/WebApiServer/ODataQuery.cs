// Stand-in of the CRM's Web API server: the part of OData's $filter, $orderby, $top and $skip that the add-in writes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApiServer
{
    /// <summary>
    /// Applies a query string's $filter, $orderby, $top and $skip to a collection. Field names and
    /// text compare without regard to case, as the CRM's database does; a missing field is null.
    /// </summary>
    public static class ODataQuery
    {
        /// <summary>
        /// Filters, orders and pages items. pages is ceil(matches / $top), at least 1, and 1
        /// without $top. Throws FormatException for a query it cannot read.
        /// </summary>
        public static List<JObject> Apply(IEnumerable<JObject> items, IDictionary<string, string> query, out int pages)
        {
            IEnumerable<JObject> result = items;
            string text;
            if (query.TryGetValue("$filter", out text) && !string.IsNullOrWhiteSpace(text))
            {
                Func<JObject, bool> filter = new FilterParser(text).Parse();
                result = result.Where(filter);
            }
            if (query.TryGetValue("$orderby", out text) && !string.IsNullOrWhiteSpace(text))
            {
                // $orderby here takes only one field. A comma-separated list, which OData allows,
                // is refused when it holds spaces: "name asc, email desc" splits into four parts
                // and throws. Without spaces, "name,email" is taken as one field name that no item
                // has, so every key is null and the order stays as it was.
                string[] parts = text.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                bool descending = parts.Length == 2 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                if (parts.Length > 2 || (parts.Length == 2 && !descending && !parts[1].Equals("asc", StringComparison.OrdinalIgnoreCase)))
                {
                    throw new FormatException("$orderby takes one field, optionally followed by asc or desc: " + text);
                }
                string field = parts[0];
                // Every value sorts as its text, unlike OData, where numbers sort by value: here
                // 10 comes before 9.
                result = descending
                    ? result.OrderByDescending(item => FieldText(item, field), StringComparer.OrdinalIgnoreCase)
                    : result.OrderBy(item => FieldText(item, field), StringComparer.OrdinalIgnoreCase);
            }
            List<JObject> matches = result.ToList();

            pages = 1;
            int skip = ReadCount(query, "$skip");
            if (skip > 0)
            {
                result = matches.Skip(skip);
            }
            else
            {
                result = matches;
            }
            if (query.ContainsKey("$top"))
            {
                int top = ReadCount(query, "$top");
                if (top > 0)
                {
                    pages = Math.Max(1, (matches.Count + top - 1) / top);
                }
                result = result.Take(top);
            }
            return result.ToList();
        }

        private static int ReadCount(IDictionary<string, string> query, string name)
        {
            string text;
            if (!query.TryGetValue(name, out text))
            {
                return 0;
            }
            int count;
            if (!int.TryParse(text, out count) || count < 0)
            {
                throw new FormatException(name + " must be a number of zero or more: " + text);
            }
            return count;
        }

        /// <summary>
        /// The field's value as text, found by name without regard to case; null when the field is
        /// missing or null.
        /// </summary>
        internal static string FieldText(JObject item, string field)
        {
            JToken token = item.GetValue(field, StringComparison.OrdinalIgnoreCase);
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return null;
            }
            if (token.Type == JTokenType.String)
            {
                return (string)token;
            }
            return token.ToString(Formatting.None).Trim('"');
        }

        /// <summary>
        /// Recursive-descent parser of $filter. Grammar:
        ///   or         := and ('or' and)*
        ///   and        := primary ('and' primary)*
        ///   primary    := '(' or ')' | 'contains' '(' operand ',' string ')' | operand ('eq' | 'ne') (string | 'null')
        ///   operand    := 'tolower' '(' operand ')' | field
        /// </summary>
        private class FilterParser
        {
            private readonly List<string> _tokens = new List<string>();
            private int _position;

            // String literals are kept as tokens that start with a quote, so they never match a
            // keyword or a field name.
            public FilterParser(string text)
            {
                int i = 0;
                while (i < text.Length)
                {
                    char c = text[i];
                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                    }
                    else if (c == '(' || c == ')' || c == ',')
                    {
                        _tokens.Add(c.ToString());
                        i++;
                    }
                    else if (c == '\'')
                    {
                        StringBuilder literal = new StringBuilder("'");
                        i++;
                        while (true)
                        {
                            if (i >= text.Length)
                            {
                                throw new FormatException("Unterminated string in $filter: " + text);
                            }
                            if (text[i] == '\'')
                            {
                                // A doubled quote stands for one quote inside the string.
                                if (i + 1 < text.Length && text[i + 1] == '\'')
                                {
                                    literal.Append('\'');
                                    i += 2;
                                    continue;
                                }
                                i++;
                                break;
                            }
                            literal.Append(text[i]);
                            i++;
                        }
                        _tokens.Add(literal.ToString());
                    }
                    else if (char.IsLetterOrDigit(c) || c == '_' || c == '/' || c == '.')
                    {
                        int start = i;
                        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '/' || text[i] == '.'))
                        {
                            i++;
                        }
                        _tokens.Add(text.Substring(start, i - start));
                    }
                    else
                    {
                        throw new FormatException(string.Format("Unexpected '{0}' in $filter: {1}", c, text));
                    }
                }
            }

            public Func<JObject, bool> Parse()
            {
                Func<JObject, bool> filter = ParseOr();
                if (_position != _tokens.Count)
                {
                    throw new FormatException("Unexpected '" + _tokens[_position] + "' in $filter");
                }
                return filter;
            }

            private Func<JObject, bool> ParseOr()
            {
                Func<JObject, bool> left = ParseAnd();
                while (IsNext("or"))
                {
                    _position++;
                    Func<JObject, bool> first = left;
                    Func<JObject, bool> second = ParseAnd();
                    left = item => first(item) || second(item);
                }
                return left;
            }

            private Func<JObject, bool> ParseAnd()
            {
                Func<JObject, bool> left = ParsePrimary();
                while (IsNext("and"))
                {
                    _position++;
                    Func<JObject, bool> first = left;
                    Func<JObject, bool> second = ParsePrimary();
                    left = item => first(item) && second(item);
                }
                return left;
            }

            private Func<JObject, bool> ParsePrimary()
            {
                if (IsNext("("))
                {
                    _position++;
                    Func<JObject, bool> inner = ParseOr();
                    Expect(")");
                    return inner;
                }
                // contains is the only string function this stub knows. OData's startswith,
                // endswith and the others are read as a field name, so "startswith(name,'a')"
                // fails with FormatException when "(" comes where eq or ne is expected.
                if (IsNext("contains") && IsNext("(", 1))
                {
                    _position += 2;
                    Func<JObject, string> field = ParseOperand();
                    Expect(",");
                    string text = ParseString();
                    Expect(")");
                    return item =>
                    {
                        string value = field(item);
                        return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                    };
                }

                Func<JObject, string> operand = ParseOperand();
                bool equal;
                if (IsNext("eq"))
                {
                    equal = true;
                }
                else if (IsNext("ne"))
                {
                    equal = false;
                }
                else
                {
                    // eq and ne are the only comparisons here. OData's gt, ge, lt and le, and the
                    // not operator, all end in this FormatException; "not contains(...)" reads not
                    // as a field name and then meets contains.
                    throw new FormatException("Expected eq or ne in $filter");
                }
                _position++;
                string expected = null;
                if (IsNext("null"))
                {
                    _position++;
                }
                else
                {
                    // Only a quoted string or null may follow eq or ne. An unquoted number, true,
                    // false or GUID, which OData accepts, fails in ParseString, so "age eq 5" must
                    // be written "age eq '5'" here, where every value compares as text.
                    expected = ParseString();
                }
                return item =>
                {
                    string value = operand(item);
                    bool same = value == null || expected == null
                        ? value == expected
                        : string.Equals(value, expected, StringComparison.OrdinalIgnoreCase);
                    return same == equal;
                };
            }

            private Func<JObject, string> ParseOperand()
            {
                if (IsNext("tolower") && IsNext("(", 1))
                {
                    _position += 2;
                    Func<JObject, string> inner = ParseOperand();
                    Expect(")");
                    return item => inner(item)?.ToLowerInvariant();
                }
                string field = Next();
                if (field.StartsWith("'") || field == "(" || field == ")" || field == ",")
                {
                    throw new FormatException("Expected a field name in $filter, found " + field);
                }
                return item => FieldText(item, field);
            }

            private string ParseString()
            {
                string token = Next();
                if (!token.StartsWith("'"))
                {
                    throw new FormatException("Expected a quoted string in $filter, found " + token);
                }
                return token.Substring(1);
            }

            private bool IsNext(string token, int ahead = 0)
            {
                int index = _position + ahead;
                return index < _tokens.Count && !_tokens[index].StartsWith("'") && _tokens[index].Equals(token, StringComparison.OrdinalIgnoreCase);
            }

            private void Expect(string token)
            {
                if (!IsNext(token))
                {
                    throw new FormatException("Expected '" + token + "' in $filter");
                }
                _position++;
            }

            private string Next()
            {
                if (_position >= _tokens.Count)
                {
                    throw new FormatException("$filter ends too early");
                }
                return _tokens[_position++];
            }
        }
    }
}
