// Stand-in for SpreadsheetLight's SLDocument (the package is not served here): only the members
// that ExportUtility calls, handing the workbook on to ClosedXML so a real .xlsx is written.
using ClosedXML.Excel;

namespace SpreadsheetLight;

public sealed class SLDocument : IDisposable
{
    private readonly XLWorkbook _workbook = new();
    private readonly IXLWorksheet _sheet;

    public SLDocument() => _sheet = _workbook.Worksheets.Add("Sheet1");

    /// <summary>Row and column are one-based.</summary>
    public void SetCellValue(int rowIndex, int columnIndex, string data) => _sheet.Cell(rowIndex, columnIndex).Value = data;

    public void SaveAs(Stream stream) => _workbook.SaveAs(stream);

    public void Dispose() => _workbook.Dispose();
}
