using System;
using System.Collections.Generic;
using System.Linq;
using mshtml;
using pelnerio;
using Xunit;

namespace pelnerio.Tests
{
    /// <summary>
    /// The path rules that the element steps rest on, through IEXPath.GetHTMLElementsByXPath on a
    /// page that the stand-in document parses.
    /// </summary>
    public class XPathRulesTests
    {
        private const string Page =
            "<html><head><title>t</title></head><body>" +
            "<div id=\"menu\"><a href=\"/a\">A</a><a href=\"/b\" name=\"second\">B</a></div>" +
            "<span>S</span>" +
            "<div class=\"list\"><p>one</p><p>two</p></div>" +
            "</body></html>";

        private static List<string> Find(params string[] xpaths)
        {
            return FindIn(Page, xpaths);
        }

        private static List<string> FindIn(string page, params string[] xpaths)
        {
            var found = IEXPath.GetHTMLElementsByXPath(new HTMLDocumentClass(page), xpaths.ToList());
            return found.Select(e => e.innerText).ToList();
        }

        [Fact]
        public void AbsolutePathTakesPositionsAndAttributeFilters()
        {
            Assert.Equal(new[] { "two" }, Find("/html/body/div[2]/p[2]"));
            Assert.Equal(new[] { "B" }, Find("/html/body/div[@id='menu']/a[2]"));
            Assert.Equal(new[] { "one", "two" }, Find("/html/body/div[@class=\"list\"]/p"));
            Assert.Equal(new[] { "B" }, Find("/html/body/div/a[@name]"));
            // A position counts same-tag siblings whether or not they pass the other filters.
            Assert.Equal(new[] { "onetwo" }, Find("/html/body/div[@class='list'][2]"));
            Assert.Empty(Find("/html/body/div[@class='list'][1]"));
            // The value is all that follows the first '='.
            Assert.Empty(Find("/html/body/div/a[@name='second=x']"));
        }

        [Fact]
        public void LaterLineIsUsedWhenEarlierOnesMatchNothing()
        {
            Assert.Equal(new[] { "S" }, Find("/html/body/table", "/html/body/span", "/html/body/div"));
            Assert.Empty(Find("/html/body/table", "/html/body/div[3]"));
            // An empty line, such as a trailing newline, matches nothing.
            Assert.Empty(Find("/html/body/table", ""));
        }

        [Fact]
        public void DoubleSlashWidensToDescendantsAndStarAcceptsAnyTag()
        {
            Assert.Equal(new[] { "A", "B" }, Find("//a"));
            Assert.Equal(new[] { "one", "two" }, Find("/html//p"));
            // The element above // is among the candidates, so its own children are found.
            Assert.Equal(new[] { "A", "B" }, Find("/html/body/div//a"));
            // An element below several matched ancestors is found once.
            Assert.Equal(new[] { "A" }, FindIn("<html><body><div><div><div><a>A</a></div></div></div></body></html>", "//div//a"));
            Assert.Equal(new[] { "AB", "S", "onetwo" }, Find("/html/body/*"));
            // With *, a position is still counted among siblings of the same tag.
            Assert.Equal(new[] { "onetwo" }, Find("/html/body/*[2]"));
        }

        [Theory]
        [InlineData("/html/body/div[id='menu']")]
        [InlineData("/html/body/div[@id>1]")]
        [InlineData("/html/body/div[last()]")]
        public void FilterWrittenWrongThrows(string xpath)
        {
            Assert.Throws<Exception>(() => Find(xpath));
        }
    }
}
