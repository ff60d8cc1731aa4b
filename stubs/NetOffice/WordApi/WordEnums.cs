// Stand-in part of NetOffice's WordApi (see WordApi.cs): the Word enums the invoice add-in (008)
// uses, with Word's values.
namespace NetOffice.WordApi.Enums
{
    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }
    public enum WdColorIndex { wdAuto = 0, wdGray50 = 15 }
    public enum WdParagraphAlignment { wdAlignParagraphLeft = 0, wdAlignParagraphCenter = 1, wdAlignParagraphRight = 2 }
    public enum WdUnits { wdCharacter = 1, wdCell = 12 }
    public enum WdContentControlType { wdContentControlRichText = 0, wdContentControlText = 1 }
    public enum WdContentControlAppearance { wdContentControlBoundingBox = 0, wdContentControlHidden = 2 }
    public enum WdBorderType { wdBorderBottom = -3 }
    public enum WdLineStyle { wdLineStyleNone = 0, wdLineStyleSingle = 1 }
    public enum WdAutoFitBehavior { wdAutoFitFixed = 0 }
    public enum WdPreferredWidthType { wdPreferredWidthPoints = 3 }
    public enum WdRowAlignment { wdAlignRowLeft = 0 }
    public enum WdCellVerticalAlignment { wdCellAlignVerticalTop = 0 }
    public enum WdLineSpacing { wdLineSpaceSingle = 0 }
    public enum WdFieldType { wdFieldNumPages = 26, wdFieldPage = 33 }
    public enum WdExportFormat { wdExportFormatPDF = 17 }
}
