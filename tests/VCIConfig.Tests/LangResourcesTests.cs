using System.Linq;
using System.Reflection;
using VCIConfig.LangResources;
using Xunit;

namespace VCIConfig.Tests
{
    public class LangResourcesTests
    {
        // The Designer class reads "VCIConfig.LangResources.Resources"; every key it names needs a
        // text in the embedded table, or the pages show empty labels and messages.
        [Fact]
        public void EveryDesignerKeyHasAnEnglishText()
        {
            string[] missing = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(property => property.PropertyType == typeof(string))
                .Where(property => string.IsNullOrEmpty((string)property.GetValue(null)))
                .Select(property => property.Name)
                .ToArray();

            Assert.Empty(missing);
        }
    }
}
