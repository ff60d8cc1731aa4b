/*
 * Fills Word content controls, found by their Tag, with text built from model objects. Properties
 * can be copied by name through reflection, letter texts fall back to German defaults, and footer,
 * delivery and payment blocks are built as line lists joined with "\v". Details, references and
 * invoice totals go into the first table placed after an anchor control. Single-text writes go
 * through SetContentControlText, which unlocks, hides the control frame, writes and relocks. Table
 * writes first find the table, then resize and clear it, then set cell text and, for totals,
 * borders and bold. Every NetOffice wrapper obtained along the way is disposed in a finally block
 * or a using declaration.
 */
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GarriNia;
using Range = NetOffice.WordApi.Range;

/// <summary>
/// Provides reusable helpers to populate Word content controls based on their Tag values.
/// </summary>
public static class WordContentControlHelper
{
    /// <summary>
    /// Used only by FormatCurrency, so amounts are always shown in de-DE form, e.g. 1234.5m becomes
    /// "1.234,50 €", whatever the thread culture is.
    /// </summary>
    private static readonly CultureInfo GermanCulture = CultureInfo.GetCultureInfo("de-DE");
    /// <summary>
    /// A zero-width space is written in place of empty text, so the control keeps content but shows
    /// nothing visible.
    /// </summary>
    private const string InvisibleContent = "\u200B";

    /// <summary>
    /// Iterates over all public readable properties of the supplied item and fills matching Word content controls.
    /// </summary>
    /// <typeparam name="T">The type of the model containing the values.</typeparam>
    /// <param name="document">The NetOffice Word document instance.</param>
    /// <param name="item">The object containing the values to populate.</param>
    public static void FillContentControls<T>(NetOffice.WordApi.Document document, T item)
    {
        // Either argument being null makes the call a silent no-op.
        if (document is null || item is null)
            return;

        // Properties come from the static type T, not item.GetType(), so properties that only
        // exist on a derived runtime type are not visited. Each property name is used as a tag,
        // and a name with no matching control finds zero controls and writes nothing.
        foreach (var property in typeof(T).GetProperties())
        {
            if (!property.CanRead)
                continue;

            // ConvertValueToString maps null to "", DateTime to "dd.MM.yyyy" and enums to their
            // Description text.
            var value = property.GetValue(item);
            var text = ConvertValueToString(value);
            var tag = property.Name;

            ContentControls? controls = null;
            try
            {
                // Every control carrying the tag receives the same text; the COM collection is
                // 1-based, hence the loop from 1 to Count.
                controls = document.SelectContentControlsByTag(tag);

                for (var i = 1; i <= controls.Count; i++)
                {
                    SetContentControlText(controls[i], text);
                }
            }
            finally
            {
                // The collection wrapper is released even when a write throws; the exception still
                // propagates and the remaining properties are not processed.
                controls?.Dispose();
            }
        }
    }

    /// <summary>
    /// Writes plain text into one control. It remembers the lock state, unlocks if needed, hides
    /// the control's frame, enables multi-line for plain-text controls and replaces the whole range
    /// text. The finally block restores the lock even if writing fails.
    /// </summary>
    private static void SetContentControlText(ContentControl control, string text)
    {
        var wasLocked = control.LockContents;
        // Whitespace-only input counts as empty, so "   " is replaced by InvisibleContent.
        var isEmpty = string.IsNullOrWhiteSpace(text);
        Range? range = null;
        try
        {
            if (wasLocked)
            {
                control.LockContents = false;
            }

            control.Appearance = WdContentControlAppearance.wdContentControlHidden;

            // Plain-text controls accept line breaks only with MultiLine set, and the block
            // builders below join their lines with "\v".
            if (control.Type == WdContentControlType.wdContentControlText)
            {
                control.MultiLine = true;
            }

            range = control.Range;
            // Assigning Range.Text replaces everything inside the control, including any earlier
            // InvisibleContent.
            range.Text = isEmpty ? InvisibleContent : text;
        }
        finally
        {
            range?.Dispose();

            // Only a control that was locked on entry is locked again, so an unlocked control
            // stays unlocked.
            if (wasLocked)
            {
                control.LockContents = true;
            }
        }
    }

    /// <summary>
    /// Resolves three letter texts from MiscData, each falling back to a German default when the
    /// stored value is null or whitespace. It then writes each text to every control with the
    /// matching tag. A null tag skips only that block. The default salutation ends with "\r", a
    /// paragraph mark, and the default outro starts with "\n".
    /// </summary>
    public static void FillTextTemplates(
        NetOffice.WordApi.Document document,
        MiscData miscdata,
        string salutationTag = null,
        string introTag = null,
        string outroTag = null)
    {
        const string defaultSalutation = "Sehr geehrte Damen und Herren,\r";
        const string defaultIntro = @"wir erlauben uns Ihnen nachfolgende Positionen in Rechnung zu stellen.";
        const string defaultOutro = "\nDieses Formular wurde maschinell erstellt und ist ohne Unterschrift gültig.";

        // Returns before any text is resolved, so neither defaults nor stored texts are written.
        if (document is null || miscdata is null)
        {
            return;
        }

        var resolvedSalutation = string.IsNullOrWhiteSpace(miscdata.SalutationText)
            ? defaultSalutation
            : miscdata.SalutationText;

        var resolvedIntro = string.IsNullOrWhiteSpace(miscdata.IntroText)
            ? defaultIntro
            : miscdata.IntroText;

        var resolvedOutro = string.IsNullOrWhiteSpace(miscdata.EndingText)
            ? defaultOutro
            : miscdata.EndingText;

        // The three writes are independent; if two tags are equal, the later text wins because it
        // overwrites the same controls.
        FillTextTemplateControls(document, salutationTag, resolvedSalutation);
        FillTextTemplateControls(document, introTag, resolvedIntro);
        FillTextTemplateControls(document, outroTag, resolvedOutro);
    }

    private static void FillTextTemplateControls(NetOffice.WordApi.Document document, string tag, string text)
    {
        // Only null is skipped here; an empty or whitespace tag is still passed to
        // SelectContentControlsByTag.
        if (tag is null)
        {
            return;
        }

        ContentControls? controls = null;
        try
        {
            controls = document.SelectContentControlsByTag(tag);

            if (controls.Count > 0)
            {
                ContentControl? control = null;
                try
                {
                    // Every control with the tag gets the same text, as in FillContentControls.
                    for (var i = 1; i <= controls.Count; i++)
                    {
                        control = controls[i];
                        SetContentControlText(control, text);
                    }
                }
                finally
                {
                    control?.Dispose();
                }
            }
        }
        finally
        {
            controls?.Dispose();
        }
    }

    /// <summary>
    /// Populates footer content controls based on the provided company data.
    /// </summary>
    public static void FillFooterControls(NetOffice.WordApi.Document document, CompanyData companyData,
        string leftFooterTag = null, string centerFooterTag = null, string rightFooterTag = null)
    {
        if (document is null || companyData is null)
        {
            return;
        }

        // The footer controls are unlocked for the whole fill and relocked in the finally block.
        // SetContentControlText therefore finds them unlocked and leaves them that way, and the
        // outer relock runs even if building or writing throws.
        SetContentControlsLocked(document, false, leftFooterTag, centerFooterTag, rightFooterTag);

        try
        {
            // The first non-blank tag among left, center and right selects the footer table. For
            // example, left null and center "FooterMid" gives "FooterMid". If all three are blank,
            // rightFooterTag is passed as it is.
            var footerTag = !string.IsNullOrWhiteSpace(leftFooterTag) ? leftFooterTag
                : !string.IsNullOrWhiteSpace(centerFooterTag) ? centerFooterTag
                : rightFooterTag;

            // Called once before any footer text is written.
            FormatFooter.FormatFooterTable(document, footerTag);

            // This check only excludes null, unlike the whitespace check above, so an empty tag
            // still leads to a lookup.
            if (leftFooterTag is not null)
            {
                var leftFooterLines = new List<string>();

                // Each part is added only when non-blank, so missing data never produces an empty
                // line.
                if (!string.IsNullOrWhiteSpace(companyData.SellerName))
                    leftFooterLines.Add(companyData.SellerName);
                if (!string.IsNullOrWhiteSpace(companyData.SellerTradingName))
                    leftFooterLines.Add(companyData.SellerTradingName);
                if (!string.IsNullOrWhiteSpace(companyData.SellerStreetName))
                    leftFooterLines.Add(companyData.SellerStreetName);

                // Postal code and city are joined with one space and blank parts are dropped:
                // "12345" with a blank city gives "12345", and both blank give "", which the next
                // check skips.
                var cityLine = string.Join(" ", new[]
                {
                    companyData.SellerPostalCode,
                    companyData.SellerCityName
                }.Where(x => !string.IsNullOrWhiteSpace(x)));

                if (!string.IsNullOrWhiteSpace(cityLine))
                    leftFooterLines.Add(cityLine);

                if (!string.IsNullOrWhiteSpace(companyData.SellerCountryCode))
                    leftFooterLines.Add(companyData.SellerCountryCode);

                // "\v" is a manual line break in Word, so the lines stay inside one paragraph of
                // the control.
                var leftFooterText = string.Join("\v", leftFooterLines);
                // Only the first control with the tag is filled, unlike FillContentControls, which
                // fills every match.
                using var leftFooterControls = document.SelectContentControlsByTag(leftFooterTag);
                if (leftFooterControls.Count > 0)
                {
                    using var control = leftFooterControls[1];
                    SetContentControlText(control, leftFooterText);
                }
            }

            if (centerFooterTag is not null)
            {
                var centerFooterLines = new List<string>();

                // Each legal line carries a fixed German prefix and is added only when its value
                // is non-blank.
                if (!string.IsNullOrWhiteSpace(companyData.SellerCEOName))
                    centerFooterLines.Add($"Geschäftsführer {companyData.SellerCEOName}");

                if (!string.IsNullOrWhiteSpace(companyData.SellerRegistrationOffice))
                    centerFooterLines.Add($"Amtsgericht: {companyData.SellerRegistrationOffice}");

                if (!string.IsNullOrWhiteSpace(companyData.SellerCommercialRegistrationNumber))
                    centerFooterLines.Add($"RegisterNr.: {companyData.SellerCommercialRegistrationNumber}");

                // The base capital is printed as stored, with " €" appended; it is not parsed or
                // formatted as a number.
                if (!string.IsNullOrWhiteSpace(companyData.SellerBaseCapital))
                    centerFooterLines.Add($"Stammkapital: {companyData.SellerBaseCapital} €");

                if (!string.IsNullOrWhiteSpace(companyData.SellerVATIdentifier))
                    centerFooterLines.Add($"USt.-ID {companyData.SellerVATIdentifier}");

                if (!string.IsNullOrWhiteSpace(companyData.SellerTaxRegistrationIdentifier))
                    centerFooterLines.Add($"SteuerNr. {companyData.SellerTaxRegistrationIdentifier}");

                var centerFooterText = string.Join("\v", centerFooterLines);
                using var centerFooterControls = document.SelectContentControlsByTag(centerFooterTag);
                if (centerFooterControls.Count > 0)
                {
                    using var control = centerFooterControls[1];
                    SetContentControlText(control, centerFooterText);
                }
            }

            if (rightFooterTag is not null)
            {
                var rightFooterLines = new List<string>();

                // Each of the three bank checks is independent; the IBAN line is added whenever
                // the identifier is non-blank, whether or not an account name exists.
                if (!string.IsNullOrWhiteSpace(companyData.PaymentAccountName))
                    rightFooterLines.Add(companyData.PaymentAccountName);
                    if (!string.IsNullOrWhiteSpace(companyData.PaymentAccountIdentifier))
                        rightFooterLines.Add($"IBAN: {companyData.PaymentAccountIdentifier}");
                if (!string.IsNullOrWhiteSpace(companyData.PaymentServiceProviderIdentifier))
                    rightFooterLines.Add($"BIC {companyData.PaymentServiceProviderIdentifier}");

                var rightFooterText = string.Join("\v", rightFooterLines);
                using var rightFooterControls = document.SelectContentControlsByTag(rightFooterTag);
                if (rightFooterControls.Count > 0)
                {
                    using var control = rightFooterControls[1];
                    SetContentControlText(control, rightFooterText);
                }
            }

        }
        finally
        {
            // All controls of the three tags end up locked, including ones that were unlocked
            // before the call.
            SetContentControlsLocked(document, true, leftFooterTag, centerFooterTag, rightFooterTag);
        }
    }

    public static void FillDeliveryDetails(Document document, InvoiceData invoiceData, string deliveryBlockTag)
    {
        if (document is null || invoiceData is null)
        {
            return;
        }

        // A blank tag leaves the document untouched.
        if (!string.IsNullOrWhiteSpace(deliveryBlockTag))
        {
            var deliveryLines = new List<string>();
            if (!string.IsNullOrWhiteSpace(invoiceData.DeliverToPartyName))
                deliveryLines.Add(invoiceData.DeliverToPartyName);
            if (!string.IsNullOrWhiteSpace(invoiceData.DeliverToAddressLine1))
                deliveryLines.Add(invoiceData.DeliverToAddressLine1);

            // Same postal-code and city join as in the footer, e.g. "10115" and "Berlin" give
            // "10115 Berlin".
            var cityLine = string.Join(" ", new[]
            {
                invoiceData.DeliverToPostCode,
                invoiceData.DeliverToCityName
            }.Where(x => !string.IsNullOrWhiteSpace(x)));
            if (!string.IsNullOrWhiteSpace(cityLine))
                deliveryLines.Add(cityLine);

            if (!string.IsNullOrWhiteSpace(invoiceData.DeliverToCountryCode))
                deliveryLines.Add(invoiceData.DeliverToCountryCode);

            // The heading line is prepended only when at least one address line exists. For
            // example, only a city gives "Abweichende Lieferadresse:\vBerlin". With no lines,
            // InvisibleContent is written so the block shows nothing.
            var deliveryText = string.Empty;
            if (deliveryLines.Count > 0)
            {
                deliveryText = string.Join("\v", deliveryLines);
                deliveryText = "Abweichende Lieferadresse:\v" + deliveryText;
            }
            else
            {
                deliveryText = InvisibleContent;
            }

            // Only the first control with the tag is filled.
            using var deliveryControls = document.SelectContentControlsByTag(deliveryBlockTag);
            if (deliveryControls.Count > 0)
            {
                using var control = deliveryControls[1];
                SetContentControlText(control, deliveryText);
            }
        }
    }


    public static void FillDetails(Document document, CompanyData companyData, InvoiceData invoiceData, string detailsBlockTag)
    {
        if (document is null || companyData is null || invoiceData is null)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(detailsBlockTag))
        {
            var detailsLines = new List<string>();
            if (!string.IsNullOrWhiteSpace(companyData.SellerContactPoint))
                detailsLines.Add($"Ansprechpartner: {companyData.SellerContactPoint}");
                if (!string.IsNullOrWhiteSpace(companyData.SellerContactEmailAddress))
                    detailsLines.Add($"E-Mail: {companyData.SellerContactEmailAddress}" );
                if (!string.IsNullOrWhiteSpace(companyData.SellerContactTelephoneNumber))
                    detailsLines.Add($"Telefon: {companyData.SellerContactTelephoneNumber}" );
            if (!string.IsNullOrWhiteSpace(invoiceData.BuyerIdentifier))
                detailsLines.Add($"Kundennummer: {invoiceData.BuyerIdentifier}" );
            if (!string.IsNullOrWhiteSpace(invoiceData.BuyerContactPoint))
                detailsLines.Add($"Ihr Kontakt: {invoiceData.BuyerContactPoint}" );
                if (!string.IsNullOrWhiteSpace(invoiceData.BuyerContactEmailAddress))
                    detailsLines.Add($"Ihre E-Mail: {invoiceData.BuyerContactEmailAddress}" );
                if (!string.IsNullOrWhiteSpace(invoiceData.BuyerContactTelephoneNumber))
                    detailsLines.Add($"Ihr Telefon: {invoiceData.BuyerContactTelephoneNumber}" );
            if (!string.IsNullOrWhiteSpace(invoiceData.BuyerVATIdentifier))
                detailsLines.Add($"Ihre USt.-ID: {invoiceData.BuyerVATIdentifier}" );
            // Added only when non-blank, like every other detail line, so the row count equals the
            // number of values present.
            if (!string.IsNullOrWhiteSpace(invoiceData.LeitwegID))
                detailsLines.Add($"LeitwegID: {invoiceData.LeitwegID}");

            using var detailsControls = document.SelectContentControlsByTag(detailsBlockTag);
            if (detailsControls.Count > 0)
            {
                using var control = detailsControls[1];
                // The control's own text is left unchanged; only its frame is hidden, and the data
                // goes into the table following it.
                control.Appearance = WdContentControlAppearance.wdContentControlHidden;
                FillTwoColumnTable(document, control, detailsLines);
            }
        }
    }

    public static void FillPaymentDetails(NetOffice.WordApi.Document document, CompanyData companyData,
        InvoiceData invoiceData, string paymentBlockTag)
     {
        if (document is null || companyData is null || invoiceData is null)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(paymentBlockTag))
        {
            var paymentLines = new List<string>();

            string meansHeader = string.Empty;

            // Payment codes are grouped into one header per kind of payment. A code not listed
            // here adds no header, leaving only the payment terms, if any.
            switch (invoiceData.PaymentMeansTypeCode)
            {
                case PaymentMeansTypeCode.Überweisung:
                case PaymentMeansTypeCode.Bankkonto:
                case PaymentMeansTypeCode.SEPA_Überweisung:
                    meansHeader = "Zahlung per Überweisung";
                    paymentLines.Add(meansHeader);
                    break;

                // Only the direct-debit group adds extra lines. The creditor ID comes from
                // companyData, while the mandate, period and IBAN come from invoiceData.
                case PaymentMeansTypeCode.Belastungsbuchung:
                case PaymentMeansTypeCode.Lastschrift:
                case PaymentMeansTypeCode.SEPA_direct_debit:
                    meansHeader = "Zahlung per Lastschrift";
                    paymentLines.Add(meansHeader);

                    if (!string.IsNullOrWhiteSpace(companyData.CreditorIdentifier))
                        paymentLines.Add($"Gläubiger-ID: {companyData.CreditorIdentifier}");

                    if (!string.IsNullOrWhiteSpace(invoiceData.MandateReference))
                        paymentLines.Add($"Mandatsreferenz: {invoiceData.MandateReference}");

                    var periodStart = string.Empty;
                    var periodEnd = string.Empty;

                    // DateOnly.FromDateTime drops the time part; in this format the dots are
                    // literal, e.g. "05.03.2024"-style output regardless of culture.
                    if (invoiceData.InvoicingPeriodStartDate.HasValue)
                        periodStart = DateOnly.FromDateTime(invoiceData.InvoicingPeriodStartDate.Value).ToString("dd.MM.yyyy");
                    
                    if (invoiceData.InvoicingPeriodEndDate.HasValue)
                        periodEnd = DateOnly.FromDateTime(invoiceData.InvoicingPeriodEndDate.Value).ToString("dd.MM.yyyy");
                    
                    // The period line needs both dates; a start date without an end date produces
                    // no line.
                    if (!string.IsNullOrWhiteSpace(periodStart) && !string.IsNullOrWhiteSpace(periodEnd))
                        paymentLines.Add($"Abrechnungszeitraum: {periodStart} - {periodEnd}");

                    if (!string.IsNullOrWhiteSpace(invoiceData.PaymentAccountIdentifier))
                        paymentLines.Add($"IBAN: {invoiceData.PaymentAccountIdentifier}");

                    break;

                case PaymentMeansTypeCode.Barzahlung:
                    meansHeader = "Barzahlung";
                    paymentLines.Add(meansHeader);
                    break;

                case PaymentMeansTypeCode.Scheck:
                    meansHeader = "Zahlung per Scheck";
                    paymentLines.Add(meansHeader);
                    break;

                case PaymentMeansTypeCode.Kartenzahlung:
                    meansHeader = "Zahlung per Kredit-/Debitkarte";
                    paymentLines.Add(meansHeader);
                    break;
            }

            if (!string.IsNullOrWhiteSpace(invoiceData.PaymentTerms))
                paymentLines.Add(invoiceData.PaymentTerms);

            var paymentText = string.Empty;
            // The heading is added only when some line exists. Otherwise InvisibleContent is
            // written, so an unknown payment code with no terms leaves an empty-looking block.
            if (paymentLines.Count > 0)
            {
                paymentText = string.Join("\v", paymentLines);
                paymentText = "Zahlungsbedingungen:\v" + paymentText;
            }
            else
            {
                paymentText = InvisibleContent;
            }

            // Only the first control with the tag is filled.
            using var paymentControls = document.SelectContentControlsByTag(paymentBlockTag);
            if (paymentControls.Count > 0)
            {
                using var control = paymentControls[1];
                SetContentControlText(control, paymentText);
            }
        }
    }

    public static void FillReferenceBlock(NetOffice.WordApi.Document document, InvoiceData invoiceData, string tag)
    {
        // invoiceData may be null here; BuildReferenceRows then returns an empty list and the
        // table shrinks to one blank row.
        if (document is null || string.IsNullOrWhiteSpace(tag))
        {
            return;
        }

        var rows = BuildReferenceRows(invoiceData);
        using var controls = document.SelectContentControlsByTag(tag);
        if (controls.Count > 0)
        {
            using var control = controls[1];
            // The control's text is cleared first; this empty text becomes InvisibleContent. The
            // control is then hidden, and the table after it is filled.
            SetContentControlText(control, string.Empty);
            control.Appearance = WdContentControlAppearance.wdContentControlHidden;
            FillReferenceTable(document, control, rows);
        }
    }

    /// <summary>
    /// Finds the first table in document.Tables whose start lies at or after the anchor control's
    /// end. It resizes and clears that table to the row count, then writes each label into column 1
    /// and each value into column 2. If no table follows the anchor, nothing is written.
    /// </summary>
    private static void FillReferenceTable(
        NetOffice.WordApi.Document document,
        NetOffice.WordApi.ContentControl anchor,
        List<ReferenceRow> rows)
    {
        Tables? tables = null;
        Table? referenceTable = null;
        Range? anchorRange = null;

        try
        {
            anchorRange = anchor.Range;
            // Despite its name, anchorStart holds the control's End position; tables starting
            // inside or before the control are skipped.
            var anchorStart = anchorRange.End;
            tables = document.Tables;

            for (var index = 1; index <= tables.Count; index++)
            {
                Table? table = null;
                Range? tableRange = null;

                try
                {
                    table = tables[index];
                    tableRange = table.Range;

                    // For example, with the control ending at 120 and tables starting at 40 and
                    // 130, the table at 130 is chosen.
                    if (tableRange.Start >= anchorStart)
                    {
                        referenceTable = table;
                        // Clearing the loop variable hands ownership to referenceTable. This stops
                        // the inner finally from disposing the table that is still in use.
                        table = null;
                        break;
                    }
                }
                finally
                {
                    tableRange?.Dispose();
                    table?.Dispose();
                }
            }

            if (referenceTable is null)
            {
                return;
            }

            // The same resize routine as the totals table is used, so borders and bold are also
            // reset to off here.
            ResizeSummaryTable(referenceTable, rows.Count);

            // List index 0 maps to table row 1, because Word rows are 1-based. ReferenceRow.Bold
            // is not applied.
            for (var rowIndex = 0; rowIndex < rows.Count; rowIndex++)
            {
                var row = rows[rowIndex];
                var tableRowIndex = rowIndex + 1;
                SetTableCellText(referenceTable, tableRowIndex, 1, row.Label);
                SetTableCellText(referenceTable, tableRowIndex, 2, row.Value);
            }
        }
        finally
        {
            referenceTable?.Dispose();
            tables?.Dispose();
            anchorRange?.Dispose();
        }
    }

    /// <summary>
    /// Builds rows in a fixed order: delivery date, order, project, contract and sales-order
    /// reference. Each row is added only when its value is present, so the result may be empty.
    /// </summary>
    private static List<ReferenceRow> BuildReferenceRows(InvoiceData invoiceData)
    {
        var rows = new List<ReferenceRow>();

        if (invoiceData is null)
        {
            return rows;
        }

        if (invoiceData.ActualDeliveryDate.HasValue)
        {
            rows.Add(new ReferenceRow
            {
                Label = "Liefer-/Leistungsdatum:",
                Value = DateOnly.FromDateTime(invoiceData.ActualDeliveryDate.Value).ToString("dd.MM.yyyy")
            });
        }

        if (!string.IsNullOrWhiteSpace(invoiceData.PurchaseOrderReference))
        {
            rows.Add(new ReferenceRow
            {
                Label = "Bestellnummer:",
                Value = invoiceData.PurchaseOrderReference
            });
        }

        if (!string.IsNullOrWhiteSpace(invoiceData.ProjectReference))
        {
            rows.Add(new ReferenceRow
            {
                Label = "Projektnummer:",
                Value = invoiceData.ProjectReference
            });
        }

        if (!string.IsNullOrWhiteSpace(invoiceData.ContractReference))
        {
            rows.Add(new ReferenceRow
            {
                Label = "Vertragsnummer:",
                Value = invoiceData.ContractReference
            });
        }

        if (!string.IsNullOrWhiteSpace(invoiceData.SalesOrderReference))
        {
            rows.Add(new ReferenceRow
            {
                Label = "Auftragsnummer:",
                Value = invoiceData.SalesOrderReference
            });
        }

        return rows;
    }

    public static void FillSummaryBlock(
        NetOffice.WordApi.Document document,
        InvoiceLineItems items,
        AdditionalChargesData additionalCharges,
        AdvancedPaymentData advancedPayments,
        MiscData miscData,
        string tag)
    {
        // miscData is not checked here, yet BuildSummaryRows reads its properties, so callers must
        // pass a non-null miscData.
        if (document is null || items is null || additionalCharges is null || advancedPayments is null)
        {
            return;
        }

        var rows = BuildSummaryRows(items, additionalCharges, advancedPayments, miscData);
        // Only the first control with the tag becomes the anchor.
        using var controls = document.SelectContentControlsByTag(tag);

        if (controls.Count > 0)
        {
            using var control = controls[1];
            SetContentControlText(control, string.Empty);
            control.Appearance = WdContentControlAppearance.wdContentControlHidden;
            FillSummaryTable(document, control, rows);
        }
    }

    /// <summary>
    /// Builds the totals rows in order: net amount, one row per nonzero charge, one VAT row per
    /// rate, gross sum, advance payments, prepayment, rounding and payable amount. Separator flags
    /// go under the last VAT row and under the last row before the prepayment rows. Example: net
    /// 100, surcharge +10 at 19 % and line VAT 19 give VAT 20.90 and gross 130.90.
    /// </summary>
    private static List<SummaryRow> BuildSummaryRows(
        InvoiceLineItems invoiceLineItems,
        AdditionalChargesData additionalCharges,
        AdvancedPaymentData advancedPayments,
        MiscData miscData)
    {
        var rows = new List<SummaryRow>();

        // The net amount is the plain sum of LineTotal; an empty line list gives 0.
        var netAmount = invoiceLineItems.LineItems.Sum(x => x.LineTotal);
        rows.Add(new SummaryRow
        {
            Label = "Nettobetrag:",
            Value = FormatCurrency(netAmount)
        });

        var totalSurcharges = 0m;
        foreach (var charge in additionalCharges.AdditionalCharges)
        {
            // Zero charges are skipped both here and in the VAT loop below, so they neither show a
            // row nor add tax.
            if (charge.ChargeAmount == 0)
            {
                continue;
            }

            // Throws for a charge type other than the two known ones, which aborts building the
            // whole summary.
            var signedAmount = GetSignedChargeAmount(charge);
            totalSurcharges += signedAmount;
            rows.Add(new SummaryRow
            {
                Label = BuildChargeLabel(charge),
                Value = FormatCurrency(signedAmount)
            });
        }

        // Holds VAT sums keyed by rate. Line-item VAT is taken as delivered, while charge VAT is
        // computed from the signed charge amount.
        var taxes = new Dictionary<decimal, decimal>();

        foreach (var lineItem in invoiceLineItems.LineItems)
        {
            AddTaxAmount(taxes, lineItem.VATRate, lineItem.VATAmount);
        }

        foreach (var charge in additionalCharges.AdditionalCharges)
        {
            if (charge.ChargeAmount == 0)
            {
                continue;
            }

            var signedAmount = GetSignedChargeAmount(charge);
            // For example, a discount of -10.00 at 19 gives -1.90 added to the 19 bucket. The
            // product is not rounded here; only FormatCurrency rounds for display, while grossSum
            // keeps the exact value.
            var vatAmount = (signedAmount * charge.ChargeVAT) / 100m;
            AddTaxAmount(taxes, charge.ChargeVAT, vatAmount);
        }

        // Rates whose sum is exactly zero are omitted, and the rest are listed by ascending rate.
        // The rate is formatted in the current culture with up to two decimals, e.g. 19 shows
        // "19".
        foreach (var tax in taxes.Where(x => x.Value != 0).OrderBy(x => x.Key))
        {
            rows.Add(new SummaryRow
            {
                Label = $"Umsatzsteuer {tax.Key:0.##} %:",
                Value = FormatCurrency(tax.Value)
            });
        }

        // The net row is always present, so the flag is always set, here on the last VAT row, or
        // on the last charge row or net row when no VAT row exists.
        if (rows.Count > 0)
        {
            rows[^1].SeparatorAfter = true;
        }

        var taxTotal = taxes.Values.Sum();
        // Example: net 100 + surcharge 10 + VAT 20.90 = 130.90. Zero-sum VAT buckets add nothing.
        var grossSum = netAmount + totalSurcharges + taxTotal;
        rows.Add(new SummaryRow
        {
            Label = "Bruttosumme:",
            Value = FormatCurrency(grossSum),
            Bold = true
        });
        var totalAdvances = 0m;
        foreach (var payment in advancedPayments.AdvancedPayments)
        {
            // Missing or zero advance amounts are skipped.
            if (!payment.PaymentAmount.HasValue || payment.PaymentAmount.Value == 0)
            {
                continue;
            }

            // The absolute value is used, so a stored -30 or 30 is always subtracted and shown as
            // "-30,00 €".
            var signedAmount = Math.Abs(payment.PaymentAmount.Value);
            totalAdvances += signedAmount;
            rows.Add(new SummaryRow
            {
                Label = BuildAdvancedPaymentLabel(payment),
                Value = FormatCurrency(-signedAmount)
            });
        }

        // Marks the gross row, or the last advance row when there are advances, as followed by a
        // line.
        rows[rows.Count - 1].SeparatorAfter = true;

        // The prepayment row is shown only for a positive amount.
        if (miscData.PrePaidAmount is not null && miscData.PrePaidAmount > 0)
        {
            rows.Add(new SummaryRow
            {
                Label = "abzgl. Anzahlung:",
                Value = FormatCurrency(-Math.Abs(miscData.PrePaidAmount ?? 0)),
                Bold = false
            });
        }

        // The rounding row is shown for any nonzero amount, as the payable amount below holds it
        // with its sign.
        if (miscData.RoundAmount is not null && miscData.RoundAmount != 0)
        {
            rows.Add(new SummaryRow
            {
                Label = "Rundungsbetrag:",
                Value = FormatCurrency(miscData.RoundAmount ?? 0),
                Bold = false
            });
        }

        // Example: gross 130.90, advances 30, prepaid 0 and rounding +0.10 give 101.00. Null
        // prepayment or rounding counts as 0.
        var invoicePayableAmount = (grossSum - totalAdvances) - (miscData.PrePaidAmount ?? 0) + (miscData.RoundAmount ?? 0);

        rows.Add(new SummaryRow
        {
            Label = "Rechnungsbetrag:",
            Value = FormatCurrency(invoicePayableAmount),
            Bold = true
        });

        return rows;
    }

    private static string FormatCurrency(decimal value)
    {
        // "C2" always shows two decimals with the de-DE currency symbol and separators.
        return value.ToString("C2", GermanCulture);
    }

    private static decimal GetSignedChargeAmount(AdditionalChargeItem charge)
    {
        // The type is trimmed and compared case-insensitively, so " nachlass " counts as a
        // discount. A null type becomes "" and falls through to the exception.
        var chargeType = charge.ChargeType?.Trim() ?? string.Empty;

        if (chargeType.Equals("Nachlass", StringComparison.OrdinalIgnoreCase))
        {
            // A discount is always negative and a surcharge always positive, whatever sign the
            // stored amount has.
            return -Math.Abs(charge.ChargeAmount);
        }

        if (chargeType.Equals("Zuschlag", StringComparison.OrdinalIgnoreCase))
        {
            return Math.Abs(charge.ChargeAmount);
        }

        throw new InvalidOperationException(
            $"Unbekannter ChargeType '{charge.ChargeType}' " +
            $"bei ChargeID {charge.ChargeID}.");
    }

    /// <summary>
    /// Example: type "Zuschlag", percentage 5, reason "Express" and VAT 19 give "Zuschlag 5 %
    /// (Express), USt.- Satz:19 %:". The type is used untrimmed, and the VAT rate is shown with at
    /// most one decimal in the current culture.
    /// </summary>
    private static string BuildChargeLabel(AdditionalChargeItem charge)
    {
        var hasPercentage = charge.ChargePercentage != 0;
        var hasReason = !string.IsNullOrWhiteSpace(charge.ChargeReason);
        var label = charge.ChargeType;
        var vatRate = charge.ChargeVAT;

        if (hasPercentage)
        {
            label += $" {charge.ChargePercentage:0.##} %";
        }

        if (hasReason)
        {
            label += " (" + charge.ChargeReason + ")";
        }
        label += $", USt.- Satz:{vatRate:0.#} %";

        return label + ":";
    }

    /// <summary>
    /// Adds the amount to the running sum for its rate. Decimal keys compare by value, so 19m and
    /// 19.0m share one bucket.
    /// </summary>
    private static void AddTaxAmount(Dictionary<decimal, decimal> taxes, decimal vatRate, decimal amount)
    {
        if (taxes.TryGetValue(vatRate, out var existing))
        {
            taxes[vatRate] = existing + amount;
            return;
        }

        taxes[vatRate] = amount;
    }

    /// <summary>
    /// Example: a blank name and no date give "abzgl. geleistete Abschlagszahlung:"; with a date, "
    /// vom dd.MM.yyyy" is inserted before the colon.
    /// </summary>
    private static string BuildAdvancedPaymentLabel(AdvancedPaymentItem payment)
    {
        var dateSuffix = string.Empty;
        if (payment.PaymentDate.HasValue)
        {
            dateSuffix = " vom " + DateOnly.FromDateTime(payment.PaymentDate.Value).ToString("dd.MM.yyyy");
        }

        var name = string.IsNullOrWhiteSpace(payment.Name) ? "geleistete Abschlagszahlung" : payment.Name.Trim();
        return $"abzgl. {name}{dateSuffix}:";
    }

    /// <summary>
    /// Finds the table the same way as FillReferenceTable, at or after the anchor's end. It resizes
    /// and clears it, then writes each row's label and value and applies that row's bottom border
    /// and bold flag. If no table follows the anchor, the document is left unchanged.
    /// </summary>
    private static void FillSummaryTable(
        NetOffice.WordApi.Document document,
        NetOffice.WordApi.ContentControl anchor,
        List<SummaryRow> rows)
    {
        Tables? tables = null;
        Table? summaryTable = null;
        Range? anchorRange = null;

        try
        {
            anchorRange = anchor.Range;
            var anchorStart = anchorRange.End;
            tables = document.Tables;

            for (var index = 1; index <= tables.Count; index++)
            {
                Table? table = null;
                Range? tableRange = null;

                try
                {
                    table = tables[index];
                    tableRange = table.Range;

                    if (tableRange.Start >= anchorStart)
                    {
                        summaryTable = table;
                        table = null;
                        break;
                    }
                }
                finally
                {
                    tableRange?.Dispose();
                    table?.Dispose();
                }
            }

            if (summaryTable is null)
            {
                return;
            }

            // Resizing resets every remaining row's border and bold, so only the flags set in the
            // loop below remain.
            ResizeSummaryTable(summaryTable, rows.Count);

            for (var rowIndex = 0; rowIndex < rows.Count; rowIndex++)
            {
                var row = rows[rowIndex];
                var tableRowIndex = rowIndex + 1;
                SetTableCellText(summaryTable, tableRowIndex, 1, row.Label);
                SetTableCellText(summaryTable, tableRowIndex, 2, row.Value);
                SetSummaryRowBorder(summaryTable, tableRowIndex, row.SeparatorAfter);
                SetSummaryRowBold(summaryTable!, tableRowIndex, row.Bold);
            }
        }
        finally
        {
            summaryTable?.Dispose();
            tables?.Dispose();
            anchorRange?.Dispose();
        }
    }

    /// <summary>
    /// Shrinks or grows the table to exactly max(requiredRows, 1) rows, then clears all text,
    /// bottom borders and bold. Example: a 5-row table with 2 rows required loses rows 5, 4 and 3;
    /// 0 rows required leaves one blank row.
    /// </summary>
    private static void ResizeSummaryTable(Table table, int requiredRows)
    {
        var targetRows = Math.Max(requiredRows, 1);

        while (true)
        {
            NetOffice.WordApi.Rows? rows = null;
            try
            {
                // Rows is fetched again on every pass, so Count reflects the deletion made in the
                // previous pass.
                rows = table.Rows;
                if (rows.Count <= targetRows)
                {
                    break;
                }

                NetOffice.WordApi.Row? row = null;
                try
                {
                    row = rows[rows.Count];
                    // The last row is deleted each time, so the remaining rows keep their
                    // positions and formatting.
                    row.Delete();
                }
                finally
                {
                    row?.Dispose();
                }
            }
            finally
            {
                rows?.Dispose();
            }
        }

        while (true)
        {
            NetOffice.WordApi.Rows? rows = null;
            try
            {
                rows = table.Rows;
                if (rows.Count >= targetRows)
                {
                    break;
                }

                NetOffice.WordApi.Row? row = null;
                try
                {
                    // Rows.Add without an argument appends a row at the end of the table.
                    row = rows.Add();
                }
                finally
                {
                    row?.Dispose();
                }
            }
            finally
            {
                rows?.Dispose();
            }
        }

        for (var i = 1; i <= targetRows; i++)
        {
            SetTableCellText(table, i, 1, string.Empty);
            SetTableCellText(table, i, 2, string.Empty);
            SetSummaryRowBorder(table, i, false);
            SetSummaryRowBold(table, i, false);
        }
    }

    /// <summary>
    /// Sets or removes the bottom border on both cells of the row; the table is assumed to have
    /// exactly two columns.
    /// </summary>
    private static void SetSummaryRowBorder(Table table, int rowIndex, bool showBorder)
    {
        for (var column = 1; column <= 2; column++)
        {
            NetOffice.WordApi.Cell? cell = null;
            NetOffice.WordApi.Borders? borders = null;
            NetOffice.WordApi.Border? bottomBorder = null;
            try
            {
                cell = table.Cell(rowIndex, column);
                borders = cell.Borders;
                bottomBorder = borders[WdBorderType.wdBorderBottom];
                bottomBorder.LineStyle = showBorder ? WdLineStyle.wdLineStyleSingle : WdLineStyle.wdLineStyleNone;
            }
            finally
            {
                bottomBorder?.Dispose();
                borders?.Dispose();
                cell?.Dispose();
            }
        }
    }

    private static void SetSummaryRowBold(Table table, int rowIndex, bool bold)
    {
        var boldValue = bold ? 1 : 0;

        for (var column = 1; column <= 2; column++)
        {
            NetOffice.WordApi.Cell? cell = null;
            NetOffice.WordApi.Range? range = null;
            try
            {
                cell = table.Cell(rowIndex, column);
                range = cell.Range;
                // Excludes the end-of-cell marker from the range, so only the cell's text is
                // formatted.
                range.End -= 1;
                // Font.Bold takes an integer, here 1 for bold or 0 for normal.
                range.Font.Bold = boldValue;
            }
            finally
            {
                range?.Dispose();
                cell?.Dispose();
            }
        }
    }

    /// <summary>
    /// Uses the same table lookup as the other table fillers. It resets the table to the line
    /// count, then splits each line at its first colon into label and value. A line without a colon
    /// becomes a label with an empty value. Borders and bold are left untouched.
    /// </summary>
    private static void FillTwoColumnTable(
        NetOffice.WordApi.Document document,
        NetOffice.WordApi.ContentControl anchor,
        List<string> lines)
    {
        Tables? tables = null;
        Table? detailsTable = null;
        Range? anchorRange = null;

        try
        {
            anchorRange = anchor.Range;
            var anchorStart = anchorRange.End;
            tables = document.Tables;

            for (var index = 1; index <= tables.Count; index++)
            {
                Table? table = null;
                Range? tableRange = null;

                try
                {
                    table = tables[index];
                    tableRange = table.Range;

                    if (tableRange.Start >= anchorStart)
                    {
                        detailsTable = table;
                        table = null;
                        break;
                    }
                }
                finally
                {
                    tableRange?.Dispose();
                    table?.Dispose();
                }
            }

            if (detailsTable is null)
            {
                return;
            }

            ResetTwoColumnTable(detailsTable, lines.Count);

            // With no lines the table keeps one blank row.
            if (lines.Count == 0)
            {
                return;
            }

            for (var rowIndex = 0; rowIndex < lines.Count; rowIndex++)
            {
                var line = lines[rowIndex];
                var separatorIndex = line.IndexOf(':');
                string label;
                string value;

                if (separatorIndex >= 0)
                {
                    // Only the first colon splits the line, so in "Telefon: 12:30" the value is
                    // "12:30".
                    label = line.Substring(0, separatorIndex).Trim();
                    value = line.Substring(separatorIndex + 1).Trim();
                }
                else
                {
                    label = line.Trim();
                    value = string.Empty;
                }

                SetTableCellText(detailsTable, rowIndex + 1, 1, label);
                SetTableCellText(detailsTable, rowIndex + 1, 2, value);
            }
        }
        finally
        {
            detailsTable?.Dispose();
            tables?.Dispose();
            anchorRange?.Dispose();
        }
    }

    /// <summary>
    /// One totals row; SeparatorAfter draws a bottom border under it.
    /// </summary>
    private sealed class SummaryRow
    {
        public string Label { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public bool SeparatorAfter { get; set; }
        public bool Bold { get; set; }
    }

    /// <summary>
    /// One reference row. Bold is never read by FillReferenceTable.
    /// </summary>
    private sealed class ReferenceRow
    {
        public string Label { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public bool Bold { get; set; }
    }

    private static void SetTableCellText(Table table, int row, int column, string text)
    {
        NetOffice.WordApi.Cell? cell = null;
        NetOffice.WordApi.Range? range = null;

        try
        {
            cell = table.Cell(row, column);
            range = cell.Range;
            // Shortening the range by one excludes the end-of-cell marker, so assigning Text
            // replaces only the cell content and keeps the cell intact. Null text is written as
            // "".
            range.End -= 1;
            range.Text = text ?? string.Empty;
        }
        finally
        {
            range?.Dispose();
            cell?.Dispose();
        }
    }

    /// <summary>
    /// Same row adjustment as ResizeSummaryTable: max(requiredRows, 1) rows, deleting from the end
    /// and appending at the end. Only text is cleared; borders and bold stay as they were.
    /// </summary>
    private static void ResetTwoColumnTable(Table table, int requiredRows)
    {
        var targetRows = Math.Max(requiredRows, 1);

        while (true)
        {
            NetOffice.WordApi.Rows? rows = null;
            try
            {
                rows = table.Rows;
                if (rows.Count <= targetRows)
                {
                    break;
                }

                NetOffice.WordApi.Row? row = null;
                try
                {
                    row = rows[rows.Count];
                    row.Delete();
                }
                finally
                {
                    row?.Dispose();
                }
            }
            finally
            {
                rows?.Dispose();
            }
        }

        while (true)
        {
            NetOffice.WordApi.Rows? rows = null;
            try
            {
                rows = table.Rows;
                if (rows.Count >= targetRows)
                {
                    break;
                }

                NetOffice.WordApi.Row? row = null;
                try
                {
                    row = rows.Add();
                }
                finally
                {
                    row?.Dispose();
                }
            }
            finally
            {
                rows?.Dispose();
            }
        }

        for (var i = 1; i <= targetRows; i++)
        {
            SetTableCellText(table, i, 1, string.Empty);
            SetTableCellText(table, i, 2, string.Empty);
        }
    }

    /// <summary>
    /// Converts the provided value to its string representation. Enum values are rendered using their DescriptionAttribute when available.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The string representation.</returns>
    private static string ConvertValueToString(object value)
    {
        // A boxed Nullable<DateTime> arrives as either null or a DateTime, so nullable date
        // properties are formatted too. Any other type uses its own ToString.
        return value switch
        {
            null => string.Empty,
            DateTime dateValue => dateValue.ToString("dd.MM.yyyy"),
            Enum enumValue => GetEnumDescription(enumValue),
            _ => value.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// Sets LockContents on every control of every non-blank tag, writing only when the state
    /// differs. A failure on one control is swallowed so the remaining controls are still
    /// processed.
    /// </summary>
    private static void SetContentControlsLocked(NetOffice.WordApi.Document document, bool locked, params string[] tags)
    {
        foreach (var tag in tags)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                continue;
            }

            NetOffice.WordApi.ContentControls? controls = null;
            try
            {
                controls = document.SelectContentControlsByTag(tag);
                for (var i = 1; i <= controls.Count; i++)
                {
                    NetOffice.WordApi.ContentControl? control = null;
                    try
                    {
                        control = controls[i];
                        if (control.LockContents != locked)
                        {
                            control.LockContents = locked;
                        }
                    }
                    catch (Exception)
                    {
                        // Ignore and continue to the next control.
                    }
                    finally
                    {
                        control?.Dispose();
                    }
                }
            }
            finally
            {
                controls?.Dispose();
            }
        }
    }

    private static string GetEnumDescription(Enum enumValue)
    {
        // For a value with no named field, such as a combined flags value like "A, B", GetField
        // returns null and the enum's ToString text is returned.
        var field = enumValue.GetType().GetField(enumValue.ToString());
        if (field is not null)
        {
            // Only a DescriptionAttribute on the enum member's field is used; without one, the
            // member name is returned.
            var attribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
            if (attribute is not null)
            {
                return attribute.Description;
            }
        }

        return enumValue.ToString();
    }
}
