// Stand-in for the kiosk client framework's parser of a module's inner XML settings.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Lorvalor.Client.Configuration.Parser
{
    public static class InnerSettingsParser
    {
        public static Dictionary<string, string> GetNodeValueAsDictionary(string innerSettings, string node)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(innerSettings))
                return result;

            var element = XDocument.Parse(innerSettings).Descendants().FirstOrDefault(e => e.Name.LocalName == node);
            if (element != null)
                foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
                    result[attribute.Name.LocalName] = attribute.Value;
            return result;
        }
    }
}
