using System;
using System.Collections.Generic;
using System.IO;

namespace DelimitedExport
{
    /// <summary>
    /// Writes each record as a tab-separated line: one header line of key names, then one line per
    /// dictionary, its values in key order.
    /// </summary>
    class DelimitedRowWriter
    {
        public void WriteRequest(StreamWriter sw, List<Dictionary<string, string>> request, List<string> parKeys)
        {
            string writer = "";
            // Joins the keys with tabs; the first key has no leading separator.
            for (int j = 0; j < parKeys.Count; j++)
            {
                if (j == 0)
                {
                    writer = parKeys[j];
                    continue;
                }
                writer = writer + "\t" + parKeys[j];
            }
            sw.WriteLine(writer);
            foreach (Dictionary<string, string> dict in request)
            {
                writer = "";
                for (int j = 0; j < parKeys.Count; j++)
                {
                    if (j == 0)
                    {
                        string value = "";
                        // A missing key leaves the value null, which concatenates as empty, so
                        // every row keeps one column per key.
                        dict.TryGetValue(parKeys[j], out value);
                        writer += value;
                        continue;
                    }
                    string value2 = "";
                    dict.TryGetValue(parKeys[j], out value2);
                    writer = writer + "\t" + value2;
                }
                // With an empty key list, each record still writes one empty line.
                sw.WriteLine(writer);
            }
        }
    }
}
