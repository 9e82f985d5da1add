// Stand-in for the LtGt HTML parser package (not served here): parses with AngleSharp and wraps
// the result in the few LtGt types the project's code calls.
using LtGt.Models;

namespace LtGt
{
    public class HtmlParser
    {
        public static HtmlParser Default { get; } = new HtmlParser();

        public HtmlDocument ParseDocument(string source)
        {
            return new HtmlDocument(new AngleSharp.Html.Parser.HtmlParser().ParseDocument(source));
        }
    }
}
