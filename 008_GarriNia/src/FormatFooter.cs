/*
 * Formats Word footer elements that are found by content control tag. A three-column table is laid
 * out across the full text width of its page. A page-number control is filled with fixed text
 * around a page field and a page-count field. The footer distance of later sections is aligned
 * with the first section. Each method takes Word objects through NetOffice wrappers and disposes
 * them in finally blocks or using statements, so the COM references are released even when Word
 * throws. A missing document, tag, control or table makes a method return without change.
 */
using System;
using System.Linq;
using NetOffice.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace GarriNia
{
    internal static class FormatFooter
    {
        /// <summary>
        /// Only the first control with the tag and the first table inside it are formatted. Word
        /// collections are indexed from 1.
        /// </summary>
        internal static void FormatFooterTable(Document document, string footerContentControlTag)
        {
            if (document == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(footerContentControlTag))
            {
                return;
            }

            ContentControls? contentControls = null;
            ContentControl? contentControl = null;
            NetOffice.WordApi.Range? contentControlRange = null;
            Tables? tables = null;
            NetOffice.WordApi.Table? table = null;

            try
            {
                contentControls = document.SelectContentControlsByTag(footerContentControlTag);

                if (contentControls.Count == 0)
                {
                    return;
                }

                contentControl = contentControls[1];
                contentControlRange = contentControl.Range;
                tables = contentControlRange.Tables;

                if (tables.Count == 0)
                {
                    return;
                }

                table = tables[1];

                // The usable width is the page width less both side margins. It comes from the
                // section that holds the table, or from the document when no section is found. A
                // 595.3 pt page with 70.9 pt margins gives 453.5 pt.
                float pageTextAreaWidth;

                using (var tableRange = table.Range)
                using (var sections = tableRange.Sections)
                using (var section = sections.Count > 0 ? sections[1] : null)
                using (var pageSetup = section?.PageSetup ?? document.PageSetup)
                {
                    pageTextAreaWidth =
                        pageSetup.PageWidth -
                        pageSetup.LeftMargin -
                        pageSetup.RightMargin;

                    // As a side effect, the footer distance of that same page setup is set to 1
                    // cm.
                    pageSetup.FooterDistance = document.Application.CentimetersToPoints(1f);
                }



                // Autofit is switched off before the preferred width is set, so Word keeps the
                // fixed point widths assigned below instead of resizing to content.
                table.AllowAutoFit = false;

                table.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitFixed);
                table.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                table.PreferredWidth = pageTextAreaWidth;

                // Left alignment with zero indent puts the table's left edge on the left margin,
                // which matches a width computed from the margins.
                using (var rows = table.Rows)
                {
                    rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                    rows.LeftIndent = 0f;
                }

                using (var columns = table.Columns)
                {
                    // Tables with fewer than three columns keep their column widths. The three
                    // shares add up to 100 percent: at 453.5 pt they give about 149.7, 140.6 and
                    // 163.3 pt.
                    if (columns.Count >= 3)
                    {
                        using var leftColumn = columns[1];
                        using var middleColumn = columns[2];
                        using var rightColumn = columns[3];

                        leftColumn.Width = pageTextAreaWidth * 0.33f;
                        middleColumn.Width = pageTextAreaWidth * 0.31f;
                        rightColumn.Width = pageTextAreaWidth * 0.36f;
                    }
                }

                table.LeftPadding = 2f;
                table.RightPadding = 2f;
                table.TopPadding = 0f;
                table.BottomPadding = 0f;

                using (var borders = table.Borders)
                {
                    // Setting Enable to 0 switches off all table borders.
                    borders.Enable = 0;
                }

                // Cells are walked by index from 1 through Count. Each cell wrapper is disposed at
                // the end of its iteration.
                using (var cells = table.Range.Cells)
                {
                    for (int cellIndex = 1; cellIndex <= cells.Count; cellIndex++)
                    {
                        using var cell = cells[cellIndex];
                        cell.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalTop;
                    }
                }

                using (var range = table.Range)
                {
                    range.Font.Size = 9f;
                    range.ParagraphFormat.SpaceBefore = 0f;
                    range.ParagraphFormat.SpaceAfter = 0f;
                    range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                }

                // The columns are aligned left, centre and right in turn. A column index beyond
                // the table's column count is skipped inside the helper.
                SetFooterColumnAlignment(
                    table,
                    1,
                    WdParagraphAlignment.wdAlignParagraphLeft);

                SetFooterColumnAlignment(
                    table,
                    2,
                    WdParagraphAlignment.wdAlignParagraphCenter);

                SetFooterColumnAlignment(
                    table,
                    3,
                    WdParagraphAlignment.wdAlignParagraphRight);
            }
            finally
            {
                // Wrappers are released in reverse order of acquisition. Those never assigned are
                // still null and are skipped.
                table?.Dispose();
                tables?.Dispose();
                contentControlRange?.Dispose();
                contentControl?.Dispose();
                contentControls?.Dispose();
            }
        }

        /// <summary>
        /// Returns without change when the column index exceeds the column count, so a two-column
        /// table gets only the first two alignments. The alignment is set on each cell's range, one
        /// cell at a time.
        /// </summary>
        private static void SetFooterColumnAlignment(
            NetOffice.WordApi.Table table,
            int columnIndex,
            WdParagraphAlignment alignment)
        {
            using var columns = table.Columns;

            if (columnIndex > columns.Count)
            {
                return;
            }

            using var column = columns[columnIndex];
            using var cells = column.Cells;

            for (int cellIndex = 1; cellIndex <= cells.Count; cellIndex++)
            {
                using var cell = cells[cellIndex];
                using var range = cell.Range;

                range.ParagraphFormat.Alignment = alignment;
            }
        }

        /// <summary>
        /// Replaces the content of the first control with the tag by "Seite ", a page field, " von
        /// " and a page-count field, right-aligned in 8 pt. The control's locks are lifted for the
        /// edit and restored afterwards, even when an edit fails.
        /// </summary>
        public static void FillFooterPageNumber(Document document, string pageNumberTag)
        {
            if (document == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(pageNumberTag))
            {
                return;
            }

            ContentControls? contentControls = null;
            ContentControl? contentControl = null;
            NetOffice.WordApi.Range? range = null;

            try
            {
                contentControls = document.SelectContentControlsByTag(pageNumberTag);

                if (contentControls.Count == 0)
                {
                    return;
                }

                contentControl = contentControls[1];

                // The original lock flags are saved so that the inner finally block restores
                // exactly the earlier state instead of locking unconditionally.
                bool lockContents = contentControl.LockContents;
                bool lockContentControl = contentControl.LockContentControl;

                try
                {
                    if (lockContents)
                    {
                        contentControl.LockContents = false;
                    }

                    if (lockContentControl)
                    {
                        contentControl.LockContentControl = false;
                    }

                    // The control is shown without its frame, so only the text and fields appear
                    // in the footer.
                    contentControl.Appearance = WdContentControlAppearance.wdContentControlHidden;

                    range = contentControl.Range;

                    // Fester Text vor den Feldern.
                    range.Text = "Seite  von ";

                    // In the 11-character text "Seite  von ", offset 6 is the gap between the two
                    // spaces and offset 11 is the end. The fields are placed at these two points.
                    int pagePlaceholderPosition = range.Start;

                    // The range is released and set to null, so the finally block neither disposes
                    // it twice nor misses the range read again later.
                    range.Dispose();
                    range = null;

                    // The page-count field is inserted at the end first. Inserting the page field
                    // at offset 6 first would shift the end of the text, and offset 11 would then
                    // point inside the wrong place.
                    using (var numberOfPagesFieldRange = document.Range(
                        pagePlaceholderPosition + 11,
                        pagePlaceholderPosition + 11))
                    using (var numberOfPagesField = document.Fields.Add(
                        numberOfPagesFieldRange,
                        WdFieldType.wdFieldNumPages))
                    {
                        numberOfPagesField.Update();
                    }

                    using (var pageFieldRange = document.Range(
                        pagePlaceholderPosition + 6,
                        pagePlaceholderPosition + 6))
                    using (var pageField = document.Fields.Add(
                        pageFieldRange,
                        WdFieldType.wdFieldPage))
                    {
                        pageField.Update();
                    }

                    // The control's range is read again so that the formatting covers the inserted
                    // fields as well as the text.
                    range = contentControl.Range;

                    range.ParagraphFormat.Alignment =
                        WdParagraphAlignment.wdAlignParagraphRight;

                    range.ParagraphFormat.SpaceBefore = 3f;
                    range.ParagraphFormat.SpaceAfter = 0f;
                    range.Font.Size = 8f;
                }
                finally
                {
                    range?.Dispose();

                    // Locks are restored in the reverse order of how they were lifted.
                    if (lockContentControl)
                    {
                        contentControl.LockContentControl = true;
                    }

                    if (lockContents)
                    {
                        contentControl.LockContents = true;
                    }
                }
            }
            finally
            {
                contentControl?.Dispose();
                contentControls?.Dispose();
            }
        }
        /// <summary>
        /// Copies the footer distance of section 1 to every later section. A single-section
        /// document is left unchanged, and a document with no sections returns at once.
        /// </summary>
        public static void NormalizeFooterDistance(Document document)
        {
            if (document == null)
            {
                return;
            }

            Sections? sections = null;
            NetOffice.WordApi.Section? firstSection = null;
            PageSetup? firstPageSetup = null;

            try
            {
                sections = document.Sections;

                if (sections.Count == 0)
                {
                    return;
                }

                firstSection = sections[1];
                firstPageSetup = firstSection.PageSetup;

                float footerDistance = firstPageSetup.FooterDistance;

                for (int sectionIndex = 2;
                     sectionIndex <= sections.Count;
                     sectionIndex++)
                {
                    using var section = sections[sectionIndex];
                    using var pageSetup = section.PageSetup;

                    pageSetup.FooterDistance = footerDistance;
                }
            }
            finally
            {
                firstPageSetup?.Dispose();
                firstSection?.Dispose();
                sections?.Dispose();
            }
        }

    }
}
