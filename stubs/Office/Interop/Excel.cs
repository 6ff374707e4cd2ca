// Stands in for the Excel interop assembly (Microsoft.Office.Interop.Excel): the workbook save the
// add-ins call and the enum values they pass.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public interface Workbook
    {
        void SaveAs([Optional] object Filename, [Optional] object FileFormat, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange);
    }

    public interface Worksheet
    {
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
