// Stand-in for Revit.exe: RevitHost <manifest.addin> <command class> <model file> reads the add-in
// manifest, loads the add-in that holds the command, opens the model, hands the command its
// ExternalCommandData, calls Execute and prints the Result and message.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.Revit
{
    internal static class RevitHost
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: RevitHost <manifest.addin> <command class> <model file>");
                return 2;
            }
            string manifestFolder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            XElement addIn = XDocument.Load(args[0]).Root.Elements("AddIn").FirstOrDefault(element => (string)element.Element("FullClassName") == args[1]);
            if (addIn == null)
            {
                Console.Error.WriteLine("The manifest registers no command " + args[1]);
                return 2;
            }
            string assemblyPath = Path.Combine(manifestFolder, (string)addIn.Element("Assembly"));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, request) =>
            {
                string candidate = Path.Combine(Path.GetDirectoryName(assemblyPath), new AssemblyName(request.Name).Name + ".dll");
                return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
            };
            IExternalCommand command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(assemblyPath).GetType(args[1], true));

            ApplicationServices.Application application = new ApplicationServices.Application();
            UIApplication uiApplication = new UIApplication(application) { ActiveUIDocument = new UIDocument(application.OpenDocumentFile(args[2])) };
            string message = "";
            // Revit shows the message in a dialog when Execute returns Failed and highlights any
            // elements the command put in this set; this host only prints the result and message,
            // and it ignores the set.
            Result result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            Console.WriteLine("Result: " + result + (message.Length > 0 ? " (" + message + ")" : ""));
            return result == Result.Succeeded ? 0 : 1;
        }
    }
}
