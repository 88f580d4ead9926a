// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel): the enumerations, with only the
// values DorraVex passes, numbered as Excel numbers them.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate
    {
        xlWBATWorksheet = -4167
    }

    public enum XlPlatform
    {
        xlWindows = 2
    }

    public enum XlHAlign
    {
        xlHAlignCenter = -4108
    }

    public enum XlVAlign
    {
        xlVAlignCenter = -4108,
        xlVAlignTop = -4160
    }

    public enum XlLineStyle
    {
        xlContinuous = 1
    }

    /// <summary>
    /// Excel's XlBordersIndex also has inside and diagonal edges; this stub keeps only the four
    /// outer ones.
    /// </summary>
    public enum XlBordersIndex
    {
        xlEdgeLeft = 7,
        xlEdgeTop = 8,
        xlEdgeBottom = 9,
        xlEdgeRight = 10
    }

    public enum XlReferenceStyle
    {
        xlA1 = 1
    }

    public enum XlLookAt
    {
        xlPart = 2
    }

    public enum XlSearchOrder
    {
        xlByRows = 1
    }

    public enum XlSearchDirection
    {
        xlNext = 1
    }

    public enum XlFindLookIn
    {
        xlValues = -4163
    }
}
