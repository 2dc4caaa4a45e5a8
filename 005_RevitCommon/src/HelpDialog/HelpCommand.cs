/*
 * Revit command that opens the Help dialog modally and returns Succeeded once the dialog closes.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using UserInterface;

namespace HelpDialog
{
	[Transaction(TransactionMode.Manual)]
	internal class HelpCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			new Help(false).ShowDialog();
			return Result.Succeeded;
		}
	}
}
