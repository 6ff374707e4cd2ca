// Stands in for the Excel interop assembly (Microsoft.Office.Interop.Excel): the workbook save and
// name, the worksheet cells the add-ins write, and the enum values they pass.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public interface Workbook
    {
        string Name { get; }

        void SaveAs([Optional] object Filename, [Optional] object FileFormat, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange);
    }

    public interface Worksheet
    {
        Range Cells { get; }
    }

    public interface Range
    {
        object this[object RowIndex, [Optional] object ColumnIndex] { get; set; }
    }

    public enum XlFileFormat
    {
        xlCSV = 6,
        xlWorkbookNormal = -4143,
        xlTextWindows = 20,
        xlOpenXMLWorkbook = 51
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }
}
