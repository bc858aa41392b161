/*
 * Checks that every language key the code asks for has an entry in both language dictionaries. The
 * test climbs up from the build folder to the solution folder. It collects each literal key passed
 * to LanguageHelper.GetValue in every .cs file, then looks each one up among the x:Key attributes
 * in zh.xaml and en.xaml.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace RensaTro.Tests.Resources
{
    public class LanguageDictionaryTests
    {
        [Fact]
        public void EveryKeyAskedOfLanguageHelperIsInBothDictionaries()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The test walks up from the build output until it finds the folder that holds the
            // solution file.
            while (!File.Exists(Path.Combine(root.FullName, "RensaTro.sln")))
                root = root.Parent;
            // Only keys written as string literals are matched; keys built at run time are not
            // seen.
            var asked = Directory.EnumerateFiles(root.FullName, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"LanguageHelper\s*\.\s*GetValue\s*\(\s*""([^""]*)""").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToList();
            // This guards against the pattern matching nothing, which would let the test pass
            // without checking anything.
            Assert.NotEmpty(asked);
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            foreach (var language in new[] { "zh", "en" })
            {
                var keys = XDocument.Load(Path.Combine(root.FullName, "RensaTro", "src", "Resource", "Language", language + ".xaml"))
                    .Root.Elements().Select(e => (string)e.Attribute(x + "Key")).ToHashSet();
                // Each missing key is tagged with its language, so the failure message shows which
                // dictionary lacks it.
                Assert.Empty(asked.Where(k => !keys.Contains(k)).Select(k => language + ": " + k));
            }
        }
    }
}
