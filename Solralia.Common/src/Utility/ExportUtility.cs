/*
 * Turns a list into an Excel workbook byte array through SpreadsheetLight. Row 1 holds the public
 * property names of the first item. Each later row holds one item's property values as text, in
 * the same property order.
 */
using SpreadsheetLight;

namespace Solralia.Common.Utility
{
    public static class ExportUtility
    {
        public static async Task<byte[]> ExportListToExcel<T>(List<T> sourceData)
        {
            using var memoryStream = new MemoryStream();
            using SLDocument sl = new();

            // First throws on an empty list, so callers must pass at least one item.
            var data = sourceData.First();

            var props = data.GetType().GetProperties().ToList();

            for (var i = 0; i < props.Count; i++)
            {
                sl.SetCellValue(1, i + 1, props[i].Name);
            }

            for (var i = 0; i < sourceData.Count(); i++)
            {
                int count = 1;
                data = sourceData[i];
                foreach (var prop in data.GetType().GetProperties())
                {
                    var val = prop.GetValue(sourceData[i]);
                    // Row i + 2 places item 0 on row 2 below the header, and column count starts
                    // at 1. A null value becomes an empty cell.
                    sl.SetCellValue(i + 2, count, val?.ToString() ?? string.Empty);
                    count++;
                }
            }

            sl.SaveAs(memoryStream);
            memoryStream.Position = 0;
            return memoryStream.ToArray();
        }
    }
}
