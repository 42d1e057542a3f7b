using System;
using System.Globalization;

namespace Act.Outlook.WebAPI
{
    /// <summary>
    /// Builds OData $filter expressions; Render() gives the text for QueryOptions.Filter.
    /// </summary>
    public static class OData
    {
        /// <summary>
        /// Both filters must hold: (left) and (right).
        /// </summary>
        public static ODataFilter And(ODataFilter left, ODataFilter right)
        {
            return new ODataFilter(string.Format("({0}) and ({1})", left.Render(), right.Render()));
        }

        /// <summary>
        /// The field holds the text: contains(field,'text').
        /// </summary>
        public static ODataFilter Contains(string field, string value)
        {
            return new ODataFilter(string.Format("contains({0},{1})", field, Quote(value)));
        }

        /// <summary>
        /// The field differs from the value: field ne null, or field ne 'value'.
        /// </summary>
        public static ODataFilter NotEqual(string field, object value)
        {
            string literal = value == null ? "null" : Quote(Convert.ToString(value, CultureInfo.InvariantCulture));
            return new ODataFilter(string.Format("{0} ne {1}", field, literal));
        }

        /// <summary>
        /// A string literal: the text in single quotes, a quote inside it doubled.
        /// </summary>
        internal static string Quote(string text)
        {
            return "'" + (text ?? string.Empty).Replace("'", "''") + "'";
        }
    }

    /// <summary>
    /// A filter expression built by OData.
    /// </summary>
    public class ODataFilter
    {
        private readonly string _text;

        internal ODataFilter(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The expression in OData $filter syntax.
        /// </summary>
        public string Render()
        {
            return _text;
        }
    }
}
