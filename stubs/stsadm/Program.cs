// Stand-in for SharePoint's stsadm host: `stsadm -o NAME [-key value | -flag]...` creates the class
// registered under NAME in a stsadmcommands.*.xml file of this program's folder, runs it with the
// other arguments and prints its output; `stsadm -help NAME` prints its help text.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.StsAdmin;

namespace StsAdm
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "-o" && args[0] != "-help"))
            {
                Console.WriteLine("Usage: stsadm -o <operation> [-parameter value]...\n       stsadm -help <operation>");
                return 1;
            }
            string name = args[1];
            string typeName = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "stsadmcommands.*.xml")
                .SelectMany(f => XDocument.Load(f).Root.Elements("command"))
                .Where(c => string.Equals((string)c.Attribute("name"), name, StringComparison.OrdinalIgnoreCase))
                .Select(c => (string)c.Attribute("class")).FirstOrDefault();
            if (typeName == null)
            {
                Console.WriteLine("Command line error. The operation \"" + name + "\" is not known.");
                return 1;
            }
            var command = (ISPStsadmCommand)Activator.CreateInstance(Type.GetType(typeName, true));
            if (args[0] == "-help")
            {
                Console.WriteLine(command.GetHelpMessage(name));
                return 0;
            }

            var keyValues = new StringDictionary();
            for (int i = 2; i < args.Length; i++)
            {
                string key = args[i].TrimStart('-');
                bool hasValue = i + 1 < args.Length && !(args[i + 1].Length > 1 && args[i + 1][0] == '-' && char.IsLetter(args[i + 1][1]));
                keyValues[key] = hasValue ? args[++i] : string.Empty;
            }
            string output;
            int result = command.Run(name, keyValues, out output);
            Console.WriteLine(output);
            return result;
        }
    }
}
