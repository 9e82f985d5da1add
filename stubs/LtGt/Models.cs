// Stand-in for the LtGt package's models (not served here): thin wrappers over AngleSharp's
// document and elements, with the query members the project's code calls.
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Dom;

namespace LtGt.Models
{
    public class HtmlDocument
    {
        private readonly IDocument _document;

        public HtmlDocument(IDocument document)
        {
            _document = document;
        }

        public HtmlElement GetElementById(string id)
        {
            return HtmlElement.Wrap(_document.GetElementById(id));
        }

        public IEnumerable<HtmlElement> GetElementsByClassName(string classNames)
        {
            return _document.GetElementsByClassName(classNames).Select(HtmlElement.Wrap).ToList();
        }

        public IEnumerable<HtmlElement> GetElementsByTagName(string tagName)
        {
            return _document.GetElementsByTagName(tagName).Select(HtmlElement.Wrap).ToList();
        }

        public IEnumerable<HtmlElement> GetElementsBySelector(string selector)
        {
            return _document.QuerySelectorAll(selector).Select(HtmlElement.Wrap).ToList();
        }
    }

    public class HtmlElement
    {
        private readonly IElement _element;

        public HtmlElement(IElement element)
        {
            _element = element;
        }

        internal static HtmlElement Wrap(IElement element)
        {
            return element == null ? null : new HtmlElement(element);
        }

        public IEnumerable<HtmlElement> GetElementsByClassName(string classNames)
        {
            return _element.GetElementsByClassName(classNames).Select(Wrap).ToList();
        }

        public IEnumerable<HtmlElement> GetElementsByTagName(string tagName)
        {
            return _element.GetElementsByTagName(tagName).Select(Wrap).ToList();
        }

        public IEnumerable<HtmlElement> GetElementsBySelector(string selector)
        {
            return _element.QuerySelectorAll(selector).Select(Wrap).ToList();
        }

        public HtmlAttribute GetAttribute(string name)
        {
            var value = _element.GetAttribute(name);
            return value == null ? null : new HtmlAttribute(value);
        }

        public string GetInnerText()
        {
            return _element.TextContent;
        }

        public string GetHref()
        {
            return GetAttribute("href")?.Value;
        }
    }

    public class HtmlAttribute
    {
        public HtmlAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
