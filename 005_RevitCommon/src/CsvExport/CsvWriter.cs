/*
 * Writes a table as tab-separated text to the caller's StreamWriter: one header line from
 * headList, then one line per dictionary, with values looked up by header name in headList order.
 * The writer is not flushed or closed here.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;
using WF = System.Windows.Forms;

namespace CsvExport
{
    internal class CsvWriter
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteCsv(StreamWriter sw, List<Dictionary<string, string>> data, List<string> headList)
        {
            string headLine = "";
            for (int i = 0; i < headList.Count; i++)
            {
                // Only the first field omits the leading tab, so n headers give n-1 tabs, and an
                // empty headList writes a blank line.
                if (i == 0)
                {
                    headLine += headList[i];
                }
                else
                {
                    headLine += "\t" + headList[i];
                }
            }
            sw.WriteLine(headLine);

            foreach (var dodic in data)
            {
                headLine = "";
                for (int i = 0; i < headList.Count; i++)
                {
                    if (i == 0)
                    {
                        string valStr = "";
                        // A missing key leaves valStr null, which concatenates as nothing, so the
                        // field is empty and columns stay aligned. Keys that are not in headList
                        // are never written.
                        dodic.TryGetValue(headList[i], out valStr);
                        headLine += valStr;
                    }
                    else
                    {
                        string valStr = "";
                        dodic.TryGetValue(headList[i], out valStr);
                        headLine += "\t" + valStr;
                    }
                }
                sw.WriteLine(headLine);
            }
        }
    }
}
