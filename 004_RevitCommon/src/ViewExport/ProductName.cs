/*
 * Fixed English texts of the OBJ export command: the dialog title, the save-dialog filter in
 * "description|pattern" form, the missing-3D-view error with its caption, and the licence message.
 */
namespace ViewExport
{
    /// <summary>
    /// The named texts of the export command.
    /// </summary>
    internal static class ProductName
    {
        internal const string NORTADEX_11001a_CMD_OBJ_TITLE_INFO = "Export the 3D view to OBJ";
        internal const string NORTADEX_11001a_CMD_OBJ_FILTER_INFO = "OBJ files (*.obj)|*.obj";
        internal const string NORTADEX_240005a_ERROR_3D_NOT_FOUND = "There is no 3D view to export. Open a 3D view and run the command again.";
        internal const string NORTADEX_240026a_ERROR_3D_NOT_FOUND_INFO = "3D view not found";
        internal const string NORTADEX_11001b_CMD_OBJ_LICENSE_INFO = "The export needs a licence or a running trial.";
    }
}
